using System;
using System.IO;
using System.Linq;
using OutcastHost;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityStandardAssets.ImageEffects;
using Xunit;

namespace Outcast.Tests
{
    // Menus, options, saves, intro and end (the boot and the Steam and pre-order checks are in StartupTests).
    public class MenuJobsTests : EngineTest
    {
        // The hero's action whose trigger is "SaveGame" (Actor.AnimTypesAndStatics.cs ActionDescriptors[70]); the saver prop the plugin hands it.
        const OutcastBridge.HumanActions SaveAction = (OutcastBridge.HumanActions)70;
        /// <summary>
        /// Prop id for the saver; StartSaveAction creates an object under this id and puts it in
        /// the hero's hand only when none exists yet, so a second save action in the same game
        /// reuses the prop already held.
        /// </summary>
        const int SaverId = 50;
        /// <summary>
        /// Pie menu id the tests wait for after Escape in the world; the game-over menu pushed
        /// later comes up under a different id, -6.
        /// </summary>
        const int PauseMenuId = -3;

        // A new game in Ranzaar, once its autosave is written (inputs reach the plugin again after it).
        static void StartNewGame()
        {
            NewGame();
            // RunUntil's result is asserted, so a world load or autosave that does not finish
            // within 900 frames fails here, not in a later step that would then misread the state.
            Assert.True(Game.RunUntil(() => !OutcastBridge.Instance.WorldFileOperationInProgress
                && SaveGameManager.Instance.DirectoryEntries[SaveGameManager.AutoSaveSlot].Exist, 900));
        }

        /// <summary>
        /// Simulates a relaunch: the loop and the plugin are reset and the game boots again, while
        /// the slots written before stay on disk, which is what the load-after-restart tests check.
        /// </summary>
        static void Restart()
        {
            PlayerLoop.Reset();
            OutcastPlugin.Reset();
            Assert.True(Game.Start());
        }

        static PieMenuButton Box(int box)
        {
            // Single throws when no active button, or more than one, carries this box index, so
            // every caller also asserts that the box is shown exactly once.
            return PieMenu.Instance.PieMenuButtons.Single(b => b.Active && b.CurrentDescriptor.BoxIndex == box);
        }

        // Clicks a pie box once the menu is deployed (PieMenu.OnSelection ignores it before).
        static void ClickBox(int box)
        {
            // The name is read before the wait, so Box's check runs on the menu as it is at call
            // time; Click then finds the button by that name.
            string name = Box(box).name;
            Assert.True(Game.RunUntil(() => PieMenu.Instance.Deployement > 0.95f, 120));
            Assert.True(Game.Click(name));
        }

        static bool PieShown(int id)
        {
            // Returns the result instead of asserting it so callers can join it with other
            // conditions, as in PieShown(PauseMenuId) && OutcastBridge.paused.
            return Game.RunUntil(() => PieMenu.Instance.CurrentId == id, 120);
        }

        static void Press(Component button)
        {
            // Invokes onClick directly rather than clicking. The check before it keeps a test from
            // pressing a button the player could not press, and the extra frame lets the change
            // take effect.
            Button b = button.GetComponent<Button>();
            Assert.True(b.isActiveAndEnabled && b.IsInteractable());
            b.onClick.Invoke();
            Game.Frames(1);
        }

        static OptionItem Item(Transform content, string option)
        {
            // First throws when no item has this option name; every child must carry an
            // OptionItem, or the lambda dereferences null.
            return content.Cast<Transform>().Select(t => t.GetComponent<OptionItem>()).First(i => i.Option.Name == option);
        }

        static bool JumpsWith(KeyCode key)
        {
            // Holds the key for one frame, reads the Jump button, then releases it and waits
            // another frame so the next call starts with the key up.
            Input.SetKey(key, true);
            Game.Frames(1);
            bool jump = InputControler.Instance.GetButton(InputControler.ButtonId.Jump);
            Input.SetKey(key, false);
            Game.Frames(1);
            return jump;
        }

