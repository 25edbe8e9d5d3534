/*
 * Keeps an ordered list of listeners keyed by integer id. A listener can expire after a number of
 * calls, when a tracked UnityEngine.Object is destroyed, or when marked dead. Invoke walks the
 * list in order, drops expired listeners as it meets them, and keeps its place when a listener
 * adds or removes listeners during its own call. Adding an id that is already present replaces the
 * earlier listener in its slot instead of appending. Object keys are reduced to GetHashCode, so
 * keys with equal hashes share one id.
 */
using System.Collections.Generic;

namespace Core
{
    public class EventAction<T>
    {
        public readonly int id;
        public readonly System.Action<T> action;
        
        /// <summary>
        /// Null means unlimited calls; otherwise each Invoke decrements it, and the listener counts
        /// as dead at zero or below.
        /// </summary>
        public int? times;
        public IEventLife life;
        public bool dead;

        public bool HasTimes => times.HasValue;
        public bool Timeout => HasTimes && times <= 0;
        /// <summary>
        /// Listeners without a tracked object always pass this check.
        /// </summary>
        public bool IsAlive => life == null || life.IsAlive;

        public EventAction(int id, System.Action<T> action, int? times = null)
        {
            this.id = id;
            this.action = action;
            this.times = times;
        }

        public EventAction(int id, System.Action<T> action, UnityEngine.Object obj)
        {
            this.id = id;
            this.action = action;
            // EventObject relies on Unity's null comparison, so the listener dies when the object
            // is destroyed; times stays null.
            life = new EventObject(obj);
        }

        public bool IsDead()
        {
            return dead || Timeout || !IsAlive;
        }

        public void Invoke(T arg)
        {
            action?.Invoke(arg);
            if (HasTimes)
            {
                // Counted after the action runs, so times 1 allows a single call: 1 becomes 0 and
                // Timeout is then true.
                times = times - 1;
            }
        }
    }

    public class EventObject : IEventLife
    {
        private readonly UnityEngine.Object _obj;

        public EventObject(UnityEngine.Object o)
        {
            _obj = o;
        }

        public bool IsAlive => _obj != null;
    }

    public class SafeEvent : SafeEvent<object>
    {
    }

    public class SafeEvent<T>
    {
        private readonly List<EventAction<T>> _events;

        public SafeEvent()
        {
            _events = new List<EventAction<T>>(8);
        }

        public void Invoke(int id = 0)
        {
            Invoke(default, id);
        }

        public void Invoke(T arg, int id = 0)
        {
            // Count is re-read on each pass, so listeners appended during a call also run in this
            // same Invoke.
            for (int index = 0; index >= 0 && index < _events.Count; index++)
            {
                EventAction<T> e = _events[index];
                if (e.IsDead())
                {
                    // The post-decrement makes the next pass revisit this slot, which now holds
                    // the following listener.
                    _events.RemoveAt(index--);
                    continue;
                }

                // Captured before the call because the handler may add or remove listeners and
                // shift everything after it.
                EventAction<T> next = index + 1 < _events.Count ? _events[index + 1] : null;
                e.Invoke(arg);
                // Looking e up again accounts for listeners inserted or removed ahead of it; if
                // two were removed before it, at is index minus two and the loop continues right
                // after e.
                int at = _events.IndexOf(e);
                if (at < 0)
                {
                    // The listener left the list during the call; resume at the entry that followed it.
                    at = next != null ? _events.IndexOf(next) : -1;
                    // Uses at - 1 because the loop's increment then lands on next. If next is gone
                    // too, index - 1 revisits the current slot, which now holds whatever shifted
                    // into it.
                    index = at >= 0 ? at - 1 : index - 1;
                    continue;
                }

                index = at;
                // A listener whose last allowed call just ran is dropped here rather than on the
                // next Invoke.
                if (e.IsDead())
                {
                    _events.RemoveAt(index--);
                }
            }
        }

        public void Clear()
        {
            _events.Clear();
        }

        public EventAction<T> Find(int id)
        {
            for (int i = _events.Count, index = 0; index < i; index++)
            {
                EventAction<T> e = _events[index];
                if (e.id == id)
                {
                    return e;
                }
            }

            return null;
        }

        public int FindIndex(int id)
        {
            for (int i = _events.Count, index = 0; index < i; index++)
            {
                if (_events[index].id == id)
                {
                    return index;
                }
            }

            return -1;
        }

        public void Remove(int key)
        {
            EventAction<T> result = Find(key);
            if (result != null)
            {
                _events.Remove(result);
            }
        }

        public void Remove(object key)
        {
            // Removes by the key's hash, matching the id that Add(object key, ...) stored.
            Remove(key.GetHashCode());
        }

        public void MarkDead(int key)
        {
            EventAction<T> result = Find(key);
            if (result != null)
            {
                // Only flags the listener; Invoke removes it when it next reaches it.
                result.dead = true;
            }
        }

        public void MarkDead(object key)
        {
            MarkDead(key.GetHashCode());
        }

        public void Add(EventAction<T> entry)
        {
            int index = FindIndex(entry.id);
            if (index != -1)
            {
                // Replacing in place keeps the original listener's position in the call order.
                _events[index] = entry;
                return;
            }

            _events.Add(entry);
        }

        public void Add(System.Action<T> action, int? times = null)
        {
            // The delegate's own hash becomes the id, so Remove(object) with the same delegate
            // finds it.
            Add(action.GetHashCode(), action, times);
        }

        public void Add(object key, System.Action<T> action, int? times = null)
        {
            Add(key.GetHashCode(), action, times);
        }

        public void Add(int id, System.Action<T> action, int? times = null)
        {
            Add(new EventAction<T>(id, action, times));
        }
    }
}
