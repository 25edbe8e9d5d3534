/*
 * Drives an orthographic 2D camera through Cinemachine, with a free and a focus virtual camera
 * that both follow a hidden "CameraFollower" transform. One-finger touch drags move that follower,
 * clamped to the bounds given to InitBounds. Two-finger pinches and the scroll wheel add to a zoom
 * velocity, which decays each frame and shrinks or grows the free camera's size. Short, still
 * presses go through ClickLimiter and are published on ClickEvent. An outside loop must call
 * OnUpdate every frame. FocusOn hands the view to the focus camera and can return it to free look
 * once the brain's blend has finished.
 */
using Cinemachine;
using DG.Tweening;
using UniRx;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Core;

namespace GameCode
{
    public class CameraController : Singleton<CameraController>
    {
        public Vector2 Position => _transform.position;

        public Camera Camera => _camera;

        /// <summary>
        /// IsCameraFollow is true while the camera's final position is more than 0.001 squared
        /// units away from the follower plus its transposer offset, meaning the camera is still
        /// catching up.
        /// </summary>
        public bool IsFreeFollow => IsCameraFollow(freeCamera);

        public bool IsFocusFollow => IsCameraFollow(focusCamera);

        /// <summary>
        /// Carries screen-space positions of taps that ClickLimiter accepted.
        /// </summary>
        public Subject<Vector2> ClickEvent { get; } = new Subject<Vector2>();

        [SerializeField] public CinemachineVirtualCamera freeCamera;
        [SerializeField] public CinemachineVirtualCamera focusCamera;

        [SerializeField] public float panSpeed = 20f;
        [SerializeField] private float zoomSpeedMouse = 2f;
        [SerializeField] public float zoomSpeedTouch = 1f;
        [SerializeField] public float maxZoomSpeed = 0.2f;
        [SerializeField] public float zoomSpeedDamping = 2f;
        /// <summary>
        /// Lower and upper limits for the free camera's orthographic size, used by ZoomCamera.
        /// </summary>
        [SerializeField] private float[] zoomBounds = { 10f, 85f };
        /// <summary>
        /// The two finger positions from the previous pinch frame, used as the baseline for the
        /// next distance change.
        /// </summary>
        private readonly Vector2[] _lastZoomPositions = new Vector2[2];
        [NonSerialized] public bool active = true;
        public bool panEnable = true;
        public bool zoomEnable = true;

        private Transform _transform;
        private bool _panActive;
        private Vector3 _lastPanPosition;
        private int _panFingerId;
        private bool _zoomActive;
        /// <summary>
        /// Signed zoom velocity shared by the touch and mouse handlers and drained by
        /// CameraZooming; positive values shrink the orthographic size.
        /// </summary>
        private float _zoomAmount;
        private Camera _camera;
        private CinemachineBrain _brain;
        private Transform _follower;
        private ClickLimiter _clickLimiter;
        private Bounds _cameraBounds;
        private float _screenAspectRatio;
        [SerializeField] private MonoBehaviour glower;
        public const float Z = -20f;
        /// <summary>
        /// The focus camera's size as set up in the scene, restored every time the focus camera is
        /// switched back on.
        /// </summary>
        private float _focusCameraSize;

        /// <summary>
        /// The follower must be created before FreeFollow, because FreeFollow writes its position.
        /// The aspect ratio is read only once here, so PanCamera keeps using it after a resolution
        /// change.
        /// </summary>
        protected override void OnAwake()
        {
            _transform = transform;
            _camera = GetComponent<Camera>();
            _pointerEventData = new PointerEventData(EventSystem.current);
            _raycastResults = new List<RaycastResult>();
            _uiLayer = LayerMask.NameToLayer("UI");
            _brain = GetComponent<CinemachineBrain>();
            _clickLimiter = new ClickLimiter();
            _screenAspectRatio = (float)Screen.width / Screen.height;
            _brain.m_CameraActivatedEvent.AddListener(OnCameraActivated);

            _follower = new GameObject("CameraFollower").transform;
            FreeFollow(_transform.position);

            _focusCameraSize = focusCamera.m_Lens.OrthographicSize;
        }

