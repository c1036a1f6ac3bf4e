// The host's part that Unity would do (not Unity's code): it builds the five scenes as their scene files and the
// Inspector would, feeds typed keyboard and mouse input, runs 60 frames a second and shows the screen as text.
// Missing art and sound are blank placeholders: objects without meshes, silent clips of the right length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;

/// <summary>
/// Holds the console driver as static state: a frame counter, the build index printed last, the
/// keys currently held and each object's active flag as of the last print. Main builds scenes
/// through Host.Scenes. Each typed line is turned by Run into held keys, mouse motion or a menu
/// call, followed by whole frames, and then Show prints the state.
/// </summary>
static class Program
{
    /// <summary>
    /// These layers are shared with the scripts through their masks. Item puts interactables on
    /// layer 8, so PlayerInteractor gets 1 &lt;&lt; 8 = 256. Box puts walls on layer 9, so
    /// EnemyAI's obstacleMask is 1 &lt;&lt; 9 = 512.
    /// </summary>
    const int InteractableLayer = 8, WallLayer = 9;
    /// <summary>
    /// Indexed by build index, in the same order as Host.Scenes is filled in Main, so Show can
    /// print SceneNames[buildIndex].
    /// </summary>
    static readonly string[] SceneNames = { "Intro", "Menu", "Level", "Death", "Level complete" };
    /// <summary>
    /// A line counts as a key line only if every word, apart from a trailing number, is one of
    /// these names; any other first word is treated as a command.
    /// </summary>
    static readonly string[] KeyNames = { "w", "a", "s", "d", "e", "enter", "escape", "leftShift", "leftCtrl", "upArrow", "downArrow", "leftArrow", "rightArrow" };
    /// <summary>
    /// frames counts only the frames that actually ran. shownScene starts at -1 so that the first
    /// Show always treats the scene as new and prints no change list.
    /// </summary>
    static int frames, shownScene = -1;
    /// <summary>
    /// The keys last given to Host.Hold. Run compares a new key line against it to decide whether
    /// to insert a frame with nothing held.
    /// </summary>
    static string[] held = new string[0];
    /// <summary>
    /// Maps each object to its activeSelf as of the last print. Changes compares against it to
    /// report created, destroyed, shown and hidden objects.
    /// </summary>
    static readonly Dictionary<GameObject, bool> seen = new Dictionary<GameObject, bool>();

