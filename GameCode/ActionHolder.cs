/*
 * Gates actions behind a hold switch. While free, Invoke runs an action at once. After
 * SetEnable(false), Invoke passes the action to _actions.Union instead of running it, and
 * SetEnable(true) releases the gate.
 */
using System;
using System.Collections.Generic;
using Core;

namespace GameCode
{
    public class ActionHolder
    {
        private enum Status
        {
            Free,
            Hold
        }

        private readonly List<Action> _actions = new(32);

        private Status _status = Status.Free;
        public bool IsHold => _status == Status.Hold;
        public bool IsFree => _status == Status.Free;

        private void Hold()
        {
            _status = Status.Hold;
        }

        public void Invoke(Action action)
        {
            if (_status == Status.Free) action?.Invoke();
            else if (_status == Status.Hold) _actions.Union(action);
        }

        public void SetEnable(bool enable)
        {
            if (enable) Release();
            else Hold();
        }

        private void Release()
        {
            if (_status != Status.Hold) return;
            // Null entries are skipped. The list is cleared only after every kept action has run,
            // and the status turns free last.
            foreach (var e in _actions) e?.Invoke();
            _actions.Clear();
            _status = Status.Free;
        }
    }
}
