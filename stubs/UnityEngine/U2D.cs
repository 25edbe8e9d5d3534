// Stand-in for Unity's UnityEngine.U2D sprite atlases (SpriteAtlas, SpriteAtlasManager): a blank atlas packs no sprites.
using System;
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        [SerializeField] private List<Sprite> m_PackedSprites = new List<Sprite>();

        /// <summary>A copy of the packed sprite of that name, or null when the atlas has none, as Unity answers.</summary>
        public Sprite GetSprite(string name)
        {
            foreach (var sprite in m_PackedSprites)
            {
                if (sprite != null && sprite.name == name) return Object.Instantiate(sprite);
            }
            return null;
        }
    }

    public static class SpriteAtlasManager
    {
        /// <summary>Raised by Unity for a late-bound atlas; no sprite here is late-bound, so it is never raised.</summary>
        public static event Action<string, Action<SpriteAtlas>> atlasRequested;
    }
}
