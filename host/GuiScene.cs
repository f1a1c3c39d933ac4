// The "GUI" scene: GUIManager and every menu and HUD under its root, which outlives the world loads.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static OutcastHost.Build;

namespace OutcastHost
{
    /// <summary>
    /// A static builder for the "GUI" scene; Game.RegisterScenes maps Name to Create.
    /// </summary>
    static class GuiScene
    {
        public const string Name = "GUI";
        /// <summary>
        /// The length in seconds of the three intro soundtracks, 7 s past the last subtitle.
        /// </summary>
        public const float IntroLength = 485f;

        // The icons the scripts ask GUIManager for by name (the plugin's representation names are more).
        static readonly string[] IconNames = { "0O2", "0simple_g", "0tracer1", "0phot_gun1", "0perfo1", "0g_launcher", "0seeker_gun" };

        /// <summary>
        /// Wires GUIManager's fields first, then the canvases, the shared prefab holder, and the
        /// panels built by the Create helpers. The prefab holder is made before CreateHudPrefabs,
        /// CreateOptions, CreateHud and CreateOnboardComputer, all of which put their prefabs in
        /// it.
        /// </summary>
        public static void Create()
        {
            GameObject root = new GameObject("GUI");
            Transform r = root.transform;
            // Woken before GUIManager, which uses both in its Awake.
            Node("GUIAnimSystem", r, typeof(GUIAnimSystem));
            // The input module shares the EventSystem node; GUIManager keeps a link to it.
            GameObject eventSystem = Node("EventSystem", r, typeof(EventSystem), typeof(StandaloneInputModule));
            GUIManager gui = root.AddComponent<GUIManager>();
            gui.LinkedStandaloneInputModule = eventSystem.GetComponent<StandaloneInputModule>();
            MusicManager music = Node("Music", r, typeof(AudioSource), typeof(MusicManager)).GetComponent<MusicManager>();
            // A single 1 s track.
            music.Tracks = new[] { new AudioClip("Neige", 1f) };
            // This is the same object as SoundManager's musicGroup, because both scenes read the
            // static field.
            music.GetComponent<AudioSource>().outputAudioMixerGroup = GameManagerScene.MusicGroup;
            // The HUD camera has its own AudioListener, which GUIManager keeps a reference to.
            gui.HUDCameraGameObject = Node("HUDCamera", r, typeof(Camera), typeof(AudioListener));
            gui.HudCameraAudioListener = gui.HUDCameraGameObject.GetComponent<AudioListener>();
            gui.SelectAudioSource = Add<AudioSource>("SelectSound", r);
            gui.ClickAudioSource = Add<AudioSource>("ClickSound", r);
            // Both sources are set not to play when they wake, and each gets a 0.2 s clip.
            gui.SelectAudioSource.playOnAwake = gui.ClickAudioSource.playOnAwake = false;
            gui.SelectAudioSource.clip = new AudioClip("Select", 0.2f);
            gui.ClickAudioSource.clip = new AudioClip("Click", 0.2f);
            // ConvertAll makes one blank sprite per entry of IconNames, in the same order, which
            // gives seven.
            gui.IconesSprites = Array.ConvertAll(IconNames, BlankSprite);
            gui.SmileyHappy = BlankSprite("SmileyHappy");
            gui.SmileyNeutral = BlankSprite("SmileyNeutral");
            gui.SmileyAngry = BlankSprite("SmileyAngry");
            gui.PlayerMarkerMaterial = BlankMaterial("PlayerMarker");
            gui.RedMarkerMaterial = BlankMaterial("RedMarker");
            gui.BlueMarkerMaterial = BlankMaterial("BlueMarker");
            gui.LightBlueMarkerMaterial = BlankMaterial("LightBlueMarker");
            gui.BrownMarkerMaterial = BlankMaterial("BrownMarker");
            gui.GreenMarkerMaterial = BlankMaterial("GreenMarker");
            gui.GreyMarkerMaterial = BlankMaterial("GreyMarker");

            // Canvas3D holds the menus, the HUD and the viewers; OverlayCanvas holds only the two
            // system texts, which start hidden.
            gui.Canvas3D = Ui("Canvas3D", r, typeof(Canvas), typeof(CanvasScaler)).GetComponent<Canvas>();
            Transform canvas = gui.Canvas3D.transform;
            gui.OverlayCanvas = Ui("OverlayCanvas", r, typeof(Canvas)).GetComponent<Canvas>();
            gui.SystemText = Hidden(Ui("SystemText", gui.OverlayCanvas.transform, typeof(Text)));
            gui.EngagementText = Hidden(Ui("EngagementText", gui.OverlayCanvas.transform, typeof(Text)));
            gui.ActorHUDRoot = Ui("ActorHUDRoot", canvas);

            // This holder is hidden; every template built below is placed in it.
            Transform prefabs = Hidden(Node("Prefabs", r)).transform;
            CreateHudPrefabs(gui, prefabs);

            gui.MainMenuGameObject = CreateMainMenu(canvas);
            gui.OptionsInOutAnimation = CreateOptions(canvas, prefabs);
            CreatePieMenu(canvas);
            CreateHud(canvas, prefabs);
            CreateMap(r, canvas);
            CreateOnboardComputer(canvas, prefabs);

            // The viewer and its children live on Canvas3D.
            ImageViewer viewer = AddUi<ImageViewer>("ImageViewer", canvas);
            // The documents' art is not here: a blank placeholder under each name the viewer lists.
            viewer.ImageNames = new[] { "Document" };
            // Each name in ImageNames gets a placeholder under "Images/", so a name added to the
            // list is covered without any further code.
            foreach (string image in viewer.ImageNames)
            {
                Resources.Register("Images/" + image, BlankSprite(image));
            }
            viewer.ImageView = AddUi<Image>("ImageView", viewer.transform);
            // Only the Wait image's transform is kept, and both images start hidden.
            viewer.WaitImage = AddUi<Image>("Wait", viewer.transform).transform;
            Hidden(viewer.ImageView.gameObject);
            Hidden(viewer.WaitImage.gameObject);

            // TheEnd needs its CanvasGroup on the same object, which is linked on the next line.
            TheEnd theEnd = Ui("TheEnd", canvas, typeof(CanvasGroup), typeof(TheEnd)).GetComponent<TheEnd>();
            theEnd.MainCanvasGroup = theEnd.GetComponent<CanvasGroup>();
            theEnd.TheEndText = AddUi<Text>("TheEndText", theEnd.transform);
            Hidden(theEnd.TheEndText.gameObject);
            theEnd.CompletionCanvasGroup = AddUi<CanvasGroup>("Completion", theEnd.transform);
            theEnd.MainProgression = AddUi<Text>("MainProgression", theEnd.CompletionCanvasGroup.transform);
            theEnd.SubProgression = AddUi<Text>("SubProgression", theEnd.CompletionCanvasGroup.transform);
            // The completion group and its two progression texts start hidden.
            Hidden(theEnd.CompletionCanvasGroup.gameObject);
            theEnd.Credits = Hidden(Ui("Credits", canvas, typeof(Credits)));
            // The credits area is 1920 by 4000 units.
            theEnd.Credits.GetComponent<RectTransform>().sizeDelta = new Vector2(1920f, 4000f);

            IntroMovie intro = Node("IntroMovie", r, typeof(AudioSource), typeof(IntroMovie)).GetComponent<IntroMovie>();
            intro.LinkedAudioSource = intro.GetComponent<AudioSource>();
            // The intro's soundtracks run past its last subtitle (IntroSubtitles: 478 s).
            intro.EnglishAudioClip = new AudioClip("IntroEnglish", IntroLength);
            intro.FrenchAudioClip = new AudioClip("IntroFrench", IntroLength);
            intro.GermanAudioClip = new AudioClip("IntroGerman", IntroLength);
            intro.VideoMaterialXB1 = BlankMaterial("VideoXB1");
            intro.VideoMaterialPS4 = BlankMaterial("VideoPS4");
            intro.QuadRenderer = Add<MeshRenderer>("Quad", intro.transform);
            // The intro renders through the HUD camera.
            intro.LinkedCamera = gui.HUDCameraGameObject.GetComponent<Camera>();
            intro.SubTitles = Hidden(Ui("IntroSubtitles", canvas, typeof(Text), typeof(IntroSubtitles)));
            // The subtitle component drives the Text on its own object.
            intro.SubTitles.GetComponent<IntroSubtitles>().LinkedText = intro.SubTitles.GetComponent<Text>();
            gui.IntroMovie = intro;
        }

