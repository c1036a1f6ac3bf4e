using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;

public class GuardTests
{
    static Inventroy player;

    /// <summary>
    /// Every level gets a 200 by 200 floor whose top is at y = 0 and the player at playerAt. The
    /// more callback then adds the test's own objects inside the same build.
    /// </summary>
    static void Level(Vector3 playerAt, System.Action more) => World.Build(() =>
    {
        World.Solid("Floor", new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200));
        player = World.Player(playerAt);
        more();
    });

    /// <summary>
    /// The fields are name and value pairs for the prefab, as in "obstacleMask", mask.
    /// </summary>
    static EnemyAI Guard(Vector3 at, params object[] fields) => Object.Instantiate(World.GuardPrefab(fields), at, Quaternion.identity);
    static NavMeshAgent Agent(EnemyAI guard) => guard.GetComponent<NavMeshAgent>();
    static InputActionReference Ref(string action) => InputActionReference.Create(InputSystem.actions.FindAction(action));

    // Whether a guard at the origin facing +z starts a chase on its first frame.
    static bool Sees(Vector3 playerAt, string[] keys, System.Action<EnemyAI> setup = null, bool wall = false)
    {
        EnemyAI guard = null;
        Level(playerAt, () =>
        {
            // The wall sits between the guard and a player at z = 8, on layer 9, which is the only
            // layer in the guard's obstacleMask.
            if (wall) World.Solid("Wall", new Vector3(0, 1, 4), new Vector3(4, 4, 0.2f)).layer = 9;
            guard = Guard(Vector3.zero, "obstacleMask", (LayerMask)(1 << 9));
            setup?.Invoke(guard);
        });
        World.Run(Host.FrameTime, keys);
        // A chase starts at 5.5 and a patrol walks at 3.5, so a speed above 5 after one frame
        // means the player was seen.
        return Agent(guard).speed > 5f;
    }

    [Fact]
    public void GuardSeesInsideItsTrapezoidScaledBySprintAndSlowDown()
    {
        string[] none = { }, sprint = { "leftShift" }, slow = { "leftCtrl" };
        void Refs(EnemyAI g)
        {
            Host.Set(g, "sprintActionRef", Ref("Player/Sprint"));
            Host.Set(g, "slowDownActionRef", Ref("Player/SlowDown"));
        }
        // Adds PlayerInput with the project's actions to the player instead of setting action
        // references on the guard.
        void PlayerInput(EnemyAI g) => player.gameObject.Add<PlayerInput>("actions", InputSystem.actions);

        Assert.True(Sees(new Vector3(0, 0, 5), none));
        // Directly behind at 2, or off to the side at (5, 2), is outside the view without
        // sprinting.
        Assert.False(Sees(new Vector3(0, 0, -2), none));
        Assert.False(Sees(new Vector3(5, 0, 2), none));
        Assert.False(Sees(new Vector3(0, 0, 8), none, wall: true));
        // Shift alone changes nothing while the guard has no sprint reference, so z = 15 stays
        // unseen.
        Assert.False(Sees(new Vector3(0, 0, 15), sprint));
        Assert.True(Sees(new Vector3(0, 0, 15), sprint, Refs));
        // Sprinting also widens sight behind the guard: z = -3 is seen, where -2 was not without
        // sprint.
        Assert.True(Sees(new Vector3(0, 0, -3), sprint, Refs));
        Assert.True(Sees(new Vector3(0, 0, 15), sprint, PlayerInput));
        // Slowing down still lets z = 5 be seen but hides z = 8.
        Assert.True(Sees(new Vector3(0, 0, 5), slow, PlayerInput));
        Assert.False(Sees(new Vector3(0, 0, 8), slow, PlayerInput));
        // With both keys held, a player at 8 is not seen, the same result as slowing down alone.
        Assert.False(Sees(new Vector3(0, 0, 8), new[] { "leftCtrl", "leftShift" }, Refs));
        // An external multiplier of 2 reaches z = 20 even while slowing down.
        Assert.True(Sees(new Vector3(0, 0, 20), slow, g => { Refs(g); g.SetExternalVisionMultiplier(2f); }));
    }

    [Fact]
    public void GuardPatrolsItsPointsInALoopAtWalkSpeed()
    {
        // The last point of this 4 by 4 square is the guard's start, so index 3 is visited first.
        var points = new List<Vector3> { new Vector3(4, 0, 0), new Vector3(4, 0, 4), new Vector3(0, 0, 4), Vector3.zero };
        EnemyAI guard = null;
        Level(new Vector3(0, 0, -40), () => guard = Guard(Vector3.zero, "patrolPoints", points));
        var visits = new List<int>();
        for (int f = 0; f < 600; f++)
        {
            World.Run(Host.FrameTime);
            int near = points.FindIndex(p => Vector3.Distance(p, guard.transform.position) < 0.7f);
            // An index is recorded only when it differs from the last one, so lingering near a
            // point for many frames counts once.
            if (near >= 0 && (visits.Count == 0 || visits[^1] != near)) visits.Add(near);
            if (f == 30) Assert.Equal(3.5f, Agent(guard).velocity.magnitude, 3);
        }
        // The expected order is 3, 0, 1, 2, twice, showing the route loops.
        Assert.Equal(new[] { 3, 0, 1, 2, 3, 0, 1, 2 }, visits.Take(8));
        // A patrolling guard's sound is at volume 0. The chase test expects 0.3.
        Assert.Equal(0f, guard.GetComponentInChildren<AudioSource>().volume);
    }

    [Fact]
    public void ChaseSpeedsUpAndAttacksOnceInRangeOrOnContact()
    {
        // With 1.8 the attack comes from a distance; with 0 it needs contact.
        foreach (float range in new[] { 1.8f, 0f })
        {
            EnemyAI guard = null;
            int attacks = 0;
            Level(new Vector3(0, 0, 10), () =>
            {
                var onAttack = new UnityEvent();
                onAttack.AddListener(() => attacks++);
                guard = Guard(Vector3.zero, "chaseAcceleration", 4f, "attackRange", range, "onAttackPlayer", onAttack);
            });
            ParticleSystem particles = guard.GetComponentInChildren<ParticleSystem>();
            World.Run(Host.FrameTime);
            Assert.Equal(5.5f, Agent(guard).speed, 0.1f);
            Assert.Equal(0.3f, guard.GetComponentInChildren<AudioSource>().volume, 2);
            World.Run(0.5f);
            // Speed rises by chaseAcceleration per second: 5.5 + 4 × 0.5 = 7.5. The next half
            // second would give 9.5, so 9 is the cap.
            Assert.Equal(7.5f, Agent(guard).speed, 0.1f);
            World.Run(0.5f);
            Assert.Equal(9f, Agent(guard).speed);
            World.Run(1f);
            Assert.Equal(1, attacks);
            Assert.True(guard == null);
            // The guard has attacked once and been destroyed. Its particle system is detached,
            // plays a 200-particle burst without looping, and is gone 10.5 s later.
            Assert.True(particles != null && particles.transform.parent == null && particles.isPlaying);
            Assert.Equal(200, particles.particleCount);
            Assert.False(particles.main.loop);
            World.Run(10.5f);
            Assert.True(particles == null);
        }
    }

    [Fact]
    public void RestrictedAreaOpensOnlyToHuntersAndAnUnknownOneIsReported()
    {
        EnemyAI guard = null;
        World.Build(() => guard = Guard(Vector3.zero));
        World.Run(Host.FrameTime);
        // The value ~8 clears only bit 3, so a patrolling agent avoids that one area. Hunt mode
        // allows every area with -1.
        Assert.Equal(~8, Agent(guard).areaMask);
        guard.SetOmniscientHuntMode(true);
        Assert.Equal(-1, Agent(guard).areaMask);
        // A restrictedAreaName that matches no NavMesh area still builds, and the area's name is
        // written to the log.
        string log = World.Log(() => World.Build(() => Guard(Vector3.zero, "restrictedAreaName", "Nope")));
        Assert.Contains("[EnemyAI] NavMesh Area 'Nope' не найдена", log);
    }

    static EnemySpawner spawner;
    /// <summary>
    /// Turns x, z pairs into point transforms at y = 0. For example, Points(20, 5, 20, -5) gives
    /// (20, 0, 5) and (20, 0, -5).
    /// </summary>
    static Transform[] Points(params float[] xz) => Enumerable.Range(0, xz.Length / 2).Select(i => World.Make("Point", new Vector3(xz[2 * i], 0, xz[2 * i + 1])).transform).ToArray();

    /// <summary>
    /// Spawn points sit at x = ±20, and the three routes lie along x = 20, x = -20 and z = 20. The
    /// caller's fields are appended after these.
    /// </summary>
    static void Spawning(Vector3 playerAt, System.Func<object[]> fields = null) => Level(playerAt, () => spawner = World.Make("Spawner").Add<EnemySpawner>(
        new object[] { "enemyPrefab", World.GuardPrefab(), "spawnPoints", Points(20, 0, -20, 0), "trajectory1Waypoints", Points(20, 5, 20, -5),
            "trajectory2Waypoints", Points(-20, 5, -20, -5), "trajectory3Waypoints", Points(5, 20, -5, 20) }.Concat(fields?.Invoke() ?? new object[0]).ToArray()));

    [Fact]
    public void SpawnerPlacesAGuardOnRouteOneSwitchesRoutesAndHandsOnHuntMode()
    {
        Spawning(new Vector3(0, 0, -60), () => new object[] { "trajectorySwitchInterval", 1f });
        World.Run(Host.FrameTime);
        EnemyAI first = spawner.CurrentEnemy;
        // The guard appears at one of the two spawn points, so its x is either 20 or -20.
        Assert.Equal(20f, System.Math.Abs(first.transform.position.x));
        Assert.Equal(new[] { new Vector3(20, 0, 5), new Vector3(20, 0, -5) }, first.PatrolPoints);
        Assert.False(first.IsOmniscientHunt);

        World.Run(1f);
        // After one interval the route is 2 or 3, and the existing guard's patrol points follow
        // it.
        Assert.NotEqual(1, spawner.CurrentTrajectoryNumber);
        Vector3 expected = spawner.CurrentTrajectoryNumber == 2 ? new Vector3(-20, 0, 5) : new Vector3(5, 0, 20);
        Assert.Equal(expected, first.PatrolPoints[0]);

        spawner.TriggerCurrentEnemyParticles();
        Assert.Equal(200, first.GetComponentInChildren<ParticleSystem>().particleCount);
        spawner.SetOmniscientHuntMode(true);
        Assert.True(first.IsOmniscientHunt);
        // The replacement destroys the old guard by the next frame and takes over the hunt mode.
        spawner.SpawnEnemyAtRandomPoint();
        World.Run(Host.FrameTime);
        Assert.True(first == null);
        Assert.True(spawner.CurrentEnemy.IsOmniscientHunt);
    }

    [Fact]
    public void AttackHurtsThePlayerAndANewGuardComesAfterTheDelay()
    {
        Spawning(new Vector3(0, 0, -60));
        World.Run(Host.FrameTime);
        // The player is put one unit along +z from the guard, close enough for an attack within
        // two frames.
        player.transform.position = spawner.CurrentEnemy.transform.position + Vector3.forward;
        World.Run(2 * Host.FrameTime);
        Assert.Equal(2, player.Health);
        Assert.Null(spawner.CurrentEnemy);
        World.Run(2f);
        spawner.NotifyEnemyAttackedAndSpawnNew();
        // Health reads 2 after the attack and 1 after the direct notify call.
        Assert.Equal(1, player.Health);
        World.Run(2.9f);
        Assert.Null(spawner.CurrentEnemy);
        // The player is moved back to (0, 0, -60), far from both spawn points, before the new
        // guard comes.
        player.transform.position = new Vector3(0, 0, -60);
        World.Run(0.2f);
        Assert.NotNull(spawner.CurrentEnemy);
    }

    [Fact]
    public void SafeZonesProtectThePlayerAndSendChasersBack()
    {
        RestrictedZone left = null, right = null;
        EnemyAI guard = null;
        Level(new Vector3(2, 0, 0), () =>
        {
            // The zones overlap: left spans x -3 to 3 and right spans 1 to 7, so x = 2 lies in
            // both and x = 6 only in the right one.
            left = World.Solid("Left", Vector3.zero, new Vector3(6, 4, 6)).AddComponent<RestrictedZone>();
            right = World.Solid("Right", new Vector3(4, 0, 0), new Vector3(6, 4, 6)).AddComponent<RestrictedZone>();
            guard = Guard(new Vector3(-10, 0, 12), "patrolPoints", new List<Vector3> { new Vector3(-10, 0, 12), new Vector3(-20, 0, 12) });
            guard.transform.rotation = Quaternion.Euler(0, 180, 0);
        });
        World.Run(Host.FrameTime);
        Assert.True(RestrictedZone.IsPlayerProtected);
        player.transform.position = new Vector3(6, 0, 0);
        World.Run(Host.FrameTime);
        Assert.True(RestrictedZone.IsPlayerProtected);
        right.enabled = false;
        // Disabling the zone that holds the player ends protection at once, without running a
        // frame.
        Assert.False(RestrictedZone.IsPlayerProtected);

        // This spot is beside the guard's patrol toward x = -20, and the guard is chasing within
        // 0.2 s.
        player.transform.position = new Vector3(-16, 0, 12);
        World.Run(0.2f);
        Assert.True(Agent(guard).speed > 5f);
        player.transform.position = Vector3.zero;
        World.Run(Host.FrameTime);
        Assert.True(RestrictedZone.IsPlayerProtected);
        Assert.Equal(3.5f, Agent(guard).speed);
        // Once the player is protected, the guard drops to walk speed and heads straight back to
        // its first patrol point, within one degree.
        Assert.Equal(0f, Vector3.Angle(Agent(guard).velocity, new Vector3(-10, 0, 12) - guard.transform.position), 1);
    }

    [Fact]
    public void GuardEnteringAZoneTurnsBackUnlessItHunts()
    {
        foreach (bool hunts in new[] { false, true })
        {
            EnemyAI guard = null;
            Level(new Vector3(0, 0, 0), () =>
            {
                // The zone spans x -2 to 2 across the guard's route from -10 to 10, and the player
                // stands inside it.
                World.Solid("Zone", Vector3.zero, new Vector3(4, 4, 4)).AddComponent<RestrictedZone>();
                guard = Guard(new Vector3(-10, 0, 0), "patrolPoints", new List<Vector3> { new Vector3(-10, 0, 0), new Vector3(10, 0, 0) });
            });
            World.Run(Host.FrameTime);
            guard.SetOmniscientHuntMode(hunts);
            World.Run(5f);
            // A hunting guard is gone after 5 s. Any other guard turns back and stays left of the
            // zone's edge at x = -2.
            Assert.Equal(hunts, guard == null);
            if (!hunts) Assert.True(guard.transform.position.x < -2f);
        }
    }

    [Fact]
    public void BreakDoorBurstsOnlyForTheCurrentGuard()
    {
        // Route one becomes a line along x = 20 from z = 0 to z = 20, which passes through the
        // door at z = 10.
        Spawning(new Vector3(0, 0, -60), () => new object[] { "trajectory1Waypoints", Points(20, 0, 20, 20) });
        World.Make("Door", new Vector3(20, 1, 10)).Add<BoxCollider>("isTrigger", true, "size", new Vector3(3, 3, 1)).gameObject.Add<breakDoor>("spawner", spawner);
        // The door joins the running scene, as if placed in it; a guard from the right spawn point walks through.
        string log = World.Log(() =>
        {
            World.Run(Host.FrameTime);
            // The guard is moved to the route's start, so it walks through the door whichever
            // spawn point it got.
            spawner.CurrentEnemy.transform.position = new Vector3(20, 0, 0);
            World.Run(4f);
        });
        Assert.Contains("Guard(Clone)", log);
        Assert.Equal(200, spawner.CurrentEnemy.GetComponentInChildren<ParticleSystem>().particleCount);
        log = World.Log(() =>
        {
            player.transform.position = new Vector3(20, 0, 10);
            World.Run(Host.FrameTime);
        });
        Assert.Contains("Player", log);
        // The player's entry is logged too, but no new burst follows; only the current guard
        // triggers one.
        Assert.Equal(200, spawner.CurrentEnemy.GetComponentInChildren<ParticleSystem>().particleCount);
    }
}
