// Stand-in for UnityEngine.Camera (engine rendering module): keeps its settings, computes its
// matrices and screen/viewport/world conversions from its transform; renders nothing, but passes
// each render through the image effects (OnRenderImage) on the camera's object.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;
        public bool hdr;
        /// <summary>Normalised viewport rectangle of the render target.</summary>
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        float? customAspect;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var cam in allCameras)
                    if (cam.gameObject.CompareTag("MainCamera"))
                        return cam;
                return null;
            }
        }

        /// <summary>Enabled cameras of active objects.</summary>
        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (var cam in FindObjectsOfType<Camera>())
                    if (cam.enabled && cam.gameObject.activeInHierarchy)
                        list.Add(cam);
                list.Sort((a, b) => a.depth.CompareTo(b.depth));
                return list.ToArray();
            }
        }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }

        public int pixelWidth { get { return Mathf.RoundToInt(pixelRect.width); } }
        public int pixelHeight { get { return Mathf.RoundToInt(pixelRect.height); } }

        /// <summary>Width over height of the pixel rect unless set explicitly.</summary>
        public float aspect
        {
            get
            {
                if (customAspect.HasValue) return customAspect.Value;
                var r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { customAspect = value; }
        }

        public void ResetAspect() { customAspect = null; }

        /// <summary>World to camera space: camera space looks down -z (right handed).</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
                return m;
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                var m = new Matrix4x4();
                float n = nearClipPlane, f = farClipPlane;
                if (orthographic)
                {
                    float h = orthographicSize, w = h * aspect;
                    m.m00 = 1f / w; m.m11 = 1f / h;
                    m.m22 = -2f / (f - n); m.m23 = -(f + n) / (f - n);
                    m.m33 = 1f;
                }
                else
                {
                    float t = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                    m.m00 = t / aspect; m.m11 = t;
                    m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n);
                    m.m32 = -1f;
                }
                return m;
            }
        }

        /// <summary>Viewport x,y in 0..1 over the camera rect; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = orthographic ? orthographicSize : local.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfW = halfH * aspect;
            return new Vector3(local.x / halfW * 0.5f + 0.5f, local.y / halfH * 0.5f + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = orthographic ? orthographicSize : position.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfW = halfH * aspect;
            var local = new Vector3((position.x * 2f - 1f) * halfW, (position.y * 2f - 1f) * halfH, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        /// <summary>Ray from the near plane through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            var near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var far = ViewportToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
            return new Ray(near, (far - near).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        /// <summary>
        /// Renders the camera once: nothing is drawn, but the enabled scripts on the camera's object
        /// that have OnRenderImage get it in component order, each one's destination being the next
        /// one's source and the last one's targetTexture (null: the screen).
        /// </summary>
        public void Render()
        {
            var effects = new List<MonoBehaviour>();
            foreach (var behaviour in GetComponents<MonoBehaviour>())
                if (behaviour.enabled && behaviour.enableCalled && PlayerLoop.FindRenderImageMethod(behaviour.GetType()) != null)
                    effects.Add(behaviour);
            if (effects.Count == 0) return;

            var r = pixelRect;
            int w = Mathf.Max(1, Mathf.RoundToInt(r.width)), h = Mathf.Max(1, Mathf.RoundToInt(r.height));
            var source = RenderTexture.GetTemporary(w, h, 24);
            for (int i = 0; i < effects.Count; i++)
            {
                var destination = i == effects.Count - 1 ? targetTexture : RenderTexture.GetTemporary(w, h, 0);
                PlayerLoop.SendRenderImage(effects[i], source, destination);
                RenderTexture.ReleaseTemporary(source);
                source = destination;
            }
        }

        /// <summary>The end of each frame: every enabled camera of an active object renders, in depth order.</summary>
        internal static void RenderAll()
        {
            foreach (var cam in allCameras)
                cam.Render();
        }
    }
}
