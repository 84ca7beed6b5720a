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
    /// </summary>
    static class GameRun
    {
        public static readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "cubicity-tests-" + Environment.ProcessId);

        static GameRun()
        {
            // The Storage stand-in keeps its containers under the user's data folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveFolder);
        }

        public static string SaveFile
        {
            get { return Path.Combine(SaveFolder, "Cubicity", "data", "data.BAC"); }
        }

        public static void ClearSave()
        {
            if (File.Exists(SaveFile))
                File.Delete(SaveFile);
            BaseGame.achievedLevel = 0;
        }

        /// <summary>Runs the game until the script ends, then exits it; false if the game ended first.</summary>
        public static bool Play(Func<BaseGame, IEnumerable<object>> script)
        {
            using (BaseGame game = new BaseGame())
            {
                Driver driver = new Driver(game, script(game).GetEnumerator());
                game.Components.Add(driver);
                game.Run();
                return driver.Finished;
            }
        }

        /// <summary>Yields a frame at a time until the condition holds; fails after the given seconds of frames.</summary>
        public static IEnumerable<object> Until(Func<bool> condition, float seconds, string what)
        {
            for (int frame = 0; !condition(); frame++)
            {
                Assert.True(frame < seconds * 60, "timed out waiting for " + what);
                yield return null;
            }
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
            using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
                xdotool.WaitForExit();
        }

        /// <summary>Points at a place of the 1920 x 1080 layout and clicks the left button there.</summary>
        public static IEnumerable<object> Click(int x, int y)
        {
            Xdo("mousemove " + x + " " + y);
            yield return Frames(5);
            Xdo("mousedown 1");
            yield return UntilButton(ButtonState.Pressed);
            yield return Frames(3);
            Xdo("mouseup 1");
            yield return UntilButton(ButtonState.Released);
        }

        /// <summary>SDL reads the buttons again only once the pointer moves, so the pointer is nudged until it does.</summary>
        static IEnumerable<object> UntilButton(ButtonState state)
        {
            for (int frame = 0; Mouse.GetState().LeftButton != state; frame++)
            {
                Assert.True(frame < 120, "the left button is not " + state);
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

        public static object Field(this object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Steps the script a frame at a time; a yielded sequence runs to its end before the script goes on.</summary>
        class Driver : GameComponent
        {
            Stack<IEnumerator<object>> scripts = new Stack<IEnumerator<object>>();
            public bool Finished;

            public Driver(Game game, IEnumerator<object> script)
                : base(game)
            {
                scripts.Push(script);
                UpdateOrder = int.MinValue;
            }

            public override void Update(GameTime gameTime)
            {
                while (scripts.Count > 0)
                {
                    if (!scripts.Peek().MoveNext())
                        scripts.Pop();
                    else if (scripts.Peek().Current is IEnumerable<object> inner)
                        scripts.Push(inner.GetEnumerator());
                    else
                        return;
                }
                if (!Finished)
                {
                    Finished = true;
                    Game.Exit();
                }
            }
        }
    }
}
