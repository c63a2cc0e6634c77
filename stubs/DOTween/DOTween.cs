// Stand-in for DOTween's DOTween class (DOTween is not in this build): the running tweens, advanced each frame, killed or completed by target or id.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Keeps the running tweens. A hidden "[DOTween]" object (DontDestroyOnLoad), made with the
    /// first tween, advances them by Time.deltaTime each frame; a tween whose target has been
    /// destroyed is dropped.
    /// </summary>
    public class DOTween
    {
        static readonly List<Tweener> s_Tweens = new List<Tweener>();
        static DOTweenComponent s_Driver;

        /// <summary>
        /// Completes the tweens with this target or id (infinitely looping ones excepted) and
        /// returns how many were completed.
        /// </summary>
        public static int Complete(object targetOrId, bool withCallbacks = false)
        {
            int count = 0;
            foreach (Tweener tween in s_Tweens.ToArray())
            {
                if (Matches(tween, targetOrId) && tween.m_Loops != -1 && s_Tweens.Remove(tween))
                {
                    tween.Finish();
                    Completed(tween);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Stops the tweens with this target or id, first sending them to their end when complete
        /// is true; returns how many were killed.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tweener tween in s_Tweens.ToArray())
            {
                if (Matches(tween, targetOrId) && s_Tweens.Remove(tween))
                {
                    if (complete)
                    {
                        tween.Finish();
                        Completed(tween);
                    }
                    count++;
                }
            }
            return count;
        }

        internal static void Add(Tweener tween)
        {
            if (s_Driver == null)
            {
                // A new driver means a new run of the engine: tweens of the old one went with it.
                s_Tweens.Clear();
                GameObject driver = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(driver);
                s_Driver = driver.AddComponent<DOTweenComponent>();
            }
            s_Tweens.Add(tween);
        }

        internal static void Update(float deltaTime)
        {
            foreach (Tweener tween in s_Tweens.ToArray())
            {
                if (!s_Tweens.Contains(tween))
                {
                    continue;
                }
                Object target = tween.m_Target as Object;
                if (!ReferenceEquals(target, null) && target == null)
                {
                    s_Tweens.Remove(tween);
                    continue;
                }
                if (tween.Advance(deltaTime * tween.timeScale) && s_Tweens.Remove(tween))
                {
                    Completed(tween);
                }
            }
        }

        static bool Matches(Tween tween, object targetOrId)
        {
            return ReferenceEquals(tween.m_Target, targetOrId) || (tween.m_Id != null && tween.m_Id.Equals(targetOrId));
        }

        static void Completed(Tween tween)
        {
            if (tween.onComplete != null)
            {
                tween.onComplete();
            }
        }
    }

    /// <summary>
    /// The hidden behaviour that runs the tweens with the frame loop.
    /// </summary>
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.Update(Time.deltaTime);
        }
    }
}
