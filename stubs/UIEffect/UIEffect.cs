// Stand-in for the UIEffect package (Coffee.UIEffects): the effect component, which callers only find and enable or disable; nothing is drawn.
using UnityEngine;

namespace Coffee.UIEffects
{
    public class UIEffect : MonoBehaviour
    {
    }
}
