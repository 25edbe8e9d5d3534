// Stand-in for DOTween's shortcut extensions on the engine's core types (Component, Transform, RectTransform).
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>Kills the tweens whose target is this component (the DO* shortcuts and SetTarget); returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenRunner.Existing?.Kill(target, complete) ?? 0;
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return Vector(target, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>
        /// DOTween's DOMove also takes a snapping flag (default false); this stub has no such
        /// argument.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.position.x, x =>
            {
                var p = target.position;
                p.x = x;
                target.position = p;
            }, endValue, duration).SetTarget(target);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localPosition.y, y =>
            {
                var p = target.localPosition;
                p.y = y;
                target.localPosition = p;
            }, endValue, duration).SetTarget(target);
        }

        /// <summary>Tweens the local Euler angles.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            // This stub takes no RotateMode argument, unlike DOTween's DOLocalRotate, whose mode
            // defaults to RotateMode.Fast.
            return Vector(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration);
        }

        /// <summary>Moves by an offset, adding each frame's change to localPosition, so that several such tweens add up.</summary>
        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration)
        {
            var applied = Vector3.zero;
            return Vector(target, () => applied, v =>
            {
                target.localPosition += v - applied;
                applied = v;
            }, byValue, duration);
        }

        /// <summary>Shakes the scale away from its start by up to punch, vibrato half-swings that die out, and ends where it began.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            return new PunchTweener(target, punch, duration, vibrato, elasticity).SetTarget(target);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            // DOTween's DOAnchorPos also takes a snapping flag (default false); this stub has
            // none.
            return new TweenerCore<Vector2, Vector2, NoOptions>(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration).SetTarget(target);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return DOTween.To(() => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration).SetTarget(target);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return DOTween.To(() => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration).SetTarget(target);
        }

        private static Tweener Vector(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3, Vector3, NoOptions>(getter, setter, endValue, duration).SetTarget(target);
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>The options type of the tweens whose options nothing sets.</summary>
    internal struct NoOptions
    {
    }

    internal sealed class PunchTweener : Tweener
    {
        private readonly Transform m_Transform;
        private readonly Vector3 m_Punch;
        private readonly int m_Vibrato;
        private readonly float m_Elasticity;
        private Vector3 m_Start;

        public PunchTweener(Transform transform, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            m_Transform = transform;
            m_Punch = punch;
            m_Duration = duration;
            m_Vibrato = Mathf.Max(1, vibrato);
            m_Elasticity = elasticity;
            m_Ease = Ease.Linear;
        }

        internal override void Startup()
        {
            base.Startup();
            m_Start = m_Transform.localScale;
        }

        internal override void Apply(float eased, int increments)
        {
            var swing = Mathf.Sin(eased * m_Vibrato * Mathf.PI) * (1 - eased);
            if (swing < 0) swing *= m_Elasticity;
            m_Transform.localScale = m_Start + m_Punch * swing;
        }
    }
}
