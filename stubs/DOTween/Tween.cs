// Stand-in for DOTween's Tween and Tweener (DOTween is not in this build): a value animated over its duration by the frame loop.
using System;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        InOutSine,
        OutCirc,
        OutExpo,
        InBack,
        OutBack,
        InOutBack,
        OutBounce,
        OutElastic
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360
    }

    public enum ScrambleMode
    {
        None,
        Numerals
    }

    /// <summary>
    /// An animation: its speed (timeScale) and its callbacks. The settings chain
    /// (TweenSettingsExtensions) fills the internal fields before the first frame.
    /// </summary>
    public abstract class Tween
    {
        public float timeScale = 1f;
        public TweenCallback onComplete;
        public TweenCallback<int> onWaypointChange;

        internal object m_Target;
        internal object m_Id;
        internal float m_Duration;
        internal float m_Delay;
        internal int m_Loops = 1;
        internal LoopType m_LoopType;
        internal Ease m_Ease = Ease.OutQuad;
        internal float m_Overshoot = 1.70158f;
        internal bool m_Relative;
    }

    /// <summary>
    /// A tween of one value from where it is to an end value. The start value is read when the
    /// delay has passed (From tweens read it and jump to their start on their first frame), so
    /// tweens queued one after another on the same value chain up as in DOTween.
    /// </summary>
    public abstract class Tweener : Tween
    {
        internal bool m_IsFrom;
        internal bool m_Started;
        internal float m_Elapsed;

        internal abstract void Startup();

        internal abstract void Apply(float k);

        /// <summary>
        /// Advances by dt seconds; true once the last loop has ended (the end value is then set).
        /// </summary>
        internal bool Advance(float dt)
        {
            if (m_IsFrom && !m_Started)
            {
                Startup();
            }
            if (m_Delay > 0f)
            {
                m_Delay -= dt;
                if (m_Delay > 0f)
                {
                    return false;
                }
                dt = -m_Delay;
                m_Delay = 0f;
            }
            if (!m_Started)
            {
                Startup();
            }
            m_Elapsed += dt;
            if (m_Duration <= 0f)
            {
                Apply(FinalPosition());
                return true;
            }
            int loop = (int)(m_Elapsed / m_Duration);
            if (m_Loops != -1 && loop >= Math.Max(1, m_Loops))
            {
                Apply(FinalPosition());
                return true;
            }
            float t = (m_Elapsed - loop * m_Duration) / m_Duration;
            bool backwards = m_LoopType == LoopType.Yoyo && loop % 2 == 1;
            Apply(EaseCurve.Evaluate(m_Ease, backwards ? 1f - t : t, m_Overshoot));
            return false;
        }

        /// <summary>
        /// Sends the value to where the last loop ends (the start after an even number of yoyos).
        /// </summary>
        internal void Finish()
        {
            if (!m_Started)
            {
                Startup();
            }
            Apply(FinalPosition());
        }

        float FinalPosition()
        {
            return m_LoopType == LoopType.Yoyo && m_Loops > 0 && m_Loops % 2 == 0 ? 0f : 1f;
        }
    }

    /// <summary>
    /// Tweener over a value reached through a getter and setter (a position, a colour, a text).
    /// </summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        readonly Func<T> m_Get;
        readonly Action<T> m_Set;
        readonly T m_EndValue;
        readonly Func<T, T, T> m_Add;
        internal Func<T, T, float, T> m_Lerp;
        T m_From;
        T m_To;

        internal ValueTweener(object target, Func<T> get, Action<T> set, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            m_Target = target;
            m_Get = get;
            m_Set = set;
            m_EndValue = endValue;
            m_Duration = duration;
            m_Lerp = lerp;
            m_Add = add;
            DOTween.Add(this);
        }

        internal override void Startup()
        {
            m_Started = true;
            T current = m_Get();
            T target = m_Relative && m_Add != null ? m_Add(current, m_EndValue) : m_EndValue;
            if (m_IsFrom)
            {
                m_From = target;
                m_To = current;
                m_Set(m_From);
            }
            else
            {
                m_From = current;
                m_To = target;
            }
        }

        internal override void Apply(float k)
        {
            m_Set(m_Lerp(m_From, m_To, k));
        }
    }

    /// <summary>
    /// The easing curves (Robert Penner's equations, as DOTween uses them) from time 0..1 to
    /// progress; overshoot is the back amount or the elastic amplitude.
    /// </summary>
    internal static class EaseCurve
    {
        internal static float Evaluate(Ease ease, float t, float overshoot)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return -t * (t - 2f);
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InOutSine:
                    return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.OutCirc:
                    return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.OutExpo:
                    return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InBack:
                    return t * t * ((overshoot + 1f) * t - overshoot);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((overshoot + 1f) * t + overshoot) + 1f;
                case Ease.InOutBack:
                    {
                        float s = overshoot * 1.525f;
                        t *= 2f;
                        if (t < 1f)
                        {
                            return 0.5f * (t * t * ((s + 1f) * t - s));
                        }
                        t -= 2f;
                        return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
                    }
                case Ease.OutBounce:
                    if (t < 1f / 2.75f)
                    {
                        return 7.5625f * t * t;
                    }
                    if (t < 2f / 2.75f)
                    {
                        t -= 1.5f / 2.75f;
                        return 7.5625f * t * t + 0.75f;
                    }
                    if (t < 2.5f / 2.75f)
                    {
                        t -= 2.25f / 2.75f;
                        return 7.5625f * t * t + 0.9375f;
                    }
                    t -= 2.625f / 2.75f;
                    return 7.5625f * t * t + 0.984375f;
                case Ease.OutElastic:
                    {
                        if (t <= 0f || t >= 1f)
                        {
                            return t <= 0f ? 0f : 1f;
                        }
                        const float period = 0.3f;
                        float amplitude = overshoot;
                        float shift;
                        if (amplitude < 1f)
                        {
                            amplitude = 1f;
                            shift = period / 4f;
                        }
                        else
                        {
                            shift = period / (2f * (float)Math.PI) * (float)Math.Asin(1f / amplitude);
                        }
                        return amplitude * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - shift) * (2f * Math.PI) / period) + 1f;
                    }
            }
            return t;
        }
    }
}
