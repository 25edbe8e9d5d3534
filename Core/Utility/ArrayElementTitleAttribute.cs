/*
 * A Unity PropertyAttribute that stores one string, varName, supplied through its only
 * constructor.
 */
using UnityEngine;

namespace Core
{
    /// <summary>
    /// 自定义PropertyAttribute子类
    /// </summary>
    public class ArrayElementTitleAttribute : PropertyAttribute
    {
        public string varName;
        public ArrayElementTitleAttribute(string varName)
        {
            this.varName = varName;
        }
    }
}
