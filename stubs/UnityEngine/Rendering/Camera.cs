// Stand-in for the Unity engine (UnityEngine): Camera, CameraClearFlags, Ray and Plane. Nothing is rendered, but the
// camera's projection is real: points map between world, viewport and screen space through the camera's transform
// with a perspective (fieldOfView) or orthographic (orthographicSize) projection onto its pixel rectangle (the
// target texture, else the screen). Camera.main is the first enabled camera tagged "MainCamera".
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }

        public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }

        public override string ToString() { return "Origin: " + m_Origin + ", Dir: " + m_Direction; }
    }

    public struct Plane
    {
        private Vector3 m_Normal;
        private float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal.normalized;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public Vector3 normal { get { return m_Normal; } }
        public float distance { get { return m_Distance; } }

        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, m_Normal);
            float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Mathf.Approximately(vdot, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }

    public class Camera : Behaviour
    {
        private RenderTexture m_TargetTexture;

        public Camera()
        {
            fieldOfView = 60f;
            orthographicSize = 5f;
            nearClipPlane = 0.3f;
            farClipPlane = 1000f;
            cullingMask = -1;
            clearFlags = CameraClearFlags.Skybox;
            backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
            rect = new Rect(0f, 0f, 1f, 1f);
            allowHDR = true;
            allowMSAA = true;
        }

        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras) if (c.gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>Enabled cameras on active objects, lowest depth first.</summary>
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.enabled) list.Add(c);
                }
                list.Sort((a, b) => a.depth.CompareTo(b.depth));
                return list.ToArray();
            }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }

        public float fieldOfView { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public float depth { get; set; }
        public int cullingMask { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public bool allowDynamicResolution { get; set; }

        /// <summary>The viewport rectangle (0..1) of the target.</summary>
        public Rect rect { get; set; }

        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        public Shader replacementShader { get; private set; }
        public string replacementTag { get; private set; }

        private int TargetWidth { get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; } }
        private int TargetHeight { get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; } }

        public Rect pixelRect
        {
            get
            {
                Rect r = rect;
                return new Rect(r.x * TargetWidth, r.y * TargetHeight, r.width * TargetWidth, r.height * TargetHeight);
            }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        public float aspect
        {
            get
            {
                Rect p = pixelRect;
                return p.height > 0f ? p.width / p.height : 1f;
            }
        }

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            replacementShader = shader;
            this.replacementTag = replacementTag;
        }

        public void ResetReplacementShader()
        {
            replacementShader = null;
            replacementTag = null;
        }

        /// <summary>Copies the other camera's settings (not its transform's parentage: position and rotation are copied).</summary>
        public void CopyFrom(Camera other)
        {
            // The game object's layer is not copied in this stub, while Unity's CopyFrom also sets
            // this camera's layer to match the other camera's.
            if (other == null) throw new ArgumentNullException("other");
            fieldOfView = other.fieldOfView;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            depth = other.depth;
            cullingMask = other.cullingMask;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            allowHDR = other.allowHDR;
            allowMSAA = other.allowMSAA;
            allowDynamicResolution = other.allowDynamicResolution;
            rect = other.rect;
            m_TargetTexture = other.m_TargetTexture;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        // ---- projection ----

        private Vector3 WorldToLocal(Vector3 p)
        {
            return Quaternion.Inverse(transform.rotation) * (p - transform.position);
        }

        private Vector3 LocalToWorld(Vector3 local)
        {
            return transform.position + transform.rotation * local;
        }

        private float HalfHeightAt(float z)
        {
            if (orthographic) return orthographicSize;
            return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = WorldToLocal(position);
            float halfH = HalfHeightAt(orthographic ? 1f : Mathf.Abs(local.z) < 1E-06f ? 1E-06f : local.z);
            float halfW = halfH * aspect;
            return new Vector3(0.5f + local.x / (2f * halfW), 0.5f + local.y / (2f * halfH), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = HalfHeightAt(position.z);
            float halfW = halfH * aspect;
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z);
            return LocalToWorld(local);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.width > 0f ? (position.x - p.x) / p.width : 0f, p.height > 0f ? (position.y - p.y) / p.height : 0f, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        /// <summary>position.z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            if (orthographic) return new Ray(near, transform.rotation * Vector3.forward);
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }
    }
}
