/*
 * Holds a base value plus keyed modifier entries and derives a real value from them. Add entries
 * are summed, Percent entries add to a multiplier that starts at 1, and a Force entry replaces the
 * result outright. Only entries on the highest layer present among non-wasted entries count.
 * Entries run out by a use count or a time length: UpdateScales marks spent entries wasted and
 * removes those flagged for removal, then RecalculateRealValue rebuilds the value and raises
 * onValueChange. Subclasses supply Sum and MulFloat for the concrete value type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Core
{
    [Serializable]
    public abstract class ScaleValue<T>
    {
        public struct Params
        {
            public int key;
            public T   value;
            public float   percent;
            public float   time;
            public ScaleType type;
            public byte      layer;
            public int       times;
            public bool      calculate;
            public bool      wastedRemove;
            /// <summary>
            /// Default parameters give unlimited uses (times -1), no time limit, layer 0, and no
            /// immediate recalculation.
            /// </summary>
            public static Params def = new Params {calculate = false, layer = 0, wastedRemove = false, times = -1, time = 0};
        }

        /// <summary>
        /// One modifier entry. start is the Time.time of its last Add. A length of 0 or less never
        /// times out, and float.MaxValue marks the entry persistent, so Clear keeps it.
        /// </summary>
        public class Value
        {
            public  int       key;
            public ScaleType type;

            public T value;
            public float  percent;

            public float length;

            /// <summary>
            /// Any negative value means unlimited uses, and a positive count is spent by UseChance.
            /// At 0 the entry has no chance left.
            /// </summary>
            public int times = -1;

            public float start;

            public byte layer;

            public bool wastedRemove;

            public bool wasted;

            public bool Persistent => length >= float.MaxValue;

            public bool Dead(float time) { return wasted || !HasChance() || HasTimeout(time); }
            public bool HasTimeout(float time) { return length < float.MaxValue && length > 0 && time - start > length; }
            /// <summary>
            /// Reports whether a use was available before spending one. For example, times 1
            /// returns true and leaves 0, after which HasChance is false.
            /// </summary>
            public bool UseChance()
            {
                bool result = HasChance();
                if (times > 0) times--;
                return result;
            }
            public bool HasChance() { return times <= -1 || times > 0; }
            /// <summary>
            /// True when the entry should be wasted now. Each call spends a use, so an entry with
            /// times 3 survives three UpdateScales passes and is wasted on the fourth. Wasted
            /// entries spend nothing because the check short-circuits.
            /// </summary>
            public bool Step(float time) { return !wasted && (!UseChance() || HasTimeout(time)); }
        }

        public event Action<T> onValueChange;

        public  T RealValue { get => m_RealValue; set => m_RealValue = value; }
        private T m_RealValue;

        [SerializeField]private T m_BaseValue;
        public  T BaseValue { get => m_BaseValue; set
            {
                m_BaseValue = value;
                RecalculateRealValue();
            }
        }

        private bool _isDirty;

        private readonly List<Value> m_ScaleList;

        private readonly HashSet<Value> m_ClearSets;

        private readonly IDictionary<int, Value> m_ScaleDict;

        protected ScaleValue(T value)
        {
            m_ScaleList = new List<Value>(50);
            m_ClearSets = new HashSet<Value>();
            m_ScaleDict = new Dictionary<int, Value>();
            m_RealValue = m_BaseValue = value;
        }

        protected abstract T Sum(T v1, T v2);

        protected abstract T MulFloat(T v1, float v2);

        /// <summary>
        /// Steps every entry and then always recalculates, so each read spends one use of every
        /// counted entry.
        /// </summary>
        public T ScaledValue
        {
            get
            {
                UpdateScales();
                RecalculateRealValue();
                return m_RealValue;
            }
        }

        public void MarkDirty()
        {
            _isDirty = true;
        }

        /// <summary>
        /// Scans in list order. A higher layer discards everything gathered so far, and lower
        /// layers are skipped. For example, base 10 with a layer-0 Add 5 and Percent 0.2 gives (10
        /// + 5) * 1.2 = 18, while adding a layer-1 Add 1 makes it 11. onValueChange fires on every
        /// call, even when the value is unchanged.
        /// </summary>
        public void RecalculateRealValue()
        {
            byte maxLayer = 0;
            var total = default(T);
            float p = 1;
            float start = -1f;
            var force = default(T);
            m_RealValue = m_BaseValue;
            for (var i = 0; i < m_ScaleList.Count; i++)
            {
                var entry = m_ScaleList[i];
                if (entry.wasted || entry.layer < maxLayer) continue;
                if (maxLayer < entry.layer)
                {
                    total = default(T);
                    p     = 1;
                    start = -1f;
                    force = default(T);
                    maxLayer = entry.layer;
                }
                switch (entry.type)
                {
                    case ScaleType.Add:
                        total = Sum(total, entry.value);
                        break;
                    case ScaleType.Percent:
                        p += entry.percent;
                        break;
                    case ScaleType.Force:
                        // The most recently added Force entry on the top layer wins; a negative
                        // start means no Force applied.
                        if (start < entry.start)
                        {
                            start = entry.start;
                            force = entry.value;
                        }
                        break;
                }
            }

            if (start >= 0f)
            {
                m_RealValue = force;
            }
            else
            {
                m_RealValue = MulFloat(Sum(m_RealValue, total), p);
            }
            onValueChange?.Invoke(m_RealValue);
            _isDirty = false;
        }

        /// <summary>
        /// Only marks entries, so the real value changes on the next recalculation, which
        /// UpdateIfDirty performs when something was marked.
        /// </summary>
        public void UpdateScales()
        {
            var count = m_ScaleList.Count;
            if (count <= 0) return;
            var now = Time.time;
            for (int i = 0; i < count; i++)
            {
                var entry = m_ScaleList[i];
                if (entry.Step(now))
                {
                    _isDirty       = true;
                    entry.wasted   = true;
                    if (entry.wastedRemove)
                    {
                        // Removing shifts the list, so the index steps back to visit the next
                        // entry without stepping earlier entries again.
                        Remove(entry);
                        i--;
                        count--;
                    }
                }
            }
        }

        public void UpdateIfDirty()
        {
            UpdateScales();
            if (_isDirty) RecalculateRealValue();
        }

        /// <summary>
        /// Collects the non-persistent entries into a set first so the list is not changed while it
        /// is scanned, then removes them from both collections.
        /// </summary>
        public void Clear()
        {
            m_ClearSets.Clear();
            for (int i = 0; i < m_ScaleList.Count; i++)
            {
                var entry = m_ScaleList[i];
                if (!entry.Persistent) m_ClearSets.Add(entry);
            }

            foreach (var entry in m_ClearSets)
            {
                m_ScaleDict.Remove(entry.key);
                m_ScaleList.Remove(entry);
            }

            _isDirty = true;
            RecalculateRealValue();
        }

        /// <summary>
        /// Drops persistent entries as well. With rec false, RealValue keeps its old number until a
        /// later recalculation.
        /// </summary>
        public void ForceClear(bool rec)
        {
            m_ScaleDict.Clear();
            m_ScaleList.Clear();
            _isDirty = true;
            if (rec) RecalculateRealValue();
        }

        public bool Contain(int key)
        {
            return m_ScaleDict.ContainsKey(key);
        }

        public bool TryGet(int key, out Value val)
        {
            return m_ScaleDict.TryGetValue(key, out val);
        }

        public bool TryGet(int key, out T val)
        {
            val = default;
            if (m_ScaleDict.TryGetValue(key, out var entry))
            {
                val = entry.value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reusing a key overwrites that entry in place and keeps its list position, restarting its
        /// start time and reviving it if it was wasted.
        /// </summary>
        public Value Add(Params p)
        {
            if (!m_ScaleDict.TryGetValue(p.key, out var entry))
            {
                entry = new Value();
                m_ScaleList.Add(entry);
                m_ScaleDict[p.key] = entry;
            }

            entry.key          = p.key;
            entry.type         = p.type;
            entry.value        = p.value;
            entry.length       = p.time;
            entry.layer        = p.layer;
            entry.start        = Time.time;
            entry.times        = p.times;
            entry.percent      = p.percent;
            entry.wastedRemove = p.wastedRemove;
            entry.wasted       = false;
            _isDirty           = true;
            if (p.calculate) RecalculateRealValue();
            return entry;
        }

        /// <summary>
        /// times -1 gives unlimited uses, so only the time length can end this entry.
        /// </summary>
        public Value AAdd(int key,T value,float time)
        {
            return AAdd(key, value, -1, time);
        }
        public Value AAdd(int key,T value,int times = -1,float time = 0f)
        {
            return Add(new Params{key = key,value = value,type = ScaleType.Add,times = times,time = time});
        }

        public Value PAdd(int key, float value,int times = -1,float time = 0)
        {
            var p = Params.def;
            p.key = key;
            p.percent = value;
            p.type = ScaleType.Percent;
            p.times = times;
            p.time = time;
            return Add(p);
        }

        public void Remove(Value val,bool rec = false)
        {
            _isDirty = true;
            m_ScaleDict.Remove(val.key);
            m_ScaleList.Remove(val);
            if (rec) RecalculateRealValue();
        }

        public bool Remove(int key,bool rec = false)
        {
            if (m_ScaleDict.TryGetValue(key, out var entry))
            {
                Remove(entry,rec);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Looks up the entry whose int key equals the string's hash code.
        /// </summary>
        public bool Remove(string key,bool rec = false)
        {
            return Remove(key.GetHashCode(),rec);
        }

        /// <summary>
        /// Counts wasted entries too, and any persistent entry makes the result float.MaxValue.
        /// </summary>
        public float MaxLength
        {
            get
            {
                if (m_ScaleList.Count > 0)
                    return m_ScaleList.Max(v => v.length);
                return 0;
            }
        }

        /// <summary>
        /// Returns the cached RealValue without stepping entries or recalculating.
        /// </summary>
        public static implicit operator T(ScaleValue<T> entry)
        {
            return entry.RealValue;
        }
    }
}
