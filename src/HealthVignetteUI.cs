/*
 * Drives a vignette Image whose color alpha follows the Health value of an Inventroy component,
 * with three serialized alpha levels for health of 3 or more, exactly 2, and 1 or below. Start
 * snaps to the current level, then Update eases the alpha linearly toward whatever the health
 * calls for. If the Image has no sprite, a radial gradient sprite is generated once in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class HealthVignetteUI : MonoBehaviour
{
    [Header("Ссылка на скрипт с ХП")]
    [SerializeField] private Inventroy inventoryScript;

    [Header("Настройки прозрачности (0 = нет, 1 = максимум)")]
    [Tooltip("Прозрачность рамки при 3 ХП")]
    [Range(0f, 1f)][SerializeField] private float alphaAt3HP;

    [Tooltip("Прозрачность рамки при 2 ХП (еле заметная)")]
    [Range(0f, 1f)][SerializeField] private float alphaAt2HP = 0.25f;

    [Tooltip("Прозрачность рамки при 1 ХП и ниже (сильная)")]
    [Range(0f, 1f)][SerializeField] private float alphaAt1HP = 0.65f;

    [Header("Настройки перехода и цвета")]
    [Tooltip("Время плавного появления/исчезновения в секундах")]
    [SerializeField] private float transitionDuration = 0.35f;
    [SerializeField] private Color vignetteColor = new Color(0.8f, 0f, 0f, 1f);

    [Tooltip("Насколько глубоко градиент заходит от краев к центру")]
    [Range(1f, 5f)][SerializeField] private float gradientSharpness = 2.2f;

    private Image vignetteImage;
    private float currentAlpha;
    private float targetAlpha;

    private void Awake()
    {
        vignetteImage = GetComponent<Image>();
        // Turned off so the overlay doesn't catch UI pointer raycasts meant for elements beneath
        // it.
        vignetteImage.raycastTarget = false;

        if (vignetteImage.sprite == null)
        {
            // Built once at 256×256 with gradientSharpness as the falloff exponent; changing
            // gradientSharpness later doesn't rebuild it.
            vignetteImage.sprite = CreateProceduralVignetteSprite(256, gradientSharpness);
        }

        if (inventoryScript == null)
        {
            inventoryScript = FindFirstObjectByType<Inventroy>();
        }
    }

    private void Start()
    {
        targetAlpha = GetTargetAlphaByHealth();
        // Snapping current to target avoids a visible fade on the first frames.
        currentAlpha = targetAlpha;
        ApplyAlpha(currentAlpha);
    }

    private void Update()
    {
        if (inventoryScript == null) return;

        targetAlpha = GetTargetAlphaByHealth();

        if (!Mathf.Approximately(currentAlpha, targetAlpha))
        {
            // Speed is alpha per second such that a full 0 to 1 change takes transitionDuration;
            // with 0.35, going from 0 to 0.65 takes about 0.23 s. The 0.01 floor avoids dividing
            // by zero or a negative duration.
            float speed = 1f / Mathf.Max(0.01f, transitionDuration);
            currentAlpha = Mathf.MoveTowards(currentAlpha, targetAlpha, speed * Time.deltaTime);
            ApplyAlpha(currentAlpha);
        }
    }

    private float GetTargetAlphaByHealth()
    {
        int hp = inventoryScript.Health;

        if (hp >= 3) return alphaAt3HP;
        if (hp == 2) return alphaAt2HP;

        // Any health of 1 or lower, including 0 or negative values, uses this strongest level.
        return alphaAt1HP;
    }

    private void ApplyAlpha(float alpha)
    {
        Color targetColor = vignetteColor;
        // Only alpha is replaced; the RGB tint always comes from vignetteColor.
        targetColor.a = alpha;
        vignetteImage.color = targetColor;
    }

    private Sprite CreateProceduralVignetteSprite(int resolution, float power)
    {
        Texture2D tex = new Texture2D(resolution, resolution, TextureFormat.RGBA32, false);
        // Clamp keeps edge pixels from sampling the opposite side of the texture.
        tex.wrapMode = TextureWrapMode.Clamp;

        Color[] pixels = new Color[resolution * resolution];

        for (int y = 0; y < resolution; y++)
        {
            // Maps the pixel index to -1..1; dividing by resolution - 1 lands the first and last
            // pixels exactly on -1 and 1.
            float ny = ((float)y / (resolution - 1)) * 2f - 1f;

            for (int x = 0; x < resolution; x++)
            {
                float nx = ((float)x / (resolution - 1)) * 2f - 1f;

                float dist = Mathf.Sqrt(nx * nx + ny * ny);
                // Alpha is 0 within radius 0.45 of center and 1 from 1.15 outward; an edge
                // midpoint at distance 1 gives 0.55 / 0.7 ≈ 0.79, which the power 2.2 lowers to
                // about 0.59, while corners near 1.41 stay fully opaque.
                float alpha = Mathf.Clamp01(Mathf.InverseLerp(0.45f, 1.15f, dist));
                alpha = Mathf.Pow(alpha, power);

                // Pixels are white so the Image color supplies the tint.
                pixels[y * resolution + x] = new Color(1f, 1f, 1f, alpha);
            }
        }

        tex.SetPixels(pixels);
        tex.Apply();

        return Sprite.Create(
            tex,
            new Rect(0, 0, resolution, resolution),
            new Vector2(0.5f, 0.5f)
        );
    }
}
