using System;

namespace GameCode
{
    /// <summary>
    /// Marks a save data class: path picks the root it is saved under (the player's or the
    /// current hotel's), array stores one file per entry in a folder instead of one file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SaveDataAttribute : Attribute
    {
        public SaveDataPath path;

        public bool array;
    }
}
