// Stand-in for UnityEngine's RaycastHit (Unity is not in this build): what Physics reports about a hit.
namespace UnityEngine
{
    /// <summary>
    /// The collider hit, the world point and the distance along the ray.
    /// </summary>
    public struct RaycastHit
    {
        internal Collider m_Collider;
        Vector3 m_Point;
        float m_Distance;

        public Collider collider
        {
            get { return m_Collider; }
        }

        public Vector3 point
        {
            get { return m_Point; }
            set { m_Point = value; }
        }

        public float distance
        {
            get { return m_Distance; }
            set { m_Distance = value; }
        }
    }
}
