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
    }
}
