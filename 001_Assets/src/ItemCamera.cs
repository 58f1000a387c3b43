/*
 * Renders its camera off-screen into a square temporary render texture, copies the pixels into a
 * texture and saves them as a PNG at assetPath/assetName.png. Start disables the camera and
 * deactivates the object, so rendering happens only when TakeSnapshot is called.
 */
using UnityEngine;
using System.IO;

public class ItemCamera : Dalrolin.Unity.MonoBehaviourBase {
	[SerializeField][HideInInspector] string assetPath = "";
    [SerializeField] string assetName = "snapshot";
    [SerializeField] Transform anchorObject = null;

    void Start() {
        camera.enabled = false;
        gameObject.SetActive(false);
    }
    
	public void TakeSnapshot() {
        camera.ResetAspect();
        if (anchorObject != null) {
            // Moves the anchor to the view centre in x and y while keeping its z.
            var vpWorldPos = camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f));
            var anchorNewPos = anchorObject.position;
            anchorNewPos.x = vpWorldPos.x;
            anchorNewPos.y = vpWorldPos.y;
            anchorObject.position = anchorNewPos;
        }
        var backupRenderTexture = RenderTexture.active;
        // Uses the larger side rounded up to a power of two, so a 300x200 camera gives 512.
        var textureSize = Mathf.NextPowerOfTwo((int)Mathf.Max(camera.pixelWidth, camera.pixelHeight));
        // The last argument requests 8 antialiasing samples. The previous active texture is saved
        // above and restored after release.
        var rt = RenderTexture.GetTemporary(textureSize, textureSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 8);
		rt.filterMode = FilterMode.Trilinear;
        rt.anisoLevel = 9;
        RenderTexture.active = rt;
        camera.targetTexture = rt;
        // Clears only the colour to transparent, so empty areas stay see-through in the PNG.
        GL.Clear(false, true, Color.clear);
        camera.Render();
		Texture2D snapshot = new Texture2D(textureSize, textureSize, TextureFormat.ARGB32, false);
		snapshot.filterMode = FilterMode.Trilinear;
		snapshot.anisoLevel = 9;
		var pixels2 = new Color32[snapshot.width * snapshot.height];
        for (var i=0; i<pixels2.Length; i++) {
            pixels2[i] = Color.clear;
        }
        snapshot.SetPixels32(pixels2);
        // The render texture is textureSize on both sides, so both offsets work out to 0.
        snapshot.ReadPixels(new Rect(0, 0, rt.width, rt.height), (textureSize/2-rt.width/2), (textureSize/2-rt.height/2));
		snapshot.Apply();
		camera.targetTexture = null;
		RenderTexture.ReleaseTemporary(rt);
		RenderTexture.active = backupRenderTexture;
		
		//Write png
		byte[] bytes = snapshot.EncodeToPNG();
		File.WriteAllBytes(assetPath + "/" + assetName + ".png", bytes);
		// Frees the texture right away, since it is created on every snapshot.
		DestroyImmediate(snapshot);
    }
}
