// Stand-in for DOTween's ShortcutExtensions (DOTween is not in this build): the transform tweens the game starts, and DOKill.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// Kills the tweens on this component (completing them first if complete is true).
        /// </summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new ValueTweener<Vector3>(target, () => target.localPosition, v => target.localPosition = snapping ? Round(v) : v,
                endValue, duration, LerpVector, AddVector);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new ValueTweener<float>(target, () => target.localPosition.x, x =>
            {
                Vector3 p = target.localPosition;
                p.x = snapping ? (float)Math.Round(x) : x;
                target.localPosition = p;
            }, endValue, duration, LerpFloat, AddFloat);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return new ValueTweener<float>(target, () => target.localPosition.y, y =>
            {
                Vector3 p = target.localPosition;
                p.y = snapping ? (float)Math.Round(y) : y;
                target.localPosition = p;
            }, endValue, duration, LerpFloat, AddFloat);
        }

        /// <summary>
        /// Tweens localEulerAngles; in Fast mode an absolute end is reached the short way round.
        /// </summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            ValueTweener<Vector3> tween = new ValueTweener<Vector3>(target, () => target.localEulerAngles, v => target.localEulerAngles = v,
                endValue, duration, LerpVector, AddVector);
            tween.m_Lerp = (a, b, k) =>
            {
                // Only Fast and FastBeyond360 are told apart; LocalAxisAdd and WorldAxisAdd fall
                // through to the short-way Euler lerp, whereas DOTween adds the end value as a
                // rotation about the local or world axes.
                if (mode == RotateMode.FastBeyond360 || tween.m_Relative)
                {
                    return LerpVector(a, b, k);
                }
                return a + new Vector3(DeltaAngle(a.x, b.x), DeltaAngle(a.y, b.y), DeltaAngle(a.z, b.z)) * k;
            };
            return tween;
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v,
                endValue, duration, LerpVector, AddVector);
        }

        /// <summary>
        /// Swings localEulerAngles about where they are, by up to strength, vibrato times over the
        /// duration (dying away when fadeOut), and ends where it started.
        /// </summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            ValueTweener<Vector3> tween = new ValueTweener<Vector3>(target, () => target.localEulerAngles, v => target.localEulerAngles = v,
                Vector3.zero, duration, (a, b, k) =>
                {
                    if (k >= 1f)
                    {
                        return b;
                    }
                    // randomness is ignored: each swing follows the strength vector along a sine,
                    // whereas DOTween picks random shake directions within randomness degrees.
                    float swing = (float)Math.Sin(k * vibrato * 2.0 * Math.PI) * (fadeOut ? 1f - k : 1f);
                    return a + strength * swing;
                }, AddVector);
            tween.m_Relative = true;
            tween.m_Ease = Ease.Linear;
            return tween;
        }

        internal static Vector3 LerpVector(Vector3 a, Vector3 b, float k)
        {
            return a + (b - a) * k;
        }

        internal static float LerpFloat(float a, float b, float k)
        {
            return a + (b - a) * k;
        }

        static Vector3 AddVector(Vector3 a, Vector3 b)
        {
            return a + b;
        }

        static float AddFloat(float a, float b)
        {
            return a + b;
        }

        static Vector3 Round(Vector3 v)
        {
            return new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
        }

        static float DeltaAngle(float from, float to)
        {
            float delta = (to - from) % 360f;
            if (delta > 180f)
            {
                delta -= 360f;
            }
            else if (delta < -180f)
            {
                delta += 360f;
            }
            return delta;
        }
    }
}
