/*
 * Behavior Designer tasks that call a public method, chosen by name, on a component through
 * reflection. OnUpdate takes GetTarget's GameObject, lets GetComponent pick the component, finds
 * methodName on it and invokes it with the array from GetParameters; a non-null return value goes
 * into result. A missing component or method, or a call that throws, is logged and fails the task.
 * The two subclasses supply arguments either from shared variables or from typed string values.
 */
using System;
using System.Linq;
using System.Reflection;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;
using GameCode.UI;
using UnityEngine;

namespace GameCode.AI.Tasks.Guide
{
    [Serializable]
    public abstract class InvokeFunction : BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedString methodName;
        public SharedVariable result;

        protected virtual GameObject GetTarget()
        {
            return GetDefaultGameObject(gameObject);
        }

        /// <summary>
        /// The base returns null, so a subclass must override this or every update logs an error
        /// and fails.
        /// </summary>
        protected virtual Component GetComponent(GameObject target)
        {
            return null;
        }

        protected virtual object[] GetParameters()
        {
            return null;
        }

        public override TaskStatus OnUpdate()
        {
            var target = GetTarget();
            var com = GetComponent(target);
            if (com == null)
            {
                UnityEngine.Debug.LogError("Unable to invoke method with component:" + target);
                return TaskStatus.Failure;
            }

            // Matches by name alone, so argument types play no part in choosing the method.
            var methodInfo = com.GetType().GetMethod(methodName.Value);
            if (methodInfo == null)
            {
                UnityEngine.Debug.LogError("Unable to invoke method with component:" + methodName.Value);
                return TaskStatus.Failure;
            }

            var parameters = GetParameters();
            try
            {
                var returnValue = methodInfo.Invoke(com, parameters);
                // A null return, as from a void method, leaves result holding its earlier value.
                if (returnValue != null)
                {
                    result?.SetValue(returnValue);
                }

                return TaskStatus.Success;
            }
            catch (Exception exception)
            {
                exception.Error(this);
                return TaskStatus.Failure;
            }
        }

        public override void OnReset()
        {
            methodName = null;
            result = null;
        }
    }

    [Serializable]
    public abstract class InvokeFunctionSV : InvokeFunction
    {
        public SharedVariable[] parameters;

        protected override object[] GetParameters()
        {
            return parameters.Select(p => p.GetValue()).ToArray();
        }
    }

    [Serializable]
    public abstract class InvokeFunctionTV : InvokeFunction
    {
        public TypeValue[] parameters;

        protected override object[] GetParameters()
        {
            return parameters.Select(p => p.GetValue()).ToArray();
        }
    }
}