        private void Start()
        {
            FreeCameraStartFollow();
            FreeLook();
        }

        private bool IsCameraFollow(CinemachineVirtualCamera cvc)
        {
            return Vector2.SqrMagnitude(cvc.State.FinalPosition -
                                        (_follower.position + cvc
                                            .GetCinemachineComponent<CinemachineTransposer>().EffectiveOffset)) > 0.001f;
        }

        private void FreeCameraStartFollow()
        {
            freeCamera.Follow = _follower;
        }

        /// <summary>
        /// Nothing runs while inactive or during a Cinemachine blend. Pan input is read only from
        /// touch, but the zoom decay runs whenever zooming is enabled.
        /// </summary>
        public void OnUpdate(float deltaTime)
        {
            if (!active)
            {
                return;
            }

            if (_brain.IsBlending)
            {
                return;
            }

            if (panEnable)
            {
                if (Input.touchSupported)
                {
                    HandleTouch(deltaTime);
                }
            }

            float zoomSpeed = zoomSpeedTouch;
            if (zoomEnable)
            {
                CameraZooming(zoomSpeed, deltaTime);
            }
        }

        /// <summary>
        /// Both confiners share the collider, and its bounds are cached for the edge clamp in
        /// PanCamera; until this is called, those bounds are empty.
        /// </summary>
        public void InitBounds(Collider2D bounds)
        {
            freeCamera.GetComponent<CinemachineConfiner>().m_BoundingShape2D = bounds;
            focusCamera.GetComponent<CinemachineConfiner>().m_BoundingShape2D = bounds;
            _cameraBounds = bounds.bounds;
        }

        /// <summary>
        /// For example, a velocity of 0.2 with damping 2 over a 0.016 s frame becomes 0.168, which
        /// is then applied with a step of zoomSpeedTouch × 0.016.
        /// </summary>
        private void CameraZooming(float zoomSpeed, float deltaTime)
        {
            if (_zoomAmount == 0)
                return;
            _zoomAmount = Mathf.MoveTowards(_zoomAmount, 0f, deltaTime * zoomSpeedDamping);
            ZoomCamera(_zoomAmount, zoomSpeed * deltaTime);
        }

        /// <summary>
        /// pointerId is not used. A pan already in progress blocks a new start, as does a pointer
        /// over UI.
        /// </summary>
        private bool CanPanCamera(Vector2 pos, int pointerId)
        {
            if (_panActive)
            {
                return false;
            }

            return !IsPointerOverUIObject(pos);
        }

        private List<RaycastResult> _raycastResults;
        private PointerEventData _pointerEventData;
        private int _uiLayer;

