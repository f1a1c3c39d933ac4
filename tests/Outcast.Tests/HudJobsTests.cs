using System;
using System.Linq;
using OutcastHost;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Outcast.Tests
{
    // Issue 9: pie menus, onboard computer, HUD, map and board, each from a new game with the HUD shown.
    public class HudJobsTests : EngineTest
    {
        static readonly IntPtr Hero = (IntPtr)WorldScene.HeroId;

        static void NewGame()
        {
            Assert.True(Game.Start());
            Assert.True(Game.Click("NewGameButton"));
            Assert.True(Game.RunUntil(() => Game.InWorld && Game.HudShown, 600));
        }

        static OutcastPlugin.Call LastCall(string name)
        {
            return OutcastPlugin.Calls.Last(c => c.Name == name);
        }

        static PieMenuButton PieButton(int index)
        {
            return PieMenu.Instance.PieMenuButtons[index];
        }

        static void Status(OutcastBridge.cmdHUDStatusUpdate status)
        {
            status.isVisible = true;
            OutcastPlugin.Push(status);
            Game.Frames(2);
        }

        [Fact]
        public void J9WeaponMenuShowsTheSixWeaponsAndAnswersTheChoice()
        {
            NewGame();
            var states = new OutcastBridge.WeaponStateForMenu[6];
            for (int i = 0; i < 6; i++)
            {
                states[i] = new OutcastBridge.WeaponStateForMenu { ammoNumber = 10 + i, availableLevel = 3, curentLevel = 1 };
            }
            OutcastPlugin.Push(Hero, new OutcastBridge.cmdWeaponMenuShow { weaponStates = states });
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
            Assert.Equal(new object[] { 1, Hero, 1 }, LastCall("SetPieMenuAnswer").Args);
            var levels = OutcastPlugin.Calls.Where(c => c.Name == "SetWeaponLevel").Select(c => c.Args).ToList();
            Assert.Equal(6, levels.Count);
            Assert.Equal(new object[] { 72, 1 }, levels[0]);
            Assert.Equal(new object[] { 73, 2 }, levels[1]);
            Game.Frames(30);
            Assert.False(PieButton(8).gameObject.activeSelf);
        }

        [Fact]
        public void WeaponLevelWrapsAtTheLevelsAvailableAndAimingAnswersAtOnce()
        {
            NewGame();
            var states = new OutcastBridge.WeaponStateForMenu[6];
            states[1] = new OutcastBridge.WeaponStateForMenu { availableLevel = 2, curentLevel = 1 };
            OutcastPlugin.Push(Hero, new OutcastBridge.cmdWeaponMenuShow { weaponStates = states });
            Game.Frames(30);
            Assert.True(Game.Click("LevelButton2"));
            Assert.Equal(0, OutcastBridge.Instance.WeaponStatesForMenu[1].curentLevel);
            // A weapon with one level has no level box.
            Assert.False(PieButton(8).WeaponLevel.activeSelf);
            Game.Key(KeyCode.Escape);
            Game.Frames(30);
            Assert.False(PieMenu.Instance.IsActive);
            Assert.Equal(0, LastCall("SetPieMenuAnswer").Args[2]);

            // Asked while aiming, the menu does not open: the plugin gets box 0 straight away.
            OutcastPlugin.Calls.Clear();
            Input.SetKey(KeyCode.Mouse1, true);
            OutcastPlugin.Push(Hero, new OutcastBridge.cmdWeaponMenuShow { weaponStates = states });
            Game.Frames(2);
            Input.SetKey(KeyCode.Mouse1, false);
            Assert.Equal(new object[] { 1, Hero, 0 }, LastCall("SetPieMenuAnswer").Args);
            Game.Frames(10);
            Assert.False(PieMenu.Instance.IsActive);
        }

        [Fact]
        public void J10GeneralMenuBuildsItsButtonsAndTitleAndAnswersTheChoice()
        {
            NewGame();
            var types = new[] { OutcastBridge.cmdPieMenuInitialize.BoxTypes.Normal, OutcastBridge.cmdPieMenuInitialize.BoxTypes.Dimmed,
                OutcastBridge.cmdPieMenuInitialize.BoxTypes.Locator, OutcastBridge.cmdPieMenuInitialize.BoxTypes.SubMenu };
            OutcastPlugin.Push((IntPtr)5, new OutcastBridge.cmdPieMenuInitialize { id = 3, type = PieMenu.Types.General, title = "Which way?",
                texts = new[] { "", "North", "South", "East" }, boxTypes = types });
            Game.Frames(30);

            Assert.True(PieMenu.Instance.Title.activeSelf);
            Assert.Equal("Which way?", PieMenu.Instance.TitleText.text);
            Assert.Equal("North", PieButton(7).NormalText.text);
            Assert.Equal(0.5f, PieButton(7).Image.color.a);
            Assert.True(PieButton(3).LocatorIcone.activeSelf);
            Assert.True(PieButton(6).MoreIcone.activeSelf);
            Assert.True(Game.Click("PieButton3"));
            Assert.Equal(new object[] { (int)PieMenu.Types.General, (IntPtr)5, 2 }, LastCall("SetPieMenuAnswer").Args);
        }

        [Fact]
        public void DialogMenuHasNoTitleHonoursDisabledBoxesAndHides()
        {
            NewGame();
            OutcastPlugin.Push((IntPtr)6, new OutcastBridge.cmdPieMenuInitialize { id = 4, type = PieMenu.Types.Dialog, title = "Ignored",
                texts = new[] { "", "Hello", "Bye" }, buttonStates = new[] { PieMenuButton.States.Enabled, PieMenuButton.States.Disabled, PieMenuButton.States.Enabled } });
            Game.Frames(30);
            Assert.False(PieMenu.Instance.Title.activeSelf);
            Assert.Equal("Hello", PieButton(7).NormalText.text);
            Assert.False(Game.Click("PieButton7"));
            Assert.True(Game.Click("PieButton3"));
            Assert.Equal(new object[] { (int)PieMenu.Types.Dialog, (IntPtr)6, 2 }, LastCall("SetPieMenuAnswer").Args);

            OutcastPlugin.Push((IntPtr)6, new OutcastBridge.cmdPieMenuInitialize { id = 4, hide = true });
            Game.Frames(30);
            Assert.False(PieMenu.Instance.IsActive);
            Assert.False(PieButton(3).gameObject.activeSelf);
        }

        [Fact]
        public void J10MessageBoxFromTheConsolePausesAndResumesOnTheAnswer()
        {
            NewGame();
            OutcastBridge.Instance.cheatMode = true;
            Game.Key(KeyCode.F3);
            Game.Type("messageBox");
            Game.Key(KeyCode.Return);
            Game.Frames(30);
            Assert.True(OutcastBridge.paused);
            Assert.Equal("Do you really want to call the MainMenu ?", PieMenu.Instance.TitleText.text);
            Assert.Equal("Cancel", PieButton(3).NormalText.text);
            Assert.Contains(OutcastPlugin.Calls, c => c.Name == "ExitFromGUI");

            Assert.True(Game.Click("PieButton3"));
            Game.Frames(30);
            Assert.False(OutcastBridge.paused);
            Assert.False(PieMenu.Instance.IsActive);
            Assert.Equal(0, LastCall("SystemPause").Args[0]);
            Assert.Equal(OutcastBridge.WorldId.Ranzaar, OutcastBridge.Instance.worldId);
        }

        static void ShowComputer(int credits = 42)
        {
            OutcastPlugin.Push(new OutcastBridge.cmdOnboardComputerShow { credits = credits, rigthHandObjectType = OutcastBridge.ObjectTypes.TracerGun, leftHandToyRepresentationName = "0O2" });
            Game.Frames(60);
        }

        static void AddItem(OutcastBridge.ObjectTypes type, int count, string name, bool selectable = true)
        {
            OutcastPlugin.Push(new OutcastBridge.cmdBackpackScreenAddEntry { objectType = type, count = count, selectable = selectable, representationName = "0O2", helpText = name });
        }

        [Fact]
        public void J15ComputerShowsLifeO2CreditsAndHandsSwitchesTabsAndCancels()
        {
            NewGame();
            Status(new OutcastBridge.cmdHUDStatusUpdate { life = 80f, airLevel = 50f });
            ShowComputer();
            OnboardComputer computer = OnboardComputer.Instance;
            Assert.True(computer.Visible);
            Assert.True(computer.MainPanelInOutAnimation.gameObject.activeInHierarchy);
            Assert.Equal(Cameraman.States.InModal3DDialog, Cameraman.Instance.State);
            Assert.Equal("80 %\n50 %", computer.ParametersText.text);
            Assert.Equal("42", computer.CreditsText.text);
            Assert.Equal("0tracer1", computer.RigthHandContentImage.sprite.name);
            Assert.Equal("0O2", computer.LeftHandContentImage.sprite.name);

            Assert.True(Game.Click("NotepadTab"));
            Assert.Equal(OnboardComputer.Modes.Notepad, computer.Mode);
            Assert.True(computer.LinkedNotepad.gameObject.activeSelf);
            Assert.False(computer.LinkedBackpack.gameObject.activeSelf);

            Game.Key(KeyCode.Escape);
            Assert.False(computer.Visible);
            Assert.Equal(new object[] { -2 }, LastCall("SetBackpackAnswer").Args);
            Game.Frames(30);
            Assert.NotEqual(Cameraman.States.InModal3DDialog, Cameraman.Instance.State);
        }

        [Fact]
        public void ComputerWithEmptyHandsHidesTheirIconsAndClosesOnItsKey()
        {
            NewGame();
            OutcastPlugin.Push(new OutcastBridge.cmdOnboardComputerShow { credits = 0 });
            Game.Frames(60);
            Assert.False(OnboardComputer.Instance.LeftHandContentImage.gameObject.activeSelf);
            Assert.False(OnboardComputer.Instance.RigthHandContentImage.gameObject.activeSelf);
            Game.Key(KeyCode.F);
            Assert.False(OnboardComputer.Instance.Visible);
            Assert.Equal(new object[] { -2 }, LastCall("SetBackpackAnswer").Args);
        }

        [Fact]
        public void J16BackpackListsTheItemsAndAnswersTheSelection()
        {
            NewGame();
            AddItem(OutcastBridge.ObjectTypes.Medecine, 3, "Medecine");
            AddItem(OutcastBridge.ObjectTypes.Dynamite, 1, "Dynamite");
            AddItem(OutcastBridge.ObjectTypes.Holo, 1, "Holo", false);
            ShowComputer();
            BackpackItem[] items = OnboardComputer.Instance.LinkedBackpack.ItemsRoot.GetComponentsInChildren<BackpackItem>();
            Assert.Equal(3, items.Length);
            Assert.Equal("Medecine", items[0].NameText.text);
            Assert.Equal("0O2", items[0].IconeImage.sprite.name);
            Assert.True(items[0].CountRoot.activeSelf);
            Assert.Equal("3", items[0].CountText.text);
            Assert.Equal("F2", items[0].FKeyText.text);
            Assert.False(items[1].CountRoot.activeSelf);
            Assert.Equal("F6", items[1].FKeyText.text);
            Assert.False(items[2].Button.interactable);

            items[1].Button.onClick.Invoke();
            Game.Frames(1);
            Assert.Equal(new object[] { 1 }, LastCall("SetBackpackAnswer").Args);
            Assert.False(OnboardComputer.Instance.Visible);
            Assert.Empty(OnboardComputer.Instance.LinkedBackpack.ItemsRoot.GetComponentsInChildren<BackpackItem>());
        }

        [Fact]
        public void J17NotepadAndLexiconFillTheirColumns()
        {
            NewGame();
            OutcastPlugin.Push(new OutcastBridge.cmdNotepadEntry { topic = OutcastBridge.NotepadTopics.Snow, dimmed = true, text = "Find the gamor" });
            OutcastPlugin.Push(new OutcastBridge.cmdNotepadEntry { topic = OutcastBridge.NotepadTopics.Snow, text = "Talk to Zokrym" });
            OutcastPlugin.Push(new OutcastBridge.cmdNotepadEntry { word = "Zorkin", text = "The Talan money" });
            ShowComputer();
            Assert.True(Game.Click("NotepadTab"));
            NotepadColumn[] topics = OnboardComputer.Instance.LinkedNotepad.GetComponentsInChildren<NotepadColumn>();
            NotepadColumn snow = Assert.Single(topics);
            Assert.Equal("Ranzaar", snow.TitleText.text);
            Assert.Equal("<color=#ffffff88>1) Find the gamor</color>\n\n<color=#ffffff88>2) </color><color=#ffffffff>Talk to Zokrym</color>", snow.ContentText.text);

            Assert.True(Game.Click("LexiconTab"));
            NotepadColumn z = Assert.Single(OnboardComputer.Instance.LinkedLexicon.GetComponentsInChildren<NotepadColumn>());
            Assert.Equal("Z", z.TitleText.text);
            Assert.Equal("<color=#ffffffff>Zorkin</color>\n<color=#dddddddd>The Talan money</color>", z.ContentText.text);
        }

        [Fact]
        public void J18AnalyticsInRanzaarShowsTheAnalysisFailedText()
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
            OutcastPlugin.Push(new OutcastBridge.cmdWorldChange { worldId = OutcastBridge.WorldId.Okasankaar });
            Assert.True(Game.RunUntil(() => OutcastBridge.Instance.worldId == OutcastBridge.WorldId.Okasankaar && Game.InWorld, 900));
            Status(new OutcastBridge.cmdHUDStatusUpdate { life = 100f, cutterReputation = 0.5f, armyMoney = 0.3f, armyFood = 0.6f, armyIridium = 0.9f,
                mainProgression = 40f, subProgression = 15f,
                armyFlags = OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.LowMoney | OutcastBridge.cmdHUDStatusUpdate.ArmyFlags.MoneyConvoyRunning });
            ShowComputer();
            Assert.True(Game.Click("AnalyticsTab"));
            Analytics analytics = OnboardComputer.Instance.LinkedAnalytics;
            Assert.Equal(0.75f, analytics.ReputationBar.fillAmount);
            Assert.Equal(0.3f, analytics.EnemiesMoneyBar.fillAmount);
            Assert.Equal(0.9f, analytics.EnemiesIridiumBar.fillAmount);
            Assert.Equal("Main quest 40 %", analytics.MainProgression.text);
            Assert.Equal("The army is short of money\n\nNo food convoy runs to Okasankaar\n\nNo food convoy runs to Talanzaar\n\n"
                + "A money convoy is on its way\n\nNo iridium convoy runs\n\n", analytics.Events.text);
        }
    }
}
