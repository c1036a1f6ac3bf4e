using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Attach to anything the player should be able to walk up to and interact with.
/// Set <c>InteractionPrompt</c> per-object through the prompt text field.
/// Hook behaviour up via the inspector through the OnInteract event.
/// </summary>
public class InteractableObject : MonoBehaviour, IInteractable
{
    [SerializeField] private string promptText = "Взаимодействовать";
    [SerializeField] private Transform promptAnchor;
    [SerializeField] private Vector3 promptOffset = new Vector3(0f, 1.2f, 0f);

    [Space]
    [SerializeField] private UnityEvent<GameObject> onInteract;

    public string InteractionPrompt => promptText;

    /// <summary>
    /// An assigned anchor wins over the offset, so promptOffset is ignored once promptAnchor is
    /// set.
    /// </summary>
    public Vector3 PromptWorldPosition =>
        promptAnchor != null ? promptAnchor.position : (transform.position + promptOffset);

    public void Interact(GameObject interactor)
    {
        onInteract?.Invoke(interactor);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(PromptWorldPosition, 0.1f);
    }
}
