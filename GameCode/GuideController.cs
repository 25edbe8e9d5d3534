/*
 * Runs one tutorial guide as a two-state machine fed by ConfigGuide entries. Each entry's type
 * selects the dialogue or interaction state, and the state hooks either show dialogue or start the
 * behaviour tree of the matching GuideStep. InitGuideController must run before BeginGuide, which
 * calls the GuideBehaviour's OnBegin and restarts the state for the first entry. A successful
 * tree, or a step with no tree asset, moves on through NextStep, which completes the guide when
 * the entry has no next id. A failed tree or a missing entry ends the guide. Both ways tear down
 * UI, tree and GameObject, then report to GuideSystem.
 */
using Config;
using Core;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using GameCode.UI;
using UnityEngine;
using State = Core.SimpleState;

namespace GameCode
{
    /// <summary>
    /// Links a config entry id to the behaviour-tree asset that runs for it in the interaction
    /// state.
    /// </summary>
    [System.Serializable]
    public class GuideStep
    {
        public int stepId;
        public ExternalBehaviorTree behaviorTree;
    }

    public class GuideController : MonoBehaviour
    {
        /// <summary>
        /// StartGuideStep casts the entry's type to int, so that type must equal 1 for dialogue and
        /// 2 for interaction.
        /// </summary>
        private const int DialogueState = 1;
        private const int InteractionState = 2;
        private const int StateCount = 2;

        public string guideId;
        public int startId;
        public GuideStep[] steps;

        /// <summary>
        /// Stays null until InitGuideController runs, and BeginGuide returns silently while it is
        /// null.
        /// </summary>
        [System.NonSerialized] public ConfigGuide configFile;

        [System.NonSerialized] public ConfigGuide.Data configData;
        [System.NonSerialized] public BehaviorTree behaviorTree;

        private GuideBehaviour _behaviour;

        private DeltaTimeCd _stuckTime = new DeltaTimeCd(600);
        private State _state;
        /// <summary>
        /// Set only when a dialogue paused a running TimeSystem. Stopping the dialogue resumes time
        /// only in that case and never undoes a pause made elsewhere.
        /// </summary>
        private bool _timeStopByDialogue;
        public bool InDialogue => _state.IsState(DialogueState);

        private void PreventStuck(float deltaTime)
        {
            if (behaviorTree == null) return;
            if (behaviorTree.ExecutionStatus != TaskStatus.Running)
            {
                if (_stuckTime.Update(deltaTime))
                {
                    Dbg.ErrorT(this, "新手任务中断");
                    EndGuide();
                }
            }
            else _stuckTime.Reset();
        }

        private void Awake()
        {
            _behaviour = GetComponent<GuideBehaviour>();
            _state = new State(StateCount);
            _state.AddState(new StateEntry()
            {
                id = DialogueState, length = -1,
                onStart = OnDialogueStart, onEnd = OnDialogueEnd,
                onEnter = OnDialogueEnter, onExit = OnDialogueExit
            });
            _state.AddState(new StateEntry()
            {
                id = InteractionState, length = -1,
                onStart = OnInteractionStart, onEnd = OnInteractionEnd,
                onEnter = OnInteractionEnter, onExit = OnInteractionExit
            });
        }

        /// <summary>
        /// Linear search by stepId. It returns the first match or null, so duplicates after the
        /// first are ignored.
        /// </summary>
        public GuideStep FindStep(int id)
        {
            foreach (var step in steps)
            {
                if (step.stepId == id) return step;
            }

            return null;
        }

        public void InitGuideController()
        {
            // The tree does not start when enabled, so it runs only once StartBehaviourTree calls
            // EnableBehavior.
            behaviorTree = gameObject.AddComponent<BehaviorTree>();
            behaviorTree.StartWhenEnabled = false;
            configFile = AssetManager.instance.FindConfigFile<ConfigGuide>();
        }

        private ConfigGuide.Data FindFirst() => configFile.Find(startId, true);

        /// <summary>
        /// A start of -1 means begin from startId; any other value is looked up directly.
        /// </summary>
        public void BeginGuide(int start = -1)
        {
            if (configFile == null) return;
            _behaviour.OnBegin();
            StartGuideStep(start == -1 ? FindFirst() : configFile.Find(start, true));
        }

