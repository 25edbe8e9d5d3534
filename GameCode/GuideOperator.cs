/*
 * Operator tutorial guide. Its helpers return 2D button positions or write a slot position to the
 * tree's FingerPos variable. OnBegin keeps the base pause of time, actors and hotel, then adds
 * gems and a tutorial operator and refreshes tutorial buttons and features. Its dialogue hook
 * shows or hides a highlight area for two specific config entries.
 */
using Config;
using GameCode.UI;
using Core;
using GameCode.Data;
using UnityEngine;

namespace GameCode
{
    public class GuideOperator : GuideBehaviour
    {
        /// <summary>
        /// Focuses the operator UI on the tutorial operator and stores its slot's position in
        /// FingerPos, throwing an exception when no slot is found.
        /// </summary>
        public void FindTutorialOperatorUISlot()
        {
            var ui = UIController<UIOperator>.Instance;
            var data = ui.FindOperatorOfType(OperatorUnlockType.Tutorial);
            ui.FocusOnOperator(data);
            var s = ui.FindOperatorSlot(data);
            if (s != null)
            {
                BehaviorTree.SetVariableValue("FingerPos", (Vector2)s.transform.position);
                return;
            }

            throw new System.Exception("FindTutorialOperatorUISlotNotFound");
        }

        public Vector2 FindOperatorTrainingButtonPos()
        {
            return UIManager.instance.FindCtrl<UIOperator>().detailPage.trainingButton.transform.position;
        }

        public Vector2 FindOperatorTrainingStatsButtonPos()
        {
            return UIManager.instance.FindCtrl<UIOperator>().detailPage.selector.list.GetComponentInChildren<UnityEngine.UI.Button>().transform.position;
        }

        public Vector2 FindMessageConfirmButtonPos()
        {
            return UIManager.instance.FindCtrl<UIMessage>().okButton.transform.position;
        }

        /// <summary>
        /// Grants gems equal to the SkipTrainingTimeGems config value read as an int, with 1 passed
        /// to AsInt.
        /// </summary>
        private void AddOperatorTrainingGems()
        {
            PlayerData.Data.AddGems(ConfigVariable.FindOfId(ConfigVariable.SkipTrainingTimeGems, true).AsInt(1), true);
        }

        public Vector2 FindOperatorDeployButtonPos()
        {
            return UIManager.instance.FindCtrl<UIOperator>().detailPage.deployButton.transform.position;
        }

        /// <summary>
        /// The position comes from UIHotelManage, which also focuses on that deploy button as part
        /// of the call.
        /// </summary>
        public Vector2 FindRoomManageDeployButtonPos() =>
            UIController<UIHotelManage>.Instance.FocusOnBuildHallRoomDeployButton();

        /// <summary>
        /// Entry 21005 highlights a 540 by 260 area at the detail page's grid layout, and entry
        /// 21006 removes it; other entries do nothing.
        /// </summary>
        public override void OnEnterDialogue()
        {
            if (guider.configData.id == 21005)
            {
                var pos = UIController<UIOperator>.Instance.detailPage
                        .GetComponentInChildren<UnityEngine.UI.GridLayoutGroup>()
                        .GetComponent<RectTransform>()
                    .position;
                UIController<UINovice>.Instance.ShowHighlightArea(pos, new Vector2(540, 260));
            }
            else if (guider.configData.id == 21006)
            {
                UIController<UINovice>.Instance.HideHighlightArea();
            }
        }

        public override void OnExitDialogue()
        {
        }

        public override void OnStartDialogue()
        {
        }

        public override void OnStopDialogue()
        {
        }

        public override void OnBeforeBehaviorStart(GuideStep step)
        {
        }

        /// <summary>
        /// Keeps the base pause, then adds gems and the tutorial operator before refreshing
        /// tutorial bindings and features.
        /// </summary>
        public override void OnBegin()
        {
            base.OnBegin();
            AddOperatorTrainingGems();
            HotelManager.instance.AddTutorialOperator();
            UIController<UIMain>.Instance.UpdateTutorialBindingButtons();
            FeatureManager.instance.SetFeature();
        }
    }
}
