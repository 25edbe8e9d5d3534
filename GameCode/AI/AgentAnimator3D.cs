/*
 * Drives two animators at once. dirAnimator plays a state named after the direction data, and
 * actAnimator plays the state named after the animation type, so facing and action change on their
 * own. Awake moves actRoot OffsetZ along local z. If no action animator was assigned, it takes the
 * first Animator under actRoot. Play(type) alone changes only the action, Play(Vector2) only the
 * facing, and Play(type, index) changes both, action first.
 */
using Core;
using UnityEngine;

namespace GameCode.AI
{
    public class AgentAnimator3D : AgentAnimator
    {
        [SerializeField]
        private Animator dirAnimator;
        [SerializeField]
        private Animator actAnimator;
        [SerializeField]
        public Transform actRoot;
        [SerializeField]
        private float rotationSpeed = 2f;
        private const float OffsetZ = 100f;

        public override float SortZ => -6;

        private void Awake()
        {
            // Overwrites actRoot's whole local position with (0, 0, 100), discarding any x/y
            // offset set in the scene.
            actRoot.localPosition = new Vector3(0, 0, OffsetZ);

            if (actAnimator == null)
            {
                actAnimator = actRoot.GetComponentInChildren<Animator>();
            }
        }

        /// <summary>
        /// Later Play(type) and PlayWithName calls go to this animator instead of the one found in
        /// Awake.
        /// </summary>
        public void SetActAnimator(Animator animator) => actAnimator = animator;

        /// <summary>
        /// Calculate the turning rotation for the transform using the desired direction.
        /// If no direction is specified then the identity quaternion will be returned.
        /// </summary>
        /// <returns>The rotation that the transform will be after the time step.</returns>
        private Quaternion SimulateRotationTowards(Vector2 direction, float deltaTime)
        {
            // With a zero direction the transform's current rotation is returned unchanged.
            var startingRotation = base.transform.rotation;
            if (direction != Vector2.zero)
            {
                // The 2D direction becomes a Vector3 with z = 0 and uses Vector3.back as up. The
                // result is then turned a further 90° about its x axis.
                var targetRotation = Quaternion.LookRotation(direction, Vector3.back);
                targetRotation *= Quaternion.Euler(90f, 0f, 0f);
                // Slerp clamps t, so with rotationSpeed 2 and deltaTime 0.016 each call covers
                // 3.2% of the remaining angle, and any t of 1 or more lands on the target.
                return Quaternion.Slerp(startingRotation, targetRotation, deltaTime * rotationSpeed);
            }

            return startingRotation;
        }

        public override void Play(AgentAnimType animType, int dirIndex)
        {
            Play(animType);

            SetDirectionData(dirIndex);
            dirAnimator.Play(directionData.name);
        }

        public override void Play(AgentAnimType animType)
        {
            currAnimName = GetAnimName(animType);
            actAnimator.Play(currAnimName);
        }

        public override void PlayWithName(string animName)
        {
            // The base stores the name in currAnimName, which is then played on the action
            // animator.
            base.PlayWithName(animName);
            actAnimator.Play(currAnimName);
        }

        public override void Play(Vector2 dir)
        {
            if (dir.IsZero())
            {
                return;
            }

            var dirIndex = DirectionToIndex(dir, sliceCount);
            SetDirectionData(dirIndex);

            dirAnimator.Play(directionData.name);
        }
    }
}
