// Stand-in for UnityEngine's BoxCollider (Unity is not in this build): a box by centre and size in local space.
namespace UnityEngine
{
    /// <summary>
    /// Box collider; centre (0,0,0) and size (1,1,1) by default, as in Unity.
    /// </summary>
    public class BoxCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        Vector3 m_Size = Vector3.one;

        internal BoxCollider()
        {
        }

        public Vector3 center
        {
            get { return m_Center; }
            set { m_Center = value; }
        }

        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        internal override Bounds LocalBounds()
        {
            return new Bounds(m_Center, m_Size);
        }
    }
}
