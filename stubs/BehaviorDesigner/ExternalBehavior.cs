// Stand-in for Behavior Designer's ExternalBehavior and ExternalBehaviorTree: a tree asset (root task and variables) that trees copy.
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    /// <summary>
    /// A tree asset. It is a template: assigning it to Behavior.ExternalBehavior builds that tree's own copy of the tasks and
    /// variables. Built in code: set RootTask (a Sequence, Selector … with children) and add variables with SetVariable; a task
    /// field bound to a variable holds that same variable object, or a variable with IsShared and its Name set.
    /// </summary>
    public abstract class ExternalBehavior : ScriptableObject
    {
        [SerializeField] private Task mRootTask;
        [SerializeField] private List<SharedVariable> mVariables = new List<SharedVariable>();

        public Task RootTask
        {
            get => mRootTask;
            set => mRootTask = value;
        }

        internal List<SharedVariable> VariableList => mVariables;

        public SharedVariable GetVariable(string name) => Variables.Find(mVariables, name);

        public void SetVariable(string name, SharedVariable item) => Variables.Set(mVariables, name, item, out _);

        public void SetVariableValue(string name, object value) => Variables.SetValue(mVariables, name, value);
    }

    public class ExternalBehaviorTree : ExternalBehavior
    {
    }
}
