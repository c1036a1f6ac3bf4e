/*
 * Drains a Hunger value over time, shows it on a slider, and drives the siren volume and light
 * colours from it. Each frame Update first dims lights by their distance to the player, then
 * drains Hunger while bata.firs is true at a rate set by Temp, then updates the siren. In the
 * frame Hunger reaches zero, it switches the spawner to hunt mode and fades every cached light to
 * the danger colour. Feed spends a consumable from the player's inventory to refill Hunger and
 * reverse the alert. Light components are cached once in Awake, so objects added to the arrays
 * afterwards are ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Hungry : MonoBehaviour
{
    [Range(0f, 100f)]
    public float Hunger = 100f;
    [Range(1f, 100f)]
    public float Temp = 1f;
    public GameObject player;
    public Slider slider;
    public batareyke bata;
    [Header("Siren Audio")]
    public AudioSource Siren;
    [Tooltip("Очень тихая громкость, когда Hunger <= 15.")]
    [Range(0f, 1f)]
    public float sirenQuietVolume = 0.04f;
    [Tooltip("Резкая громкость, когда Hunger доходит до 0.")]
    [Range(0f, 1f)]
    public float sirenZeroVolume = 0.55f;

    [Header("Lights")]
    public EnemySpawner AngryMode;
    public GameObject[] Lights;
    public GameObject[] powerfulLights;
    public Color defaultLightColor = Color.white;
    public Color dangerLightColor = Color.red;
    public float colorTransitionDuration = 0.2f;

    [Header("Lights Distance Intensity")]
    [Tooltip("Яркость обычного света вблизи игрока.")]
    public float maxLightIntensity = 21.1f;
    [Tooltip("Яркость мощного света (powerfulLights) вблизи игрока.")]
    public float maxPowerfulLightIntensity = 30f;
    [Tooltip("Яркость света вдали от игрока.")]
    public float minLightIntensity = 0f;
    [Tooltip("Дистанция, на которой свет светит на полную яркость.")]
    public float minLightDistance = 2f;
    [Tooltip("Дистанция, на которой свет полностью гаснет (0).")]
    public float maxLightDistance = 18f;

    private List<Light> cachedLights = new List<Light>();
    private List<Light> cachedPowerfulLights = new List<Light>();
    private List<Light> allLights = new List<Light>();
    
    private Coroutine lightTransitionCoroutine;
    /// <summary>
    /// Set by TurnLightsRed and cleared by RestoreDefaultLights; it keeps the zero-Hunger alert
    /// from being started twice.
    /// </summary>
    private bool isRedAlertActive = false;

    /// <summary>
    /// Gathers the Light on each array entry, skipping null entries and objects without a Light.
    /// allLights holds both sets so that colour fades cover them together.
    /// </summary>
    void Awake()
    {
        if (Lights != null)
        {
            foreach (GameObject go in Lights)
            {
                if (go != null && go.TryGetComponent<Light>(out Light l))
                {
                    cachedLights.Add(l);
                    allLights.Add(l);
                    l.color = defaultLightColor;
                }
            }
        }

        if (powerfulLights != null)
        {
            foreach (GameObject go in powerfulLights)
            {
                if (go != null && go.TryGetComponent<Light>(out Light l))
                {
                    cachedPowerfulLights.Add(l);
                    allLights.Add(l);
                    l.color = defaultLightColor;
                }
            }
        }

        // Подготавливаем непрерывную сирену
        if (Siren != null)
        {
            // The siren loops from the start at zero volume, so later code only has to change its
            // volume.
            Siren.loop = true;
            Siren.volume = 0f;
            if (!Siren.isPlaying)
            {
                Siren.Play();
            }
        }
    }

    private void Update()
    {
        UpdateLightsIntensity();

        // At zero, draining and the alert check are skipped and only the siren is refreshed. The
        // alert itself was already started in the frame Hunger reached zero.
        if(Hunger <= 0f)
        {
            UpdateSirenVolume();
            return;
        }

        Temp = Mathf.Clamp(Temp, 1f, 100f);
        // Maps Temp 1..100 linearly to a drain of 1/3..10 units per second. For example, Temp 50.5
        // gives t 0.5 and 1/3 + 0.5 × 9.667 ≈ 5.17 per second. A full 100 lasts 300 s at Temp 1
        // and 10 s at Temp 100.
        float drainRate = Mathf.Lerp(1f / 3f, 10f, Mathf.InverseLerp(1f, 100f, Temp));

        // Hunger only drains while the first battery flag is set, but the slider mirrors Hunger
        // every frame.
        if(bata.firs) Hunger = Mathf.Clamp(Hunger - drainRate * Time.deltaTime, 0f, 100f);
        slider.value = Hunger;

        UpdateSirenVolume();

        // Because of the early return above, this check only runs in the frame Hunger drops to
        // zero.
        if(Hunger <= 0f && !isRedAlertActive)
        {
            AngryMode.SetOmniscientHuntMode(true);
            TurnLightsRed();
        }
    }

    private void UpdateLightsIntensity()
    {
        if (player == null) return;

        Vector3 playerPos = player.transform.position;

        ApplyDistanceIntensity(cachedLights, playerPos, maxLightIntensity);
        ApplyDistanceIntensity(cachedPowerfulLights, playerPos, maxPowerfulLightIntensity);
    }

    /// <summary>
    /// Intensity falls linearly from maxIntensity at minLightDistance to minLightIntensity at
    /// maxLightDistance, and InverseLerp clamps it outside that range. With the defaults, a normal
    /// light 10 m away gets t = (10 − 2) / 16 = 0.5, so its intensity is 21.1 × 0.5 = 10.55.
    /// </summary>
    private void ApplyDistanceIntensity(List<Light> lightList, Vector3 playerPos, float maxIntensity)
    {
        for (int i = 0; i < lightList.Count; i++)
        {
            Light l = lightList[i];
            if (l == null) continue;

            float distance = Vector3.Distance(playerPos, l.transform.position);
            float t = Mathf.InverseLerp(minLightDistance, maxLightDistance, distance);
            
            float targetIntensity = Mathf.Lerp(maxIntensity, minLightIntensity, t);
            l.intensity = targetIntensity;
            
            // With minLightIntensity at 0, lights at maxLightDistance or beyond are switched off.
            // enabled is only written when its value changes.
            bool shouldBeEnabled = targetIntensity > 0.001f;
            if (l.enabled != shouldBeEnabled)
            {
                l.enabled = shouldBeEnabled;
            }
        }
    }

    /// <summary>
    /// Restarts the siren if something stopped it, then picks one of three bands: sirenZeroVolume
    /// at zero, sirenQuietVolume at 15 or below, and silence above 15.
    /// </summary>
    private void UpdateSirenVolume()
    {
        if (Siren == null)
        {
            return;
        }

        if (!Siren.isPlaying)
        {
            Siren.Play();
        }

        if(Hunger <= 0f)
        {
            Siren.volume = sirenZeroVolume;
        }
        else if (Hunger <= 15f)
        {
            Siren.volume = sirenQuietVolume;
        }
        else
        {
            Siren.volume = 0f;
        }
    }

    /// <summary>
    /// Does nothing unless the inventory holds a consumable. Otherwise it spends it, refills Hunger
    /// to 100, fades the lights back, ends hunt mode, and updates the siren at once rather than
    /// waiting for the next frame.
    /// </summary>
    public void Feed()
    {
        Inventroy inventory = player.GetComponent<Inventroy>();

        if(inventory.HasRashodnik)
        {
            inventory.UseRashodnik();
            Hunger = 100f;
            slider.value = Hunger;
            RestoreDefaultLights();
            AngryMode.SetOmniscientHuntMode(false);
            UpdateSirenVolume();
            player.GetComponent<PlayerController>().TriggerAnimation("collect");
        }
    }

    /// <summary>
    /// Stops any running fade first so that two coroutines don't write to the same lights. The new
    /// fade starts from whatever colours the lights have at that moment.
    /// </summary>
    public void TurnLightsRed()
    {
        isRedAlertActive = true;
        if (lightTransitionCoroutine != null)
        {
            StopCoroutine(lightTransitionCoroutine);
        }
        lightTransitionCoroutine = StartCoroutine(TransitionLightsRoutine(dangerLightColor));
    }

    public void RestoreDefaultLights()
    {
        isRedAlertActive = false;
        if (lightTransitionCoroutine != null)
        {
            StopCoroutine(lightTransitionCoroutine);
        }
        lightTransitionCoroutine = StartCoroutine(TransitionLightsRoutine(defaultLightColor));
    }

    /// <summary>
    /// Records each light's colour at the start, then lerps to the target over
    /// colorTransitionDuration using frame time.
    /// </summary>
    private System.Collections.IEnumerator TransitionLightsRoutine(Color targetColor)
    {
        Color[] startColors = new Color[allLights.Count];
        for (int i = 0; i < allLights.Count; i++)
        {
            if (allLights[i] != null)
            {
                startColors[i] = allLights[i].color;
            }
        }

        float elapsed = 0f;
        while (elapsed < colorTransitionDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / colorTransitionDuration);

            for (int i = 0; i < allLights.Count; i++)
            {
                if (allLights[i] != null)
                {
                    allLights[i].color = Color.Lerp(startColors[i], targetColor, t);
                }
            }
            yield return null;
        }

        // Sets the exact target colour even when colorTransitionDuration is zero or negative and
        // the loop above never runs.
        for (int i = 0; i < allLights.Count; i++)
        {
            if (allLights[i] != null)
            {
                allLights[i].color = targetColor;
            }
        }
    }
}
