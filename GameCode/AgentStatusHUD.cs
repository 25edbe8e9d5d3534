/*
 * Runs a per-agent head-up display with two parts: a fill image that shows the progress of a timed
 * action, and two bubbles that show icons by name. StartAction records TimeSystem.totalTime and a
 * length, then shows the fill's parent. The owner must call OnUpdate every frame. That call
 * advances the fill and hides it once the length has passed, which also clears target. Bubble
 * icons are built as "Angry_" or "Emoji_" plus a name.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode
{
    public class AgentStatusHUD : MonoBehaviour
    {
        /// <summary>
        /// Starts true so that the assignment to false in Awake differs from it and runs the
        /// setter, which hides the runner and clears target on spawn.
        /// </summary>
        private bool _actionRunnerActive = true;

        public Image actionRunner;

        public object target;

        public UI.AngryBubble angryBubble;

        public UI.AngryBubble angryBubbleBig;

        public UI.Harvester Harvester { get; private set; }

        public bool IsEmoji => angryBubble.gameObject.activeSelf || angryBubbleBig.gameObject.activeSelf;

        /// <summary>
        /// The setter acts only on a real change. It resets fillAmount to 0, shows or hides the
        /// runner's parent, and on deactivation clears target.
        /// </summary>
        bool ActionRunnerActive
        {
            get => _actionRunnerActive;
            set
            {
                if (_actionRunnerActive != value)
                {
                    _actionRunnerActive = value;
                    actionRunner.fillAmount = 0;

                    ShowRunner(value);
                    if (!value)
                    {
                        OnInActive();
                    }
                }
            }
        }

        public static AgentStatusHUD Create(Transform parent)
        {
            // Copies the component from the "AgentHUD" asset under parent. The false argument
            // keeps the prefab's local transform instead of its world position.
            return Instantiate(Core.ClassSingleton<AssetManager>.instance.GetComponent<AgentStatusHUD>("AgentHUD"),
                parent, false);
        }

        void Awake()
        {
            // Searches inactive children too, so a disabled harvester is still found; OnUpdate
            // uses it every frame.
            Harvester = GetComponentInChildren<UI.Harvester>(true);
            GetComponent<Canvas>().worldCamera = Core.Singleton<CameraController>.instance.Camera;
            // Because the field starts true, this goes through the setter and leaves the HUD
            // hidden until StartAction.
            ActionRunnerActive = false;
        }

        void ShowRunner(bool show)
        {
            actionRunner.SetParentActive(show);
        }

        void OnInActive()
        {
            target = null;
        }

        #region Action Progress

        float _startTime;
        float _actionTimeLength;

        public void StartAction(float time, object t = null)
        {
            // Calling this while a run is in progress restarts the timer and replaces target.
            _startTime = TimeSystem.totalTime;
            _actionTimeLength = time;
            ActionRunnerActive = true;
            target = t;
        }

        /// <summary>
        /// Runs every frame, even while hidden. In that case the setter ignores the repeated false.
        /// Example: a run started at totalTime 10 with length 4 fills to 0.5 at 12 and hides at 14.
        /// A zero length ends on the first call, because delta is never negative.
        /// </summary>
        void ActionRunning()
        {
            var delta = TimeSystem.totalTime - _startTime;
            actionRunner.fillAmount = delta / _actionTimeLength;
            if (delta >= _actionTimeLength)
            {
                ActionRunnerActive = false;
            }
        }

        public void StopProgress(object t)
        {
            // Both sides are object, so == compares references. A null t stops a run that was
            // started without a target.
            if (target == t)
                ActionRunnerActive = false;
        }

        #endregion

        #region Angry

        string GetAngryIconPath(string type)
        {
            return "Angry_" + type;
        }

        string GetEmojiIconPath(string type)
        {
            return "Emoji_" + type;
        }

        /// <summary>
        /// 在大的基础上加个小的在头顶
        /// </summary>
        /// <param name="type"></param>
        public void PopDoubleAngry(Config.RoomType type)
        {
            // The big bubble uses "Angry_Sad". The small one uses the enum name, for example
            // RoomType.BarRoom gives "Angry_BarRoom".
            PopBigAngry();
            PopSmallAngry(type.ToString());
        }

        public void PopBigAngry(string angryName = "Sad")
        {
            // The default name makes the icon path "Angry_Sad".
            angryBubbleBig.Show(GetAngryIconPath(angryName), 1);
        }

        void PopSmallAngry(string type)
        {
            angryBubble.Show(GetAngryIconPath(type));
        }

        public void PopSmallEmoji(string path, float speed = 1f)
        {
            angryBubble.Show(GetEmojiIconPath(path), 0.5f, speed);
        }

        public void PopRandomSmall(float speed = 1f)
        {
            // The int overload of Random.Range excludes the maximum, so the names run from
            // "Emoji_1" to "Emoji_12".
            PopSmallEmoji(UnityEngine.Random.Range(1, 13).ToString(), speed);
        }

        public void StopAngry()
        {
            angryBubble.Stop();
            angryBubbleBig.Stop();
        }

        #endregion

        /// <summary>
        /// Advances the progress first, then the harvester, which Awake must already have found.
        /// </summary>
        public void OnUpdate(float deltaTime)
        {
            ActionRunning();
            Harvester.OnUpdate(deltaTime);
        }
    }
}
