/*
 * Drives the map camera: it frames a location by setting an orthographic size from the location's
 * world size and the camera's pixel size, and it renders snapshots of a location to textures
 * through a hidden copy of itself. Start records the starting zoom and anchor distance and builds
 * the snapshot camera, so ResetCamera, ZoomOnLocation and both snapshot methods depend on Start
 * having run. Each snapshot switches the map configuration and the location's visibility state for
 * one render, then puts the previous ones back. The async variant reads pixels later, in a
 * callback registered with WorldCamera, while the immediate variant reads them at once and returns
 * the texture.
 */
using Dalrolin.Unity;
using System;
using UnityEngine;
using ZafehouseDiaries.Unity.Entities;

namespace ZafehouseDiaries.Unity.Cameras
{
    public class MapCamera : Singleton<MapCamera>
    {
        /// <summary>
        /// Fallback bounds for ZoomOnLocation when default zoom data is requested and none is
        /// passed. Only the ratios of view size to world size are used, to scale the camera's pixel
        /// size.
        /// </summary>
        private static readonly ZoomBoundsData defaultZoomBounds = new ZoomBoundsData(new Rect(0, 0, 1.3f, 0.8f), new Rect(0, 0.008f, 0.92f, 0.55f));

        [CacheComponent]
        private Camera mapCam;
        [SerializeField]
        private Transform mapAnchor;

        /// <summary>
        /// Clone of this camera made in Start. It stays disabled and renders only during a
        /// snapshot, into a temporary render texture.
        /// </summary>
        private Camera snapshotCamera;

        /// <summary>
        /// Layers a snapshot can leave out, and the layers of the agent tokens, which a snapshot
        /// can keep while leaving the rest out.
        /// </summary>
        [SerializeField]
        private LayerMask blackListedObjectLayers, agentLayers;
        /// <summary>
        /// Orthographic size and camera-to-anchor distance at Start. ResetCamera restores the zoom,
        /// and ZoomOnLocation places the camera this far back along its forward axis.
        /// </summary>
        private float startingZoom, startingDistance;

        /// <summary>
        /// Pair of rectangles whose width and height ratios (view over world) scale the camera's
        /// pixel area in ZoomOnLocation.
        /// </summary>
        public struct ZoomBoundsData
        {
            public readonly Rect WorldBounds;
            public readonly Rect ViewBounds;

            public ZoomBoundsData(Rect world, Rect view)
            {
                WorldBounds = world;
                ViewBounds = view;
            }
        }

        private void Start()
        {
            startingZoom = mapCam.orthographicSize;
            startingDistance = Vector3.Distance(transform.position, mapAnchor.position);

            // Cloning the whole GameObject carries over the camera's settings. The clone is
            // disabled and given a low depth so it does not draw on its own each frame.
            snapshotCamera = Instantiate<GameObject>(this.gameObject, false).GetComponent<Camera>();
            snapshotCamera.enabled = false;
            snapshotCamera.depth = -100;

            // The clone also carries a MapCamera. Removing it right away keeps that copy's Start
            // from running and cloning the camera again.
            DestroyImmediate(snapshotCamera.GetComponent<MapCamera>());
            // Placed under the same parent with the same local pose, so the clone looks at the map
            // from the same place as the map camera.
            snapshotCamera.transform.parent = transform.parent;
            snapshotCamera.transform.localPosition = transform.localPosition;
            snapshotCamera.transform.localRotation = transform.localRotation;
            snapshotCamera.gameObject.name = "1a. Camera - Map Snapshot";

            // Only a texture other than the map camera's own is destroyed, because the map camera
            // still renders into its texture.
            if (snapshotCamera.targetTexture != null &&
                snapshotCamera.targetTexture != mapCam.targetTexture)
            {
                DestroyImmediate(snapshotCamera.targetTexture);
            }

            // Left empty until a snapshot assigns a temporary texture.
            snapshotCamera.targetTexture = null;

            // Saves the initial pose under the key that ResetCamera loads.
            SaveTransform("Starting Position", false, true);
        }

