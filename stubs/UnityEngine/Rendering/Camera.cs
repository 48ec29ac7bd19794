// Stand-in for UnityEngine.Camera and Screen (Unity engine): projection over the screen or target texture size; Render draws nothing.
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }

    public enum RenderingPath
    {
        UsePlayerSettings = -1,
        Forward = 1
    }

    public enum DepthTextureMode
    {
        None = 0
    }

    public enum StereoTargetEyeMask
    {
        None = 0,
        Both = 3
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, unlike Unity, which reports the size of the current
        /// window or display; the fields are internal so a host can change the size.
        /// </summary>
        internal static int _width = 1920;
        internal static int _height = 1080;

        public static int width => _width;
        public static int height => _height;
    }

    public sealed class Camera : Behaviour
    {
        private float _aspect;
        private bool _aspectSet;
        internal int _renderCount;

        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
        public bool allowHDR = true;
        public bool allowMSAA = true;
        public bool allowDynamicResolution;
        public bool forceIntoRenderTexture;
        public bool useOcclusionCulling = true;
        public DepthTextureMode depthTextureMode;
        public StereoTargetEyeMask stereoTargetEye = StereoTargetEyeMask.Both;

        // The first enabled camera tagged MainCamera on an active object.
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsByType<Camera>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }

                return null;
            }
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        // Follows the pixel size until set, as Unity does until ResetAspect.
        public float aspect
        {
            get => _aspectSet ? _aspect : (float)pixelWidth / Mathf.Max(1, pixelHeight);
            set
            {
                _aspect = value;
                _aspectSet = true;
            }
        }

        public void Render() => _renderCount++;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = orthographic ? orthographicSize : local.z * HalfFovTangent;
            float nx = local.x / (halfHeight * aspect);
            float ny = local.y / halfHeight;
            return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, local.z);
        }

        // The screen point's z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float nx = position.x / pixelWidth * 2f - 1f;
            float ny = position.y / pixelHeight * 2f - 1f;
            float halfHeight = orthographic ? orthographicSize : position.z * HalfFovTangent;
            var local = new Vector3(nx * halfHeight * aspect, ny * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }

        private float HalfFovTangent => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
    }
}
