// Stand-in for UnityEngine's Plane (Unity is not in this build): normal and distance, Raycast as Unity documents it.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The plane dot(normal, p) + distance = 0.
    /// </summary>
    public struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal.normalized;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public Vector3 normal
        {
            get { return m_Normal; }
            set { m_Normal = value; }
        }

        public float distance
        {
            get { return m_Distance; }
            set { m_Distance = value; }
        }

        /// <summary>
        /// True when the ray meets the plane ahead of its origin. enter is the distance along the ray:
        /// 0 when the ray runs parallel, negative (and false) when the plane is behind.
        /// </summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, m_Normal);
            float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Mathf.Approximately(vdot, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }
}
