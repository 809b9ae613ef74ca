using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using AssemblyLine;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AssemblyLine.Tests
{
    /// <summary>
    /// The game of the test run. Its frames are stepped by the test: the game's own Update and
    /// Draw with a fixed frame time.
    /// </summary>
    public class TestGame : AssemblyLineGame
    {
        TimeSpan total;

        public void Frame(int milliseconds)
        {
            total += TimeSpan.FromMilliseconds(milliseconds);
            GameTime time = new GameTime(total, TimeSpan.FromMilliseconds(milliseconds));
            Update(time);
            Draw(time);
        }

        /// <summary>
        /// Runs the game's own Initialize again, which loads its content and shows the logo.
        /// </summary>
        public void Restart()
        {
            Initialize();
        }
    }

    /// <summary>
    /// Runs each test on one thread that owns the game and its GL context. Only one game can run
    /// in a process, so each test restarts it: trial on, the stand-in's one profile signed in,
    /// empty storage under a folder of the test run's own (XDG_DATA_HOME).
    /// </summary>
    static class Play
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static readonly SignedInGamer profile = SignedInGamer.SignedInGamers[0];
        public static readonly string Storage = Path.Combine(Path.GetTempPath(), "assemblyline-tests-" + Environment.ProcessId);
        public static TestGame Game;
        public static StringWriter Out;

        static Play()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Storage);
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            Thread thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public static void Run(Action test)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        Fresh();
                        test();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    foreach (Buttons b in Enum.GetValues<Buttons>())
                        PadStandIn.Release(b);
                    Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        static void Fresh()
        {
            Guide.SimulateTrialMode = true;
            SignedInGamer.SignedInGamers.Clear();
            SignedInGamer.SignedInGamers.Add(profile);
            if (Directory.Exists(Storage))
                Directory.Delete(Storage, true);
            Player.Uninitialize();
            Out = new StringWriter();
            Console.SetOut(Out);
            if (Game == null)
            {
                Game = new TestGame();
                Game.RunOneFrame();
            }
            else
                Game.Restart();
            Field(Game, "_shouldExit", false);
        }

        public static void Frames(int count, int milliseconds = 50)
        {
            for (int i = 0; i < count; i++)
                Game.Frame(milliseconds);
        }

        /// <summary>
        /// Steps frames until the condition holds; fails after max frames.
        /// </summary>
        public static void Until(Func<bool> condition, int max = 400, int milliseconds = 50)
        {
            for (int i = 0; !condition(); i++)
            {
                Assert.True(i < max, "the game did not get there in " + max + " frames");
                Game.Frame(milliseconds);
            }
        }

        public static void Press(params Buttons[] buttons)
        {
            foreach (Buttons b in buttons)
                PadStandIn.Hold(b);
            Game.Frame(16);
            foreach (Buttons b in buttons)
                PadStandIn.Release(b);
            Game.Frame(16);
        }

        /// <summary>
        /// The screen that takes input now: the newest active one.
        /// </summary>
        public static Screen Top
        {
            get { return ScreenManager.screens.LastOrDefault(s => s.IsActive); }
        }

        public static T Active<T>() where T : Screen
        {
            Assert.IsType<T>(Top);
            return (T)Top;
        }

        public static T Field<T>(object target, string name)
        {
            return (T)FieldInfo(target, name).GetValue(target is Type ? null : target);
        }

        public static void Field(object target, string name, object value)
        {
            FieldInfo(target, name).SetValue(target is Type ? null : target, value);
        }

        static FieldInfo FieldInfo(object target, string name)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = target as Type ?? target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, all);
                if (f != null)
                    return f;
            }
            throw new ArgumentException(name);
        }

        /// <summary>
        /// From the logo to the start screen, then Start: the main menu, with the trial offer
        /// dismissed when it shows.
        /// </summary>
        public static MainMenu ToMainMenu()
        {
            Until(() => Top is StartScreen);
            Press(Buttons.Start);
            Until(() => Top is MainMenu || Top is TrialMenu);
            if (Top is TrialMenu)
                Press(Buttons.A);
            return Active<MainMenu>();
        }

        /// <summary>
        /// The trial switched off by the test and the profile's progress set, before Start.
        /// </summary>
        public static MainMenu ToMainMenuBought(int highestLevel)
        {
            Guide.SimulateTrialMode = false;
            Directory.CreateDirectory(Path.Combine(Storage, "AssemblyLine", "One", "Assembly Line"));
            File.WriteAllText(Path.Combine(Storage, "AssemblyLine", "One", "Assembly Line", "PlayerData"), "0.1\n" + highestLevel + "\n");
            return ToMainMenu();
        }

        /// <summary>
        /// Moves the main menu's selection to the named item and presses A.
        /// </summary>
        public static void Choose(Menu menu, string name)
        {
            for (int i = 0; i < 6 && menu.SelectedItem.Name != name; i++)
                Press(Buttons.DPadDown);
            Assert.Equal(name, menu.SelectedItem.Name);
            Press(Buttons.A);
        }

        public static string Container(string name)
        {
            return Path.Combine(Storage, "AssemblyLine", "One", name);
        }
    }
}
