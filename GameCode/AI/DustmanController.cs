/*
 * Runs a worker that shows a status HUD progress bar on its own instance, which it creates,
 * updates each frame, stops on work exit and destroys with itself.
 */
using UnityEngine;

namespace GameCode.AI
{
    public class DustmanController : WorkerController, IActionProcessor
    {
        private AgentStatusHUD _agentStatusHud;

        protected override void Awake()
        {
            base.Awake();
            _agentStatusHud = AgentStatusHUD.Create(transform);
        }

        public void StartProgress(float time)
        {
            _agentStatusHud.StartAction(time, gameObject);
        }

        public void StopProgress()
        {
            _agentStatusHud.StopProgress(gameObject);
        }

        protected override void OnUpdate(float deltaTime)
        {
            UpdateStates(deltaTime);
            _agentStatusHud.OnUpdate(deltaTime);
        }

        protected override void OnWorkExit()
        {
            _agentStatusHud.StopProgress(gameObject);
        }

        /// <summary>
        /// The HUD was made with Create rather than found, so its object is removed here
        /// explicitly.
        /// </summary>
        private void OnDestroy()
        {
            Destroy(_agentStatusHud.gameObject);
        }
    }
}
