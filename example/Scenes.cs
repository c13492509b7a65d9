// The host plays the engine's part: each builder makes a scene's few objects, as the scene file would,
// and sets their serialized fields the way the engine does when it loads the scene. Only the objects
// the game's code looks up by name or type are here; positions are in metres, spread out so that
// triggers and `goto` work. Interactable objects face the spot the player stands on (their forward).
using Game.Puzzle;
using Game.UI;
using Game.World;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Each builder creates its objects from scratch with the helpers at the bottom (Make for plain
/// objects, Ui for RectTransform objects, Text, TextButton, Box and Interactable). It then passes
/// component references in through EngineHost.SetField. That call takes field names as strings, so
/// renaming a serialized field in a component is not caught by the compiler here.
/// </summary>
public static class Scenes
{
    // Turned to face -Z, toward where the player comes from.
    private const float FacingSouth = 180f;

    /// <summary>
    /// Maps scene names to builders. The two game scenes are keyed by SceneFlowManager's name
    /// constants rather than literals, so a load requested with those constants reaches these
    /// builders.
    /// </summary>
    public static void RegisterAll()
    {
        EngineHost.RegisterScene("MainMenu", MainMenu);
        EngineHost.RegisterScene(SceneFlowManager.Room, GameRoom);
        EngineHost.RegisterScene(SceneFlowManager.Town, GameTownPuzzle);
    }

    /// <summary>
    /// Builds the menu: one button group per language on a shared canvas and a settings panel that
    /// starts hidden. Every control the settings controller needs is handed to it by field name.
    /// </summary>
    public static void MainMenu()
    {
        Make("AudioCueLibrary").AddComponent<AudioCueLibrary>();
        Make("MainMenuBgm").AddComponent<MainMenuBgmController>();

        // The canvas stays active, so ApplySettings finds the language controller while the
        // settings panel covers the menu.
        Transform canvas = Ui("UI_MainMenuCanvas", null).transform;
        // Created before the menu groups because each group's Settings button binds
        // settings.OpenSettings, and that binding needs an existing instance when the delegate is
        // made.
        SettingsPanelController settings = canvas.gameObject.AddComponent<SettingsPanelController>();
        canvas.gameObject.AddComponent<MainMenuLanguageController>();
        // Holds each group's MenuButtons child, which MenuGroup returns, not the Menu_EN, Menu_KR
        // or Menu_JP root. These children become the navigator's basePanels.
        GameObject[] menuPanels =
        {
            MenuGroup(canvas, "Menu_EN", "Start", "Settings", settings),
            MenuGroup(canvas, "Menu_KR", "시작하기", "설정", settings),
            MenuGroup(canvas, "Menu_JP", "はじめる", "設定", settings)
        };

        GameObject panel = Ui("SettingsPanel", canvas);
        Text("TXT_SettingsTitle", panel.transform, "설정");
        Text("TXT_Resolution", panel.transform, "해상도");
        TMP_Dropdown resolution = Ui("DD_Resolution", panel.transform).AddComponent<TMP_Dropdown>();
        Text("TXT_Fullscreen", panel.transform, "전체 화면");
        Toggle fullscreen = Ui("TOG_Fullscreen", panel.transform).AddComponent<Toggle>();
        Text("TXT_BGM", panel.transform, "배경음");
        Slider bgm = VolumeSlider("SLD_BGM", panel.transform);
        Text("TXT_SFX", panel.transform, "효과음");
        Slider sfx = VolumeSlider("SLD_SFX", panel.transform);
        Text("TXT_Quality", panel.transform, "그래픽 품질");
        // TextButton returns the button's label, not the button. For example, BTN_QualityLow gives
        // the TXT_QualityLow text, which is what the qualityLowText field receives below.
        TMP_Text qualityLow = TextButton("BTN_QualityLow", panel.transform, "낮음", settings.SelectLowQuality);
        TMP_Text qualityMedium = TextButton("BTN_QualityMedium", panel.transform, "중간", settings.SelectMediumQuality);
        TMP_Text qualityHigh = TextButton("BTN_QualityHigh", panel.transform, "높음", settings.SelectHighQuality);
        Text("TXT_Language", panel.transform, "언어");
        TMP_Text english = TextButton("BTN_LanguageEN", panel.transform, "English", settings.SelectEnglishLanguage);
        TMP_Text korean = TextButton("BTN_LanguageKR", panel.transform, "한국어", settings.SelectKoreanLanguage);
        TMP_Text japanese = TextButton("BTN_LanguageJP", panel.transform, "日本語", settings.SelectJapaneseLanguage);
        TextButton("BTN_ApplySettings", panel.transform, "적용", settings.ApplySettings);
        TextButton("BTN_CloseSettings", panel.transform, "닫기", settings.CloseSettings);
        // Hidden only after every child and listener under it exists. The navigator receives this
        // object as settingsPanel below.
        panel.SetActive(false);

        // Added to the canvas rather than the panel, so it stays on an active object while the
        // panel is hidden.
        ModalPanelNavigator navigator = canvas.gameObject.AddComponent<ModalPanelNavigator>();
        EngineHost.SetField(navigator, "settingsPanel", panel);
        EngineHost.SetField(navigator, "basePanels", menuPanels);

        // References are handed over only once every object they point to exists. Settings reaches
        // the navigator here, while the navigator received the panel and the base panels above.
        EngineHost.SetField(settings, "panelNavigator", navigator);
        EngineHost.SetField(settings, "resolutionDropdown", resolution);
        EngineHost.SetField(settings, "fullscreenToggle", fullscreen);
        EngineHost.SetField(settings, "bgmSlider", bgm);
        EngineHost.SetField(settings, "sfxSlider", sfx);
        EngineHost.SetField(settings, "qualityLowText", qualityLow);
        EngineHost.SetField(settings, "qualityMediumText", qualityMedium);
        EngineHost.SetField(settings, "qualityHighText", qualityHigh);
        EngineHost.SetField(settings, "languageEnglishText", english);
        EngineHost.SetField(settings, "languageKoreanText", korean);
        EngineHost.SetField(settings, "languageJapaneseText", japanese);
        EngineHost.SetField(settings, "audioMixer", new AudioMixer());
    }

    /// <summary>
    /// Builds the room. The player starts at the origin without the town-only components, followed
    /// by the radio, door, chair, notebook, desk, cassette player and the room's controllers.
    /// </summary>
    public static void GameRoom()
    {
        Common(new Vector3(0f, 0f, 0f), false);

        // Renderer only: RoomStoryBootstrap gives the radio a trigger box from its bounds.
        GameObject radio = Make("retro_radio", null, new Vector3(-3f, 1.5f, 4f), FacingSouth);
        radio.transform.localScale = new Vector3(0.5f, 0.4f, 0.3f);
        radio.AddComponent<MeshRenderer>();

        // Five metres ahead of the player's start and turned to face -Z, so its forward points
        // back at the player.
        GameObject door = Make("Door_Room", null, new Vector3(0f, 0f, 5f), FacingSouth);
        // A solid box 2.2 m tall whose centre sits 1.1 m up, so it spans y 0 to 2.2 from the
        // door's floor-level origin.
        Box(door, new Vector3(0f, 1.1f, 0f), new Vector3(1.2f, 2.2f, 0.2f), false);
        RoomDoorController doorController = door.AddComponent<RoomDoorController>();
        // The door controller must be added first, because doorController.ExitToTown binds that
        // instance when the delegate is made.
        Interactable(door, "[E] 밖으로 나간다", doorController.ExitToTown);

        // The prepared ending furniture trigger: RoomStoryBootstrap installs the chair interaction.
        GameObject chair = Make("Chair", null, new Vector3(1.5f, 0f, 4f), FacingSouth);
        // Unlike the door and notebook boxes, this one is a trigger. Centred 1 m up with a height
        // of 2, it covers y 0 to 2.
        Box(chair, new Vector3(0f, 1f, 0f), new Vector3(0.8f, 2f, 0.8f), true);

        GameObject notebook = Make("Notebook", null, new Vector3(3f, 1.5f, 4f), FacingSouth);
        // Centred on the notebook's origin, so the 0.4 m cube spans y 1.3 to 1.7 in the world.
        Box(notebook, Vector3.zero, new Vector3(0.4f, 0.4f, 0.4f), false);
        NotebookInteractable notes = notebook.AddComponent<NotebookInteractable>();
        Interactable(notebook, "[E] 메모를 읽는다", notes.OpenNotebook);

        // Used twice, as the desk's position and as deskWorldPosition, so the two always agree.
        // The desk has no parent, so this local position is also its world position.
        Vector3 deskPosition = new Vector3(-3f, 0f, -2f);
        GameObject desk = Make("Desk_ReturnRoom", null, deskPosition);
        desk.AddComponent<PropVisual>();
        // Local to the desk, so the top sits at world (-3, 0.4, -2).
        GameObject deskTop = Make("DeskTop", desk.transform, new Vector3(0f, 0.4f, 0f));
        deskTop.transform.localScale = new Vector3(1.2f, 0.8f, 0.6f);
        deskTop.AddComponent<MeshRenderer>();
        RoomPropController props = Make("RoomProps").AddComponent<RoomPropController>();
        EngineHost.SetField(props, "returnRoomDesk", desk);
        EngineHost.SetField(props, "deskWorldPosition", deskPosition);

        // Same x and z as the desk, 0.9 m up, placed directly rather than under the desk.
        CassettePlayer cassette = Make("CassettePlayer", null, new Vector3(-3f, 0.9f, -2f)).AddComponent<CassettePlayer>();
        EndingController ending = Make("EndingController").AddComponent<EndingController>();
        EngineHost.SetField(ending, "cassettePlayer", cassette);

        Make("RoomCutscene").AddComponent<RoomCutsceneController>();
        Make("RoomStoryBootstrap").AddComponent<RoomStoryBootstrap>();
    }

    /// <summary>
    /// Builds the town: the player at z = -3 with the town-only components, the story and sound
    /// objects and the sky. Then come the telephone area, the reverse-voice alley, the shrine, the
    /// torii, the bells and the entrance fence, all under one Gameplay root at the origin.
    /// </summary>
    public static void GameTownPuzzle()
    {
        Common(new Vector3(0f, 0f, -3f), true);
        // A marker that carries only a name and a position, with no components.
        Make("_LOC_PlayerStart", null, new Vector3(0f, 0f, 2f));

        Make("TownStoryBootstrap").AddComponent<TownStoryBootstrap>();
        // StageHintController and SoundTracker share one object named SoundTracker, so
        // GetComponent on either finds the other.
        GameObject tracker = Make("SoundTracker");
        tracker.AddComponent<StageHintController>();
        tracker.AddComponent<SoundTracker>();
        Make("FadeOverlay").AddComponent<FadeOverlay>();
        Sky(Make("EnvironmentSky").AddComponent<EnvironmentSkyController>());
        // The Environment_Props parent is created inline at the origin. The rain therefore sits at
        // world (100, 0, 20), 20 m along z from the reverse-voice area root at (100, 0, 0).
        Make("FX_ReverseRain", Make("Environment_Props").transform, new Vector3(100f, 0f, 20f));

        Transform gameplay = Make("Gameplay").transform;

        // Telephone area: the booth stays outside the area root, which the story shows only in
        // telephone_area; the guide ring plays at the booth before that.
        GameObject booth = Make("Phone Booth 1 custom 1 (1)", gameplay, new Vector3(0f, 0f, 20f), FacingSouth);
        Make("BoothBody", booth.transform, new Vector3(0f, 1.2f, 0f)).AddComponent<MeshRenderer>();
        GameObject telephone = Make("Telephone", booth.transform, Vector3.zero);
        // The telephone sits at the booth's origin. Its solid box is centred 1.4 m up with a
        // height of 1.2, covering y 0.8 to 2.0.
        Box(telephone, new Vector3(0f, 1.4f, 0f), new Vector3(0.8f, 1.2f, 0.8f), false);
        telephone.AddComponent<TelephoneBox>();

        // Same position as the booth, (0, 0, 20), but a sibling of it, so hiding this root leaves
        // the booth visible.
        Transform telephoneArea = Make("TelephoneAreaRoot", gameplay, new Vector3(0f, 0f, 20f)).transform;
        for (int lamp = 1; lamp <= 3; lamp++)
        {
            // Lamps 1, 2 and 3 get x = (lamp - 2) * 3, that is -3, 0 and 3, at local z 3, which
            // puts them at world z 23. Each lamp gets its own number in lampNumber.
            GameObject lampObject = Make("StreetLamp_0" + lamp, telephoneArea, new Vector3((lamp - 2) * 3f, 0f, 3f), FacingSouth);
            Box(lampObject, new Vector3(0f, 1.5f, 0f), new Vector3(0.4f, 3f, 0.4f), false);
            EngineHost.SetField(lampObject.AddComponent<StreetLamp>(), "lampNumber", lamp);
        }

        // Reverse-voice alley: the wrong paths are laid around AlleyStartPoint as the editor tool
        // lays them; the SuccessTrigger comes from TownStoryBootstrap, 2 m before the Torii.
        GameObject reverseArea = Make("ReverseVoiceAreaRoot", gameplay, new Vector3(100f, 0f, 0f));
        ReverseVoicePuzzleController voice = reverseArea.AddComponent<ReverseVoicePuzzleController>();
        Transform alleyStart = Make("AlleyStartPoint", reverseArea.transform, Vector3.zero).transform;
        // Called after AlleyStartPoint exists, since that object is passed in as the point the
        // paths are laid around.
        WrongPathZoneLayout.RebuildTriggers(reverseArea.transform, voice, alleyStart);

        Transform shrine = Make("ShrineAreaRoot", gameplay, new Vector3(100f, 0f, 100f)).transform;
        Make("BellProgress", shrine).AddComponent<BellProgressUI>();

        GameObject torii = Make("Torii", gameplay, new Vector3(100f, 0f, 100f), FacingSouth);
        GameObject rope = Make("ToriiRope", torii.transform, Vector3.zero);
        Box(rope, new Vector3(0f, 1.6f, 0f), new Vector3(2f, 0.6f, 0.3f), false);
        rope.AddComponent<ToriiBellRope>();
        // Sits 2.6 m up on the torii; the three display bells below hang from it.
        Transform shimenawa = Make("Shimenawa", torii.transform, new Vector3(0f, 2.6f, 0f)).transform;
        shimenawa.gameObject.AddComponent<ShimenawaBellDisplay>();

        // The bells lie past the success trigger, outside the shrine root: they sound from the
        // alley phase on.
        string[] bellIds = { "bell_1", "bell_2", "bell_3" };
        for (int i = 0; i < bellIds.Length; i++)
        {
            // Display bells sit at x = (i - 1) * 0.6, that is -0.6, 0 and 0.6 m across the
            // shimenawa. They are named with i + 1, so they run 01 to 03.
            Make("ShimenawaBell_0" + (i + 1), shimenawa, new Vector3((i - 1) * 0.6f, 0f, 0f)).AddComponent<MeshRenderer>();

            // World bells sit at x 90, 100 and 110, 1.6 m up, at z 120, which is 20 m beyond the
            // torii. They are children of Gameplay, not of the shrine root.
            GameObject bell = Make("Bell_0" + (i + 1), gameplay, new Vector3(90f + i * 10f, 1.6f, 120f), FacingSouth);
            bell.AddComponent<MeshRenderer>();
            bell.AddComponent<AudioSource>();
            // All three bells play the same bell_presence cue; only bellId tells them apart.
            EngineHost.SetField(bell.AddComponent<SoundEmitter>(), "cueId", "bell_presence");
            EngineHost.SetField(bell.AddComponent<BellCollectible>(), "bellId", bellIds[i]);
            // The pick-up volume is a 0.6 m trigger cube on a BellInteract child at the bell's
            // centre.
            Box(Make("BellInteract", bell.transform, Vector3.zero), Vector3.zero, new Vector3(0.6f, 0.6f, 0.6f), true);
        }

        // TownStoryBootstrap adds the fence's EntranceFenceInteract box.
        Make("SM_entrance_fence_02 (5)", gameplay, new Vector3(0f, 0f, -10f));
    }

    /// <summary>
    /// What every game scene holds: the player with its camera, the cue library, the story canvas,
    /// the dialogue HUD and the gameplay UI.
    /// </summary>
    private static void Common(Vector3 playerPosition, bool town)
    {
        // Every game scene makes its own cue library, as the main menu does.
        Make("AudioCueLibrary").AddComponent<AudioCueLibrary>();

        GameObject player = Make("Player", null, playerPosition);
        player.tag = "Player";
        CharacterController body = player.AddComponent<CharacterController>();
        // A 1.8 m capsule centred 0.9 m up, so its bottom is at the player's origin and its top at
        // 1.8 m.
        body.height = 1.8f;
        body.radius = 0.35f;
        body.center = new Vector3(0f, 0.9f, 0f);
        // The map and action names must match what TownPlayerController.Start looks up: Move, Look
        // and Sprint in the map named Gameplay.
        player.AddComponent<PlayerInput>().actions = GameplayActions();
        // TownPlayerController requires a CharacterController, which is already added above.
        player.AddComponent<TownPlayerController>();
        player.AddComponent<InteractionController>();
        // Only the town adds locomotion audio and the spawn component; the room passes false.
        if (town)
        {
            player.AddComponent<PlayerLocomotionAudio>();
            player.AddComponent<TownPlayerSpawn>();
        }

        // This is the player's only child with a Camera, so TownPlayerController.Awake takes it as
        // cameraPivot. It tilts this object for pitch and turns the player body for yaw, with the
        // eye at 1.6 m.
        GameObject eye = Make("Main Camera", player.transform, new Vector3(0f, 1.6f, 0f));
        eye.tag = "MainCamera";
        eye.AddComponent<Camera>();

        GameObject canvas = Ui("PF_StoryCanvas", null);
        canvas.AddComponent<StoryCanvasController>();
        Text("TXT_Dialogue", Ui("DialogueRoot", canvas.transform).transform, string.Empty);
        Transform memoRoot = Ui("MemoRoot", canvas.transform).transform;
        // Four rounds give twelve labels: TXT_Memo_01 to 04, TXT_Memo_Suc_01 to 04 and
        // TXT_Memo_Ending01 to 04. The last set has no underscore before its number.
        for (int i = 1; i <= 4; i++)
        {
            Text("TXT_Memo_0" + i, memoRoot, string.Empty);
            Text("TXT_Memo_Suc_0" + i, memoRoot, string.Empty);
            Text("TXT_Memo_Ending0" + i, memoRoot, string.Empty);
        }
        Text("TXT_MemoCloseHint", memoRoot, string.Empty);

        // DialogueManager lives on its own HUD object and writes through
        // StoryCanvasController.Active rather than through this object.
        Ui("UI_DialogueHUD", null).AddComponent<DialogueManager>();
        Ui("UI_GameplayCanvas", null).AddComponent<TownUIController>();
    }

    private static InputActionAsset GameplayActions()
    {
        // An asset holding names only: one map, Gameplay, with seven actions and no bindings set
        // here.
        InputActionAsset asset = new InputActionAsset();
        InputActionMap map = asset.AddActionMap("Gameplay");
        foreach (string action in new[] { "Move", "Look", "Sprint", "Interact", "Memo", "Hint", "Cancel" })
            map.AddAction(action);
        return asset;
    }

    /// <summary>
    /// One language's group; its button panel is a base panel the settings panel hides, while
    /// MainMenuLanguageController shows only the current language's group.
    /// </summary>
    private static GameObject MenuGroup(Transform parent, string name, string start, string openSettings, SettingsPanelController settings)
    {
        // Two levels are built: the language root with the given name, and under it a MenuButtons
        // panel, which is what is returned.
        Transform panel = Ui("MenuButtons", Ui(name, parent).transform).transform;
        // The lambda looks up GameManager.Instance at click time, whereas settings.OpenSettings
        // below binds its instance now.
        TextButton("BTN_Start", panel, start, () => GameManager.Instance.StartNewGame());
        TextButton("BTN_Settings", panel, openSettings, settings.OpenSettings);
        return panel.gameObject;
    }

    private static void Sky(EnvironmentSkyController sky)
    {
        // Each profile's light intensity and ambient intensity are the same number, for example
        // 0.3 for night.
        EngineHost.SetField(sky, "dawn", SkyProfile(sky.transform, "Dawn", new Color(0.55f, 0.55f, 0.65f), 1f));
        EngineHost.SetField(sky, "night", SkyProfile(sky.transform, "Night", new Color(0.1f, 0.12f, 0.25f), 0.3f));
        EngineHost.SetField(sky, "sunset", SkyProfile(sky.transform, "Sunset", new Color(0.8f, 0.5f, 0.35f), 0.8f));
    }

    private static EnvironmentSkyController.EnvironmentProfile SkyProfile(Transform parent, string name, Color ambient, float intensity)
    {
        // Each profile gets its own Sky_<name> root under the sky object with a directional light
        // child. Its skybox material is built from the Skybox/Procedural shader and named
        // Skybox_<name>.
        GameObject root = Make("Sky_" + name, parent);
        Light sun = Make("Directional Light", root.transform).AddComponent<Light>();
        sun.type = LightType.Directional;
        sun.intensity = intensity;
        return new EnvironmentSkyController.EnvironmentProfile
        {
            profileName = name,
            root = root,
            directionalLight = sun,
            ambientColor = ambient,
            ambientIntensity = intensity,
            skybox = new Material(Shader.Find("Skybox/Procedural")) { name = "Skybox_" + name }
        };
    }

    private static GameObject Make(string name, Transform parent = null, Vector3 localPosition = default, float yaw = 0f)
    {
        GameObject go = new GameObject(name);
        // With worldPositionStays false and a null parent the object sits at the root, so
        // localPosition is also its world position.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        // Only yaw about Y is applied; FacingSouth's 180 turns forward to -Z.
        go.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
        return go;
    }

    private static GameObject Ui(string name, Transform parent)
    {
        // Passing RectTransform to the constructor gives the object a RectTransform instead of a
        // plain Transform. No position or size is set.
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    private static TMP_Text Text(string name, Transform parent, string text)
    {
        TextMeshProUGUI label = Ui(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>A UI Button with its label as the TXT_ child, its onClick wired as in the scene.</summary>
    private static TMP_Text TextButton(string name, Transform parent, string label, UnityAction onClick)
    {
        GameObject button = Ui(name, parent);
        button.AddComponent<Button>().onClick.AddListener(onClick);
        // The label name drops the first four characters, so BTN_LanguageEN gives TXT_LanguageEN.
        // Every caller passes a BTN_ name; a name shorter than four characters would throw
        // ArgumentOutOfRangeException.
        return Text("TXT_" + name.Substring("BTN_".Length), button.transform, label);
    }

    private static Slider VolumeSlider(string name, Transform parent)
    {
        Slider slider = Ui(name, parent).AddComponent<Slider>();
        slider.minValue = 0f;
        slider.maxValue = 1f;
        return slider;
    }

    private static void Box(GameObject target, Vector3 center, Vector3 size, bool trigger)
    {
        BoxCollider box = target.AddComponent<BoxCollider>();
        // Centre and size are in the object's local space, so its scale and rotation apply to the
        // box.
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
    }

    /// <summary>The scene's generic "[E]" object: a prompt and an onInteract listener.</summary>
    private static void Interactable(GameObject target, string prompt, UnityAction onInteract)
    {
        TownInteractable interactable = target.AddComponent<TownInteractable>();
        // A new UnityEvent with one listener is set as onInteract, replacing whatever the field
        // held.
        UnityEvent onInteractEvent = new UnityEvent();
        onInteractEvent.AddListener(onInteract);
        EngineHost.SetField(interactable, "prompt", prompt);
        EngineHost.SetField(interactable, "onInteract", onInteractEvent);
    }
}
