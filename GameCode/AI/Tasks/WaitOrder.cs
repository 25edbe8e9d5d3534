/*
 * Waits for a shared order to be handled and maps its status to a task result. Time spent Idle
 * counts against a wait limit, which comes from the game config when useGuestWaitTime is set; past
 * that limit the order is cancelled as timed out. A separate real-time safety timer fails the task
 * after SafeTimeout seconds in any status. Success and Holding succeed, Dealing keeps waiting, and
 * other statuses fail. OnEnd resets both timers so each run starts from zero.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Config;
using Core;
using UnityEngine;
using Action = BehaviorDesigner.Runtime.Tasks.Action;

namespace GameCode.AI.Tasks
{
    [Serializable]
    [TaskCategory("AI")]
    public class WaitOrder : Action
    {
        public SharedOrder order;
        
        public SharedFloat maxWaitTime = 10f;
        public bool useGameDeltaTime = true;
        public bool useGuestWaitTime = true;
        
        const float SafeTimeout = 100f;

        float _safeTimer;
        float _waitTime;

        /// <summary>
        /// A null variable compares as false, so no limit applies; zero or a negative value
        /// disables the limit too.
        /// </summary>
        bool HasWaitTime => maxWaitTime?.Value > 0f;

        public override void OnAwake()
        {
            // Done in OnAwake, so the config value replaces whatever the tree assigned.
            if (useGuestWaitTime)
            {
                maxWaitTime.Value = ConfigGame.Config.guestWaitTime;
            }
        }

        public override void OnEnd()
        {
            _waitTime = 0f;
            _safeTimer = 0f;
        }

        public override TaskStatus OnUpdate()
        {
            var t = order.Value;
            if (t == null)
            {
                BehaviorTaskUtility.Error(this, $"等待订单失败: 空订单");
                return TaskStatus.Failure;
            }

            // Checked before the wait limit, so an order that hits both limits fails without being
            // cancelled.
            if (_safeTimer >= SafeTimeout)
            {
                BehaviorTaskUtility.Warning(this, $"等待订单超超时: {t}");
                return TaskStatus.Failure;
            }

            // The test is strictly greater: with a limit of 10, cancellation happens on the first
            // update after the accumulated idle time passes 10.
            if (HasWaitTime && _waitTime > maxWaitTime.Value)
            {
                BehaviorTaskUtility.Warning(this, $"等待订单超时: {t}");
                t.Cancel(OrderCancelType.Timeout);
                return TaskStatus.Failure;
            }

            var deltaTime = Time.deltaTime;
            // The safety timer uses Unity's frame time and grows for every status handled below,
            // including Dealing.
            _safeTimer += deltaTime;

            // 订单进度更新放在别的组件中进行
            if (t.status == OrderStatus.Idle)
            {
                // Only Idle time counts toward the limit; useGameDeltaTime picks the game clock's
                // delta over Unity's.
                _waitTime += useGameDeltaTime ? TimeSystem.deltaTime : deltaTime;
                
                return TaskStatus.Running;
            }

            if (t.status == OrderStatus.Success || t.status == OrderStatus.Holding)
            {
                // 进行中的订单 清空订单时设置为完成状态
                return TaskStatus.Success;
            }

            if (t.status == OrderStatus.Dealing)
            {
                return TaskStatus.Running;
            }

            BehaviorTaskUtility.Warning(this, $"等待订单失败: {t.status}");
            return TaskStatus.Failure;
        }
    }
}
