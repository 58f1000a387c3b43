/*
 * Takes a top-down snapshot of a mesh into a new texture. RenderLocationHull raises a static flag
 * and places the shared snapshot camera above the given centre, at a distance that fits the mesh's
 * bounding sphere into the narrower field-of-view angle. It queues the mesh as a faint ghost for
 * that camera alone and renders it with the shared render texture active. OnPostRender then copies
 * the pixels into lastTexture and clears the flag. The static camera and render texture must be
 * set before the coroutine runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dalrolin.Unity;

public class LocationSnapshotGenerator : MonoBehaviourBase {

    static GameObject hullSnapshotCamera;
    static RenderTexture hullRenderTexture;

    public Texture2D lastTexture;

    static bool takingSnapshot;

    void OnPostRender()
    {
        if (takingSnapshot)
        {
            // Matches the render texture's size and has mipmaps; Apply uploads the read pixels and
            // rebuilds the mips that trilinear filtering blends.
            Texture2D newTexture = new Texture2D(hullRenderTexture.width, hullRenderTexture.height, TextureFormat.ARGB32, true);
            newTexture.filterMode = FilterMode.Trilinear;
            newTexture.anisoLevel = 9;
            newTexture.ReadPixels(new Rect(0f, 0f, newTexture.width, newTexture.height), 0, 0);
            newTexture.Apply();

            lastTexture = newTexture;

            // Clearing the flag makes later post-renders skip the copy until another snapshot is
            // requested.
            takingSnapshot = false;
        }
    }

    IEnumerator RenderLocationHull(Vector3 centre, Mesh finalExteriorMesh, Material exteriorMaterial)
    {
        takingSnapshot = true;

        Camera hullSnapshotCameraComponent = hullSnapshotCamera.GetComponent<Camera>();

        // The direction to view the exterior from.
        Vector3 cameraViewDirection = Vector3.up;

        // Calculate the distance required to fit the whole model into the render texture.

        Vector3 modelBoundsSize = finalExteriorMesh.bounds.size;

        // Check XZ.

        bool isWiderThanTall = false;

        // Swapping x and z leaves the bounds magnitude, and so the radius, unchanged; it only
        // records the layout for the camera offset and turn below. For example, 10 × 2 × 4 becomes
        // 4 × 2 × 10, and the radius stays about 5.48.
        if (modelBoundsSize.x > modelBoundsSize.z)
        {
            // Swap the values.

            modelBoundsSize = new Vector3(modelBoundsSize.z, modelBoundsSize.y, modelBoundsSize.x);

            isWiderThanTall = true;
        }

        // Get the sphere radius.

        float sphereRadius = modelBoundsSize.magnitude / 2f;

        // Calculate the horizontal FOV
        float horizontalFOV = 2f * Mathf.Atan(Mathf.Tan(hullSnapshotCameraComponent.fieldOfView * Mathf.Deg2Rad / 2f) * hullSnapshotCameraComponent.aspect) * Mathf.Rad2Deg;

        // With a 60° vertical FOV and 16:9 aspect the horizontal angle is about 91.5°, so 60° is
        // used and the distance is radius / sin 30°, twice the radius.
        float minFOV = Mathf.Min(hullSnapshotCameraComponent.fieldOfView, horizontalFOV);

        float distance = sphereRadius / Mathf.Sin(minFOV * Mathf.Deg2Rad / 2f);

        Vector3 cameraPosition = Vector3.zero;

        if (isWiderThanTall)
        {
            cameraPosition = centre + (cameraViewDirection * distance) * 1.2f;
        }
        else
        {
            cameraPosition = centre + (cameraViewDirection * distance) * 1.5f;
        }

        int hullLayer = LayerMask.NameToLayer("Hull");

        // Set location and orientation of camera.

        hullSnapshotCamera.transform.position = cameraPosition;
        hullSnapshotCamera.transform.LookAt(centre);

        // The camera is aimed first and then shifted without re-aiming, so the centre moves off
        // the middle of the view.
        cameraPosition = hullSnapshotCamera.transform.position;

        if (isWiderThanTall)
        {
            cameraPosition.z += sphereRadius * 0.7f;
        }
        else
        {
            cameraPosition.x -= sphereRadius * 0.75f;
        }

        hullSnapshotCamera.transform.position = cameraPosition;

        // The view direction is fixed to up, so this quarter roll about the view axis always
        // happens.
        if (cameraViewDirection == Vector3.up)
            hullSnapshotCamera.transform.Rotate(new Vector3(0f, 0f, -90f));

        if (isWiderThanTall)
        {
            Vector3 rotationAngles = hullSnapshotCamera.transform.rotation.eulerAngles;

            rotationAngles.y += 90f;

            hullSnapshotCamera.transform.rotation = Quaternion.Euler(rotationAngles);
        }

        // Render final ship floor exterior transparent ghost.

        MaterialPropertyBlock cachedBlock = new MaterialPropertyBlock();

        cachedBlock.Clear();

        cachedBlock.AddVector("_XrayPosition", new Vector4(10000f, 10000f, 10000f));
        cachedBlock.AddFloat("_Alpha", 0.05f);

        var identityMatrix = Quaternion.identity;

        // Render!
        Graphics.DrawMesh(
            finalExteriorMesh, centre, identityMatrix, exteriorMaterial, hullLayer, hullSnapshotCameraComponent, 
            0, cachedBlock
        );

        //Store RenderTexture.active from game camera.

        RenderTexture currentRenderTexture = RenderTexture.active;

        //Set to texture target.
        RenderTexture.active = hullRenderTexture;
        // DrawMesh only queued the mesh for this camera; this manual render is what draws it.
        hullSnapshotCameraComponent.Render();


        //Restore.
        RenderTexture.active = currentRenderTexture;

        yield break;
    }
}
