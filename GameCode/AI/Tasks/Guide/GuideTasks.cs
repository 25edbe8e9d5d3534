/*
 * Tutorial tasks for a behavior tree: camera focus, on-screen pointers and masks, waiting for UI,
 * guest emojis, dialogue steps and analytics events. CameraFocus adds a Cinemachine virtual camera
 * and confiner to the tree's GameObject, and CameraUnFocus removes those components and hands
 * control back to CameraController. Pointer and mask tasks draw through UINovice.Instance and wait
 * for click callbacks to set a flag that OnUpdate polls. WaitForUI, WaitCameraFollow and
 * GuideDialogue check outside state on each update and keep returning Running until their
 * condition holds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Cinemachine;
using Core;
using GameCode.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;

namespace GameCode.AI.Tasks.Guide
{
    [System.Serializable]
    [TaskCategory("AI/Guide")]
    public class CameraFocus : Action
    {
        public SharedGameObject target;
        private CinemachineVirtualCamera _cinemachine;
        private Transform _follow;


        public override void OnStart()
        {
            // The target must be set before the task starts, because its transform is read here
            // without a check.
            _follow = target.Value.transform;
            
            //打断镜头
            CameraController.instance.DisableCinemachineControl();


            // GetOrAddComponent reuses a virtual camera left from an earlier focus instead of
            // adding a second one.
            _cinemachine=gameObject.GetOrAddComponent<CinemachineVirtualCamera>();
            var concreteCinemachine=_cinemachine.AddCinemachineComponent<CinemachineTransposer>();
            // The -20 z offset keeps the camera in front of the 2D plane while it stays locked to
            // the target.
            concreteCinemachine.m_FollowOffset=new Vector3(0, 0, -20);
            concreteCinemachine.m_BindingMode=CinemachineTransposer.BindingMode.LockToTarget;
            
            //set parameter
            var mainCam = CameraController.instance.Camera;
            // The main camera's size and far plane are copied so the view does not zoom or clip
            // differently during the switch.
            _cinemachine.m_Lens.OrthographicSize=mainCam.orthographicSize;
            _cinemachine.m_Lens.FarClipPlane=mainCam.farClipPlane;
            //set damping
            concreteCinemachine.m_XDamping=1;
            // A damping of 1 on both axes makes the camera ease toward the target instead of
            // snapping.
            concreteCinemachine.m_YDamping=1;
            
            //set follow
            _cinemachine.Follow=_follow;
            
            //use collider to confine camera
            var confiner=gameObject.GetOrAddComponent<CinemachineConfiner>();
            confiner.m_ConfineMode=CinemachineConfiner.Mode.Confine2D;
            confiner.m_Damping=0;
            confiner.m_ConfineScreenEdges = true;
            // The bounds come from the confiner under CameraController, and true includes inactive
            // children, so the guide camera stays inside the same area as the normal camera.
            confiner.m_BoundingShape2D = CameraController.instance.GetComponentInChildren<CinemachineConfiner>(true).m_BoundingShape2D;
            _cinemachine.AddExtension(confiner);
        }

        public override TaskStatus OnUpdate()
        {
            // The task succeeds at once. The virtual camera added in OnStart keeps following after
            // the task ends, until CameraUnFocus removes it.
            return TaskStatus.Success;
        }
    }

    [System.Serializable]
    [TaskCategory("AI/Guide")]
    public class CameraUnFocus : Action
    {
        public override TaskStatus OnUpdate()
        {
            var go = GetDefaultGameObject(gameObject);
            var cinemachine = go.GetComponent<CinemachineVirtualCamera>();
            if (cinemachine)
            {
                // The virtual camera's position is passed to FreeFollow before the component is
                // destroyed, so the free camera continues from the current view.
                CameraController.instance.FreeFollow(cinemachine.transform.position,false);
                Object.Destroy(cinemachine);
            }

            var confiner=go.GetComponent<CinemachineConfiner>();
            if (confiner)
            {
                Object.Destroy(confiner);
            }
            CameraController.instance.FreeLook();
            
            return TaskStatus.Success;
        }
    }

    [System.Serializable]
    [TaskCategory("AI/Guide")]
    public class GuidePointer : Action
    {
        /// <summary>
        /// Set by a click that counts, or at once when UINovice is missing, so OnUpdate does not
        /// wait forever.
        /// </summary>
        private bool _executed;
        public bool useWorldPos=true;
        public SharedVector2 position;
        public GuideClickType type;
        public Vector2 offset;
        public Vector2 fingerScale=Vector2.one;
        public string targetName;
        public bool great;

        /// <summary>
        /// The offset is added in the coordinate space chosen by useWorldPos.
        /// </summary>
        public Vector2 Position => position.Value + offset;
        
        public override void OnStart()
        {
            var uiNovice = UINovice.Instance;
            if (uiNovice)
            {
                if (!useWorldPos)
                {
                    uiNovice.ShowGuideClickerPosition(Position);
                }
                else
                {
                    uiNovice.ShowGuideClickerWorldPosition(Position);
                }

                uiNovice.SetPointerFingerScale(fingerScale);
                // This replaces any earlier handler, so only the latest pointer receives circle
                // clicks.
                uiNovice.onGuideCircleClick = OnClicked;
                return;
            }
            // With no UINovice the error is logged and the task succeeds on its first update
            // instead of blocking the tree.
            _executed = true;
            this.Error("UINovice not found");
        }

        private bool OnClicked(BaseEventData data)
        {
            // ExecuteEvent decides whether the click counts. A false result keeps the task Running
            // and is also returned to UINovice.
            _executed = UINovice.Instance.ExecuteEvent(data,type,targetName);
            if (_executed&&great)
            {
                UINovice.Instance.PlayGreatFx();
            }
            return _executed;
        }
        
        public override TaskStatus OnUpdate()
        {
            if(_executed)
                return TaskStatus.Success;
            return TaskStatus.Running;
        }
    }


    
    /// <summary>
    /// 展示 Great!
    /// </summary>
    [System.Serializable]
    [TaskCategory("AI/Guide")]
    public class GuideGreat:Action
    {

        public override void OnStart()
        {
            // The effect is played once at start; the task does not wait for it to finish.
            UINovice.Instance.PlayGreatFx();
        }

       
    }

    [System.Serializable]
    [TaskCategory("AI/Guide")]
    public class GuideMask:Action
    {
        public SharedVector2 position;
        public SharedVector2 size = new Vector2(150,150);
        public GuideMaskShape shape;
        /// <summary>
        /// Lets outside code, such as a click handler, reach the running mask and call OnClicked.
        /// It is set in OnStart and cleared in OnEnd.
        /// </summary>
        public static GuideMask Current { get; private set; }
        public bool worldPos;
        public bool click2Continue;

        /// <summary>
        /// Clicks are ignored unless click2Continue is set. When a click counts, it lifts the click
        /// block that OnStart turned on.
        /// </summary>
        public void OnClicked()
        {
            if (click2Continue)
            {
                _clicked = true;
                UINovice.Instance.ActiveBlockClick(false);
            }
        }

        public override void OnStart()
        {
            Current = this;
            _clicked = false;
            var uiNovice = UINovice.Instance;
            if (uiNovice)
            {
                if (click2Continue)
                {
                    uiNovice.ActiveBlockClick(true);
                }
                if (worldPos)
                {
                    uiNovice.ShowGuideMaskWorldPosition(position.Value,shape,size.Value);
                }
                else
                {
                    uiNovice.ShowGuideMaskScreenPosition(position.Value,shape,size.Value);
                }
                
            }
            else
            {
                this.Error("UINovice not found");
            }
        }

        private bool _clicked;
        /// <summary>
        /// Without click2Continue the mask stays on screen but the task succeeds at once.
        /// ClearGuideMask removes masks later.
        /// </summary>
        public override TaskStatus OnUpdate()
        {
            if (click2Continue&&!_clicked)
            {
                return TaskStatus.Running;
            }

            return TaskStatus.Success;
        }

        public override void OnEnd()
        {
            Current = null;
        }
    }

    [System.Serializable]
    [TaskCategory("AI/Guide")]
    public class ClearGuideMask : Action
    {
        public override TaskStatus OnUpdate()
        {
            UINovice.Instance.ClearGuideMasks();
            return TaskStatus.Success;
        }
    }
    
    [System.Serializable]
    [TaskCategory("AI/Guide")]
    public class WaitForUI : TimeoutAction
    {
        public string name;
        /// <summary>
        /// How long the UI must stay open after it is found before the task succeeds. Zero or less
        /// skips this wait.
        /// </summary>
        public float delay = 0.5f;
        private DeltaTimeCd _deltaTimeCd;

        public override void OnReset()
        {
            // The cooldown is built from the delay value at reset time.
            _deltaTimeCd = new DeltaTimeCd(delay);
        }

        public override TaskStatus OnUpdate()
        {
            // The inherited timeout is checked first. The timer is reset by TimeoutAction.OnStart,
            // because this class does not override it.
            if (TimeoutUpdate())
            {
                Dbg.Error($"{GetType()} not found: {name}");
                return TaskStatus.Failure;
            }
            var ui = UIManager.instance.FindCtrl(name);
            // Success needs three things: the controller is found, it is opened, and either there
            // is no delay or the cooldown reports that it has finished. In every other case the
            // task stays Running.
            if(ui!=null&&ui.Opened)
            if(delay<=0||_deltaTimeCd.Update(Time.deltaTime, true))
                return TaskStatus.Success;
            return TaskStatus.Running;
        }
    }

    [System.Serializable]
    [TaskCategory("AI/Guide")]
    public class GuideBlocker : Action
    {
        public bool enabled;
        
        public override TaskStatus OnUpdate()
        {
            var ui = UINovice.Instance;
            // Unlike the other guide tasks, a missing UINovice makes this task fail instead of
            // logging and carrying on.
            if (ui == null)
            {
                return TaskStatus.Failure;
            }
            ui.EnableBlocker(enabled);
            return TaskStatus.Success;
        }
    }

    [System.Serializable]
    [TaskCategory("AI/Guide")]
    public class GuestEmoji : Action
    {
        public SharedGameObject guest;
        public SharedString emoji;
        /// <summary>
        /// Not serialized, so the speed always starts at 0.2 and is not saved with the tree.
        /// </summary>
        [System.NonSerialized] public float speed = 0.2f;

        private GuestController _controller;
        public override void OnStart()
        {
            // The controller is looked up once at start, so the guest must already be assigned by
            // then.
            _controller = guest.Value.GetComponent<GuestController>();
        }

        public override TaskStatus OnUpdate()
        {
            _controller.PopEmoji(emoji.Value,speed);
            return TaskStatus.Success;
        }
    }

    [System.Serializable]
    [TaskCategory("AI/Guide")]
    public class WaitCameraFollow : Action
    {
        private const string Free = "free";
        private const string Focus = "focus";
        /// <summary>
        /// Only "free" and "focus" are waited on; any other string lets the task succeed at once.
        /// </summary>
        public string camera = Free;

        public override TaskStatus OnUpdate()
        {
            switch (camera)
            {
                case Free:
                    if(CameraController.instance.IsFreeFollow)
                        return TaskStatus.Running;
                    break;
                case Focus:
                    if(CameraController.instance.IsFocusFollow)
                        return TaskStatus.Running;
                    break;
            }

            return TaskStatus.Success;
        }
    }

  

    /// <summary>
    /// 播放剧情，等待剧情结束
    /// </summary>
    [System.Serializable]
    [TaskCategory("AI/Guide")]
    public class GuideDialogue : Action
    {
        public int dialogueId;
        public override void OnStart()
        {
            // The step starts before the first update, and OnUpdate then waits for InDialogue to
            // turn false.
            GuideSystem.current.StartGuideStep(dialogueId);
        }

        public override TaskStatus OnUpdate()
        {
            var guide = GuideSystem.current;
            if (guide == null)
            {
                this.Error("CurrentGuideMissing");
                return TaskStatus.Failure;
            }

            // Success comes as soon as the guide reports that no dialogue is running.
            if (!guide.InDialogue)
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }
    }

    [System.Serializable]
    [TaskCategory("AI/Guide")]
    public class GuideLogEvent : Action
    {
        public string eventName;
        public override void OnStart()
        {
            // The event name is logged and then sent as the user's guide step to the analytics
            // service. The task does no other work.
            Debug.Log("log guide event: "+eventName);
            Zaldetro.Analytics.ZaldetroAnalytics.SetUserGuideByStep(eventName);
        }
    }
}
