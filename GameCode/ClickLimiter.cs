/*
 * Counts a press and release as a click only if the release comes within 0.5 s of unscaled time
 * and within 20 pixels of the press point.
 */
using UnityEngine;

namespace GameCode
{
    public class ClickLimiter
    {
        private const float MAXActionTime = .5f;
        /// <summary>
        /// Holds 20 squared because it is compared with sqrMagnitude; a move of (15, 15) gives 450
        /// &gt; 400, so that press is not a click.
        /// </summary>
        private const float MAXClickDistance = 20 * 20;
        private float _clickStartTime;
        private Vector2 _clickStartPos;

        public void OnClickDown(Vector2 clickStartPos)
        {
            _clickStartTime = Time.unscaledTime;
            _clickStartPos = clickStartPos;
        }

        public bool OnClickUp(Vector2 clickEndPos)
        {
            if (Time.unscaledTime - _clickStartTime > MAXActionTime)
                return false;
            if ((_clickStartPos - clickEndPos).sqrMagnitude > MAXClickDistance)
                return false;
            return true;
        }
    }
}
