/*
 * Tests how PlayerInteractor chooses a layer-8 target in the camera's view and how CanvasPromptUI
 * spawns and retires InteractionPromptUI prompts for it. Tapping e fires the target's onInteract
 * with the user. The CombinationLock panel is checked for wheel input and for handing control back
 * and forth, and the doors teleport is checked against RestrictedZone. Each test builds its own
 * scene and advances whole frames through World.Run or World.Tap before asserting.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class InteractionTests
{
    /// <summary>
    /// The item is put on layer 8, the layer in the mask the first test gives the interactor, and
    /// gets a 0.3-radius trigger sphere. A null onInteract becomes an empty event, so the field is
    /// always set.
    /// </summary>
    static InteractableObject Item(string name, Vector3 position, string prompt, UnityEvent<GameObject> onInteract = null)
    {
        GameObject go = World.Make(name, position);
        go.layer = 8;
        go.Add<SphereCollider>("isTrigger", true, "radius", 0.3f);
        return go.Add<InteractableObject>("promptText", prompt, "onInteract", onInteract ?? new UnityEvent<GameObject>());
    }

    // The canvas with its prompt spawner and the prompt prefab: CanvasGroup, an Animator with Die, and a label.
    static GameObject Canvas()
    {
        GameObject canvas = World.Make("Canvas");
        // The prompt template sits under an inactive holder so its own scripts never wake.
        // CanvasPromptUI receives it through its prefab field.
        GameObject prompt = World.Make("Prompt", parent: World.Make("Prefabs", active: false));
        prompt.AddComponent<RectTransform>();
        prompt.Add<CanvasGroup>();
        prompt.Add<Animator>("runtimeAnimatorController", new RuntimeAnimatorController());
        prompt.Add<InteractionPromptUI>("promptLabel", World.Make("Label", parent: prompt).Add<TextMeshProUGUI>());
        World.Make("Prompts", parent: canvas).Add<CanvasPromptUI>("prefab", prompt);
        return canvas;
    }

    [Fact]
    public void BestInteractableInViewGetsThePromptAndInteractFiresIt()
    {
        GameObject canvas = null, user = null, used = null;
        InteractableObject near = null, far = null;
        World.Build(() =>
        {
            // The camera at (0,2,-2) faces +z. Near is straight ahead, Far is off to the side at x
            // 1.8, and Side lies behind the camera at z -1.2. Side's prompt text never appears in
            // the assertions.
            World.Camera(new Vector3(0, 2, -2));
            canvas = Canvas();
            user = World.Make("Player");
            user.Add<PlayerInteractor>("interactableLayer", (LayerMask)(1 << 8));
            near = Item("Near", new Vector3(0, 1, 1.5f), "Взять");
            var onFar = new UnityEvent<GameObject>();
            onFar.AddListener(g => used = g);
            far = Item("Far", new Vector3(1.8f, 1, 1.2f), "Открыть", onFar);
            Item("Side", new Vector3(-2, 1, -1.2f), "Сбоку");
        });
        InteractionPromptUI[] Prompts() => canvas.GetComponentsInChildren<InteractionPromptUI>(true);

        // After one frame exactly one prompt exists, showing Near's text and targeting Near.
        World.Run(Host.FrameTime);
        Assert.Equal("Взять", Prompts().Single().promptLabel.text);
        Assert.Same(near, Prompts().Single().currentTarget);

        // Disabling Near moves the single prompt over to Far. Tapping e then invokes Far's
        // onInteract with the player object as its argument.
        near.gameObject.SetActive(false);
        World.Run(Host.FrameTime);
        Assert.Equal("Открыть", Prompts().Single().promptLabel.text);
        World.Tap("e");
        Assert.Same(user, used);

        // With no target left, the prompt's Animator gets Die set. Bringing Near back 0.2 s later
        // leaves a single prompt, which ends up showing Near's text.
        far.gameObject.SetActive(false);
        World.Run(Host.FrameTime);
        Assert.True(Prompts().Single().GetComponent<Animator>().GetBool("Die"));
        World.Run(0.2f);
        near.gameObject.SetActive(true);
        World.Run(0.5f);
        Assert.Equal("Взять", Prompts().Single().promptLabel.text);

        // When nothing comes back, the dying prompt still exists 0.45 s after Die and is gone by
        // 0.55 s.
        near.gameObject.SetActive(false);
        World.Run(Host.FrameTime);
        Assert.True(Prompts().Single().GetComponent<Animator>().GetBool("Die"));
        World.Run(0.45f);
        Assert.Single(Prompts());
        World.Run(0.1f);
        Assert.Empty(Prompts());
    }

    [Fact]
    public void MissingActionMapThrowsAsTheInteractorAsks()
    {
        // Captures console output while the scene builds. An action map name missing from the
        // input asset is expected to show up as an ArgumentException in that text.
        string log = World.Log(() => World.Build(() => World.Make("Player").Add<PlayerInteractor>("actionMapName", "Nope")));
        Assert.Contains("ArgumentException: Cannot find action map 'Nope'", log);
    }

    [Fact]
    public void LockTakesControlTurnsWheelsAndSolvesWith961()
    {
        CombinationLock lockUI = null;
        codeResult result = null;
        int failed = 0;
        Inventroy player = null;
        World.Build(() =>
        {
            World.Solid("Floor", new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20));
            player = World.Player();
            player.gameObject.Add<PlayerInteractor>();
            World.Camera(Vector3.zero).Add<ThirdPersonCamera>();
            result = World.Make("Result").Add<codeResult>("Chain", World.Make("Chain"), "fakeBat", World.Make("Fake"), "RealBat", World.Make("Real", active: false));
            var solved = new UnityEvent();
            solved.AddListener(result.Succ);
            var wrong = new UnityEvent();
            wrong.AddListener(() => failed++);
            GameObject panel = World.Make("LockPanel");
            lockUI = World.Make("Lock").Add<CombinationLock>("lockPanelUI", panel, "onCodeSolved", solved, "onCodeFailed", wrong,
                "wheelTexts", Enumerable.Range(0, 3).Select(i => World.Make("Digit", parent: panel).Add<TextMeshProUGUI>()).ToArray<TMP_Text>(),
                "wheelBackgrounds", Enumerable.Range(0, 3).Select(i => World.Make("Wheel", parent: panel).Add<Image>()).ToArray<Graphic>(),
                "additionalScriptsToDisable", new MonoBehaviour[] { player.GetComponent<PlayerInteractor>() });
        });
        // These are the behaviours the lock takes over: movement, the camera and the interactor.
        // The interactor is also named in additionalScriptsToDisable.
        MonoBehaviour[] control = { player.GetComponent<PlayerController>(), Object.FindFirstObjectByType<ThirdPersonCamera>(), player.GetComponent<PlayerInteractor>() };
        World.Run(Host.FrameTime);
        Assert.False(lockUI.lockPanelUI.activeSelf);

        // Opening the lock shows the panel, disables every listed control and shows each wheel's
        // digit in brackets, starting at [0]. Escape closes it and re-enables them.
        lockUI.OpenLock();
        Assert.True(lockUI.lockPanelUI.activeSelf && lockUI.IsLockOpen);
        Assert.All(control, c => Assert.False(c.enabled));
        Assert.Equal("[0]", lockUI.wheelTexts[0].text);
        World.Tap("escape");
        Assert.False(lockUI.lockPanelUI.activeSelf || lockUI.IsLockOpen);
        Assert.All(control, c => Assert.True(c.enabled));

        lockUI.OpenLock();
        // Enter on 000 counts one failure. Then down on wheel 0 wraps 0 to 9, right selects wheel
        // 1, six ups make it 6, and two lefts pass wheel 0 and wrap to wheel 2. The final up makes
        // that wheel 1, giving 9-6-1 with wheel 2 shown in the selected colour.
        World.Tap("enter");
        Assert.Equal(1, failed);
        foreach (string key in new[] { "downArrow", "rightArrow", "upArrow", "upArrow", "upArrow", "upArrow", "upArrow", "upArrow", "leftArrow", "leftArrow", "upArrow" })
            World.Tap(key);
        Assert.Equal(new[] { "[9]", "[6]", "[1]" }, lockUI.wheelTexts.Select(t => t.text));
        Assert.Equal(lockUI.selectedWheelColor, lockUI.wheelBackgrounds[2].color);
        Assert.Equal(lockUI.normalWheelColor, lockUI.wheelTexts[0].color);
        // Solving hides the panel and returns control. Through codeResult.Succ it also shows
        // RealBat and hides Chain and fakeBat. Once the lock is solved, OpenLock no longer opens
        // it.
        World.Tap("enter");
        Assert.True(lockUI.IsSolved && !lockUI.IsLockOpen && !lockUI.lockPanelUI.activeSelf);
        Assert.All(control, c => Assert.True(c.enabled));
        Assert.True(result.RealBat.activeSelf && !result.Chain.activeSelf && !result.fakeBat.activeSelf);
        lockUI.OpenLock();
        Assert.False(lockUI.IsLockOpen || lockUI.lockPanelUI.activeSelf);
    }

    [Fact]
    public void DoorTakesThePlayerToTheFarSideAndShowsItsInteractibles()
    {
        doors door = null;
        Inventroy player = null;
        World.Build(() =>
        {
            player = World.Player();
            // The player starts inside a 4×4×4 RestrictedZone, so it is protected after the first
            // frame. EnterD moves it to way2 at z 5, outside the zone, and takes on way2's 180°
            // yaw with the CharacterController left enabled. A second EnterD returns it to way1.
            World.Solid("Zone", Vector3.zero, new Vector3(4, 4, 4)).Add<RestrictedZone>();
            door = World.Make("Door").Add<doors>("player", player.gameObject, "way1", World.Make("Way1", new Vector3(0, 0, -2)).transform,
                "way2", World.Make("Way2", new Vector3(0, 0, 5)).transform, "interactibles", World.Make("Beyond", active: false));
            door.way2.rotation = Quaternion.Euler(0, 180, 0);
        });
        World.Run(Host.FrameTime);
        Assert.True(RestrictedZone.IsPlayerProtected);
        door.EnterD();
        Assert.Equal(door.way2.position, player.transform.position);
        Assert.Equal(180f, player.transform.eulerAngles.y, 2);
        Assert.True(player.GetComponent<CharacterController>().enabled);
        Assert.False(RestrictedZone.IsPlayerProtected);
        door.EnterD();
        Assert.Equal(door.way1.position, player.transform.position);
        door.OpenUp();
        Assert.True(door.interactibles.activeSelf);
        door.CloseDown();
        Assert.False(door.interactibles.activeSelf);
    }
}