        /// <summary>
        /// Only hits on the "UI" layer count, so raycast hits on other layers do not stop panning.
        /// </summary>
        private bool IsPointerOverUIObject(Vector2 screenPosition)
        {
            _pointerEventData.position = new Vector2(screenPosition.x, screenPosition.y);

            EventSystem.current.RaycastAll(_pointerEventData, _raycastResults);
            foreach (RaycastResult result in _raycastResults)
            {
                if (result.gameObject.layer == _uiLayer)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// One touch pans or clicks and two touches pinch. Any other count, including zero once a
        /// finger lifts, clears both pan and zoom state, and that is what frees CanPanCamera for
        /// the next touch.
        /// </summary>
        private void HandleTouch(float deltaTime)
        {
            switch (Input.touchCount)
            {
                case 1: // Panning
                    _zoomActive = false;
                    Touch touch = Input.GetTouch(0);
                    if (touch.phase == TouchPhase.Began)
                    {
                        // The press is recorded before the UI check, so a tap that starts over UI
                        // can still raise ClickEvent.
                        _clickLimiter.OnClickDown(touch.position);

                        if (!CanPanCamera(touch.position, touch.fingerId)) return;

                        _lastPanPosition = touch.position;
                        _panFingerId = touch.fingerId;
                        _panActive = true;
                    }
                    else if (touch.phase == TouchPhase.Ended)
                    {
                        if (_clickLimiter.OnClickUp(touch.position))
                        {
                            OnClick(touch.position);
                        }
                    }
                    else
                    {
                        // Stationary and cancelled phases fall through to here too; only a Moved
                        // touch from the finger that started the pan moves the camera.
                        if (touch.fingerId != _panFingerId) break; // Wrong finger, break.
                        if (touch.phase != TouchPhase.Moved) break; // Not moving, break.
                        PanCamera(touch.position, deltaTime);
                    }

                    break;
                case 2: // Zooming
                    _panActive = false;
                    Vector2[] newPositions = { Input.GetTouch(0).position, Input.GetTouch(1).position };
                    // The first two-finger frame only records the baseline, so the zoom does not
                    // jump.
                    if (!_zoomActive)
                    {
                        _lastZoomPositions[0] = newPositions[0];
                        _lastZoomPositions[1] = newPositions[1];
                        _zoomActive = true;
                    }
                    else
                    {
                        // Zoom based on the distance between the new positions compared to the 
                        // distance between the previous positions.
                        var newDistance = Vector2.Distance(newPositions[0], newPositions[1]);
                        var oldDistance = Vector2.Distance(_lastZoomPositions[0], _lastZoomPositions[1]);
                        // For example, a finger spread growing from 100 to 110 px in a 0.02 s
                        // frame adds 0.2, which is then clamped to ±maxZoomSpeed.
                        _zoomAmount += (newDistance - oldDistance) * deltaTime;
                        if (_zoomAmount != 0f)
                        {
                            _zoomAmount = Mathf.Clamp(_zoomAmount, -maxZoomSpeed, maxZoomSpeed);
                        }

                        _lastZoomPositions[0] = newPositions[0];
                        _lastZoomPositions[1] = newPositions[1];
                    }

                    break;
                default: // 没操作
                    _panActive = false;
                    _zoomActive = false;
                    break;
            }
        }

        /// <summary>
        /// Called every frame while the button is held, but CanPanCamera refuses once panning is
        /// active, so _lastPanPosition is not reset mid-drag.
        /// </summary>
        private void StartMousePan(Vector2 mousePos)
        {
            if (!CanPanCamera(mousePos, -1)) return;

            _panActive = true;
            _lastPanPosition = mousePos;
        }

        private void OnClick(Vector2 screenPos)
        {
            ClickEvent.OnNext(screenPos);
        }

        private void HandleMouse(float deltaTime)
        {
            if (Input.GetMouseButtonDown(0))
            {
                Vector3 mousePos = Input.mousePosition;
                _clickLimiter.OnClickDown(mousePos);
                StartMousePan(mousePos);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                _panActive = false;
                Vector3 mousePos = Input.mousePosition;
                if (_clickLimiter.OnClickUp(mousePos))
                {
                    OnClick(mousePos);
                }
            }
            else if (Input.GetMouseButton(0))
            {
                Vector3 mousePos = Input.mousePosition;
                StartMousePan(mousePos);
                PanCamera(mousePos, deltaTime);
            }

            // Check for scrolling to zoom the camera
            _zoomAmount += Input.GetAxis("Mouse ScrollWheel");
            // The clamp keeps fast scrolling from building up beyond maxZoomSpeed.
            if (_zoomAmount != 0f)
            {
                _zoomAmount = Mathf.Clamp(_zoomAmount, -maxZoomSpeed, maxZoomSpeed);
            }
        }

        /// <summary>
        /// The drag delta is turned into viewport units and scaled by panSpeed and deltaTime; it is
        /// inverted, so the view follows the finger. The leading edge of the view in the direction
        /// of travel (half-width = size × aspect) is clamped into the bounds, and only the distance
        /// that edge can still move is applied. Example: size 10, aspect 2, follower x 0, bounds
        /// max x 25 and a step of 8 give a corner of 20 that clamps to 25, so the step becomes 5.
        /// </summary>
        private void PanCamera(Vector3 newPanPosition, float deltaTime)
        {
            if (!_panActive) return;

            Vector3 diff = _camera.ScreenToViewportPoint(_lastPanPosition - newPanPosition);
            Vector3 pos = new Vector3(diff.x * panSpeed, diff.y * panSpeed) * deltaTime;

            float cameraSize = freeCamera.m_Lens.OrthographicSize;
            float cameraWidth = cameraSize * _screenAspectRatio;
            Vector3 position = _follower.position;
            float oldCornerX = cameraWidth * Mathf.Sign(pos.x) + position.x;
            float oldCornerY = cameraSize * Mathf.Sign(pos.y) + position.y;
            float newCornerX = Mathf.Clamp(oldCornerX + pos.x, _cameraBounds.min.x, _cameraBounds.max.x);
            float newCornerY = Mathf.Clamp(oldCornerY + pos.y, _cameraBounds.min.y, _cameraBounds.max.y);

            pos.x = newCornerX - oldCornerX;
            pos.y = newCornerY - oldCornerY;

            _follower.Translate(pos, Space.World);
            _lastPanPosition = newPanPosition;
        }

        /// <summary>
        /// Subtracts offset × speed from the size and keeps the result between zoomBounds[0] and
        /// zoomBounds[1].
        /// </summary>
        private void ZoomCamera(float offset, float speed)
        {
            freeCamera.m_Lens.OrthographicSize =
                Mathf.Clamp(freeCamera.m_Lens.OrthographicSize - offset * speed, zoomBounds[0], zoomBounds[1]);
        }

        /// <summary>
        /// jump also sets this camera's own transform, not just the follow target.
        /// </summary>
        public void FreeFollow(Vector2 pos, bool jump = false)
        {
            _follower.position = pos;
            if (jump)
            {
                _transform.position = pos;
            }
        }

        public void FocusOn(Transform target, bool freeOnActivated = false)
        {
            FocusOn(target.position, freeOnActivated);
        }

        /// <summary>
        /// The size and local position are reset only when the focus camera was inactive, so
        /// calling this again while already focused keeps any size set through
        /// SetFocusOrthographicSize. Both cameras share the follower, so free look later resumes
        /// from the focused position.
        /// </summary>
        public void FocusOn(Vector2 pos, bool freeOnActivated = false)
        {
            freeCamera.gameObject.SetActiveIf(false);
            if (!focusCamera.gameObject.activeSelf)
            {
                SetFocusOrthographicSize(_focusCameraSize);
                focusCamera.transform.localPosition = Vector3.zero;
                focusCamera.gameObject.SetActive(true);
            }

            FreeFollow(pos);
            focusCamera.Follow = _follower;
            _freeOnFocus = freeOnActivated;
        }

        public void SetFocusOrthographicSize(float size)
        {
            focusCamera.m_Lens.OrthographicSize = size;
        }

        public void FreeLook()
        {
            focusCamera.gameObject.SetActiveIf(false);
            freeCamera.gameObject.SetActiveIf(true);
        }

        /// <summary>
        /// c1 is the camera being activated, so this reacts only when the brain switches to the
        /// focus camera.
        /// </summary>
        private void OnCameraActivated(ICinemachineCamera c1, ICinemachineCamera c2)
        {
            if (c1 is CinemachineVirtualCamera cvc && cvc == focusCamera)
            {
                OnFocusCameraActivated();
            }
        }

        private bool _freeOnFocus;

        private void OnFocusCameraActivated()
        {
            if (_freeOnFocus)
            {
                StartCoroutine(FreeFocusCameraAfterBlending());
            }
        }

        /// <summary>
        /// Waits frame by frame while the brain blends with the focus camera as its active one,
        /// then switches back to free look; the wait also ends if another camera becomes active.
        /// </summary>
        private IEnumerator FreeFocusCameraAfterBlending()
        {
            while (_brain.IsBlending && _brain.ActiveVirtualCamera as CinemachineVirtualCamera == focusCamera)
            {
                yield return null;
            }

            FreeLook();
        }

        /// <summary>
        /// Turns off both virtual cameras, so the brain no longer drives this camera from them.
        /// </summary>
        public void DisableCinemachineControl()
        {
            freeCamera.gameObject.SetActive(false);
            focusCamera.gameObject.SetActive(false);
        }

        public void SetGlowActive(bool glowActive)
        {
            glower.enabled = glowActive;
        }
    }
}
