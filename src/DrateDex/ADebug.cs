/*
 * Static on-screen debug log. Initialize must run first to create the lists and the font. After
 * that, AddString appends coloured lines and Draw prints them in a column. AddString calls made
 * before Initialize are dropped, while Draw requires Initialize to have run.
 */
namespace DrateDex
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    public static class ADebug
    {
        static AText atext;

        /// <summary>
        /// debugString and colors stay index-aligned, because every add, remove and clear touches
        /// both.
        /// </summary>
        static List<string> debugString;
        static List<Color> colors;

        public static void Initialize(string fontPath, ContentManager content, SpriteBatch spriteBatch)
        {
            debugString = new List<string>();
            colors = new List<Color>();
            atext = new AText(content, fontPath, spriteBatch);
        }

        public static void AddString(string debugText)
        {
            AddString(debugText, Color.White);
        }

        public static void AddString(string debugText, Color color)
        {
            AddString(debugText, color, false);
        }

        public static void AddString(string debugText, Color color, bool repeat)
        {
            if (debugString == null)
            {
                return;
            }

            // Unless repeat is true, a line identical to the most recent one is skipped, so a
            // message sent every frame appears once.
            if (!repeat && debugString.Count > 0 && debugString[debugString.Count - 1] == debugText)
            {
                return;
            }

            debugString.Add(debugText);
            colors.Add(color);

            // The log is capped at 25 lines, dropping the oldest first.
            if (debugString.Count > 25)
            {
                debugString.RemoveAt(0);
                colors.RemoveAt(0);
            }

            // While AKeyboard.ButtonPressed(Keys.C) is true, the log is cleared; the same check
            // runs in Draw.
            if (AKeyboard.ButtonPressed(Keys.C))
            {
                debugString.Clear();
                colors.Clear();
            }
        }

        public static void Draw()
        {
            if (AKeyboard.ButtonPressed(Keys.C))
            {
                debugString.Clear();
                colors.Clear();
            }

            for (int i = 0; i < debugString.Count; i++)
            {
                // Lines start at (150, 50) and step down 30 pixels each, so 25 lines reach y =
                // 770.
                atext.Draw(debugString[i], new Vector2(150, 50 + i * 30), colors[i]);
            }
        }
    }
}
