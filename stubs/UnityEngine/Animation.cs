// Stand-in for Unity's animation types (Animator, its state and clip infos, controllers, clips, StateMachineBehaviour): nothing is animated; the Animator remembers the state it was told to play.
using System;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [NonSerialized] private int m_StateHash;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed { get; set; } = 1f;

        /// <summary>Unity's hash of a state or parameter name; the same name always gives the same number.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                var hash = (int)2166136261;
                foreach (var c in name ?? string.Empty) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        /// <summary>Goes to the state: here it is only remembered (nothing is animated).</summary>
        public void Play(string stateName) => m_StateHash = StringToHash(stateName);

        public void Play(string stateName, int layer, float normalizedTime) => m_StateHash = StringToHash(stateName);

        /// <summary>The clip of the state last played (the controller's clip of that name, else its first); none without a controller or clips.</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clips = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : null;
            if (clips == null || clips.Length == 0) return new AnimatorClipInfo[0];
            var current = clips[0];
            foreach (var clip in clips)
            {
                if (clip != null && StringToHash(clip.name) == m_StateHash) current = clip;
            }
            return new[] { new AnimatorClipInfo(current) };
        }
    }

    /// <summary>What a StateMachineBehaviour is told about its state.</summary>
    public struct AnimatorStateInfo
    {
        private int m_ShortNameHash;

        public int shortNameHash => m_ShortNameHash;
    }

    public struct AnimatorClipInfo
    {
        private readonly AnimationClip m_Clip;

        internal AnimatorClipInfo(AnimationClip clip)
        {
            m_Clip = clip;
        }

        public AnimationClip clip => m_Clip;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public sealed class AnimationClip : Object
    {
        /// <summary>Seconds.</summary>
        public float length { get; set; }
    }

    /// <summary>A script on an animator state; the stand-in has no state machine, so it calls none of these.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