        // The plugin hands the hero its saver and starts the save action; Mecanim enters "SaveGame" on its trigger, and leaves it on "Move".
        static void StartSaveAction()
        {
            IntPtr hero = OutcastBridge.Instance.GetObjectInstance(WorldScene.HeroId).handle;
            // On the first call of a game the saver is created and then given to the hero; the
            // order matters because the hand command names the prop by SaverId.
            if (OutcastBridge.Instance.GetObjectInstance(SaverId) == null)
            {
                OutcastPlugin.Push(new OutcastBridge.cmdObjectCreate { id = SaverId, templateName = "SaveGame", rotation = Quaternion.identity });
                OutcastPlugin.Push(hero, new OutcastBridge.cmdHumanGetOrRemoveObjectInOrFromHand { objectType = OutcastBridge.ObjectTypes.Saver, propId = SaverId });
            }
            OutcastPlugin.Push(hero, new OutcastBridge.cmdActorStartAction { action = SaveAction });
            // One frame is enough for the Cutter to enter the save state. The saved-games pie menu
            // and PausePlugin(1) must follow, and the tests later look for PausePlugin(0) once a
            // box is chosen.
            Game.Frames(1);
            Assert.NotNull(Actor.Cutter.CurrentStateSaveGame);
            Assert.True(PieShown(PieMenu.SavedGamesMenuId));
            Assert.True(Called("PausePlugin", 1));
        }

        static void ChooseSaveBox(int box)
        {
            ClickBox(box);
            // Two frames after the click the save state must be left whatever the box, including
            // the back box 0 and a save that is refused.
            Game.Frames(2);
            Assert.Null(Actor.Cutter.CurrentStateSaveGame);
        }

        [Fact]
        public void DisplayOptionsReachTheScreenAndAltEnterTogglesFullscreenAndSaves()
        {
            // The boot leaves the game fullscreen at 1920 wide; each arrow below moves its option
            // one step from there.
            Assert.True(Game.Start());
            Assert.True(Screen.fullScreen && Screen.width == 1920);
            Assert.True(Game.Click("OptionsButton"));
            Assert.True(Game.Click("GraphicsTab"));
            Transform graphics = OptionsInterface.Instance.GraphicsContent;
            Press(Item(graphics, "Resolution").LeftArrow);
            Press(Item(graphics, "Quality").LeftArrow);
            Press(Item(graphics, "TargetFrameRate").RightArrow);
            Assert.True(Game.Click("CloseButton"));
            // The choices reach the screen on CloseButton: one step left on Resolution gives
            // 1280x720, and one step left on Quality gives the level just below the highest,
            // names.Length - 2.
            Assert.Equal(new[] { 1280, 720 }, new[] { Screen.width, Screen.height });
            Assert.Equal(QualitySettings.names.Length - 2, QualitySettings.GetQualityLevel());

            // LeftAlt stays held across both Return presses. Each press toggles fullscreen and
            // rewrites the options file at once, first with Fullscreen=0, then with Fullscreen=1.
            Input.SetKey(KeyCode.LeftAlt, true);
            Game.Key(KeyCode.Return);
            Assert.False(Screen.fullScreen);
            Assert.Contains("Fullscreen=0", File.ReadAllLines(OptionsManager.FilePath));
            Game.Key(KeyCode.Return);
            Input.SetKey(KeyCode.LeftAlt, false);
            Assert.True(Screen.fullScreen);
            Assert.Contains("Fullscreen=1", File.ReadAllLines(OptionsManager.FilePath));

            Assert.True(Game.RunUntil(() => Game.MainMenuShown, 120));
            Assert.True(Game.Click("NewGameButton"));
            Assert.True(Game.RunUntil(() => Game.InWorld, 900));
            // The frame-rate step taken above is checked only once the world is loaded: half the
            // refresh rate, for example 30 at 60 Hz.
            Assert.Equal(Screen.currentResolution.refreshRate / 2, Application.targetFrameRate);
        }

