/*
 * Card in the jigsaw list with a name and a preview; UpdateCard with a config fills both, and a
 * click opens the jigsaw screen's overview for the config drawn last.
 */
using Config;
using GameCode.Data;

using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIJigsawCard : MonoBehaviour
    {
        public Text cardName;
        public JigsawImage preview;

        public void UpdateCard(ConfigJigsaw.Data config)
        {
            cardName.text = config.name;

            preview.config = config;
            preview.Draw();
        }

        public void UpdateCard(JigsawData data)
        {
        }

        public void OnClickCard()
        {
            UIJigsaw.Instance.ShowOverview(preview.config.id);
        }
    }
}
