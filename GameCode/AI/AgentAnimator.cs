/*
 * Turns a direction vector into one of sliceCount angular slices and stores that slice's Direction
 * data, then passes an animation type and slice index to virtual Play overloads that subclasses
 * fill in. Here Play(type, index) and Play(Vector2) do nothing. Play(type, dir) converts the
 * vector to an index, and Play(type) reuses the last index, so the facing carries over between
 * calls. Animation names are the AgentAnimType member names, looked up through one static EnumMap
 * shared by every animator.
 */
using Core;
using GameCode.Data;
using UnityEngine;

namespace GameCode.AI
{
    public class AgentAnimator : MonoBehaviour, IDirection
    {
        [SerializeField]
        protected int sliceCount = 8;
        protected int currDirIndex;
        protected string currAnimName;
        public Direction.Data directionData;
        
        public virtual float SortZ => 0;

        private static readonly EnumMap<AgentAnimType> Types = new();

        protected string GetAnimName(AgentAnimType type)
        {
            return AgentAnimator.Types.GetName((int)type);
        }

        /// <summary>
        /// SignedAngle is positive counterclockwise, so indices count counterclockwise from up.
        /// With 8 slices (45° each, offset 22.5°), up gives 22.5 → 0, left gives 112.5 → 2, and
        /// right gives -90+22.5 = -67.5 → 292.5 → 6. With 4 slices the offset is removed again: up
        /// → 0, left 90 → 1, right -90 → 270 → 3.
        /// </summary>
        private static int NorDirToIndex(Vector2 norDir, int sliceCount)
        {
            //以Vector.up为基准,顺时针
            //💢需要转换一下确保起始角度落在一个瓦片的中央
            //8方向时将起始角度(Up)偏移22.5°
            //4方向时不偏移起始角度(Up)
            var sliceArc = 360f / sliceCount;
            var offset = sliceArc / 2;
            var angle = Vector2.SignedAngle(Vector2.up, norDir);
            angle += offset;
            if (sliceCount == 4)
            {
                angle -= offset;
            }

            // Folds negative angles into 0..360 so the floor division yields a non-negative index.
            while (angle < 0)
            {
                angle += 360;
            }

            while (angle > 360)
            {
                angle -= 360f;
            }

            return Mathf.FloorToInt(angle / sliceArc);
        }

        protected static int DirectionToIndex(Vector2 dir, int sliceCount = 8)
        {
            return NorDirToIndex(dir.normalized, sliceCount);
        }

        public void SetDirectionData(int dirIndex)
        {
            currDirIndex = dirIndex;
            // Only a sliceCount of exactly 4 uses the 4-direction table; any other count reads the
            // 8-direction table.
            directionData = sliceCount == 4 ? Direction.FindIndexOf4(dirIndex) : Direction.FindIndexOf8(dirIndex);
        }

        public void SetDirection(Vector2 dir)
        {
            if (!dir.IsZero())
            {
                Play(dir);
            }
        }

        public void Play(AgentAnimType animType, Vector2 dir, bool normalDir = false)
        {
            // A zero vector carries no direction, so the animation is played with the index
            // already stored.
            if (dir.IsZero())
            {
                Play(animType);
                return;
            }

            // normalDir only picks which helper computes the index; the angle is the same either
            // way, so a vector that is already unit can skip the normalize.
            Play(animType, normalDir ? NorDirToIndex(dir, sliceCount) : DirectionToIndex(dir, sliceCount));
        }

        public virtual void Play(AgentAnimType animType)
        {
            Play(animType, currDirIndex);
        }

        public virtual void Play(AgentAnimType animType, int dirIndex)
        {
        }

        public virtual void Play(Vector2 dir)
        {
        }

        public virtual void PlayWithName(string animName)
        {
            currAnimName = animName;
        }
    }
}
