/*
 * Awake resolves the CharacterController, camera, animator and footstep AudioSource and binds the
 * Move, Sprint and SlowDown actions; Start then chooses which Float animator parameter to drive.
 * Each Update reads and smooths stick input, derives the slow and sprint flags, steps horizontal
 * velocity and gravity, and moves the controller once with their sum. The animator blend and
 * footstep audio are updated afterwards from those flags and the new velocity, so they reflect
 * this frame's movement. Grounded state comes from the previous Move call, since
 * CharacterController.isGrounded reports the last move's collisions.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Camera-relative movement with slow, walk and sprint speeds, simple gravity,
/// a single float blend parameter (0..3) for the animator and looped footstep audio.
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class PlayerController : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Defaults to Camera.main if left empty.")]
    public Transform cameraTransform;

    [Tooltip("Перетащите сюда объект с компонентом Animator (вашу 3D-модель).")]
    public Animator animator;

    [Tooltip("AudioSource с зацикленным звуком шагов (если пусто — найдет автоматически).")]
    public AudioSource footstepAudio;

    [Header("Input")]
    [Tooltip("Name of the action map that holds Move, Sprint and SlowDown.")]
    public string actionMapName = "Player";
    [Tooltip("Your Input Actions asset. If empty, the project-wide actions are used.")]
    public InputActionAsset inputActions;

    [Header("Ground Movement Speeds")]
    public float walkSpeed = 6f;
    public float sprintSpeed = 10f;
    public float crouchSpeed = 3f;

    [Header("Movement Physics")]
    public float groundAcceleration = 60f;
    public float groundDeceleration = 70f;
    public float airAcceleration = 30f;
    public float airDeceleration = 8f;
    public float turnSharpness = 12f;
    public float inputSharpness = 15f;

    [Header("Animation")]
    [Tooltip("Имя Float-параметра в Animator (например, 'Blend' или 'MoveBlend').")]
    public string moveParameterName = "Blend";
    [Tooltip("ВКЛ = пороги в Blend Tree от 0 до 1 (Automate Thresholds). ВЫКЛ = пороги 0, 1, 2, 3.")]
    public bool useZeroToOneThresholds = true;
    [Tooltip("Время сглаживания перехода между клипами (0 = мгновенное переключение без смешивания).")]
    public float animationDampTime = 0.08f;

    [Header("Footstep Audio (Looped)")]
    [Tooltip("Максимальная громкость шагов во время движения.")]
    [Range(0f, 1f)] public float maxFootstepVolume = 0.8f;

    [Tooltip("Скорость звука (Pitch) при медленной ходьбе (SlowDown / Ctrl).")]
    public float slowStepPitch = 0.75f;

    [Tooltip("Скорость звука (Pitch) при обычной ходьбе.")]
    public float walkStepPitch = 1.0f;

    [Tooltip("Скорость звука (Pitch) при беге (Sprint).")]
    public float sprintStepPitch = 1.35f;

    [Tooltip("Случайное микро-отклонение питча при каждом новом начале ходьбы.")]
    [Range(0f, 0.15f)] public float startPitchJitter = 0.03f;

    [Tooltip("Время плавного нарастания громкости при старте шагов (в секундах).")]
    public float footstepFadeInTime = 0.12f;

    [Tooltip("Время плавного затухания звука при остановке (в секундах).")]
    public float footstepFadeOutTime = 0.20f;

    [Tooltip("Как быстро меняется скорость звука при переключении Ходьба <-> Бег.")]
    public float pitchTransitionSharpness = 10f;

    [Header("Gravity")]
    public float gravity = -35f;
    public float maxFallSpeed = -40f;

    // Animator Hashes
    private int activeMoveParamHash;
    private bool hasValidMoveParam;

    // State & Readout
    public bool IsGrounded { get; private set; }
    public bool IsSprinting { get; private set; }
    public bool IsSlowingDown { get; private set; }

    public Vector3 Velocity { get { return horizontalVelocity + Vector3.up * verticalVelocity; } }
    public float HorizontalSpeed { get { return horizontalVelocity.magnitude; } }

    private CharacterController controller;
    private InputAction move, sprint, slowDown;

    /// <summary>
    /// Horizontal and vertical parts are kept apart so gravity and ground acceleration don't
    /// interfere; Velocity recombines them for Move.
    /// </summary>
    private Vector3 horizontalVelocity;
    private float verticalVelocity;
    private Vector2 smoothedInput;
    private bool hasMoveInput;

    // Audio State
    private bool wasMovingForAudio = false;
    private float currentPitchOffset = 0f;

    void Awake()
    {
        controller = GetComponent<CharacterController>();

        if (cameraTransform == null && Camera.main != null)
        {
            cameraTransform = Camera.main.transform;
        }

        // Must come before ResolveAnimatorParameter in Start, which reads the animator chosen
        // here.
        FindValidAnimator();
        SetupFootstepAudio();

        // Falls back to the project-wide actions; with neither, Awake returns early and move stays
        // null, so Update reads zero input.
        InputActionAsset asset = inputActions != null ? inputActions : InputSystem.actions;
        if (asset == null)
        {
            Debug.LogError("PlayerController: no Input Actions asset.", this);
            return;
        }

        // Passing true makes a missing map or Move action throw, while Sprint and SlowDown are
        // optional and stay null when absent.
        InputActionMap map = asset.FindActionMap(actionMapName, true);
        move = map.FindAction("Move", true);
        sprint = map.FindAction("Sprint", false);
        slowDown = map.FindAction("SlowDown", false);
    }

    void Start()
    {
        ResolveAnimatorParameter();
    }

    private void SetupFootstepAudio()
    {
        if (footstepAudio == null)
        {
            // Looks on this object first, then in children; with none found, UpdateFootstepAudio
            // returns early every frame.
            footstepAudio = GetComponent<AudioSource>();
        }

        if (footstepAudio == null)
        {
            footstepAudio = GetComponentInChildren<AudioSource>();
        }

        if (footstepAudio != null)
        {
            footstepAudio.loop = true;
            footstepAudio.playOnAwake = false;
            // Starts silent and stopped so the first fade-in ramps up from zero.
            footstepAudio.volume = 0f;
            footstepAudio.Stop();
        }
    }

    private void FindValidAnimator()
    {
        // An assigned animator without a controller is replaced by the first child animator,
        // inactive ones included, that has one; if none has one, the original stays.
        if (animator == null || animator.runtimeAnimatorController == null)
        {
            Animator[] allAnimators = GetComponentsInChildren<Animator>(true);
            for (int i = 0; i < allAnimators.Length; i++)
            {
                if (allAnimators[i].runtimeAnimatorController != null)
                {
                    animator = allAnimators[i];
                    break;
                }
            }
        }
    }

    private void ResolveAnimatorParameter()
    {
        // Cleared first so that when nothing matches, UpdateAnimator does nothing.
        hasValidMoveParam = false;
        if (animator == null || animator.runtimeAnimatorController == null) return;

        // Names are compared as hashes; nameHash equals Animator.StringToHash of the parameter's
        // name.
        int targetHash = Animator.StringToHash(moveParameterName);
        int moveBlendHash = Animator.StringToHash("MoveBlend");
        int blendHash = Animator.StringToHash("Blend");

        AnimatorControllerParameter[] parameters = animator.parameters;
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i].type == AnimatorControllerParameterType.Float)
            {
                int h = parameters[i].nameHash;
                // The exact name wins, then the first common default; otherwise any Float parameter is used.
                if (h == targetHash || (!hasValidMoveParam && (h == moveBlendHash || h == blendHash)))
                {
                    activeMoveParamHash = h;
                    hasValidMoveParam = true;
                    // Only the exact name returns at once; after a default-name match the scan
                    // continues in case the exact name appears later.
                    if (h == targetHash) return;
                }
            }
        }
        if (hasValidMoveParam) return;

        // Reached only when neither the configured name nor a default exists; takes the first
        // Float in the parameters array.
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i].type == AnimatorControllerParameterType.Float)
            {
                activeMoveParamHash = parameters[i].nameHash;
                hasValidMoveParam = true;
                return;
            }
        }
    }

    void OnEnable()
    {
        // Awake runs before OnEnable, so actions found there are enabled here; the null checks
        // cover a missing asset or optional actions.
        move?.Enable();
        sprint?.Enable();
        slowDown?.Enable();
    }

    void OnDisable()
    {
        move?.Disable();
        sprint?.Disable();
        slowDown?.Disable();

        // Stops audio at once and resets the flag, so the next movement restarts the loop with new
        // jitter.
        if (footstepAudio != null && footstepAudio.isPlaying)
        {
            footstepAudio.Stop();
            footstepAudio.volume = 0f;
        }
        wasMovingForAudio = false;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        IsGrounded = controller.isGrounded;

        Vector2 rawInput = move != null ? move.ReadValue<Vector2>() : Vector2.zero;
        // Uses the raw value, so the animator sees input immediately while the smoothed value is
        // still ramping; 0.01 equals a stick magnitude of 0.1.
        hasMoveInput = rawInput.sqrMagnitude > 0.01f;

        // Frame-rate independent exponential smoothing: at 60 fps with sharpness 15 each frame
        // covers 1 - e^-0.25 ≈ 22% of the remaining gap.
        smoothedInput = Vector2.Lerp(smoothedInput, rawInput, 1f - Mathf.Exp(-inputSharpness * dt));

        IsSlowingDown = slowDown != null && slowDown.IsPressed();
        // SlowDown wins over Sprint when both are held.
        IsSprinting = !IsSlowingDown && sprint != null && sprint.IsPressed();

        HandleHorizontal(smoothedInput, dt);
        HandleGravity(dt);
        // One Move call per frame with the combined velocity; next frame's isGrounded comes from
        // this call.
        controller.Move(Velocity * dt);

        UpdateAnimator(dt);
        UpdateFootstepAudio(dt);
    }

    void HandleHorizontal(Vector2 input, float dt)
    {
        Vector3 camForward = Vector3.forward;
        Vector3 camRight = Vector3.right;
        if (cameraTransform != null)
        {
            // Flattened to the horizontal plane so a tilted camera doesn't slow or lift movement.
            camForward = Vector3.ProjectOnPlane(cameraTransform.forward, Vector3.up).normalized;
            camRight = Vector3.ProjectOnPlane(cameraTransform.right, Vector3.up).normalized;
        }

        Vector3 desiredDirection = (camForward * input.y) + (camRight * input.x);
        // Clamping keeps diagonals from being faster: input (1, 1) has length about 1.41 and is
        // cut to 1, while partial tilt below 1 still gives proportional speed.
        desiredDirection = Vector3.ClampMagnitude(desiredDirection, 1f);

        bool hasInput = desiredDirection.sqrMagnitude > 0.0001f;
        float targetSpeed = walkSpeed;

        if (IsSlowingDown) targetSpeed = crouchSpeed;
        else if (IsSprinting) targetSpeed = sprintSpeed;

        Vector3 targetHorizontalVelocity = desiredDirection * targetSpeed;

        float acceleration;
        // Separate rates for speeding up and slowing down, on ground and in air; MoveTowards
        // limits the change to acceleration × dt, so reaching walk speed 6 on ground takes 6 / 60
        // = 0.1 s and stopping from it about 0.086 s.
        if (IsGrounded) acceleration = hasInput ? groundAcceleration : groundDeceleration;
        else acceleration = hasInput ? airAcceleration : airDeceleration;

        horizontalVelocity = Vector3.MoveTowards(horizontalVelocity, targetHorizontalVelocity, acceleration * dt);

        // Turning only above a speed of about 0.22 (0.05 squared) avoids LookRotation on a
        // near-zero vector and keeps the last facing when stopped.
        if (horizontalVelocity.sqrMagnitude > 0.05f)
        {
            Quaternion targetRot = Quaternion.LookRotation(horizontalVelocity.normalized, Vector3.up);
            // Same frame-rate independent factor as the input smoothing, using turnSharpness.
            float slerpFactor = 1f - Mathf.Exp(-turnSharpness * dt);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, slerpFactor);
        }
    }

    void HandleGravity(float dt)
    {
        if (IsGrounded && verticalVelocity < 0f)
        {
            // While grounded and not rising, a small constant downward speed keeps the controller
            // pressed into the ground so isGrounded stays true, instead of gravity piling up.
            verticalVelocity = -2f;
            return;
        }

        verticalVelocity += gravity * dt;
        // Max is used because these values are negative: this caps falling speed at maxFallSpeed.
        verticalVelocity = Mathf.Max(verticalVelocity, maxFallSpeed);
    }

    void UpdateAnimator(float dt)
    {
        if (!hasValidMoveParam || animator == null)
        {
            return;
        }

        // Counting speed as well as input keeps the moving state while the character decelerates
        // after release.
        bool isMoving = hasMoveInput || HorizontalSpeed > 0.15f;

        // Вычисляем базовый уровень четко:
        // 0.0 = Стоп
        // 1.0 = Ходьба (SlowDown / Ctrl)
        // 2.0 = Бег (Обычная ходьба)
        // 3.0 = Спринт (Sprint)
        float baseBlendValue = 0f;

        if (isMoving)
        {
            if (IsSlowingDown)
            {
                baseBlendValue = 1f; // Ходьба
            }
            else if (IsSprinting)
            {
                baseBlendValue = 3f; // <-- СПРИНТ СТРОГО НА УРОВНЕ 3
            }
            else
            {
                baseBlendValue = 2f; // <-- БЕГ СТРОГО НА УРОВНЕ 2
            }
        }

        // Определяем финальное значение для параметра Animator:
        float finalAnimatorBlendValue = baseBlendValue;
        // With normalized thresholds the levels become 0, 1/3, 2/3 and 1; normal movement at level
        // 2 sends about 0.667.
        if (useZeroToOneThresholds)
        {
            // Делим на максимальный уровень (3), чтобы получить диапазон строго от 0 до 1
            finalAnimatorBlendValue = baseBlendValue / 3f;
        }

        // Передача параметра в дерево анимаций.
        if (animationDampTime > 0.001f)
        {
            // The damped overload eases the parameter toward the value over animationDampTime
            // using this frame's dt.
            animator.SetFloat(activeMoveParamHash, finalAnimatorBlendValue, animationDampTime, dt);
        }
        else
        {
            animator.SetFloat(activeMoveParamHash, finalAnimatorBlendValue);
        }
    }

    void UpdateFootstepAudio(float dt)
    {
        if (footstepAudio == null || footstepAudio.clip == null)
        {
            return;
        }

        // Depends on real ground speed, not input, so stepping continues while sliding to a stop
        // until speed drops to 0.15, and airborne movement is silent.
        if (IsGrounded && HorizontalSpeed > 0.15f)
        {
            float targetPitch = walkStepPitch;

            if (IsSlowingDown)
            {
                targetPitch = slowStepPitch;
            }
            else if (IsSprinting)
            {
                targetPitch = sprintStepPitch;
            }

            if (!wasMovingForAudio)
            {
                wasMovingForAudio = true;
                // Jitter is drawn once per movement start and kept until the character stops.
                currentPitchOffset = Random.Range(-startPitchJitter, startPitchJitter);
                // Rewinds the clip so each start plays from its beginning, even if a fade-out was
                // still playing.
                footstepAudio.time = 0f;
                footstepAudio.pitch = Mathf.Max(0.1f, targetPitch + currentPitchOffset);

                if (!footstepAudio.isPlaying)
                {
                    footstepAudio.Play();
                }
            }
            else
            {
                float dynamicPitch = Mathf.Max(0.1f, targetPitch + currentPitchOffset);
                // After the start, pitch eases exponentially at pitchTransitionSharpness, so
                // switches between walk and sprint glide rather than jump.
                footstepAudio.pitch = Mathf.Lerp(footstepAudio.pitch, dynamicPitch, 1f - Mathf.Exp(-pitchTransitionSharpness * dt));
            }

            // Rate is set so a full ramp from 0 to max takes footstepFadeInTime: 0.8 / 0.12 ≈ 6.7
            // per second; fade times of 0.001 or less use 100 per second. Restarting mid fade-out
            // ramps up from the current volume.
            float fadeSpeedUp = (footstepFadeInTime > 0.001f) ? (maxFootstepVolume / footstepFadeInTime) : 100f;
            footstepAudio.volume = Mathf.MoveTowards(footstepAudio.volume, maxFootstepVolume, fadeSpeedUp * dt);
        }
        else
        {
            wasMovingForAudio = false;

            if (footstepAudio.isPlaying)
            {
                float fadeSpeedDown = (footstepFadeOutTime > 0.001f) ? (maxFootstepVolume / footstepFadeOutTime) : 100f;
                footstepAudio.volume = Mathf.MoveTowards(footstepAudio.volume, 0f, fadeSpeedDown * dt);

                // Stops only once nearly silent, so the clip keeps playing through the fade-out.
                if (footstepAudio.volume <= 0.001f)
                {
                    footstepAudio.Stop();
                }
            }
        }
    }

    public void TriggerAnimation(string triggerName)
    {
        // Unlike the move float, the trigger name isn't checked against the animator's parameters.
        if (animator != null)
        {
            animator.SetTrigger(triggerName);
        }
    }
}