        [Fact]
        public void FaderPanelsButtonSoundsAndReferenceResolutionFollowTheScreen()
        {
            Assert.True(Game.Start());
            GUIManager gui = GUIManager.Instance;
            CanvasScaler scaler = gui.GetComponentInChildren<CanvasScaler>();
            Assert.Equal(new Vector2(1920f, 1080f), scaler.referenceResolution);
            Screen.SetResolution(1680, 1050, false);
            Game.Frames(1);
            // The reference height follows the screen's aspect with the width kept at 1920: 1920 *
            // 1050 / 1680 = 1200, while 16:9 gives 1080.
            Assert.Equal(new Vector2(1920f, 1200f), scaler.referenceResolution);

            GameObject menu = MainMenu.Instance.MenuInOutAnimation.gameObject;
            Assert.True(Game.Click("OptionsButton"));
            Assert.True(gui.ClickAudioSource.isPlaying);
            Assert.True(gui.OptionsInOutAnimation.gameObject.activeSelf && menu.activeSelf);
            // During the fade both the options panel and the main menu are active; after 35 frames
            // only the options panel is left.
            Game.Frames(35);
            Assert.False(menu.activeSelf);
            Assert.True(Game.Click("CloseButton"));
            // Close brings the main menu back at once, while the options panel needs up to 60 more
            // frames before it deactivates.
            Assert.True(menu.activeSelf);
            Assert.True(Game.RunUntil(() => !gui.OptionsInOutAnimation.gameObject.activeSelf, 60));
            Assert.False(gui.SelectAudioSource.isPlaying);
            // Changing the selection through the EventSystem is enough to play the select sound;
            // no click is needed.
            EventSystem.current.SetSelectedGameObject(MainMenu.Instance.NewGameButton.gameObject);
            Assert.True(gui.SelectAudioSource.isPlaying);

            ScreenOverlay overlay = ScreenFader.screenOverlay;
            Assert.False(overlay.enabled);
            // The overlay is off until New Game. Ten frames later it is on at an intensity of 0.2
            // to 0.5, reaches exactly 1 within 60 frames, and once the world is in, it is off
            // again with intensity 0.
            Assert.True(Game.Click("NewGameButton"));
            Game.Frames(10);
            Assert.True(overlay.enabled);
            Assert.InRange(overlay.intensity, 0.2f, 0.5f);
            Assert.True(Game.RunUntil(() => overlay.intensity == 1f, 60));
            Assert.True(Game.RunUntil(() => Game.InWorld, 900));
            Assert.False(overlay.enabled);
            Assert.Equal(0f, overlay.intensity);
        }

        [Fact]
        public void MainMenuWithoutSavesHidesContinueOpensOptionsAndQuits()
        {
            Assert.True(Game.Start());
            MainMenu menu = MainMenu.Instance;
            // With no saves on disk, Continue is hidden, Load is shown but not interactable, and
            // New Game holds the selection.
            Assert.False(menu.ContinueButton.gameObject.activeSelf);
            Assert.False(menu.LoadButton.interactable);
            Assert.Same(menu.NewGameButton.gameObject, EventSystem.current.currentSelectedGameObject);

            Assert.True(Game.Click("OptionsButton"));
            Assert.Equal(MainMenu.States.OptionInterface, menu.State);
            Assert.True(OptionsInterface.Instance.Active);
            Assert.True(Game.Click("CloseButton"));
            Assert.True(Game.RunUntil(() => Game.MainMenuShown && !OptionsInterface.Instance.gameObject.activeSelf, 120));

            Assert.True(Game.Click("QuitButton"));
            // Quit only sets the loop's QuitRequested flag, which the test reads right after the
            // click.
            Assert.True(PlayerLoop.QuitRequested);
        }

