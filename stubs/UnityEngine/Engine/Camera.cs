// Stand-in for UnityEngine.Camera (Unity engine): settings holder with Camera.main, a simple unrotated orthographic/perspective
// projection over the Screen size, and Camera.onPreCull called once a frame for each enabled camera.

namespace UnityEngine
{
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4
    }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPreCull;

        private static readonly EngineSet<Camera> s_All = new EngineSet<Camera>(PreCull);

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public DepthTextureMode depthTextureMode { get; set; }

        public static Camera main
        {
            get
            {
                foreach (Camera cam in Enabled())
                {
                    if (cam.CompareTag("MainCamera"))
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        // Viewport: (0,0) bottom-left to (1,1) top-right; z is the depth in front of the camera (it looks down +z).
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            float halfHeight = orthographic ? orthographicSize : Mathf.Max(d.z, 1e-5f) * (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)Screen.width / Screen.height;
            return new Vector3(0.5f + d.x / (2f * halfHeight * aspect), 0.5f + d.y / (2f * halfHeight), d.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            // Scales by the full Screen size, where Unity uses the camera's pixel rect, so the two
            // agree only for a camera that fills the screen.
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        private static Camera[] Enabled()
        {
            return System.Array.FindAll(s_All.Live(), c => c.isActiveAndEnabled);
        }

        internal override void OnAttached()
        {
            s_All.Add(this);
        }

        internal override void OnDetached()
        {
            s_All.Remove(this);
        }

        private static void PreCull()
        {
            foreach (Camera cam in Enabled())
            {
                onPreCull?.Invoke(cam);
            }
        }
    }
}
