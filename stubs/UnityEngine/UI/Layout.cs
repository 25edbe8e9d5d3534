// Stand-in for Unity's UnityEngine.UI scrolling and layout components (ScrollRect, CanvasScaler, layout groups): nothing is laid out; they keep what is set on them.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        /// <summary>0 = left, 1 = right.</summary>
        public float horizontalNormalizedPosition { get; set; }

        /// <summary>0 = bottom, 1 = top.</summary>
        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public class CanvasScaler : UIBehaviour
    {
        public float matchWidthOrHeight { get; set; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
    }
}