        [Fact]
        public void MainMenuContinueAndLoadTakeTheAutosave()
        {
            StartNewGame();
            Restart();
            MainMenu menu = MainMenu.Instance;
            // With the autosave on disk after the restart, Continue takes the default selection
            // instead of New Game.
            Assert.Same(menu.ContinueButton.gameObject, EventSystem.current.currentSelectedGameObject);

            Assert.True(Game.Click("LoadButton"));
            Assert.True(PieShown(PieMenu.SavedGamesMenuId));
            // Boxes are slots shifted by one because box 0 is the back box, so the autosave slot
            // shows in box AutoSaveSlot + 1, and box 1 (slot 0) is shown but cannot be clicked
            // here.
            Assert.Equal("Autosave", Box(SaveGameManager.AutoSaveSlot + 1).CurrentDescriptor.Text);
            Assert.False(Box(1).Button.interactable);
            // Box 0 backs out of the saved-games menu to the main menu without loading anything.
            ClickBox(0);
            Assert.True(Game.RunUntil(() => Game.MainMenuShown, 120));

            // The plugin finds no save in the slot: the main menu comes back.
            string save = SaveGameManager.SlotPath(SaveGameManager.AutoSaveSlot, ".sav");
            // With the .sav moved aside, Continue still calls LoadGame for the autosave slot, and
            // the test then waits for the main menu; the file is put back before the real load
            // below.
            File.Move(save, save + ".old");
            Assert.True(Game.Click("ContinueButton"));
            Assert.True(Game.RunUntil(() => Called("LoadGame", SaveGameManager.AutoSaveSlot) && Game.MainMenuShown, 300));
            File.Move(save + ".old", save);

            Assert.True(Game.Click("ContinueButton"));
            Assert.True(Game.RunUntil(() => Game.InWorld, 900));
            Assert.True(Called("LoadGame", SaveGameManager.AutoSaveSlot));
            // The Continue path loads the slot and never starts a new game.
            Assert.False(Called("NewGame"));
        }

        [Fact]
        public void OptionsScreenListsChangesCapturesKeysSavesAndAppliesInGame()
        {
            Assert.True(Game.Start());
            Assert.True(Game.Click("OptionsButton"));
            OptionsInterface screen = OptionsInterface.Instance;
            OptionsManager.Option[] options = OptionsManager.Instance.Options;
            // Main options are counted only when Changeable, while the other tabs list every
            // option of their type, one child per option.
            Assert.Equal(options.Count(o => o.Type == OptionsManager.Option.Types.Main && o.Changeable), screen.Content.childCount);
            Assert.Equal(options.Count(o => o.Type == OptionsManager.Option.Types.Audio), screen.AudioContent.childCount);
            Assert.Equal(options.Count(o => o.Type == OptionsManager.Option.Types.Keyboard), screen.KeyboardContent.childCount);
            Assert.Equal(options.Count(o => o.Type == OptionsManager.Option.Types.Graphics), screen.GraphicsContent.childCount);

            Assert.True(Game.Click("AudioTab"));
            Assert.False(screen.Content.gameObject.activeSelf);
            OptionItem music = Item(screen.AudioContent, "MusicVolume");
            Press(music.LeftArrow);
            // One step left shows 9 and sets the Music mixer value to 20 * log10(0.9), about
            // -0.915 dB, compared to three decimals.
            Assert.Equal("9", music.ValueText.text);
            float volume;
            Assert.True(SoundManager.Instance.mixer.GetFloat("Music", out volume));
            Assert.Equal(Mathf.Log10(0.9f) * 20f, volume, 3);
            Press(music.RightArrow);
            Press(music.RightArrow);
            // Two right steps from 9 display 0, so the value wraps at its top; the two left steps
            // that follow bring it back to 9, the value later found in the file.
            Assert.Equal("0", music.ValueText.text);
            Press(music.LeftArrow);
            Press(music.LeftArrow);

            Assert.True(Game.Click("KeyboardTab"));
            OptionItem jump = Item(screen.KeyboardContent, "Jump");
            foreach (KeyCode key in new[] { KeyCode.F5, KeyCode.Alpha2, KeyCode.K, KeyCode.Escape })
            {
                // Each press of the key button shows "." while a key is awaited. F5 and Alpha2 are
                // refused and leave Space, K is taken, and Escape is refused and leaves K.
                Press(jump.KeyButton.transform);
                Assert.Equal(".", jump.ValueText.text);
                Game.Key(key);
                Assert.Equal(key == KeyCode.F5 || key == KeyCode.Alpha2 ? "Space" : "K", jump.ValueText.text);
            }
            // Escape, refused as a key, is also Cancel: the screen closes and saves.
            Assert.True(Game.RunUntil(() => !screen.gameObject.activeSelf, 60));
            string[] saved = File.ReadAllLines(OptionsManager.FilePath);
            Assert.Contains("MusicVolume=9", saved);
            // A key is saved as its KeyCode number, not its name.
            Assert.Contains("Jump=" + (int)KeyCode.K, saved);

            // Space still jumps on the main menu; K jumps and Space does not once the world change
            // has begun.
            Assert.True(JumpsWith(KeyCode.Space));
            Assert.True(Game.Click("NewGameButton"));
            Assert.True(Game.RunUntil(() => OutcastBridge.Instance.IsChangingWorld, 120));
            Assert.True(JumpsWith(KeyCode.K));
            Assert.False(JumpsWith(KeyCode.Space));
        }

