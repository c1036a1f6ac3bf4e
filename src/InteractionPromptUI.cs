/*
 * Keeps a screen-space prompt over its target: LateUpdate projects the target's
 * PromptWorldPosition through the main camera every frame and moves the rect there. PopUp and
 * PopDown set the target, the label text, the alpha and the active state. Running LateUpdate with
 * execution order 100 means it reads positions after scripts of default order have moved them.
 */
using UnityEngine;
using TMPro;

[DefaultExecutionOrder(100)]
public class InteractionPromptUI : MonoBehaviour
{
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private RectTransform uiRectTransform;
    [SerializeField] public TextMeshProUGUI promptLabel;
    [SerializeField] private GameObject prefab;

    private Camera cam;
    public IInteractable currentTarget;

    private void Awake()
    {
        cam = Camera.main;

        if (canvasGroup == null) canvasGroup = GetComponent<CanvasGroup>();
        if (uiRectTransform == null) uiRectTransform = GetComponent<RectTransform>();
    }

    private void LateUpdate()
    {
        // The camera is fetched once in Awake. If there was no main camera then, the prompt never
        // moves.
        if (currentTarget == null || cam == null) return;

        // Перевод 3D позиции объекта в экранные координаты
        Vector3 screenPos = cam.WorldToScreenPoint(currentTarget.PromptWorldPosition);

        // Проверка, чтобы подсказка не рисовалась за спиной
        if (screenPos.z > 0)
        {
            uiRectTransform.position = screenPos;
        }
    }

    public void PopUp(IInteractable target)
    {
        
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1f;
        }
        currentTarget = target;
        
        if (promptLabel != null)
        {
            promptLabel.text = target.InteractionPrompt;
        }
        
        
        gameObject.SetActive(true); 
    }

    public void PopDown()
    {
        currentTarget = null;
        
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0f; 
        }
        
        gameObject.SetActive(false);
    }
}