    static void Main()
    {
        // Loaded before any scene is built, because Level looks up Player/Sprint and
        // Player/SlowDown in this asset for the guard's fields.
        InputSystem.actions = InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "InputSystem_Actions.inputactions")));
        Host.AddNavMeshArea("Restricted");
        // Build indices 1, 3 and 4 share Menu and differ only in the title of the root object.
        Host.Scenes[0] = Intro;
        Host.Scenes[1] = () => Menu("Menu");
        Host.Scenes[2] = Level;
        Host.Scenes[3] = () => Menu("Death");
        Host.Scenes[4] = () => Menu("Level complete");
        Host.Load(0);
        Show();
        string line;
        // The loop ends when a script asks to quit (for example through ExitApp) or when input
        // runs out and ReadLine gives null.
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // RemoveEmptyEntries turns a blank line into an empty array. A FormatException from
            // int.Parse or float.Parse inside Run prints the usage line instead of ending the
            // program.
            try { Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
            catch (FormatException) { Console.WriteLine("usage: KEY... [N] | look DX [N] | click | N | StartLevel N | OpenSettings | CloseSettings | ExitApp"); }
            // The state is printed after every line, including one that only produced the usage
            // text.
            Show();
        }
    }

    // ---- typed lines ----

    // A key line holds its keys for N frames; the next line lets them go, after a frame up if it presses one again.
    static void Run(string[] w)
    {
        // A blank line runs no frame at all.
        if (w.Length == 0) return;
        // Reads the word at position at as a count, or 1 if the line is shorter. For example,
        // "StartLevel" gives StartLevel(1) and "look 5" runs one frame.
        int Count(int at) => w.Length > at ? int.Parse(w[at]) : 1;
        // Only the last word can be a count. "w d 30" gives n = 30 with keys w and d, and a lone
        // "30" leaves keys empty with n = 30.
        bool counted = int.TryParse(w[^1], out int n);
        string[] keys = counted ? w[..^1] : w;
        if (keys.Length > 0 && keys.All(KeyNames.Contains))
        {
            // Example: after "w 10", the line "d 5" holds d straight away, and w is let go on the
            // same frame. After "w 10", the line "w d 5" first runs one frame with nothing held
            // and then holds w and d for 5 frames.
            if (keys.Intersect(held).Any()) Release();
            Host.Hold(held = keys);
            Frames(counted ? n : 1);
            return;
        }
        // Any line that is not a key line lets all keys go, without an extra frame.
        Host.Hold(held = new string[0]);
        // Found without inactive objects, so the menu commands only work while a StartOptions is
        // on an active object.
        StartOptions menu = Object.FindFirstObjectByType<StartOptions>();
        switch (w[0])
        {
            case "StartLevel": case "OpenSettings": case "CloseSettings": case "ExitApp":
                if (menu == null) { Console.WriteLine("no menu on this screen"); return; }
                // The menu method is called directly between frames, and then two frames run
                // before the print.
                if (w[0] == "StartLevel") menu.StartLevel(Count(1));
                else if (w[0] == "OpenSettings") menu.OpenSettings();
                else if (w[0] == "CloseSettings") menu.CloseSettings();
                else menu.ExitApp();
                Frames(2);
                return;
            case "look":
                // "look 5 10" holds a mouse delta of (5, 0) for 10 frames. The delta is zeroed
                // afterwards so the turning does not carry on into later lines.
                Host.SetMouse(new Vector2(float.Parse(w[1]), 0f), false);
                Frames(Count(2));
                Host.SetMouse(Vector2.zero, false);
                return;
            case "click":
                // The button is down for exactly one frame and then released.
                Host.SetMouse(Vector2.zero, true);
                Frames(1);
                Host.SetMouse(Vector2.zero, false);
                return;
        }
        // Reached only when no case matched. Empty keys means the line was a bare number, such as
        // "30", which runs 30 frames with nothing held. Otherwise the first word is unknown.
        if (keys.Length == 0) Frames(n);
        else Console.WriteLine($"unknown command or key '{w[0]}'; keys: {string.Join(' ', KeyNames)}");
    }

    static void Release()
    {
        // Hold with no arguments lets every key go for one frame, so that a key held again
        // afterwards reads as a fresh press.
        Host.Hold();
        Frames(1);
    }

    static void Frames(int n)
    {
        // Stops early once a quit is requested, and frames is only incremented for frames that
        // ran.
        for (int i = 0; i < n && !Host.QuitRequested; i++, frames++) Host.Frame();
    }

    // ---- scene building, as the scene files and the Inspector would ----

    static GameObject Make(string name, Vector3 at = default, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // worldPositionStays is false and the position is set afterwards through the world-space
        // setter, so at is a world position even under a parent. For example, Part1 sits at (13.5,
        // 1, -4) in the world, not relative to Workshop.
        go.transform.SetParent(parent?.transform, false);
        go.transform.position = at;
        // Activation is set last, so a template such as Prefabs or Workshop is built fully before
        // it goes inactive.
        go.SetActive(active);
        return go;
    }

    static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        T c = go.AddComponent<T>();
        // fields alternate name and value. For example, Add<BoxCollider>(go, "size", size) makes
        // one Host.Set call for size.
        for (int i = 0; i < fields.Length; i += 2) Host.Set(c, (string)fields[i], fields[i + 1]);
        return c;
    }

    static GameObject Box(string name, Vector3 at, Vector3 size, GameObject parent = null)
    {
        GameObject go = Make(name, at, parent);
        // Every box is a wall for the guard's obstacleMask. A box also gets a MeshRenderer, which
        // is what ShowLevel scans for faded walls.
        go.layer = WallLayer;
        Add<BoxCollider>(go, "size", size);
        Add<MeshRenderer>(go);
        return go;
    }

    /// <summary>
    /// Mono at 44100 Hz, so 0.5 s gives 22050 samples and 2 s gives 88200.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    /// <summary>
    /// Only parameters are declared, so scripts can set them and ShowLevel can read Blend, collect,
    /// pain and Die back.
    /// </summary>
    static RuntimeAnimatorController Controller(params (string, AnimatorControllerParameterType)[] parameters) =>
        new RuntimeAnimatorController { parameters = parameters.Select(p => new AnimatorControllerParameter { name = p.Item1, type = p.Item2 }).ToArray() };

    /// <summary>
    /// Takes x, z pairs at y = 0. Points(-10, 40, 10, 40) gives (-10, 0, 40) and (10, 0, 40). An
    /// odd last value is dropped by the integer division.
    /// </summary>
    static Transform[] Points(params float[] xz) =>
        Enumerable.Range(0, xz.Length / 2).Select(i => Make("Waypoint", new Vector3(xz[2 * i], 0f, xz[2 * i + 1])).transform).ToArray();

    static void Intro() => Add<ToMain>(Make("Intro"), "player", Add<VideoPlayer>(Make("Video")));

    static void Menu(string title)
    {
        GameObject root = Make(title);
        // The settings panel starts inactive. Show prints "open" or "closed" from its activeSelf.
        Add<StartOptions>(root, "SettingsPanel", Make("Settings", parent: root, active: false));
    }

    static void Level()
    {
        // The floor, the start room with its safe zone, the workshop beside it and the guards' hall beyond four gates.
        Box("Floor", new Vector3(0, -0.5f, 25), new Vector3(60, 1, 80)).layer = 0;
        Box("WallLeft", new Vector3(-6.25f, 2, 3), new Vector3(0.5f, 4, 18));
        Box("WallRight", new Vector3(6.25f, 2, 3), new Vector3(0.5f, 4, 18));
        Box("WallBack", new Vector3(4, 2, -6.25f), new Vector3(21, 4, 0.5f));
        Box("Pillar", new Vector3(0, 2, -2.5f), new Vector3(3, 4, 0.4f));
        Box("WorkshopFront", new Vector3(10.25f, 2, 0.25f), new Vector3(8, 4, 0.5f));
        Box("WorkshopRight", new Vector3(14.25f, 2, -3), new Vector3(0.5f, 4, 6));
        Box("HallLeft", new Vector3(-20.25f, 2, 36), new Vector3(0.5f, 4, 48));
        Box("HallRight", new Vector3(20.25f, 2, 36), new Vector3(0.5f, 4, 48));
        Box("HallFar", new Vector3(0, 2, 60.25f), new Vector3(41, 4, 0.5f));
        Box("HallNearLeft", new Vector3(-13.25f, 2, 12.25f), new Vector3(14, 4, 0.5f));
        Box("HallNearRight", new Vector3(13.25f, 2, 12.25f), new Vector3(14, 4, 0.5f));
        // Four gates 3 wide centred at x -4.5, -1.5, 1.5 and 4.5, covering x -6..6 in the gap
        // between HallNearLeft (ending at -6.25) and HallNearRight (starting at 6.25). They are
        // handed to the battery box as Vorota.
        GameObject[] gates = Enumerable.Range(0, 4).Select(i => Box("Gate" + (i + 1), new Vector3(-4.5f + 3 * i, 2, 12.25f), new Vector3(3, 4, 0.5f))).ToArray();
        GameObject zone = Make("SafeZone", new Vector3(0, 2, 3));
        // Spans x -6..6 and z -6..12, the start room inside WallLeft, WallRight and WallBack.
        Add<BoxCollider>(zone, "size", new Vector3(12, 4, 18));
        Add<RestrictedZone>(zone);

        // An inactive root for templates. Everything under it is inactive in the hierarchy, and
        // Show and ShowLevel skip it by name.
        GameObject prefabs = Make("Prefabs", active: false);
        GameObject sound = Make("PickupSound", parent: prefabs);
        Add<AudioSource>(sound, "clip", Clip("pickup", 1f));
        Add<audioboom12>(sound);

        // The canvas: prompts, vignette, hunger bar, item icons and the lock's panel.
        GameObject canvas = Make("Canvas");
        // Adding a RectTransform replaces the plain Transform the GameObject was created with. The
        // Die trigger is what ShowLevel reports as "(closing)".
        GameObject prompt = Make("Prompt", parent: prefabs);
        prompt.AddComponent<RectTransform>();
        Add<CanvasGroup>(prompt);
        Add<Animator>(prompt, "runtimeAnimatorController", Controller(("Die", AnimatorControllerParameterType.Trigger)));
        Add<InteractionPromptUI>(prompt, "promptLabel", Add<TextMeshProUGUI>(Make("Label", parent: prompt)));
        Add<CanvasPromptUI>(Make("Prompts", parent: canvas), "prefab", prompt);
        Add<HealthVignetteUI>(Make("Vignette", parent: canvas));
        // Starts full at 100.
        Slider hungerBar = Add<Slider>(Make("HungerBar", parent: canvas), "value", 100f);
        // Each icon starts hidden on the canvas and is handed to Inventroy under its own field
        // name.
        GameObject Icon(string name) => Add<Image>(Make(name, parent: canvas, active: false)).gameObject;
        GameObject panel = Make("LockPanel", parent: canvas);
        // Three digit texts and three wheel images, one per wheel, in order. ShowLevel finds the
        // selected wheel by comparing text colour.
        TMP_Text[] digits = Enumerable.Range(1, 3).Select(i => (TMP_Text)Add<TextMeshProUGUI>(Make("Digit" + i, parent: panel))).ToArray();
        Graphic[] wheels = Enumerable.Range(1, 3).Select(i => (Graphic)Add<Image>(Make("Wheel" + i, parent: panel))).ToArray();

        // The player and the camera.
        GameObject player = Make("Player");
        player.tag = "Player";
        // Raises the controller's centre by one unit above the object's origin.
        Add<CharacterController>(player, "center", Vector3.up);
        Add<AudioSource>(player, "clip", Clip("pain", 0.5f), "playOnAwake", false);
        Add<PlayerController>(player, "footstepAudio", Add<AudioSource>(Make("Steps", parent: player), "clip", Clip("steps", 0.5f), "loop", true));
        Inventroy inv = Add<Inventroy>(player, "RashodnikIcon", Icon("RashodnikIcon"), "BatareyaIcon", Icon("BatareyaIcon"), "PlyonkaIcon", Icon("PlyonkaIcon"));
        // Scans only the interactable layer, 256.
        PlayerInteractor interactor = Add<PlayerInteractor>(player, "interactableLayer", (LayerMask)(1 << InteractableLayer));
        // The player root has no Animator, so GetComponentInChildren in ShowLevel finds this one.
        Add<Animator>(Make("Model", parent: player), "runtimeAnimatorController", Controller(("Blend", AnimatorControllerParameterType.Float),
            ("collect", AnimatorControllerParameterType.Trigger), ("pain", AnimatorControllerParameterType.Trigger)));
        GameObject cam = Make("Main Camera", new Vector3(0, 3.5f, -5.6f));
        cam.tag = "MainCamera";
        Add<Camera>(cam);
        Add<ThirdPersonCamera>(cam);
        Add<CameraWallCutout>(cam);

        // The guard prefab and its spawner, with three routes in the hall and a door that bursts on route 1.
        GameObject guard = Make("Guard", parent: prefabs);
        Add<CapsuleCollider>(guard, "isTrigger", true);
        Add<Rigidbody>(guard, "isKinematic", true);
        Add<AudioSource>(Make("GuardSound", parent: guard), "clip", Clip("hum", 2f), "loop", true);
        Add<ParticleSystem>(Make("GuardParticles", parent: guard));
        EnemyAI ai = Add<EnemyAI>(guard, "obstacleMask", (LayerMask)(1 << WallLayer),
            "sprintActionRef", InputActionReference.Create(InputSystem.actions.FindAction("Player/Sprint")),
            "slowDownActionRef", InputActionReference.Create(InputSystem.actions.FindAction("Player/SlowDown")));
        // The spawner is at (0, 0, 40) with spawn points at x ±10. Route 1 is the rectangle x
        // -10..10, z 20..35.
        EnemySpawner spawner = Add<EnemySpawner>(Make("EnemySpawner", new Vector3(0, 0, 40)), "enemyPrefab", ai, "spawnPoints", Points(-10, 40, 10, 40),
            "trajectory1Waypoints", Points(-10, 20, 10, 20, 10, 35, -10, 35), "trajectory2Waypoints", Points(-15, 45, 15, 45, 15, 55, -15, 55),
            "trajectory3Waypoints", Points(-15, 25, -15, 55, 15, 55, 15, 25));
        GameObject breakDoor = Make("BreakDoor", new Vector3(0, 1, 20));
        // A 3 × 3 × 1 trigger at z 20, on the near edge of route 1 between (-10, 20) and (10, 20).
        Add<BoxCollider>(breakDoor, "isTrigger", true, "size", new Vector3(3, 3, 1));
        Add<breakDoor>(breakDoor, "spawner", spawner);

        // Interactables, each a trigger on the interactable layer with its listeners in the scene's order.
        GameObject room = Make("Room");
        GameObject Item(string name, Vector3 at, GameObject parent = null)
        {
            GameObject go = Make(name, at, parent ?? room);
            go.layer = InteractableLayer;
            // A trigger sphere on layer 8, which is what PlayerInteractor's mask picks up.
            Add<SphereCollider>(go, "isTrigger", true);
            return go;
        }
        void Use(GameObject go, string text, params UnityAction[] calls)
        {
            var onInteract = new UnityEvent<GameObject>();
            // Each listener drops the interacting GameObject and calls its action. The actions run
            // in the order given, for example sound, then hide, then the inventory call.
            foreach (UnityAction call in calls) onInteract.AddListener(_ => call());
            Add<InteractableObject>(go, "promptText", text, "onInteract", onInteract);
        }
        audioboom Boom(GameObject go) => Add<audioboom>(go, "AudeioS", sound, "player", inv);
        DestroyObject Hide(GameObject go) => Add<DestroyObject>(go, "player", inv);
        GameObject Battery(string name, Vector3 at)
        {
            GameObject go = Item(name, at);
            // A battery plays its sound, hides itself and then is counted in the inventory, in
            // that order.
            Use(go, "Взять батарейку", Boom(go).BatdoSound, Hide(go).DestroyBatareyka, inv.GetBatareya);
            return go;
        }

        GameObject supply = Item("Supply", new Vector3(-4, 1, 2));
        Use(supply, "Взять расходник", Boom(supply).doSound, Hide(supply).DestroyRashodnik, inv.GetRashodnik);
        Battery("Battery1", new Vector3(4, 1, 2));
        Battery("Battery2", new Vector3(15, 1, 50));
        GameObject film = Item("Film", new Vector3(-4, 1, 6));
        // The film only calls GetPlyonka; it plays no sound and has no DestroyObject.
        Use(film, "Взять плёнку", inv.GetPlyonka);

        GameObject projector = Item("Projector", new Vector3(4, 1, 6));
        GameObject beam = Make("ProjectorLight", new Vector3(4, 3, 7), active: false);
        Add<Light>(beam);
        GameObject code = Make("ProjectorText", new Vector3(4, 2, 9), active: false);
        Add<TextMeshProUGUI>(code, "text", "961");
        // The light, the text and Plonk all start inactive, and TurnOn is the only listener on the
        // projector.
        Use(projector, "Включить проектор", Add<crazyPlyonka>(projector, "Lightse", beam, "Text", code, "plonk", Make("Plonk", new Vector3(4, 1, 7), active: false), "player", inv).TurnOn);

        GameObject battery3 = Battery("Battery3", new Vector3(5, 1, 8));
        // Hidden only after Item and Use have set it up, so it is listed as "(hidden)". It shares
        // (5, 1, 8) with Chain and FakeBattery.
        battery3.SetActive(false);
        codeResult result = Add<codeResult>(Make("CodeResult"), "Chain", Make("Chain", new Vector3(5, 1, 8)), "fakeBat", Make("FakeBattery", new Vector3(5, 1, 8)), "RealBat", battery3);
        var solved = new UnityEvent();
        // Succ runs when the lock reports the code solved, through onCodeSolved, not through
        // onInteract.
        solved.AddListener(result.Succ);
        GameObject lockBox = Item("CodeLock", new Vector3(5, 1, 10));
        // The lock also gets the PlayerInteractor in additionalScriptsToDisable.
        Use(lockBox, "Открыть замок", Add<CombinationLock>(lockBox, "lockPanelUI", panel, "wheelTexts", digits, "wheelBackgrounds", wheels,
            "onCodeSolved", solved, "additionalScriptsToDisable", new MonoBehaviour[] { interactor }).OpenLock);

        GameObject box = Item("BatteryBox", new Vector3(0, 1, 10));
        GameObject gateSound = Make("GateSound", new Vector3(0, 2, 12));
        batareyke slots = Add<batareyke>(box, "player", inv, "Vorota", gates, "VorotaGromk", Add<AudioSource>(gateSound, "clip", Clip("gates", 2f), "playOnAwake", false),
            "Slots", Enumerable.Range(1, 3).Select(i => Make("Slot" + i, new Vector3(-1.5f + i * 0.75f, 1.5f, 10), active: false)).ToArray());
        Use(box, "Вставить батарейку", Boom(box).BatdoSound2, slots.Insert);

        GameObject feeder = Item("Feeder", new Vector3(-5, 1, -3));
        GameObject Lamp(string name, Vector3 at)
        {
            GameObject go = Make(name, at);
            Add<Light>(go);
            return go;
        }
        // Hungry gets the battery box, the spawner as AngryMode, a looping siren, two ordinary
        // lamps and one floodlight. ShowLevel prints all three lamps.
        Hungry hungry = Add<Hungry>(feeder, "player", player, "slider", hungerBar, "bata", slots, "AngryMode", spawner,
            "Siren", Add<AudioSource>(Make("Siren", new Vector3(0, 5, 30)), "clip", Clip("siren", 3f), "loop", true),
            "Lights", new[] { Lamp("Lamp1", new Vector3(0, 4, 20)), Lamp("Lamp2", new Vector3(0, 4, 45)) }, "powerfulLights", new[] { Lamp("Floodlight", new Vector3(0, 6, 30)) });
        Use(feeder, "Покормить", Boom(feeder).doSound2, hungry.Feed);
        Use(Item("FirstAid", new Vector3(-2.5f, 1, -5)), "Подлечиться", inv.Heal);

        // The workshop behind the right wall: its door, and the parts machine with three items; a part in each area.
        GameObject workshop = Make("Workshop", active: false);
        GameObject door = Item("Door", new Vector3(5.5f, 1, -3));
        // way1 at x 4 is inside the start room and way2 at x 9 is in the workshop, on either side
        // of WallRight at x 6.25.
        doors passage = Add<doors>(door, "player", player, "way1", Make("Way1", new Vector3(4, 0, -3)).transform,
            "way2", Make("Way2", new Vector3(9, 0, -3)).transform, "interactibles", workshop);
        // Both doors call EnterD first; the outer door then calls OpenUp and the inner one calls
        // CloseDown.
        Use(door, "Войти в мастерскую", passage.EnterD, passage.OpenUp);
        Use(Item("WorkshopDoor", new Vector3(6.5f, 1, -3), workshop), "Выйти", passage.EnterD, passage.CloseDown);
        GameObject machine = Item("Machine", new Vector3(12, 1, -3), workshop);
        // Parts sit at z -4, -3 and -2. ShowLevel prints each one's material colour.
        GameObject Part(int i) => Add<MeshRenderer>(Make("Part" + i, new Vector3(13.5f, 1, -5 + i), workshop)).gameObject;
        Use(machine, "Установить деталь", Add<parts>(machine, "Player", inv, "itm1", Part(1), "itm2", Part(2), "itm3", Part(3)).Install);
        void PartPickup(string name, Vector3 at, UnityAction get, GameObject parent = null)
        {
            GameObject go = Item(name, at, parent);
            // The pickup calls its inventory method and then deactivates itself rather than being
            // destroyed.
            Use(go, "Взять деталь", get, () => go.SetActive(false));
        }
        PartPickup("PartPickup1", new Vector3(2.5f, 1, -5), inv.GetIsi1);
        PartPickup("PartPickup2", new Vector3(10, 1, -5), inv.GetIsi2, workshop);
        PartPickup("PartPickup3", new Vector3(-15, 1, 50), inv.GetIsi3);
    }

    // ---- the screen ----

    static bool Under(GameObject go, string name)
    {
        // Starts at the object itself, so the object named Prefabs counts as under Prefabs.
        for (Transform t = go.transform; t != null; t = t.parent)
            if (t.name == name) return true;
        return false;
    }

    static void Show()
    {
        int scene = SceneManager.GetActiveScene().buildIndex;
        Console.WriteLine($"--- frame {frames}  time {Time.time:F2} s  scene {scene} {SceneNames[scene]}");
        // Includes inactive objects, so hidden items can later be reported as shown.
        List<GameObject> all = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
            .Select(t => t.gameObject).Where(g => !Under(g, "Prefabs")).ToList();
        // When the scene changes, seen is cleared and no change list is printed, because otherwise
        // every object would be listed as created.
        if (scene != shownScene)
        {
            shownScene = scene;
            seen.Clear();
            if (scene == 2)
                foreach (InteractableObject i in Object.FindObjectsByType<InteractableObject>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                    Console.WriteLine($"interactable {i.name} \"{i.InteractionPrompt}\" at {i.transform.position}{(i.gameObject.activeInHierarchy ? "" : " (hidden)")}");
        }
        else Changes(all);
        // Recorded after Changes, so the next print compares against this frame.
        foreach (GameObject g in all) seen[g] = g.activeSelf;
        // Destroyed objects compare equal to null through the overloaded operator. They are
        // removed only here, after Changes has listed them once.
        foreach (GameObject g in seen.Keys.Where(g => g == null).ToList()) seen.Remove(g);

        if (scene == 0) Console.WriteLine("video playing");
        StartOptions menu = Object.FindFirstObjectByType<StartOptions>();
        if (menu != null) Console.WriteLine($"{menu.name}: StartLevel N | OpenSettings | CloseSettings | ExitApp   settings {(menu.SettingsPanel.activeSelf ? "open" : "closed")}");
        if (scene == 2) ShowLevel();
    }

    static void Changes(List<GameObject> all)
    {
        bool New(GameObject g) => !seen.ContainsKey(g);
        var lines = new List<string>
        {
            "created: " + string.Join(", ", all.Where(g => New(g) && (g.transform.parent == null || !New(g.transform.parent.gameObject))).Select(g => g.name)),
            "destroyed: " + string.Join(", ", seen.Keys.Where(g => g == null && (ReferenceEquals(g.transform.parent, null) || g.transform.parent != null)).Select(g => g.name)),
            "shown: " + string.Join(", ", all.Where(g => !New(g) && g.activeSelf && !seen[g]).Select(g => g.name + (g.TryGetComponent(out TMP_Text t) ? $" \"{t.text}\"" : ""))),
            "hidden: " + string.Join(", ", all.Where(g => !New(g) && !g.activeSelf && seen[g]).Select(g => g.name)),
        };
        // Categories with no names are not printed.
        foreach (string l in lines.Where(l => !l.EndsWith(": "))) Console.WriteLine(l);
    }

    static void ShowLevel()
    {
        Inventroy inv = Object.FindFirstObjectByType<Inventroy>();
        var pc = inv.GetComponent<PlayerController>();
        Animator model = inv.GetComponentInChildren<Animator>();
        string triggers = string.Join(" ", new[] { "collect", "pain" }.Where(model.GetBool));
        // Triggers are reset after being read, so the next print only shows triggers fired since
        // this one.
        foreach (string t in new[] { "collect", "pain" }) model.ResetTrigger(t);
        AudioSource steps = pc.footstepAudio;
        Console.WriteLine($"player {inv.transform.position}  speed {pc.HorizontalSpeed:F2}  blend {model.GetFloat(Animator.StringToHash("Blend")):F2}" +
            $"{(pc.IsGrounded ? "  grounded" : "")}{(triggers.Length > 0 ? "  animation: " + triggers : "")}" +
            $"  steps {(steps.isPlaying ? $"playing volume {steps.volume:F2} pitch {steps.pitch:F2}" : "silent")}");

        Camera cam = Camera.main;
        var block = new MaterialPropertyBlock();
        var faded = new List<string>();
        foreach (MeshRenderer r in Object.FindObjectsByType<MeshRenderer>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            r.GetPropertyBlock(block);
            // A renderer with a non-empty property block is one the camera script has written a
            // fade amount to.
            if (!block.isEmpty) faded.Add($"{r.name} {block.GetFloat(Shader.PropertyToID("_WallFadeAmount")):F2}");
        }
        Console.WriteLine($"camera yaw {cam.transform.eulerAngles.y:F1}  fov {cam.fieldOfView:F1}  cursor {Cursor.lockState}" +
            $"  walls faded: {(faded.Count > 0 ? string.Join(", ", faded) : "none")}  blackout {Shader.GetGlobalFloat(Shader.PropertyToID("_ScreenBlackoutAmount")):F2}");

        // Prompt templates are skipped. Of the active instances, the last one found is shown.
        InteractionPromptUI prompt = Object.FindObjectsByType<InteractionPromptUI>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).LastOrDefault(p => !Under(p.gameObject, "Prefabs"));
        Console.WriteLine(prompt == null ? "prompt: none" : $"prompt: \"{prompt.promptLabel.text}\"{(prompt.GetComponent<Animator>().GetBool("Die") ? " (closing)" : "")}");

        Hungry hungry = Object.FindFirstObjectByType<Hungry>(FindObjectsInactive.Include);
        Console.WriteLine($"health {inv.Health}  vignette {Object.FindFirstObjectByType<HealthVignetteUI>().GetComponent<Image>().color.a:F2}" +
            $"  hunger {hungry.Hunger:F1} (bar {hungry.slider.value:F1})  siren {hungry.Siren.volume:F2}  lights " +
            string.Join(", ", hungry.Lights.Concat(hungry.powerfulLights).Select(l => l.GetComponent<Light>()).Select(l => $"{l.name} {(l.enabled ? $"{l.intensity:F1}" : "off")} {l.color}")));

        // Footsteps and the siren are left out because they are already printed on the player and
        // health lines.
        Console.WriteLine("sounds: " + string.Join(", ", Object.FindObjectsByType<AudioSource>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
            .Where(a => a.isPlaying && a != steps && a != hungry.Siren).Select(a => $"{a.name} {a.volume:F2}")));

        EnemySpawner spawner = Object.FindFirstObjectByType<EnemySpawner>();
        EnemyAI guard = spawner.CurrentEnemy;
        Console.WriteLine((guard == null ? "guard: none" :
            $"guard {guard.transform.position}  speed {guard.GetComponent<UnityEngine.AI.NavMeshAgent>().speed:F2}  state {Host.Get(guard, "currentState")}" +
            $"  hunt {(guard.IsOmniscientHunt ? "on" : "off")}") + $"  route {spawner.CurrentTrajectoryNumber}  particles " +
            string.Join(", ", Object.FindObjectsByType<ParticleSystem>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Select(p => $"{p.name} {p.particleCount}")) +
            $"  player {(RestrictedZone.IsPlayerProtected ? "protected" : "exposed")}");

        CombinationLock codeLock = Object.FindFirstObjectByType<CombinationLock>();
        // Gives the 1-based wheel whose text has the selected colour, or 0 if none matches, since
        // FindIndex returns -1.
        int selected = Array.FindIndex(codeLock.wheelTexts, t => t.color.Equals(codeLock.selectedWheelColor)) + 1;
        Console.WriteLine($"lock {(codeLock.IsLockOpen ? $"open {string.Join(" ", codeLock.wheelTexts.Select(t => t.text))} wheel {selected}" : "closed")}" +
            $"{(codeLock.IsSolved ? "  solved" : "")}  items: {(inv.HasRashodnik ? "supply " : "")}{(inv.HasBatareya ? "battery " : "")}{(inv.Hasplyonka ? "film " : "")}{(inv.isi1 ? "part1 " : "")}{(inv.isi2 ? "part2 " : "")}{(inv.isi3 ? "part3" : "")}");

        // Found even while the workshop is inactive, so the parts line is printed from the start
        // of the level.
        parts machine = Object.FindFirstObjectByType<parts>(FindObjectsInactive.Include);
        Console.WriteLine("parts: " + string.Join(", ", new[] { machine.itm1, machine.itm2, machine.itm3 }.Select(i => $"{i.name} {i.GetComponent<Renderer>().material.color}")));
    }
}