        [Fact]
        public void EscapeOpensThePauseMenuWhoseBoxesResumeShowOptionsLoadRestartAndQuit()
        {
            StartNewGame();
            PieMenu pie = PieMenu.Instance;
            Game.Key(KeyCode.Escape);
            Assert.True(PieShown(PauseMenuId) && OutcastBridge.paused);
            Assert.Equal("Options", Box(2).CurrentDescriptor.Text);
            // Box 0 resumes and unpauses, and the plugin gets the answer (3, IntPtr.Zero, 0).
            ClickBox(0);
            Assert.False(OutcastBridge.paused);
            Assert.True(Called("SetPieMenuAnswer", 3, IntPtr.Zero, 0));

            Game.Key(KeyCode.Escape);
            Assert.True(PieShown(PauseMenuId));
            ClickBox(2);
            Assert.True(OptionsInterface.Instance.Active);
            Assert.True(Game.Click("CloseButton"));
            // The options box reports its answer only when the options screen is closed, and the
            // pause menu comes back afterwards.
            Assert.True(Called("SetPieMenuAnswer", 3, IntPtr.Zero, 2));
            Assert.True(PieShown(PauseMenuId));

            ClickBox(1);
            Assert.True(PieShown(PieMenu.SavedGamesMenuId));
            // Box 0 of the saved-games menu, reached from pause, closes the pie menu entirely and
            // unpauses.
            ClickBox(0);
            Assert.False(OutcastBridge.paused || pie.IsActive);

            Game.Key(KeyCode.Escape);
            Assert.True(PieShown(PauseMenuId));
            ClickBox(3);
            // Box 3 restarts, seen as a second NewGame call in total.
            Assert.True(Game.RunUntil(() => OutcastPlugin.Calls.Count(c => c.Name == "NewGame") == 2 && Game.InWorld, 900));
            Assert.False(OutcastBridge.paused);

            OutcastPlugin.Push(new OutcastBridge.cmdPauseMenuShow { gameOver = true });
            // A game-over pause menu is shown under id -6 and pauses as well; Retry answers (5,
            // IntPtr.Zero, 0) and loads the RetrySlot.
            Assert.True(PieShown(-6) && OutcastBridge.paused);
            Assert.Equal("Retry", Box(1).CurrentDescriptor.Text);
            ClickBox(1);
            Assert.True(Called("SetPieMenuAnswer", 5, IntPtr.Zero, 0));
            Assert.True(Game.RunUntil(() => Called("LoadGame", SaveGameManager.Instance.RetrySlot) && Game.InWorld, 900));
            Assert.False(OutcastBridge.paused);
            // After the retry load, the ground interpenetration transform is active again.
            Assert.True(Actor.Cutter.TransformForGroundInterpenetrations.gameObject.activeSelf);

            Game.Key(KeyCode.Escape);
            Assert.True(PieShown(PauseMenuId));
            ClickBox(4);
            // Box 4 quits through the plugin's QuitGame and sets the loop's QuitRequested.
            Assert.True(Game.RunUntil(() => PlayerLoop.QuitRequested, 120));
            Assert.True(Called("QuitGame"));
        }

