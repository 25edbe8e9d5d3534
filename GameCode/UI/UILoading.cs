/*
 * Shows a spinning loading indicator that closes when Hide is called with the same target object
 * that was passed to Show, or when the timer expires. Show stores the target in a static field
 * before opening the screen. Each frame rotates the circle and advances the timer, which is reset
 * on every open.
 */
namespace GameCode.UI
{
    using Core;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// 加载界面
    /// </summary>
    public class UILoading : UIController<UILoading>
    {
        public float timeout = 20f;
        public float rotateSpeed = 200f;
        public Image circle;
        /// <summary>
        /// This field is static, so only the latest Show target is remembered, and a second Show
        /// replaces it.
        /// </summary>
        private static object _target;
        private DeltaTimeCd _timer;
        private Transform _transform;

        protected override void OnAwake()
        {
            _timer = new DeltaTimeCd(timeout);
            _transform = circle.transform;
        }

        protected override void OnOpen()
        {
            _timer.Reset(false);
        }

        public override void OnUpdate(float deltaTime)
        {
            _transform.Rotate(0, 0, -rotateSpeed*deltaTime);
            // A timeout closes the screen with whatever target is current, so it closes even if
            // nobody calls Hide.
            if (_timer.Update(deltaTime)) InternalHide(_target);
        }

        static void InternalShow(object target)
        {
            _target = target;
        }

        static void InternalHide(object target)
        {
            // A Hide with a different target is logged and leaves the screen open.
            if (_target == target) Singleton<UIManager>.Instance.CloseUI<UILoading>();
            else
                Dbg.Error($"UILoading TargetMismatch: {target},{_target}");
        }

        public static void Show(object target = null)
        {
            InternalShow(target);
            OpenUI(loading =>
            {
            });
        }

        public static void Hide(object target = null)
        {
            InternalHide(target);
        }
    }
}
