// Stand-in for DOTween's TweenSettingsExtensions (DOTween is not in this build): the settings chain, read when the tween starts.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>
        /// Makes the tween run from the given value back to the current one; it jumps to the
        /// given value on its first frame, before any delay.
        /// </summary>
        public static T From<T>(this T t) where T : Tweener
        {
            t.m_IsFrom = true;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.m_Delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.m_Ease = ease;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            t.m_Ease = ease;
            t.m_Overshoot = overshoot;
            return t;
        }

        public static T SetId<T>(this T t, string stringId) where T : Tween
        {
            t.m_Id = stringId;
            return t;
        }

        /// <summary>
        /// loops -1 loops for ever.
        /// </summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.m_Loops = loops;
            t.m_LoopType = loopType;
            return t;
        }

        /// <summary>
        /// The end value is added to the value the tween starts from.
        /// </summary>
        public static T SetRelative<T>(this T t) where T : Tween
        {
            t.m_Relative = true;
            return t;
        }
    }
}
