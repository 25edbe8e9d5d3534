// Stand-in for Cinemachine's pipeline components and extensions: CinemachineComponentBase, CinemachineTransposer, CinemachineExtension, CinemachineConfiner.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        public abstract CinemachineCore.Stage Stage { get; }

        /// <summary>The camera position this component gives for the target.</summary>
        internal virtual Vector3 PositionFor(Transform target) => target.position;
    }

    /// <summary>Keeps the camera at a fixed offset from its Follow target (no damping here: the state is where the camera settles).</summary>
    public class CinemachineTransposer : CinemachineComponentBase
    {
        public enum BindingMode
        {
            LockToTargetOnAssign,
            LockToTargetWithWorldUp,
            LockToTargetNoRoll,
            LockToTarget,
            WorldSpace,
            SimpleFollowWithWorldUp
        }

        public BindingMode m_BindingMode = BindingMode.LockToTargetWithWorldUp;
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
        public float m_XDamping = 1f;
        public float m_YDamping = 1f;
        public float m_ZDamping = 1f;

        public override CinemachineCore.Stage Stage => CinemachineCore.Stage.Body;

        public Vector3 EffectiveOffset => m_FollowOffset;

        internal override Vector3 PositionFor(Transform target) => target.position + EffectiveOffset;
    }

    public abstract class CinemachineExtension : MonoBehaviour
    {
    }

    /// <summary>Keeps its settings; it does not move the camera.</summary>
    public class CinemachineConfiner : CinemachineExtension
    {
        public enum Mode
        {
            Confine2D,
            Confine3D
        }

        public Mode m_ConfineMode;
        /// <summary>The 2D shape that bounds the camera (a Collider2D).</summary>
        public Collider2D m_BoundingShape2D;
        public bool m_ConfineScreenEdges = true;
        public float m_Damping;
    }
}
