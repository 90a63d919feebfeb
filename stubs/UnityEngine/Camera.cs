// Engine stand-in: Camera with a real perspective projection (screen origin bottom-left, Unity's convention); it renders nothing.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        float? aspect_;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture { get; set; }

        /// <summary>The first enabled camera of an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.AllGameObjects)
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                        foreach (var cam in go.GetComponents<Camera>()) if (cam.enabled) return cam;
                return null;
            }
        }

        float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public int pixelWidth { get { return (int)(TargetWidth * rect.width); } }
        public int pixelHeight { get { return (int)(TargetHeight * rect.height); } }

        /// <summary>Width over height of the pixel rect unless set.</summary>
        public float aspect
        {
            get { return aspect_ ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { aspect_ = value; }
        }
        public void ResetAspect() { aspect_ = null; }

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            backgroundColor = other.backgroundColor; depth = other.depth; rect = other.rect;
            targetTexture = other.targetTexture; aspect_ = other.aspect_;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        float TanHalfFov { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        // Screen pixels -> normalised device x, y in [-1, 1].
        Vector2 ScreenToNdc(Vector3 p)
        {
            return new Vector2((p.x - rect.x * TargetWidth) / pixelWidth * 2f - 1f, (p.y - rect.y * TargetHeight) / pixelHeight * 2f - 1f);
        }

        Vector3 CameraPoint(Vector3 screen, float z)
        {
            Vector2 ndc = ScreenToNdc(screen);
            return new Vector3(ndc.x * TanHalfFov * aspect * z, ndc.y * TanHalfFov * z, z);
        }

        /// <summary>A ray from the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 local = CameraPoint(position, 1f);
            Quaternion rot = transform.rotation;
            return new Ray(transform.position + rot * (local * nearClipPlane), rot * local);
        }

        /// <summary>position.z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + transform.rotation * CameraPoint(position, position.z);
        }

        /// <summary>Pixels from the bottom left; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = local.z, w = z == 0f ? 1e-6f : z;
            float nx = local.x / (w * TanHalfFov * aspect), ny = local.y / (w * TanHalfFov);
            return new Vector3(rect.x * TargetWidth + (nx + 1f) * 0.5f * pixelWidth, rect.y * TargetHeight + (ny + 1f) * 0.5f * pixelHeight, z);
        }
    }
}
