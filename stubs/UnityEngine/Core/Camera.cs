// Stand-in for UnityEngine.Camera (Unity is not here): Camera.main and the orthographic screen/viewport/world conversions through the camera's transform.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        const float NearClipPlane = 0.3f;

        [SerializeField] float m_OrthographicSize = 5f;

        public static Camera main
        {
            get
            {
                // Takes the first enabled, active camera in creation order, with no check of the
                // MainCamera tag that Unity uses.
                foreach (Camera c in Engine.s_Cameras)
                    if (c.m_Enabled && !c.m_Destroyed && c.gameObject.activeInHierarchy) return c;
                return null;
            }
        }

        public float aspect { get { return Screen.width / (float)Screen.height; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }

        /// <summary>
        /// The camera is always treated as orthographic; Unity's camera projects in perspective
        /// when orthographic is off, and this stub has no such setting.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x / (2f * m_OrthographicSize * aspect) + 0.5f, local.y / (2f * m_OrthographicSize) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * m_OrthographicSize * aspect, (position.y - 0.5f) * 2f * m_OrthographicSize, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, NearClipPlane)), transform.forward);
        }
    }
}
