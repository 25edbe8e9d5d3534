/*
 * Pairs a layout parent and an item prefab with a ComponentPool, so list UIs spawn their entries
 * under that layout and recycle them. Init must run before SpawnItem, UnSpawnItem or Clear,
 * because the pool is null until then. The closed subclasses give serialized fields concrete
 * types.
 */
using System;
using Core;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    [Serializable]
    public class UIListItemPool<T> where T : Component
    {
        public Transform layout;
        public T prefab;

        public ComponentPool<T> pool;
        public bool Initialized => pool != null;

        public void Init(int capacity)
        {
            pool = new ComponentPool<T>(prefab, capacity);
        }

        public T Instantiate()
        {
            // This creates an item directly under the layout without using the pool, so it is not
            // returned by Clear.
            return UnityEngine.Object.Instantiate(prefab, layout, false);
        }


        public T SpawnItem()
        {
            return pool.Spawn(layout, false);
        }

        public void UnSpawnItem(T entry)
        {
            pool.Recycle((entry));
        }


        public void Clear()
        {
            pool.RecycleAll();
        }


        public void FocusOnSlot(Transform slot)
        {
            int count = layout.childCount;
            int index = slot.GetSiblingIndex();
            ScrollRect scrollRect = layout.GetComponentInParent<ScrollRect>();

            if (scrollRect)
            {
                // The halvings cancel, so the value is 1 − index / count. With 10 children, index
                // 0 scrolls to the top (1) and index 5 to the middle (0.5).
                scrollRect.verticalNormalizedPosition = 1 - ((((float) index) / 2) / (count / 2f));
            }
        }
    }


    [Serializable]
    public class UIListItemTransformPool : UIListItemPool<UnityEngine.Transform>
    {

    }

    [Serializable]
    public class UIListItemImagePool : UIListItemPool<Image>
    {

    }

    [Serializable]
    public class UIListItemRectTransformPool : UIListItemPool<RectTransform>
    {

    }

    [Serializable]
    public class UIListItemTogglePool : UIListItemPool<Toggle>
    {

    }
}
