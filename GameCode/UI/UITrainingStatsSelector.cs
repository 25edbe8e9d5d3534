/*
 * Popup for choosing which stat to train. Show toggles the popup, and when showing it finds a
 * child of list named after each stat from Finance to Manage. It disables that child's button when
 * the operator's stat is at its maximum, and logs any name with no child. Each button calls
 * SelectStats with a stat value, which asks for confirmation and then invokes onSelect on the main
 * thread and closes. Close hides the popup through Show with a null operator, which is not read
 * when show is false.
 */
using GameCode.Data;
using MiniGame;
using SDK;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Core;
using Config;
using UniRx;
using System;

namespace GameCode.UI
{
    public class UITrainingStatsSelector : MonoBehaviour
    {
        public Button closeArea;
        public Action<OpStatsType> onSelect;
        public Transform list;

        void Awake()
        {
            closeArea.onClick.AddListener(Close);
        }

        public void Show(OperatorData od, bool show)
        {
            gameObject.SetActive(show);
            if (show)
            {
                // Loops over the enum range from Finance to Manage, so the stat values must stay
                // contiguous; each button is found by the stat's name.
                for (int i = (int) OpStatsType.Finance; i <= (int) OpStatsType.Manage; i++)
                {
                    OpStatsType type = (OpStatsType) i;
                    var stats = list.Find(type.ToString());
                    if (stats == null)
                    {
                        Dbg.Error(type.ToString());
                        continue;
                    }

                    // A maxed stat's button stays visible but cannot be pressed.
                    stats.GetComponent<Button>().interactable = !od.IsStatsMax(type);
                }
            }
        }

        public void Close()
        {
            if (gameObject.activeSelf)
            {
                Show(null, false);
            }
        }

        public void SelectStats(int type)
        {
            UIMessage.ShowAsDouble("UIOperator", "ConfirmTrainStats",
                () =>
                {
                    // The int is cast straight to OpStatsType, so each button must pass that
                    // stat's enum value.
                    onSelect?.InvokeOnMainThread((OpStatsType) type);
                    Close();
                });
        }
    }
}
