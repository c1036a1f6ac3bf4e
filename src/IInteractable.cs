using UnityEngine;

/// <summary>
/// Базовый интерфейс для интерактивных объектов игрока.
/// </summary>
public interface IInteractable
{
    /// <summary>Текст подсказки, отображаемый игроку</summary>
    string InteractionPrompt { get; }
    
    /// <summary>Мировые координаты для позиционирования подсказки в пространстве</summary>
    Vector3 PromptWorldPosition { get; }
    
    /// <summary>Выполняет взаимодействие с объектом</summary>
    void Interact(GameObject interactor);
}
