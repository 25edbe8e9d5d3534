/*
 * Holds one coroutine on a given MonoBehaviour, so starting it again first stops the running one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// 协程
    /// </summary>
    public class SingleCoroutine
    {
        private Coroutine m_Coroutine;
        private readonly MonoBehaviour m_Behaviour;
        private IEnumerator m_Method;

        public SingleCoroutine(MonoBehaviour behaviour, IEnumerator method = null)
        {
            m_Behaviour = behaviour;
            m_Method = method;
        }

        /// <summary>
        /// 启动协程
        /// 如果已经启动，停止并重新开始
        /// </summary>
        public void Start()
        {
            if (m_Behaviour == null)
            {
                Debug.LogError("null mono behaviour");
                return;
            }
            if (m_Method == null)
            {
                Debug.LogError("null method");
                return;
            }
            this.Stop();

            // Start() reuses the stored IEnumerator, and one that already ran continues where it
            // stopped; a fresh run needs Start(method) with a new enumerator.
            m_Coroutine = m_Behaviour.StartCoroutine(m_Method);
        }

        public void Start(IEnumerator method)
        {
            m_Method = method;
            this.Start();
        }

        /// <summary>
        /// 停止协程
        /// </summary>
        public void Stop()
        {
            if (m_Coroutine != null)
            {
                m_Behaviour.StopCoroutine(m_Coroutine);
                Reset();
            }
        }

        public void Reset()
        {
            // Only forgets the handle: a running coroutine keeps going, and Stop can no longer
            // reach it.
            m_Coroutine = null;
        }
    }
}
