/*
 * Shows a star level and the progress toward the next star as a fill bar and a percentage, with
 * the maximum cost split into five equal stars.
 */
using DG.Tweening;
using GameCode.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    [System.Serializable]
    public class LevelStar
    {
        public TextMeshProUGUI level;
        public TextMeshProUGUI progress;
        public Image line;

        public void SetStar(int lv, float curr, float max, bool tween = true)
        {
            var perStar = max / 5d;
            // Progress is the part of curr above lv full stars, measured in stars: max 1000 gives
            // 200 per star, so lv 2 with curr 500 gives (500 - 400) / 200 = 0.5.
            var prog = (curr - lv * perStar) / perStar;
            SetStar(lv, (float)prog, tween);
        }
        
        private void SetStar(int lv, float prog, bool tween = true)
        {
            level.text = Mathf.Max(0, lv).ToString();
            if (tween)
            {
                line.DOFillAmount(prog, 0.5f);
            }
            else
            {
                line.fillAmount = prog;
            }

            // From five stars on, the label reads MAX, but the fill is still set to prog.
            if (lv >= 5)
            {
                progress.text = "MAX";
            }
            else
            {
                progress.text = prog.ToPercentString(true);
            }
        }
    }
}
