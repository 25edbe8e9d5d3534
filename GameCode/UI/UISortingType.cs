/*
 * UI sorting choice: bottom at 0 or top at 100.
 */
namespace GameCode.UI
{
    public enum UISortingType
    {
        /// <summary>最底层</summary>
        Bottom = 0,

        //最顶层
        Top = 100
    }
}
