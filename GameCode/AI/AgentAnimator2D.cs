/*
 * Plays one Animator state whose name is the current animation type's name followed by the current
 * direction data's name. Play(type, index) replaces both parts. Play(Vector2) replaces only the
 * direction and replays the animation type already stored.
 */
using Core;
using UnityEngine;

namespace GameCode.AI
{
    public class AgentAnimator2D : AgentAnimator
    {
        private Animator _animator;

        public override float SortZ => 5;

        private void Awake()
        {
            // The first Animator on this object or its children is cached here, so Play must not
            // run before Awake.
            _animator = GetComponentInChildren<Animator>();
        }

        public override void Play(AgentAnimType animType, int dirIndex)
        {
            currAnimName = GetAnimName(animType);

            SetDirectionData(dirIndex);

            var animName = GetFullAnimationName();
            _animator.Play(animName);
        }

        public override void Play(Vector2 dir)
        {
            if (dir.IsZero())
            {
                return;
            }

            var dirIndex = DirectionToIndex(dir, sliceCount);
            SetDirectionData(dirIndex);
            _animator.Play(GetFullAnimationName());
        }

        private string GetFullAnimationName()
        {
            // Calling Play(Vector2) before any Play(type, …) leaves currAnimName null. This logs
            // an error and returns null, which is still handed to the Animator.
            if (currAnimName == null || directionData == null)
            {
                Dbg.ErrorO(this, "PlayAnimationDirMissing");
                return null;
            }

            return currAnimName + directionData.name;
        }
    }
}
