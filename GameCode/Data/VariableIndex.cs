using Config;

namespace GameCode.Data
{
    /// <summary>
    /// Row ids of ConfigVariable.
    /// </summary>
    public enum VariableIndex
    {
        ExtendTimeLimit = ConfigVariable.DoubleTime,
        SchoolTime = ConfigVariable.SkipTrainingTimeGems,
    }
}
