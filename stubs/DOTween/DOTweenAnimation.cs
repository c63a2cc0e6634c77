// Stand-in for DOTween's animation components (DOTween is not in this build): DOTweenAnimation, and DOTweenPath moving its object along its waypoints.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Base of the tween components; tween is the tween the component plays.
    /// </summary>
    public abstract class ABSAnimationComponent : MonoBehaviour
    {
        public Tween tween;
    }

    /// <summary>
    /// A tween set up in a scene's inspector. What it animates is inspector data that this build's
    /// scenes do not have, so there is nothing for it to play: its controls change nothing.
    /// </summary>
    public class DOTweenAnimation : ABSAnimationComponent
    {
        public void DOPlay()
        {
        }

        public void DOPlayBackwards()
        {
        }

        public void DOPlayForward()
        {
        }

        public void DOPlayNext()
        {
        }

        public void DORestart(bool fromHere = false)
        {
        }

        public void DORewind()
        {
        }
    }

    /// <summary>
    /// Moves its object in straight lines, at an even speed, from where it stands when Awake runs
    /// through the world-space waypoints wps, over duration seconds scaled by tween.timeScale.
    /// tween exists from construction, so other components can subscribe in their own Awake. It
    /// starts paused (autoPlay off); DORestart or DOPlay starts it. On the first frame of a run it
    /// fires tween.onWaypointChange(0), then onWaypointChange(i) on reaching wps[i - 1], then
    /// tween.onComplete at the end. Pausing from a callback stops the object at that waypoint.
    /// </summary>
    public class DOTweenPath : ABSAnimationComponent
    {
        public List<Vector3> wps = new List<Vector3>();
        public float duration = 1f;

        Vector3 m_StartPosition;
        bool m_Playing;
        bool m_Complete;
        float m_Progress;
        int m_NextWaypoint;
        int m_Run;

        public DOTweenPath()
        {
            tween = new PathTween();
        }

        void Awake()
        {
            m_StartPosition = transform.position;
        }

        public void DOPause()
        {
            m_Playing = false;
        }

        public void DOPlay()
        {
            m_Playing = !m_Complete;
        }

        /// <summary>
        /// Back to the start of the path (the current position when fromHere) and plays.
        /// </summary>
        public void DORestart(bool fromHere = false)
        {
            if (fromHere)
            {
                m_StartPosition = transform.position;
            }
            transform.position = m_StartPosition;
            m_Progress = 0f;
            m_NextWaypoint = 0;
            m_Complete = false;
            m_Playing = true;
            m_Run++;
        }

        void Update()
        {
            if (!m_Playing)
            {
                return;
            }
            int run = m_Run;
            if (m_NextWaypoint == 0)
            {
                m_NextWaypoint = 1;
                if (!FireWaypoint(0, run))
                {
                    return;
                }
            }
            float step = duration > 0f ? Time.deltaTime * tween.timeScale / duration : 1f;
            float target = Mathf.Min(1f, m_Progress + step);
            while (m_NextWaypoint <= wps.Count && WaypointProgress(m_NextWaypoint) <= target)
            {
                int index = m_NextWaypoint++;
                m_Progress = WaypointProgress(index);
                transform.position = wps[index - 1];
                if (!FireWaypoint(index, run))
                {
                    return;
                }
            }
            m_Progress = target;
            transform.position = PositionAt(m_Progress);
            if (m_Progress >= 1f)
            {
                m_Playing = false;
                m_Complete = true;
                if (tween.onComplete != null)
                {
                    tween.onComplete();
                }
            }
        }

        /// <summary>
        /// Fires onWaypointChange; false when the callback paused or restarted the path.
        /// </summary>
        bool FireWaypoint(int index, int run)
        {
            if (tween.onWaypointChange != null)
            {
                tween.onWaypointChange(index);
            }
            return m_Playing && run == m_Run;
        }

        Vector3 Point(int index)
        {
            return index == 0 ? m_StartPosition : wps[index - 1];
        }

        float TotalLength()
        {
            float length = 0f;
            for (int i = 1; i <= wps.Count; i++)
            {
                length += (Point(i) - Point(i - 1)).magnitude;
            }
            return length;
        }

        /// <summary>
        /// Share of the path (0..1) at which waypoint index is reached.
        /// </summary>
        float WaypointProgress(int index)
        {
            float total = TotalLength();
            if (total <= 0f)
            {
                return 1f;
            }
            float length = 0f;
            for (int i = 1; i <= index; i++)
            {
                length += (Point(i) - Point(i - 1)).magnitude;
            }
            return length / total;
        }

        Vector3 PositionAt(float progress)
        {
            if (wps.Count == 0)
            {
                return m_StartPosition;
            }
            float distance = progress * TotalLength();
            for (int i = 1; i <= wps.Count; i++)
            {
                Vector3 from = Point(i - 1);
                Vector3 to = Point(i);
                float segment = (to - from).magnitude;
                if (distance <= segment && segment > 0f)
                {
                    return from + (to - from) * (distance / segment);
                }
                distance -= segment;
            }
            return wps[wps.Count - 1];
        }

        /// <summary>
        /// The path's tween: its speed and callbacks (the component moves the object).
        /// Serializable so that Instantiate gives a clone its own tween rather than the original's.
        /// </summary>
        [Serializable]
        sealed class PathTween : Tween
        {
        }
    }
}
