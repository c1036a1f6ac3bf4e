/*
 * Runs the Hungry and HealthVignetteUI scripts through scripted frames in scenes built by
 * World.Build. It checks what each one shows: hunger and slider values, lamp intensity and colour,
 * siren volume, the spawner's hunt state, and the vignette's alpha and texture. Hunger holds at
 * its start value until the battery box's firs flag is set, then drains to zero, where the spawned
 * enemy starts an omniscient hunt. Feed restores it only while the player holds a Rashodnik.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HungerTests
{
    [Fact]
    public void HungerDrainsAfterTheFirstBatteryThenHuntsUntilFed()
    {
        Hungry hunger = null;
        Inventroy player = null;
        EnemySpawner spawner = null;
        World.Build(() =>
        {
            World.Solid("Floor", new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20));
            player = World.Player();
            spawner = World.Make("Spawner", new Vector3(30, 0, 0)).Add<EnemySpawner>("enemyPrefab", World.GuardPrefab());
            // Fields are assigned by name in name/value pairs, as the Inspector would. The lamp
            // objects get their Light components only after this call.
            hunger = World.Make("Feeder").Add<Hungry>("player", player.gameObject, "Temp", 100f, "AngryMode", spawner,
                "slider", World.Make("Slider").Add<Slider>(), "bata", World.Make("Box").Add<batareyke>(),
                "Siren", World.Make("Siren").Add<AudioSource>("clip", World.Clip(3f)),
                "Lights", new[] { World.Make("Lamp", new Vector3(0, 3, 0)) }, "powerfulLights", new[] { World.Make("Flood", new Vector3(0, 3, 30)) });
            foreach (GameObject lamp in hunger.Lights) lamp.Add<Light>();
            hunger.powerfulLights[0].Add<Light>();
        });
        Light lamp = hunger.Lights[0].GetComponent<Light>(), flood = hunger.powerfulLights[0].GetComponent<Light>();

        World.Run(1f);
        Assert.Equal(100f, hunger.Hunger);
        Assert.Equal(21.1f * 15f / 16f, lamp.intensity, 3);
        Assert.True(lamp.enabled);
        Assert.False(flood.enabled);
        Assert.True(hunger.Siren.isPlaying && hunger.Siren.loop);
        Assert.Equal(0f, hunger.Siren.volume);

        // Setting firs starts the drain. One second later hunger is 90, so it falls about 10 per
        // second. After 7.6 s more the siren is at its quiet volume. After 1.5 s more, 10.1 s of
        // draining in all, hunger would pass zero, and it is expected held at 0.
        hunger.bata.firs = true;
        World.Run(1f);
        Assert.Equal(90f, hunger.Hunger, 3);
        Assert.Equal(hunger.Hunger, hunger.slider.value);
        World.Run(7.6f);
        Assert.Equal(hunger.sirenQuietVolume, hunger.Siren.volume);
        World.Run(1.5f);
        Assert.Equal(0f, hunger.Hunger);
        Assert.Equal(hunger.sirenZeroVolume, hunger.Siren.volume);
        Assert.True(spawner.CurrentEnemy.IsOmniscientHunt);
        // The lamps turn red a quarter second after hunger reaches zero, not on the same frame.
        Assert.NotEqual(Color.red, lamp.color);
        World.Run(0.25f);
        Assert.Equal(Color.red, lamp.color);
        Assert.Equal(Color.red, flood.color);

        // The first Feed comes while no Rashodnik is held and leaves hunger at 0. After
        // GetRashodnik, Feed restores 100, uses up the item, ends the hunt and mutes the siren.
        hunger.Feed();
        Assert.Equal(0f, hunger.Hunger);
        player.GetRashodnik();
        hunger.Feed();
        Assert.Equal(100f, hunger.Hunger);
        Assert.Equal(100f, hunger.slider.value);
        Assert.False(player.HasRashodnik || spawner.CurrentEnemy.IsOmniscientHunt);
        Assert.Equal(0f, hunger.Siren.volume);
        World.Run(0.25f);
        Assert.Equal(Color.white, lamp.color);
    }

    [Fact]
    public void VignetteStartsAtTheHealthsAlphaAndEasesToTheNext()
    {
        Image image = null;
        Inventroy player = null;
        World.Build(() =>
        {
            player = World.Player();
            player.Health = 2;
            image = World.Make("Vignette").Add<HealthVignetteUI>().GetComponent<Image>();
        });
        // With Health already 2 before the first frame, alpha starts at 0.25 rather than easing in
        // from zero. The generated sprite is transparent at pixel (128,128) and opaque at the
        // corner.
        World.Run(Host.FrameTime);
        Assert.Equal(0.25f, image.color.a);
        Assert.Equal(0.8f, image.color.r);
        Assert.False(image.raycastTarget);
        Assert.Equal(0f, image.sprite.texture.GetPixel(128, 128).a);
        Assert.Equal(1f, image.sprite.texture.GetPixel(0, 0).a);

        player.Damage();
        World.Run(Host.FrameTime);
        // After Damage, alpha rises linearly by FrameTime/0.35 per frame and settles at 0.65
        // within half a second. Two Heals bring it back down to 0.
        Assert.Equal(0.25f + Host.FrameTime / 0.35f, image.color.a, 4);
        World.Run(0.5f);
        Assert.Equal(0.65f, image.color.a);
        player.Heal();
        player.Heal();
        World.Run(1f);
        Assert.Equal(0f, image.color.a);
    }
}
