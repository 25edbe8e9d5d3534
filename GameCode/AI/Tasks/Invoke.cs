/*
 * Runs a callback from a behaviour tree task, either right away or at the end of the frame.
 * Invoke0 handles the timing and the once flag, and it calls the StartInvoke and ClearInvoke
 * hooks. Invoke1 fills those hooks: it passes the shared variable's current value to its action,
 * then drops the action. The task reports Success at once, even when the call is deferred.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Action = BehaviorDesigner.Runtime.Tasks.Action;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskDescription("事件调用")]
    [TaskCategory("AI")]
    public class Invoke1 : Invoke0
    {
        public SharedVariable sharedVariable;

        public Action<object> action;
        
        protected override void StartInvoke()
        {
            // The value is read at call time, so with endOfFrame it reflects changes made later in
            // the same frame.
            action?.Invoke(sharedVariable.GetValue());
        }

        protected override void ClearInvoke()
        {
            action = null;
        }
    }
    

    [Serializable]
    public abstract class Invoke0 : Action
    {
        /// <summary>
        /// When set, ClearInvoke follows the first call; for Invoke1 that removes the action, so
        /// later runs call nothing until a new action is assigned.
        /// </summary>
        public bool once = true;

        public bool endOfFrame = false;
        
        Coroutine _currInvoke;

        public override TaskStatus OnUpdate()
        {
            if (endOfFrame)
            {
                // Success is returned before the coroutine fires, so the tree may move on before
                // the callback has run.
                _currInvoke = StartCoroutine(WaitEndOfFrameToSend());
            }
            else
            {
                InvokeInternal();
            }

            return TaskStatus.Success;
        }

        protected void InvokeInternal()
        {
            StartInvoke();
            if (once)
            {
                ClearInvoke();
            }
        }

        protected virtual void StartInvoke()
        {
            
        }
        
        
        protected  virtual void ClearInvoke()
        {
            
        }

        System.Collections.IEnumerator WaitEndOfFrameToSend()
        {
            yield return new WaitForEndOfFrame();
            InvokeInternal();
            _currInvoke = null; // 复刻，如果不复刻不能再次使用
        }

        public override void OnStart()
        {
            // Stops a deferred call still pending from an earlier run, so a restart does not also
            // fire the old one.
            ClearCurrInvoke();
        }

        public void ClearCurrInvoke()
        {
            if (_currInvoke != null)
            {
                // Owner is a Unity object and is checked before stopping the coroutine; the handle
                // is cleared either way.
                if (Owner)
                {
                    Owner.StopCoroutine(_currInvoke);
                }

                _currInvoke = null;
            }
        }
    }
}
