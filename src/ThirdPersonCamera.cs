/*
 * Places the camera on an orbit around a target in every LateUpdate. Horizontal look input turns a
 * yaw angle, and the camera sits distance units behind a focus point raised by the height offset,
 * tilted by the look angle. Height, angle and distance glide toward their public target fields, so
 * TransitionToView and the setters only change those targets. Vertical target motion is damped and
 * horizontal motion is followed rigidly. When a PlayerController is found, the field of view
 * widens with sprint speed and narrows while the player slows down.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Камера от третьего лица. Поворот по горизонтали — от мыши / правого стика.
/// Высота фокуса, угол наклона и дальность плавно перетекают к целевым значениям.
/// FOV меняется при беге и медленном шаге.
/// </summary>
public class ThirdPersonCamera : MonoBehaviour
{
    [Header("Target")]
    [Tooltip("The player. If empty, the script finds PlayerController in the scene.")]
    public Transform target;

    [Header("Camera View Settings (Target Values)")]
    [Tooltip("Высота точки фокуса над пивотом игрока.")]
    public float heightOffset = 1.5f;

    [Tooltip("Угол наклона камеры в градусах (положительный = смотрит сверху вниз).")]
    [Range(-45f, 85f)]
    public float lookAngle = 20f;

    [Tooltip("Дальность камеры от игрока.")]
    public float distance = 6f;

    [Tooltip("Время плавного перетекания (в секундах) при изменении высоты, угла или дальности.")]
    public float viewTransitionSmoothTime = 0.35f;

    [Header("Input (Horizontal Only)")]
    [Tooltip("Your Input Actions asset. If empty, the project-wide actions are used.")]
    public InputActionAsset inputActions;
    public string actionMapName = "Player";

    [Tooltip("Degrees per pixel of horizontal mouse movement.")]
    public float mouseSensitivity = 0.12f;

    [Tooltip("Degrees per second at full horizontal stick.")]
    public float stickSensitivity = 160f;

    [Tooltip("Hides and locks the cursor. Esc unlocks it, left click locks it again.")]
    public bool lockCursor = true;

    [Header("Follow Smoothing")]
    [Tooltip("How slowly the camera follows vertical movement (stairs, slopes). 0 = rigid.")]
    public float verticalSmoothTime = 0.15f;

    [Header("Speed FOV")]
    [Tooltip("Меняет угол обзора (FOV) при беге и медленном шаге.")]
    public bool speedFov = true;

    [Tooltip("На сколько градусов расширяется FOV на максимальной скорости бега.")]
    public float maxFovBonus = 12f;

    [Tooltip("На сколько градусов сужается FOV при медленной ходьбе (SlowDown / Ctrl).")]
    public float slowDownFovReduction = 6f;

    [Tooltip("Скорость перехода в измененный FOV (при беге или замедлении).")]
    public float fovSharpnessUp = 8f;

    [Tooltip("Скорость возврата к базовому FOV.")]
    public float fovSharpnessDown = 5f;

    private Camera cam;
    private PlayerController playerController;
    private float baseFov;
    private float currentFov;
    private InputAction look;
    /// <summary>
    /// Accumulates without wrapping, which Quaternion.Euler accepts at any magnitude.
    /// </summary>
    private float yaw;

    /// <summary>
    /// These are the values used for placement. They chase the public fields, and the matching
    /// velocity fields keep the SmoothDamp state between frames.
    /// </summary>
    private float currentHeightOffset;
    private float currentLookAngle;
    private float currentDistance;
    private float heightOffsetVelocity;
    private float lookAngleVelocity;
    private float distanceVelocity;

    private float smoothedY;
    private float yVelocity;

    void Awake()
    {
        if (target == null)
        {
            PlayerController player = FindFirstObjectByType<PlayerController>();
            if (player != null)
                target = player.transform;
        }

        cam = GetComponent<Camera>();

        // GetComponentInParent searches the target and its parents, so FOV changes work when the
        // target is a child of the player.
        if (target != null)
            playerController = target.GetComponentInParent<PlayerController>();

        var actions = inputActions != null ? inputActions : InputSystem.actions;
        if (actions != null)
        {
            // Unlike the lock's optional actions, a missing map or Look action throws here.
            look = actions.FindActionMap(actionMapName, true).FindAction("Look", true);
            return;
        }

        Debug.LogError("ThirdPersonCamera: no Input Actions asset. Assign it in the Inspector or set project-wide actions in Project Settings > Input System Package.", this);
    }

    void Start()
    {
        // Start runs after every Awake, so the camera begins behind the player's facing. The
        // current values start at their targets, so no transition plays on the first frame.
        yaw = target != null ? target.eulerAngles.y : transform.eulerAngles.y;

        currentHeightOffset = heightOffset;
        currentLookAngle = lookAngle;
        currentDistance = distance;

        // 60 is used as the base FOV only when no Camera component is present.
        baseFov = cam != null ? cam.fieldOfView : 60f;
        currentFov = baseFov;

        smoothedY = target != null ? target.position.y + currentHeightOffset : transform.position.y;
    }

    void OnEnable()
    {
        look?.Enable();
        if (lockCursor)
            SetCursorLocked(true);
    }

    void OnDisable()
    {
        // Disabling this component, as the lock panel does, frees and shows the cursor, and
        // enabling it locks the cursor again.
        look?.Disable();
        if (lockCursor)
            SetCursorLocked(false);
    }

    void LateUpdate()
    {
        if (target == null) return;

        float dt = Time.deltaTime;

        // The cursor is handled first, so in the frame Esc frees it, HandleLook already ignores
        // mouse input.
        HandleCursor();
        HandleLook(dt);
        UpdateViewParameters();

        Vector3 focus = target.position + Vector3.up * currentHeightOffset;
        // A smooth time of zero or below snaps straight to the focus height.
        smoothedY = verticalSmoothTime > 0f
            ? Mathf.SmoothDamp(smoothedY, focus.y, ref yVelocity, verticalSmoothTime)
            : focus.y;
        Vector3 followPoint = new Vector3(focus.x, smoothedY, focus.z);

        Quaternion rotation = Quaternion.Euler(currentLookAngle, yaw, 0f);
        // Rotating Vector3.back places the camera behind the focus, and above it for positive
        // angles. At an angle of 20 and a distance of 6, the camera sits about 5.64 back and 2.05
        // up.
        Vector3 backDirection = rotation * Vector3.back;
        transform.SetPositionAndRotation(followPoint + backDirection * currentDistance, rotation);

        UpdateFov(dt);
    }

    private void UpdateViewParameters()
    {
        if (viewTransitionSmoothTime > 0f)
        {
            currentHeightOffset = Mathf.SmoothDamp(currentHeightOffset, heightOffset, ref heightOffsetVelocity, viewTransitionSmoothTime);
            // SmoothDampAngle takes the shorter way around, so a move from 80 to -40 does not spin
            // through wrapped values.
            currentLookAngle = Mathf.SmoothDampAngle(currentLookAngle, lookAngle, ref lookAngleVelocity, viewTransitionSmoothTime);
            currentDistance = Mathf.SmoothDamp(currentDistance, distance, ref distanceVelocity, viewTransitionSmoothTime);
            return;
        }

        currentHeightOffset = heightOffset;
        currentLookAngle = lookAngle;
        currentDistance = distance;
    }

    public void TransitionToView(float newHeightOffset, float newLookAngle, float newDistance, float customSmoothTime = -1f)
    {
        heightOffset = newHeightOffset;
        lookAngle = Mathf.Clamp(newLookAngle, -45f, 85f);
        distance = Mathf.Max(0.5f, newDistance);
        // The default of -1 keeps the current smooth time.
        if (customSmoothTime >= 0f)
            viewTransitionSmoothTime = customSmoothTime;
    }

    public void SetHeightOffset(float newHeightOffset)
    {
        heightOffset = newHeightOffset;
    }

    public void SetLookAngle(float newLookAngle)
    {
        lookAngle = Mathf.Clamp(newLookAngle, -45f, 85f);
    }

    public void SetDistance(float newDistance)
    {
        distance = Mathf.Max(0.5f, newDistance);
    }

    private void UpdateFov(float dt)
    {
        if (!speedFov || cam == null || playerController == null) return;

        float speed = playerController.HorizontalSpeed;
        float targetFov = baseFov;

        // While slowing down, the factor grows from 0 to 1 as speed approaches crouchSpeed. With a
        // crouchSpeed of 2 and a speed of 1, the FOV drops by half of slowDownFovReduction, 3
        // degrees at the default.
        if (playerController.IsSlowingDown && speed > 0.1f)
        {
            float slowFactor = Mathf.InverseLerp(0f, Mathf.Max(0.1f, playerController.crouchSpeed), speed);
            targetFov = baseFov - slowDownFovReduction * slowFactor;
        }
        else if (speed > playerController.walkSpeed + 0.05f)
        {
            float sprintFactor = Mathf.InverseLerp(playerController.walkSpeed, playerController.sprintSpeed, speed);
            targetFov = baseFov + maxFovBonus * sprintFactor;
        }

        // The Up rate is used when the target is farther from base than the current FOV is. With a
        // base of 60, a current FOV of 64 and a target of 72, 12 > 4, so fovSharpnessUp applies.
        float sharpness = Mathf.Abs(targetFov - baseFov) > Mathf.Abs(currentFov - baseFov) ? fovSharpnessUp : fovSharpnessDown;
        // Covering 1 - exp(-sharpness*dt) of the gap makes the speed independent of frame rate. At
        // sharpness 8 and 60 fps, about 12% of the remaining gap closes each frame.
        currentFov = Mathf.Lerp(currentFov, targetFov, 1f - Mathf.Exp(-sharpness * dt));
        cam.fieldOfView = currentFov;
    }

    private void HandleLook(float dt)
    {
        if (look == null) return;

        float deltaX = look.ReadValue<Vector2>().x;
        if (Mathf.Approximately(deltaX, 0f)) return;

        // Only gamepad input is scaled by time. Every other device is treated as a mouse delta.
        if (look.activeControl != null && look.activeControl.device is Gamepad)
        {
            deltaX *= stickSensitivity * dt;
        }
        else
        {
            // Mouse turning is ignored while the cursor is free, so moving the pointer over UI
            // does not turn the camera.
            if (lockCursor && Cursor.lockState != CursorLockMode.Locked) return;
            deltaX *= mouseSensitivity;
        }

        yaw += deltaX;
    }

    private void HandleCursor()
    {
        if (!lockCursor) return;

        // Returning keeps a left click in the same frame from locking the cursor again at once.
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            SetCursorLocked(false);
            return;
        }

        if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame && Cursor.lockState != CursorLockMode.Locked)
            SetCursorLocked(true);
    }

    private static void SetCursorLocked(bool locked)
    {
        Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !locked;
    }
}
