/*
 * Lays out a jigsaw picture as a grid of per-piece sprites inside a pooled layout, and marks which
 * pieces the player has collected. Callers assign config and then call Draw. Draw looks up the
 * saved progress, spawns one image per cell and positions each image from the layout's size.
 */
using System;

using Config;

using Coffee.UIEffects;

using GameCode.Data;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    [Serializable]
    public class JigsawImage
    {
        public UIListItemImagePool pool;

        [NonSerialized]
        public ConfigJigsaw.Data config;
        [NonSerialized]
        public JigsawData data;

        public void Draw()
        {
            if (!pool.Initialized)
            {
                pool.Init(config.width * config.height);
            }

            pool.Clear();
            data = ListSaveData<JigsawData>.Find(config.id);

            var totalSize = pool.layout.GetComponent<RectTransform>().sizeDelta;
            // Each cell gets an equal share of the layout, so a 300-wide layout with width 3 gives
            // blocks 100 wide.
            var blockSize = new Vector2(totalSize.x / config.width, totalSize.y / config.height);
            var padding = totalSize / 2;
            for (var i = 1; i <= config.width; i++)
            {
                for (var j = 1; j <= config.height; j++)
                {
                    var block = pool.SpawnItem();
                    block.rectTransform.sizeDelta = blockSize;
                    block.rectTransform.localScale = config.scale;
                    var path = AssetHelper.JigsawImage(config, i, j);
                    UITool.SetImageSprite(block, path);

                    // Positions are relative to the layout's centre: in the 300/3 case x is -100,
                    // 0 and 100 for i = 1..3, and j = 1 is the top row because y is negated.
                    block.rectTransform.anchoredPosition = new Vector2((i - 1) * blockSize.x - padding.x + blockSize.x / 2, -(j - 1) * blockSize.y + padding.y - blockSize.y / 2);

                    // Missing save data counts as nothing collected, so every piece keeps its
                    // UIEffect on; the effect is turned off only for collected pieces.
                    SetImageGrayScale(block, data != null && data.HasPiece(i, j));
                }
            }
        }

        void SetImageGrayScale(Image image, bool collected)
        {
            image.GetComponent<UIEffect>().enabled = !collected;
        }
    }
}