        /// <summary>
        /// Renders the location once, right away, into a temporary texture. Reading that texture
        /// into a compressed Texture2D waits for a WorldCamera render-image callback, which then
        /// passes the texture to onComplete. The layer flags change the culling mask for this
        /// render only.
        /// </summary>
        public void TakeLocationMapSnapshotAsync(Action<Texture2D> onComplete, LocationWorldControl location, bool transparent = false, bool squareAspect = false, Assets.Scripts.WorldData.Player.Diary.Categories.Entry configureFromEntry = null, DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData reconData = null, int resolution = 1024, bool roomNames = false, bool isFloorPlanSnap = false, bool useBlackListedObjectLayers = false, bool whiteListAgentsAndBlackListOthers = false)
        {
            // For example, 2048 becomes 1024 and 64 becomes 128. The value only matters for square
            // snapshots.
            resolution = Mathf.Clamp(resolution, 128, 1024);

            float aspect = snapshotCamera.aspect;
            // Only the square case changes the aspect. The camera's own aspect is restored after
            // the render.
            snapshotCamera.aspect = squareAspect ? 1 : aspect;

            snapshotCamera.backgroundColor = transparent ? Color.clear : mapCam.backgroundColor;
            // Non-square snapshots are half the size of the map camera's target texture, so mapCam
            // needs a target texture here. For example, 1920x1080 gives 960x540.
            var snapWidth = squareAspect ? resolution : mapCam.targetTexture.width / 2;
            var snapHeight = squareAspect ? resolution : mapCam.targetTexture.height / 2;

            // Caps the longer side at 1024 and keeps the ratio. For example, 2048x1080 has a ratio
            // of 0.527 and becomes 1024x540. Equal sides above 1024 match neither branch and are
            // kept as they are.
            if (snapWidth > 1024 || snapHeight > 1024)
            {
                if (snapWidth > snapHeight)
                {
                    var ratio = (float)snapHeight / snapWidth;
                    snapWidth = 1024;
                    snapHeight = Mathf.Max(1, Mathf.RoundToInt(snapWidth * ratio));
                }
                else if (snapHeight > snapWidth)
                {
                    var ratio = (float)snapWidth / snapHeight;
                    snapHeight = 1024;
                    snapWidth = Mathf.Max(1, Mathf.RoundToInt(snapHeight * ratio));
                }
            }

            // Floor-plan snaps refresh breach accessibility on every partition, then fit the tight
            // size with a positive margin, which widens the view. Other snaps fit the lot using
            // the default bounds with a small negative margin, which zooms in slightly.
            if (isFloorPlanSnap)
            {
                foreach (var partition in location.Entity.Partitions)
                {
                    partition.UserInterface.UpdateBreachAccessibility(true);
                }

                ZoomOnLocation(location, snapshotCamera, 0.1f, false, false);
            }
            else
            {

                ZoomOnLocation(location, snapshotCamera, -0.025f, false, true);
            }

            // Temporary texture with no depth buffer. It is released only inside the callback,
            // after its pixels have been read.
            var snapshotRT = RenderTexture.GetTemporary(snapWidth, snapHeight, 0, RenderTextureFormat.ARGB32);
            snapshotCamera.targetTexture = snapshotRT;


            // The current map configuration and visibility state are saved so they can be restored
            // right after the single render.
            var MapConfigurationPrev = MapWorldControl.MapConfiguration;
            var VisibilityStatePrev = location.CurrentVisibilityState;
            MapWorldControl.SetMapConfiguration(MapWorldControl.MapConfigurations.LocationSnapshot);
            location.SetVisibilityState(LocationWorldControl.VisibilityStates.LocationMap, roomNames);
            location.ShowInternals();
            location.ConfigureFromEntry(configureFromEntry, reconData);
            
            // Black-listed layers are left out for this render only; agent layers stay in when
            // white-listed.
            var cullingMask = snapshotCamera.cullingMask;
            // Black-listed bits are cleared first and agent bits are OR-ed in afterwards, so an
            // agent layer that is also black-listed still gets drawn.
            if (useBlackListedObjectLayers || whiteListAgentsAndBlackListOthers)
                snapshotCamera.cullingMask &= ~blackListedObjectLayers;
            if (whiteListAgentsAndBlackListOthers)
                snapshotCamera.cullingMask |= agentLayers;

            snapshotCamera.enabled = true;
            snapshotCamera.Render();
            snapshotCamera.enabled = false;
            // ResetAspect drops the square override, and the saved culling mask is put back so
            // later snapshots start from the camera's normal layers.
            snapshotCamera.ResetAspect();
            snapshotCamera.cullingMask = cullingMask;

            // The entry configuration is undone only when an entry or reconstruction data was
            // applied.
            if (configureFromEntry != null || reconData != null)
            {
                location.ResetFromEntryConfiguration();
            }
            MapWorldControl.SetMapConfiguration(MapConfigurationPrev);
            location.SetVisibilityState(VisibilityStatePrev, false);

            // Detached so the camera no longer references a texture that the callback will
            // release.
            snapshotCamera.targetTexture = null;

            var result = new Texture2D(snapWidth, snapHeight, TextureFormat.ARGB32, false);
            result.filterMode = FilterMode.Trilinear;
            result.anisoLevel = 16;

            // Rect at the origin covering the whole texture. Setting center to half the size after
            // width and height leaves min at (0,0).
            var snapRect = new Rect()
            {
                width = snapWidth,
                height = snapHeight,
                center = new Vector2(snapWidth * 0.5f, snapHeight * 0.5f)
            };

            WorldCamera.RegisterRenderImageCallback(() =>
            {
                // ReadPixels reads from the active render texture, so the snapshot texture is made
                // active for the read and the previous one is restored afterwards.
                var rt = RenderTexture.active;
                RenderTexture.active = snapshotRT;
                
                result.ReadPixels(snapRect,0,0,true);
                RenderTexture.active = rt;
                
                // Apply uploads the read pixels before Compress(false) converts the texture to a
                // compressed format.
                result.Apply();

                result.Compress(false);

                // Released only here, because the texture's contents are needed until this read.
                RenderTexture.ReleaseTemporary(snapshotRT);

                onComplete(result);
            });
        }

