// Stand-in for the Unity engine: Camera (plain data and plain projection math; renders nothing).
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
        public DepthTextureMode depthTextureMode = DepthTextureMode.None;
        public bool allowMSAA = true;

        float m_Aspect;
        bool m_AspectSet;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera cam in FindObjectsOfType<Camera>())
                    if (cam.enabled && cam.gameObject.activeInHierarchy && cam.gameObject.tag == "MainCamera")
                        return cam;
                return null;
            }
        }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        // pixelWidth / pixelHeight until a script sets it.
        public float aspect
        {
            get
            {
                if (m_AspectSet) return m_Aspect;
                return pixelHeight != 0 ? (float)pixelWidth / pixelHeight : 1f;
            }
            set { m_Aspect = value; m_AspectSet = true; }
        }

        // Nothing is rendered, so the replacement is not kept.
        public void SetReplacementShader(Shader shader, string replacementTag)
        {
        }

        // Point in the camera's own frame (x right, y up, z forward), without scale.
        Vector3 ToCameraSpace(Vector3 world)
        {
            return Quaternion.Inverse(transform.rotation) * (world - transform.position);
        }

        Vector3 FromCameraSpace(Vector3 local)
        {
            return transform.position + transform.rotation * local;
        }

        float TanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        // x, y in 0..1 across the view; z is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = ToCameraSpace(position);
            float nx, ny;
            if (orthographic)
            {
                nx = p.x / (orthographicSize * aspect);
                ny = p.y / orthographicSize;
            }
            else
            {
                float t = TanHalfFov;
                nx = p.x / (p.z * t * aspect);
                ny = p.y / (p.z * t);
            }
            return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        // The ray starts on the near plane and goes through the viewport point.
        public Ray ViewportPointToRay(Vector3 pos)
        {
            float nx = pos.x * 2f - 1f, ny = pos.y * 2f - 1f;
            if (orthographic)
            {
                Vector3 origin = FromCameraSpace(new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane));
                return new Ray(origin, transform.rotation * Vector3.forward);
            }
            float t = TanHalfFov;
            Vector3 dir = new Vector3(nx * t * aspect, ny * t, 1f);
            return new Ray(FromCameraSpace(dir * nearClipPlane), transform.rotation * dir);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            return ViewportPointToRay(new Vector3(pos.x / pixelWidth, pos.y / pixelHeight, pos.z));
        }
    }
}
