/*
 * An options menu game component that toggles music, sound effects and controller input, switches
 * full screen, can open a controls screen, and returns to the component that opened it.
 * LoadContent builds two parallel texture lists. optionsChoices holds every visible entry in menu
 * order. secondOptionChoices holds alternate textures that Draw swaps in for the first four rows
 * depending on their state. Update and Draw share the index choosed. In controller mode Update
 * moves it with the pad. In mouse mode Draw resets it to -1 every frame and hands it to DrawButton
 * by reference, and Update acts on a click only when it is no longer -1. Exit restores the
 * previous component and then calls SaveOptions to write the toggles asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DrateDex;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using Microsoft.Xna.Framework.Media;

namespace Cubicity
{
    class Options: MenuState
    {
        /// <summary>
        /// Three toggles for rows 0 to 2, where true selects the alternate texture. If
        /// BaseGame.options exists, LoadContent replaces this array with that same array, so
        /// toggling here also changes the shared options.
        /// </summary>
        Boolean[] choices = {true,
                                   true,
                                   true};
        /// <summary>
        /// The last two names are the controls and back entries. LoadContent adds them separately
        /// so that the controls entry can be left out.
        /// </summary>
        string[] menuChoicesText = { "E Music",
                                   "E fx",
                                   "E xbox",
                                   "FullScreen",
                                   "controls",
                                   "back"};
        /// <summary>
        /// Alternate textures for rows 0 to 3. Rows 0 to 2 use them when their toggle is true, and
        /// row 3 uses one in mouse mode while the game is full screen.
        /// </summary>
        string[] menuChoicesText2 = { "D Music",
                                   "D fx",
                                   "D xbox",
                                   "Windowed"};

        /// <summary>
        /// The constructor arguments are only starting capacities. The list ends with 5 entries
        /// from the pause menu and 6 otherwise.
        /// </summary>
        List<TextureMenuChoice> optionsChoices = new List<TextureMenuChoice>(5);
        List<TextureMenuChoice> secondOptionChoices = new List<TextureMenuChoice>(3);
        /// <summary>
        /// Index of the highlighted row. A value of -1 means no row is under the mouse, and the
        /// mouse click handler ignores that value.
        /// </summary>
        int choosed = 0;

        /// <summary>
        /// True only when the controls entry was added. It decides whether row 4 opens the controls
        /// screen or acts as back.
        /// </summary>
        Boolean controlsChoiceAvailabe;

        AText aText;

        /// <summary>
        /// The component that Exit puts back into the game's component list.
        /// </summary>
        GameComponent gameComponentToBackTo;

        public Options(Game game, GameComponent gameComponentToBackTo)
            : base(game)
        {
            this.gameComponentToBackTo = gameComponentToBackTo;
        }

        protected override void LoadContent()
        {
            base.LoadContent();


            // The text helper is only used by DrawText, which measures strings with its font for
            // hit testing.
            aText = new AText(menusManager, "Text\\MenuFont", spriteBatch);

            // This keeps the saved option values and makes choices point at the same array as
            // BaseGame.options.
            if (BaseGame.options != null)
            {
                choices = BaseGame.options;
            }
            // Length - 2 loads the first four names, which fill rows 0 to 3: the three toggles and
            // full screen.
            for (int i = 0; i < menuChoicesText.Length - 2; i++)
            {
                optionsChoices.Add(new TextureMenuChoice("Textures\\GUI\\" + menuChoicesText[i], aTexture));
            }

            for (int i = 0; i < menuChoicesText2.Length; i++)
            {
                secondOptionChoices.Add(
               new TextureMenuChoice("Textures\\GUI\\" + menuChoicesText2[i], aTexture));
            }

            // When opened from the pause menu, the controls entry is skipped and back becomes row
            // 4.
            if (!(gameComponentToBackTo is PauseMenu))
            {
                optionsChoices.Add(
                    new TextureMenuChoice("Textures\\GUI\\" + menuChoicesText[menuChoicesText.Length - 2], aTexture));
                controlsChoiceAvailabe = true;
            }
            optionsChoices.Add(
                    new TextureMenuChoice("Textures\\GUI\\" + menuChoicesText[menuChoicesText.Length - 1], aTexture));

            //decreasin
            optionsChoices[0].WidthDecrease = 100;
            // Rows 0 to 4 always exist at this point, because the list holds at least the four
            // toggle/full-screen rows plus back. The decrease values shrink each texture's drawn
            // size.
            optionsChoices[1].WidthDecrease = 100;
            optionsChoices[2].WidthDecrease = 110;

            optionsChoices[0].HeightDecrease = 50;
            optionsChoices[1].HeightDecrease = 50;
            optionsChoices[2].HeightDecrease = 40;

            optionsChoices[3].WidthDecrease = 60;
            optionsChoices[3].HeightDecrease = 30;

            optionsChoices[4].WidthDecrease = 60;
            optionsChoices[4].HeightDecrease = 30;

            // Row 5 only exists when the controls entry was added, and then it is the back entry.
            if (optionsChoices.Count > 5)
            {
                optionsChoices[5].WidthDecrease = 50;
                    optionsChoices[5].HeightDecrease = 50;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Controller mode moves the highlight with the pad and confirms with A. Mouse mode
            // relies on the hover index that the last Draw produced.
            if (BaseGame.EnableController)
            {
                if (controller.ButtonPressedFrame(Buttons.DPadDown) ||
                    controller.ButtonPressedFrame(Buttons.LeftThumbstickDown))
                {
                    // Moving down wraps past the end. With 6 rows, going down from 5 gives 6 % 6 =
                    // 0.
                    choosed++;
                    choosed %= optionsChoices.Count;
                    if (BaseGame.EnableSFX)
                        menuMoving.Play();
                }
                if (controller.ButtonPressedFrame(Buttons.DPadUp) ||
                   controller.ButtonPressedFrame(Buttons.LeftThumbstickUp))
                {
                    // C# keeps the sign of the left operand in %, so from row 0 the result is -1 %
                    // 6 = -1. The following check then wraps it to Count - 1.
                    choosed--;
                    choosed %= optionsChoices.Count();
                    if (choosed < 0)
                        choosed = optionsChoices.Count - 1;
                    if (BaseGame.EnableSFX)
                        menuMoving.Play();
                }

                if (controller.ButtonPressedFrame(Buttons.A))
                {
                    if (BaseGame.EnableSFX)
                        menuChoosing.Play();
                    // Rows 0 to 2 are toggles. Each press flips the stored flag and then applies
                    // it.
                    if (choosed < 3)
                    {
                        choices[choosed] = !choices[choosed];
                        if (choosed == 0)
                        {
                            if (!choices[choosed])
                            {
                                // Music is switched off by muting the MediaPlayer volume rather
                                // than stopping playback. Turning it back on restores a fixed
                                // volume of 0.65.
                                MediaPlayer.Volume = 0;
                            }
                            else
                            {
                                MediaPlayer.Volume = 0.65f;
                            }
                        }
                        else if (choosed == 1)
                        {
                            BaseGame.options[1] = choices[choosed];
                        }
                        else if (choosed == 2)
                        {
                            BaseGame.options[2] = choices[choosed];
                        }
                    }
                    else if (choosed == 3)
                    {
                        BaseGame.SwitchFullScreen();
                    }
                    else if (choosed == 4)
                    {
                        // Row 4 is the controls entry only when it was added. From the pause menu
                        // it is the back entry, so it exits.
                        if (controlsChoiceAvailabe)
                        {
                            // The new Controls screen gets this menu as its return target. This
                            // menu removes itself without calling Exit, so nothing is saved on
                            // this path.
                            Controls c = new Controls(base.Game, this);
                            base.Game.Components.Remove(this);
                            base.Game.Components.Add(c);
                        }
                        else
                            Exit();
                    }
                    else
                        Exit();
                }
                // B leaves the menu from any row, and like every exit it saves the options.
                if (controller.ButtonPressedFrame(Buttons.B))
                {
                    if (BaseGame.EnableSFX)
                        menuChoosing.Play();
                    Exit();
                }
            }
            else
            {
                // choosed != -1 means the most recent Draw found the pointer over a row. Without
                // this check, a click outside all rows would index the arrays with -1.
                if (AMouse.LeftButtonFrame() && choosed != -1)
                {
                    if (BaseGame.EnableSFX)
                        menuChoosing.Play();
                    if (choosed < 3)
                    {
                        // This repeats the controller confirm logic row for row, so a change to
                        // one branch needs the same change in the other.
                        choices[choosed] = !choices[choosed];
                        if (choosed == 0)
                        {
                            if (!choices[choosed])
                            {
                                MediaPlayer.Volume = 0;
                            }
                            else
                            {
                                MediaPlayer.Volume = 0.65f;
                            }
                        }
                        else if (choosed == 1)
                        {
                            BaseGame.options[1] = choices[choosed];
                        }
                        else if (choosed == 2)
                        {
                            BaseGame.options[2] = choices[choosed];
                        }
                    }
                    else if (choosed == 3)
                    {
                        BaseGame.SwitchFullScreen();
                    }
                    else if (choosed == 4)
                    {
                        if (controlsChoiceAvailabe)
                        {
                            Controls c = new Controls(base.Game, this);
                            base.Game.Components.Remove(this);
                            base.Game.Components.Add(c);
                        }
                        else
                            Exit();
                    }
                    else
                        Exit();

                }
            }
            base.Update(gameTime);
        }

        private void Exit()
        {
            // The menu removes itself first. The previous component is then added only if it is
            // not already present, which avoids registering it twice.
            base.Game.Components.Remove(this);
            if (!base.Game.Components.Contains(gameComponentToBackTo))
            {
                base.Game.Components.Add(gameComponentToBackTo);
            }
            // Saving happens after the component swap, and the write itself completes later in
            // storage callbacks.
            SaveOptions();
        }

        private void DrawText(string text, Vector2 position, int index)
        {
            // The text position is in unscaled menu coordinates, so the bounds are multiplied by
            // the screen scale before comparing with the mouse. For example, X 100 with widthScale
            // 1.5 needs a pointer X above 150. Because choosed must still be -1, only the first
            // hovered text of a frame is claimed.
            if (AMouse.Position.X > position.X * BaseGame.widthScale &&
                AMouse.Position.X < (position.X + aText.Font.MeasureString(text).X) * BaseGame.widthScale &&
                AMouse.Position.Y > position.Y * BaseGame.heightScale  &&
                AMouse.Position.Y < (position.Y + aText.Font.MeasureString(text).Y) * BaseGame.heightScale  &&
                choosed == -1)
            {
                choosed = index;
                aText.Draw(text, position, Color.Orange);
            }
            else
            {
                aText.Draw(text, position, Color.White);
            }
        }

        private void SaveOptions()
        {
            // With no storage device chosen yet, or after it is disconnected, the selector is
            // shown first and the container is opened in its callback. Otherwise the saved device
            // is reused directly.
            if (BaseGame.device == null || !BaseGame.device.IsConnected)
            {
                try
                {
                    StorageDevice.BeginShowSelector(asyncResult =>
                    {
                        BaseGame.device = StorageDevice.EndShowSelector(asyncResult);
                        if (BaseGame.device != null)
                        {
                            BaseGame.device.BeginOpenContainer(
                           "data", asyncResult2 =>
                           {
                               using (StorageContainer container = BaseGame.device.EndOpenContainer(asyncResult2))
                               {
                                   // OpenOrCreate does not truncate, so the file is cleared first.
                                   // Otherwise, writing fewer lines than before would leave stale
                                   // lines at the end.
                                   using (System.IO.Stream stream = container.OpenFile("data.BAC", FileMode.OpenOrCreate))
                                   {
                                       // Ensure that the file contents have been deleted.
                                       stream.SetLength(0);
                                   }

                                   // The file layout is one line with the achieved level, then one
                                   // line per toggle in choices, then one line per achievement
                                   // flag. A reader must use this same order.
                                   using (StreamWriter writer = new StreamWriter(container.OpenFile("data.BAC", FileMode.OpenOrCreate)))
                                   {

                                       //Write each line of the file.
                                       writer.WriteLine(BaseGame.achievedLevel);
                                       for (int i = 0; i < choices.Length; i++)
                                           writer.WriteLine(choices[i]);
                                       for (int i = 0; i < Achievements.gotAchievements.Length; i++)
                                           writer.WriteLine(Achievements.gotAchievements[i]);
                                   }

                               }
                           }, null);
                        }

                    }, null);
                }
                catch { }

            }
            else
            {
                try
                {
                    // This is the same clear-then-write sequence as the selector path, with the
                    // same line order.
                    BaseGame.device.BeginOpenContainer(
                           "data", asyncResult2 =>
                           {
                               using (StorageContainer container = BaseGame.device.EndOpenContainer(asyncResult2))
                               {
                                   using (System.IO.Stream stream = container.OpenFile("data.BAC", FileMode.OpenOrCreate))
                                   {
                                       // Ensure that the file contents have been deleted.
                                       stream.SetLength(0);
                                   }

                                   using (StreamWriter writer = new StreamWriter(container.OpenFile("data.BAC", FileMode.OpenOrCreate)))
                                   {

                                       //Write each line of the file.
                                       writer.WriteLine(BaseGame.achievedLevel);
                                       for (int i = 0; i < choices.Length; i++)
                                           writer.WriteLine(choices[i]);
                                       for (int i = 0; i < Achievements.gotAchievements.Length; i++)
                                           writer.WriteLine(Achievements.gotAchievements[i]);
                                   }

                               }
                           }, null);
                }
                catch { }
            }


        }

        public override void Draw(GameTime gameTime)
        {
            // All menu drawing goes through the shared scale matrix, so positions below are in
            // unscaled menu coordinates.
            spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, BaseGame.spriteScale);
            // The base menu drawing is skipped when this menu was opened from PauseMenu.
            if (!(gameComponentToBackTo is PauseMenu))
            {
                base.Draw(gameTime);
            }
            if (BaseGame.EnableController)
            {
                // Controller rows start at y 350 and step 125 per row. X is WindowWidth/2 -
                // width/2 + decrease/2, which centres the shrunken width. For example, with
                // WindowWidth 1280, width 400 and decrease 100, X is 640 - 200 + 50 = 490, and the
                // drawn 300 pixels are centred on 640.
                for (int i = 0; i < optionsChoices.Count; i++)
                {
                    if (i < 3)
                    {

                        // A false toggle draws the texture from optionsChoices, and a true toggle
                        // draws the alternate texture from secondOptionChoices.
                        if (!choices[i])
                        {
                            if (i == choosed)
                            {
                                // The highlighted row is tinted yellow and scaled by 1.15 from the
                                // same X, so it grows to the right. For example, (400 - 100) *
                                // 1.15 gives 345, truncated to 344.
                                aTexture.Draw(optionsChoices[i].texture,
                                    BaseGame.WindowWidth / 2 - optionsChoices[i].texture.Width / 2f + optionsChoices[i].WidthDecrease / 2f,
                                    350 + i * 125, (int)(((secondOptionChoices[i].texture.Width -
                                optionsChoices[i].WidthDecrease) * 1.15f)),
                                (int)(((secondOptionChoices[i].texture.Height - optionsChoices[i].HeightDecrease) * 1.15f)),
                                Color.Yellow);
                            }
                            else
                            {
                                aTexture.Draw(optionsChoices[i].texture,
                                 BaseGame.WindowWidth / 2 - optionsChoices[i].texture.Width / 2f + optionsChoices[i].WidthDecrease / 2f,
                                 350 + i * 125,
                                 optionsChoices[i].texture.Width - optionsChoices[i].WidthDecrease,
                                optionsChoices[i].texture.Height - optionsChoices[i].HeightDecrease,
                                Color.White);
                            }

                        }
                        else if (i == choosed)
                        {
                            aTexture.Draw(secondOptionChoices[i].texture,
                               BaseGame.WindowWidth / 2 - secondOptionChoices[i].texture.Width / 2f + optionsChoices[i].WidthDecrease / 2f,
                               350 + i * 125,
                                (int)(((secondOptionChoices[i].texture.Width - optionsChoices[i].WidthDecrease)*1.15f)),
                                (int)(((secondOptionChoices[i].texture.Height - optionsChoices[i].HeightDecrease) * 1.15f)),
                                Color.Yellow);
                        }
                        else
                        {
                            aTexture.Draw(secondOptionChoices[i].texture,
                                 BaseGame.WindowWidth / 2 - secondOptionChoices[i].texture.Width / 2f + optionsChoices[i].WidthDecrease / 2f,
                                 350 + i * 125,
                                 secondOptionChoices[i].texture.Width - optionsChoices[i].WidthDecrease,
                                secondOptionChoices[i].texture.Height - optionsChoices[i].HeightDecrease,
                                Color.White);
                        }
                    }
                    else
                    {
                        // Rows 3 and beyond have no alternate texture in controller mode, so full
                        // screen always shows the same image here.
                        if (i == choosed)
                        {
                            aTexture.Draw(optionsChoices[i].texture,
                                BaseGame.WindowWidth / 2 - optionsChoices[i].texture.Width / 2f + optionsChoices[i].WidthDecrease / 2f,
                                350 + i * 125, (int)(((optionsChoices[i].texture.Width -
                                optionsChoices[i].WidthDecrease) * 1.15f)),
                                (int)(((optionsChoices[i].texture.Height - optionsChoices[i].HeightDecrease) * 1.15f)),
                                Color.Yellow);
                        }
                        else
                        {
                            aTexture.Draw(optionsChoices[i].texture,
                                 BaseGame.WindowWidth / 2 - optionsChoices[i].texture.Width / 2f + optionsChoices[i].WidthDecrease / 2f,
                                 350 + i * 125,
                                 optionsChoices[i].texture.Width - optionsChoices[i].WidthDecrease,
                                optionsChoices[i].texture.Height - optionsChoices[i].HeightDecrease,
                                Color.White);
                        }
                    }
                }
            }
            else
            {
                // The hover index is reset every frame so that only rows DrawButton reports as
                // hovered this frame can be clicked.
                choosed = -1;
                for (int i = 0; i < optionsChoices.Count; i++)
                {
                    // Mouse rows start at y 250, which is 100 higher than controller rows. The
                    // same centring formula is applied through DrawButton.
                    if (i < 3)
                    {
                        if (!choices[i])
                            DrawButton(optionsChoices[i].texture,
                                new Vector2(BaseGame.WindowWidth / 2, 250 + i * 125) -
                                          new Vector2(optionsChoices[i].texture.Width / 2f, 0) +
                                          new Vector2(optionsChoices[i].WidthDecrease / 2f, 0),
                                          optionsChoices[i].WidthDecrease,
                                          optionsChoices[i].HeightDecrease,
                                          i,
                                          ref choosed);
                        else
                        {
                            DrawButton(secondOptionChoices[i].texture,
                                     new Vector2(BaseGame.WindowWidth / 2, 250 + i * 125) -
                                          new Vector2(secondOptionChoices[i].texture.Width / 2f, 0)+
                                          new Vector2(optionsChoices[i].WidthDecrease / 2f, 0),
                                          optionsChoices[i].WidthDecrease,
                                          optionsChoices[i].HeightDecrease,
                                          i,
                                          ref choosed);
                        }
                    }
                    else if (i == 3)
                    {
                        // In mouse mode only, the full-screen row swaps to its alternate texture
                        // while the game is full screen.
                        if (!BaseGame.IsFullScreen())
                            DrawButton(optionsChoices[i].texture,
                               new Vector2(BaseGame.WindowWidth / 2, 250 + i * 125) -
                                         new Vector2(optionsChoices[i].texture.Width / 2f, 0) +
                                         new Vector2(optionsChoices[i].WidthDecrease / 2f, 0),
                                         optionsChoices[i].WidthDecrease,
                                        optionsChoices[i].HeightDecrease,
                                         i,
                                         ref choosed);
                        else
                        {
                            DrawButton(secondOptionChoices[i].texture,
                                   new Vector2(BaseGame.WindowWidth / 2, 250 + i * 125) -
                                          new Vector2(secondOptionChoices[i].texture.Width / 2f, 0)+
                                          new Vector2(optionsChoices[i].WidthDecrease / 2f, 0),
                                         optionsChoices[i].WidthDecrease,
                                        optionsChoices[i].HeightDecrease,
                                         i,
                                         ref choosed);
                        }
                    }
                    else
                    {
                        // This covers the remaining rows, which are the controls entry (if
                        // present) and back. They always use their single texture.
                        DrawButton(optionsChoices[i].texture,
                                new Vector2(BaseGame.WindowWidth / 2, 250 + i * 125) -
                                          new Vector2(optionsChoices[i].texture.Width / 2f, 0) +
                                          new Vector2(optionsChoices[i].WidthDecrease / 2f, 0),
                                         optionsChoices[i].WidthDecrease,
                                        optionsChoices[i].HeightDecrease,
                                         i,
                                         ref choosed);
                    }
                }
            }
            spriteBatch.End();
        }
    }
}
