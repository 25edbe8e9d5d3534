/*
 * Runs a gate worker whose item animation opens after each served order and closes closeTime
 * seconds later through a coroutine. The open state survives the room item being rebuilt.
 * DestroyOld stores the state in the item's payload, NewItemObject picks up the new Animator, and
 * BuildSpawn reopens the gate for whatever time is left.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

namespace GameCode.AI
{
    public class ETCController : WorkerController
    {
        private Animator _animator;
        private ETCState _currState;
        private const string Open = "etc_open";
        private const string Close = "etc_close";
        [SerializeField] private float closeTime = 1.5f;

        protected override void Awake()
        {
            base.Awake();
            var roomItem = GetComponent<RoomItem>();
            roomItem.DestroyOld += OnDestroyOld;
            roomItem.NewItemObject += OnNewItemObject;
            roomItem.BuildSpawn += OnBuildSpawn;
            _currState = new ETCState();
        }

        /// <summary>
        /// Only an open gate is carried over, since a closed one needs no restore.
        /// </summary>
        private void OnDestroyOld(RoomItem obj)
        {
            if (_currState.name == Open)
            {
                obj.State.payload = _currState;
            }
        }

        private void OnBuildSpawn(RoomItem roomItem)
        {
            Room = roomItem.Owner;
            StartWorkerThread(32);
            state.FireState(2001);
            if (roomItem.State.payload == null) return;
            ETCState lastState = (ETCState)roomItem.State.payload;
            // For example, with closeTime 1.5, an open at time 10 and a rebuild at 10.5, rest is
            // 1.0 and the gate reopens for one second. A rebuild at 12 gives -0.5, so it stays
            // closed.
            var rest = closeTime - (Time.time - lastState.time);
            if (rest > 0)
            {
                ETCOpen(rest);
            }
        }

        private void OnNewItemObject(GameObject obj)
        {
            _animator = obj.GetComponentInChildren<Animator>();
        }

        public override void OnServeFinish(Order order)
        {
            order.Complete();
            ETCOpen(closeTime);
        }

        /// <summary>
        /// Stopping earlier coroutines restarts the close timer, so an order served while the gate
        /// is open extends the open time.
        /// </summary>
        private void ETCOpen(float time)
        {
            if (_animator) _animator.Play(Open);
            StopAllCoroutines();
            StartCoroutine(ETCClose(time));
            _currState.name = Open;
            _currState.time = Time.time;
        }

        private IEnumerator ETCClose(float time)
        {
            yield return new WaitForSeconds(time);
            if (_animator) _animator.Play(Close);
            // Only the name changes; time keeps the moment the gate opened.
            _currState.name = Close;
        }

        class ETCState
        {
            public string name;
            public float time;
        }
    }
}