        /// <summary>
        /// Adds a Text with the given text, empty by default.
        /// </summary>
        static Text Label(string name, Transform parent, string text = "")
        {
            Text label = AddUi<Text>(name, parent);
            label.text = text;
            return label;
        }

        // A button with its image and a label child.
        static Button NewButton(string name, Transform parent, string text = "")
        {
            // The Image and the Button share one node; the label is a child named "Text", which
            // LabelOf relies on.
            Button button = Ui(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
            Label("Text", button.transform, text);
            return button;
        }

        static Text LabelOf(Button button)
        {
            // Works only for buttons made by NewButton; without a "Text" child, Find returns null
            // and the GetComponent call throws.
            return button.transform.Find("Text").GetComponent<Text>();
        }

        // A panel shown and hidden through InOutAnimation; hidden at start.
        static InOutAnimation Panel(string name, Transform parent)
        {
            // GEAnim and InOutAnimation share the object, which is hidden before it is returned.
            GameObject go = Ui(name, parent, typeof(GEAnim), typeof(InOutAnimation));
            Hidden(go);
            return go.GetComponent<InOutAnimation>();
        }

        static GameObject CreateMainMenu(Transform canvas)
        {
            // The whole menu starts hidden.
            GameObject go = Hidden(Ui("MainMenu", canvas));
            MainMenu menu = go.AddComponent<MainMenu>();
            menu.MenuInOutAnimation = Panel("Menu", go.transform);
            Transform buttons = menu.MenuInOutAnimation.transform;
            menu.ContinueButton = NewButton("ContinueButton", buttons, "Continue");
            menu.NewGameButton = NewButton("NewGameButton", buttons, "New game");
            menu.LoadButton = NewButton("LoadButton", buttons, "Load");
            menu.OptionButton = NewButton("OptionsButton", buttons, "Options");
            // Extras is not stored on the menu, but it is still wired to OnExtrasButtonClick.
            Button extras = NewButton("ExtrasButton", buttons, "Extras");
            menu.QuitButton = NewButton("QuitButton", buttons, "Quit");
            menu.SwitchPlayersButton = NewButton("SwitchPlayersButton", buttons, "Switch players");
            // Switch players starts hidden, but its listener is still wired.
            Hidden(menu.SwitchPlayersButton.gameObject);
            menu.ContinueButton.onClick.AddListener(menu.OnContinueButtonClick);
            menu.NewGameButton.onClick.AddListener(menu.OnNewGameButtonClick);
            menu.LoadButton.onClick.AddListener(menu.OnLoadButtonClick);
            menu.OptionButton.onClick.AddListener(menu.OnOptionsButtonClick);
            extras.onClick.AddListener(menu.OnExtrasButtonClick);
            menu.QuitButton.onClick.AddListener(menu.OnExitButtonClick);
            menu.SwitchPlayersButton.onClick.AddListener(menu.OnSwitchPlayers);
            foreach (Button button in new[] { menu.ContinueButton, menu.NewGameButton, menu.LoadButton, menu.OptionButton, extras, menu.QuitButton, menu.SwitchPlayersButton })
            {
                // Every one of the seven buttons gets a GUISound.
                button.gameObject.AddComponent<GUISound>();
            }
            menu.CutterImage = AddUi<Image>("CutterImage", go.transform);
            menu.LogoImage = AddUi<Image>("LogoImage", go.transform);
            // The pad button starts hidden.
            menu.PadButtonTransform = Hidden(Ui("PadButton", go.transform, typeof(Image))).GetComponent<RectTransform>();
            menu.GamerPic = AddUi<RawImage>("GamerPic", go.transform);
            // The gamer picture and the gamer name start hidden.
            menu.GamerName = Label("GamerName", go.transform);
            Hidden(menu.GamerPic.gameObject);
            Hidden(menu.GamerName.gameObject);
            return go;
        }

        static InOutAnimation CreateOptions(Transform canvas, Transform prefabs)
        {
            // The panel is returned as GUIManager's OptionsInOutAnimation; the OptionsInterface
            // component sits on the panel.
            InOutAnimation panel = Panel("Options", canvas);
            OptionsInterface options = panel.gameObject.AddComponent<OptionsInterface>();
            Transform t = panel.transform;

            // The item template lives in the prefab holder and becomes ItemPrefab.
            OptionItem item = Ui("OptionItem", prefabs, typeof(OptionItem)).GetComponent<OptionItem>();
            item.NameText = Label("Name", item.transform);
            item.ValueText = Label("Value", item.transform);
            item.Background = AddUi<Image>("Background", item.transform);
            // Only the arrows' Images are stored, and the key button only as its GameObject.
            item.LeftArrow = NewButton("LeftArrow", item.transform).GetComponent<Image>();
            item.RightArrow = NewButton("RightArrow", item.transform).GetComponent<Image>();
            item.KeyButton = NewButton("KeyButton", item.transform).gameObject;
            // Each call goes through Call, with the method name written as nameof, so renaming the
            // method keeps the string in step.
            Call(item.LeftArrow, item, nameof(OptionItem.PreviousValue));
            Call(item.RightArrow, item, nameof(OptionItem.NextValue));
            Call(item.KeyButton, item, nameof(OptionItem.NewKey));
            options.ItemPrefab = item.gameObject;

            options.Tabs = Ui("Tabs", t);
            // All four tabs share the Tabs parent; each Button is linked to its own Image and
            // click handler.
            options.MainTabButton = NewButton("MainTab", options.Tabs.transform, "Main");
            options.AudioTabButton = NewButton("AudioTab", options.Tabs.transform, "Audio");
            options.KeyboardTabButton = NewButton("KeyboardTab", options.Tabs.transform, "Keyboard");
            options.GraphicsTabButton = NewButton("GraphicsTab", options.Tabs.transform, "Graphics");
            options.MainTabImage = options.MainTabButton.GetComponent<Image>();
            options.AudioTabImage = options.AudioTabButton.GetComponent<Image>();
            options.KeyboardTabImage = options.KeyboardTabButton.GetComponent<Image>();
            options.GraphicsTabImage = options.GraphicsTabButton.GetComponent<Image>();
            options.MainTabButton.onClick.AddListener(options.OnMainTabClick);
            options.AudioTabButton.onClick.AddListener(options.OnAudioTabClick);
            options.KeyboardTabButton.onClick.AddListener(options.OnKeyboardTabClick);
            options.GraphicsTabButton.onClick.AddListener(options.OnGraphicTabClick);

            // Four content roots with vertical layouts, one per tab.
            options.Content = Ui("Content", t, typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
            options.AudioContent = Ui("AudioContent", t, typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
            options.KeyboardContent = Ui("KeyboardContent", t, typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
            options.GraphicsContent = Ui("GraphicsContent", t, typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();

            Button reset = NewButton("ResetButton", t, "Reset");
            Button close = NewButton("CloseButton", t, "Close");
            reset.onClick.AddListener(options.Reset);
            close.onClick.AddListener(options.Close);
            options.ResetButtonImage = reset.GetComponent<Image>();
            options.CloseButtonImage = close.GetComponent<Image>();
            options.ResetButtonText = LabelOf(reset);
            options.CloseButtonText = LabelOf(close);
            // Both pad images are named "PadImage", each under its own button.
            options.ResetPadButtonImage = AddUi<Image>("PadImage", reset.transform);
            options.ClosePadButtonImage = AddUi<Image>("PadImage", close.transform);
            return panel;
        }

        // Pie buttons by index: 0 in the centre, then clockwise from the top.
        static readonly PieMenuButton.Positions[,] PiePositions =
        {
            { PieMenuButton.Positions.Center, PieMenuButton.Positions.Center },
            { PieMenuButton.Positions.Center, PieMenuButton.Positions.FullExtend },
            { PieMenuButton.Positions.MidExtend, PieMenuButton.Positions.MidExtend },
            { PieMenuButton.Positions.FullExtend, PieMenuButton.Positions.Center },
            { PieMenuButton.Positions.MidExtend, PieMenuButton.Positions.MinusMidExtend },
            { PieMenuButton.Positions.Center, PieMenuButton.Positions.MinusFullExtend },
            { PieMenuButton.Positions.MinusMidExtend, PieMenuButton.Positions.MinusMidExtend },
            { PieMenuButton.Positions.MinusFullExtend, PieMenuButton.Positions.Center },
            { PieMenuButton.Positions.MinusMidExtend, PieMenuButton.Positions.MidExtend },
        };

        /// <summary>
        /// Builds nine pie buttons, one per row of PiePositions; the loop bound 9 must match the
        /// number of rows.
        /// </summary>
        static void CreatePieMenu(Transform canvas)
        {
            PieMenu pie = Ui("PieMenu", canvas, typeof(CanvasGroup), typeof(PieMenu)).GetComponent<PieMenu>();
            pie.CanvasGroup = pie.GetComponent<CanvasGroup>();
            pie.Title = Ui("Title", pie.transform);
            pie.TitleText = Label("TitleText", pie.Title.transform);
            pie.DefaultButtonSprite = BlankSprite("PieButton");
            // Six weapon sprites.
            pie.WeaponSprites = BlankSprites("PieWeapon", 6);
            pie.PieMenuButtons = new PieMenuButton[9];
            for (int i = 0; i < 9; i++)
            {
                // The Button is on the pie button itself: selecting it reaches PieMenuButton.OnSelect.
                GameObject go = Hidden(Ui("PieButton" + i, pie.transform, typeof(Button), typeof(PieMenuButton)));
                PieMenuButton pieButton = go.GetComponent<PieMenuButton>();
                pieButton.Button = go.GetComponent<Button>();
                pieButton.Button.onClick.AddListener(pieButton.OnClick);
                // The row index gives the placement; for example i=3 takes (FullExtend, Center),
                // the right-hand slot.
                pieButton.PositionX = PiePositions[i, 0];
                pieButton.PositionY = PiePositions[i, 1];
                pieButton.Image = AddUi<Image>("Image", go.transform);
                pieButton.BackgroundImage = AddUi<Image>("Background", go.transform);
                pieButton.NormalContent = Ui("NormalContent", go.transform);
                pieButton.NormalText = Label("Text", pieButton.NormalContent.transform);
                pieButton.MoreIcone = Hidden(Ui("More", pieButton.NormalContent.transform, typeof(Image)));
                pieButton.LocatorIcone = Hidden(Ui("Locator", pieButton.NormalContent.transform, typeof(Image)));
                pieButton.WeaponContent = Ui("WeaponContent", go.transform);
                pieButton.WeaponText = Label("Text", pieButton.WeaponContent.transform);
                pieButton.WeaponAmmoImage = AddUi<Image>("AmmoImage", pieButton.WeaponContent.transform);
                pieButton.WeaponAmmoText = Label("AmmoText", pieButton.WeaponContent.transform);
                pieButton.WeaponLevel = Ui("Level", pieButton.WeaponContent.transform);
                pieButton.LevelText = Label("LevelText", pieButton.WeaponLevel.transform);
                // The index in the name makes each level button's name unique, so Game.Click,
                // which finds by name, can target a single one.
                Button level = NewButton("LevelButton" + i, pieButton.WeaponLevel.transform);
                level.onClick.AddListener(pieButton.OnLevelButtonPress);
                pieButton.LevelButtonImage = level.GetComponent<Image>();
                pie.PieMenuButtons[i] = pieButton;
            }
        }

        static void CreateHud(Transform canvas, Transform prefabs)
        {
            // Game.HudShown checks whether StatusGameObject is active in the hierarchy, so it
            // tracks this Status node.
            HUD hud = AddUi<HUD>("HUD", canvas);
            // An assignment inside an expression: StatusGameObject is stored, and its transform
            // becomes the parent of the pieces below.
            Transform status = (hud.StatusGameObject = Ui("Status", hud.transform)).transform;

            // Panel returns the InOutAnimation; the Image is added to its object and becomes the
            // action background.
            hud.ContextualActionBackground = Panel("ContextualAction", status).gameObject.AddComponent<Image>();
            Transform action = hud.ContextualActionBackground.transform;
            hud.ContextualActionImage = AddUi<Image>("Icon", action);
            hud.ContextualActionMainButton = Ui("MainButton", action, typeof(Image));
            // Of the contextual action buttons, only MainButton starts visible.
            hud.ContextualActionJumpButton = Hidden(Ui("JumpButton", action, typeof(Image)));
            hud.ContextualActionSwimDownButton = Hidden(Ui("SwimDownButton", action, typeof(Image)));
            hud.ContextualActionSelectWeaponButton = Hidden(Ui("SelectWeaponButton", action, typeof(Image)));
            hud.ShootButton = Hidden(Ui("ShootButton", action, typeof(Image)));
            hud.CrouchButton = Hidden(Ui("CrouchButton", action, typeof(Image)));
            // Three contextual action sprites.
            hud.ContextualActionSprites = BlankSprites("ContextualAction", 3);
            hud.CrouchIcon = BlankSprite("CrouchIcon");
            hud.JumpIcon = BlankSprite("JumpIcon");
            hud.AimIcon = BlankSprite("AimIcon");
            hud.ShootIcon = BlankSprite("ShootIcon");

            hud.RightPanelInOutAnimation = Panel("RightPanel", status);
            Transform right = hud.RightPanelInOutAnimation.transform;
            hud.RightPanelBackgroundGameObject = Ui("Background", right, typeof(Image));
            Transform bars = hud.RightPanelBackgroundGameObject.transform;
            // The life bar frame's LayoutElement is stored next to its Image.
            hud.LifeBarFrameImage = Ui("LifeBarFrame", bars, typeof(Image), typeof(LayoutElement)).GetComponent<Image>();
            hud.LifeBarFrameLayoutElement = hud.LifeBarFrameImage.GetComponent<LayoutElement>();
            hud.LifeBarImage = AddUi<Image>("LifeBar", hud.LifeBarFrameImage.transform);
            hud.LifeBarBlinkImagesColor = hud.LifeBarImage.gameObject.AddComponent<BlinkImagesColor>();
            // The O2 bar, the bottle, the sprint bar and the weapon pieces all start hidden.
            hud.O2Bar = Hidden(Ui("O2Bar", bars));
            hud.O2BarFrameImage = AddUi<Image>("Frame", hud.O2Bar.transform);
            hud.O2BarImage = AddUi<Image>("Bar", hud.O2BarFrameImage.transform);
            hud.O2BarBlinkImagesColor = hud.O2BarImage.gameObject.AddComponent<BlinkImagesColor>();
            hud.O2Bottle = Hidden(Ui("O2Bottle", bars, typeof(Image)));
            hud.O2BottleText = Label("Count", hud.O2Bottle.transform);
            hud.SprintBar = Hidden(Ui("SprintBar", bars));
            hud.SprintBarImage = AddUi<Image>("Bar", hud.SprintBar.transform);
            hud.SprintBarBlinkImagesColor = hud.SprintBarImage.gameObject.AddComponent<BlinkImagesColor>();
            hud.WeaponImage = Hidden(Ui("Weapon", bars, typeof(Image), typeof(LayoutElement))).GetComponent<Image>();
            hud.WeaponLayoutElement = hud.WeaponImage.GetComponent<LayoutElement>();
            hud.WeaponInfoGameObject = Hidden(Ui("WeaponInfo", bars));
            hud.WeaponLevelText = Label("Level", hud.WeaponInfoGameObject.transform);
            hud.AmmoText = Label("Ammo", hud.WeaponInfoGameObject.transform);
            // One sprite per ObjectTypes value from CrowMensaGun to Mace2; the range is inclusive,
            // hence the +1.
            hud.WeaponSprites = BlankSprites("HudWeapon", OutcastBridge.ObjectTypes.Mace2 - OutcastBridge.ObjectTypes.CrowMensaGun + 1);

            hud.ScopeInOutAnimation = Panel("Scope", status);
            Transform scope = hud.ScopeInOutAnimation.transform;
            hud.ScopeImage = AddUi<Image>("ScopeImage", scope);
            hud.ScopeSprite = BlankSprite("Scope");
            hud.BinolularsSprite = BlankSprite("Binoculars");
            hud.ZoomGameObject = Hidden(Ui("Zoom", scope));
            hud.ZoomBarImage = AddUi<Image>("Bar", hud.ZoomGameObject.transform);
            hud.ZoomText = Label("Text", hud.ZoomGameObject.transform);
            hud.BinocularsInfo = Hidden(Ui("BinocularsInfo", scope));
            Transform info = hud.BinocularsInfo.transform;
            hud.XRayActivated = Hidden(Ui("XRayActivated", info, typeof(Image)));
            hud.XRayText = Label("XRayText", info, "X-Ray");
            hud.LockInfo = Hidden(Ui("LockInfo", info));
            hud.LockActivated = Hidden(Ui("LockActivated", hud.LockInfo.transform, typeof(Image)));
            hud.LockText = Label("LockText", hud.LockInfo.transform, "Lock");
            hud.VisibleCount = Label("VisibleCount", info);
            hud.InvisibleCount = Label("InvisibleCount", info);
            hud.TotalCount = Label("TotalCount", info);
            // Shader.Find looks the X-ray shader up by name.
            hud.XRayShader = Shader.Find("Outcast/XRay");

            // The aiming target keeps its own InOutAnimation and starts visible.
            AimingTarget aiming = Ui("AimingTarget", status, typeof(Image), typeof(GEAnim), typeof(InOutAnimation), typeof(AimingTarget)).GetComponent<AimingTarget>();
            aiming.LinkedInOutAnimation = aiming.GetComponent<InOutAnimation>();
            hud.LinkedAimingTarget = aiming;

            Reticle reticle = Ui("Reticle", status, typeof(Image), typeof(Reticle)).GetComponent<Reticle>();
            reticle.Base = BlankSprite("ReticleBase");
            reticle.Locked = BlankSprite("ReticleLocked");
            reticle.Fast = BlankSprite("ReticleFast");
            reticle.Dot = BlankSprite("ReticleDot");
            // The compass content is an Image whose RectTransform is stored.
            Compas compas = AddUi<Compas>("Compas", status);
            compas.Content = Ui("Content", compas.transform, typeof(Image)).GetComponent<RectTransform>();

            // The pickup item template lives in the prefab holder and becomes PickupHUD's
            // ItemPrefab.
            PickupHUDItem pickupItem = Ui("PickupHUDItem", prefabs, typeof(GEAnim), typeof(InOutAnimation), typeof(PickupHUDItem)).GetComponent<PickupHUDItem>();
            pickupItem.IconeImage = AddUi<Image>("Icon", pickupItem.transform);
            AddUi<PickupHUD>("PickupHUD", canvas).ItemPrefab = pickupItem.gameObject;

            // The Board carries its own animation components and a single text.
            Board board = Ui("Board", canvas, typeof(GEAnim), typeof(InOutAnimation), typeof(Board)).GetComponent<Board>();
            board.Text = Label("Text", board.transform);
        }

        static void CreateMap(Transform root, Transform canvas)
        {
            // The map itself is a plane in the world that Cameraman's MapCamera films into the map images.
            Map map = Node("Map", root, typeof(MeshRenderer), typeof(Map)).GetComponent<Map>();
            // Both arrays have 8 entries. Each size is 4096 by 4096, and the positions keep their
            // default zero vectors.
            map.SizePerWorld = new Vector2[8];
            map.PositionPerWorld = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                map.SizePerWorld[i] = new Vector2(4096f, 4096f);
            }
            // The worlds' map materials are not here: a blank placeholder under each name Map loads.
            foreach (string world in BootScene.WorldScenes)
            {
                // Each world name gets a material placeholder at "Maps/" followed by the name and
                // "Map".
                Resources.Register("Maps/" + world + "Map", BlankMaterial(world + "Map"));
            }
            // Camera placement for the map: the mini-map camera 100 above, and the full-screen one
            // 300 above, tilted 60° and 200 from the target.
            map.MiniMapCameraYOffset = 100f;
            map.FullScreenMapCameraYOffset = 300f;
            map.FullScreenMapCameraXAngle = 60f;
            map.FullScreenCameraDistanceFromTarget = 200f;
            map.MiniMapInOutAnimation = Panel("MiniMap", canvas);
            map.MiniMapRawImage = AddUi<RawImage>("Image", map.MiniMapInOutAnimation.transform);
            // The Scanning label starts hidden.
            map.ScanningText = Label("Scanning", map.MiniMapInOutAnimation.transform, "Scanning");
            Hidden(map.ScanningText.gameObject);
            // The mini-map and the full-screen map are separate panels, each with its own
            // RawImage.
            map.FullScreenMapInOutAnimation = Panel("FullScreenMap", canvas);
            map.FullScreenMapRawImage = AddUi<RawImage>("Image", map.FullScreenMapInOutAnimation.transform);
        }

        static void CreateOnboardComputer(Transform canvas, Transform prefabs)
        {
            // The computer has two panels under one Panels rect: the tabs and the views sit in the
            // main panel, and the parameter and hand displays in the secondary one.
            OnboardComputer computer = AddUi<OnboardComputer>("OnboardComputer", canvas);
            computer.PanelsRectTransform = Ui("Panels", computer.transform).GetComponent<RectTransform>();
            computer.MainPanelInOutAnimation = Panel("MainPanel", computer.PanelsRectTransform);
            Transform main = computer.MainPanelInOutAnimation.transform;
            computer.SecondaryPanelInOutAnimation = Panel("SecondaryPanel", computer.PanelsRectTransform);
            Transform secondary = computer.SecondaryPanelInOutAnimation.transform;

            computer.BackpackButton = NewButton("BackpackTab", main, "Backpack");
            computer.NotepadButton = NewButton("NotepadTab", main, "Notepad");
            computer.LexiconButton = NewButton("LexiconTab", main, "Lexicon");
            computer.AnalyticsButton = NewButton("AnalyticsTab", main, "Analytics");
            computer.BackpackButtonText = LabelOf(computer.BackpackButton);
            computer.NotepadButtonText = LabelOf(computer.NotepadButton);
            computer.LexiconButtonText = LabelOf(computer.LexiconButton);
            computer.AnalyticsButtonText = LabelOf(computer.AnalyticsButton);
            computer.BackpackButton.onClick.AddListener(computer.OnBackpackButtonClick);
            computer.NotepadButton.onClick.AddListener(computer.OnNotepadButtonClick);
            computer.LexiconButton.onClick.AddListener(computer.OnLexiconButtonClick);
            computer.AnalyticsButton.onClick.AddListener(computer.OnAnalyticsButtonClick);

            // The item template's Button calls BackpackItem.OnClick through Call.
            BackpackItem item = Ui("BackpackItem", prefabs, typeof(Image), typeof(Button), typeof(BackpackItem)).GetComponent<BackpackItem>();
            item.Button = item.GetComponent<Button>();
            Call(item.Button, item, nameof(BackpackItem.OnClick));
            item.IconeImage = AddUi<Image>("Icon", item.transform);
            item.FrameImage = AddUi<Image>("Frame", item.transform);
            item.CountRoot = Ui("Count", item.transform);
            item.CountText = Label("Text", item.CountRoot.transform);
            item.NameText = Label("Name", item.transform);
            item.FKeyRoot = Ui("FKey", item.transform);
            item.FKeyText = Label("Text", item.FKeyRoot.transform);

            // The backpack copies its ItemPrefab under ItemsRoot, inside the scroll view.
            Backpack backpack = AddUi<Backpack>("Backpack", main);
            backpack.ItemPrefab = item.gameObject;
            backpack.ScrollRect = AddUi<ScrollRect>("Scroll", backpack.transform);
            backpack.ItemsRoot = Ui("Items", backpack.ScrollRect.transform);
            backpack.InformationText = Label("Information", backpack.transform);
            computer.LinkedBackpack = backpack;

            // One column template serves both the notepad and the lexicon; the two differ only in
            // the IsLexicon flag.
            NotepadColumn column = AddUi<NotepadColumn>("NotepadColumn", prefabs);
            column.TitleText = Label("Title", column.transform);
            column.ContentText = Label("Content", column.transform);
            computer.LinkedNotepad = CreateNotepad("Notepad", main, column.gameObject, false);
            computer.LinkedLexicon = CreateNotepad("Lexicon", main, column.gameObject, true);

            // Four bar Images and three texts, all linked into the analytics view.
            Analytics analytics = AddUi<Analytics>("Analytics", main);
            analytics.ReputationBar = AddUi<Image>("Reputation", analytics.transform);
            analytics.EnemiesMoneyBar = AddUi<Image>("EnemiesMoney", analytics.transform);
            analytics.EnemiesFoodBar = AddUi<Image>("EnemiesFood", analytics.transform);
            analytics.EnemiesIridiumBar = AddUi<Image>("EnemiesIridium", analytics.transform);
            analytics.Events = Label("Events", analytics.transform);
            analytics.MainProgression = Label("MainProgression", analytics.transform);
            analytics.SubProgression = Label("SubProgression", analytics.transform);
            computer.LinkedAnalytics = analytics;

            computer.ParametersText = Label("Parameters", secondary);
            computer.CreditsText = Label("Credits", secondary);
            computer.LeftHandContentImage = AddUi<Image>("LeftHand", secondary);
            computer.RigthHandContentImage = AddUi<Image>("RightHand", secondary);
        }

        /// <summary>
        /// The Content node also serves as ColumnsRoot, so the columns are placed directly inside
        /// the scroll content.
        /// </summary>
        static Notepad CreateNotepad(string name, Transform parent, GameObject columnPrefab, bool lexicon)
        {
            Notepad notepad = AddUi<Notepad>(name, parent);
            notepad.IsLexicon = lexicon;
            notepad.ColumnPrefab = columnPrefab;
            notepad.ScrollRect = AddUi<ScrollRect>("Scroll", notepad.transform);
            notepad.Content = Ui("Content", notepad.ScrollRect.transform).transform;
            notepad.ColumnsRoot = notepad.Content;
            return notepad;
        }

        /// <summary>
        /// Builds the per-actor, soldier and prop HUDs, the map markers and the debug console as
        /// templates in the prefab holder, each linked into GUIManager.
        /// </summary>
        static void CreateHudPrefabs(GUIManager gui, Transform prefabs)
        {
            ActorHUD actorHud = AddUi<ActorHUD>("ActorHUD", prefabs);
            actorHud.TitleText = Label("Title", actorHud.transform);
            actorHud.DescriptionText = Label("Description", actorHud.transform);
            actorHud.RelationShipBar = AddUi<Image>("Relationship", actorHud.transform);
            actorHud.SmileyImage = AddUi<Image>("Smiley", actorHud.transform);
            actorHud.CanvasRectTransform = actorHud.GetComponent<RectTransform>();
            gui.ActorHUDPrefab = actorHud.gameObject;

            SoldierHUD soldierHud = AddUi<SoldierHUD>("SoldierHUD", prefabs);
            soldierHud.IconImage = AddUi<Image>("Icon", soldierHud.transform);
            soldierHud.SoldierInterogativeIcon = BlankSprite("SoldierInterogative");
            soldierHud.SoldierAgressiveIcon = BlankSprite("SoldierAgressive");
            soldierHud.SoldierDeadIcon = BlankSprite("SoldierDead");
            gui.SoldierHUDPrefab = soldierHud.gameObject;

            // The prop HUD carries its own animation components.
            PropHUD propHud = Ui("PropHUD", prefabs, typeof(GEAnim), typeof(InOutAnimation), typeof(PropHUD)).GetComponent<PropHUD>();
            propHud.TitleRoot = Ui("TitleRoot", propHud.transform);
            propHud.TitleText = Label("Title", propHud.TitleRoot.transform);
            gui.PropHUDPrefab = propHud.gameObject;

            // The map marker is a world object with a MeshRenderer rather than a UI node, unlike
            // the extended marker.
            gui.MapMarkerPrefab = Node("MapMarker", prefabs, typeof(MeshRenderer), typeof(MapMarker));
            ExtendedMapMarker extended = AddUi<ExtendedMapMarker>("ExtendedMapMarker", prefabs);
            extended.NameText = Label("Name", extended.transform);
            extended.DescriptionText = Label("Description", extended.transform);
            gui.ExtendedMapMarkerPrefab = extended.gameObject;

            // The debug console is a plain node, with its two texts added under it.
            ActorDebugConsole console = Node("ActorDebugConsole", prefabs, typeof(ActorDebugConsole)).GetComponent<ActorDebugConsole>();
            console.ConsoleText = Label("Console", console.transform);
            console.AttachedText = Label("Attached", console.transform);
            gui.ActorDebugConsolePrefab = console.gameObject;
        }

        /// <summary>
        /// Adds a ButtonCall that holds the target and the method's name; the button's onClick is
        /// not touched here.
        /// </summary>
        static void Call(Component button, MonoBehaviour target, string method)
        {
            ButtonCall call = button.gameObject.AddComponent<ButtonCall>();
            call.Target = target;
            call.Method = method;
        }

        /// <summary>
        /// Forwards the object's transform, since Transform is a Component.
        /// </summary>
        static void Call(GameObject button, MonoBehaviour target, string method)
        {
            Call(button.transform, target, method);
        }
    }
}
