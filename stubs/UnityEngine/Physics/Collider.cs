// Stand-in for UnityEngine's Collider (Unity is not in this build): a shape known by its world-space bounds.
namespace UnityEngine
{
    /// <summary>
    /// Base of the colliders. bounds is the world-space box around the shape, from the transform;
    /// Physics casts rays against it.
    /// </summary>
    public class Collider : Component
    {
        bool m_Enabled = true;

        internal Collider()
        {
        }

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>The axis-aligned world box around the collider's local box.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds();
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 lo = local.min;
                Vector3 hi = local.max;
                Bounds world = new Bounds(m.MultiplyPoint3x4(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z);
                    world.Encapsulate(m.MultiplyPoint3x4(corner));
                }
                return world;
            }
        }

        /// <summary>The shape's box in the local space of its transform.</summary>
        internal virtual Bounds LocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
    }
}
