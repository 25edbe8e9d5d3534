// Stand-in for Behavior Designer's GlobalVariables: variables by name shared by every tree.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public class GlobalVariables : ScriptableObject
    {
        private static GlobalVariables s_Instance;

        [SerializeField] private List<SharedVariable> mVariables = new List<SharedVariable>();

        public static GlobalVariables Instance
        {
            get
            {
                if (s_Instance == null) s_Instance = CreateInstance<GlobalVariables>();
                return s_Instance;
            }
        }

        public SharedVariable GetVariable(string name) => Variables.Find(mVariables, name);

        /// <summary>Sets the global of that name: an existing one of the same type takes the value, so bound tasks see it.</summary>
        public void SetVariable(string name, SharedVariable item)
        {
            item.IsGlobal = true;
            Variables.Set(mVariables, name, item, out _);
        }

        public void SetVariableValue(string name, object value) => Variables.SetValue(mVariables, name, value);
    }

    /// <summary>Lookup and update of a variable list by name (trees, tree assets and the globals).</summary>
    internal static class Variables
    {
        public static SharedVariable Find(List<SharedVariable> list, string name)
        {
            foreach (var variable in list)
            {
                if (variable != null && variable.Name == name) return variable;
            }
            return null;
        }

        /// <summary>Adds the variable, or gives its value to the existing one of the same type, or replaces one of another type.</summary>
        public static void Set(List<SharedVariable> list, string name, SharedVariable item, out SharedVariable replaced)
        {
            replaced = null;
            var index = list.FindIndex(v => v != null && v.Name == name);
            if (index >= 0 && list[index].GetType() == item.GetType())
            {
                list[index].SetValue(item.GetValue());
                return;
            }
            item.Name = name;
            item.IsShared = true;
            if (index >= 0)
            {
                replaced = list[index];
                list[index] = item;
            }
            else list.Add(item);
        }

        /// <summary>Sets the value of the variable of that name; a name not there yet gets a new variable that holds the value.</summary>
        public static void SetValue(List<SharedVariable> list, string name, object value)
        {
            var existing = Find(list, name);
            if (existing != null)
            {
                existing.SetValue(value is SharedVariable shared ? shared.GetValue() : value);
                return;
            }
            Set(list, name, value as SharedVariable ?? SharedVariable.ForValue(value), out _);
        }
    }
}
