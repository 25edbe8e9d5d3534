/*
 * Behavior Designer action tasks for placing objects, spawning and destroying them, setting mood
 * and worker state, and finding work slots and workers. Spawn tasks start asynchronous work in
 * OnStart and poll it in OnUpdate, returning Running until a result sits in a shared variable that
 * later tasks in the tree can read. Destroy tasks act in a single OnUpdate and return Failure when
 * their target is missing. TimeoutAction holds a timer that is reset in OnStart and advanced by
 * whichever OnUpdate calls TimeoutUpdate, so subclasses can add a time limit to their own waiting.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Cinemachine;
using Config;
using Core;
using UniRx;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;


namespace GameCode.AI.Tasks
{
    [System.Serializable]
    [TaskCategory("AI")]
    public class SetPosDir : Action
    {
        public SharedGameObject targetGameObject;
        public SharedVector2 position;
        public SharedVector2 direction;

        public override TaskStatus OnUpdate()
        {
            // GetDefaultGameObject falls back to the tree's own GameObject when the shared value
            // is empty, so a null result means neither is available.
            var go = GetDefaultGameObject(targetGameObject.Value);
            if (go == null)
            {
                Core.Dbg.Error($"{GetType()}错误:没有目标");
                return TaskStatus.Failure;
            }

            // Position and direction are handled separately, so a task with only one of them set
            // changes only that one.
            if (position != null)
            {
                go.transform.SetPosVector2(position.Value);
            }

            if (direction != null)
            {
                var dir = go.GetComponent<IDirection>();
                // An object without an IDirection component keeps its facing, and the task still
                // succeeds.
                dir?.SetDirection(direction.Value);
            }

            return TaskStatus.Success;
        }
    }

    [System.Serializable]
    [TaskCategory("AI")]
    public class SetMood : Action
    {
        public SharedGameObject target;
        public SharedInt moodValue;

        public override TaskStatus OnUpdate()
        {
            Tools.NotNull(target);
            IMood mood = target.Value.GetComponent<IMood>();
            // A target with no IMood component is not treated as an error, and the task succeeds
            // without changing anything.
            if (mood == null)
            {
                return TaskStatus.Success;
            }

            mood.SetMood(moodValue.Value);
            return TaskStatus.Success;
        }
    }


    // ------------------ Spawn -----------------

    [System.Serializable]
    [TaskCategory("AI/Spawn")]
    public class Spawn : Action
    {
        public SharedGameObject target;

        /// <summary>
        /// Writes a spawned object into target. A null spawn is logged and leaves target as it was,
        /// so OnUpdate keeps returning Running.
        /// </summary>
        public void OnSpawn(GameObject spawn)
        {
            if (spawn == null)
            {
                Core.Dbg.Error("SpawnAction:null object");
                return;
            }

            target.Value = spawn;
        }

        /// <summary>
        /// Waits for target to be filled through OnSpawn. It returns Failure only when the shared
        /// variable itself is absent, not when its value is empty.
        /// </summary>
        public override TaskStatus OnUpdate()
        {
            if (target == null) return TaskStatus.Failure;
            if (target.Value == null) return TaskStatus.Running;
            return TaskStatus.Success;
        }
    }

    [System.Serializable]
    [TaskCategory("AI/Spawn")]
    public class SpawnAsync : Action
    {
        public SharedString path;
        public SharedVector2 pos;
        public SharedGameObject result;

        public System.Action<GameObject> onSpawn;

        /// <summary>
        /// Set by the instantiation callback and polled by OnUpdate, which moves the task from
        /// Running to Success.
        /// </summary>
        private bool _spawnComplete;
        public override void OnStart()
        {
            // Cleared on every start so that a rerun does not reuse the completion from the
            // previous run.
            _spawnComplete = false;
            AssetManager.instance.InstantiateAsync(path.Value,go =>
            {
                // The result is stored before the flag is set and before onSpawn runs, so both
                // listeners and the next update already see the object.
                result.Value = go;
                _spawnComplete = true;
                onSpawn?.Invoke(go);
            },pos.Value);
        }

        public override TaskStatus OnUpdate()
        {
            if(_spawnComplete)
                return TaskStatus.Success;
            return TaskStatus.Running;
        }
        
    }

    [System.Serializable]
    [TaskCategory("AI/Spawn")]
    public class SpawnGuest : Action
    {
        public SharedVector2 position;
        public SharedGameObject guest;
        /// <summary>
        /// The value -1 asks SpawnWalkers for a group of one at the position. Any other value
        /// spawns that specific guest through SpawnWalker.
        /// </summary>
        public SharedInt guestId = -1;

        private System.Threading.Tasks.Task<GuestGroup> _spawnTask;

        public override void OnStart()
        {
            if (guestId.Value == -1)
            {
                _spawnTask = HotelManager.instance.SpawnWalkers(1,true, position.Value);
            }
            else
            {
                _spawnTask =HotelManager.instance.SpawnWalker(guestId.Value, position.Value);
            }
            
        }

        public override TaskStatus OnUpdate()
        {
            // IsCompleted is also true when the task faulted or was cancelled, and reading Result
            // then throws. The shared guest receives the group's Leader, not the whole group.
            if (_spawnTask.IsCompleted)
            {
                guest.Value = _spawnTask.Result.Leader.gameObject;
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }
    }

    [System.Serializable]
    [TaskCategory("AI/Spawn")]
    public class Destroy : Action
    {
        public SharedGameObject target;

        public bool releaseAsset = true;
        
        protected void DestroyTarget()
        {
            // GetDefaultGameObject only matters when this is called without the check in OnUpdate;
            // releaseAsset is passed through unchanged.
            Tools.DestroyInstance(GetDefaultGameObject(target.Value),releaseAsset);
        }

        public override TaskStatus OnUpdate()
        {
            // Unity's bool conversion treats an already destroyed object as false, so destroying a
            // dead target returns Failure.
            if (target.Value)
            {
                DestroyTarget();
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }
    }

    [System.Serializable]
    [TaskCategory("AI/Spawn")]
    public class DestroyWorker : Destroy
    {
        public SharedRoom room;

        /// <summary>
        /// The room removes the worker here instead of DestroyTarget, so releaseAsset has no effect
        /// for this task. Both the target and the room must be set.
        /// </summary>
        public override TaskStatus OnUpdate()
        {
            if (target.Value && room.Value)
            {
                room.Value.DestroyWorker(target.Value);
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }
    }

    /// <summary>
    /// 销毁客人
    /// </summary>
    [System.Serializable]
    [TaskCategory("AI/Spawn")]
    public class DestroyGuest : Action
    {
        public SharedGameObject guest;

        public override TaskStatus OnUpdate()
        {
            Tools.NotNull(guest);
            var controller=guest.Value.GetComponent<GuestController>();
            Tools.NotNull(controller);
            HotelManager.instance.DestroyGuest(controller);
            return TaskStatus.Success;
        }
    }

    [System.Serializable]
    [TaskCategory("AI/Spawn")]
    public class DestroyGuestGroup : Action
    {
        public SharedInt groupId;
        public override TaskStatus OnUpdate()
        {
            Tools.NotNull(groupId);
            // Failure mirrors the manager's false result, so the tree can branch when the group
            // cannot be destroyed.
            if (!HotelManager.instance.DestroyGroup(groupId.Value))
            {
                return TaskStatus.Failure;
            }
            return TaskStatus.Success;
        }
    }
    
    [System.Serializable]
    public class SharedGuest : SharedVariable<GuestController>
    {
        /// <summary>
        /// The implicit conversion wraps a GuestController in a new SharedGuest, so a controller
        /// can be assigned wherever the shared type is expected.
        /// </summary>
        public static implicit operator SharedGuest(GuestController value) { return new SharedGuest { Value = value }; }
    }

    [System.Serializable]
    [TaskCategory("AI")]
    public class SpawnFx : Action
    {
        public SharedString name;
        public SharedVector2 pos;
        public PoolOverType fxSpawnType;
        /// <summary>
        /// Depth given to the effect, because pos carries only x and y.
        /// </summary>
        public float z = -5f;
        
        public override TaskStatus OnUpdate()
        {
            var p = pos.Value;
            var pos3 = new Vector3(p.x,p.y,z);
            PoolManager.instance.SpawnFx(name.Value,pos3,fxSpawnType);
            return TaskStatus.Success;
        }
        
    }

    [System.Serializable]
    [TaskCategory("AI")]
    public class TimeoutAction : Action
    {
        public SharedFloat timeout;
        private float _timer;
        public override void OnStart()
        {
            _timer = 0;
        }

        protected bool TimeoutUpdate()
        {
            return TimeoutUpdate(Time.deltaTime);
        }
        
        protected bool TimeoutUpdate(float deltaTime)
        {
            // A timeout of zero or less never expires, so callers wait with no limit.
            if (timeout.Value <= 0)
            {
                return false;
            }

            // The check happens before the time is added, so expiry is reported one call late.
            // With timeout 1 and deltaTime 0.4, the timer runs 0.4, 0.8, 1.2 and true comes on the
            // fourth call.
            if (_timer > timeout.Value)
            {
                return true;
            }

            _timer += deltaTime;
            return false;
        }

        /// <summary>
        /// On its own this task only runs until the time is up and then fails; with a non-positive
        /// timeout it stays Running.
        /// </summary>
        public override TaskStatus OnUpdate()
        {
            if(!TimeoutUpdate(Time.deltaTime))
                return TaskStatus.Running;
            return TaskStatus.Failure;
        }
    }

    /// <summary>
    /// 寻找工位
    /// </summary>
    [System.Serializable]
    [TaskCategory("AI/Worker")]
    public class FindWorkSlot : Action
    {
        public SharedRoom room;
        public SharedVector2 pos;
        public SharedVector2 dir;
        public int locateId;

        public override TaskStatus OnUpdate()
        {
            // locateId picks the slot by index in the room. A missing slot gives Failure and
            // leaves pos and dir unchanged.
            var slot = room.Value.FindWorkSlotOfIndex(locateId);
            if (slot == null) return TaskStatus.Failure;
            pos.Value = slot.place.position;
            dir.Value=slot.place.direction.ToVector2();
            return TaskStatus.Success;
        }
    }

    [System.Serializable]
    [TaskCategory("AI/Worker")]
    public class SetWorkStatus : Action
    {
        public SharedGameObject worker;
        public ActionType actionType;

        public override TaskStatus OnUpdate()
        {
            var go = GetDefaultGameObject(worker.Value);
            // A worker without a WorkerController is skipped, and the task still succeeds.
            var controller=go.GetComponent<WorkerController>();
            if (controller != null)
            {
                controller.SetWorkerStatus(actionType);
            }
            return TaskStatus.Success;
        }
    }

    /// <summary>
    /// 是否处于某种状态
    /// </summary>
    [TaskDescription("是否处于某种状态")]
    [System.Serializable]
    [TaskCategory("AI/Worker")]
    public class IsWorkerState : Action
    {
        public SharedGameObject worker;
        public ActionType actionType;

        public override TaskStatus OnUpdate()
        {
            bool match = worker.Value.GetComponent<WorkerController>() != null;

            return TaskStatus.Success;
        }
    }

    [System.Serializable]
    [TaskCategory("AI/Worker")]
    public class FindWorker : Action
    {
        public SharedRoom room;
        public SharedGameObject worker;
        public SharedInt id;

        public override TaskStatus OnUpdate()
        {
            // An id of 0 is rejected before any search.
            if (id.Value == 0)
            {
                Dbg.ErrorT(this, "Worker id invalid");
                return TaskStatus.Failure;   
            }
            // A worker found on an earlier update ends the task here.
            if (worker.Value != null) return TaskStatus.Success;
            if (room.Value != null)
            {
                var w=room.Value.FindWorkerOfId(id.Value);
                if (w != null)
                {
                    worker.Value = w.GameObject;
                }
            }
            else
            {
                // With no room given, every room is searched and the first match wins.
                foreach (var r in RoomManager.instance.Rooms)
                {
                    var w=r.FindWorkerOfId(id.Value);
                    if (w != null)
                    {
                        worker.Value = w.GameObject;
                        break;
                    }
                }
            }


            // Running is returned even after a match, so Success comes one update later through
            // the early check above. If no worker has the id, the task stays Running.
            return TaskStatus.Running;
        }
    }
}
