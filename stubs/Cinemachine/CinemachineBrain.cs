// Stand-in for Cinemachine's CinemachineBrain: picks the live virtual camera, reports activations, and moves its camera there (no blends).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Cinemachine
{
    /// <summary>
    /// Each LateUpdate the active virtual camera is the live one enabled last; a change fires m_CameraActivatedEvent(new, old).
    /// The virtual cameras with a target and a body are moved to their state, and this object to the active one's. Cuts only,
    /// so IsBlending is false.
    /// </summary>
    public class CinemachineBrain : MonoBehaviour
    {
        /// <summary>The event of a camera becoming active: (incoming, outgoing).</summary>
        [Serializable]
        public class VcamActivatedEvent : UnityEvent<ICinemachineCamera, ICinemachineCamera>
        {
        }

        public VcamActivatedEvent m_CameraActivatedEvent = new VcamActivatedEvent();

        [NonSerialized] private CinemachineVirtualCameraBase m_Active;

        public ICinemachineCamera ActiveVirtualCamera => m_Active != null ? m_Active : null;

        public bool IsBlending => false;

        private void LateUpdate()
        {
            CinemachineVirtualCameraBase active = null;
            foreach (var vcam in CinemachineVirtualCameraBase.s_Live.ToArray())
            {
                if (vcam == null || !vcam.isActiveAndEnabled) continue;
                if (vcam is CinemachineVirtualCamera cvc && cvc.Follow != null && cvc.GetCinemachineComponent<CinemachineComponentBase>() != null)
                {
                    vcam.transform.position = vcam.State.FinalPosition;
                }
                active = vcam;
            }
            if (active != m_Active)
            {
                var previous = m_Active;
                m_Active = active;
                m_CameraActivatedEvent.Invoke(active, previous != null ? previous : null);
            }
            if (active != null) transform.position = active.State.FinalPosition;
        }
    }
}
