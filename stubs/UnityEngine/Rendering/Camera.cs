// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>What a camera clears to.</summary>
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    /// <summary>
    /// A camera: projection settings kept as set; the point conversions are computed from them, the transform and the
    /// screen (nothing is drawn).
    /// </summary>
    public class Camera : Behaviour
    {
        private static readonly List<Camera> s_Cameras = new List<Camera>();

        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [NonSerialized] private float? m_Aspect;
        [NonSerialized] private Matrix4x4? m_Projection;

        public Camera()
        {
            lock (s_Cameras) s_Cameras.Add(this);
        }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                lock (s_Cameras)
                {
                    s_Cameras.RemoveAll(c => c.m_Destroyed);
                    return s_Cameras.FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
                }
            }
        }

        /// <summary>The camera rendering now (none: nothing renders).</summary>
        public static Camera current => null;

        public static Camera[] allCameras
        {
            get
            {
                lock (s_Cameras) return s_Cameras.Where(c => !c.m_Destroyed && c.isActiveAndEnabled).ToArray();
            }
        }

        public static int allCamerasCount => allCameras.Length;

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public float stereoSeparation { get; set; }

        /// <summary>Normalized viewport rectangle.</summary>
        public Rect rect { get => m_Rect; set => m_Rect = value; }

        private int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>Viewport rectangle in pixels.</summary>
        public Rect pixelRect
        {
            get => new Rect(m_Rect.x * TargetWidth, m_Rect.y * TargetHeight, m_Rect.width * TargetWidth, m_Rect.height * TargetHeight);
            set => m_Rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public int scaledPixelWidth => pixelWidth;
        public int scaledPixelHeight => pixelHeight;

        /// <summary>Width over height (from the viewport unless set).</summary>
        public float aspect
        {
            get
            {
                if (m_Aspect.HasValue) return m_Aspect.Value;
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set => m_Aspect = value;
        }
        public void ResetAspect() => m_Aspect = null;

        /// <summary>The projection (from the settings unless set).</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection.HasValue) return m_Projection.Value;
                if (m_Orthographic)
                {
                    float h = m_OrthographicSize, w = h * aspect;
                    return Matrix4x4.Ortho(-w, w, -h, h, m_NearClipPlane, m_FarClipPlane);
                }
                return Matrix4x4.Perspective(m_FieldOfView, aspect, m_NearClipPlane, m_FarClipPlane);
            }
            set => m_Projection = value;
        }
        public void ResetProjectionMatrix() => m_Projection = null;
        public Matrix4x4 nonJitteredProjectionMatrix { get => projectionMatrix; set => projectionMatrix = value; }

        /// <summary>World to view space (the camera looks down -z in view space, as OpenGL).</summary>
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
        /// <summary>
        /// Unity gives the view-projection of the previous frame here; this stub gives the current
        /// one.
        /// </summary>
        public Matrix4x4 previousViewProjectionMatrix => projectionMatrix * worldToCameraMatrix;

        // ---- conversions ----

        /// <summary>Screen pixels (z: distance along the view) of a world point.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 vp = WorldToViewportPoint(position);
            return ViewportToScreenPoint(vp);
        }

        /// <summary>Viewport coordinates (0..1; z: distance along the view) of a world point.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(v.x, v.y, v.z, 1f);
            float w = clip.w == 0f ? 1f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -v.z);
        }

        /// <summary>The world point at screen pixels (x, y) and distance z along the view.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        /// <summary>The world point at viewport (x, y) and distance z along the view.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 view = ViewportToViewSpace(position, position.z);
            return cameraToWorldMatrix.MultiplyPoint3x4(view);
        }

        private Vector3 ViewportToViewSpace(Vector3 viewport, float distance)
        {
            Matrix4x4 inv = projectionMatrix.inverse;
            float nx = viewport.x * 2f - 1f, ny = viewport.y * 2f - 1f;
            Vector3 a = Unproject(inv, nx, ny, -1f), b = Unproject(inv, nx, ny, 1f);
            float dz = b.z - a.z;
            float t = Math.Abs(dz) < 1e-12f ? 0f : (-distance - a.z) / dz;
            return a + (b - a) * t;
        }

        private static Vector3 Unproject(Matrix4x4 inv, float x, float y, float z)
        {
            Vector4 p = inv * new Vector4(x, y, z, 1f);
            float w = p.w == 0f ? 1f : p.w;
            return new Vector3(p.x / w, p.y / w, p.z / w);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width > 0f ? (position.x - r.x) / r.width : 0f, r.height > 0f ? (position.y - r.y) / r.height : 0f, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        /// <summary>The ray from the camera through screen pixels (x, y).</summary>
        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(ScreenToViewportPoint(pos));

        public Ray ViewportPointToRay(Vector3 pos)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(pos.x, pos.y, m_NearClipPlane));
            Vector3 far = ViewportToWorldPoint(new Vector3(pos.x, pos.y, m_FarClipPlane));
            return new Ray(near, far - near);
        }

        /// <summary>Rendering: when a target texture is set, it is cleared to the background colour (nothing else is drawn).</summary>
        public void Render()
        {
            // Unity's Render draws the scene into the camera's target; this stub draws nothing and
            // only stores a clear colour on the target texture, the background colour for
            // SolidColor and clear otherwise.
            if (targetTexture != null) targetTexture.ClearColor = clearFlags == CameraClearFlags.SolidColor ? backgroundColor : Color.clear;
        }

        /// <summary>
        /// Unity's CopyFrom copies all of the camera's settings and its transform; this stub copies
        /// only the fields below plus position and rotation, so the target texture, masks other
        /// than culling, and the aspect or projection overrides stay as they were.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            m_Orthographic = other.m_Orthographic;
            m_OrthographicSize = other.m_OrthographicSize;
            m_FieldOfView = other.m_FieldOfView;
            m_NearClipPlane = other.m_NearClipPlane;
            m_FarClipPlane = other.m_FarClipPlane;
            m_Rect = other.m_Rect;
            backgroundColor = other.backgroundColor;
            clearFlags = other.clearFlags;
            cullingMask = other.cullingMask;
            depth = other.depth;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            lock (s_Cameras) s_Cameras.Remove(this);
        }
    }

    /// <summary>Drawing calls (nothing is drawn); Blit copies pixels between textures.</summary>
    public static class Graphics
    {
        /// <summary>
        /// An empty body here, unlike Unity, which draws the texture into the screen rectangle.
        /// </summary>
        public static void DrawTexture(Rect screenRect, Texture texture) { }

        /// <summary>Makes the render texture the active one.</summary>
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
    }

}
