/*
 * Singleton component that forwards Unity's Update, FixedUpdate and LateUpdate to registered
 * IGameLooper objects. AddLooper puts a looper in each list whose flag it reports, and
 * RemoveLooper takes it out. Each phase copies its list into a shared buffer before calling out.
 * Only Update dispatches by default, since fixedUpdating and lateUpdating start false.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    public class GameLooper<T> : Singleton<T> where T : GameLooper<T>
    {
        private List<IGameLooper> m_UpdateList;
        private List<IGameLooper> m_LateUpdateList;
        private List<IGameLooper> m_FixedUpdateList;
        /// <summary>
        /// One buffer is shared by all three phases; each phase clears and refills it before use.
        /// </summary>
        private readonly List<IGameLooper> m_UpdateBuffer = new List<IGameLooper>(32);
        /// <summary>
        /// active gates every phase, while updating, fixedUpdating and lateUpdating each gate one
        /// phase.
        /// </summary>
        public bool active = true;
        public bool updating = true;
        public bool fixedUpdating;
        public bool lateUpdating;

        protected override void OnAwake()
        {
            m_UpdateList = new List<IGameLooper>(32);
            m_LateUpdateList = new List<IGameLooper>(16);
            m_FixedUpdateList = new List<IGameLooper>(16);
        }

        protected void Clear()
        {
            m_UpdateList.Clear();
            m_LateUpdateList.Clear();
            m_FixedUpdateList.Clear();
        }

        /// <summary>
        /// Contains keeps each looper at most once per list, so repeated adds do nothing.
        /// </summary>
        public void AddLooper(IGameLooper updater)
        {
            if (updater.IsUpdate)
            {
                if (!m_UpdateList.Contains(updater))
                    m_UpdateList.Add(updater);
            }
            if (updater.IsLateUpdate)
            {
                if (!m_LateUpdateList.Contains(updater))
                    m_LateUpdateList.Add(updater);
            }
            if (updater.IsFixedUpdate)
            {
                if (!m_FixedUpdateList.Contains(updater))
                    m_FixedUpdateList.Add(updater);
            }
        }

        /// <summary>
        /// Removal checks the looper's flags as they are now, so a list is left alone when its flag
        /// has since turned false.
        /// </summary>
        public void RemoveLooper(IGameLooper updater)
        {
            if (updater.IsUpdate)
            {
                if (m_UpdateList.Contains(updater))
                    m_UpdateList.Remove(updater);
            }
            if (updater.IsLateUpdate)
            {
                if (m_LateUpdateList.Contains(updater))
                    m_LateUpdateList.Remove(updater);
            }
            if (updater.IsFixedUpdate)
            {
                if (m_FixedUpdateList.Contains(updater))
                    m_FixedUpdateList.Remove(updater);
            }
        }

        private void Update()
        {
            if (!active) return;
            if (!updating) return;
            var deltaTime = Time.deltaTime;
            // With Time.timeScale at 0, Time.deltaTime is 0 and no looper is called.
            if (deltaTime <= 0) return;
            // Iterates a copy of the list, so loopers may be added or removed during the loop.
            m_UpdateBuffer.Clear();
            m_UpdateBuffer.AddRange(m_UpdateList);
            var count = m_UpdateBuffer.Count;
            for (int i = 0; i < count; i++)
            {
                m_UpdateBuffer[i].OnUpdate(deltaTime);
            }
        }

        private void FixedUpdate()
        {
            if (!active) return;
            if (!fixedUpdating) return;
            var deltaTime = Time.fixedDeltaTime;
            // Same snapshot dispatch as Update, with Time.fixedDeltaTime.
            if (deltaTime <= 0) return;
            m_UpdateBuffer.Clear();
            m_UpdateBuffer.AddRange(m_FixedUpdateList);
            var count = m_UpdateBuffer.Count;
            for (int i = 0; i < count; i++)
            {
                m_UpdateBuffer[i].OnFixedUpdate(deltaTime);
            }
        }

        private void LateUpdate()
        {
            if (!active) return;
            if (!lateUpdating) return;
            var deltaTime = Time.deltaTime;
            if (deltaTime <= 0) return;
            // Same snapshot dispatch as Update, over the late-update list.
            m_UpdateBuffer.Clear();
            m_UpdateBuffer.AddRange(m_LateUpdateList);
            var count = m_UpdateBuffer.Count;
            for (int i = 0; i < count; i++)
            {
                m_UpdateBuffer[i].OnLateUpdate(deltaTime);
            }
        }
    }
}
