/*
 * Keeps the player visible behind walls by feeding cutout and fade values to shaders, both as
 * global properties and as per-renderer property blocks. Each LateUpdate finds the player's center
 * and viewport position, then sphere-casts from the camera toward that point to collect
 * obstructing renderers. A screen blackout value eases toward 1 while anything blocks the view and
 * toward 0 otherwise, and the shape, dither and position data are pushed afterwards. Obstructing
 * renderers enter a fade table at 0, ease up while still hit and ease down once clear. When fully
 * faded they are dropped and their property block is cleared.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// DefaultExecutionOrder(50) makes this LateUpdate run after scripts left at the default order 0,
/// so scripts at that order have already moved the target this frame.
/// </summary>
[DefaultExecutionOrder(50)]
public class CameraWallCutout : MonoBehaviour
{
    [Header("Target")]
    public Transform target;
    public float targetHeightOffset = 1.1f;

    [Header("Window Dimensions & Shape (Controls Both Wall & Overlay)")]
    [Range(0.02f, 1.5f)] public float width = 0.22f;
    [Range(0.02f, 1.5f)] public float height = 0.35f;
    [Range(0f, 1f)] public float cornerRoundness = 0.35f;
    [Range(0.005f, 0.4f)] public float edgeSoftness = 0.08f;
    public Vector2 screenOffset = Vector2.zero;

    /// <summary>
    /// Cast to float and sent in the z component of the dither vector, so BayerGrid arrives as 0
    /// and SmoothGradientNoise as 1; reordering the members changes what shaders receive.
    /// </summary>
    public enum DitherPatternMode { BayerGrid, SmoothGradientNoise }
    [Header("Dither & Anti-Flicker")]
    public DitherPatternMode patternMode = DitherPatternMode.SmoothGradientNoise;
    public bool lockPatternToPlayer = true;
    [Range(1f, 6f)] public float ditherDotScale = 1.25f;

    [Header("Wall Material Overrides")]
    [Range(0f, 1f)] public float centerCutoutStrength = 1f;
    [Range(0f, 1f)] public float darkenObstructingWall = 1f;

    [Header("Obstruction & Blackout Fade")]
    public LayerMask obstructionLayers = ~0;
    public float castRadius = 0.25f;
    public float fadeSpeed = 6f;

    private Camera cam;
    private MaterialPropertyBlock propBlock;
    /// <summary>
    /// Holds at most 16 sphere-cast hits per frame; further hits along the cast are not reported.
    /// </summary>
    private readonly RaycastHit[] hitBuffer = new RaycastHit[16];

    /// <summary>
    /// Maps each renderer to its current fade in 0..1 while it is fading in, held or fading out;
    /// entries persist across frames until fully faded.
    /// </summary>
    private readonly Dictionary<Renderer, float> fadedRenderers = new Dictionary<Renderer, float>();
    /// <summary>
    /// Renderers hit by this frame's cast; rebuilt at the start of DetectObstructions and read by
    /// both the blackout target and the per-renderer fade targets.
    /// </summary>
    private readonly HashSet<Renderer> currentFrameHits = new HashSet<Renderer>();
    private readonly List<Renderer> keysBuffer = new List<Renderer>(); // Buffer to avoid dictionary modification errors

    private static readonly int PlayerWorldPosID = Shader.PropertyToID("_CutoutPlayerWorldPos");
    private static readonly int PlayerScreenUVID = Shader.PropertyToID("_CutoutPlayerScreenUV");
    private static readonly int CutoutRectParamsID = Shader.PropertyToID("_CutoutRectParams");
    private static readonly int CutoutDitherParamsID = Shader.PropertyToID("_CutoutDitherParams");
    private static readonly int ScreenBlackoutAmountID = Shader.PropertyToID("_ScreenBlackoutAmount");
    private static readonly int WallFadeAmountID = Shader.PropertyToID("_WallFadeAmount");
    private static readonly int MaxCutoutOpacityID = Shader.PropertyToID("_MaxCutoutOpacity");
    private static readonly int ObstructedDarkenID = Shader.PropertyToID("_ObstructedDarken");

    // Legacy Inputs for static scene walls
    private static readonly int LegacyCutoutRadiusXYID = Shader.PropertyToID("_CutoutRadiusXY");
    private static readonly int LegacyCutoutEdgeSoftnessID = Shader.PropertyToID("_CutoutEdgeSoftness");
    private static readonly int LegacyCutoutShapePowerID = Shader.PropertyToID("_CutoutShapePower");
    private static readonly int LegacyCutoutDitherScaleID = Shader.PropertyToID("_CutoutDitherScale");

    private static readonly int MatShapePowerID = Shader.PropertyToID("_ShapePower");
    private static readonly int MatDitherScaleID = Shader.PropertyToID("_DitherScale");

    private float screenBlackoutAmount;

    void Awake()
    {
        // If no Camera sits on this object, cam stays null and LateUpdate returns every frame.
        cam = GetComponent<Camera>();
        propBlock = new MaterialPropertyBlock();

        if (target == null)
        {
            // Only used when no target is assigned; if no PlayerController exists either,
            // LateUpdate does nothing.
            PlayerController player = FindFirstObjectByType<PlayerController>();
            if (player != null)
            {
                target = player.transform;
            }
        }
    }

    void OnDisable()
    {
        // Resets the global blackout so shaders don't keep the last eased value once this
        // component stops updating it.
        Shader.SetGlobalFloat(ScreenBlackoutAmountID, 0f);
    }

    void LateUpdate()
    {
        if (target == null || cam == null) return;

        float dt = Time.deltaTime;
        Vector3 playerCenter = target.position + Vector3.up * targetHeightOffset;

        // Get player's normalized screen position.
        Vector3 screenPoint = cam.WorldToViewportPoint(playerCenter);
        // Viewport coordinates run 0..1 across the camera view, so screenOffset is in those units;
        // a player at screen center gives (0.5, 0.5) before the offset, and depth is dropped.
        Vector2 screenUV = new Vector2(screenPoint.x, screenPoint.y) + screenOffset;

        // Must run before the blackout target and UpdateRendererFades, since both read the
        // currentFrameHits it fills.
        DetectObstructions(playerCenter);
        float targetBlackout = (currentFrameHits.Count > 0) ? 1f : 0f;
        // Eases linearly at fadeSpeed per second: with 6 at 60 fps each frame moves 0.1, so a full
        // 0 to 1 swing takes ten frames.
        screenBlackoutAmount = Mathf.MoveTowards(screenBlackoutAmount, targetBlackout, fadeSpeed * dt);

        Vector4 rectParams = new Vector4(width, height, cornerRoundness, edgeSoftness);
        // Packs the dot scale, the player-lock flag as 1 or 0, the pattern enum as a float, and a
        // zero in w.
        Vector4 ditherParams = new Vector4(
            ditherDotScale,
            lockPatternToPlayer ? 1f : 0f,
            (float)patternMode,
            0f
        );

        // Maps roundness to an exponent from 8 at 0 down to 1 at 1; the default 0.35 gives 8 - 7 ×
        // 0.35 = 5.55.
        float legacyShapePower = Mathf.Lerp(8f, 1f, cornerRoundness);

        // Push Global inputs for legacy scene wall rendering
        Shader.SetGlobalVector(PlayerWorldPosID, playerCenter);
        Shader.SetGlobalVector(PlayerScreenUVID, screenUV);
        Shader.SetGlobalVector(CutoutRectParamsID, rectParams);
        Shader.SetGlobalVector(CutoutDitherParamsID, ditherParams);
        Shader.SetGlobalFloat(ScreenBlackoutAmountID, screenBlackoutAmount);

        // The same shape data is also sent under the older property names, with width and height
        // as a radius pair and the derived exponent.
        Shader.SetGlobalVector(LegacyCutoutRadiusXYID, new Vector2(width, height));
        Shader.SetGlobalFloat(LegacyCutoutEdgeSoftnessID, edgeSoftness);
        Shader.SetGlobalFloat(LegacyCutoutShapePowerID, legacyShapePower);
        Shader.SetGlobalFloat(LegacyCutoutDitherScaleID, ditherDotScale);

        UpdateRendererFades(dt, playerCenter, screenUV, rectParams, ditherParams, legacyShapePower);
    }

    void DetectObstructions(Vector3 playerCenter)
    {
        currentFrameHits.Clear();

        Vector3 origin = transform.position;
        Vector3 dir = playerCenter - origin;
        float distance = dir.magnitude;
        // When the camera is within 0.1 of the player center no cast is made, leaving the hit set
        // empty so every fade target becomes 0.
        if (distance <= 0.1f) return;

        // The cast stops 0.15 short of the player center and ignores trigger colliders.
        int hitCount = Physics.SphereCastNonAlloc(
            origin, castRadius, dir.normalized, hitBuffer, distance - 0.15f, obstructionLayers, QueryTriggerInteraction.Ignore
        );

        for (int i = 0; i < hitCount; i++)
        {
            Collider hit = hitBuffer[i].collider;
            if (hit == null) continue;
            // Hits on the target or any of its children are skipped so the player never fades
            // itself.
            if (hit.transform == target || hit.transform.IsChildOf(target)) continue;

            Renderer r = hit.GetComponent<Renderer>();
            // Falls back to a parent renderer for colliders on child objects that have no renderer
            // of their own.
            if (r == null) r = hit.GetComponentInParent<Renderer>();

            if (r != null)
            {
                currentFrameHits.Add(r);
                // New obstructions start at 0 so they ease in; an existing entry keeps its fade,
                // so a renderer hit again mid fade-out ramps up from where it is.
                if (!fadedRenderers.ContainsKey(r))
                {
                    fadedRenderers[r] = 0f;
                }
            }
        }
    }

    void UpdateRendererFades(float dt, Vector3 playerCenter, Vector2 screenUV, Vector4 rectParams, Vector4 ditherParams, float legacyShapePower)
    {
        if (fadedRenderers.Count == 0) return;

        // Reassigning fadedRenderers[r] inside the loop also counts as modifying the dictionary,
        // so the loop walks this copied key list instead of the dictionary.
        keysBuffer.Clear();
        foreach (var kvp in fadedRenderers)
        {
            keysBuffer.Add(kvp.Key);
        }

        for (int i = 0; i < keysBuffer.Count; i++)
        {
            Renderer r = keysBuffer[i];

            // If renderer was destroyed
            if (r == null)
            {
                // Unity's overloaded null check is true for destroyed renderers, so their entries
                // are removed rather than given property blocks.
                fadedRenderers.Remove(r);
                continue;
            }

            bool isHitting = currentFrameHits.Contains(r);
            float targetFade = isHitting ? 1f : 0f;
            float currentFade = Mathf.MoveTowards(fadedRenderers[r], targetFade, fadeSpeed * dt);

            // Reads the renderer's existing block first so other values already set on it are
            // kept; the single propBlock is refilled for each renderer in turn.
            r.GetPropertyBlock(propBlock);
            propBlock.SetFloat(WallFadeAmountID, currentFade);
            propBlock.SetVector(PlayerWorldPosID, playerCenter);
            propBlock.SetVector(PlayerScreenUVID, screenUV);
            propBlock.SetVector(CutoutRectParamsID, rectParams);
            propBlock.SetVector(CutoutDitherParamsID, ditherParams);
            propBlock.SetFloat(MaxCutoutOpacityID, centerCutoutStrength);
            propBlock.SetFloat(ObstructedDarkenID, darkenObstructingWall);

            propBlock.SetVector(LegacyCutoutRadiusXYID, new Vector2(width, height));
            propBlock.SetFloat(LegacyCutoutEdgeSoftnessID, edgeSoftness);
            propBlock.SetFloat(LegacyCutoutShapePowerID, legacyShapePower);
            propBlock.SetFloat(LegacyCutoutDitherScaleID, ditherDotScale);

            // The exponent and dot scale are also written under _ShapePower and _DitherScale, so
            // materials exposing those names get the same values.
            propBlock.SetFloat(MatShapePowerID, legacyShapePower);
            propBlock.SetFloat(MatDitherScaleID, ditherDotScale);

            r.SetPropertyBlock(propBlock);

            // Cleanup fully hidden, past walls to continually keep the array small
            if (!isHitting && currentFade <= 0.001f)
            {
                // Passing null clears the renderer's property block so it renders with its plain
                // material values again; the 0.001 threshold avoids waiting on float residue.
                r.SetPropertyBlock(null);
                fadedRenderers.Remove(r);
            }
            else
            {
                fadedRenderers[r] = currentFade;
            }
        }
    }
}