        /// <summary>
        /// Shared teardown for EndGuide and GuideComplete. It ends by destroying this GameObject,
        /// after which the GuideSystem call still runs.
        /// </summary>
        private void OnEndGuide()
        {
            _state.Break();
            UIController<UINovice>.Instance.Destroy();
            _behaviour.OnEnd();
            behaviorTree.DisableBehavior();
            gameObject.DestroyInstance(true);
        }

        public void EndGuide()
        {
            OnEndGuide();
            GuideSystem.instance.EndGuide();
        }

        public void GuideComplete()
        {
            OnEndGuide();
            GuideSystem.instance.GuideComplete();
        }

        /// <summary>
        /// With no next id the guide completes. If the next id has no config entry, an error is
        /// logged and the guide ends instead of stalling.
        /// </summary>
        public void NextStep()
        {
            if (!configData.HasNext)
            {
                GuideComplete();
                return;
            }

            var next = configFile.Find(configData.nextId, false);
            if (next == null)
            {
                Dbg.ErrorO(this, "ConfigNotFound: " + configData.nextId);
                EndGuide();
                return;
            }

            StartGuideStep(next);
        }

        private void OnDialogueStart()
        {
            OnStartDialogue();
        }

        private void OnDialogueEnter()
        {
            UIController<UINovice>.Instance.SetDialogue(configData);
            _behaviour.OnEnterDialogue();
        }

        private void OnDialogueEnd()
        {
            OnStopDialogue();
        }

        private void OnDialogueExit()
        {
            _behaviour.OnExitDialogue();
        }

        /// <summary>
        /// Time is paused only if it was running, and the flag records that this dialogue did it.
        /// </summary>
        private void OnStartDialogue()
        {
            if (TimeSystem.instance.Active)
            {
                _timeStopByDialogue = true;
                TimeSystem.instance.Active = false;
            }

            UIController<UINovice>.Instance.StartDialogue();
            _behaviour.OnStartDialogue();
        }

        private void OnStopDialogue()
        {
            if (_timeStopByDialogue)
            {
                TimeSystem.instance.Active = true;
                _timeStopByDialogue = false;
            }

            UIController<UINovice>.Instance.EndDialogue();
            _behaviour.OnStopDialogue();
        }

        private void OnInteractionStart()
        {
        }

        /// <summary>
        /// A step without a tree asset advances at once; otherwise the guide waits for the tree to
        /// end.
        /// </summary>
        private void OnInteractionEnter()
        {
            if (!StartInteraction())
            {
                NextStep();
            }
        }

        /// <summary>
        /// Returns false only when a GuideStep matches but has no tree. No matching step, or the
        /// same tree already assigned, returns true without starting anything.
        /// </summary>
        private bool StartInteraction()
        {
            var step = FindStep(configData.id);
            if (step != null)
            {
                if (step.behaviorTree == null) return false;
                if (step.behaviorTree == behaviorTree.ExternalBehavior) return true;
                
                
                StartBehaviourTree(step);
                _behaviour.OnStartStep(step);
            }

            return true;
        }

        private void OnInteractionEnd()
        {
        }

        private void OnInteractionExit()
        {
        }

        private void StartGuideStep(ConfigGuide.Data next)
        {
            configData = next;
            // configData is set first so the state hooks fired by the restart read the new entry.
            _state.FireStateRestart((int)next.type);
        }

        public void StartGuideStep(int stepId)
        {
            StartGuideStep(ConfigGuide.FindOfId(stepId, true));
        }

        private void StartBehaviourTree(GuideStep step)
        {
            behaviorTree.ExternalBehavior = step.behaviorTree;
            // On a non-success end, the guide ends. On success, ExternalBehavior is cleared so a
            // later step using the same asset is started again rather than treated as already
            // running by StartInteraction.
            behaviorTree.OnEndOnce(b =>
            {
                if (b.ExecutionStatus != TaskStatus.Success)
                {
                    Dbg.ErrorO(this, $"引导错误: {step.behaviorTree}");
                    EndGuide();
                    return;
                }

                behaviorTree.ExternalBehavior = null;
                NextStep();
            });
            // Runs before EnableBehavior so subclasses can set tree variables that are in place
            // when the tree starts.
            _behaviour.OnBeforeBehaviorStart(step);
            behaviorTree.EnableBehavior();
        }
    }
}
