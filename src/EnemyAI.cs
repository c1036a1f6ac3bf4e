/*
 * Drives a NavMesh enemy that walks a looping list of patrol points, chases the player once it
 * sees them, and walks back to its nearest point when the player becomes protected. Each Update
 * first sets a proximity sound's volume from distance, then picks a state and runs it; LateUpdate
 * applies the agent's desired velocity and turns the body. Sight is a trapezoid in the enemy's
 * local space, sized by the player's Sprint or SlowDown input or by a spawner override, then
 * checked with a wall raycast. Omniscient mode forces a top-speed chase and adds the restricted
 * NavMesh area to the agent's mask. Reaching attack range or touching the player runs the attack
 * sequence once, then destroys the enemy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.InputSystem;

[RequireComponent(typeof(NavMeshAgent))]
public class EnemyAI : MonoBehaviour
{
    /// <summary>
    /// Patrol loops through patrolPoints, Chase follows the player every frame, and ReturnToPost
    /// walks to the nearest point and then hands over to Patrol.
    /// </summary>
    public enum AIState { Patrol, Chase, ReturnToPost }

    [Header("Настройки скорости")]
    [Tooltip("Скорость обычной ходьбы при патрулировании и возврате на пост")]
    [SerializeField] private float walkSpeed = 3.5f;
    [Tooltip("Начальная скорость бега в момент обнаружения игрока")]
    [SerializeField] private float initialChaseSpeed = 5.5f;
    [Tooltip("Пиковая (максимальная) скорость бега")]
    [SerializeField] private float maxChaseSpeed = 9f;
    [Tooltip("На сколько единиц в секунду растет скорость во время погони")]
    [SerializeField] private float chaseAcceleration = 0.5f;

    [Header("Патруль")]
    [SerializeField] private float waypointTolerance = 0.6f;
    [SerializeField] private List<Vector3> patrolPoints = new List<Vector3>();

    [Header("Обнаружение игрока (Трапеция от центра врага)")]
    [Tooltip("Позиция задней грани относительно центра врага (отрицательное число = за спиной)")]
    [SerializeField] private float visionStartOffsetZ = -1.5f;
    [Tooltip("Позиция передней грани впереди относительно центра врага")]
    [SerializeField] private float baseVisionForwardZ = 12.5f;
    [Tooltip("Ширина узкого основания (сзади)")]
    [SerializeField] private float baseNearWidth = 3f;
    [Tooltip("Ширина широкого основания (спереди)")]
    [SerializeField] private float baseFarWidth = 12f;
    [Tooltip("Высота глаз для проверки стен лучом (Raycast)")]
    [SerializeField] private float eyeHeight = 1.6f;
    [Tooltip("Слои стен и препятствий, через которые враг не видит")]
    [SerializeField] private LayerMask obstacleMask;

    [Header("Модификаторы заметности (Input System)")]
    [Tooltip("Множитель передней части и ширины при Sprint")]
    [SerializeField] private float runVisionMultiplier = 1.5f;
    [Tooltip("Множитель задней части (за спиной) при Sprint (например, 2.5 или 3 = растет сильнее передней)")]
    [SerializeField] private float runBackVisionMultiplier = 2.5f;
    [Tooltip("Множитель размера трапеции при SlowDown (например, 0.5 = в 2 раза меньше к центру)")]
    [SerializeField] private float crouchVisionMultiplier = 0.5f;
    [Tooltip("Перетащи сюда Player/Sprint из InputSystem_Actions (необязательно, если на игроке есть PlayerInput)")]
    [SerializeField] private InputActionReference sprintActionRef;
    [Tooltip("Перетащи сюда Player/SlowDown из InputSystem_Actions (необязательно, если на игроке есть PlayerInput)")]
    [SerializeField] private InputActionReference slowDownActionRef;

    [Header("Звук приближения")]
    [Tooltip("Максимальная громкость, когда игрок вплотную")]
    [Range(0f, 1f)]
    [SerializeField] private float maxAudioVolume = 0.6f;
    [Tooltip("Дистанция, ближе которой звук играет на максимальной громкости (0.6)")]
    [SerializeField] private float minSoundDistance = 2f;
    [Tooltip("Дистанция, дальше которой звук полностью затихает (0)")]
    [SerializeField] private float maxSoundDistance = 18f;

    [Header("Атака и Партиклы")]
    [SerializeField] private float attackRange = 1.8f;
    [Tooltip("Выпускать ли залп частиц в момент появления врага на сцене")]
    [SerializeField] private bool playParticlesOnSpawn = true;
    [Tooltip("Сколько частиц выстрелить при появлении (если 0 или меньше — берется deathParticleBurstCount)")]
    [SerializeField] private int spawnParticleBurstCount = 100;
    [Tooltip("Сколько частиц выстрелить разовым залпом при смерти или вызове EmitParticlesBurst")]
    [SerializeField] private int deathParticleBurstCount = 100;
    public UnityEvent onAttackPlayer;

    [Header("Состояние (Только чтение)")]
    [SerializeField] private AIState currentState;
    [SerializeField] private bool isOmniscientHunt;
    [SerializeField] private float currentMoveSpeed;

    [Header("Запретные зоны (NavMesh Area)")]
    [Tooltip("Имя области NavMesh для закрытых зон (настраивается в окне Navigation)")]
    [SerializeField] private string restrictedAreaName = "Restricted";

    // Внешний параметр трапеции, передается при спавне из спавнера
    private float customVisionMultiplier = -1f;

    private NavMeshAgent agent;
    private AudioSource proximityAudio;
    private Transform playerTransform;
    private EnemySpawner spawner;
    private int currentWaypointIndex = 0;
    /// <summary>
    /// Holds a single bit for the restricted area in NavMesh area-mask form. It stays 0 when the
    /// area name is not found, and UpdateNavMeshAreaMask then leaves the mask alone.
    /// </summary>
    private int restrictedAreaBit = 0;
    /// <summary>
    /// Set once at the start of the attack sequence. It stops Update, the trigger and the collision
    /// handlers from starting a second attack before the deferred Destroy runs.
    /// </summary>
    private bool hasAttacked = false;
    
    public bool IsOmniscientHunt => isOmniscientHunt;
    public IReadOnlyList<Vector3> PatrolPoints => patrolPoints;

    // Переменные для чтения глобальных состояний клавиш
    private InputAction runtimeSprintAction;
    private InputAction runtimeSlowDownAction;

    /// <summary>
    /// Awake caches components that Initialize, Start and SetPatrolTrajectory rely on, so a spawner
    /// can call Initialize right after instantiating.
    /// </summary>
    private void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
        // Takes the first AudioSource on this object or its children. It starts looping at volume
        // 0, so nothing is heard until UpdateProximityAudio raises it.
        proximityAudio = GetComponentInChildren<AudioSource>();
        if (proximityAudio != null)
        {
            proximityAudio.loop = true;
            proximityAudio.volume = 0f;
            if (!proximityAudio.isPlaying && proximityAudio.clip != null)
            {
                proximityAudio.Play();
            }
        }

        int areaIndex = NavMesh.GetAreaFromName(restrictedAreaName);
        if (areaIndex != -1)
        {
            // NavMesh.GetAreaFromName returns an area index, so it is shifted into a mask bit. For
            // example, index 3 becomes 1 << 3 = 8.
            restrictedAreaBit = 1 << areaIndex;
        }
        else
        {
            Debug.LogWarning($"[EnemyAI] NavMesh Area '{restrictedAreaName}' не найдена. Ограничение работает только через триггер RestrictedZone.");
        }
    }

    /// <summary>
    /// Actions assigned in the inspector are enabled here so that IsPressed reports real input.
    /// Actions found later through PlayerInput are not enabled by this code.
    /// </summary>
    private void OnEnable()
    {
        if (sprintActionRef != null && sprintActionRef.action != null)
            sprintActionRef.action.Enable();
            
        if (slowDownActionRef != null && slowDownActionRef.action != null)
            slowDownActionRef.action.Enable();
    }

    /// <summary>
    /// Sets the spawner, player, path and hunt mode. Input lookup needs playerTransform, so that is
    /// assigned before SetupInputActions. A waypoint index chosen here survives Start, because
    /// EnterPatrolState(false) does not recompute it.
    /// </summary>
    public void Initialize(EnemySpawner ownerSpawner, Transform player, IList<Vector3> initialPatrolPath, bool startInOmniscientMode)
    {
        spawner = ownerSpawner;
        playerTransform = player;
        
        SetupInputActions();

        SetPatrolTrajectory(initialPatrolPath);
        SetOmniscientHuntMode(startInOmniscientMode);
    }

    private void Start()
    {
        // Covers enemies that were placed in the scene without Initialize: the player is looked up
        // by the Player tag.
        if (playerTransform == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null) playerTransform = playerObj.transform;
        }
        
        SetupInputActions();
        UpdateNavMeshAreaMask();
        UpdateProximityAudio();
        
        if (isOmniscientHunt)
        {
            StartChase(true);
        }
        else
        {
            EnterPatrolState(false);
        }

        if (playParticlesOnSpawn)
        {
            // A spawn count of 0 or less falls back to the death burst count.
            int spawnBurst = spawnParticleBurstCount > 0 ? spawnParticleBurstCount : deathParticleBurstCount;
            EmitParticlesBurst(spawnBurst);
        }
    }

    /// <summary>
    /// Inspector references take priority. Any action still null is then searched on the player's
    /// PlayerInput, first under the Player/ map path and then by its bare name. A missing action
    /// leaves its field null, and the multiplier code then skips that input.
    /// </summary>
    private void SetupInputActions()
    {
        // Если назначены напрямую через инспектор
        if (sprintActionRef != null)
            runtimeSprintAction = sprintActionRef.action;
            
        if (slowDownActionRef != null)
            runtimeSlowDownAction = slowDownActionRef.action;

        // Если в инспекторе не назначено, пробуем найти автоматически на игроке через компонент PlayerInput
        if (runtimeSprintAction == null || runtimeSlowDownAction == null)
        {
            if (playerTransform != null && playerTransform.TryGetComponent<PlayerInput>(out PlayerInput pInput))
            {
                if (pInput.actions != null)
                {
                    if (runtimeSprintAction == null)
                        runtimeSprintAction = pInput.actions.FindAction("Player/Sprint", false) ?? pInput.actions.FindAction("Sprint", false);
                        
                    if (runtimeSlowDownAction == null)
                        runtimeSlowDownAction = pInput.actions.FindAction("Player/SlowDown", false) ?? pInput.actions.FindAction("SlowDown", false);
                }
            }
        }
    }

    private void Update()
    {
        // Once the attack has started, or when no player is known, the enemy stops thinking.
        // LateUpdate still runs, but the agent is stopped after an attack.
        if (hasAttacked || playerTransform == null) return;

        UpdateProximityAudio();

        // In omniscient mode the protection flag and the sight check are both skipped, so the
        // enemy chases regardless.
        if (isOmniscientHunt)
        {
            if (currentState != AIState.Chase)
            {
                StartChase(true);
            }
            ExecuteChase();
            return;
        }

        // Protection only cancels an ongoing chase. While it holds, an enemy that is patrolling or
        // returning cannot start a new chase.
        if (RestrictedZone.IsPlayerProtected)
        {
            if (currentState == AIState.Chase)
            {
                ForceReturnToPost();
            }
        }
        else
        {
            if (currentState != AIState.Chase && CanSeePlayer())
            {
                StartChase(false);
            }
        }

        // The switch runs after the transitions above, so a chase that started this frame already
        // moves toward the player in the same frame.
        switch (currentState)
        {
            case AIState.Patrol:
                ExecutePatrol();
                break;
            case AIState.ReturnToPost:
                ExecuteReturnToPost();
                break;
            case AIState.Chase:
                ExecuteChase();
                break;
        }
    }

    private void LateUpdate()
    {
        // A stopped agent, or one off the NavMesh, keeps its current facing.
        if (agent == null || !agent.isOnNavMesh || agent.isStopped) return;

        // The 0.01 squared threshold, a speed of 0.1, keeps LookRotation away from near-zero
        // vectors that have no usable direction.
        if (agent.desiredVelocity.sqrMagnitude > 0.01f)
        {
            // The agent's current velocity is overwritten with its desired velocity every frame,
            // so speed and turn changes take effect at once. The body then slerps toward the
            // travel direction at a rate of deltaTime times 20.
            agent.velocity = agent.desiredVelocity;

            Quaternion targetRotation = Quaternion.LookRotation(agent.desiredVelocity.normalized);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * 20f);
        }
    }

    private void UpdateProximityAudio()
    {
        if (proximityAudio == null || playerTransform == null) return;

        float dist = Vector3.Distance(transform.position, playerTransform.position);
        // The arguments are reversed, so t is 1 when near and 0 when far. With the defaults 18, 2
        // and 0.6, a distance of 10 gives t = (10 − 18) / (2 − 18) = 0.5 and a volume of 0.3.
        // InverseLerp clamps, so any distance of 2 or less gives 0.6 and any distance of 18 or
        // more gives 0.
        float t = Mathf.InverseLerp(maxSoundDistance, minSoundDistance, dist);
        proximityAudio.volume = t * maxAudioVolume;
    }

    /// <summary>
    /// currentMoveSpeed is the value the chase acceleration builds on, so every speed change goes
    /// through here to keep it and agent.speed equal.
    /// </summary>
    private void SetAgentSpeed(float speed)
    {
        currentMoveSpeed = speed;
        if (agent != null)
        {
            agent.speed = currentMoveSpeed;
        }
    }

    private void EnterPatrolState(bool findNearestWaypoint)
    {
        currentState = AIState.Patrol;
        SetAgentSpeed(walkSpeed);

        // With no patrol points the path is cleared and the enemy stands still while in Patrol.
        if (patrolPoints == null || patrolPoints.Count == 0)
        {
            agent.ResetPath();
            return;
        }

        // When false, the stored index is used as it is, for example the one chosen by
        // SetPatrolTrajectory.
        if (findNearestWaypoint)
        {
            currentWaypointIndex = GetNearestWaypointIndex();
        }

        agent.SetDestination(patrolPoints[currentWaypointIndex]);
    }

    /// <summary>
    /// Only the state and speed change here. ExecuteChase sets the destination on each frame.
    /// </summary>
    private void StartChase(bool instantMaxSpeed)
    {
        currentState = AIState.Chase;
        SetAgentSpeed(instantMaxSpeed ? maxChaseSpeed : initialChaseSpeed);
    }

    public void ForceReturnToPost()
    {
        // Omniscient hunters ignore this call, so neither the RestrictedZone flag nor an outside
        // caller can pull them off the player.
        if (isOmniscientHunt) return;

        currentState = AIState.ReturnToPost;
        SetAgentSpeed(walkSpeed);

        if (patrolPoints != null && patrolPoints.Count > 0)
        {
            currentWaypointIndex = GetNearestWaypointIndex();
            agent.SetDestination(patrolPoints[currentWaypointIndex]);
        }
        else
        {
            agent.ResetPath();
        }
    }

    private void ExecutePatrol()
    {
        if (patrolPoints == null || patrolPoints.Count == 0) return;

        // pathPending is checked first because remainingDistance is not yet valid while a path is
        // being computed. The modulo wraps the index: with 4 points, index 3 goes to 0.
        if (!agent.pathPending && agent.remainingDistance <= waypointTolerance)
        {
            currentWaypointIndex = (currentWaypointIndex + 1) % patrolPoints.Count;
            agent.SetDestination(patrolPoints[currentWaypointIndex]);
        }
    }

    private void ExecuteReturnToPost()
    {
        if (patrolPoints == null || patrolPoints.Count == 0)
        {
            currentState = AIState.Patrol;
            return;
        }

        // Reaching the post only switches the state. On the next frame ExecutePatrol sees the same
        // short remaining distance and moves on to the following waypoint.
        if (!agent.pathPending && agent.remainingDistance <= waypointTolerance)
        {
            currentState = AIState.Patrol;
        }
    }

    private void ExecuteChase()
    {
        if (isOmniscientHunt)
        {
            SetAgentSpeed(maxChaseSpeed);
        }
        else
        {
            // Normal chases ramp toward max speed. MoveTowards never passes maxChaseSpeed, so the
            // ramp stops exactly there.
            if (currentMoveSpeed < maxChaseSpeed)
            {
                float newSpeed = Mathf.MoveTowards(currentMoveSpeed, maxChaseSpeed, chaseAcceleration * Time.deltaTime);
                SetAgentSpeed(newSpeed);
            }
        }

        // The destination is refreshed every frame so the path tracks a moving player.
        agent.SetDestination(playerTransform.position);

        float sqrDist = (playerTransform.position - transform.position).sqrMagnitude;
        // Squared distances avoid a square root. The default range of 1.8 compares against 3.24.
        if (sqrDist <= (attackRange * attackRange))
        {
            PerformAttackAndRespawn();
        }
    }

    /// <summary>
    /// Позволяет спавнеру напрямую управлять размером трапеции (min/max significance) всех врагов.
    /// </summary>
    public void SetExternalVisionMultiplier(float multiplier)
    {
        customVisionMultiplier = multiplier;
    }

    /// <summary>
    /// Определяет текущий множитель видения в реальном времени через новую систему Unity InputSystem.
    /// </summary>
    private void GetCurrentVisionMultipliers(out float frontMult, out float backMult)
    {
        // A spawner override takes priority over input and scales the front and back of the
        // trapezoid equally.
        if (customVisionMultiplier > 0f)
        {
            frontMult = customVisionMultiplier;
            backMult = customVisionMultiplier;
            return;
        }

        // Проверка SlowDown (имеет высший приоритет, так как игрок может держать Sprint + SlowDown одновременно)
        if (runtimeSlowDownAction != null && runtimeSlowDownAction.IsPressed())
        {
            frontMult = crouchVisionMultiplier;
            backMult = crouchVisionMultiplier;
        }
        // Проверка Sprint
        else if (runtimeSprintAction != null && runtimeSprintAction.IsPressed())
        {
            frontMult = runVisionMultiplier;
            // Sprint widens the rear more than the front. With the defaults, the back edge moves
            // from −1.5 to −3.75 while the front moves from 12.5 to 18.75.
            backMult = runBackVisionMultiplier; // Отдельный множитель за спиной при беге!
        }
        else
        {
            frontMult = 1f;
            backMult = 1f;
        }
    }

    private void GetScaledTrapezoidBounds(out float minZ, out float maxZ, out float nearHalfWidth, out float farHalfWidth)
    {
        float frontMult = 1f;
        float backMult = 1f;

        // Outside play mode the multipliers stay 1, so editor gizmos show the base shape.
        if (Application.isPlaying)
        {
            GetCurrentVisionMultipliers(out frontMult, out backMult);
        }

        // Задняя часть растет по своему множителю (за спиной)
        minZ = visionStartOffsetZ * backMult;
        // Передняя часть растет по своему множителю (спереди)
        maxZ = baseVisionForwardZ * frontMult;
        
        // The near edge belongs to the rear and scales with backMult, while the far edge scales
        // with frontMult. With SlowDown at 0.5, the defaults give z from −0.75 to 6.25 and
        // half-widths of 0.75 and 3.
        nearHalfWidth = (baseNearWidth * backMult) * 0.5f;
        farHalfWidth = (baseFarWidth * frontMult) * 0.5f;
    }

    private bool CanSeePlayer()
    {
        float minZ, maxZ, nearHalfWidth, farHalfWidth;
        GetScaledTrapezoidBounds(out minZ, out maxZ, out nearHalfWidth, out farHalfWidth);

        // The player is converted into the enemy's local space, so z is distance ahead (negative
        // means behind) and x is sideways offset, both including the enemy's rotation and scale.
        Vector3 localPos = transform.InverseTransformPoint(playerTransform.position);

        if (localPos.z < minZ || localPos.z > maxZ) return false;

        float zRange = maxZ - minZ;
        // Guards against dividing by zero when multipliers collapse the trapezoid to no depth.
        if (zRange <= 0.001f) return false;

        float t = (localPos.z - minZ) / zRange;
        // The allowed half-width grows linearly from back to front. With the defaults and a player
        // at z 5.5: t = 7 / 14 = 0.5 and the half-width is lerp(1.5, 6, 0.5) = 3.75, so |x| = 4 is
        // not seen.
        float currentHalfWidth = Mathf.Lerp(nearHalfWidth, farHalfWidth, t);

        if (Mathf.Abs(localPos.x) > currentHalfWidth) return false;

        Vector3 eyePos = transform.position + Vector3.up * eyeHeight;
        // The ray runs from the enemy's eye height to a point at 0.8 of that height above the
        // player's position.
        Vector3 targetPos = playerTransform.position + Vector3.up * (eyeHeight * 0.8f);
        Vector3 rayDir = (targetPos - eyePos).normalized;
        float rayDist = Vector3.Distance(eyePos, targetPos);

        // Only layers in obstacleMask block sight, and trigger colliders are ignored. Any hit
        // before the target point hides the player.
        if (Physics.Raycast(eyePos, rayDir, rayDist, obstacleMask, QueryTriggerInteraction.Ignore))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Выстреливает заданное количество частиц из компонента ParticleSystem на префабе.
    /// </summary>
    public void EmitParticlesBurst(int customCount = -1)
    {
        // Switching to world simulation keeps emitted particles in place instead of moving with
        // the enemy. A count of 0 or less uses the death burst count.
        ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
        if (ps == null) return;

        var main = ps.main;
        main.simulationSpace = ParticleSystemSimulationSpace.World;

        int countToEmit = customCount > 0 ? customCount : deathParticleBurstCount;
        ps.Emit(countToEmit);
    }

    private void PerformAttackAndRespawn()
    {
        // The flag and the agent stop come first, so no further movement or second attack happens
        // before Destroy, which only takes effect at the end of the frame.
        hasAttacked = true;
        agent.isStopped = true;

        // 1. Триггерим смерть/взрыв частиц перед удалением
        TriggerDeathParticles();

        // 2. Вызываем событие атаки
        onAttackPlayer?.Invoke();

        // 3. Сообщаем спавнеру о смерти, чтобы он заспавнил нового
        if (spawner != null)
        {
            spawner.NotifyEnemyAttackedAndSpawnNew();
        }

        // 4. Уничтожаем текущий объект врага
        Destroy(gameObject);
    }

    /// <summary>
    /// Отделяет и гарантированно сохраняет компонент ParticleSystem перед уничтожением врага.
    /// </summary>
    private void TriggerDeathParticles()
    {
        // Runs while the enemy still exists, so the particle system can be moved out of or copied
        // from it before destruction.
        ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
        if (ps == null) return;

        ParticleSystem activePs;

        if (ps.gameObject != this.gameObject)
        {
            // Если партиклы лежат в дочернем объекте — отсоединяем его в мир
            ps.transform.SetParent(null);
            activePs = ps;
        }
        else
        {
            // Если партиклы лежат прямо на корневом объекте врага!
            // Создаем тихий временный GameObject, чтобы партиклы остались жить без компонентов врага
            GameObject fxHolder = new GameObject("EnemyDeathParticles");
            fxHolder.transform.SetPositionAndRotation(transform.position, transform.rotation);

            ParticleSystem clonedPs = Instantiate(ps, fxHolder.transform.position, fxHolder.transform.rotation);
            
            // Очищаем логическую систему на клоне, оставляя только визуал партиклов
            if (clonedPs.TryGetComponent<EnemyAI>(out var aiClone)) Destroy(aiClone);
            if (clonedPs.TryGetComponent<NavMeshAgent>(out var agClone)) Destroy(agClone);
            if (clonedPs.TryGetComponent<Collider>(out var colClone)) Destroy(colClone);
            if (clonedPs.TryGetComponent<MeshRenderer>(out var renClone)) renClone.enabled = false; // Скрываем сам куб/модель врага
            if (clonedPs.TryGetComponent<AudioSource>(out var audClone)) Destroy(audClone); // Глушим звук шагов
            
            // The clone was not parented to the holder, so destroying the holder leaves the clone
            // alone.
            Destroy(fxHolder); // Удаляем временный холдер, клон партиклов остается независимым!

            activePs = clonedPs;
        }

        var main = activePs.main;

        // Настройка визуала разлета осколков
        main.loop = false;
        // Looping is turned off so the system ends on its own, and world space keeps particles
        // where they were emitted.
        main.simulationSpace = ParticleSystemSimulationSpace.World;

        activePs.Play();

        // Выпускаем кастомный залп
        if (deathParticleBurstCount > 0)
        {
            activePs.Emit(deathParticleBurstCount);
        }

        // Удаляем партиклы из сцены через время их жизни
        float destroyDelay = main.duration + main.startLifetime.constantMax + 0.5f;
        Destroy(activePs.gameObject, destroyDelay);
    }

    /// <summary>
    /// Contact with a Player-tagged collider runs the same attack as reaching attack range, whether
    /// through triggers or through physical collisions.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (!hasAttacked && other.CompareTag("Player"))
        {
            PerformAttackAndRespawn();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!hasAttacked && collision.gameObject.CompareTag("Player"))
        {
            PerformAttackAndRespawn();
        }
    }

    public void SetOmniscientHuntMode(bool active)
    {
        isOmniscientHunt = active;
        // The area mask is updated before the state changes, so a new chase can already route
        // through restricted areas.
        UpdateNavMeshAreaMask();

        if (isOmniscientHunt)
        {
            StartChase(true);
        }
        else
        {
            if (RestrictedZone.IsPlayerProtected && currentState == AIState.Chase)
            {
                ForceReturnToPost();
            }
            else
            {
                // Turning omniscience off during a chase outside protection keeps the chase going
                // but drops back to the starting speed, so it ramps up again.
                if (currentState == AIState.Chase)
                {
                    SetAgentSpeed(initialChaseSpeed);
                }
            }
        }
    }

    /// <summary>
    /// Устанавливает траекторию патруля и при необходимости направляет врага к ближайшей точке.
    /// </summary>
    public void SetPatrolTrajectory(IList<Vector3> newWaypoints, bool moveToNearestImmediately = true)
    {
        // The incoming list is copied into the enemy's own list, so later changes to the caller's
        // list have no effect here. A null list leaves an empty path.
        patrolPoints.Clear();
        if (newWaypoints != null)
        {
            patrolPoints.AddRange(newWaypoints);
        }

        // Without a NavMesh position the index and destination are left unchanged. A chasing enemy
        // keeps its target, and the new path is used when it patrols again.
        if (patrolPoints.Count > 0 && agent != null && agent.isOnNavMesh)
        {
            currentWaypointIndex = moveToNearestImmediately ? GetNearestWaypointIndex() : 0;
            
            if (currentState == AIState.Patrol || currentState == AIState.ReturnToPost)
            {
                agent.SetDestination(patrolPoints[currentWaypointIndex]);
            }
        }
    }

    /// <summary>
    /// Перегрузка метода SetPatrolTrajectory для приема списка Transform-объектов.
    /// </summary>
    public void SetPatrolTrajectory(IList<Transform> waypointTransforms, bool moveToNearestImmediately = true)
    {
        // Positions are read once, at call time. Null transforms are skipped, so the path can be
        // shorter than the input list.
        List<Vector3> vectorList = new List<Vector3>();
        if (waypointTransforms != null)
        {
            for (int i = 0; i < waypointTransforms.Count; i++)
            {
                if (waypointTransforms[i] != null)
                {
                    vectorList.Add(waypointTransforms[i].position);
                }
            }
        }

        SetPatrolTrajectory(vectorList, moveToNearestImmediately);
    }

    private void UpdateNavMeshAreaMask()
    {
        if (agent == null || restrictedAreaBit == 0) return;

        // Omniscient enemies may walk restricted areas, while others have that bit cleared from
        // their mask.
        if (isOmniscientHunt)
        {
            agent.areaMask |= restrictedAreaBit;
        }
        else
        {
            agent.areaMask &= ~restrictedAreaBit;
        }
    }

    private int GetNearestWaypointIndex()
    {
        if (patrolPoints == null || patrolPoints.Count == 0) return 0;

        int nearestIdx = 0;
        float minSqrDist = float.MaxValue;
        Vector3 pos = transform.position;

        // The strict comparison keeps the first index on ties. An empty list returns 0, so callers
        // check the count before indexing.
        for (int i = 0; i < patrolPoints.Count; i++)
        {
            float sqrDist = (patrolPoints[i] - pos).sqrMagnitude;
            if (sqrDist < minSqrDist)
            {
                minSqrDist = sqrDist;
                nearestIdx = i;
            }
        }
        return nearestIdx;
    }

    private void OnDrawGizmos()
    {
        if (patrolPoints != null && patrolPoints.Count > 0)
        {
            Gizmos.color = Color.cyan;
            // Points are drawn as a closed loop, with the last one joined back to the first, to
            // match the patrol wrap-around.
            for (int i = 0; i < patrolPoints.Count; i++)
            {
                Vector3 pt = patrolPoints[i];
                Gizmos.DrawSphere(pt, 0.3f);
                Vector3 next = patrolPoints[(i + 1) % patrolPoints.Count];
                Gizmos.DrawLine(pt, next);
            }
        }

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, attackRange);

        float minZ, maxZ, nearHalfWidth, farHalfWidth;
        GetScaledTrapezoidBounds(out minZ, out maxZ, out nearHalfWidth, out farHalfWidth);

        // Corners are lifted 0.1 units and placed through TransformPoint, so the outline follows
        // the same local space and multipliers that CanSeePlayer uses.
        Vector3 nearL = transform.TransformPoint(new Vector3(-nearHalfWidth, 0.1f, minZ));
        Vector3 nearR = transform.TransformPoint(new Vector3(nearHalfWidth, 0.1f, minZ));
        Vector3 farL  = transform.TransformPoint(new Vector3(-farHalfWidth, 0.1f, maxZ));
        Vector3 farR  = transform.TransformPoint(new Vector3(farHalfWidth, 0.1f, maxZ));

        Gizmos.color = isOmniscientHunt ? Color.magenta : Color.yellow;
        Gizmos.DrawLine(nearL, nearR);
        Gizmos.DrawLine(farL, farR);
        Gizmos.DrawLine(nearL, farL);
        Gizmos.DrawLine(nearR, farR);
    }
}
