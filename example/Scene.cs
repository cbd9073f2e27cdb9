// The start's part of Unity: the scene and the prefabs that Unity would load from its scene and
// prefab files, built in code and wired as the scripts expect. Missing art is blank: renderers with
// a colour, silent clips with a length, particles with a duration.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using torvavan.headshot.Game;
using torvavan.headshot.Player;
using torvavan.headshot.Player.Alertness;
using torvavan.headshot.Player.Boosting;
using torvavan.headshot.Player.Farts;
using torvavan.headshot.Stats;
using Unity.Netcode;
using Unity.Netcode.Components;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace torvavan.headshot.Example
{
    /// <summary>
    /// Builds every object the scripts need and wires their fields by hand. It also looks up live
    /// components by name for typed commands.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// Four corners of a 30 by 30 square around the origin. Each one becomes a PlayerSpawnPoint
        /// under the spawner.
        /// </summary>
        public static readonly Vector3[] SpawnPoints =
            { new(-15, 0, -15), new(15, 0, -15), new(-15, 0, 15), new(15, 0, 15) };

        /// <summary>
        /// BuildObjects is handed to Engine.LoadScene rather than called directly, so the engine
        /// runs it as its scene load.
        /// </summary>
        public static void Build() => Engine.LoadScene(BuildObjects);

        /// <summary>A live object's component by the object's name; controls only while shown.</summary>
        public static T Find<T>(string name) where T : Component =>
            Engine.Live<T>().FirstOrDefault(c => string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase) &&
                                                 (c is not Behaviour b || b.isActiveAndEnabled || c is Canvas));

        /// <summary>
        /// The prefabs are built first because the player prefab takes the camera focus, death
        /// effects, scrap and fart prefabs. Scrap in turn needs the collect effect's NetworkObject.
        /// The network manager is built after them so it can register them.
        /// </summary>
        static void BuildObjects()
        {
            // The camera sits 10 up and 20 back. Its MainCamera tag is what lets Camera.main, used
            // in Program.Show, find it.
            var camera = Obj("Main Camera", null, new Vector3(0, 10, -20));
            camera.tag = "MainCamera";
            Add<Camera>(camera);
            Add<ParentConstraint>(camera);

            var cameraFocus = CameraFocusPrefab();
            var deathFx = DeathEffectsPrefab();
            // The collect effect is a network prefab whose one-second particles destroy their
            // object when they stop.
            var collectFx = Prefab("CollectEffect");
            Add<NetworkObject>(collectFx);
            Particles(collectFx, 1, ParticleSystemStopAction.Destroy);
            var scrap = ScrapPrefab(collectFx.GetComponent<NetworkObject>());
            var fart = FartPrefab();
            var player = PlayerPrefab(cameraFocus, deathFx, scrap, fart);

            var managerObject = Obj("NetworkManager");
            var manager = Add<NetworkManager>(managerObject);
            // The transport sits on the same object as the manager. The player prefab and the
            // three spawnable prefabs are registered here, in the manager's config, before the
            // scene finishes loading.
            manager.NetworkConfig.NetworkTransport = Add<UnityTransport>(managerObject);
            manager.NetworkConfig.PlayerPrefab = player.gameObject;
            manager.NetworkConfig.Prefabs.AddRange(new[] { scrap.gameObject, collectFx, fart.gameObject });
            Add<Network>(Obj("Network")).m_NetworkManager = manager;
            Add<GameConfigManager>(Obj("GameConfigManager"));
            Add<ResolutionManager>(Obj("ResolutionManager"));
            Add<VolumeManager>(Obj("VolumeManager"));
            // PlayerColourService gets eight colours: the six primary and secondary colours, plus
            // orange and purple.
            Add<PlayerColourService>(Obj("PlayerColourService")).m_Colours = new List<Color>
            {
                Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta,
                new(1, 0.5f, 0), new(0.5f, 0, 1),
            };

            var spawner = Add<PlayerSpawner>(Obj("PlayerSpawner"));
            foreach (var point in SpawnPoints) Add<PlayerSpawnPoint>(Obj("PlayerSpawnPoint", spawner.transform, point));
            // The spawn placeholder carries BlocksPlayerSpawn and a trigger 1 by 2 by 1. The
            // trigger is centred one unit up, so it covers heights 0 to 2 above its origin.
            var placeholder = Prefab("SpawnPlaceholder");
            Add<BlocksPlayerSpawn>(placeholder);
            Add<BoxCollider>(placeholder, c => (c.isTrigger, c.size, c.center) = (true, new Vector3(1, 2, 1), Vector3.up));
            Particles(placeholder, 1, ParticleSystemStopAction.Destroy); // gone once the player stands there
            spawner.m_PlayerPlaceholderPrefab = placeholder;

            // The floor is a 100 by 100 box, 1 thick, centred half a unit down. Its top face is at
            // y = 0 (−0.5 + 0.5), where players stand.
            var floor = Obj("Floor");
            floor.tag = Tags.Floor;
            Add<BoxCollider>(floor, c => (c.size, c.center) = (new Vector3(100, 1, 100), new Vector3(0, -0.5f, 0)));
            Renderer(floor, new Color(0.4f, 0.4f, 0.4f));

            // The menu is built before the HUD because StatsManager in BuildHud takes the
            // MenuManager.
            var menuManager = Add<MenuManager>(Obj("MenuManager"));
            menuManager.m_Menu = MenuCanvas();
            BuildHud(menuManager);
            BuildNetworkObjects(cameraFocus, scrap);
        }

        /// <summary>
        /// The menu canvas starts hidden. Its object names are the names typed commands use,
        /// matched ignoring case, as in "click Host" or "type Port 7777".
        /// </summary>
        static Menu MenuCanvas()
        {
            var canvas = Canvas("Menu", false);
            var menu = Add<Menu>(canvas.gameObject);
            menu.m_Canvas = canvas;
            menu.m_CloseButton = Button(canvas.transform, "Close");
            menu.m_QuitButton = Button(canvas.transform, "Quit");
            menu.m_ConnectPanel = Obj("ConnectPanel", canvas.transform);
            menu.m_ServerIpInput = InputField(menu.m_ConnectPanel.transform, "Address");
            menu.m_ServerPortInput = InputField(menu.m_ConnectPanel.transform, "Port");
            menu.m_HostButton = Button(menu.m_ConnectPanel.transform, "Host");
            menu.m_JoinButton = Button(menu.m_ConnectPanel.transform, "Join");
            menu.m_DisconnectPanel = Obj("DisconnectPanel", canvas.transform);
            // The disconnect panel starts inactive. Scene.Find skips hidden controls, so "click
            // Disconnect" fails until something shows the panel.
            menu.m_DisconnectPanel.SetActive(false);
            menu.m_DisconnectButton = Button(menu.m_DisconnectPanel.transform, "Disconnect");
            menu.m_SensitivityInput = InputField(canvas.transform, "Sensitivity");
            menu.m_VerticalSensitivityInput = InputField(canvas.transform, "VerticalSensitivity");
            menu.m_Resolution = Add<TMP_Dropdown>(Obj("Resolution", canvas.transform));
            menu.m_StatsToggle = Add<Toggle>(Obj("Stats", canvas.transform));
            menu.m_VolumeSlider = Add<Slider>(Obj("Volume", canvas.transform));
            return menu;
        }

        /// <summary>
        /// Builds the on-screen displays and scene-wide services. Each one gets its canvas, texts
        /// and sources wired in.
        /// </summary>
        static void BuildHud(MenuManager menuManager)
        {
            // The frame-rate canvas starts shown with empty text. StatsManager receives both the
            // menu manager and this canvas's object.
            var statsCanvas = Canvas("FPS", true);
            var fps = Add<FpsMeter>(statsCanvas.gameObject);
            fps.m_Display = Text(statsCanvas.transform, "FrameRate", "");
            var stats = Add<StatsManager>(Obj("StatsManager"));
            stats.m_MenuManager = menuManager;
            stats.m_StatsDisplay = statsCanvas.gameObject;

            // Music is a networked object with a 180 s looping clip that plays on awake.
            // SyncedAudio and SetPlaybackVolume, at volume 1, both get the same source.
            var music = Obj("Music");
            Add<NetworkObject>(music);
            var musicSource = Audio(music, 180, true);
            musicSource.playOnAwake = true;
            Add<SyncedAudio>(music).m_AudioSource = musicSource;
            Add<SetPlaybackVolume>(music, v => (v.m_Volume, v.m_AudioSource) = (1, musicSource));

            // The console canvas is a child of the console object and starts hidden. Log lines are
            // made from a prefab whose DevConsoleOutputLog points at its own text.
            var console = Add<DevConsole>(Obj("DevConsole"));
            console.m_Canvas = Canvas("DevConsole", false, console.transform);
            console.m_Input = InputField(console.m_Canvas.transform, "Console");
            console.m_LogOutputContainer = Obj("Log", console.m_Canvas.transform).transform;
            var logLine = Prefab("LogLine");
            var logText = Add<TextMeshProUGUI>(logLine);
            Add<DevConsoleOutputLog>(logLine).m_Text = logText;
            console.m_LogOutputPrefab = logLine.GetComponent<DevConsoleOutputLog>();

            var scoreboard = Add<Scoreboard>(Obj("Scoreboard"));
            scoreboard.m_Canvas = Canvas("Scoreboard", false, scoreboard.transform);
            var renderer = Add<ScoreboardRenderer>(scoreboard.m_Canvas.gameObject);
            // The scores container and the row prefab are made with a RectTransform from the
            // start, because the Obj helper only gives a plain Transform.
            renderer.m_ScoresContainer = (RectTransform)new GameObject("Scores", typeof(RectTransform)).transform;
            renderer.m_ScoresContainer.SetParent(scoreboard.m_Canvas.transform);
            var row = Engine.Prefab(new GameObject("Row", typeof(RectTransform)));
            // Each row prefab holds name, kills and deaths texts for the ScoreboardItem.
            var item = Add<ScoreboardItem>(row);
            item.m_Name = Text(row.transform, "Name", "");
            item.m_Kills = Text(row.transform, "Kills", "");
            item.m_Deaths = Text(row.transform, "Deaths", "");
            renderer.m_ItemPrefab = item;

            // The boost canvas is shown, but its label and slider start inactive.
            var boostCanvas = Canvas("BoostMeter", true);
            var meter = Add<BoostMeter>(boostCanvas.gameObject);
            meter.m_Label = Text(boostCanvas.transform, "BoostLabel", "Boost");
            meter.m_Meter = Add<Slider>(Obj("Boost", boostCanvas.transform));
            meter.m_Label.gameObject.SetActive(false);
            meter.m_Meter.gameObject.SetActive(false);

            var juiceCanvas = Canvas("FartJuice", true);
            var juice = Add<FartJuiceIndicator>(juiceCanvas.gameObject);
            // The juice image starts at alpha 0, so it is fully transparent until something raises
            // its alpha.
            juice.m_Image = Add<Image>(Obj("Juice", juiceCanvas.transform), i => i.color = new Color(0.4f, 0.8f, 0.1f, 0));

            var alertAudio = Add<AlertAudio>(Obj("AlertAudio"));
            // Two looping layers of 2.58 × 8 = 20.64 s each. Layer 0's curve rises from 0 to 1 as
            // alertness goes from 0 to 0.5; layer 1's rises over 0.3 to 1.
            alertAudio.m_AudioSources = new[] { (0f, 0.5f), (0.3f, 1f) }.Select((range, i) => new AlertAudio.AlertAudioSource
            {
                m_Source = Audio(Obj($"AlertLayer{i}", alertAudio.transform), 2.58f * 8, true),
                m_AlertnessVolumeCurve = AnimationCurve.Linear(range.Item1, 0, range.Item2, 1),
            }).ToArray();

            var alertVisual = Add<AlertVisual>(Obj("AlertVisual"));
            var profile = new VolumeProfile { components = { new Vignette() } };
            // Post-processing volume with a vignette in its profile, for AlertVisual to use.
            alertVisual.m_Volume = Add<Volume>(Obj("Volume"), v => v.sharedProfile = profile);
            // Two levels, each with its own hidden canvas and tint. Alert1 covers 0.1 to 0.5 with
            // a yellow tint and vignette 0.3. Alert2 covers 0.5 to 1.01 with a red tint and
            // vignette 0.5 (0.3 + 0.2 × 1).
            alertVisual.m_Levels = new[] { (0.1f, 0.5f, new Color(1, 0.8f, 0, 0.3f)), (0.5f, 1.01f, new Color(1, 0, 0, 0.5f)) }
                .Select((level, i) =>
                {
                    var visual = Canvas($"Alert{i + 1}", false);
                    Add<Image>(Obj("Tint", visual.transform), image => image.color = level.Item3);
                    return new AlertVisual.AlertLevel
                    {
                        m_MinAlertLevel = level.Item1, m_MaxExAlertLevel = level.Item2, m_Visual = visual.gameObject,
                        m_VignetteIntensity = 0.3f + 0.2f * i,
                    };
                }).ToList();

            // The quiet zone is a trigger 8 by 4 by 8 at (0, 1, 40). It spans z 36 to 44 and y −1
            // to 3, away from the spawn square.
            var quietZone = Obj("QuietZone", null, new Vector3(0, 1, 40));
            Add<BoxCollider>(quietZone, c => (c.isTrigger, c.size) = (true, new Vector3(8, 4, 8)));
            Add<StopAlertnessAudioWhileInTrigger>(quietZone).m_AlertAudio = alertAudio;
        }

        /// <summary>
        /// Builds the networked objects that belong to the scene itself rather than being spawned
        /// from prefabs.
        /// </summary>
        static void BuildNetworkObjects(CameraFocus cameraFocus, Scrap scrap)
        {
            var round = Obj("RoundManager");
            Add<NetworkObject>(round);
            var roundManager = Add<RoundManager>(round);
            roundManager.m_CameraFocusPrefab = cameraFocus;
            // The win dialog starts hidden, with an empty winner text and a swatch image.
            var winCanvas = Canvas("WinDialog", false);
            var win = Add<WinDialog>(winCanvas.gameObject);
            win.m_WinnerName = Text(winCanvas.transform, "Winner", "");
            win.m_Swatch = Add<Image>(Obj("Swatch", winCanvas.transform));
            roundManager.m_WinDialog = win;

            var scrapSpawner = Obj("ScrapSpawner");
            Add<NetworkObject>(scrapSpawner);
            var spawner = Add<ScrapSpawner>(scrapSpawner);
            spawner.m_ScrapPrefab = scrap;
            // The scrap spawn point is half a unit above the spawner. Its spawn sound is a
            // one-second clip that does not loop.
            spawner.m_SpawnPoint = Obj("ScrapSpawnPoint", scrapSpawner.transform, new Vector3(0, 0.5f, 0)).transform;
            spawner.m_SpawnAudio = Audio(scrapSpawner, 1, false);

            var alertnessManager = Obj("AlertnessManager");
            Add<NetworkObject>(alertnessManager);
            Add<AlertnessManager>(alertnessManager);

            // The fall trigger is 1000 by 10 by 1000, centred at y = −30, so it spans y −35 to
            // −25, well below the floor's top at 0.
            var fall = Obj("FallRespawn", null, new Vector3(0, -30, 0));
            Add<NetworkObject>(fall);
            Add<RespawnPlayerOnFall>(fall);
            Add<BoxCollider>(fall, c => (c.isTrigger, c.size) = (true, new Vector3(1000, 10, 1000)));
        }

        /// <summary>
        /// Builds the player prefab: root scripts, feet, body, boost stages and head. It then wires
        /// their references to each other and binds input actions to script methods.
        /// </summary>
        static NetworkObject PlayerPrefab(CameraFocus cameraFocus, PlayerDeathEffects deathFx, Scrap scrap, Fart fart)
        {
            var root = Prefab("Player");
            root.tag = Tags.Player;
            var networkObject = Add<NetworkObject>(root);
            var rootTransform = Add<NetworkTransform>(root);
            // The body's CharacterController is centred one unit up.
            var body = Add<CharacterController>(root, c => c.center = Vector3.up);
            Add<BlocksPlayerSpawn>(root);
            var input = Add<PlayerInput>(root);
            var controls = Add<PlayerControls>(root);
            var life = Add<PlayerLife>(root);
            var data = Add<PlayerData>(root);
            var modifiers = Add<PlayerModifiers>(root);
            var colour = Add<PlayerColour>(root);
            var sniffer = Add<Sniffer>(root);
            var farter = Add<Farter>(root);
            var fartsIfNotMoving = Add<FartsIfNotMoving>(root);
            var alertness = Add<Alertness>(root);
            var console = Add<DevConsoleController>(root);
            var sudoku = Add<EditorSudoku>(root);
            var attachCamera = Add<AttachCameraToLocalPlayer>(root);
            var preWarmer = Add<DeathFxPreWarmer>(root);
            Add<DisableControlsForNonLocalPlayers>(root);
            var scoreboard = Add<ScoreboardController>(root);
            var booster = Add<Booster>(root);
            var animator = Add<Animator>(root);

            // The feet trigger, 0.8 by 0.2 by 0.8, sits at the root's origin. IsOnGround there
            // reports to the player's modifiers.
            var feet = Obj("Feet", root.transform);
            Add<BoxCollider>(feet, c => (c.isTrigger, c.size) = (true, new Vector3(0.8f, 0.2f, 0.8f)));
            var onGround = Add<IsOnGround>(feet);
            onGround.m_PlayerModifiers = modifiers;
            // The body is one unit up and white. PlayerColour gets this renderer and the head's to
            // tint.
            var bodyRenderer = Renderer(Obj("Body", root.transform, Vector3.up), Color.white);

            // Each tuple is burn rate, charge rate and speed multiplier; stage 2, for example, is
            // 0.8, 0.15 and 1.5. Only stage 1 starts active. Each stage's idle and boosting
            // effects start inactive, and its looping particles do not play on awake.
            booster.m_Stages = new[] { (1f, 0.1f, 1.2f), (0.8f, 0.15f, 1.5f), (0.6f, 0.2f, 2f) }.Select((s, i) =>
            {
                var stage = Add<BoostStage>(Obj($"BoostStage{i + 1}", root.transform, new Vector3(0, 1, -0.5f)));
                (stage.m_BurnRate, stage.m_ChargeRate, stage.m_BoostSpeedMultiplier) = s;
                stage.m_IdleFx = Obj("IdleFx", stage.transform);
                stage.m_BoostingFx = Obj("BoostingFx", stage.transform);
                Add<BoostFx>(stage.m_BoostingFx).m_Particles = Particles(stage.m_BoostingFx, 1, default, true);
                stage.m_IdleFx.SetActive(false);
                stage.m_BoostingFx.SetActive(false);
                if (i > 0) stage.gameObject.SetActive(false);
                return stage;
            }).ToArray();

            // The head base is 2.3 up, with its own small CharacterController. Both it and the
            // head sync their transforms in local space, relative to their parents.
            var headBase = Obj("HeadBase", root.transform, new Vector3(0, 2.3f, 0));
            Add<NetworkTransform>(headBase).InLocalSpace = true;
            Add<CharacterController>(headBase, c => (c.radius, c.height) = (0.3f, 0.6f));
            var shoot = Add<ShootControls>(headBase);
            var head = Obj("Head", headBase.transform);
            Add<NetworkTransform>(head).InLocalSpace = true;
            var headRenderer = Renderer(head, Color.white);
            // The camera mount is 1 above and 6 behind the head, and its CameraZoom reads the
            // shoot controls.
            var mount = Obj("CameraMount", head.transform, new Vector3(0, 1, -6));
            Add<CameraZoom>(mount).m_ShootControls = shoot;

            (shoot.m_Head, shoot.m_HeadBase, shoot.m_Body) = (head.transform, headBase.transform, root.transform);
            (shoot.m_PlayerControls, shoot.m_PlayerModifiers, shoot.m_Booster) = (controls, modifiers, booster);
            (shoot.m_Animator, shoot.m_PlayerLife) = (Add<Animator>(headBase), life);
            (controls.m_CameraMount, controls.m_IsOnGround, controls.m_Body) = (mount.transform, onGround, root.transform);
            (controls.m_Animator, controls.m_Head, controls.m_PlayerModifiers, controls.m_PlayerLife) =
                (animator, head.transform, modifiers, life);
            controls.m_JumpHeight = 5; // the script's default (1) lifts the feet 6 cm, never off the floor
            (life.m_DeathEffectsPrefab, life.m_NetworkTransform, life.m_ShootControl) = (deathFx, rootTransform, shoot);
            (life.m_PlayerControls, life.m_PlayerData, life.m_Body) = (controls, data, body);
            (life.m_CameraFocusPrefab, life.m_FartsIfNotMoving, life.m_Sniffer, life.m_ScrapPrefab) =
                (cameraFocus, fartsIfNotMoving, sniffer, scrap);
            (colour.m_PlayerData, colour.m_Renderers) = (data, new[] { bodyRenderer, headRenderer });
            (farter.m_FartPrefab, farter.m_PlayerControls, farter.m_PlayerLife) = (fart, controls, life);
            fartsIfNotMoving.m_Farter = farter;
            alertness.m_PlayerLife = life;
            sudoku.m_PlayerLife = life;
            attachCamera.m_CameraMount = mount.transform;
            preWarmer.m_DeathEffectsPrefab = deathFx;

            // Binds action names to script methods. These are the names Program.Run sends. Look is
            // bound to both PlayerControls and ShootControls, and Zoom to both ZoomIn and ZoomOut,
            // so one typed action reaches two methods.
            void Bind(string action, Component target, string method) => input.Bind(action, target, method);
            Bind("Move", controls, nameof(PlayerControls.Move));
            Bind("Look", controls, nameof(PlayerControls.Look));
            Bind("Look", shoot, nameof(ShootControls.Look));
            Bind("Jump", controls, nameof(PlayerControls.Jump));
            Bind("Sprint", controls, nameof(PlayerControls.Sprint));
            Bind("Crouch", controls, nameof(PlayerControls.Crouch));
            Bind("Shoot", shoot, nameof(ShootControls.Shoot));
            Bind("Boost", booster, nameof(Booster.Boost));
            Bind("Fart", farter, nameof(Farter.Fart));
            Bind("Scoreboard", scoreboard, nameof(ScoreboardController.ToggleScoreboard));
            Bind("Console", console, nameof(DevConsoleController.ToggleDevConsole));
            Bind("Zoom", mount.GetComponent<CameraZoom>(), nameof(CameraZoom.ZoomIn));
            Bind("Zoom", mount.GetComponent<CameraZoom>(), nameof(CameraZoom.ZoomOut));
            Bind("Suicide", sudoku, nameof(EditorSudoku.KillMeImHereKillMeCmonDoItDoItNowKillMe));
            return networkObject;
        }

        /// <summary>
        /// The camera focus prefab has its animator disabled, a parent constraint, and a mount 3 up
        /// and 8 behind.
        /// </summary>
        static CameraFocus CameraFocusPrefab()
        {
            var root = Prefab("CameraFocus");
            var focus = Add<CameraFocus>(root);
            focus.m_Animator = Add<Animator>(root, a => a.enabled = false);
            focus.m_ParentConstraint = Add<ParentConstraint>(root);
            focus.m_CameraMount = Obj("Mount", root.transform, new Vector3(0, 3, -8)).transform;
            return focus;
        }

        /// <summary>
        /// The death effects last at least 1 s. Their particles run 2 s and stop with a callback.
        /// Their audio source gets no clip of its own; the two clips of 1.5 and 2 s go to
        /// PlayerDeathAudio.
        /// </summary>
        static PlayerDeathEffects DeathEffectsPrefab()
        {
            var root = Prefab("DeathEffects");
            var effects = Add<PlayerDeathEffects>(root);
            effects.m_MinDuration = 1;
            var particles = Obj("DeathParticles", root.transform);
            effects.m_playerDeathParticles = Add<PlayerDeathParticles>(particles);
            effects.m_playerDeathParticles.m_Particles = Particles(particles, 2, ParticleSystemStopAction.Callback);
            var audio = Obj("DeathAudio", root.transform);
            effects.m_playerDeathAudio = Add<PlayerDeathAudio>(audio);
            effects.m_playerDeathAudio.m_AudioSource = Audio(audio, 0, false);
            effects.m_playerDeathAudio.m_Clips = new[] { Clip("Death1", 1.5f), Clip("Death2", 2) };
            Renderer(root, Color.white);
            return effects;
        }

        /// <summary>
        /// Scrap is a networked prefab with a sphere trigger and a brown renderer. It spawns the
        /// collect effect on collection.
        /// </summary>
        static Scrap ScrapPrefab(NetworkObject collectFx)
        {
            var root = Prefab("Scrap");
            Add<NetworkObject>(root);
            Add<Scrap>(root).m_OnCollectPrefab = collectFx;
            Add<SphereCollider>(root, c => c.isTrigger = true);
            Renderer(root, new Color(0.7f, 0.5f, 0.2f));
            return root.GetComponent<Scrap>();
        }

        /// <summary>
        /// The fart cloud has two noises of 0.6 and 1.2 s and a 2.5-radius trigger. Its speed curve
        /// rises from 0.5 at 0 to 1 at 3, and its juice curve falls from 1 at 0 to 0 at 3.
        /// </summary>
        static Fart FartPrefab()
        {
            var root = Prefab("FartCloud");
            Add<NetworkObject>(root);
            var fart = Add<Fart>(root);
            fart.m_AudioSource = Audio(root, 0, false);
            fart.m_FartNoises = new[] { 0.6f, 1.2f }.Select((length, i) => new Fart.FartNoise { m_Clip = Clip($"Fart{i + 1}", length) })
                .ToArray();
            fart.m_FartedOnSpeedCurve = AnimationCurve.Linear(0, 0.5f, 3, 1);
            fart.m_FartJuiceIndicatorCurve = AnimationCurve.Linear(0, 1, 3, 0);
            Add<SphereCollider>(root, c => (c.isTrigger, c.radius) = (true, 2.5f));
            Renderer(root, new Color(0.5f, 0.7f, 0.2f));
            return fart;
        }

        static GameObject Prefab(string name) => Engine.Prefab(new GameObject(name));

        /// <summary>
        /// SetParent keeps local values, so localPosition is relative to the parent. A null parent
        /// leaves the object at the scene root.
        /// </summary>
        static GameObject Obj(string name, Transform parent = null, Vector3 localPosition = default)
        {
            var gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent, false);
            gameObject.transform.localPosition = localPosition;
            return gameObject;
        }

        /// <summary>
        /// The setup callback runs right after AddComponent, before the caller receives the
        /// component.
        /// </summary>
        static T Add<T>(GameObject gameObject, Action<T> setup = null) where T : Component
        {
            var component = gameObject.AddComponent<T>();
            setup?.Invoke(component);
            return component;
        }

        /// <summary>
        /// Each renderer gets its own material, named after its object and carrying the given
        /// colour.
        /// </summary>
        static Renderer Renderer(GameObject gameObject, Color colour) =>
            Add<MeshRenderer>(gameObject, r => r.sharedMaterial = new Material { name = gameObject.name, color = colour });

        /// <summary>
        /// Silent mono clip at 1000 samples a second, so the sample count is seconds × 1000,
        /// truncated. For example, 1.5 s gives 1500 samples and 20.64 s gives 20640.
        /// </summary>
        static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);

        /// <summary>
        /// A clip length of zero or less leaves the source without a clip.
        /// </summary>
        static AudioSource Audio(GameObject gameObject, float clipSeconds, bool loop) => Add<AudioSource>(gameObject, s =>
            (s.clip, s.loop) = (clipSeconds > 0 ? Clip(gameObject.name, clipSeconds) : null, loop));

        /// <summary>
        /// Looping systems do not play on awake; one-shot systems do, and they stop after duration
        /// with the given stop action.
        /// </summary>
        static ParticleSystem Particles(GameObject gameObject, float duration, ParticleSystemStopAction stop, bool loop = false)
        {
            var particles = Add<ParticleSystem>(gameObject);
            var main = particles.main;
            (main.duration, main.stopAction, main.loop, main.playOnAwake) = (duration, stop, loop, !loop);
            return particles;
        }

        /// <summary>
        /// A canvas not shown has its object deactivated. Scene.Find still returns the canvas
        /// itself, but not the controls under it.
        /// </summary>
        static Canvas Canvas(string name, bool shown, Transform parent = null)
        {
            var canvas = Add<Canvas>(Obj(name, parent));
            canvas.gameObject.SetActive(shown);
            return canvas;
        }

        /// <summary>
        /// Text object with its starting text already set.
        /// </summary>
        static TextMeshProUGUI Text(Transform parent, string name, string text) =>
            Add<TextMeshProUGUI>(Obj(name, parent), t => t.text = text);

        static Button Button(Transform parent, string name) => Add<Button>(Obj(name, parent));

        static TMP_InputField InputField(Transform parent, string name) => Add<TMP_InputField>(Obj(name, parent));
    }
}
