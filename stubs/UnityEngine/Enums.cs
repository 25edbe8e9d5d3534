// Stand-in for Unity's plain enums and constants that the game names (platforms, languages, options).
namespace UnityEngine
{
    /// <summary>Unity's numbers for the platforms.</summary>
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    /// <summary>The languages the game names, with Unity's numbers.</summary>
    public enum SystemLanguage
    {
        Afrikaans = 0,
        Chinese = 6,
        English = 10,
        Japanese = 22,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42,
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Ended = 3,
    }

    public enum Space
    {
        World = 0,
        Self = 1,
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }

    public enum FindObjectsSortMode
    {
        None = 0,
    }

    public enum FindObjectsInactive
    {
        Exclude = 0,
        Include = 1,
    }

    public enum RenderTextureFormat
    {
        Default = 7,
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
    }
}
