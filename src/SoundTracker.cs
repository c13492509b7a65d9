/*
 * Each frame, measures the distance from the player to every registered SoundEmitter and turns it
 * into a tracked volume and a clarity value. Emitters join through Register calls and through
 * scene-wide scans at Start and on every scene load; destroyed ones are pruned from the list. The
 * player is found by tag, then by name, and is looked up again whenever it is missing. An optional
 * StageHintController decides whether the hint boost applies and how strong it is.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SoundTracker : MonoBehaviour
{
    public static SoundTracker Instance { get; private set; }

    [SerializeField] private Transform player;
    [SerializeField] private StageHintController stageHintController;

    /// <summary>
    /// Register's Contains check keeps each emitter listed at most once, so the scans can run
    /// repeatedly without creating duplicates.
    /// </summary>
    private readonly List<SoundEmitter> emitters = new List<SoundEmitter>();

    private void Awake()
    {
        // Unity's equality counts a destroyed instance as null.
        // Destroy(this) removes only this component, not its GameObject.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }

        Instance = this;
        ResolvePlayer();

        if (stageHintController == null)
        {
            stageHintController = GetComponent<StageHintController>();
        }
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += HandleSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= HandleSceneLoaded;
    }

    private void Start()
    {
        RefreshEmitters();
    }

    private void OnDestroy()
    {
        // The static reference is cleared only if it still points here, so a duplicate destroyed
        // in Awake cannot null the live instance.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        ResolvePlayer();
        RefreshEmitters();
    }

    public void Register(SoundEmitter emitter)
    {
        if (emitter != null && !emitters.Contains(emitter))
        {
            emitters.Add(emitter);
        }
    }

    public void Unregister(SoundEmitter emitter)
    {
        emitters.Remove(emitter);
    }

    public void ResolvePlayerForScene()
    {
        ResolvePlayer();
        RefreshEmitters();
    }

    private void Update()
    {
        if (player == null)
        {
            ResolvePlayer();
            if (player == null)
            {
                return;
            }
        }

        bool applyHint = stageHintController != null && stageHintController.IsAudioHintActive;
        // Without a controller, the hint stays off and the multiplier falls back to 1.
        float hintMultiplier = stageHintController != null ? stageHintController.HintMultiplier : 1f;

        // Iterating backwards lets RemoveAt drop destroyed emitters without skipping the entry
        // that follows.
        for (int i = emitters.Count - 1; i >= 0; i--)
        {
            SoundEmitter emitter = emitters[i];
            if (emitter == null)
            {
                emitters.RemoveAt(i);
                continue;
            }

            UpdateEmitter(emitter, applyHint, hintMultiplier);
        }
    }

    private void ResolvePlayer()
    {
        GameObject playerObject = GameObject.FindWithTag("Player");
        if (playerObject == null)
        {
            playerObject = GameObject.Find("Player");
        }

        player = playerObject != null ? playerObject.transform : null;
    }

    private void RefreshEmitters()
    {
        emitters.RemoveAll(emitter => emitter == null);

        SoundEmitter[] sceneEmitters = Object.FindObjectsByType<SoundEmitter>(FindObjectsSortMode.None);
        foreach (SoundEmitter emitter in sceneEmitters)
        {
            Register(emitter);
        }
    }

    private void UpdateEmitter(SoundEmitter emitter, bool applyHint, float hintMultiplier)
    {
        float distance = Vector3.Distance(player.position, emitter.transform.position);
        float rawClarity = SoundClarityEvaluator.Evaluate(distance, emitter.MinDistance, emitter.MaxDistance);

        // Volume is derived from the raw clarity, with the hint flag and multiplier passed along,
        // before any hint adjustment.
        emitter.SetTrackedVolume(SoundClarityEvaluator.EvaluateVolume(
            rawClarity,
            applyHint,
            hintMultiplier,
            emitter.TrackedVolumeFloor,
            emitter.TrackedVolumeCeiling));

        // Only the occlusion controller receives the hint-adjusted clarity.
        if (applyHint)
        {
            rawClarity = SoundClarityEvaluator.ApplyHint(rawClarity, hintMultiplier);
        }

        // Emitters without an AudioOcclusionController get only the volume update.
        AudioOcclusionController occlusion = emitter.GetComponent<AudioOcclusionController>();
        if (occlusion != null)
        {
            occlusion.SetClarity(rawClarity);
        }
    }
}
