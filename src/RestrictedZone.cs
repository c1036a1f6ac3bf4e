using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Safe zone: marks the player protected while inside and sends non-hunting enemies back to their
/// post.
/// </summary>
[RequireComponent(typeof(Collider))]
public class RestrictedZone : MonoBehaviour
{
    [Tooltip("Тег объекта игрока")]
    [SerializeField] private string playerTag = "Player";

    // Статическая коллекция всех активных защитных зон, в которых находится игрок.
    // Это гарантирует, что если игрок выйдет из одной зоны, но останется в другой,
    // он не лишится защиты, пока не покинет все зоны окончательно.
    private static readonly HashSet<RestrictedZone> ActivePlayerZones = new HashSet<RestrictedZone>();

    /// <summary>
    /// Глобальное статическое свойство. Возвращает true, если игрок
    /// находится хотя бы в одной защитной зоне.
    /// </summary>
    public static bool IsPlayerProtected => ActivePlayerZones.Count > 0;

    private void Awake()
    {
        // Убеждаемся, что коллайдер зоны стоит в режиме триггера
        Collider col = GetComponent<Collider>();
        // Forced to trigger so OnTriggerEnter/Exit fire instead of physical collisions.
        col.isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(playerTag))
        {
            // Игрок зашел в защитную зону — добавляем в глобальный список
            ActivePlayerZones.Add(this);
        }
        else
        {
            // Если вражеский объект попал в эту зону, отправляем его обратно на пост
            // (если только враг не активировал Всевидящую охоту).
            if (other.TryGetComponent<EnemyAI>(out EnemyAI enemy))
            {
                // An enemy in omniscient hunt mode ignores safe zones.
                if (!enemy.IsOmniscientHunt)
                {
                    enemy.ForceReturnToPost();
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag(playerTag))
        {
            // Игрок покинул защитную зону — удаляем из списка
            ActivePlayerZones.Remove(this);
        }
    }

    // Обработчики деактивации и разрушения зон — обеспечивают очистку статической коллекции
    private void OnDisable()
    {
        // Removed on disable too, since OnTriggerExit is not raised for a disabled zone and the
        // player would otherwise stay protected.
        ActivePlayerZones.Remove(this);
    }

    private void OnDestroy()
    {
        ActivePlayerZones.Remove(this);
    }

    /// <summary>
    /// Статический метод для экстренной очистки всех зон (например, при сбросе сцены).
    /// </summary>
    public static void ClearAllPlayerZones()
    {
        // Static state survives scene loads, so stale zones stay counted until removed or cleared
        // here.
        ActivePlayerZones.Clear();
    }
}
