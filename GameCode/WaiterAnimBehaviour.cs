/*
 * Toggles a waiter's prop children as animation states are entered, reusing the cached lookup from
 * CharacterAnimBehaviour. One state shows the phone, and another shows the pen and the board
 * together. Unlike the cook, every entry hides all props first, and props whose path is not found
 * are skipped instead of throwing.
 */
using UnityEngine;

namespace GameCode
{
    public class WaiterAnimBehaviour : CharacterAnimBehaviour
    {
        private Transform _phone;
        private Transform _pen;
        private Transform _board;
        
        //手机
        private const string PhonePath = "对象006";
        
        //笔
        private const string PenPath = "对象003";
        
        //本子
        private const string BoardPath = "Bip001/Bip001 Pelvis/对象004";
        
        private static readonly int DaDianHua = Animator.StringToHash("DaDianHua");
        private static readonly int XieZi = Animator.StringToHash("XieZi");
        
        private Transform Phone(Animator animator)
        {
            Find(animator, PhonePath, ref _phone);
            return _phone;
        }

        private Transform Pen(Animator animator)
        {
            Find(animator, PenPath, ref _pen);
            return _pen;
        }

        private Transform Board(Animator animator)
        {
            Find(animator, BoardPath, ref _board);
            return _board;
        }

        /// <summary>
        /// Find gives null for a missing path, and ?. then skips that prop; the lookup is tried
        /// again on the next call.
        /// </summary>
        private void SetItemsActive(Animator animator, bool phone, bool pen, bool board)
        {
            Phone(animator)?.gameObject.SetActive(phone);
            Pen(animator)?.gameObject.SetActive(pen);
            Board(animator)?.gameObject.SetActive(board);
        }

        /// <summary>
        /// Hiding everything first means any state other than these two, Walk, Idle and Work
        /// included, ends with no props shown.
        /// </summary>
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            SetItemsActive(animator, false, false, false);
            
            if (stateInfo.shortNameHash == DaDianHua)
            {
                SetItemsActive(animator, true, false, false);
                return;
            }

            if (stateInfo.shortNameHash == XieZi)
            {
                SetItemsActive(animator, false, true, true);
                return;
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public override void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
