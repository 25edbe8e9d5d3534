/*
 * Registers actors under generated ids and drives them each frame. RegisterActor assigns an id,
 * stores the actor, adds it to up to three Linker lists according to its Updates flags, and calls
 * _Enter; UnRegisterActor reverses this and calls _Exit. OnUpdate, OnLateUpdate and OnFixedUpdate
 * walk those lists unless the engine is paused. Spawning builds a script actor with new,
 * instantiates a prefab, or takes a copy from the shared PrefabPool. The matching removal methods
 * unregister the actor, call _OnDestroy, then recycle or destroy the object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    public class ActorEngine : ClassSingleton<ActorEngine>, IGameLooper
    {
        /// <summary>
        /// Registered actors keyed by ActorId cast to int; IsRegistered also compares the stored
        /// reference.
        /// </summary>
        private readonly Dictionary<int, IActorMaster> _mActors;
        /// <summary>
        /// One pool per prefab, shared by every pooled spawn and recycle.
        /// </summary>
        private readonly PrefabPool<EngineActorMaster> _mActorPools;

        /// <summary>
        /// Per-phase lists, each holding only the actors whose Updates flag for that phase was set
        /// when they were added.
        /// </summary>
        private readonly Linker<IActorMaster> _mUpdateActor;
        private readonly Linker<IActorMaster> _mLateUpdateActor;
        private readonly Linker<IActorMaster> _mFixedUpdateActor;

        /// <summary>
        /// Static, so ids keep rising across every registration, starting at 0.
        /// </summary>
        private static uint _mActorId;

        public enum State
        {
            Running, Pause
        }
        /// <summary>
        /// Defaults to Running, the enum's first value.
        /// </summary>
        private State _state;

        public ActorEngine()
        {
            _mUpdateActor = new Linker<IActorMaster>();
            _mLateUpdateActor = new Linker<IActorMaster>();
            _mFixedUpdateActor = new Linker<IActorMaster>();
            _mActors = new Dictionary<int, IActorMaster>(512);
            _mActorPools = new PrefabPool<EngineActorMaster>(256);
        }

        static uint GenerateActorId()
        {
            return _mActorId++;
        }

        #region IUpdate
        public bool IsUpdate => true;
        public bool IsFixedUpdate => true;
        public bool IsLateUpdate => true;

        public void Pause(bool pause)
        {
            _state = pause ? State.Pause : State.Running;
        }

        public void OnUpdate(float deltaTime)
        {
            // Pause stops all three phases, not only this one.
            if (_state != State.Running) return;

            // Walks the nodes directly rather than by index. An actor's update may remove entries
            // from this list, including itself. Linker.Remove only marks a removed node disposed
            // and leaves its next and prev in place, so the walk can still move on from it.
            var node = _mUpdateActor.head;
            var count = _mUpdateActor.count;
            for (int i = 0; i < count; i++)
            {
                if (node == null) break;
                var lastCount = count;
                // prev and next are captured before the call, in case the call unlinks the current
                // node.
                var prev = node.prev;
                var next = node.next;

                node.curr._Update(deltaTime);

                // count is read again after each call, so entries appended during the walk are
                // reached too, and removals shorten the bound.
                count = _mUpdateActor.count;
                // The list shrank during the call, so i steps back to match the smaller count. If
                // this node was removed and had a predecessor, the walk continues from whatever
                // now follows that predecessor. If it was removed as head, the next captured
                // before the call is used. If it is still linked, its current next is used.
                if (lastCount > count)
                {
                    i--;
                    if (node.disposed && prev != null) next = prev.next;
                    else if (!node.disposed) next = node.next;
                }
                else next = node.next;

                node = next;
            }
        }

        public void OnLateUpdate(float deltaTime)
        {
            if (_state != State.Running) return;

            // Same walk as OnUpdate, over the late-update list.
            var node = _mLateUpdateActor.head;
            var count = _mLateUpdateActor.count;
            for (int i = 0; i < count; i++)
            {
                if (node == null) break;
                var lastCount = count;
                var prev = node.prev;
                var next = node.next;

                node.curr._LateUpdate(deltaTime);

                count = _mLateUpdateActor.count;
                if (lastCount > count)
                {
                    i--;
                    if (node.disposed && prev != null) next = prev.next;
                    else if (!node.disposed) next = node.next;
                }
                else next = node.next;

                node = next;
            }
        }

        public void OnFixedUpdate(float deltaTime)
        {
            if (_state != State.Running) return;

            // Same walk as OnUpdate, over the fixed-update list.
            var node = _mFixedUpdateActor.head;
            var count = _mFixedUpdateActor.count;
            for (int i = 0; i < count; i++)
            {
                if (node == null) break;
                var lastCount = count;
                var prev = node.prev;
                var next = node.next;

                node.curr._FixedUpdate(deltaTime);

                count = _mFixedUpdateActor.count;
                if (lastCount > count)
                {
                    i--;
                    if (node.disposed && prev != null) next = prev.next;
                    else if (!node.disposed) next = node.next;
                }
                else next = node.next;

                node = next;
            }
        }
        #endregion

        /// <summary>
        /// Reads the actor's Updates flags; an actor with none set is registered but never driven.
        /// </summary>
        void AddActorUpdater(in IActorMaster actor)
        {
            if (actor.Updates.update) _mUpdateActor.AddLast(actor);
            if (actor.Updates.lateUpdate) _mLateUpdateActor.AddLast(actor);
            if (actor.Updates.fixedUpdate) _mFixedUpdateActor.AddLast(actor);
        }

        /// <summary>
        /// Removes from all three lists whatever the flags; Linker.Remove returns false for entries
        /// it does not hold.
        /// </summary>
        void RemoveActorUpdater(in IActorMaster actor)
        {
            _mUpdateActor.Remove(actor);
            _mLateUpdateActor.Remove(actor);
            _mFixedUpdateActor.Remove(actor);
        }

        /// <summary>
        /// Re-syncs list membership after an actor's Updates flags change.
        /// </summary>
        void SetActorUpdater(in IActorMaster actor)
        {
            RemoveActorUpdater(actor);
            AddActorUpdater(actor);
        }

        /// <summary> 创建脚本ActorMaster </summary>
        public T SpawnActor<T>() where T : class, IActorMaster, new()
        {
            // Script actors need a public parameterless constructor and are registered at once, so
            // _Enter runs before the caller gets the object.
            var actor = new T();
            RegisterActor(actor);
            return actor;
        }

        public T SpawnActor<T>(T prefab) where T : EngineActorMaster
        {
            return SpawnActor<T>(prefab, Vector3.zero, Quaternion.identity);
        }

        public T SpawnActor<T>(T prefab, Vector3 pos) where T : EngineActorMaster
        {
            return SpawnActor<T>(prefab, pos, Quaternion.identity);
        }

        public T SpawnActor<T>(T prefab, Vector3 pos, Quaternion rot) where T : EngineActorMaster
        {
            // A pooled prefab goes down the pool path, which may return null.
            if (prefab.Pool) return PoolSpawnActor(prefab, pos, rot);
            else
            {
                var go = Object.Instantiate(prefab, pos, rot);
                // Activates the copy when the prefab was saved inactive, so it is live before
                // RegisterActor calls _Enter.
                if (!go.gameObject.activeSelf) go.gameObject.SetActive(true);
                RegisterActor(go);
                return go;
            }
        }

        public T PoolSpawnActor<T>(T prefab, Vector3 pos, Quaternion rot) where T : EngineActorMaster
        {
            var ins = (T)_mActorPools.PoolGet(prefab, pos, rot);
            // Unity's Object bool test; this is false when PoolGet gives nothing, as it does for a
            // prefab whose Pool is false.
            if (ins)
            {
                RegisterActor(ins);
                return ins;
            }
            return null;
        }

        public T PoolSpawnActor<T>(T prefab, Vector3 pos) where T : EngineActorMaster
        {
            return PoolSpawnActor(prefab, pos, Quaternion.identity);
        }

        public void PoolRemoveActor<T>(T actor) where T : EngineActorMaster
        {
            // Unregisters the actor and calls _OnDestroy before the object goes back to the pool.
            UnSpawnActor(actor);
            _mActorPools.Recycle(actor);
        }

        public void DestroyActor<T>(T actor) where T : EngineActorMaster
        {
            UnSpawnActor(actor);
            // Unity destroys the GameObject later in the frame; by then the actor is already off
            // the lists.
            Object.Destroy(actor.gameObject);
        }

        public void UnSpawnActor<T>(T actor) where T : class, IActorMaster
        {
            UnRegisterActor(actor);
            // _OnDestroy runs even for an actor that was not registered, because UnRegisterActor
            // returns quietly in that case.
            actor._OnDestroy();
        }

        public void DestroyActorAuto(EngineActorMaster actor)
        {
            // Picks the removal path by the actor's Pool flag, the same flag SpawnActor used to
            // pick how to create it.
            if (actor.Pool) PoolRemoveActor(actor);
            else DestroyActor(actor);
        }

        public IActorMaster AddController(IActorController controller, bool register = true)
        {
            // Creates an ActorMaster only when the controller has none, and stores it back on the
            // controller.
            var actor = controller.Actor ?? (controller.Actor = new ActorMaster());
            // With register false, the actor gets no updates until the caller registers it.
            if (register) RegisterActor(actor);
            actor.AddController(controller);
            return actor;
        }

        public void RemoveController(IActorController controller)
        {
            if (controller.Actor != null)
            {
                var actor = controller.Actor;
                // The whole actor is unregistered, even if other controllers are still attached to
                // it.
                actor.RemoveController(controller);
                UnRegisterActor(actor);
            }
        }

        public bool IsRegistered(IActorMaster actor)
        {
            if (actor == null) return false;
            // The reference check matters because ActorId can be stale. For example, an actor that
            // was never registered, with ActorId 0, must not match the actor that really holds id
            // 0.
            if (_mActors.TryGetValue((int)actor.ActorId, out var ret)
                && ReferenceEquals(ret, actor)) return true;
            return false;
        }

        public bool IsRegistered(IActorController controller)
        {
            if (controller.Actor == null) return false;
            return IsRegistered(controller.Actor);
        }

        public void RegisterActorIfNot<T>(T actor) where T : class, IActorMaster
        {
            if (!IsRegistered(actor)) RegisterActor(actor);
        }

        public void RegisterActor<T>(T actor) where T : class, IActorMaster
        {
            // Registering twice does nothing, so _Enter runs once per registration.
            if (IsRegistered(actor))
            {
                return;
            }

            // A fresh id is taken each time, so an actor that is unregistered and registered again
            // gets a new ActorId.
            uint id = GenerateActorId();
            actor.ActorId = id;
            _mActors.Add((int)id, actor);
            AddActorUpdater(actor);

            // _Enter comes last, after the actor can be found and sits in its update lists.
            actor._Enter();
        }

        public void UnRegisterActor<T>(T actor, bool error = true) where T : class, IActorMaster
        {
            // Unknown or already removed actors are ignored, so _Exit runs at most once per
            // registration.
            if (!IsRegistered(actor))
            {
                return;
            }
            _mActors.Remove((int)actor.ActorId);

            RemoveActorUpdater(actor);

            // _Exit runs after the actor is out of every list.
            actor._Exit();
        }

        public void UnRegActorIfNot<T>(T actor) where T : class, IActorMaster
        {
            UnRegisterActor(actor, false);
        }

        public void ClearAll()
        {
            ClearPool();
            ClearUpdateActors();
        }

        public void ClearPool()
        {
            _mActorPools.Clear();
        }

        public void ClearPool(EngineActorMaster actor)
        {
            _mActorPools.Clear(actor);
        }

        public void ClearUpdateActors()
        {
            // Empties only the three update lists; _mActors keeps its entries and no actor gets
            // _Exit.
            _mUpdateActor.Dispose();
            _mLateUpdateActor.Dispose();
            _mFixedUpdateActor.Dispose();
        }

        public T FindActor<T>(int id) where T : EngineActorMaster
        {
            // A missing id leaves actor null, so the result is null; an actor of another type
            // makes the cast throw InvalidCastException.
            _mActors.TryGetValue(id, out var actor);
            return (T)actor;
        }
    }
}