        /// <summary>
        /// Same render and restore sequence as the async method, but the pixels are read at once
        /// and the texture is returned. It takes no layer options and does not refresh partition
        /// breach accessibility for floor-plan snaps.
        /// </summary>
        public Texture2D TakeLocationMapSnapshotImmediate(LocationWorldControl location, bool transparent, bool squareAspect, Assets.Scripts.WorldData.Player.Diary.Categories.Entry configureFromEntry = null, DiaryEntryUserInterfaceObject.LocationSnapshotReconstructionData reconData = null, int resolution = 1024, bool roomNames = false, bool isFloorPlanSnap = false)
        {
            resolution = Mathf.Clamp(resolution, 128, 1024);

            float aspect = snapshotCamera.aspect;
            snapshotCamera.aspect = squareAspect ? 1 : aspect;

            snapshotCamera.backgroundColor = transparent ? Color.clear : mapCam.backgroundColor;
            var snapWidth = squareAspect ? resolution : mapCam.targetTexture.width / 2;
            var snapHeight = squareAspect ? resolution : mapCam.targetTexture.height / 2;

            if (snapWidth > 1024 || snapHeight > 1024)
            {
                if (snapWidth > snapHeight)
                {
                    var ratio = (float)snapHeight / snapWidth;
                    snapWidth = 1024;
                    snapHeight = Mathf.Max(1, Mathf.RoundToInt(snapWidth * ratio));
                }
                else if (snapHeight > snapWidth)
                {
                    var ratio = (float)snapWidth / snapHeight;
                    snapHeight = 1024;
                    snapWidth = Mathf.Max(1, Mathf.RoundToInt(snapHeight * ratio));
                }
            }

            if (isFloorPlanSnap)
            {
                ZoomOnLocation(location, snapshotCamera, 0.1f, false, false);
            }
            else
            {
                ZoomOnLocation(location, snapshotCamera, -0.0250f, false, true);
            }

            var snapshotRT = RenderTexture.GetTemporary(snapWidth, snapHeight, 0, RenderTextureFormat.ARGB32);
            snapshotCamera.targetTexture = snapshotRT;

            var MapConfigurationPrev = MapWorldControl.MapConfiguration;
            var VisibilityStatePrev = location.CurrentVisibilityState;
            MapWorldControl.SetMapConfiguration(MapWorldControl.MapConfigurations.LocationSnapshot);
            location.SetVisibilityState(LocationWorldControl.VisibilityStates.LocationMap, roomNames);
            location.ShowInternals();
            location.ConfigureFromEntry(configureFromEntry, reconData);

            snapshotCamera.enabled = true;
            snapshotCamera.Render();
            snapshotCamera.enabled = false;
            snapshotCamera.ResetAspect();

            if (configureFromEntry != null || reconData != null)
            {
                location.ResetFromEntryConfiguration();
            }
            MapWorldControl.SetMapConfiguration(MapConfigurationPrev);
            location.SetVisibilityState(VisibilityStatePrev, false);

            snapshotCamera.targetTexture = null;

            var result = new Texture2D(snapWidth, snapHeight, TextureFormat.ARGB32, false);
            result.filterMode = FilterMode.Trilinear;
            result.anisoLevel = 16;

            var snapRect = new Rect()
            {
                width = snapWidth,
                height = snapHeight,
                center = new Vector2(snapWidth * 0.5f, snapHeight * 0.5f)
            };

            var rt = RenderTexture.active;
            RenderTexture.active = snapshotRT;

            result.ReadPixels(snapRect, 0, 0, true);
            RenderTexture.active = rt;

            result.Apply();

            result.Compress(false);
            
            RenderTexture.ReleaseTemporary(snapshotRT);
            return result;
        }

