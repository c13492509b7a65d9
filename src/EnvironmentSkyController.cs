/*
 * Switches the scene between three lighting setups (dawn, night, sunset), each made of a root
 * object, a directional light, ambient settings and a skybox. Awake records each light's authored
 * intensity and colour and strips the MemoBook layer from its culling mask, and Start can apply
 * dawn at once. Static entry points find the controller and either start a coroutine that
 * cross-fades lights and ambient and swaps the skybox partway through, or apply a profile
 * instantly. Both paths share currentProfile and transitionRoutine, and a finished fade leaves the
 * same final state ApplyImmediate would.
 */
using System;
using System.Collections;
using UnityEngine;

public class EnvironmentSkyController : MonoBehaviour
{
    public static EnvironmentSkyController Instance { get; private set; }

    private static int MemoBookLayerMask
    {
        get
        {
            int layer = LayerMask.NameToLayer("MemoBook");
            // Falls back to layer index 3 when no layer is named MemoBook; a MemoBook layer at
            // index 8 gives the mask 256.
            return layer < 0 ? 1 << 3 : 1 << layer;
        }
    }

    [Serializable]
    public class EnvironmentProfile
    {
        public string profileName;
        public GameObject root;
        public Light directionalLight;
        public Color ambientColor = Color.gray;
        [Range(0f, 2f)] public float ambientIntensity = 1f;
        public Material skybox;
        /// <summary>
        /// Fades overwrite the light's live values, so these snapshots are what both paths restore
        /// afterwards; a value of zero or less is treated as not captured and replaced by the
        /// light's current intensity.
        /// </summary>
        [HideInInspector] public float authoredLightIntensity = 1f;
        [HideInInspector] public Color authoredLightColor = Color.white;

        public void CaptureAuthoredValues()
        {
            if (directionalLight != null)
            {
                authoredLightIntensity = directionalLight.intensity;
                authoredLightColor = directionalLight.color;
            }
        }
    }

    [Header("Profiles")]
    [SerializeField] private EnvironmentProfile dawn = new EnvironmentProfile();
    [SerializeField] private EnvironmentProfile night = new EnvironmentProfile();
    [SerializeField] private EnvironmentProfile sunset = new EnvironmentProfile();

    [Header("Transition")]
    [SerializeField, Min(0.25f)] private float transitionDuration = 2.75f;
    [Tooltip("조명/앰비언트가 충분히 변화한 뒤 Skybox를 바꾸는 비율입니다.")]
    [SerializeField, Range(0.1f, 0.9f)] private float skyboxSwitchPoint = 0.55f;
    [SerializeField] private bool applyDawnOnStart = true;

    private EnvironmentProfile currentProfile;
    private Coroutine transitionRoutine;

    private void Awake()
    {
        Instance = this;
        dawn.CaptureAuthoredValues();
        night.CaptureAuthoredValues();
        sunset.CaptureAuthoredValues();
        ExcludeMemoBookFromEnvironmentLights(dawn);
        ExcludeMemoBookFromEnvironmentLights(night);
        ExcludeMemoBookFromEnvironmentLights(sunset);
    }

    private static void ExcludeMemoBookFromEnvironmentLights(EnvironmentProfile profile)
    {
        if (profile?.directionalLight == null)
        {
            return;
        }

        // Clears only the MemoBook bit and keeps every other layer; with the layer at index 8, a
        // mask of all layers loses just the 256 bit.
        profile.directionalLight.cullingMask &= ~MemoBookLayerMask;
    }