        [Fact]
        public void SaveActionWritesTheChosenSlotWhichLoadsAfterARestart()
        {
            StartNewGame();
            StartSaveAction();
            string name = PieMenu.Instance.SelectedTextOverride;
            // SelectedTextOverride holds the name the save will get, which starts with the world's
            // name.
            Assert.StartsWith("Ranzaar ", name);
            // Box 3 is slot 2 (box = slot + 1); the slot gets its .txt holding the name and a
            // .png, which after the restart show as the box's text and image.
            ChooseSaveBox(3);
            Assert.True(Called("SaveGame", 2));
            Assert.True(Called("PausePlugin", 0));
            Assert.Equal(name, File.ReadAllText(SaveGameManager.SlotPath(2, ".txt")));
            Assert.True(File.Exists(SaveGameManager.SlotPath(2, ".png")));

            Restart();
            Assert.True(Game.Click("LoadButton"));
            Assert.True(PieShown(PieMenu.SavedGamesMenuId));
            Assert.Equal(name, Box(3).CurrentDescriptor.Text);
            Assert.NotNull(Box(3).CurrentDescriptor.ImageSprite);
            ClickBox(3);
            Assert.True(Game.RunUntil(() => Game.InWorld, 900));
            Assert.True(Called("LoadGame", 2));
        }

        [Fact]
        public void SavingIsRefusedOnTheBackBoxAndWhileTheDeathGhostIsActive()
        {
            StartNewGame();
            StartSaveAction();
            // Backing out still resumes the plugin with PausePlugin(0) but writes no slot.
            ChooseSaveBox(0);
            Assert.True(Called("PausePlugin", 0));
            Assert.False(Called("SaveGame", 0) || Called("SaveGame", 2));

            // A VIP's dying essence brings the death ghost.
            OutcastPlugin.Push(new OutcastBridge.cmdEffectSpawn { effectType = OutcastBridge.EffectTypes.DyingEssence, effectSubType = 1,
                position = WorldScene.StartPoint + new Vector3(0f, 0f, 50f), rotation = Quaternion.identity, parentId = -1 });
            Game.Frames(2);
            // DeathGhost.IsActive is static, so finally clears it even when an assert fails,
            // keeping later tests from starting with the ghost active.
            try
            {
                Assert.True(DeathGhost.IsActive);
                // The save menu still opens while the ghost is active; choosing a slot writes
                // neither a SaveGame call nor a .txt.
                StartSaveAction();
                ChooseSaveBox(3);
                Assert.False(Called("SaveGame", 2));
                Assert.False(File.Exists(SaveGameManager.SlotPath(2, ".txt")));
            }
            finally
            {
                DeathGhost.IsActive = false;
            }
        }

        [Fact]
        public void NewGamePlaysTheIntroInTheVoicesLanguageWithTimedSubtitlesUntilCancel()
        {
            Assert.True(Game.Start());
            // An empty Intro.mp4 is written so that New Game plays the intro, and the 480-second
            // duration keeps it running well past the 27-second subtitle, until Escape stops it.
            File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "Intro.mp4"), new byte[0]);
            VideoPlayer.PlayDuration = 480f;
            OptionsManager.Instance.GetOption("Voices").Value = (int)OptionsManager.Langages.French;
            IntroMovie intro = GUIManager.Instance.IntroMovie;
            Text subtitles = intro.SubTitles.GetComponent<Text>();