        /// <summary>
        /// Restores the pose saved in Start and the starting zoom.
        /// </summary>
        public static void ResetCamera()
        {
            Instance.LoadTransform("Starting Position", false);
            Instance.mapCam.orthographicSize = Instance.startingZoom;
        }

        public static void ZoomOnLocationForMissionMap(LocationWorldControl location)
        {

        }

        /// <summary>
        /// Moves the camera startingDistance back from the location along its forward axis and sets
        /// orthographicSize to the half-height that fits the location, then adds margin. Uses the
        /// main map camera when focusCamera is null.
        /// </summary>
        public static void ZoomOnLocation(LocationWorldControl location, Camera focusCamera = null, float margin = -0.2f, bool applyOffset = true, bool useDefaultZoomData = true, ZoomBoundsData? zoomData = null)
        {
            if (focusCamera == null)
                focusCamera = Instance.mapCam;
            
            var position = location.transform.position - focusCamera.transform.forward * Instance.startingDistance;
            
            var w = focusCamera.pixelWidth;
            var h = focusCamera.pixelHeight;

            var worldWH = Vector2.zero;
            float zoomAmount = 0;
            float width = 0;
            float height = 0;

            var offsetConfigForLocation = !zoomData.HasValue;

            // The right-hand side reduces to zoomData.HasValue, so bounds passed in are used even
            // when the default is turned off. With neither, the else branch fits the tight size.
            if (useDefaultZoomData || (!useDefaultZoomData && zoomData.HasValue))
            {
                if (!zoomData.HasValue)
                    zoomData = defaultZoomBounds;

                worldWH = location.WorldSizeLot;

                Rect worldControl = zoomData.Value.WorldBounds;
                Rect mainCamera = zoomData.Value.ViewBounds;

                // The usable pixel area is the camera's size scaled by view-over-world ratios.
                // With the default bounds and a 1300x640 camera, this gives 920x440.
                width = ((mainCamera.width / worldControl.width) * w);
                height = ((mainCamera.height / worldControl.height) * h);

                // Half of the height needed, taking whichever dimension limits. For a 20x10 lot at
                // 920x440: r1 = 20*440/920*0.5 ≈ 4.78 and r2 = 5, so the zoom is 5.
                float r1 = ((worldWH.x * height / width) * 0.5f);
                float r2 = (worldWH.y * 0.5f);
                zoomAmount = Mathf.Max(r1, r2);
            }
            else
            {
                worldWH = location.WorldSizeTight;

                // A square-aspect camera uses the shorter pixel side for both dimensions. For
                // example, 1024x768 becomes 768x768, so r1 is half the tight width.
                if (focusCamera.aspect == 1)
                {
                    w = Mathf.Min(w, h);
                    h = w;
                }

                width = w;
                height = h;

                float r1 = ((worldWH.x * height / width) * 0.5f);
                float r2 = (worldWH.y * 0.5f);
                zoomAmount = Mathf.Max(r1, r2);
            }

            // Size and position are set before the offset step, because ScreenToWorldPoint below
            // depends on them. The margin is applied only at the end.
            focusCamera.orthographicSize = zoomAmount;
            focusCamera.transform.position = position;

            if (applyOffset)
            {
                // Only when no zoom data was passed. The camera is shifted right by the distance
                // from the view's left-middle point to the location's left edge, then shifted back
                // by a scaled half of the width mismatch between the view and the lot.
                if (offsetConfigForLocation)
                {
                    var screenBL = focusCamera.ScreenToWorldPoint(new Vector3(0, 0, Instance.startingDistance));
                    var screenTR = focusCamera.ScreenToWorldPoint(new Vector3(width, h, Instance.startingDistance));
                    Rect screenWB = new Rect();
                    screenWB.min = screenBL;
                    screenWB.max = screenTR;
                    var t = Mathf.Abs(screenWB.width - worldWH.x);

                    var mid = focusCamera.ScreenToWorldPoint(new Vector3(0, h * 0.5f, Instance.startingDistance));
                    var leftMid = location.transform.position;
                    leftMid.x -= worldWH.x * 0.5f;
                    leftMid.z = mid.z;

                    position += focusCamera.transform.right * Mathf.Abs(leftMid.x - mid.x);

                    var adjust = 1.25f * 2f;
                    position -= focusCamera.transform.right * (t * 0.5f) * adjust;

                    focusCamera.transform.position = position;
                }
                else if (!useDefaultZoomData && zoomData.HasValue)
                {
                    var screenBL = focusCamera.ScreenToWorldPoint(new Vector3(0, 0, Instance.startingDistance));
                    var screenTR = focusCamera.ScreenToWorldPoint(new Vector3(width, h, Instance.startingDistance));

                    var offsets = new Vector4();
                    offsets.x = zoomData.Value.ViewBounds.xMin - zoomData.Value.WorldBounds.xMin;
                    offsets.y = zoomData.Value.ViewBounds.yMin - zoomData.Value.WorldBounds.yMin;
                    offsets.z = zoomData.Value.ViewBounds.xMax - zoomData.Value.WorldBounds.xMax;
                    offsets.w = zoomData.Value.ViewBounds.yMax - zoomData.Value.WorldBounds.yMax;

                    Dalrolin.Unity.Debugging.DrawRectangle(new Rect()
                    {
                        min = screenBL,
                        max = screenTR,
                        center = location.transform.position
                    },location.transform.position.z, Color.red,60);
                }
            }
            
            // Applied after the offset, so the margin does not affect the screen-to-world points
            // used above.
            focusCamera.orthographicSize = zoomAmount + margin;
        }
    }
}
