/*
 * Exercises PlayerController, ThirdPersonCamera and CameraWallCutout on a 200×200 floor. The
 * checks cover speed, the Blend animator value and footstep audio for each gait, and camera
 * follow, turning and cursor lock. They also cover view transitions with their clamps, field of
 * view per gait, and the wall fade and blackout shader values.
 */
using UnityEngine;
using Xunit;

public class PlayerTests
{
    static Inventroy player;

    /// <summary>
    /// height is the player's starting y above the floor; more runs once the player exists.
    /// </summary>
    static void Level(System.Action more, float height = 0f) => World.Build(() =>
    {
        World.Solid("Floor", new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200));
        player = World.Player(new Vector3(0, height, 0));
        more();
    });

    [Fact]
    public void WalksSprintsAndSlowsAlongTheCameraWithBlendAndFootsteps()
    {
        // A camera yaw of 90° makes forward +x, so w moves the player along x. Starting 1 above
        // the floor, the player should be grounded at y 0 within a second.
        Level(() => World.Camera(new Vector3(0, 3, 0), 90f), 1f);
        var pc = player.GetComponent<PlayerController>();
        AudioSource steps = player.GetComponent<AudioSource>();
        float Blend() => player.Model().GetFloat(Animator.StringToHash("Blend"));

        World.Run(1f);
        Assert.True(pc.IsGrounded);
        Assert.Equal(0f, player.transform.position.y, 2);
        Assert.False(steps.isPlaying);

        World.Run(0.1f, "w");
        Assert.True(steps.isPlaying);
        // Expected gait values: walking gives 6 with Blend 2/3, volume 0.8 and pitch 1. Sprinting
        // gives 10, Blend 1 and pitch 1.35. Holding ctrl with shift slows rather than sprints,
        // giving 3, Blend 1/3 and pitch 0.75.
        World.Run(1f, "w");
        Assert.Equal(6f, pc.Velocity.x, 2);
        Assert.Equal(0f, pc.Velocity.z, 2);
        Assert.True(pc.IsGrounded && player.transform.position.x > 5f);
        Assert.Equal(2f / 3f, Blend(), 2);
        Assert.Equal(0.8f, steps.volume, 3);
        Assert.Equal(1f, steps.pitch, 0.04f);

        World.Run(1f, "w", "leftShift");
        Assert.Equal(10f, pc.HorizontalSpeed, 2);
        Assert.Equal(1f, Blend(), 2);
        Assert.Equal(1.35f, steps.pitch, 0.04f);

        World.Run(1f, "w", "leftShift", "leftCtrl");
        Assert.True(pc.IsSlowingDown && !pc.IsSprinting);
        Assert.Equal(3f, pc.HorizontalSpeed, 2);
        Assert.Equal(1f / 3f, Blend(), 2);
        Assert.Equal(0.75f, steps.pitch, 0.04f);

        // Without input the footsteps fade instead of cutting off: still playing but quieter at
        // 0.3 s, stopped by 0.8 s, with Blend back at 0.
        World.Run(0.3f);
        Assert.True(steps.isPlaying && steps.volume < 0.8f);
        World.Run(0.5f);
        Assert.False(steps.isPlaying);
        Assert.Equal(0f, Blend(), 2);
    }

    [Fact]
    public void CameraFollowsTurnsWithMouseAndStickLocksCursorAndWidensWhenSprinting()
    {
        ThirdPersonCamera view = null;
        Level(() => view = World.Camera(Vector3.zero).Add<ThirdPersonCamera>());
        Transform cam = view.transform;
        World.Run(0.5f);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        // Following the player at the origin, the camera settles at (0, 3.55, -5.64). The check
        // compares Vector3's two-decimal string form.
        Assert.Equal("(0.00, 3.55, -5.64)", cam.position.ToString());

        // One frame of mouse x 100 turns the yaw 12°. After escape unlocks the cursor, mouse
        // movement no longer turns it, but the right stick at full x for 0.5 s adds 80°, reaching
        // 92. SetMouse with true then relocks the cursor.
        Host.SetMouse(new Vector2(100, 0), false);
        World.Run(Host.FrameTime);
        Host.SetMouse(Vector2.zero, false);
        Assert.Equal(12f, cam.eulerAngles.y, 2);

        World.Tap("escape");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Host.SetMouse(new Vector2(100, 0), false);
        World.Run(Host.FrameTime);
        Host.SetMouse(Vector2.zero, false);
        Assert.Equal(12f, cam.eulerAngles.y, 2);
        Host.SetSticks(Vector2.zero, new Vector2(1, 0));
        World.Run(0.5f);
        Host.SetSticks(Vector2.zero, Vector2.zero);
        Assert.Equal(92f, cam.eulerAngles.y, 1);
        Host.SetMouse(Vector2.zero, true);
        World.Run(Host.FrameTime);
        Host.SetMouse(Vector2.zero, false);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        // The transition's targets are clamped to lookAngle 85 and distance 0.5, and the camera
        // eases there over a second instead of jumping. Distance is measured from the point 2
        // above the player. Later set calls clamp too: -60 becomes -45 and 0.1 stays at 0.5.
        view.TransitionToView(2f, 100f, 0.1f, 0.2f);
        Assert.Equal(85f, view.lookAngle);
        Assert.Equal(0.5f, view.distance);
        World.Run(Host.FrameTime);
        Assert.True(cam.eulerAngles.x < 80f);
        World.Run(1f);
        Assert.Equal(85f, cam.eulerAngles.x, 1);
        Assert.Equal(0.5f, Vector3.Distance(cam.position, player.transform.position + Vector3.up * 2f), 2);
        view.SetLookAngle(-60f);
        view.SetDistance(0.1f);
        Assert.Equal(-45f, view.lookAngle);
        Assert.Equal(0.5f, view.distance);

        Camera lens = cam.GetComponent<Camera>();
        // Field of view widens to 72 while sprinting, narrows to 54 while slowing and returns to
        // 60 with no input.
        World.Run(1.5f, "w", "leftShift");
        Assert.Equal(72f, lens.fieldOfView, 0);
        World.Run(1.5f, "w", "leftCtrl");
        Assert.Equal(54f, lens.fieldOfView, 0);
        World.Run(1.5f);
        Assert.Equal(60f, lens.fieldOfView, 0);
    }

    [Fact]
    public void WallBetweenCameraAndPlayerFadesAndClears()
    {
        GameObject wall = null;
        Level(() =>
        {
            player.gameObject.Add<MeshRenderer>();
            World.Camera(new Vector3(0, 2.5f, -6)).Add<CameraWallCutout>();
            wall = World.Solid("Wall", new Vector3(0, 1.5f, -3), new Vector3(4, 4, 0.2f));
        });
        var block = new MaterialPropertyBlock();
        int fade = Shader.PropertyToID("_WallFadeAmount"), blackout = Shader.PropertyToID("_ScreenBlackoutAmount");

        // With the wall between camera and player, the wall fade and global blackout reach 0.5
        // after five frames and 1 after 0.5 s more. The cutout position carries the player raised
        // to y 1.1, and the player's own renderer gets no property block.
        World.Run(5 * Host.FrameTime);
        wall.GetComponent<Renderer>().GetPropertyBlock(block);
        Assert.Equal(0.5f, block.GetFloat(fade), 3);
        Assert.Equal(0.5f, Shader.GetGlobalFloat(blackout), 3);
        Assert.Equal(1.1f, Shader.GetGlobalVector(Shader.PropertyToID("_CutoutPlayerWorldPos")).y, 3);
        World.Run(0.5f);
        wall.GetComponent<Renderer>().GetPropertyBlock(block);
        Assert.Equal(1f, block.GetFloat(fade));
        Assert.Equal(1f, Shader.GetGlobalFloat(blackout));
        player.GetComponent<Renderer>().GetPropertyBlock(block);
        Assert.True(block.isEmpty);

        // Moved out of the line of sight, the wall fades back to 0.5 within five frames. Its block
        // is then cleared and the blackout returns to 0.
        wall.transform.position = new Vector3(10, 1.5f, -3);
        World.Run(5 * Host.FrameTime);
        wall.GetComponent<Renderer>().GetPropertyBlock(block);
        Assert.Equal(0.5f, block.GetFloat(fade), 3);
        World.Run(0.5f);
        wall.GetComponent<Renderer>().GetPropertyBlock(block);
        Assert.True(block.isEmpty);
        Assert.Equal(0f, Shader.GetGlobalFloat(blackout));
    }
}
