/*
 * Drives the running game through the helpers of Play, such as Run, Frames, Until, Press, Choose,
 * Active and Field, and checks each job by reading screens, private fields, files and console
 * output. Input enters through Press and through PadStandIn.Hold and Release. A button held with
 * Hold stays down across frames until Release, so each test releases what it holds. Levels and
 * saves are real files in the folders that Container gives. Private fields are read and set by
 * their names as strings, so renaming one breaks these tests only when they run. Job20 alone
 * starts the built game as a separate process.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Managers;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;
using static AssemblyLine.Tests.Play;

namespace AssemblyLine.Tests
{
    /// <summary>
    /// One test for each job in shared/JOBS.md, numbered as there, through the game as it runs.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Loads a product through Product.Read, so tests can compare a saved or expected level
        /// with the game's product using Product's value ==.
        /// </summary>
        static Product ReadProduct(string path)
        {
            Product p = new Product();
            using (StreamReader reader = new StreamReader(path))
                p.Read(reader);
            return p;
        }

        /// <summary>
        /// StreamWriter cannot open a file in a folder that does not exist, so the container folder
        /// is created first.
        /// </summary>
        static void WriteLevel(string container, string file, Product p)
        {
            Directory.CreateDirectory(Container(container));
            using (StreamWriter writer = new StreamWriter(Path.Combine(Container(container), file)))
                p.Write(writer);
        }

        /// <summary>
        /// Products with 1, 2 or 3 holes differ from each other, so after a move or a delete a test
        /// can tell which level landed in which file.
        /// </summary>
        static Product Punched(int holes)
        {
            Product p = new Product();
            p.PunchSquares(holes);
            return p;
        }

        /// <summary>
        /// "Play" opens level selection, and A starts the level selected there; Active asserts that
        /// a GameScreen is on top.
        /// </summary>
        static GameScreen ToLevel()
        {
            Choose(Active<MainMenu>(), "Play");
            Press(Buttons.A);
            return Active<GameScreen>();
        }

        /// <summary>
        /// Runs the line with both triggers held (8 steps a frame) until the result shows.
        /// </summary>
        static void RunLine(GameScreen game)
        {
            // X comes first, then both triggers are held until the result shows. They are released
            // afterwards so they do not stay down into the test's next presses.
            Press(Buttons.X);
            PadStandIn.Hold(Buttons.LeftTrigger);
            PadStandIn.Hold(Buttons.RightTrigger);
            // At 8 steps a frame, 600 frames allow 4800 steps before Until gives up.
            Until(() => Field<bool>(game, "showingResult"), 600);
            PadStandIn.Release(Buttons.LeftTrigger);
            PadStandIn.Release(Buttons.RightTrigger);
        }

        [Fact]
        public void Job01_LogoFadesIntoTheStartScreenWithTheDemoLineRunning() => Run(() =>
        {
            // The game opens on LogoScreen and is still there 60 frames later. StartScreen follows
            // with a demo Assembly that has a Drill and is running within 2 frames.
            Assert.IsType<LogoScreen>(Top);
            // The logo fades evenly over its 5 s.
            Frames(60);
            Assert.IsType<LogoScreen>(Top);
            Until(() => Top is StartScreen);
            Assembly demo = Field<Assembly>(Top, "assembly");
            Assert.Contains(Field<List<Machine>>(demo, "machines"), m => m.Type == Machine.MachineType.Drill);
            Frames(2);
            Assert.True(demo.Running);
        });

        [Fact]
        public void Job02_StartChoosesThePlayerAndOffersTheTrial() => Run(() =>
        {
            Until(() => Top is StartScreen);
            Press(Buttons.Start);
            Until(() => Top is TrialMenu);
            // TrialMenu records MainMenu as its PreviousScreen, so leaving the trial offer returns
            // there.
            Assert.IsType<MainMenu>(Top.PreviousScreen);
            // The name comes from the profile signed in on PlayerIndex.One.
            Assert.Equal("Local Profile", Player.Name);
        });

        [Fact]
        public void Job03_MainMenuMovesWrapsAndBacksOut() => Run(() =>
        {
            MainMenu menu = ToMainMenu();
            // From Play, Down selects Editor. The first Up goes back to Play and the second wraps
            // to the last entry, Exit.
            Press(Buttons.DPadDown);
            Assert.Equal("Editor", menu.SelectedItem.Name);
            Press(Buttons.DPadUp);
            Press(Buttons.DPadUp);
            Assert.Equal("Exit", menu.SelectedItem.Name);
            // An entry whose text was never set is drawn as its image.
            MenuItem picture = new MenuItem(menu) { Image = PictureManager.GetPicture("Plate") };
            // MenuItem.Draw draws into an open batch, so the test opens and closes one around it.
            ScreenManager.spriteBatch.Begin();
            picture.Draw();
            ScreenManager.spriteBatch.End();
            // Back leaves the main menu for StartScreen and clears the player's name.
            Press(Buttons.Back);
            Assert.IsType<StartScreen>(Top);
            Assert.Equal("", Player.Name);
        });

        [Fact]
        public void Job04_LevelSelectionStartsOnlyUnlockedLevels() => Run(() =>
        {
            Choose(ToMainMenu(), "Play");
            LevelSelectScreen select = Active<LevelSelectScreen>();
            // Level 2 is locked for a new player, so A leaves the selection on top; Left returns
            // to level 1, which starts.
            Press(Buttons.DPadRight);
            Press(Buttons.A);
            Assert.Same(select, Top);
            Press(Buttons.DPadLeft);
            Press(Buttons.A);
            Assert.Equal(1, Active<GameScreen>().LevelNum);
        });

        [Fact]
        public void Job05_PlayingALevelJudgesTheLineAndMovesOn() => Run(() =>
        {
            ToMainMenu();
            GameScreen game = ToLevel();
            Assembly line = Field<Assembly>(game, "assembly");
            // The line's target must equal level 1's file.
            Assert.True(line.Desired == ReadProduct("Content/Levels/Products/1.Level"));

            // An empty line fails, and A after a failure keeps the same level.
            RunLine(game);
            Assert.Same(PictureManager.GetPicture("Failure"), Field<Texture2D>(game, "resultPic"));
            Press(Buttons.A);
            Assert.Equal(1, game.LevelNum);

            // The palette's first machine is the one-hole round drill that level 1 asks for.
            Press(Buttons.A);
            // With the drill placed, the run succeeds and unlocks the next level.
            RunLine(game);
            Assert.Same(PictureManager.GetPicture("SuccessUnlock"), Field<Texture2D>(game, "resultPic"));
            Press(Buttons.A);
            // A after success loads level 2's target into the same Assembly object and raises
            // HighestLevel to 2.
            Assert.Equal(2, game.LevelNum);
            Assert.Equal(2, Player.HighestLevel);
            Assert.True(line.Desired == ReadProduct("Content/Levels/Products/2.Level"));
        });

        [Fact]
        public void Job06_InGameMenuReturnsToEachPlace() => Run(() =>
        {
            ToMainMenu();
            GameScreen game = ToLevel();
            // Start and Back both open the in-game menu. Each entry is tried in turn: Return and
            // the instructions come back to the game, Level reaches the selection, and Menu
            // reaches the main menu.
            Press(Buttons.Start);
            Choose(Active<InGameMenu>(), "Return");
            Assert.Same(game, Top);
            Press(Buttons.Start);
            Choose(Active<InGameMenu>(), "Instr");
            Active<InstructionScreen>();
            Press(Buttons.B);
            Assert.Same(game, Top);
            Press(Buttons.Back);
            Choose(Active<InGameMenu>(), "Level");
            Active<LevelSelectScreen>();
            Press(Buttons.A);
            Press(Buttons.Start);
            Choose(Active<InGameMenu>(), "Menu");
            Active<MainMenu>();
        });

        [Fact]
        public void Job07_InstructionsScrollWhileHeldAndReturn() => Run(() =>
        {
            MainMenu menu = ToMainMenu();
            Choose(menu, "Instructions");
            InstructionScreen instructions = Active<InstructionScreen>();
            // Ten held frames move InstrPos to 20, which is 2 a frame. The next 500 frames must
            // leave it stopped at the Instructions picture's height minus 500.
            PadStandIn.Hold(Buttons.DPadDown);
            Frames(10);
            Assert.Equal(20, Field<int>(instructions, "InstrPos"));
            Frames(500);
            PadStandIn.Release(Buttons.DPadDown);
            Assert.Equal(PictureManager.GetPicture("Instructions").Height - 500, Field<int>(instructions, "InstrPos"));
            Press(Buttons.B);
            Assert.Same(menu, Top);
        });

        [Fact]
        public void Job08_CreditsScrollAndFadeBack() => Run(() =>
        {
            MainMenu menu = ToMainMenu();
            Choose(menu, "Credits");
            CreditScreen credits = Active<CreditScreen>();
            // After 5 frames the credits have moved above y = 720. B fades back to the menu, so
            // Until waits instead of asserting at once.
            Frames(5);
            Assert.True(Field<Microsoft.Xna.Framework.Vector2>(credits, "pos").Y < 720);
            Press(Buttons.B);
            Until(() => Top == menu);
        });

        [Fact]
        public void Job09_ExitOffersTheTrialFirstThenCloses() => Run(() =>
        {
            // In trial, Exit shows the trial offer first and does not set _shouldExit; A on the
            // offer sets it.
            Choose(ToMainMenu(), "Exit");
            Active<TrialMenu>();
            Assert.False(Field<bool>(Game, "_shouldExit"));
            Press(Buttons.A);
            Assert.True(Field<bool>(Game, "_shouldExit"));

            // The flag is cleared before Restart. With the game bought, Exit sets it straight
            // away.
            Field(Game, "_shouldExit", false);
            Game.Restart();
            Choose(ToMainMenuBought(1), "Exit");
            Assert.True(Field<bool>(Game, "_shouldExit"));
        });

        [Fact]
        public void Job10_TrialOfferOpensTheMarketplaceAndReturns() => Run(() =>
        {
            Until(() => Top is StartScreen);
            Press(Buttons.Start);
            Until(() => Top is TrialMenu);
            Press(Buttons.B);
            // B on the offer calls Guide.ShowMarketplace, whose console line Out captures; the
            // main menu then takes over.
            Assert.Contains("Marketplace", Out.ToString());
            Active<MainMenu>();
        });

        [Fact]
        public void Job11_EditorGateTellsWhyAndLetsTheComboThrough() => Run(() =>
        {
            MainMenu menu = ToMainMenu();
            Choose(menu, "Editor");
            // In trial, Editor only writes the lock message and leaves the menu on top.
            Assert.Contains("Editor Locked: The level editor is only available after purchase", Out.ToString());
            Assert.Same(menu, Top);

            Game.Restart();
            menu = ToMainMenuBought(5);
            Choose(menu, "Editor");
            // When bought, Editor first writes a count message and stays on the menu. A with these
            // five buttons held then opens the editor.
            Assert.Contains("You have 96 levels left", Out.ToString());
            Assert.Same(menu, Top);
            Buttons[] combo = { Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftTrigger, Buttons.RightTrigger, Buttons.LeftStick };
            foreach (Buttons b in combo)
                PadStandIn.Hold(b);
            Press(Buttons.A);
            Active<EditorScreen>();
        });

        [Fact]
        public void Job12_EditorSavesTheNextCustomLevel() => Run(() =>
        {
            Choose(ToMainMenuBought(101), "Editor");
            EditorScreen editor = Active<EditorScreen>();
            // With HighestLevel 101, the new level's name is "101".
            Assert.Equal("101", Field<System.Text.StringBuilder>(editor, "LevelName").ToString());
            Assembly line = Field<Assembly>(editor, "assembly");
            Press(Buttons.X);
            // X puts machines on the line, and B turns every one back into a Conveyor.
            Assert.Contains(Field<List<Machine>>(line, "machines"), m => m.Type != Machine.MachineType.Conveyor);
            Press(Buttons.B);
            Assert.All(Field<List<Machine>>(line, "machines"), m => Assert.Equal(Machine.MachineType.Conveyor, m.Type));

            // The first sample machine is a one-hole round drill; Up makes it two holes.
            Press(Buttons.DPadUp);
            Press(Buttons.A);
            Press(Buttons.Y);
            Product expected = new Product();
            expected.PunchCircles(2);
            // The saved file must hold a product with two round holes, and the name then moves on
            // to 102.
            Assert.True(ReadProduct(Path.Combine(Container("Assembly Line Level Data"), "101.Level")) == expected);
            Assert.Equal("102", Field<System.Text.StringBuilder>(editor, "LevelName").ToString());

            // A failed write is told, and the number stays for the next try.
            Directory.CreateDirectory(Path.Combine(Container("Assembly Line Level Data"), "102.Level"));
            // A folder already named 102.Level makes the file creation throw, so Y reports "Save
            // Failed" and the name stays 102.
            Press(Buttons.Y);
            Assert.Contains("Save Failed", Out.ToString());
            Assert.Equal("102", Field<System.Text.StringBuilder>(editor, "LevelName").ToString());
        });

        [Fact]
        public void Job13_EditorMenuReturnsAndExits() => Run(() =>
        {
            MainMenu menu = ToMainMenuBought(101);
            Choose(menu, "Editor");
            EditorScreen editor = Active<EditorScreen>();
            // Start and Back both open the editor menu: Return goes back to the editor, and Menu
            // goes to the main menu.
            Press(Buttons.Start);
            Choose(Active<InEditorMenu>(), "Return");
            Assert.Same(editor, Top);
            Press(Buttons.Back);
            Choose(Active<InEditorMenu>(), "Menu");
            Assert.Same(menu, Top);
        });

        [Fact]
        public void Job14_LevelManagerDeletesOneAndAll() => Run(() =>
        {
            // Three custom levels, 101 to 103, with 1, 2 and 3 holes.
            for (int i = 1; i <= 3; i++)
                WriteLevel("Assembly Line Level Data", (100 + i) + ".Level", Punched(i));
            Choose(ToMainMenuBought(101), "Editor");
            EditorScreen editor = Active<EditorScreen>();
            Press(Buttons.Start);
            Choose(Active<InEditorMenu>(), "Manager");
            LevelManagerScreen manager = Active<LevelManagerScreen>();
            // Right selects the second level and X deletes it. Later levels are renumbered down,
            // so 102.Level now holds what 103 held.
            Press(Buttons.DPadRight);
            Press(Buttons.X);
            string levels = Container("Assembly Line Level Data");
            Assert.Equal(new[] { "101.Level", "102.Level" }, Directory.GetFiles(levels).Select(Path.GetFileName).OrderBy(n => n));
            Assert.True(ReadProduct(Path.Combine(levels, "102.Level")) == Punched(3));

            // Y held for one frame starts deleting everything; the deleting screen's Total counts
            // the 2 files left, and the editor returns once the folder is empty.
            PadStandIn.Hold(Buttons.Y);
            Frames(1);
            PadStandIn.Release(Buttons.Y);
            Assert.Equal(2, Field<int>(ScreenManager.screens.OfType<DeletingScreen>().Single(), "Total"));
            Until(() => Top == editor);
            Assert.Empty(Directory.GetFiles(levels));

            // The Guide closes on a profile with no custom levels: the manager closes too.
            WriteLevel("Assembly Line Level Data", "101.Level", Punched(1));
            Press(Buttons.Start);
            Choose(Active<InEditorMenu>(), "Manager");
            // The only custom file is removed after the manager opens. Setting waitingForGuide
            // makes the next frame handle a closed Guide, and with no levels found the manager
            // gives way to the editor.
            File.Delete(Path.Combine(levels, "101.Level"));
            Field(typeof(Player), "waitingForGuide", true);
            Frames(1);
            Assert.Same(editor, Top);
        });

        [Fact]
        public void Job15_OldSavedLevelsMoveToTheCurrentContainer() => Run(() =>
        {
            // Levels saved in the older "Assembly Line" container.
            WriteLevel("Assembly Line", "101.Level", Punched(1));
            WriteLevel("Assembly Line", "102.Level", Punched(2));
            Assert.Equal("Play", ToMainMenuBought(5).SelectedItem.Name);
            // One frame with A down: the worker may finish before the next frame takes the screen off.
            PadStandIn.Hold(Buttons.A);
            Frames(1);
            PadStandIn.Release(Buttons.A);
            // UpdatingScreen shows while the files move. Once level selection is up, the old
            // folder has no .Level files, 102 arrives unchanged, and the selection counts up to
            // 102.
            Active<UpdatingScreen>();
            Until(() => Top is LevelSelectScreen);
            Frames(1);
            Assert.Empty(Directory.GetFiles(Container("Assembly Line"), "*.Level"));
            Assert.True(ReadProduct(Path.Combine(Container("Assembly Line Level Data"), "102.Level")) == Punched(2));
            Assert.Equal(102, Field<int>(Top, "highestLevel"));
        });

        [Fact]
        public void Job16_CustomLevelIsPlayedAsTheTarget() => Run(() =>
        {
            // With progress at 101, the first level ToLevel reaches is the custom one, and its
            // target equals the file.
            WriteLevel("Assembly Line Level Data", "101.Level", Punched(3));
            ToMainMenuBought(101);
            GameScreen game = ToLevel();
            Assert.Equal(101, game.LevelNum);
            Assert.True(Field<Assembly>(game, "assembly").Desired == Punched(3));
        });

        [Fact]
        public void Job17_ProgressIsKeptBetweenRunsAndSignOutIsNoticed() => Run(() =>
        {
            ToMainMenuBought(3);
            Assert.Equal(3, Player.HighestLevel);
            Player.HighestLevel = 4;
            // Save then Restart must read back 4, so progress outlives the game object.
            Player.Save();
            Game.Restart();
            ToMainMenu();
            Assert.Equal(4, Player.HighestLevel);

            SignedInGamer profile = SignedInGamer.SignedInGamers[0];
            // Signing the profile out shows "Player" and SignedIn false after one frame; signing
            // it back in restores the name.
            SignedInGamer.SignedInGamers.Clear();
            Frames(1);
            Assert.Equal("Player", Player.Name);
            Assert.False(Player.SignedIn);
            SignedInGamer.SignedInGamers.Add(profile);
            Frames(1);
            Assert.Equal("Local Profile", Player.Name);
        });

        [Fact]
        public void Job18_SongsPlayInTurnAndTheRightStickSkips() => Run(() =>
        {
            // One frame lets MusicManager.Update start the first song in AddSong order.
            Frames(1);
            Assert.Equal("B34", MediaPlayer.Queue.ActiveSong.Name);
            // The right stick skips to the next song and resets the notice timer to 4000 ms.
            Press(Buttons.RightStick);
            Assert.Equal("Nervous", MediaPlayer.Queue.ActiveSong.Name);
            Assert.True(Field<double>(typeof(MusicManager), "notifyLeft") > 0);
            // For the timer to reach 0, these 100 frames' elapsed game time must add up to at
            // least 4000 ms.
            Frames(100);
            Assert.True(Field<double>(typeof(MusicManager), "notifyLeft") <= 0);
            // Stopping puts MediaPlayer in Stopped, so the next Update starts the third song.
            MediaPlayer.Stop();
            Frames(1);
            Assert.Equal("RememberTheName", MediaPlayer.Queue.ActiveSong.Name);
        });

        [Fact]
        public void Job19_MenusClickAndMachinesSoundWhileWorking() => Run(() =>
        {
            // Choosing a menu entry plays "Click".
            Choose(ToMainMenu(), "Play");
            Assert.Equal(SoundState.Playing, SoundManager.Sounds["Click"].State);
            Press(Buttons.A);
            GameScreen game = Active<GameScreen>();
            Press(Buttons.A);
            Press(Buttons.X);
            // One trigger runs the line; "Drill" plays while the drill works and has stopped once
            // the result shows.
            PadStandIn.Hold(Buttons.LeftTrigger);
            Until(() => SoundManager.Sounds["Drill"].State == SoundState.Playing);
            Until(() => Field<bool>(game, "showingResult"), 600);
            Assert.Equal(SoundState.Stopped, SoundManager.Sounds["Drill"].State);
        });

        [Fact]
        public void Job20_CrashScreenShowsUntilBack()
        {
            // A private copy of the build output, named by process id, so removing an asset here
            // leaves the tests' own files untouched.
            string dir = Path.Combine(Path.GetTempPath(), "assemblyline-crash-" + System.Environment.ProcessId);
            foreach (string file in Directory.GetFiles(System.AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(dir, Path.GetRelativePath(System.AppContext.BaseDirectory, file));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to, true);
            }
            // Removing this asset makes the game hit an error when it loads that picture.
            File.Delete(Path.Combine(dir, "Content/ScreenImages/Sure.xnb"));
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "AssemblyLine.dll") { WorkingDirectory = dir };
            using (Process game = Process.Start(start))
            {
                // Still running after 5 s: the game shows its crash screen instead of quitting.
                Assert.False(game.WaitForExit(5000));
                // xdotool waits up to 10 s for the game's window, focuses it and holds Escape for
                // 0.3 s. With no pad connected, PadStandIn reads Escape as Back.
                Process.Start("bash", "-c \"w=$(timeout 10 xdotool search --sync --pid " + game.Id + " | tail -1); xdotool windowfocus $w; xdotool keydown Escape; sleep 0.3; xdotool keyup Escape\"").WaitForExit();
                Assert.True(game.WaitForExit(10000));
                // Back on the crash screen must end the game normally, with exit code 0.
                Assert.Equal(0, game.ExitCode);
            }
            Directory.Delete(dir, true);
        }
    }
}
