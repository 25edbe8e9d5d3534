/*
 * Base hooks for a tutorial guide. GuideController calls them at guide start and end, around
 * dialogues, and before and at each behaviour-tree step. Subclasses override them and use EndGuide
 * and GetUIObjectPos to steer the guide.
 */
using Core;
using BehaviorDesigner.Runtime;
using UnityEngine;
using GameCode.UI;

namespace GameCode
{
    public class GuideBehaviour : MonoBehaviour
    {
        protected GuideController guider;
        protected BehaviorTree BehaviorTree => guider.behaviorTree;

        private void Awake()
        {
            // Needs a GuideController on the same GameObject; without one, guider stays null and
            // EndGuide and BehaviorTree cannot work.
            guider = GetComponent<GuideController>();
        }

        protected void EndGuide()
        {
            guider.EndGuide();
        }

        /// <summary>
        /// The default start pauses game time, actors and the hotel, and OnEnd undoes the same
        /// three. An override that skips base must handle them itself.
        /// </summary>
        public virtual void OnBegin()
        {
            TimeSystem.instance.Active = false;
            ActorEngine.instance.Pause(true);
            HotelManager.instance.SetActive(false);
        }

        public virtual void OnEnd()
        {
            TimeSystem.instance.Active = true;
            ActorEngine.instance.Pause(false);
            HotelManager.instance.SetActive(true);
        }

        public virtual void OnStartDialogue()
        {
        }

        public virtual void OnEnterDialogue()
        {
        }

        public virtual void OnStopDialogue()
        {
        }

        public virtual void OnExitDialogue()
        {
        }

        public virtual void OnBeforeBehaviorStart(GuideStep step)
        {
        }

        public virtual void OnStartStep(GuideStep step)
        {
        }

        /// <summary>
        /// Looks up a UI controller by type name and then a child by transform path. On either miss
        /// it logs and returns Vector2.zero; otherwise it returns the child's world position
        /// without z.
        /// </summary>
        public Vector2 GetUIObjectPos(string uiName, string path)
        {
            var ctrl = UIManager.instance.FindCtrlOfTypeName(uiName);
            if (ctrl == null)
            {
                Dbg.Error("GetUIObjectPos error:" + uiName + " " + path);
                return Vector2.zero;
            }

            var t = ctrl.transform.Find(path);
            if (t == null)
            {
                Dbg.Error("GetUIObjectPos error:" + uiName + " " + path);
                return Vector2.zero;
            }

            return t.position;
        }
    }
}
