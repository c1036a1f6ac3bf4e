using UnityEngine;

[DefaultExecutionOrder(100)]
public class CanvasPromptUI : MonoBehaviour
{
    [SerializeField] private GameObject prefab;
    private GameObject popUp;
    private GameObject popUpOld;
    private IInteractable currentTarget;

    private TMPro.TextMeshProUGUI promptLabel;
    
   public void PopUp(IInteractable target)
    {
        // Destroying the previous instance first keeps only one prompt on screen; Destroy on a
        // null reference does nothing.
        Destroy(popUpOld); // Уничтожаем предыдущую подсказку (СТАРОЕ ЗНАЧЕНИЕ)
        // A PopDown's pending destroy would otherwise take the new prompt half a second later.
        CancelInvoke("DestroyInstantly");
        
        popUp = Instantiate(prefab, transform.parent); 
        currentTarget = target;

        InteractionPromptUI popUpScript = popUp.GetComponent<InteractionPromptUI>();
        popUpScript.currentTarget = target;
        popUpScript.promptLabel.text = target.InteractionPrompt;
        
        while (popUpOld == null) // Ищем, есть ли у нас старое окно
            popUpOld = popUp;
        
        popUpOld = popUp; // меняем старое окно на новое
        popUp = null; // Удаляем старое значение, чтобы не передавать его
    }

    public void PopDown()
    {
        if (popUpOld == null) return;

        // The prefab needs an Animator with a "Die" trigger, and the instance is destroyed 0.5
        // seconds later, so the exit animation should fit in that time.
        popUpOld.GetComponent<Animator>().SetTrigger("Die");
        Invoke("DestroyInstantly", 0.5f);
    }

    public void DestroyInstantly()
    {
        Destroy(popUpOld);
    }
}