            Assert.True(Game.Click("NewGameButton"));
            Assert.True(Game.RunUntil(() => intro.LinkedAudioSource.isPlaying, 120));
            // The Voices option set to French selects the French clip for the linked audio.
            Assert.Same(intro.FrenchAudioClip, intro.LinkedAudioSource.clip);
            Assert.True(intro.SubTitles.activeSelf && intro.IsPlaying);
            Assert.True(Game.RunUntil(() => subtitles.text.Length > 0, 60 * 10));
            // The first subtitle appears 8 to 8.05 s into the audio and clears; the second appears
            // at 27 to 27.05 s.
            Assert.InRange(intro.LinkedAudioSource.time, 8f, 8.05f);
            Assert.Equal("(intro subtitle 1)", subtitles.text);
            Assert.True(Game.RunUntil(() => subtitles.text.Length == 0, 60 * 5));
            Assert.True(Game.RunUntil(() => subtitles.text.Length > 0, 60 * 20));
            Assert.InRange(intro.LinkedAudioSource.time, 27f, 27.05f);
            Assert.Equal("(intro subtitle 2)", subtitles.text);
            // No game is started while the intro plays.
            Assert.False(Called("NewGame"));

            Game.Key(KeyCode.Escape);
            // Escape aborts the intro, stops the video, the subtitles and the audio, and only then
            // is NewGame called with the Ranzaar world id.
            Assert.True(intro.Aborted);
            Assert.False(intro.IsPlaying || intro.SubTitles.activeSelf || intro.LinkedAudioSource.isPlaying);
            Assert.True(Game.RunUntil(() => Game.InWorld, 900));
            Assert.True(Called("NewGame", (int)OutcastBridge.WorldId.Ranzaar));
        }

        [Fact]
        public void TheEndShowsTheProgressionThenTheCreditsRollBackToTheMainMenu()
        {
            StartNewGame();
            TheEnd end = TheEnd.Instance;
            // The progression values are sent before the board message and show as "Main quest 75
            // %" and "Side quests 40 %".
            OutcastPlugin.Push(new OutcastBridge.cmdHUDStatusUpdate { life = 1f, airLevel = 1f, isVisible = true, mainProgression = 75f, subProgression = 40f });
            OutcastPlugin.Push(new OutcastBridge.cmdBoardMessage { message = "TheEnd" });
            Game.Frames(2);
            Assert.True(end.TheEndText.gameObject.activeSelf && end.CompletionCanvasGroup.gameObject.activeSelf);
            Assert.Equal("Main quest 75 %", end.MainProgression.text);
            Assert.Equal("Side quests 40 %", end.SubProgression.text);
            Game.Frames(30);
            // Thirty frames later the main canvas group is halfway through its fade, at an alpha
            // of 0.4 to 0.6.
            Assert.InRange(end.MainCanvasGroup.alpha, 0.4f, 0.6f);

            OutcastPlugin.Push(new OutcastBridge.cmdBoardMessage { message = "CompletlyFinished" });
            OutcastPlugin.Push(new OutcastBridge.cmdHUDStatusUpdate { life = 1f, airLevel = 1f, isVisible = true });
            Game.Frames(2);
            // Once the game is completely finished, a later status update with isVisible true no
            // longer shows the HUD status.
            Assert.True(TheEnd.GameCompletlyFinished);
            Assert.False(HUD.Instance.StatusGameObject.activeSelf);
            RectTransform credits = end.Credits.GetComponent<RectTransform>();
            float y = credits.anchoredPosition.y;
            Game.Frames(60);
            // The credits rise 80 units in 60 frames.
            Assert.Equal(y + 80f, credits.anchoredPosition.y, 1);

            // A 50x time scale shortens the roll; it goes back to 1 before the flag and the main
            // menu are checked.
            Time.timeScale = 50f;
            Assert.True(Game.RunUntil(() => !end.Credits.activeSelf, 200));
            Time.timeScale = 1f;
            // The end of the credits clears the finished flag, returns to the main menu and calls
            // QuitGame.
            Assert.False(TheEnd.GameCompletlyFinished);
            Assert.True(Game.RunUntil(() => Game.MainMenuShown, 300));
            Assert.True(Called("QuitGame"));
        }
    }
}
