using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cubicity.Tests
{
    /// <summary>
    /// Runs the real game as Program.Main does (new BaseGame, Run) in the X display the tests were started in,
    /// with a script that is stepped once a frame, before the game's own components, until it ends.
    /// Each run is a process of its own, since a process holds one Game; the save folder is shared by the runs.
    /// </summary>
    static class GameRun
    {
        /// <summary>
        /// The process id keeps concurrent test runs apart. All the games started by one test
        /// process share this folder, which is how a save passes from one run to the next.
        /// </summary>
        public static readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "cubicity-tests-" + Environment.ProcessId);

        public static string SaveFile
        {
            // This must match the path the game writes below XDG_DATA_HOME; the game's process
            // builds the same path in LevelTests.
            get { return Path.Combine(SaveFolder, "Cubicity", "data", "data.BAC"); }
        }

        public static void ClearSave()
        {
            if (File.Exists(SaveFile))
                File.Delete(SaveFile);
        }

        /// <summary>Plays the named script of the given class in a new game; false if the game ended before the script.</summary>
        public static bool Play(Type owner, string script)
        {
            // Both streams are captured so that a failing run's output and errors appear in the
            // assertion message.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(typeof(GameRun).Assembly.Location);
            start.ArgumentList.Add(owner.FullName);
            start.ArgumentList.Add(script);
            // The Storage stand-in keeps its containers under the user's data folder.
            start.Environment["XDG_DATA_HOME"] = SaveFolder;
            using (Process run = Process.Start(start))
            {
                // Standard error is drained in the background while standard output is read. If
                // the streams were read one after the other, the child could block on a full pipe
                // and never exit.
                System.Threading.Tasks.Task<string> errors = run.StandardError.ReadToEndAsync();
                string output = run.StandardOutput.ReadToEnd();
                // 300000 ms is five minutes for a whole run.
                Assert.True(run.WaitForExit(300000), "the game did not end");
                // Any exit code other than 0 or 2, such as one from an unhandled exception in the
                // script, fails the test with the run's output.
                Assert.True(run.ExitCode == 0 || run.ExitCode == 2, output + errors.Result);
                return run.ExitCode == 0;
            }
        }

        /// <summary>The entry of a run: 0 when the script ended, 2 when the game ended first; an exception fails it.</summary>
        public static int Main(string[] args)
        {
            // A script must be a private or internal static method that takes the game.
            // Type.GetType with a bare full name only searches this assembly and the core library.
            MethodInfo script = Type.GetType(args[0]).GetMethod(args[1], BindingFlags.NonPublic | BindingFlags.Static);
            using (BaseGame game = new BaseGame())
            {
                // Invoke only creates the iterator. The script's body first runs inside
                // Driver.Update, once the game loop has started.
                Driver driver = new Driver(game, ((IEnumerable<object>)script.Invoke(null, new object[] { game })).GetEnumerator());
                game.Components.Add(driver);
                game.Run();
                // The game's loading threads may still wait for the game's own thread, which has ended.
                Environment.Exit(driver.Finished ? 0 : 2);
                return 0;
            }
        }

        /// <summary>Yields a frame at a time until the condition holds; fails after the given seconds of frames.</summary>
        public static IEnumerable<object> Until(Func<bool> condition, float seconds, string what)
        {
            // The condition is tested before each yield, so one that already holds costs no frame.
            for (int frame = 0; !condition(); frame++)
            {
                // The limit counts 60 updates to a second: 10 seconds allows 600 frames.
                Assert.True(frame < seconds * 60, "timed out waiting for " + what);
                yield return null;
            }
        }

        /// <summary>Waits for the main menu, faded in.</summary>
        public static IEnumerable<object> MainMenu(Game game)
        {
            yield return Until(() => game.Find<MainMenuState>() != null, 20, "the main menu");
            yield return Until(() => BaseGame.fade.CurrentState == DrateDex.Fade.FadeStates.In && BaseGame.fade.Ended(), 10, "the main menu's fade-in");
        }

        public static IEnumerable<object> Frames(int count)
        {
            for (int i = 0; i < count; i++)
                yield return null;
        }

        public static T Find<T>(this Game game) where T : class
        {
            return game.Components.OfType<T>().FirstOrDefault();
        }

        /// <summary>Sends real input to the game's window through the X server, as a player would.</summary>
        public static void Xdo(string arguments)
        {
            // This waits for xdotool to end, so the event has been sent before the script yields.
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
                xdotool.WaitForExit();
        }

        /// <summary>Points at a place of the 1920 x 1080 layout and clicks the left button there.</summary>
        public static IEnumerable<object> Click(int x, int y)
        {
            Xdo("mousemove " + x + " " + y);
            // X may be off by one because UntilMouse nudges the pointer a pixel left or right.
            yield return UntilMouse(mouse => Math.Abs(mouse.X - x) <= 1 && mouse.Y == y, "at " + x + ", " + y);
            // The menus see the pointer when they are drawn, which may be less often than they are updated.
            int drawn = Driver.Draws;
            yield return Until(() => Driver.Draws >= drawn + 3, 10, "the pointer to be drawn");
            Xdo("mousedown 1");
            yield return UntilMouse(mouse => mouse.LeftButton == ButtonState.Pressed, "pressed");
            // The button stays down for three frames so that at least one update sees it pressed.
            yield return Frames(3);
            Xdo("mouseup 1");
            yield return UntilMouse(mouse => mouse.LeftButton == ButtonState.Released, "released");
        }

        /// <summary>Clicks at a place until what the click is for comes about, as a player clicks again when a click is lost.</summary>
        public static IEnumerable<object> Click(int x, int y, Func<bool> done, string what)
        {
            // At most three clicks are made, each followed by up to 60 frames for done to hold.
            for (int attempt = 0; !done(); attempt++)
            {
                Assert.True(attempt < 3, "clicking at " + x + ", " + y + " did not bring " + what);
                yield return Click(x, y);
                for (int frame = 0; frame < 60 && !done(); frame++)
                    yield return null;
            }
        }

        /// <summary>SDL reads the mouse again only once the pointer moves, so the pointer is nudged until it does.</summary>
        static IEnumerable<object> UntilMouse(Func<MouseState, bool> condition, string what)
        {
            for (int frame = 0; !condition(Mouse.GetState()); frame++)
            {
                Assert.True(frame < 120, "the mouse is not " + what);
                // Every tenth frame the pointer moves one pixel, right on frames 0, 20, 40 and
                // left on 10, 30, so it never drifts more than a pixel. The "--" keeps xdotool
                // from reading -1 as an option.
                if (frame % 10 == 0)
                    Xdo(frame % 20 == 0 ? "mousemove_relative 1 0" : "mousemove_relative -- -1 0");
                yield return null;
            }
        }

        /// <summary>Holds a key down for a few frames.</summary>
        public static IEnumerable<object> Press(string key)
        {
            Xdo("keydown " + key);
            yield return Frames(5);
            Xdo("keyup " + key);
            yield return Frames(2);
        }

        /// <summary>Holds a key down until what it is for comes about, as a key can reach the game a few frames late.</summary>
        public static IEnumerable<object> Press(string key, Func<bool> done, string what)
        {
            Xdo("keydown " + key);
            yield return Until(done, 5, what);
            Xdo("keyup " + key);
            yield return Frames(2);
        }

        public static object Field(this object owner, string name)
        {
            // GetField does not return private fields of a base class, so name must be declared on
            // the object's runtime type.
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Steps the script a frame at a time; a yielded sequence runs to its end before the script goes on.</summary>
        class Driver : DrawableGameComponent
        {
            public static int Draws;
            /// <summary>
            /// The top of the stack is the sequence being stepped; the ones below resume as each
            /// one above ends.
            /// </summary>
            Stack<IEnumerator<object>> scripts = new Stack<IEnumerator<object>>();
            public bool Finished;

            public Driver(Game game, IEnumerator<object> script)
                : base(game)
            {
                scripts.Push(script);
                // The lowest update order makes the script step before every other component in
                // each frame.
                UpdateOrder = int.MinValue;
            }

            public override void Draw(GameTime gameTime)
            {
                Draws++;
            }

            public override void Update(GameTime gameTime)
            {
                // A finished sequence is popped and its parent resumes within the same frame, and
                // a yielded sequence is stepped at once. Only a yield of anything that is not a
                // sequence, such as null, ends the frame.
                while (scripts.Count > 0)
                {
                    if (!scripts.Peek().MoveNext())
                        scripts.Pop();
                    else if (scripts.Peek().Current is IEnumerable<object> inner)
                        scripts.Push(inner.GetEnumerator());
                    else
                        return;
                }
                // Update can run again before Exit takes effect, so Exit is called only once.
                if (!Finished)
                {
                    Finished = true;
                    Game.Exit();
                }
            }
        }
    }
}
