using System;

namespace Config
{
    /// <summary>
    /// Marks a config table class; the flags describe how its file is stored and loaded.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigAttribute : Attribute
    {
        /// <summary>
        ///  Is a split configuration file.
        /// </summary>
        public bool split;

        /// <summary>
        /// Localized.
        /// </summary>
        public bool localized;

        /// <summary>
        /// Preload.
        /// </summary>
        public bool preload;
    }
}
