using System;
using UnityEngine;

namespace GameCode.AI.Tasks.Guide
{
    /// <summary>
    /// An argument typed in the editor as text and converted on use, because the task fields cannot
    /// hold arbitrary objects.
    /// </summary>
    [Serializable]
    public class TypeValue
    {
        public TypeCode typeCode;
        public string value;

        /// <summary>
        /// Only Int32, String, Single and Boolean are supported; any other type code throws.
        /// Numbers are parsed with the invariant culture, so "1.5" reads the same on every device
        /// locale.
        /// </summary>
        public object GetValue()
        {
            switch (typeCode)
            {
                case TypeCode.Int32:
                    return int.Parse(value);
                case TypeCode.String:
                    return value;
                case TypeCode.Single:
                    return float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                case TypeCode.Boolean:
                    return bool.Parse(value);
            }

            throw new Exception("Blow up in fantastic ways!");
        }
    }
}
