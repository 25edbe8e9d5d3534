/*
 * Contract for a component that runs states: current state info, compatibility checks against
 * other runners or state ids, and enter, execute, exit and break callbacks.
 */
using UnityEngine;

namespace Core
{
    public interface IStateRunner
    {
        // 状态信息
        int state { get; }
        int level { get; }
        float stateTime { get; }
        float exclusiveTime { get; }

        // 兼容
        bool Compatible(IStateRunner other);
        bool Compatible(int stateId);

        // 组件有效性
        Component component { get; }

        // 状态变化
        void OnState(int stateId);
        void OnExecute(float time);
        void OnEnter();
        void OnExit();
        void OnBreak();

        // 状态改变
        void OnActor(IStateRunner actor);
    }
}
