/*
 * Keeps one enemy alive at a time: Start spawns it at a random spawn point and hands it the player
 * transform, the shared list of route positions and the hunt flag. When an attack is reported, the
 * spawner damages the player's inventory and spawns a replacement after a delay. A looping
 * coroutine periodically moves to one of the other two routes and pushes it to the live enemy.
 * Awake fills the route list before Start spawns, so the first enemy gets route one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    [Header("Ссылки")]
    public GameObject Player;
    [SerializeField] private EnemyAI enemyPrefab;
    [SerializeField] private Transform playerTransform;

    [Header("Точки спавна")]
    [Tooltip("Точки, в одной из которых появится враг после атаки")]
    [SerializeField] private Transform[] spawnPoints;

    [Header("Маршруты патрулирования (Вейпоинты)")]
    [Tooltip("Основная траектория (активна со старта)")]
    [SerializeField] private Transform[] trajectory1Waypoints;
    [Tooltip("Вторая дополнительная траектория")]
    [SerializeField] private Transform[] trajectory2Waypoints;
    [Tooltip("Третья дополнительная траектория")]
    [SerializeField] private Transform[] trajectory3Waypoints;

    [Header("Автосмена траектории")]
    [Tooltip("Менять ли траекторию автоматически каждые N секунд")]
    [SerializeField] private bool autoSwitchTrajectory = true;
    [Tooltip("Интервал смены траектории в секундах")]
    [SerializeField] private float trajectorySwitchInterval = 12f;

    [Header("Настройки респавна")]
    [Tooltip("Задержка в секундах перед появлением нового монстра после исчезновения старого")]
    [SerializeField] private float respawnDelay = 3f;
    [Tooltip("Если включено, при респавне после атаки сбрасывает режим всевидящей охоты в false")]
    [SerializeField] private bool resetOmniscientModeOnRespawn = false;

    /// <summary>
    /// One list instance is handed to every enemy. It is cleared and refilled in place rather than
    /// replaced.
    /// </summary>
    private readonly List<Vector3> activeTrajectory = new();
    private EnemyAI currentEnemy;
    private int currentTrajectoryNumber = 1;
    /// <summary>
    /// Kept here so that a respawned enemy starts in the same hunt mode as the one it replaces.
    /// </summary>
    private bool isOmniscientHuntActive = false;
    private Coroutine respawnCoroutine;
    private Coroutine trajectorySwitchCoroutine;

    public EnemyAI CurrentEnemy => currentEnemy;
    public int CurrentTrajectoryNumber => currentTrajectoryNumber;

    private void Awake()
    {
        // Fallback when nothing is assigned: the object tagged Player is used.
        if (playerTransform == null)
        {
            GameObject p = GameObject.FindGameObjectWithTag("Player");
            if (p != null) playerTransform = p.transform;
        }

        if (Player == null && playerTransform != null)
            Player = playerTransform.gameObject;

        ApplyWaypointsToActiveList(trajectory1Waypoints);
    }

    private void Start()
    {
        SpawnEnemyAtRandomPoint();

        if (autoSwitchTrajectory)
        {
            trajectorySwitchCoroutine = StartCoroutine(AutoSwitchTrajectoryRoutine());
        }
    }

    public void NotifyEnemyAttackedAndSpawnNew()
    {
        // Dropping the reference first means the spawn at the end of the delay does not destroy
        // the attacking enemy.
        currentEnemy = null;

        if (Player != null && Player.TryGetComponent<Inventroy>(out Inventroy inv))
        {
            inv.Damage();
        }

        if (resetOmniscientModeOnRespawn)
        {
            isOmniscientHuntActive = false;
        }

        // Repeated reports restart the timer instead of queuing several replacements.
        if (respawnCoroutine != null) StopCoroutine(respawnCoroutine);
        respawnCoroutine = StartCoroutine(RespawnAfterDelayRoutine(respawnDelay));
    }

    private IEnumerator RespawnAfterDelayRoutine(float delay)
    {
        // With a zero or negative delay the spawn happens right away, inside StartCoroutine.
        if (delay > 0f) yield return new WaitForSeconds(delay);
        // Cleared before spawning so that SpawnEnemyAtRandomPoint does not try to stop this
        // coroutine.
        respawnCoroutine = null;
        SpawnEnemyAtRandomPoint();
    }

    private IEnumerator AutoSwitchTrajectoryRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(trajectorySwitchInterval);
            // The flag is checked on every tick, so clearing it pauses switching. Setting it later
            // only has an effect if the loop was started in Start.
            if (autoSwitchTrajectory)
            {
                SwitchToRandomOtherTrajectory();
            }
        }
    }

    private void SwitchToRandomOtherTrajectory()
    {
        // Range(1, 3) returns 1 or 2, so the result is never the current route. For example, from
        // route 3: (2+1)%3+1 gives 1 and (2+2)%3+1 gives 2.
        int next = (currentTrajectoryNumber - 1 + UnityEngine.Random.Range(1, 3)) % 3 + 1;
        if (next == 1) ActivateTrajectory1();
        else if (next == 2) ActivateTrajectory2();
        else ActivateTrajectory3();
    }

    public void SpawnEnemyAtRandomPoint()
    {
        // A manual spawn cancels any pending respawn, so no extra enemy appears later.
        if (respawnCoroutine != null)
        {
            StopCoroutine(respawnCoroutine);
            respawnCoroutine = null;
        }

        if (enemyPrefab == null) { Debug.LogError("[EnemySpawner] Не назначен префаб врага (enemyPrefab)!"); return; }

        // Spawning while an enemy exists replaces that enemy.
        if (currentEnemy != null) Destroy(currentEnemy.gameObject);

        // The spawner's own pose is used when there are no spawn points or the chosen entry is
        // null.
        Vector3 spawnPos = transform.position;
        Quaternion spawnRot = transform.rotation;

        if (spawnPoints != null && spawnPoints.Length > 0)
        {
            // The integer overload excludes the upper bound, so the index stays within the array.
            Transform pt = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Length)];
            if (pt != null) { spawnPos = pt.position; spawnRot = pt.rotation; }
        }

        currentEnemy = Instantiate(enemyPrefab, spawnPos, spawnRot);
        currentEnemy.Initialize(this, playerTransform, activeTrajectory, isOmniscientHuntActive);
    }

    [ContextMenu("Включить Траекторию 1")]
    public void ActivateTrajectory1() { currentTrajectoryNumber = 1; SwitchTrajectoryInternal(trajectory1Waypoints); }

    [ContextMenu("Включить Траекторию 2")]
    public void ActivateTrajectory2() { currentTrajectoryNumber = 2; SwitchTrajectoryInternal(trajectory2Waypoints); }

    [ContextMenu("Включить Траекторию 3")]
    public void ActivateTrajectory3() { currentTrajectoryNumber = 3; SwitchTrajectoryInternal(trajectory3Waypoints); }

    /// <summary>
    /// The flag is stored for later spawns and forwarded to the live enemy.
    /// </summary>
    public void SetOmniscientHuntMode(bool active)
    {
        isOmniscientHuntActive = active;
        if (currentEnemy != null)
        {
            currentEnemy.SetOmniscientHuntMode(active);
        }
    }

    public void TriggerCurrentEnemyParticles()
    {
        if (currentEnemy != null) currentEnemy.EmitParticlesBurst(-1);
    }

    private void SwitchTrajectoryInternal(Transform[] waypoints)
    {
        ApplyWaypointsToActiveList(waypoints);
        if (currentEnemy != null) currentEnemy.SetPatrolTrajectory(activeTrajectory, true);
    }

    private void ApplyWaypointsToActiveList(Transform[] waypoints)
    {
        activeTrajectory.Clear();
        // A null array leaves the route empty. Null entries are skipped, so the list can be
        // shorter than the array.
        if (waypoints == null) return;
        for (int i = 0; i < waypoints.Length; i++)
            if (waypoints[i] != null) activeTrajectory.Add(waypoints[i].position);
    }
}
