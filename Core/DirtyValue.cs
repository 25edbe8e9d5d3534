/*
 * Holds an origin value and a temporary override; Value returns the override while its TimeCd
 * window is active and falls back to the origin afterwards. Being a struct, each copy keeps
 * independent state. Reading Value through a copy, including the implicit conversion, cannot clear
 * the original's dirty flag.
 */
using System.Runtime.CompilerServices;

namespace Core
{
    public struct DirtyValue<T>
    {
        private readonly T m_origin;
        private T m_current;
        
        bool m_dirty;
        TimeCd m_cd;

        public DirtyValue(T defaultValue)
        {
            m_cd = default;
            m_dirty = false;
            m_origin = m_current = defaultValue;
        }

        public T bValue => m_origin;
        public bool IsDirty => m_dirty;

        public T Value
        {
            get
            {
                if (m_dirty)
                {
                    if (m_cd.IsInCd())
                        return m_current;
					// Once the window has ended, the flag is dropped so later reads skip the time
					// check.
					m_dirty = false;
                }
                return m_origin;
            }
        }

        public void ChangeFor(T value, float time)
        {
            m_current = value;
            m_cd.StartCdLen(time);
            m_dirty = true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Change4Ever(T value)
        {
            // A negative length makes TimeCd.IsInCd true regardless of time, so the override lasts
            // until Reset.
            ChangeFor(value, -1);
        }

        public void Reset()
        {
            m_dirty = false;
            m_cd = default;
            m_current = m_origin;
        }

        public static implicit operator T(DirtyValue<T> entry) => entry.Value;
    }
}
