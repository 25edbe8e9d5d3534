// Stand-in for DOTween's shortcut extensions on Unity UI types (Image, ScrollRect).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensionsUI
    {
        /// <summary>Tweens the alpha of the image's colour.</summary>
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration)
        {
            return DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
        }

        /// <summary>Tweens fillAmount to endValue (kept within 0 … 1).</summary>
        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
        {
            return DOTween.To(() => target.fillAmount, x => target.fillAmount = x, Mathf.Clamp01(endValue), duration).SetTarget(target);
        }

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration)
        {
            return DOTween.To(() => target.horizontalNormalizedPosition, x => target.horizontalNormalizedPosition = x, endValue, duration).SetTarget(target);
        }
    }
}
