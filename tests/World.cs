/*
 * Sets up each test on top of Host, which owns frames, input and scene loading. Build resets Host,
 * loads the input actions from the project file, adds a Restricted nav mesh area and registers
 * scenes 0 to 4, with the test's action as scene 2, which it then loads. The other helpers create
 * objects and set their serialized fields by name. Run and Tap hold keys over a whole number of
 * frames. Tests share Host's static state, so parallel execution is off for the assembly.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Builds a fresh scene as the level's scene and Inspector would, and runs its frames.
static class World
{
    public static void Build(Action build)
    {
        Host.Reset();
        InputSystem.actions = InputActionAsset.FromJson(File.ReadAllText("InputSystem_Actions.inputactions"));
        Host.AddNavMeshArea("Restricted");
        // Every index 0 to 4 gets a scene, so game code that loads any of them finds one. Only
        // index 2 builds content.
        for (int i = 0; i < 5; i++) Host.Scenes[i] = () => { };
        Host.Scenes[2] = build;
        Host.Load(2);
    }

    public static void Run(float seconds, params string[] keys)
    {
        Host.Hold(keys);
        // The frame count is seconds / FrameTime rounded to the nearest whole number, so
        // Run(Host.FrameTime) is exactly one frame. Keys are released once the frames end.
        for (int i = 0; i < Math.Round(seconds / Host.FrameTime); i++) Host.Frame();
        Host.Hold();
    }

    public static int Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;

    public static GameObject Make(string name, Vector3 position = default, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // The parent is set without keeping world position, and the position is then set in world
        // space. A child's position argument is therefore absolute.
        go.transform.SetParent(parent?.transform, false);
        go.transform.position = position;
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(this GameObject go, params object[] fields) where T : Component
    {
        T c = go.AddComponent<T>();
        // fields is read as name/value pairs. On an active object AddComponent has already run
        // Awake and OnEnable, so only Start and later code sees these values.
        for (int i = 0; i < fields.Length; i += 2) Host.Set(c, (string)fields[i], fields[i + 1]);
        return c;
    }

    public static GameObject Solid(string name, Vector3 position, Vector3 size, int layer = 0)
    {
        GameObject go = Make(name, position);
        go.layer = layer;
        go.Add<BoxCollider>("size", size);
        go.Add<MeshRenderer>();
        return go;
    }

    /// <summary>
    /// The clip is one channel at 1000 samples per second, so a 3 s clip has 3000 samples.
    /// </summary>
    public static AudioClip Clip(float seconds) => AudioClip.Create("clip", (int)(seconds * 1000), 1, 1000, false);

    public static UnityEvent<GameObject> Calls(params UnityAction[] calls)
    {
        var e = new UnityEvent<GameObject>();
        // Each listener drops the GameObject argument, and the calls run in the order given.
        foreach (UnityAction c in calls) e.AddListener(_ => c());
        return e;
    }

    // The player: controller, inventory, step sound and a model whose animator has Blend, collect and pain.
    public static Inventroy Player(Vector3 position = default)
    {
        GameObject p = Make("Player", position);
        p.tag = "Player";
        p.Add<CharacterController>("center", Vector3.up);
        p.Add<AudioSource>("clip", Clip(0.5f), "loop", true);
        p.Add<PlayerController>();
        AnimatorControllerParameter Param(string name, AnimatorControllerParameterType type) => new() { name = name, type = type };
        Make("Model", position, p).Add<Animator>("runtimeAnimatorController", new RuntimeAnimatorController
        {
            parameters = new[] { Param("Blend", AnimatorControllerParameterType.Float), Param("collect", AnimatorControllerParameterType.Trigger), Param("pain", AnimatorControllerParameterType.Trigger) }
        });
        // The three icons start inactive, so an icon only shows once its item is taken.
        return p.Add<Inventroy>("RashodnikIcon", Make("RashodnikIcon", active: false), "BatareyaIcon", Make("BatareyaIcon", active: false), "PlyonkaIcon", Make("PlyonkaIcon", active: false));
    }

    // The guard prefab as the level keeps it, under an inactive holder so that it never wakes.
    public static EnemyAI GuardPrefab(params object[] fields)
    {
        GameObject g = Make("Guard", parent: Make("Prefabs", active: false));
        g.Add<CapsuleCollider>("isTrigger", true);
        // The guard gets a trigger capsule and a kinematic body, plus a looping sound and a
        // particle system as children.
        g.Add<Rigidbody>("isKinematic", true);
        Make("Sound", parent: g).Add<AudioSource>("clip", Clip(1f), "loop", true);
        Make("Particles", parent: g).Add<ParticleSystem>();
        return g.Add<EnemyAI>(fields);
    }

    public static Animator Model(this Inventroy player) => player.GetComponentInChildren<Animator>();

    public static GameObject Camera(Vector3 position, float yaw = 0f)
    {
        GameObject cam = Make("Main Camera", position);
        cam.tag = "MainCamera";
        // Only yaw is applied, so pitch and roll start at zero.
        cam.transform.SetPositionAndRotation(position, Quaternion.Euler(0f, yaw, 0f));
        cam.Add<Camera>();
        return cam;
    }

    public static void Tap(string key)
    {
        // A tap holds the key for one frame, then holds nothing for one, so both press and release
        // take effect before the caller asserts.
        Run(Host.FrameTime, key);
        Run(Host.FrameTime);
    }

    // What the scripts log while act runs.
    public static string Log(Action act)
    {
        var log = new StringWriter();
        TextWriter console = Console.Out;
        // The finally block restores the console output even when act throws.
        Console.SetOut(log);
        try { act(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }
}
