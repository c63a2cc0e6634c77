// Stand-in for UnityEngine's Physics (Unity is not in this build): ray casts against the colliders' world bounds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Ray casts against the bounds of enabled colliders on active GameObjects of the scenes, with
    /// layer masks. Raycast reports the nearest hit; a ray that starts inside a collider misses it.
    /// </summary>
    public class Physics
    {
        /// <summary>Every layer but "Ignore Raycast", Unity's default mask.</summary>
        internal const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            RaycastHit[] hits = RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers);
            if (hits.Length == 0)
            {
                return false;
            }
            hitInfo = hits[0];
            for (int i = 1; i < hits.Length; i++)
            {
                if (hits[i].distance < hitInfo.distance)
                {
                    hitInfo = hits[i];
                }
            }
            return true;
        }

        public static RaycastHit[] RaycastAll(Ray ray)
        {
            return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Object found in Object.FindObjectsOfType(typeof(Collider)))
            {
                Collider collider = (Collider)found;
                if (collider == null || !collider.enabled || !collider.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                float distance;
                // The hit test uses the collider's axis-aligned world bounds, not its shape, so a
                // rotated or non-box collider is hit anywhere inside its enclosing box. Unity, by
                // contrast, tests the collider's actual geometry.
                if (IntersectFromOutside(collider.bounds, ray, out distance) && distance <= maxDistance)
                {
                    RaycastHit hit = new RaycastHit();
                    hit.m_Collider = collider;
                    hit.distance = distance;
                    hit.point = ray.GetPoint(distance);
                    hits.Add(hit);
                }
            }
            return hits.ToArray();
        }

        /// <summary>Slab test; false when the box is behind the ray or holds its origin.</summary>
        static bool IntersectFromOutside(Bounds box, Ray ray, out float distance)
        {
            Vector3 lo = box.min;
            Vector3 hi = box.max;
            Vector3 o = ray.origin;
            Vector3 d = ray.direction;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            distance = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float la = axis == 0 ? lo.x : axis == 1 ? lo.y : lo.z;
                float ha = axis == 0 ? hi.x : axis == 1 ? hi.y : hi.z;
                if (da == 0f)
                {
                    if (oa < la || oa > ha)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (la - oa) / da;
                float t2 = (ha - oa) / da;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (tMin < 0f)
            {
                return false;
            }
            distance = tMin;
            return true;
        }
    }
}
