/*
 * An agent that spawns its holy light on start and removes it on destroy. While it is in the dance
 * phase, it passes pointer clicks to the sponsor manager.
 */
using Core;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCode.AI
{
    public class SponsorController : AgentController, IPointerClickHandler
    {
        [SerializeField] AsyncGameObject holyLight;

        private void Start() => holyLight.Instantiate(transform);

        private void OnDestroy() => holyLight.Destroy();

        private const int Come = 1;
        private const int Dance = 2;
        private const int Leave = 3;
        /// <summary>
        /// The status starts at Come. StartDance and GoAway move it on, and clicks count only while
        /// it is Dance.
        /// </summary>
        private int _status = Come;

        public void StartDance() => _status = Dance;

        public void GoAway() => _status = Leave;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_status != Dance) return;
            Singleton<SponsorManager>.instance.OnClickSponsorMan();
        }
    }
}
