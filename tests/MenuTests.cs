/*
 * Checks that ToMain keeps the build's scene 2 for 14 s and moves to scene 1 within 0.2 s more.
 * Also checks that StartOptions toggles its settings panel, asks Host to quit, and loads the build
 * index it is given.
 */
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void IntroLeadsToTheMenuAfterItsVideo()
    {
        World.Build(() => World.Make("Intro").Add<ToMain>("player", World.Make("Video").Add<UnityEngine.Video.VideoPlayer>()));
        World.Run(14f);
        Assert.Equal(2, World.Scene);
        World.Run(0.2f);
        Assert.Equal(1, World.Scene);
    }

    [Fact]
    public void MenuStartsALevelOpensAndClosesSettingsAndExits()
    {
        StartOptions menu = null;
        World.Build(() => menu = World.Make("Menu").Add<StartOptions>("SettingsPanel", World.Make("Settings", active: false)));
        menu.OpenSettings();
        Assert.True(menu.SettingsPanel.activeSelf);
        menu.CloseSettings();
        Assert.False(menu.SettingsPanel.activeSelf);
        menu.ExitApp();
        Assert.True(Host.QuitRequested);
        menu.StartLevel(4);
        World.Run(0.02f);
        Assert.Equal(4, World.Scene);
    }
}
