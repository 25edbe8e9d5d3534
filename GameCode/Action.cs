/*
 * Keeps one record per action type in a DictList keyed by the enum's int value, with an initial
 * capacity of 128. StartAction creates a record the first time a type is started and stamps each
 * start, while StopAction only resets the record's state. Because of this, times and
 * firstStartTime survive stops and are lost only through Clear. IsTimeOver checks every record's
 * first start against the configured in-room stay time, measured on TimeSystem.totalTime.
 */
using Core;
using GameCode.AI;
using UnityEngine;

namespace GameCode
{
    public class MyActions
    {
        private readonly DictList<ActionData> _actions;

        public MyActions()
        {
            _actions = new DictList<ActionData>(128);
        }

        /// <summary>
        /// Stopped records count too, so one old first start is enough to return true; for example,
        /// a stay time of 30, a first start at 100 and now at 130 gives true, and an empty list
        /// gives false.
        /// </summary>
        public bool IsTimeOver()
        {
            float stayTime = Data.HotelData.Data.Config.guestInRoomStayTime;
            float now = TimeSystem.totalTime;
            foreach (ActionData action in _actions)
            {
                if (now - action.firstStartTime >= stayTime)
                {
                    return true;
                }
            }

            return false;
        }

        public void StartAction(Config.ActionType act, float time)
        {
            ActionData action = _actions.Find((int)act);
            if (action == null)
            {
                action = new ActionData { actionType = act };
                _actions.Add(action);
            }

            action.Start(time);
            action.state = ActionState.Acting;
        }

        /// <summary>
        /// An unknown type is ignored, and the record is kept so that a later StartAction goes on
        /// counting from the same first start.
        /// </summary>
        public void StopAction(Config.ActionType act)
        {
            ActionData action = _actions.Find((int)act);
            if (action != null)
            {
                action.state = ActionState.None;
            }
        }

        public ActionData FindAction(Config.ActionType act)
        {
            return _actions.Find((int)act);
        }

        public void Clear()
        {
            _actions.Clear();
        }
    }

    public class ActionData : IDictListEntry, IDictListEntry<int>
    {
        public Config.ActionType actionType;
        public int times;
        public float startTime;
        public float firstStartTime;
        public ActionState state;

        private Config.ConfigAction.Data _config;

        /// <summary>
        /// Looked up on first read and then cached; global:: is needed because this property's own
        /// name, Config, hides the Config namespace.
        /// </summary>
        public Config.ConfigAction.Data Config => _config ?? (_config = global::Config.ConfigAction.FindAction(actionType));

        /// <summary>
        /// firstStartTime is written only while times is still zero or below, so later starts move
        /// startTime but never the first-start stamp.
        /// </summary>
        public void Start(float time)
        {
            if (times <= 0)
            {
                firstStartTime = time;
            }

            ++times;
            startTime = time;
        }

        public int DictKey => (int)actionType;
    }
}
