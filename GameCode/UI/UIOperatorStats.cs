/*
 * Fills one row of the operator stat list with the stat icon, a localized title and a "level/max"
 * value, where the maximum depends on the operator's quality. Its button opens the stat's
 * description text.
 */
using Config;
using Core;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIOperatorStats : MonoBehaviour
    {
        public Text title;
        public Text value;
        public Image icon;
        public Button button;
        
        OpStatsType StatsType { get; set; }
        

        public void UpdateStats(OpStatsType type, Data.OperatorData data)
        {
            StatsType = type;
            UITool.SetImageSprite(icon, AssetHelper.OpStatsIcon(type), false);
            UITool.SetLocalizedString(title, nameof(UIOperator), "Stats/" + type);
            var level = data.GetStats(type);
            // Reads element 2 of the quality config entry as the cap; with 12 and 30 the row shows
            // "12/30".
            var maxLevel = ConfigVariable.GetOpQuality(data.quality).AsInt(2);
            value.text = level + "/" + maxLevel;
            
            // Removing before adding keeps a single listener when a reused row is updated again.
            button.onClick.RemoveListener(OnClickStatsDetail);
            button.onClick.AddListener(OnClickStatsDetail);
        }

        void OnClickStatsDetail()
        {
            // The description's {0} placeholder is emptied.
            UIMessage.ShowAsSingle(ConfigSkill.GetStatsDesc(StatsType).Replace("{0}", string.Empty));
        }
    }
}
