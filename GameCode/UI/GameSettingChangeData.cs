/*
 * Carries one named game setting and whether it is switched on.
 */
namespace GameCode.UI
{
    /// <summary>修改游戏设置参数</summary>
    public struct GameSettingChangeData
    {
        public string name;
        public bool isOn;
    }
}
