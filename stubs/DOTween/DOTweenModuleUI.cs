// Stand-in for DOTween's UI module (DOTween is not in this build): fades, colours, fill and text of uGUI elements.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new ValueTweener<float>(target, () => target.alpha, a => target.alpha = a,
                endValue, duration, ShortcutExtensions.LerpFloat, (a, b) => a + b);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return FadeGraphic(target, endValue, duration);
        }

        public static Tweener DOFade(this Text target, float endValue, float duration)
        {
            return FadeGraphic(target, endValue, duration);
        }

        public static Tweener DOColor(this Image target, Color endValue, float duration)
        {
            return new ValueTweener<Color>(target, () => target.color, c => target.color = c,
                endValue, duration, LerpColor, (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a));
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return new ValueTweener<float>(target, () => target.fillAmount, f => target.fillAmount = f,
                endValue, duration, ShortcutExtensions.LerpFloat, (a, b) => a + b);
        }

        /// <summary>
        /// Writes endValue into the text a share at a time over the duration (no scrambled
        /// characters are shown).
        /// </summary>
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            // richTextEnabled is ignored here, so a partial string can end inside a rich-text tag,
            // whereas DOTween with richTextEnabled keeps tags whole while writing.
            return new ValueTweener<string>(target, () => target.text, s => target.text = s,
                endValue ?? string.Empty, duration, (a, b, k) => k >= 1f ? b : b.Substring(0, (int)(b.Length * Math.Max(0f, k))), null);
        }

        static Tweener FadeGraphic(Graphic target, float endValue, float duration)
        {
            return new ValueTweener<float>(target, () => target.color.a, a =>
            {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, ShortcutExtensions.LerpFloat, (a, b) => a + b);
        }

        static Color LerpColor(Color a, Color b, float k)
        {
            return new Color(a.r + (b.r - a.r) * k, a.g + (b.g - a.g) * k, a.b + (b.b - a.b) * k, a.a + (b.a - a.a) * k);
        }
    }
}
