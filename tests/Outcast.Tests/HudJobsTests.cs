/*
 * Exercises the game's HUD layer end to end. Each xUnit test starts a new game, pushes plugin
 * commands with OutcastPlugin.Push and advances frames with Game.Frames or Game.RunUntil. It then
 * asserts on the Unity UI objects and on the calls recorded in OutcastPlugin.Calls. Player input
 * reaches the UI through Game.Click, Game.Key, Game.Type and Input.SetKey, and the UI's answers
 * come back as recorded calls such as SetPieMenuAnswer and SetBackpackAnswer. Small static helpers
 * build the commands the tests repeat. Most pushes are followed by enough frames for the in and
 * out animations the assertions check.
 */
using System;
using System.Linq;
using OutcastHost;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Outcast.Tests
{
    // Pie menus, onboard computer, HUD, map and board, each from a new game with the HUD shown.
    public class HudJobsTests : EngineTest
    {
        /// <summary>
        /// The hero's world id as a pointer, the form that Push takes for hero commands and that
        /// the recorded SetPieMenuAnswer arguments carry for the hero target.
        /// </summary>
        static readonly IntPtr Hero = (IntPtr)WorldScene.HeroId;

        /// <summary>
        /// Returns the most recent recorded plugin call with the given name. Enumerable.Last throws
        /// when nothing matches, so a call the UI never made fails the test here rather than
        /// yielding a null.
        /// </summary>
        static OutcastPlugin.Call LastCall(string name)
        {
            return OutcastPlugin.Calls.Last(c => c.Name == name);
        }

        /// <summary>
        /// Indexes the pie menu's button array directly. Box numbers here are positions in that
        /// array, not the order of the texts sent: text 1 lands on box 7 in both the General and
        /// Dialog tests.
        /// </summary>
        static PieMenuButton PieButton(int index)
        {
            return PieMenu.Instance.PieMenuButtons[index];
        }

        /// <summary>
        /// Forces isVisible on before pushing, because a status pushed without it hides the status
        /// panel, as the end of the HUD status test shows. It then waits two frames for the panel
        /// to update.
        /// </summary>
        static void Status(OutcastBridge.cmdHUDStatusUpdate status)
        {
            status.isVisible = true;
            OutcastPlugin.Push(status);
            Game.Frames(2);
        }

        /// <summary>
        /// Sends six weapon states, all at level 1 of 3, and checks where they land in the pie and
        /// what picking one reports back.
        /// </summary>
        [Fact]
        public void WeaponMenuShowsTheSixWeaponsAndAnswersTheChoice()
        {
            NewGame();
            var states = new OutcastBridge.WeaponStateForMenu[6];
            for (int i = 0; i < 6; i++)
            {
                // Ammo is 10 + i, so weapon 0 shows 10 and weapon 5 shows 15. That places HK-P12,
                // weapon 0, on box 8 and FT 74-X, weapon 5, on box 4.
                states[i] = new OutcastBridge.WeaponStateForMenu { ammoNumber = 10 + i, availableLevel = 3, curentLevel = 1 };
            }
            OutcastPlugin.Push(Hero, new OutcastBridge.cmdWeaponMenuShow { weaponStates = states });
            // Thirty frames let the menu's opening animation finish before its buttons are read.
            Game.Frames(30);

            // Eight boxes: the centre, the six weapons clockwise from HK-P12, and None.
            Assert.True(PieMenu.Instance.IsActive);
            Assert.Equal("HK-P12", PieButton(8).WeaponText.text);
            Assert.Equal("10", PieButton(8).WeaponAmmoText.text);
            Assert.Equal("UZA-SH1", PieButton(2).WeaponText.text);
            Assert.Equal("FT 74-X", PieButton(4).WeaponText.text);
            Assert.Equal("15", PieButton(4).WeaponAmmoText.text);
            Assert.Equal("None", PieButton(5).NormalText.text);
            Assert.StartsWith("Level 1", PieButton(2).LevelText.text);

            // The UZA-SH1's level button steps its level; choosing the HK-P12 answers box 1 and sends every level.
            Assert.True(Game.Click("LevelButton2"));
            Assert.True(Game.Click("PieButton8"));
            // The arguments are the menu type as an int, the menu's target and the chosen box;
            // HK-P12 answers 1.
            Assert.Equal(new object[] { 1, Hero, 1 }, LastCall("SetPieMenuAnswer").Args);
            // Collects every SetWeaponLevel call in order. Picking a weapon sends one per weapon,
            // six in all.
            var levels = OutcastPlugin.Calls.Where(c => c.Name == "SetWeaponLevel").Select(c => c.Args).ToList();
            Assert.Equal(6, levels.Count);
            // The first weapon stays at level 1. The second reads 2 after its level button was
            // clicked once from 1, which ties LevelButton2 and UZA-SH1 to weapon index 1.
            Assert.Equal(new object[] { 72, 1 }, levels[0]);
            Assert.Equal(new object[] { 73, 2 }, levels[1]);
            Game.Frames(30);
            // Once the closing animation has run, the weapon buttons are deactivated.
            Assert.False(PieButton(8).gameObject.activeSelf);
        }

        /// <summary>
        /// Covers the level wrap, Escape as a cancel that answers box 0, and the menu declining to
        /// open while the right mouse button is held.
        /// </summary>
        [Fact]
        public void WeaponLevelWrapsAtTheLevelsAvailableAndAimingAnswersAtOnce()
        {
            NewGame();
            var states = new OutcastBridge.WeaponStateForMenu[6];
            // Only weapon 1 gets a state with two levels; the other entries keep the array's
            // defaults.
            states[1] = new OutcastBridge.WeaponStateForMenu { availableLevel = 2, curentLevel = 1 };
            OutcastPlugin.Push(Hero, new OutcastBridge.cmdWeaponMenuShow { weaponStates = states });
            Game.Frames(30);
            // Level 1 with two levels available steps past the last one and wraps to 0, as the
            // bridge's stored state shows.
            Assert.True(Game.Click("LevelButton2"));
            Assert.Equal(0, OutcastBridge.Instance.WeaponStatesForMenu[1].curentLevel);
            // A weapon with one level has no level box.
            Assert.False(PieButton(8).WeaponLevel.activeSelf);
            // Escape closes the menu without a choice, so the answer's third argument, the box, is
            // 0.
            Game.Key(KeyCode.Escape);
            Game.Frames(30);
            Assert.False(PieMenu.Instance.IsActive);
            Assert.Equal(0, LastCall("SetPieMenuAnswer").Args[2]);

            // Asked while aiming, the menu does not open: the plugin gets box 0 straight away.
            OutcastPlugin.Calls.Clear();
            // Holding the right mouse button stands for aiming. It stays held across the push and
            // the frames that process it, then is released.
            Input.SetKey(KeyCode.Mouse1, true);
            OutcastPlugin.Push(Hero, new OutcastBridge.cmdWeaponMenuShow { weaponStates = states });
            Game.Frames(2);
            Input.SetKey(KeyCode.Mouse1, false);
            Assert.Equal(new object[] { 1, Hero, 0 }, LastCall("SetPieMenuAnswer").Args);
            // The extra frames show the menu stays closed rather than opening late.
            Game.Frames(10);
            Assert.False(PieMenu.Instance.IsActive);
        }

        /// <summary>
        /// Opens a General menu for target 5 and checks its title, a live title update, and how
        /// each box type renders.
        /// </summary>
        [Fact]
        public void GeneralMenuBuildsItsButtonsAndTitleAndAnswersTheChoice()
        {
            NewGame();
            // Box types pair with texts by index: North is Dimmed, South is Locator and East is
            // SubMenu. Entry 0 pairs with the empty centre text.
            var types = new[] { OutcastBridge.cmdPieMenuInitialize.BoxTypes.Normal, OutcastBridge.cmdPieMenuInitialize.BoxTypes.Dimmed,
                OutcastBridge.cmdPieMenuInitialize.BoxTypes.Locator, OutcastBridge.cmdPieMenuInitialize.BoxTypes.SubMenu };
            OutcastPlugin.Push((IntPtr)5, new OutcastBridge.cmdPieMenuInitialize { id = 3, type = PieMenu.Types.General, title = "Which way?",
                texts = new[] { "", "North", "South", "East" }, boxTypes = types });
            Game.Frames(30);

            Assert.True(PieMenu.Instance.Title.activeSelf);
            Assert.Equal("Which way?", PieMenu.Instance.TitleText.text);
            OutcastPlugin.Push(new OutcastBridge.cmdPieMenuUpdateTitle { title = "Which way now?" });
            Game.Frames(1);
            Assert.Equal("Which way now?", PieMenu.Instance.TitleText.text);
            Assert.Equal("North", PieButton(7).NormalText.text);
            // A Dimmed box draws its image at half alpha; North sits on box 7.
            Assert.Equal(0.5f, PieButton(7).Image.color.a);
            // South on box 3 carries the locator icon, and East on box 6 the submenu icon.
            Assert.True(PieButton(3).LocatorIcone.activeSelf);
            Assert.True(PieButton(6).MoreIcone.activeSelf);
            Assert.True(Game.Click("PieButton3"));
            // Clicking box 3 answers 2, the index of South in the texts, along with the General
            // type and target 5.
            Assert.Equal(new object[] { (int)PieMenu.Types.General, (IntPtr)5, 2 }, LastCall("SetPieMenuAnswer").Args);
        }

        /// <summary>
        /// A Dialog menu ignores the title it is sent, keeps a Disabled box from being clicked, and
        /// closes on a hide command for the same id.
        /// </summary>
        [Fact]
        public void DialogMenuHasNoTitleHonoursDisabledBoxesAndHides()
        {
            NewGame();
            OutcastPlugin.Push((IntPtr)6, new OutcastBridge.cmdPieMenuInitialize { id = 4, type = PieMenu.Types.Dialog, title = "Ignored",
                texts = new[] { "", "Hello", "Bye" }, buttonStates = new[] { PieMenuButton.States.Enabled, PieMenuButton.States.Disabled, PieMenuButton.States.Enabled } });
            Game.Frames(30);
            Assert.False(PieMenu.Instance.Title.activeSelf);
            Assert.Equal("Hello", PieButton(7).NormalText.text);
            // Game.Click returns false when the click is not accepted, as happens for the disabled
            // Hello box.
            Assert.False(Game.Click("PieButton7"));
            Assert.True(Game.Click("PieButton3"));
            Assert.Equal(new object[] { (int)PieMenu.Types.Dialog, (IntPtr)6, 2 }, LastCall("SetPieMenuAnswer").Args);

            // Only id and hide are set, and the id is 4, the same as the menu opened above.
            OutcastPlugin.Push((IntPtr)6, new OutcastBridge.cmdPieMenuInitialize { id = 4, hide = true });
            Game.Frames(30);
            Assert.False(PieMenu.Instance.IsActive);
            Assert.False(PieButton(3).gameObject.activeSelf);
        }

        /// <summary>
        /// Runs the console's messageBox command with cheat mode on, then checks the pause and the
        /// effect of the menu's Cancel answer.
        /// </summary>
        [Fact]
        public void MessageBoxFromTheConsolePausesAndResumesOnTheAnswer()
        {
            NewGame();
            OutcastBridge.Instance.cheatMode = true;
            // F3 opens the console, then the command is typed and run with Return, as a player
            // would do it.
            Game.Key(KeyCode.F3);
            Game.Type("messageBox");
            Game.Key(KeyCode.Return);
            Game.Frames(30);
            // The message box pauses the game and tells the plugin through an ExitFromGUI call.
            Assert.True(OutcastBridge.paused);
            Assert.Equal("Do you really want to call the MainMenu ?", PieMenu.Instance.TitleText.text);
            Assert.Equal("Cancel", PieButton(3).NormalText.text);
            Assert.Contains(OutcastPlugin.Calls, c => c.Name == "ExitFromGUI");

            // Cancel sits on box 3. Answering it unpauses the game, records SystemPause with 0 and
            // leaves the world unchanged.
            Assert.True(Game.Click("PieButton3"));
            Game.Frames(30);
            Assert.False(OutcastBridge.paused);
            Assert.False(PieMenu.Instance.IsActive);
            Assert.Equal(0, LastCall("SystemPause").Args[0]);
            Assert.Equal(OutcastBridge.WorldId.Ranzaar, OutcastBridge.Instance.worldId);
        }

        /// <summary>
        /// Opens the onboard computer with the given credits, a tracer gun in the right hand and a
        /// named toy in the left. It then waits 60 frames for the panel animation.
        /// </summary>
        static void ShowComputer(int credits = 42)
        {
            OutcastPlugin.Push(new OutcastBridge.cmdOnboardComputerShow { credits = credits, rigthHandObjectType = OutcastBridge.ObjectTypes.TracerGun, leftHandToyRepresentationName = "0O2" });
            Game.Frames(60);
        }

        /// <summary>
        /// Queues one backpack entry. Entries pushed before the computer opens are listed in push
        /// order, and selectable false makes the entry's button non-interactable.
        /// </summary>
        static void AddItem(OutcastBridge.ObjectTypes type, int count, string name, bool selectable = true)
        {
            OutcastPlugin.Push(new OutcastBridge.cmdBackpackScreenAddEntry { objectType = type, count = count, selectable = selectable, representationName = "0O2", helpText = name });
        }

        /// <summary>
        /// Checks that status values reach the computer's parameters panel, that tabs swap the
        /// linked panels, and that Escape cancels.
        /// </summary>
        [Fact]
        public void ComputerShowsLifeO2CreditsAndHandsSwitchesTabsAndCancels()
        {
            NewGame();
            // The computer prints life 80 and air 50 as two lines, "80 %" and "50 %".
            Status(new OutcastBridge.cmdHUDStatusUpdate { life = 80f, airLevel = 50f });
            ShowComputer();
            OnboardComputer computer = OnboardComputer.Instance;
            Assert.True(computer.Visible);
            Assert.True(computer.MainPanelInOutAnimation.gameObject.activeInHierarchy);
            // While the computer is open, the camera holds its modal 3D dialog state.
            Assert.Equal(Cameraman.States.InModal3DDialog, Cameraman.Instance.State);
            Assert.Equal("80 %\n50 %", computer.ParametersText.text);
            Assert.Equal("42", computer.CreditsText.text);
            // The right hand's tracer gun is drawn with the 0tracer1 sprite, and the left hand
            // with the sprite named by its representation name.
            Assert.Equal("0tracer1", computer.RigthHandContentImage.sprite.name);
            Assert.Equal("0O2", computer.LeftHandContentImage.sprite.name);

            Assert.True(Game.Click("NotepadTab"));
            Assert.Equal(OnboardComputer.Modes.Notepad, computer.Mode);
            Assert.True(computer.LinkedNotepad.gameObject.activeSelf);
            Assert.False(computer.LinkedBackpack.gameObject.activeSelf);

            // Escape hides the computer and answers -2, the same cancel value the F key sends in
            // the next test.
            Game.Key(KeyCode.Escape);
            Assert.False(computer.Visible);
            Assert.Equal(new object[] { -2 }, LastCall("SetBackpackAnswer").Args);
            Game.Frames(30);
            Assert.NotEqual(Cameraman.States.InModal3DDialog, Cameraman.Instance.State);
            // That Escape was the computer's cancel: no pause menu.
            Assert.False(OutcastBridge.paused || PieMenu.Instance.IsActive);
        }

        [Fact]
        public void ComputerWithEmptyHandsHidesTheirIconsAndClosesOnItsKey()
        {
            NewGame();
            // Only credits are sent, so neither hand holds an object and both hand icons are
            // hidden.
            OutcastPlugin.Push(new OutcastBridge.cmdOnboardComputerShow { credits = 0 });
            Game.Frames(60);
            Assert.False(OnboardComputer.Instance.LeftHandContentImage.gameObject.activeSelf);
            Assert.False(OnboardComputer.Instance.RigthHandContentImage.gameObject.activeSelf);
            // F closes the computer just as Escape does, with the same -2 answer.
            Game.Key(KeyCode.F);
            Assert.False(OnboardComputer.Instance.Visible);
            Assert.Equal(new object[] { -2 }, LastCall("SetBackpackAnswer").Args);
        }

        [Fact]
        public void BackpackListsTheItemsAndAnswersTheSelection()
        {
            NewGame();
            // Adds three entries: a medicine with count 3, a single dynamite and a holo that
            // cannot be selected.
            AddItem(OutcastBridge.ObjectTypes.Medecine, 3, "Medecine");
            AddItem(OutcastBridge.ObjectTypes.Dynamite, 1, "Dynamite");
            AddItem(OutcastBridge.ObjectTypes.Holo, 1, "Holo", false);
            ShowComputer();
            BackpackItem[] items = OnboardComputer.Instance.LinkedBackpack.ItemsRoot.GetComponentsInChildren<BackpackItem>();
            Assert.Equal(3, items.Length);
            Assert.Equal("Medecine", items[0].NameText.text);
            Assert.Equal("0O2", items[0].IconeImage.sprite.name);
            // A count above 1 shows the count badge with its number; the single dynamite hides the
            // badge.
            Assert.True(items[0].CountRoot.activeSelf);
            Assert.Equal("3", items[0].CountText.text);
            // Function key labels are assigned per entry: F2 on the first and F6 on the second.
            Assert.Equal("F2", items[0].FKeyText.text);
            Assert.False(items[1].CountRoot.activeSelf);
            Assert.Equal("F6", items[1].FKeyText.text);
            Assert.False(items[2].Button.interactable);

            // Invoking the button directly skips hit testing. The answer is the entry's index, 1,
            // and the computer closes and empties its list.
            items[1].Button.onClick.Invoke();
            Game.Frames(1);
            Assert.Equal(new object[] { 1 }, LastCall("SetBackpackAnswer").Args);
            Assert.False(OnboardComputer.Instance.Visible);
            Assert.Empty(OnboardComputer.Instance.LinkedBackpack.ItemsRoot.GetComponentsInChildren<BackpackItem>());
        }

        /// <summary>
        /// Pushes two Snow notepad entries, one of them dimmed, and one lexicon word, then reads
        /// them back from their columns.
        /// </summary>
        [Fact]
        public void NotepadAndLexiconFillTheirColumns()
        {
            NewGame();
            OutcastPlugin.Push(new OutcastBridge.cmdNotepadEntry { topic = OutcastBridge.NotepadTopics.Snow, dimmed = true, text = "Find the gamor" });
            OutcastPlugin.Push(new OutcastBridge.cmdNotepadEntry { topic = OutcastBridge.NotepadTopics.Snow, text = "Talk to Zokrym" });
            OutcastPlugin.Push(new OutcastBridge.cmdNotepadEntry { word = "Zorkin", text = "The Talan money" });
            ShowComputer();
            Assert.True(Game.Click("NotepadTab"));
            NotepadColumn[] topics = OnboardComputer.Instance.LinkedNotepad.GetComponentsInChildren<NotepadColumn>();
            // Both Snow entries share a single column titled Ranzaar.
            NotepadColumn snow = Assert.Single(topics);
            Assert.Equal("Ranzaar", snow.TitleText.text);
            // Entries are numbered from 1 and separated by a blank line. The dimmed entry is
            // wrapped whole in the dim colour, while the normal entry keeps only its number dimmed
            // and shows its text in full white.
            Assert.Equal("<color=#ffffff88>1) Find the gamor</color>\n\n<color=#ffffff88>2) </color><color=#ffffffff>Talk to Zokrym</color>", snow.ContentText.text);

            Assert.True(Game.Click("LexiconTab"));
            // The lexicon groups words under their first letter, so Zorkin lands in column Z, with
            // the word and its definition on two lines in different colours.
            NotepadColumn z = Assert.Single(OnboardComputer.Instance.LinkedLexicon.GetComponentsInChildren<NotepadColumn>());
            Assert.Equal("Z", z.TitleText.text);
            Assert.Equal("<color=#ffffffff>Zorkin</color>\n<color=#dddddddd>The Talan money</color>", z.ContentText.text);
        }

        /// <summary>
        /// In Ranzaar the analytics tab reports too little data and hides the enemy money bar, even
        /// though army values were sent.
        /// </summary>
        [Fact]
        public void AnalyticsInRanzaarShowsTheAnalysisFailedText()
        {
            NewGame();
            Status(new OutcastBridge.cmdHUDStatusUpdate { life = 100f, armyMoney = 0.3f, armyFlags = OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.LowMoney });
            ShowComputer();
            Assert.True(Game.Click("AnalyticsTab"));
            Analytics analytics = OnboardComputer.Instance.LinkedAnalytics;
            Assert.Equal("Analysis failed: not enough data in Ranzaar", analytics.Events.text);
            Assert.False(analytics.EnemiesMoneyBar.gameObject.activeSelf);
        }

        [Fact]
        public void AnalyticsElsewhereFillsTheBarsAndTheEventLines()
        {
            NewGame();
            // Changes the world to Okasankaar, then runs frames until the bridge reports that
            // world and the game is back in it, with 900 as the bound given to RunUntil.
            OutcastPlugin.Push(new OutcastBridge.cmdWorldChange { worldId = OutcastBridge.WorldId.Okasankaar });
            Assert.True(Game.RunUntil(() => OutcastBridge.Instance.worldId == OutcastBridge.WorldId.Okasankaar && Game.InWorld, 900));
            Status(new OutcastBridge.cmdHUDStatusUpdate { life = 100f, cutterReputation = 0.5f, armyMoney = 0.3f, armyFood = 0.6f, armyIridium = 0.9f,
                mainProgression = 40f, subProgression = 15f,
                armyFlags = OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.LowMoney | OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.MoneyConvoyRunning });
            ShowComputer();
            Assert.True(Game.Click("AnalyticsTab"));
            Analytics analytics = OnboardComputer.Instance.LinkedAnalytics;
            // Reputation 0.5 fills 0.75 of its bar, which fits (value + 1) / 2; the army values
            // fill their bars as sent.
            Assert.Equal(0.75f, analytics.ReputationBar.fillAmount);
            Assert.Equal(0.3f, analytics.EnemiesMoneyBar.fillAmount);
            Assert.Equal(0.9f, analytics.EnemiesIridiumBar.fillAmount);
            // Progression shows as a whole percentage after the quest name, so 40 gives "Main
            // quest 40 %".
            Assert.Equal("Main quest 40 %", analytics.MainProgression.text);
            // Events give one line per condition, each followed by a blank line. The LowMoney flag
            // gives the money shortage line and MoneyConvoyRunning the money convoy line; the
            // convoys with no flag report that none runs.
            Assert.Equal("The army is short of money\n\nNo food convoy runs to Okasankaar\n\nNo food convoy runs to Talanzaar\n\n"
                + "A money convoy is on its way\n\nNo iridium convoy runs\n\n", analytics.Events.text);
        }

        // The plugin's third-person camera, a few frames: behind the hero, looking ahead.
        static void CameraBehindHero(int frames = 30)
        {
            // The camera state is pushed again before each frame. The target is 1.5 above the
            // start point, with the camera 4 behind it and 1 above.
            for (int i = 0; i < frames; i++)
            {
                OutcastPlugin.Push(new OutcastBridge.cmdCameraStateUpdate { cameraState = OutcastBridge.CameraState.ThirdPerson, target = WorldScene.StartPoint + new Vector3(0f, 1.5f, 0f),
                    cameraPositionRelativeToTarget = new Vector3(0f, 1f, -4f), rotation = Quaternion.identity, scaleFactor = 1f });
                Game.Frames(1);
            }
        }

        /// <summary>
        /// Creates a human from the Talan template, gives it a 0.5 relationship and normal
        /// animation speed, waits two frames, then returns the Actor the bridge built for that id.
        /// </summary>
        static Actor CreateHuman(int id, OutcastBridge.ActorTypes type, OutcastBridge.ActorDramaFlags flags, Vector3 position)
        {
            OutcastPlugin.Push(new OutcastBridge.cmdObjectCreate { id = id, templateName = "Talan", name = "Talan" + id, type = type, dramaFlags = flags, position = position, rotation = Quaternion.identity });
            OutcastPlugin.Push((IntPtr)id, new OutcastBridge.cmdActorUpdate { relationship = 0.5f, animationSpeed = 1f });
            Game.Frames(2);
            return OutcastBridge.Instance.GetObjectInstance(id).actor;
        }

        /// <summary>
        /// Opens the map with scanning for two humans, then checks the minimap render path, the
        /// scan effect, the markers, the full-screen switch and the marker list.
        /// </summary>
        [Fact]
        public void MapShowsTheWorldMapScanningAndTheMarkers()
        {
            NewGame();
            // Creates an Important farmer with fire essence and a plain soldier with no drama
            // flags.
            CreateHuman(2, OutcastBridge.ActorTypes.Farmer, OutcastBridge.ActorDramaFlags.Important | OutcastBridge.ActorDramaFlags.FireEssence, new Vector3(10f, 0f, 20f));
            CreateHuman(3, OutcastBridge.ActorTypes.Soldier, 0, new Vector3(-5f, 0f, 5f));
            OutcastPlugin.Push(new OutcastBridge.cmdMapShow { visible = true, scanning = true });
            Game.Frames(60);
            Map map = Map.Instance;
            Assert.True(map.IsVisible);
            Assert.Equal("RanzaarMap", map.GetComponent<MeshRenderer>().material.name);
            Assert.True(map.MiniMapInOutAnimation.gameObject.activeInHierarchy);
            Assert.Same(map.MiniMapRenderTexture, map.MiniMapRawImage.texture);
            Assert.Same(map.MiniMapRenderTexture, Cameraman.Instance.MapCamera.targetTexture);
            Assert.True(Cameraman.Instance.MapCamera.gameObject.activeSelf);
            Assert.True(map.ScanningText.gameObject.activeSelf);
            Assert.True(Cameraman.Instance.EnvironmentScanningEffect.enabled);
            // ToDictionary keys the markers by type and throws on a repeated type, so each type
            // read here has exactly one marker.
            var markers = GUIManager.Instance.GetComponentsInChildren<MapMarker>().ToDictionary(m => m.Type);
            // Markers float 3 units above what they mark, so the farmer at (10, 0, 20) gets a
            // marker at (10, 3, 20).
            Assert.Equal(WorldScene.StartPoint + new Vector3(0f, 3f, 0f), markers[MapMarker.Types.Player].transform.position);
            Assert.Equal(new Vector3(10f, 3f, 20f), markers[MapMarker.Types.FireEssence].transform.position);
            Assert.Equal("RedMarker", markers[MapMarker.Types.FireEssence].GetComponent<Renderer>().material.name);
            // The flagless soldier gets the grey marker.
            Assert.True(markers.ContainsKey(MapMarker.Types.Grey));

            // Going full screen moves the map camera's target to the full-map texture and hides
            // the scanning text.
            OutcastPlugin.Push(new OutcastBridge.cmdMapShow { fullscreen = true });
            Game.Frames(30);
            Assert.True(map.FullScreenMapVisible);
            Assert.True(map.FullScreenMapInOutAnimation.gameObject.activeInHierarchy);
            Assert.Same(map.FullMapRenderTexture, Cameraman.Instance.MapCamera.targetTexture);
            Assert.False(map.ScanningText.gameObject.activeSelf);
            // The important farmer's marker, which leaves the map's list when the plugin destroys him.
            Assert.Single(map.ExtendedMapMarkers);
            OutcastPlugin.Push((IntPtr)2, new OutcastBridge.cmdObjectDestroy());
            Game.Frames(5);
            Assert.Empty(map.ExtendedMapMarkers);
            // Hiding the map switches the map camera off once the closing animation has run.
            OutcastPlugin.Push(new OutcastBridge.cmdMapShow { visible = false });
            Game.Frames(40);
            Assert.False(Cameraman.Instance.MapCamera.gameObject.activeSelf);
            Assert.False(map.FullScreenMapInOutAnimation.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Low life and low air make their bars blink, and the weapon, level, ammo and contextual
        /// action fill the right panel. A healthy, dry status then clears them.
        /// </summary>
        [Fact]
        public void HudStatusShowsBarsWeaponAndContextualAction()
        {
            NewGame();
            HUD hud = HUD.Instance;
            Status(new OutcastBridge.cmdHUDStatusUpdate { life = 20f, airLevel = 10f, o2Number = 2, weaponType = OutcastBridge.ObjectTypes.TracerGun, ammoNumber = 30, weaponLevelNumber = 2,
                contextualAction = OutcastBridge.ContextualActions.SwimUnderWater, contextualActionIconeId = OutcastBridge.ContextualActionIconeIDs.Dive });
            Assert.True(hud.RightPanelInOutAnimation.gameObject.activeInHierarchy);
            // The bars fill as value / 100, so life 20 gives 0.2 and air 10 gives 0.1.
            Assert.Equal(0.2f, hud.LifeBarImage.fillAmount);
            Assert.True(hud.LifeBarBlinkImagesColor.enabled);
            Assert.True(hud.O2Bar.activeSelf);
            Assert.Equal(0.1f, hud.O2BarImage.fillAmount);
            Assert.True(hud.O2BarBlinkImagesColor.enabled);
            Assert.Equal("2", hud.O2BottleText.text);
            Assert.Equal("HudWeapon2", hud.WeaponImage.sprite.name);
            // The level text has a leading space before "Lv".
            Assert.Equal(" Lv 2", hud.WeaponLevelText.text);
            Assert.Equal("30", hud.AmmoText.text);
            Assert.True(hud.ContextualActionBackground.gameObject.activeInHierarchy);
            Assert.Equal("ContextualAction1", hud.ContextualActionImage.sprite.name);
            // The Dive icon shows the jump button rather than the main button.
            Assert.True(hud.ContextualActionJumpButton.activeSelf);
            Assert.False(hud.ContextualActionMainButton.activeSelf);

            // Healthy, dry and bare-handed: no blinking, no O2, no weapon; the "under" icon shows the swim-down hint.
            Status(new OutcastBridge.cmdHUDStatusUpdate { life = 90f, airLevel = 100f, contextualActionIconeId = OutcastBridge.ContextualActionIconeIDs.Under });
            // Life 90 stops the blink and air 100 hides the O2 bar. With no weapon type sent, the
            // weapon image is hidden.
            Assert.False(hud.LifeBarBlinkImagesColor.enabled);
            Assert.False(hud.O2Bar.activeSelf);
            Assert.False(hud.WeaponImage.gameObject.activeSelf);
            Assert.True(hud.ContextualActionSwimDownButton.activeSelf);
            Assert.False(hud.ContextualActionJumpButton.activeSelf);
            // Pushed directly instead of through Status, the command leaves isVisible false, and
            // the whole status object is hidden after one frame.
            OutcastPlugin.Push(new OutcastBridge.cmdHUDStatusUpdate { life = 90f });
            Game.Frames(1);
            Assert.False(hud.StatusGameObject.activeSelf);
        }

        /// <summary>
        /// Checks actor cards and soldier bars for humans in front of the camera, a prop label, and
        /// the pickup strip with its board message.
        /// </summary>
        [Fact]
        public void WorldSpaceHudsShowNpcCardSoldierBarPropLabelAndPickups()
        {
            NewGame();
            CameraBehindHero(2);
            // The farmer stands 6 units ahead of the start point, in front of the camera that
            // CameraBehindHero places.
            Actor talan = CreateHuman(2, OutcastBridge.ActorTypes.Farmer, OutcastBridge.ActorDramaFlags.Important | OutcastBridge.ActorDramaFlags.WateEssence, WorldScene.StartPoint + new Vector3(0f, 0f, 6f));
            Actor soldier = CreateHuman(3, OutcastBridge.ActorTypes.Soldier, 0, WorldScene.StartPoint + new Vector3(3f, 0f, 8f));
            // The plugin updates them every frame (an actor it leaves without an update for 0.5 s is disabled).
            for (int i = 0; i < 30; i++)
            {
                OutcastPlugin.Push((IntPtr)2, new OutcastBridge.cmdActorUpdate { relationship = 0.8f, animationSpeed = 1f });
                OutcastPlugin.Push((IntPtr)3, new OutcastBridge.cmdActorUpdate { isFighting = true, inOrangeAlert = true, animationSpeed = 1f });
                CameraBehindHero(1);
            }
            // Only the Important farmer gets a card; the flagless soldier gets a SoldierHUD bar
            // instead.
            ActorHUD card = Assert.Single(GUIManager.Instance.ActorHUDRoot.GetComponentsInChildren<ActorHUD>());
            Assert.Same(talan, card.LinkedActor);
            Assert.Equal("Farmer", card.TitleText.text);
            Assert.Equal("Water essence", card.DescriptionText.text);
            // Relationship 0.8 fills 0.9, the same (value + 1) / 2 fit as the analytics
            // reputation, compared to four decimals.
            Assert.Equal(0.9f, card.RelationShipBar.fillAmount, 4);
            Assert.Equal("SmileyHappy", card.SmileyImage.sprite.name);
            // Showing the card also tells the plugin that the hero has discovered the farmer.
            Assert.Contains(OutcastPlugin.Calls, c => c.Name == "ActorIsDiscoveredByHero" && (IntPtr)c.Args[0] == (IntPtr)2);
            SoldierHUD bar = Assert.Single(GUIManager.Instance.ActorHUDRoot.GetComponentsInChildren<SoldierHUD>());
            Assert.Same(soldier, bar.LinkedActor);
            // A soldier that is fighting and in orange alert shows the SoldierInterogative icon.
            Assert.Equal("SoldierInterogative", bar.IconImage.sprite.name);
            Assert.True(bar.IconImage.enabled);
            // Setting the SoldierHUD option to 0 disables the icon on the next frame without
            // removing the bar.
            OptionsManager.Instance.GetOption("SoldierHUD").Value = 0;
            Game.Frames(1);
            Assert.False(bar.IconImage.enabled);
            // The plugin destroys them: their card and bar go with them.
            OutcastPlugin.Push((IntPtr)2, new OutcastBridge.cmdObjectDestroy());
            OutcastPlugin.Push((IntPtr)3, new OutcastBridge.cmdObjectDestroy());
            Game.Frames(2);
            // Counting the root's children checks that both HUD objects were removed, not just
            // hidden.
            Assert.Equal(0, GUIManager.Instance.ActorHUDRoot.transform.childCount);

            // Creates a crate 3 units ahead of the start point and gives it a label through
            // cmdObjectShowHUD.
            OutcastPlugin.Push(new OutcastBridge.cmdObjectCreate { id = 4, templateName = "Crate", position = WorldScene.StartPoint + new Vector3(0f, 0f, 3f), rotation = Quaternion.identity });
            OutcastPlugin.Push((IntPtr)4, new OutcastBridge.cmdObjectShowHUD { visible = true, text = "Crate" });
            Game.Frames(30);
            PropHUD label = Assert.Single(GUIManager.Instance.ActorHUDRoot.GetComponentsInChildren<PropHUD>());
            Assert.Equal("Crate", label.TitleText.text);
            // DebugSettings.RemoveGUI takes the labels away.
            DebugSettings.Instance.RemoveGUI = true;
            Game.Frames(1);
            Assert.False(label.gameObject.activeSelf);

            // Pickups are listed in push order. The o2Used flag shows the O2 icon and puts its
            // line on the board.
            OutcastPlugin.Push(new OutcastBridge.cmdPickupHUD { representationName = "0tracer1" });
            OutcastPlugin.Push(new OutcastBridge.cmdPickupHUD { o2Used = true });
            Game.Frames(2);
            Assert.Equal(new[] { "0tracer1", "0O2" }, PickupHUD.Instance.GetComponentsInChildren<PickupHUDItem>().Select(i => i.IconeImage.sprite.name));
            Assert.Equal("O2 bottle used ", Board.Instance.Text.text);
            // The clear flag empties the pickup strip.
            OutcastPlugin.Push(new OutcastBridge.cmdPickupHUD { clear = true });
            Game.Frames(2);
            Assert.Empty(PickupHUD.Instance.GetComponentsInChildren<PickupHUDItem>());
        }

        /// <summary>
        /// Board messages gain a gloss after lexicon words and clear after their duration. Words
        /// glossed recently are skipped, and the board stays empty while the full-screen map is up.
        /// </summary>
        [Fact]
        public void BoardGlossesLexiconWordsAndClearsAfterItsDuration()
        {
            NewGame();
            // The message ends in two spaces, but the shown text ends in one, after the last
            // gloss.
            OutcastPlugin.Push(new OutcastBridge.cmdBoardMessage { message = "Ask Zokrym about the zorkin.  ", duration = 4f });
            Game.Frames(2);
            Assert.True(Board.Instance.gameObject.activeInHierarchy);
            Assert.Equal("Ask Zokrym <color=#5CFFFFff><i><size=26>(shamaz)</size></i></color> about the zorkin. <color=#5CFFFFff><i><size=26>(lx_zorkin_def)</size></i></color> ",
                Board.Instance.Text.text);
            // The board asks the plugin for the zorkin gloss through a Localize call with that
            // key.
            Assert.Contains(OutcastPlugin.Calls, c => c.Name == "Localize" && (string)c.Args[0] == "lx_zorkin_def");
            // Timing starts two frames after the push, so the clear is expected within 0.1 s
            // either side of the 4-second duration.
            float shown = Time.time;
            Assert.True(Game.RunUntil(() => Board.Instance.Text.text == "", 400));
            Assert.InRange(Time.time - shown, 3.9f, 4.1f);

            // A word glossed once is not glossed again within a minute; the full-screen map hides the board.
            OutcastPlugin.Push(new OutcastBridge.cmdBoardMessage { message = "More zorkin", duration = 1f });
            Game.Frames(2);
            // Zorkin was glossed in the message above, so it appears here without a gloss; the
            // text still gains a trailing space.
            Assert.Equal("More zorkin ", Board.Instance.Text.text);
            OutcastPlugin.Push(new OutcastBridge.cmdMapShow { visible = true });
            OutcastPlugin.Push(new OutcastBridge.cmdMapShow { fullscreen = true });
            Game.Frames(40);
            // Opening the full-screen map clears the board, and a message sent while the map is up
            // is not shown.
            Assert.Equal("", Board.Instance.Text.text);
            OutcastPlugin.Push(new OutcastBridge.cmdBoardMessage { message = "Hidden", duration = 5f });
            Game.Frames(2);
            Assert.Equal("", Board.Instance.Text.text);
        }

        [Fact]
        public void ImageViewerLoadsTheImageWithTheWaitIconAndCancelCloses()
        {
            NewGame();
            ImageViewer viewer = ImageViewer.Instance;
            OutcastPlugin.Push(new OutcastBridge.cmdImageViewerShow { name = "Document" });
            // One frame after the request only the wait icon shows. Three frames later the image
            // has loaded and replaced it.
            Game.Frames(1);
            Assert.True(viewer.WaitImage.gameObject.activeSelf);
            Assert.False(viewer.ImageView.gameObject.activeSelf);
            Game.Frames(3);
            Assert.False(viewer.WaitImage.gameObject.activeSelf);
            Assert.True(viewer.ImageView.gameObject.activeSelf);
            Assert.Equal("Document", viewer.ImageView.sprite.name);

            // Cancel reaches the plugin as the onboard-computer input, and the plugin closes the viewer.
            Input.SetKey(KeyCode.Escape, true);
            Game.Frames(1);
            // Held for one frame, Escape sets the onboardComputer flag in the inputs that the
            // plugin reads.
            Assert.True(((InputsForPlugin)OutcastPlugin.Inputs).onboardComputer);
            Input.SetKey(KeyCode.Escape, false);
            // An empty name closes the viewer and clears its sprite.
            OutcastPlugin.Push(new OutcastBridge.cmdImageViewerShow { name = "" });
            Game.Frames(1);
            Assert.False(viewer.ImageView.gameObject.activeSelf);
            Assert.Null(viewer.ImageView.sprite);

            // A document whose art is missing shows an empty view.
            OutcastPlugin.Push(new OutcastBridge.cmdImageViewerShow { name = "Missing" });
            // Missing has no image to load, so after four frames the view is active with a null
            // sprite.
            Game.Frames(4);
            Assert.True(viewer.ImageView.gameObject.activeSelf);
            Assert.Null(viewer.ImageView.sprite);
        }

        /// <summary>
        /// Pushes a third-person camera state whose freeMode flag carries the scope mode used in
        /// the dart gun test.
        /// </summary>
        static void Camera(bool scope)
        {
            OutcastPlugin.Push(new OutcastBridge.cmdCameraStateUpdate { cameraState = OutcastBridge.CameraState.ThirdPerson, freeMode = scope, rotation = Quaternion.identity });
        }

        static void HeroAction(OutcastBridge.HumanActions action)
        {
            // Starts the given action on the hero at High priority.
            OutcastPlugin.Push(Hero, new OutcastBridge.cmdActorStartAction { action = action, level = OutcastBridge.ActionPriority.High });
        }

        [Fact]
        public void BinocularsWithXRayAndTheDartGunScope()
        {
            NewGame();
            HUD hud = HUD.Instance;
            HeroAction(OutcastBridge.HumanActions.UseBinocular);
            Status(new OutcastBridge.cmdHUDStatusUpdate { life = 100f });
            // A lockedId of -1 means no locked target, so the lock indicator stays off;
            // totalGuards is printed as the count.
            OutcastPlugin.Push(new OutcastBridge.cmdBinocularesUpdate { xRay = true, lockedId = -1, totalGuards = 5 });
            Game.Frames(2);
            Assert.True(hud.ScopeInOutAnimation.gameObject.activeInHierarchy);
            Assert.Equal("Binoculars", hud.ScopeImage.sprite.name);
            Assert.True(hud.BinocularsInfo.activeSelf);
            Assert.Equal("5", hud.TotalCount.text);
            Assert.False(hud.LockActivated.activeSelf);
            Assert.True(Cameraman.Instance.XRayCamera.gameObject.activeSelf);
            Assert.True(Cameraman.Instance.IsInXRay);
            // X-ray also turns off the main light's shadows.
            Assert.Equal(LightShadows.None, FogAndLightSetup.Instance.MainLight.GetComponent<Light>().shadows);
            // Turning x-ray off removes the x-ray camera, and a lockedId of 3 shows the lock
            // indicator.
            OutcastPlugin.Push(new OutcastBridge.cmdBinocularesUpdate { xRay = false, lockedId = 3, totalGuards = 5 });
            Game.Frames(2);
            Assert.False(Cameraman.Instance.XRayCamera.gameObject.activeSelf);
            Assert.False(Cameraman.Instance.IsInXRay);
            Assert.True(hud.LockActivated.activeSelf);
            // Stopping the action and sending a fresh status let the scope close over the next 40
            // frames.
            HeroAction(OutcastBridge.HumanActions.Stop);
            Status(new OutcastBridge.cmdHUDStatusUpdate { life = 100f });
            Game.Frames(40);
            Assert.False(hud.ScopeInOutAnimation.gameObject.activeInHierarchy);

            // The dart gun in hand, aiming, sniping and the camera in scope mode: the scope shows, and goes with the scope mode.
            OutcastPlugin.Push(new OutcastBridge.cmdObjectCreate { id = 5, templateName = "DartGun", rotation = Quaternion.identity });
            OutcastPlugin.Push(Hero, new OutcastBridge.cmdHumanGetOrRemoveObjectInOrFromHand { objectType = OutcastBridge.ObjectTypes.DartGun, rightHand = 1, propId = 5 });
            OutcastPlugin.Push(Hero, new OutcastBridge.cmdActorUpdate { aiming = true, animationSpeed = 1f, userControlEnabled = true });
            HeroAction(OutcastBridge.HumanActions.BeSniper);
            Camera(true);
            Game.Frames(2);
            Assert.True(hud.ScopeInOutAnimation.gameObject.activeInHierarchy);
            // With the dart gun, the scope uses the Scope sprite and shows the zoom instead of the
            // binocular info.
            Assert.Equal("Scope", hud.ScopeImage.sprite.name);
            Assert.True(hud.ZoomGameObject.activeSelf);
            Assert.False(hud.BinocularsInfo.activeSelf);
            // Leaving scope mode is enough on its own to close the scope.
            Camera(false);
            Game.Frames(40);
            Assert.False(hud.ScopeInOutAnimation.gameObject.activeInHierarchy);
        }

        static void Aim(int frames)
        {
            // Sends an aiming update before each frame, because the hero's actor needs an update
            // every frame to stay enabled.
            for (int i = 0; i < frames; i++)
            {
                OutcastPlugin.Push(Hero, new OutcastBridge.cmdActorUpdate { aiming = true, animationSpeed = 1f, userControlEnabled = true });
                Game.Frames(1);
            }
        }

        /// <summary>
        /// Checks that the reticle sprite follows the weapon, aiming and lock state, that the
        /// target frame centres on a locked target straight ahead, and that the compass strip
        /// follows the camera yaw.
        /// </summary>
        [Fact]
        public void ReticleFollowsTheAimStateTheFrameTheLockedTargetAndTheCompassTheYaw()
        {
            NewGame();
            CameraBehindHero();
            // The reticle is read through its Image, and with no weapon in hand it starts
            // disabled.
            Image reticle = HUD.Instance.GetComponentInChildren<Reticle>().GetComponent<Image>();
            Assert.False(reticle.enabled);
            // The prop template is named after the weapon type's enum name.
            string gun = OutcastBridge.ObjectTypes.FirstPlayerWeapon.ToString();
            OutcastPlugin.Push(new OutcastBridge.cmdObjectCreate { id = 5, templateName = gun, rotation = Quaternion.identity });
            OutcastPlugin.Push(Hero, new OutcastBridge.cmdHumanGetOrRemoveObjectInOrFromHand { objectType = OutcastBridge.ObjectTypes.FirstPlayerWeapon, rightHand = 1, propId = 5 });
            // Crouched with the gun, not aiming: the dot (the aiming layer rests in its Aim state, the controller's default).
            HeroAction(OutcastBridge.HumanActions.Crouch);
            Game.Frames(2);
            Assert.True(reticle.enabled);
            Assert.Equal("ReticleDot", reticle.sprite.name);
            HeroAction(OutcastBridge.HumanActions.Stop);
            CameraBehindHero();

            // CrosshairPosition 1 raises the reticle, so its y is 0.58 of the reference height
            // plus 10.
            OptionsManager.Instance.GetOption("CrosshairPosition").Value = 1;
            Aim(3);
            Assert.Equal("ReticleBase", reticle.sprite.name);
            Assert.Equal(GUIManager.Instance.ReferenceResolution.y * 0.58f + 10f, ((RectTransform)reticle.transform).anchoredPosition.y, 3);

            Transform camera = Cameraman.Instance.Camera.transform;
            // The crate sits 10 units straight ahead of the camera, so its frame should be at the
            // screen centre, half the reference resolution on each axis, to one decimal.
            OutcastPlugin.Push(new OutcastBridge.cmdObjectCreate { id = 6, templateName = "Crate", position = camera.position + camera.forward * 10f, rotation = Quaternion.identity });
            OutcastPlugin.Push(Hero, new OutcastBridge.cmdAimingTarget { targetId = 6 });
            Aim(3);
            Assert.Equal("ReticleLocked", reticle.sprite.name);
            AimingTarget frame = HUD.Instance.LinkedAimingTarget;
            Assert.True(frame.LinkedInOutAnimation.MustBeVisible);
            Vector2 centre = Vector2.Scale(new Vector2(0.5f, 0.5f), GUIManager.Instance.ReferenceResolution);
            Assert.Equal(centre.x, ((RectTransform)frame.transform).anchoredPosition.x, 1);
            Assert.Equal(centre.y, ((RectTransform)frame.transform).anchoredPosition.y, 1);
            // A targetId of -1 releases the lock: the reticle returns to its base sprite and the
            // frame is told to hide.
            OutcastPlugin.Push(Hero, new OutcastBridge.cmdAimingTarget { targetId = -1 });
            Aim(2);
            Assert.Equal("ReticleBase", reticle.sprite.name);
            Assert.False(frame.LinkedInOutAnimation.MustBeVisible);

            // The camera to the hero's left looks east: a quarter turn along the 320-pixel strip.
            for (int i = 0; i < 30; i++)
            {
                // The camera sits 4 units along -x from a target at the origin, so it looks along
                // +x.
                OutcastPlugin.Push(new OutcastBridge.cmdCameraStateUpdate { cameraState = OutcastBridge.CameraState.ThirdPerson, target = new Vector3(0f, 1.5f, 0f),
                    cameraPositionRelativeToTarget = new Vector3(-4f, 1f, 0f), rotation = Quaternion.identity, scaleFactor = 1f });
                Game.Frames(1);
            }
            // A yaw of 90 degrees puts the compass strip at -92 on x.
            Assert.Equal(90f, camera.eulerAngles.y, 2);
            Assert.Equal(-92f, HUD.Instance.GetComponentInChildren<Compas>().Content.anchoredPosition.x, 2);
        }
    }
}
