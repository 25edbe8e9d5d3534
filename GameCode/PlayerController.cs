/*
 * Drives the owned networked fencer from local input each physics step. The mouse offset aims the
 * sword, the Move action moves, and Lunge and Extend are forwarded as held states. Input stops
 * entirely once DisablePlayer runs, and neutral inputs are sent while paused or frozen.
 */
using System.Resources;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Netcode;

public class PlayerController : NetworkBehaviour
{
    private character characterComponent;
    [SerializeField]
    private Camera _camera;
    private int screenHight;
    private int screenWidth;
    private bool disabledPlayer; // is player allowed Input
    private Rigidbody rb;
    private bool frozen;
    private InputAction lungeAction;
    private InputAction extendAction;
    private InputAction moveAction;

    public ulong OwnerId {
        get
        {
            return OwnerClientId;
        }
    }

    Vector2 GetNormMousePos()
    {
        screenHight = Screen.height;
        screenWidth = Screen.width;
        // Find mouse position relative to center of screen instead of
        // relative to corner of screen
        float centerX = screenWidth / 2;
        float centerY = screenHight / 2;
        // Both axes are divided by half the height, so the vertical edges map to ±1 while
        // horizontal values can exceed 1 on wide screens.
        float deltaX = (Mouse.current.position.x.ReadValue() - centerX) / centerY;
        float deltaY = (Mouse.current.position.y.ReadValue() - centerY) / centerY;

        
        float magnitude = Mathf.Sqrt(Mathf.Pow(deltaX, 2) + Mathf.Pow(deltaY, 2));
        float direction = -Mathf.Atan2(deltaX, deltaY) + Mathf.PI / 2;
        // Converting to angle and length and back clamps the offset to the unit circle without
        // changing its direction. On 1920×1080 with the mouse at (1920, 540), deltaX is about 1.78
        // and the result is (1, 0).
        magnitude = Mathf.Clamp(magnitude, -1, 1);
        deltaX = Mathf.Cos(direction) * magnitude;
        deltaY = Mathf.Sin(direction) * magnitude;
        return new Vector2(deltaX, deltaY);
    }

    void Start()
    {
        characterComponent = GetComponent<character>();
        lungeAction = InputSystem.actions.FindAction("Lunge");
        extendAction = InputSystem.actions.FindAction("Extend");
        moveAction = InputSystem.actions.FindAction("Move");
    }

    public void DisablePlayer()
    {
        // tell the character to not accept Input
        disabledPlayer = true;
        Cursor.visible = true;
    }

    public void Freeze()
    {
        frozen = true;
    }

    public void Unfreeze()
    {
        frozen = false;
    }

    void FixedUpdate()
    {
        if (!IsOwner || !IsSpawned || disabledPlayer)
        {
            return;
        }

        if (PauseMenuController.IsOpen || frozen)
        {
            // Neutral values are sent instead of returning early, which overwrites the last move,
            // lunge and extend inputs while the game is paused or frozen.
            characterComponent.Move(Vector2.zero);
            characterComponent.Lunge(false);
            characterComponent.Extend(false);
            return;
        }

        characterComponent.Sword(GetNormMousePos());

        // Locomotion
        Vector2 moveVector = moveAction.ReadValue<Vector2>();

        characterComponent.Move(moveVector);

        // Lunging
        characterComponent.Lunge(lungeAction.IsPressed());

        // Arm Extension
        characterComponent.Extend(extendAction.IsPressed());
    }

    // for multiplayer
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        // Only the owning client enables this camera.
        if (IsOwner && !disabledPlayer && enabled)
        {
            _camera.enabled = true;
        }
    }
}
