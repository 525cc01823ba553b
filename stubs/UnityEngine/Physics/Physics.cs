// Stand-in for the Unity engine (UnityEngine): the physics module is inert here. Colliders (Collider, BoxCollider)
// keep their settings; Physics.Raycast finds nothing; RaycastHit is the (empty) result.
namespace UnityEngine
{
    public class Collider : Component
    {
        private bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        private Vector3 m_Size = Vector3.one;

        public Vector3 center { get; set; }

        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
    }

    public struct RaycastHit
    {
        private Collider m_Collider;
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;

        public Collider collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public float distance { get { return m_Distance; } }
    }

    public static class Physics
    {
        private static Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);

        public static Vector3 gravity { get { return s_Gravity; } set { s_Gravity = value; } }

        /// <summary>There is no physics scene here: nothing is hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }
}
