/*
 * Each frame queries colliders in a sphere at chest height, scores each candidate by its distance
 * and its angle from the camera's forward direction, and keeps the lowest score as the current
 * target. The prompt's PopUp or PopDown is only called when the best target changes. The Interact
 * action is resolved once in Awake and is enabled and disabled with the component. Disabling the
 * component also hides the prompt.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Attach to the player. Runs a cheap OverlapSphere each frame looking for the
/// best-scoring IInteractable. When one is found:
///  - Shows your CanvasPromptUI via PopUp() with the interaction prompt
///  - Calls Interact when the player presses the Interact action
/// The interactable just needs to implement IInteractable (InteractableObject does).
/// </summary>
public class PlayerInteractor : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Defaults to Camera.main if left empty.")]
    public Transform cameraTransform;
    public CanvasPromptUI promptUI;

    [Header("Input")]
    [Tooltip("Your Input Actions asset. If empty, the project-wide actions are used.")]
    public InputActionAsset inputActions;
    public string actionMapName = "Player";

    [Tooltip("Layer assigned to interactive objects.")]
    public LayerMask interactableLayer;

    [Header("Detection")]
    [Tooltip("Height offset from the player's pivot (chest level).")]
    public float heightOffset = 1.0f;

    public float detectionRadius = 2.5f;
    
    [Tooltip("Maximum angle in degrees from the center of the camera view to allow interaction.")]
    [Range(15f, 180f)]
    public float maxViewAngle = 65f;
    
    [Tooltip("0 = purely closest to player, 1 = purely closest to camera center crosshair.")]
    [Range(0f, 1f)]
    public float angleWeight = 0.75f;

    private InputAction interact;
    private IInteractable currentInteractable;
    /// <summary>
    /// The query fills at most 16 colliders without allocating memory; any further overlaps are
    /// never scored.
    /// </summary>
    private readonly Collider[] colliderBuffer = new Collider[16];

    private void Awake()
    {
        if (cameraTransform == null && Camera.main != null) 
            cameraTransform = Camera.main.transform;
        
        if (promptUI == null)
            promptUI = FindFirstObjectByType<CanvasPromptUI>(FindObjectsInactive.Include);

        // If no actions are found, interact stays null. The null checks in OnEnable and Update
        // then let targeting and prompts keep working, but pressing the key does nothing.
        var actions = inputActions != null ? inputActions : InputSystem.actions;
        if (actions == null)
        {
            Debug.LogError("PlayerInteractor: no Input Actions asset. Assign it in the Inspector or set project-wide actions in Project Settings > Input System Package.", this);
            return;
        }

        // Passing true makes a wrong map name or a missing Interact action throw here instead of
        // leaving interact null.
        var map = actions.FindActionMap(actionMapName, true);
        interact = map.FindAction("Interact", true);
    }

    private void OnEnable()  => interact?.Enable();
    private void OnDisable() { interact?.Disable(); PopDown(); }

    private void Update()
    {
        FindBestInteractable();

        // Acts on the target chosen earlier in this same frame.
        if (currentInteractable != null && interact != null && interact.WasPressedThisFrame())
        {
            currentInteractable.Interact(gameObject);
        }
    }

    private void FindBestInteractable()
    {
        // Fetches the camera again in case there was no main camera when Awake ran.
        if (cameraTransform == null && Camera.main != null)
            cameraTransform = Camera.main.transform;

        Vector3 origin = transform.position + Vector3.up * heightOffset;
        int count = Physics.OverlapSphereNonAlloc(
            origin, detectionRadius, colliderBuffer, interactableLayer,
            QueryTriggerInteraction.Collide);

        IInteractable best = null;
        float bestScore = float.MaxValue; // Lower score is better

        for (int i = 0; i < count; i++)
        {
            Collider c = colliderBuffer[i];
            if (!c.TryGetComponent<IInteractable>(out var interactable))
                continue;

            // Calculate physical distance component (0.0 to 1.0)
            Vector3 targetPos = c.bounds.center;
            float distance = Vector3.Distance(origin, targetPos);
            // Measured to the bounds centre, which can lie beyond the radius for large colliders,
            // hence the clamp. For example, 1.25 m with a 2.5 m radius gives 0.5.
            float distScore = Mathf.Clamp01(distance / detectionRadius);

            // Calculate camera angle component (0.0 to 1.0)
            float angleScore = 0f;
            if (cameraTransform != null)
            {
                Vector3 dirToTarget = (targetPos - cameraTransform.position).normalized;
                float angle = Vector3.Angle(cameraTransform.forward, dirToTarget);

                // Without a camera, angleScore stays 0 and only distance counts.
                if (angle > maxViewAngle) continue; // Strictly skip objects outside allowed FOV
                
                angleScore = angle / maxViewAngle;
            }

            // Weight average parameters
            float finalScore = (angleScore * angleWeight) + (distScore * (1f - angleWeight));

            // Strict less-than, so on a tie the collider earlier in the buffer wins.
            if (finalScore < bestScore)
            {
                bestScore = finalScore;
                best = interactable;
            }
        }

        // Compared by reference: the same target in consecutive frames does not call PopUp again,
        // and losing every target calls PopDown once.
        if (best != currentInteractable)
        {
            if (best != null)
                PopUp(best);
            else
                PopDown();
        }
    }

    private void PopUp(IInteractable target)
    {
        currentInteractable = target;
        if (promptUI != null)
        {
            promptUI.PopUp(currentInteractable); 
        }
    }

    private void PopDown()
    {
        currentInteractable = null;
        if (promptUI != null)
        {
            promptUI.PopDown();
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position + Vector3.up * heightOffset, detectionRadius);
    }
}
