/*
 * Tests pickups and the objects that use them through Inventroy. Pickups run sound, hide and take
 * listeners, batareyke fills slots and hides gates, and Damage and Heal have limits. The
 * crazyPlyonka projector and the parts machine are checked too. Every test builds a scene through
 * Level, which also stores its player in a shared static. Scene loads are read from World.Scene
 * after a short run.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ItemTests
{
    /// <summary>
    /// Level reassigns this on every build. Tests in the assembly run one at a time, so each test
    /// reads its own player.
    /// </summary>
    static Inventroy player;

    /// <summary>
    /// more runs inside the build once the player exists, so the objects it creates can be wired to
    /// it.
    /// </summary>
    static void Level(System.Action more = null) => World.Build(() => { player = World.Player(); more?.Invoke(); });

    // A pickup under a room, with its listeners in the scene's order: sound, hide, take.
    static InteractableObject Pickup(string name, GameObject room, GameObject sound, System.Func<audioboom, DestroyObject, UnityEngine.Events.UnityAction[]> calls)
    {
        // The calls factory receives this pickup's own audioboom and DestroyObject, so every
        // listener acts on components of the same object.
        GameObject go = World.Make(name, Vector3.zero, room);
        var boom = go.Add<audioboom>("AudeioS", sound, "player", player);
        var hide = go.Add<DestroyObject>("player", player);
        return go.Add<InteractableObject>("onInteract", World.Calls(calls(boom, hide)));
    }

    /// <summary>
    /// Counts spawned sound objects by their audioboom12 component, including inactive ones.
    /// </summary>
    static int Sounds(GameObject room) => room.GetComponentsInChildren<audioboom12>(true).Length;

    [Fact]
    public void PickupsShowIconsHideThemselvesAnimateAndSound()
    {
        GameObject room = null;
        InteractableObject supply = null, supply2 = null, battery = null, film = null;
        Level(() =>
        {
            GameObject sound = World.Make("Sound", parent: World.Make("Prefabs", active: false));
            sound.Add<AudioSource>("clip", World.Clip(1f));
            sound.Add<audioboom12>();
            room = World.Make("Room");
            supply = Pickup("Supply", room, sound, (b, h) => new UnityEngine.Events.UnityAction[] { b.doSound, h.DestroyRashodnik, player.GetRashodnik });
            supply2 = Pickup("Supply2", room, sound, (b, h) => new UnityEngine.Events.UnityAction[] { b.doSound, h.DestroyRashodnik, player.GetRashodnik });
            battery = Pickup("Battery", room, sound, (b, h) => new UnityEngine.Events.UnityAction[] { b.BatdoSound, h.DestroyBatareyka, player.GetBatareya });
            film = Pickup("Film", room, sound, (b, h) => new UnityEngine.Events.UnityAction[] { player.GetPlyonka });
        });

        // The first supply sets the held flag and shows its icon, hides the pickup and triggers
        // collect. It also spawns a playing Sound(Clone) from the inactive prefab. Once its
        // one-second clip has had 1.05 s, the clone is gone.
        supply.Interact(player.gameObject);
        Assert.True(player.HasRashodnik && player.RashodnikIcon.activeSelf);
        Assert.False(supply.gameObject.activeSelf);
        Assert.True(player.Model().GetBool("collect"));
        Assert.True(room.GetComponentsInChildren<AudioSource>(false).Single(s => s.name == "Sound(Clone)").isPlaying);
        World.Run(1.05f);
        Assert.Equal(0, Sounds(room));

        // collect is reset by hand so the next check sees only supply2's effect. With a Rashodnik
        // already held, supply2 stays visible, spawns no sound and triggers nothing.
        player.Model().ResetTrigger("collect");
        supply2.Interact(player.gameObject);
        Assert.True(supply2.gameObject.activeSelf);
        Assert.Equal(0, Sounds(room));
        Assert.False(player.Model().GetBool("collect"));

        // The battery's listeners use BatdoSound and DestroyBatareyka. The film has only
        // GetPlyonka, so the single spawned sound comes from the battery.
        battery.Interact(player.gameObject);
        film.Interact(player.gameObject);
        Assert.True(player.HasBatareya && player.BatareyaIcon.activeSelf && !battery.gameObject.activeSelf);
        Assert.True(player.Hasplyonka && player.PlyonkaIcon.activeSelf);
        Assert.Equal(1, Sounds(room));

        // Each Use call clears its flag and hides its icon.
        player.UseRashodnik();
        player.UseBatareya();
        player.UsePlyonka();
        Assert.False(player.RashodnikIcon.activeSelf || player.BatareyaIcon.activeSelf || player.PlyonkaIcon.activeSelf);
        Assert.False(player.HasRashodnik || player.HasBatareya || player.Hasplyonka);
    }

    [Fact]
    public void BatterySlotsOpenTheGatesThenFinishTheLevel()
    {
        batareyke box = null;
        Level(() => box = World.Make("Box").Add<batareyke>("player", player,
            "Slots", new[] { World.Make("S1", active: false), World.Make("S2", active: false), World.Make("S3", active: false) },
            "Vorota", new[] { World.Make("G1"), World.Make("G2"), World.Make("G3"), World.Make("G4") },
            "VorotaGromk", World.Make("GateSound").Add<AudioSource>("clip", World.Clip(2f), "playOnAwake", false)));

        // Insert without a battery held changes nothing. With one held, it shows the first slot,
        // sets firs, plays the gate sound, hides all four gates and uses up the battery.
        box.Insert();
        Assert.False(box.firs || box.Slots[0].activeSelf);
        player.GetBatareya();
        box.Insert();
        Assert.True(box.Slots[0].activeSelf && box.firs && box.VorotaGromk.isPlaying);
        Assert.All(box.Vorota, g => Assert.False(g.activeSelf));
        Assert.False(player.HasBatareya || player.BatareyaIcon.activeSelf);

        // The third filled slot loads scene 4 after a short run.
        player.GetBatareya();
        box.Insert();
        player.GetBatareya();
        box.Insert();
        Assert.True(box.Slots[2].activeSelf);
        World.Run(0.02f);
        Assert.Equal(4, World.Scene);
    }

    [Fact]
    public void DamageHurtsThenKillsAndHealStopsAtThree()
    {
        Level();
        // Health starts at 3. Damage lowers it to 2 with the pain trigger and a sound on the
        // player's AudioSource. Two Heals stop at 3, and Damage at 1 reaches 0 and loads scene 3.
        player.Damage();
        Assert.Equal(2, player.Health);
        Assert.True(player.Model().GetBool("pain") && player.GetComponent<AudioSource>().isPlaying);
        player.Heal();
        player.Heal();
        Assert.Equal(3, player.Health);
        player.Health = 1;
        player.Damage();
        Assert.Equal(0, player.Health);
        World.Run(0.02f);
        Assert.Equal(3, World.Scene);
    }

    [Fact]
    public void ProjectorShowsItsPictureOnlyWithTheFilm()
    {
        crazyPlyonka projector = null;
        Level(() => projector = World.Make("Projector").Add<crazyPlyonka>("player", player,
            "Lightse", World.Make("Light", active: false), "Text", World.Make("Text", active: false), "plonk", World.Make("Plonk", active: false)));
        // Without the film, TurnOn leaves the light, text and plonk hidden.
        projector.TurnOn();
        Assert.False(projector.Lightse.activeSelf || projector.Text.activeSelf || projector.plonk.activeSelf);
        player.GetPlyonka();
        projector.TurnOn();
        Assert.True(projector.Lightse.activeSelf && projector.Text.activeSelf && projector.plonk.activeSelf);
    }

    [Fact]
    public void EachInstallFitsOneHeldPartAndTheThirdFinishesTheLevel()
    {
        parts machine = null;
        InteractableObject[] pickups = null;
        Level(() =>
        {
            machine = World.Make("Machine").Add<parts>("Player", player,
                "itm1", World.Solid("I1", Vector3.zero, Vector3.one), "itm2", World.Solid("I2", Vector3.zero, Vector3.one), "itm3", World.Solid("I3", Vector3.zero, Vector3.one));
            pickups = new UnityEngine.Events.UnityAction[] { player.GetIsi1, player.GetIsi2, player.GetIsi3 }
                .Select(get => World.Make("Part").Add<InteractableObject>("onInteract", World.Calls(get))).ToArray();
        });
        // All three parts are taken first. The scene stays 2 before each Install, and each call
        // turns the next item green (0,1,0). After the third, the held parts are cleared and scene
        // 4 loads.
        foreach (InteractableObject pickup in pickups) pickup.Interact(player.gameObject);
        Assert.True(player.isi1 && player.isi2 && player.isi3);
        foreach (GameObject item in new[] { machine.itm1, machine.itm2, machine.itm3 })
        {
            Assert.Equal(2, World.Scene);
            machine.Install();
            Assert.Equal(new Color(0f, 1f, 0f), item.GetComponent<Renderer>().material.color);
            World.Run(0.02f);
        }
        Assert.False(player.isi1 || player.isi2 || player.isi3);
        Assert.Equal(4, World.Scene);
    }
}
