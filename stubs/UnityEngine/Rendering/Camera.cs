// Stand-in for the engine's Camera (UnityEngine): view settings and a plain projection between world and screen (Screen's size).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float? fixedAspect;
        private Matrix4x4? customProjection;

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        // The first active and enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        // Width over height of the screen unless set.
        public float aspect
        {
            get => fixedAspect ?? (float)Screen.width / Screen.height;
            set => fixedAspect = value;
        }

        public Matrix4x4 projectionMatrix
        {
            get => customProjection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            set => customProjection = value;
        }

        public void ResetProjectionMatrix() => customProjection = null;

        // Screen pixels from the bottom-left; z is the distance in front of the camera along its view axis.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtent(local.z);
            return new Vector3((local.x / half.x * 0.5f + 0.5f) * Screen.width, (local.y / half.y * 0.5f + 0.5f) * Screen.height, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtent(position.z);
            Vector3 local = new Vector3((position.x / Screen.width - 0.5f) * 2f * half.x, (position.y / Screen.height - 0.5f) * 2f * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        // From the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.rotation * Vector3.forward : near - transform.position;
            return new Ray(near, direction);
        }

        // Half the width and height of the view at the given depth.
        private Vector2 HalfExtent(float depth)
        {
            float halfHeight = orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            return new Vector2(halfHeight * aspect, halfHeight);
        }
    }
}