    private void Start()
    {
        if (applyDawnOnStart)
        {
            ApplyImmediate(dawn);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public static void TransitionToNight()
    {
        // Sunset wins when both flags are true; passing false for both selects dawn.
        FindController()?.TransitionTo(true, false);
    }

    public static void TransitionToSunset()
    {
        FindController()?.TransitionTo(false, true);
    }

    public static void ResetToDawn()
    {
        FindController()?.ApplyImmediate(FindController().dawn);
    }

    private static EnvironmentSkyController FindController()
    {
        // Searches the scene when Instance is unset, for example before this component's Awake has
        // run.
        return Instance != null ? Instance : UnityEngine.Object.FindFirstObjectByType<EnvironmentSkyController>();
    }

    private void TransitionTo(bool nightProfile, bool sunsetProfile)
    {
        EnvironmentProfile target = sunsetProfile ? sunset : nightProfile ? night : dawn;
        if (target == null || target.root == null || target.directionalLight == null || target.skybox == null)
        {
            Debug.LogWarning("[EnvironmentSky] Profile references are incomplete. Run Footprints > Environment > Install Time Of Day References.");
            return;
        }

        // currentProfile changes only when a fade finishes, so repeating the same request mid-fade
        // stops the running fade and starts a new one.
        if (currentProfile == target)
        {
            return;
        }

        if (transitionRoutine != null)
        {
            // A stopped fade leaves lights at in-between values, and the new routine reads those
            // as its starting point.
            StopCoroutine(transitionRoutine);
        }

        transitionRoutine = StartCoroutine(TransitionRoutine(target));
    }

    public void ApplyImmediate(EnvironmentProfile target)
    {
        if (target == null || target.root == null || target.directionalLight == null || target.skybox == null)
        {
            Debug.LogWarning("[EnvironmentSky] Dawn profile references are incomplete. Run the installer menu once.");
            return;
        }

        if (transitionRoutine != null)
        {
            StopCoroutine(transitionRoutine);
            transitionRoutine = null;
        }

        // Only the target's root stays active; the other two are switched off.
        SetRootActive(dawn, target == dawn);
        SetRootActive(night, target == night);
        SetRootActive(sunset, target == sunset);
        RestoreAuthoredLight(target);
        RenderSettings.skybox = target.skybox;
        RenderSettings.ambientLight = target.ambientColor;
        RenderSettings.ambientIntensity = target.ambientIntensity;
        currentProfile = target;
    }

    private IEnumerator TransitionRoutine(EnvironmentProfile target)
    {
        // A null currentProfile means nothing has been applied yet, so dawn is assumed to be the
        // source.
        EnvironmentProfile source = currentProfile ?? dawn;
        if (source == null || source.directionalLight == null || source.root == null)
        {
            ApplyImmediate(target);
            yield break;
        }

        // Both roots stay active during the fade so both lights contribute while one dims and the
        // other brightens.
        SetRootActive(source, true);
        SetRootActive(target, true);

        float sourceStartIntensity = source.directionalLight.intensity;
        float targetAuthoredIntensity = target.authoredLightIntensity;
        if (targetAuthoredIntensity <= 0f)
        {
            targetAuthoredIntensity = target.directionalLight.intensity;
        }

        // The target light starts dark and rises to its authored intensity.
        target.directionalLight.intensity = 0f;
        Color sourceStartColor = source.directionalLight.color;
        // The target light's colour is read once here and used only to tint the outgoing light.
        Color targetColor = target.directionalLight.color;
        Color ambientStartColor = RenderSettings.ambientLight;
        float ambientStartIntensity = RenderSettings.ambientIntensity;
        bool skyboxSwitched = false;
        float elapsed = 0f;

        while (elapsed < transitionDuration)
        {
            elapsed += Time.deltaTime;
            float normalized = Mathf.Clamp01(elapsed / transitionDuration);
            // With a 2.75 s duration, 0.6875 s elapsed gives normalized 0.25 and eased 0.15625;
            // halfway gives 0.5 for both.
            float eased = Mathf.SmoothStep(0f, 1f, normalized);

            source.directionalLight.intensity = Mathf.Lerp(sourceStartIntensity, 0f, eased);
            target.directionalLight.intensity = Mathf.Lerp(0f, targetAuthoredIntensity, eased);
            // The source light only moves 75% of the way toward the target colour; its authored
            // colour is put back after the loop.
            source.directionalLight.color = Color.Lerp(sourceStartColor, targetColor, eased * 0.75f);
            RenderSettings.ambientLight = Color.Lerp(ambientStartColor, target.ambientColor, eased);
            RenderSettings.ambientIntensity = Mathf.Lerp(ambientStartIntensity, target.ambientIntensity, eased);

            // With switch point 0.55 and duration 2.75, the skybox swaps on the first frame where
            // elapsed reaches about 1.51 s; the check uses the linear value, not the eased one.
            if (!skyboxSwitched && normalized >= skyboxSwitchPoint)
            {
                RenderSettings.skybox = target.skybox;
                skyboxSwitched = true;
            }

            yield return null;
        }

        if (!skyboxSwitched)
        {
            RenderSettings.skybox = target.skybox;
        }

        // Resetting the outgoing light means a later fade away from this profile starts from its
        // authored values, not from zero.
        source.directionalLight.color = source.authoredLightColor;
        source.directionalLight.intensity = source.authoredLightIntensity;
        SetRootActive(dawn, target == dawn);
        SetRootActive(night, target == night);
        SetRootActive(sunset, target == sunset);
        RestoreAuthoredLight(target);
        RenderSettings.ambientLight = target.ambientColor;
        RenderSettings.ambientIntensity = target.ambientIntensity;
        currentProfile = target;
        // Cleared so a later call does not try to stop a routine that has already ended.
        transitionRoutine = null;
    }

    private static void SetRootActive(EnvironmentProfile profile, bool active)
    {
        if (profile != null && profile.root != null)
        {
            profile.root.SetActive(active);
        }
    }

    private static void RestoreAuthoredLight(EnvironmentProfile profile)
    {
        if (profile == null || profile.directionalLight == null)
        {
            return;
        }

        // Same fallback as in the fade: an uncaptured intensity is taken from the light as it
        // currently is.
        if (profile.authoredLightIntensity <= 0f)
        {
            profile.authoredLightIntensity = profile.directionalLight.intensity;
        }

        profile.directionalLight.intensity = profile.authoredLightIntensity;
        profile.directionalLight.color = profile.authoredLightColor;
    }
}
