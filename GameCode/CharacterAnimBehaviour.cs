/*
 * Animator state callbacks that show or hide prop children of a character when an animation state
 * is entered. The base class looks up child transforms by path on demand and caches them, and it
 * holds the hashes of the state names the subclasses share. The cook subclass gives each of its
 * three work states exactly one visible prop.
 */
using UnityEngine;

namespace GameCode
{
    public class CharacterAnimBehaviour : StateMachineBehaviour
    {
        /// <summary>
        /// The lookup runs only while the cached field is null, so a path that is not found is
        /// searched again on every call.
        /// </summary>
        protected void Find(Animator animator, string path, ref Transform transform)
        {
            if (transform == null)
            {
                transform = animator.transform.Find(path);
            }
        }
        
        /// <summary>
        /// These hashes are compared with shortNameHash, the state name without its layer path.
        /// </summary>
        protected static readonly int WalkHash = Animator.StringToHash("Walk");
        protected static readonly int IdleHash = Animator.StringToHash("Idle");
        protected static readonly int WorkHash = Animator.StringToHash("Work");
    }

    public class CookAnimBehaviour : CharacterAnimBehaviour
    {
        private Transform _fryPan;
        private Transform _knife;
        private Transform _stewPan;
        
        //炒锅
        private const string FryPanPath = "chushi_pingdiguo";
        
        //汤锅
        private const string StewPanPath = "chushi_guo";
        
        //刀
        private const string KnifePath = "chushi_dao";

        private static readonly int DianGuoHash = Animator.StringToHash("DianGuo");
        private static readonly int QieChaiHash = Animator.StringToHash("QieChai");
        private static readonly int JiaoBanHash = Animator.StringToHash("JiaoBan");

        private Transform FryPan(Animator animator)
        {
            Find(animator, FryPanPath, ref _fryPan);
            return _fryPan;
        }
        
        private Transform Knife(Animator animator)
        {
            Find(animator, KnifePath, ref _knife);
            return _knife;
        }

        private Transform StewPan(Animator animator)
        {
            Find(animator, StewPanPath, ref _stewPan);
            return _stewPan;
        }

        /// <summary>
        /// There is no null check here, so a prop path missing from the model throws when the state
        /// is entered.
        /// </summary>
        private void SetItemsActive(Animator animator, bool fryPan, bool knife, bool stewPan)
        {
            FryPan(animator).gameObject.SetActive(fryPan);
            Knife(animator).gameObject.SetActive(knife);
            StewPan(animator).gameObject.SetActive(stewPan);
        }

        /// <summary>
        /// Walk and Idle hide all three props, and each of the three work states shows only its own
        /// prop. Any other state, Work included, leaves the props as they were.
        /// </summary>
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (stateInfo.shortNameHash == WalkHash || stateInfo.shortNameHash == IdleHash)
            {
                SetItemsActive(animator, false, false, false);
                return;
            }

            if (stateInfo.shortNameHash == DianGuoHash)
            {
                SetItemsActive(animator, true, false, false);
                return;
            }
            
            if (stateInfo.shortNameHash == QieChaiHash)
            {
                SetItemsActive(animator, false, true, false);
                return;
            }
            
            if (stateInfo.shortNameHash == JiaoBanHash)
            {
                SetItemsActive(animator, false, false, true);
                return;
            }
        }
    }
}
