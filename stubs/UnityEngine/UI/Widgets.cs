// Stand-in for two small UI widgets the game uses without defining them: SlicedFilledImage (a sliced Image that fills) and ScrollView (a list that renders its items through onItemRender).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A sliced image drawn up to fillAmount; the fill is the Image's.</summary>
    public class SlicedFilledImage : Image
    {
    }

    /// <summary>
    /// A plain list: numItems (set) or RefreshList renders items 0..numItems-1, each into a child of content made from
    /// the item template, through onItemRender(index, item); children beyond numItems are hidden.
    /// The template is itemTemplate, or else the first child of content, which then stays hidden as the template.
    /// </summary>
    public class ScrollView : UIBehaviour
    {
        /// <summary>The item that each row is copied from.</summary>
        public GameObject itemTemplate;

        /// <summary>Where the rows go; the view's own transform when not set.</summary>
        public RectTransform content;

        public UnityEvent<int, Transform> onItemRender = new UnityEvent<int, Transform>();

        [SerializeField] private uint m_NumItems;
        [NonSerialized] private List<GameObject> m_Items;
        [NonSerialized] private bool m_WarnedNoTemplate;

        /// <summary>0 = bottom, 1 = top (kept; every item is shown whatever the position).</summary>
        public float verticalNormalizedPosition { get; set; } = 1f;

        /// <summary>Setting the count renders the list again.</summary>
        public uint numItems
        {
            get => m_NumItems;
            set
            {
                m_NumItems = value;
                RefreshList();
            }
        }

        private Transform Content => content != null ? content : transform;

        private GameObject Template
        {
            get
            {
                if (itemTemplate == null && Content.childCount > 0)
                {
                    itemTemplate = Content.GetChild(0).gameObject;
                }
                if (itemTemplate != null && itemTemplate.transform.parent == Content && itemTemplate.activeSelf)
                {
                    itemTemplate.SetActive(false);
                }
                return itemTemplate;
            }
        }

        /// <summary>Renders every item again, in index order.</summary>
        public void RefreshList()
        {
            var template = Template;
            if (template == null)
            {
                if (m_NumItems > 0 && !m_WarnedNoTemplate)
                {
                    m_WarnedNoTemplate = true;
                    Debug.LogWarning($"ScrollView '{name}' has no item template: its {m_NumItems} items are not shown.");
                }
                return;
            }
            m_Items ??= new List<GameObject>();
            m_Items.RemoveAll(item => item == null);
            while (m_Items.Count < m_NumItems)
            {
                var item = Instantiate(template, Content, false);
                item.name = template.name + m_Items.Count;
                m_Items.Add(item);
            }
            for (var i = 0; i < m_Items.Count; i++)
            {
                var shown = i < m_NumItems;
                m_Items[i].SetActive(shown);
                if (shown) m_Items[i].transform.SetAsLastSibling();
            }
            for (var i = 0; i < m_NumItems; i++)
            {
                onItemRender.Invoke(i, m_Items[i].transform);
            }
        }
    }
}
