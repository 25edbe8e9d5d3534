/*
 * Maps a UI controller type to the name used to find and load its screen, with overrides stored
 * for each exact type.
 */
namespace GameCode.UI
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 从类型获取UI的位置
    /// </summary>
    public class UILocation
    {
        /// <summary>
        /// 类型：UI位置(路径)
        /// </summary>
        private readonly Dictionary<Type, string> _locations;

        public UILocation()
        {
            _locations = new Dictionary<Type, string>();
        }

        /// <summary>
        /// 设置UI位置
        /// </summary>
        public void SetLocation<T>(string location)
        {
            _locations[typeof(T)] = location;
        }

        /// <summary>
        /// 获取UI位置
        /// </summary>
        public string GetLocation<T>()
        {
            var type = typeof(T);
            if (!_locations.TryGetValue(type, out var location))
            {
                // Without an override, the type's short name is used and cached, and a later
                // SetLocation<T> still replaces it.
                location = type.Name;
                _locations[type] = location;
            }

            return location;
        }
    }
}
