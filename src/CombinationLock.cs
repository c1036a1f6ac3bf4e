/*
 * Runs a three-wheel digit lock shown on a UI panel. OpenLock shows the panel, turns off the
 * player's controller, camera and any listed scripts, and lets Update read input each frame. While
 * the lock is open, input actions move the selection between wheels, roll the selected digit with
 * wraparound and trigger a check, and every change redraws the wheels through RefreshUI.
 * CheckCombination compares the digits with correctCode, sets isSolved on a match and fires
 * onCodeSolved or onCodeFailed. CloseLock gives control back, and a solved lock refuses to open
 * again.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// Кодовый замок из трех колесиков (0-9). 
/// При вводе правильного кода (961) замок открывается.
/// </summary>
public class CombinationLock : MonoBehaviour
{
    [Header("Настройки кода")]
    [Tooltip("Правильный трехзначный код (по умолчанию 961).")]
    public Vector3Int correctCode = new Vector3Int(9, 6, 1);

    [Tooltip("Начальные цифры на колесиках при первом открытии.")]
    public Vector3Int initialDigits = new Vector3Int(0, 0, 0);

    [Tooltip("Закрывать ли панель замка автоматически при вводе правильного кода.")]
    public bool closeOnSuccess = true;

    [Header("UI Элементы")]
    [Tooltip("Сама панель замка на Canvas, которая включается и выключается.")]
    public GameObject lockPanelUI;

    [Tooltip("Три текстовых поля TextMeshPro для отображения цифр [0][1][2].")]
    public TMP_Text[] wheelTexts = new TMP_Text[3];

    [Tooltip("Опционально: рамки или фоны колесиков (Image), чтобы подсвечивать выбранное колесико.")]
    public UnityEngine.UI.Graphic[] wheelBackgrounds = new UnityEngine.UI.Graphic[3];

    [Header("Визуал выбора колесика")]
    public Color normalWheelColor = Color.white;
    public Color selectedWheelColor = new Color(1f, 0.85f, 0.2f, 1f);
    [Tooltip("Добавлять ли квадратные скобки вокруг цифр, например [9] [6] [1].")]
    public bool showBracketsInText = true;

    [Header("Звуки (опционально)")]
    public AudioSource audioSource;
    public AudioClip wheelTickClip;
    public AudioClip successClip;
    public AudioClip failClip;

    [Header("Input System")]
    public UnityEngine.InputSystem.InputActionAsset inputActions;
    /// <summary>
    /// The map named here must exist. SetupInputActions throws if it is missing, while a missing
    /// action only leaves that control inert.
    /// </summary>
    public string actionMapName = "Player";

    [Header("Блокировка игрока на время ввода")]
    [Tooltip("Если пусто — найдет автоматически на сцене.")]
    public PlayerController playerController;
    public ThirdPersonCamera thirdPersonCamera;
    [Tooltip("Любые дополнительные скрипты (например, PlayerInteractor), которые нужно отключать во время ввода.")]
    public MonoBehaviour[] additionalScriptsToDisable;

    [Header("События результата")]
    [Tooltip("Срабатывает, когда игрок ввел 961 и нажал Check (Enter).")]
    public UnityEvent onCodeSolved;

    [Tooltip("Срабатывает при неверной попытке ввода.")]
    public UnityEvent onCodeFailed;

    /// <summary>
    /// Every digit stays within 0-9, kept there by the clamp in Awake and the modulo in
    /// RotateCurrentWheel.
    /// </summary>
    private int[] currentDigits = new int[3];
    /// <summary>
    /// Always 0-2, and reset to 0 on each OpenLock.
    /// </summary>
    private int selectedWheelIndex = 0;
    private bool isLockOpen = false;
    /// <summary>
    /// Nothing in this class clears this flag, so after one correct check OpenLock does nothing.
    /// </summary>
    private bool isSolved = false;

    private UnityEngine.InputSystem.InputAction prevWheelAction;
    private UnityEngine.InputSystem.InputAction nextWheelAction;
    private UnityEngine.InputSystem.InputAction numberUpAction;
    private UnityEngine.InputSystem.InputAction numberDownAction;
    private UnityEngine.InputSystem.InputAction checkAction;
    private UnityEngine.InputSystem.InputAction closeAction;

    public bool IsLockOpen => isLockOpen;
    public bool IsSolved => isSolved;

    void Awake()
    {
        // Инициализируем цифры
        currentDigits[0] = Mathf.Clamp(initialDigits.x, 0, 9);
        currentDigits[1] = Mathf.Clamp(initialDigits.y, 0, 9);
        currentDigits[2] = Mathf.Clamp(initialDigits.z, 0, 9);

        // Автоматический поиск компонентов игрока
        if (playerController == null)
            playerController = FindFirstObjectByType<PlayerController>();
        if (thirdPersonCamera == null)
            thirdPersonCamera = FindFirstObjectByType<ThirdPersonCamera>();

        SetupInputActions();

        if (lockPanelUI != null)
            lockPanelUI.SetActive(false);
    }

    void SetupInputActions()
    {
        // Falls back to the project-wide actions when none are assigned. If neither exists, all
        // six actions stay null and Update responds only to Esc.
        var actions = inputActions != null ? inputActions : UnityEngine.InputSystem.InputSystem.actions;
        if (actions == null)
        {
            Debug.LogError("CombinationLock: InputActionAsset не назначен!", this);
            return;
        }

        // Passing true makes FindActionMap throw for a missing map, while passing false to
        // FindAction returns null for an absent action.
        UnityEngine.InputSystem.InputActionMap actionMap = actions.FindActionMap(actionMapName, true);
        prevWheelAction = actionMap.FindAction("PreviousWheel", false);
        nextWheelAction = actionMap.FindAction("NextWheel", false);
        numberUpAction = actionMap.FindAction("NumberUp", false);
        numberDownAction = actionMap.FindAction("NumberDown", false);
        checkAction = actionMap.FindAction("Check", false);
        closeAction = actionMap.FindAction("Close", false);
    }

    void OnEnable()
    {
        // The null-conditional calls let the lock work when only some of the actions are defined.
        prevWheelAction?.Enable();
        nextWheelAction?.Enable();
        numberUpAction?.Enable();
        numberDownAction?.Enable();
        checkAction?.Enable();
        closeAction?.Enable();
    }

    void OnDisable()
    {
        // Returns control to the player if this component is disabled or destroyed while the panel
        // is open.
        if (isLockOpen)
        {
            CloseLock();
        }
    }

    void Update()
    {
        // The actions stay enabled, but nothing is read while the panel is closed.
        if (!isLockOpen) return;

        // Esc или Close — закрыть
        if (closeAction != null && closeAction.WasPressedThisFrame() || (UnityEngine.InputSystem.Keyboard.current != null && UnityEngine.InputSystem.Keyboard.current.escapeKey.wasPressedThisFrame))
        {
            // Returning here keeps other presses in the same frame from changing a lock that is
            // already closed.
            CloseLock();
            return;
        }

        // Переключение колесиков (PreviousWheel / NextWheel)
        if (prevWheelAction != null && prevWheelAction.WasPressedThisFrame())
        {
            // PreviousWheel wins if both wheel actions fire in one frame. The same else-if rule
            // favours NumberUp over NumberDown below.
            ChangeSelectedWheel(-1);
        }
        else if (nextWheelAction != null && nextWheelAction.WasPressedThisFrame())
        {
            ChangeSelectedWheel(1);
        }

        // Прокрутка цифр (NumberUp / NumberDown)
        if (numberUpAction != null && numberUpAction.WasPressedThisFrame())
        {
            RotateCurrentWheel(1);
        }
        else if (numberDownAction != null && numberDownAction.WasPressedThisFrame())
        {
            RotateCurrentWheel(-1);
        }

        // Проверка кода (Check)
        if (checkAction != null && checkAction.WasPressedThisFrame())
        {
            // The check runs after this frame's wheel change, so a rotation and a check pressed
            // together are judged with the new digit.
            CheckCombination();
        }
    }

    public void OpenLock()
    {
        // Ignores calls while the lock is already open or after it has been solved.
        if (isLockOpen || isSolved) return;

        isLockOpen = true;
        selectedWheelIndex = 0;

        if (lockPanelUI != null)
            lockPanelUI.SetActive(true);

        // Blocks movement and camera turning while the wheels take the input.
        SetPlayerControlState(false);
        RefreshUI();
    }

    public void CloseLock()
    {
        // Keeps OnDisable and the close after a success from re-enabling player scripts when the
        // panel was not open.
        if (!isLockOpen) return;

        isLockOpen = false;

        if (lockPanelUI != null)
            lockPanelUI.SetActive(false);

        SetPlayerControlState(true);
    }

    private void ChangeSelectedWheel(int direction)
    {
        // Adding 3 before the modulo keeps the index non-negative. From wheel 0 with direction -1,
        // (0-1+3)%3 = 2, so the selection wraps to the last wheel.
        selectedWheelIndex = (selectedWheelIndex + direction + 3) % 3;
        PlaySound(wheelTickClip);
        RefreshUI();
    }

    private void RotateCurrentWheel(int step)
    {
        // Adding 10 keeps the value positive before the modulo. Stepping down from 0 gives
        // (0-1+10)%10 = 9, and stepping up from 9 gives (9+1+10)%10 = 0.
        currentDigits[selectedWheelIndex] = (currentDigits[selectedWheelIndex] + step + 10) % 10;
        PlaySound(wheelTickClip);
        RefreshUI();
    }

    public void CheckCombination()
    {
        // All three digits must match. A failed check changes no state, so the player can keep
        // adjusting and checking.
        if (currentDigits[0] == correctCode.x &&
            currentDigits[1] == correctCode.y &&
            currentDigits[2] == correctCode.z)
        {
            isSolved = true;
            PlaySound(successClip);
            Debug.Log("Кодовый замок открыт! Введен верный код: 961");

            // Closing happens before onCodeSolved fires, so listeners run with player control
            // already restored.
            if (closeOnSuccess)
                CloseLock();

            onCodeSolved?.Invoke();
        }
        else
        {
            PlaySound(failClip);
            Debug.Log($"Неверный код: {currentDigits[0]}{currentDigits[1]}{currentDigits[2]}");
            onCodeFailed?.Invoke();
        }
    }

    private void RefreshUI()
    {
        for (int i = 0; i < 3; i++)
        {
            bool isSelected = (i == selectedWheelIndex);

            if (wheelTexts != null && i < wheelTexts.Length && wheelTexts[i] != null)
            {
                // With brackets on, the digit 6 is shown as [6].
                wheelTexts[i].text = showBracketsInText ? $"[{currentDigits[i]}]" : $"{currentDigits[i]}";
                wheelTexts[i].color = isSelected ? selectedWheelColor : normalWheelColor;
            }

            if (wheelBackgrounds != null && i < wheelBackgrounds.Length && wheelBackgrounds[i] != null)
            {
                wheelBackgrounds[i].color = isSelected ? selectedWheelColor : normalWheelColor;
            }
        }
    }

    private void SetPlayerControlState(bool controlEnabled)
    {
        // Each flag is set directly, so closing the lock enables these components whatever their
        // state was before it opened.
        if (playerController != null)
            playerController.enabled = controlEnabled;

        if (thirdPersonCamera != null)
            thirdPersonCamera.enabled = controlEnabled;

        if (additionalScriptsToDisable != null)
        {
            for (int i = 0; i < additionalScriptsToDisable.Length; i++)
            {
                if (additionalScriptsToDisable[i] != null)
                    additionalScriptsToDisable[i].enabled = controlEnabled;
            }
        }
    }

    private void PlaySound(AudioClip clip)
    {
        // Does nothing unless both the source and the clip are set. PlayOneShot lets rapid ticks
        // overlap instead of cutting each other off.
        if (audioSource != null && clip != null)
            audioSource.PlayOneShot(clip);
    }
}
