/*
 * Shows a pause overlay of six texture buttons and turns a mouse click or a controller press into
 * a menu choice. Draw paints the buttons only while Paused is true. In mouse mode, Draw also
 * clears choosed to -1 and lets DrawButton set it to the first button under the cursor, and Update
 * reads that value when the left button is clicked. In controller mode, Update moves choosed with
 * the D-pad or left stick instead. Acting on a choice removes this component from Game.Components,
 * sometimes swapping in a Controls, Achievements or Options screen, and stores the choice in
 * currentResponse.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using DrateDex;
using Microsoft.Xna.Framework.Media;

namespace Cubicity
{
    class PauseMenu : DrawableGameComponent
    {
        SpriteBatch spriteBatch;
        /// <summary>
        /// The first six members line up by index with menuChoicesText and menuChoices, because
        /// Update casts choosed straight to this enum; no button ever yields Nothing, which has
        /// value 6.
        /// </summary>
        public enum Responses { Resume, RestartLevel, Controls, Achievements, Options, Exit, Nothing };
        
        /// <summary>
        /// The owner reads this to learn what was picked; closing the menu with B, Start or Escape
        /// leaves it unchanged.
        /// </summary>
        public Responses currentResponse = Responses.Nothing;
        public bool Paused = false;

        /// <summary>
        /// Index of the highlighted button, from 0 to 5, or -1 for none in mouse mode. It starts at
        /// 0, so the first press of down on a controller moves to 1.
        /// </summary>
        int choosed;

        AText aText;
        protected SoundEffect menuMoving;
        protected SoundEffect menuChoosing;

        ATexture aTexture;
        List<TextureMenuChoice> menuChoices = new List<TextureMenuChoice>();
        /// <summary>
        /// Each entry names a texture under Textures\GUI\, and the order fixes both the on-screen
        /// order and the Responses value each button yields.
        /// </summary>
        string[] menuChoicesText = new string[] {"Resume", "restart", "Controls", "Achievements", "Options", "Exit" };

        public PauseMenu(Game game)
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            aTexture = new ATexture(Game, spriteBatch, 1920, 1080, Game.Content);
            aText = new AText(Game.Content, @"Text\MenuFont", spriteBatch);

            for (int i = 0; i < menuChoicesText.Length; i++)
            {
                menuChoices.Add(new TextureMenuChoice(@"Textures\GUI\" + menuChoicesText[i], aTexture));
            }

            menuChoosing = Game.Content.Load<SoundEffect>(@"Sounds\effects\CUB_SFX_MenuClick_005");
            menuMoving = Game.Content.Load<SoundEffect>(@"Sounds\effects\CUB_SFX_MenuHover_002");

            // From this value every button gets the same height decrease of 50.
            int translate = 100;

            // These decreases are subtracted from each texture's size, both when drawing and when
            // hit-testing.
            menuChoices[0].WidthDecrease = 100;
            menuChoices[1].WidthDecrease = 100;
            menuChoices[2].WidthDecrease = 100;
            menuChoices[3].WidthDecrease = 110;
            menuChoices[4].WidthDecrease = 100;
            menuChoices[5].WidthDecrease = 80;

            menuChoices[0].HeightDecrease = translate - 50;
            menuChoices[1].HeightDecrease = translate - 50;
            menuChoices[2].HeightDecrease = translate - 50;
            menuChoices[3].HeightDecrease = translate - 50;
            menuChoices[4].HeightDecrease = translate - 50;
            menuChoices[5].HeightDecrease = translate - 50;

            // Positions are in the unscaled space of the sprite batch transform; the hit tests
            // multiply them by BaseGame.widthScale and heightScale before comparing with the
            // mouse.
            menuChoices[0].position = new Vector2(900, 345);
            menuChoices[1].position = new Vector2(900, 450);
            menuChoices[2].position = new Vector2(890, 545);
            menuChoices[3].position = new Vector2(785, 630);
            menuChoices[3].position = new Vector2(785, 630);
            menuChoices[4].position = new Vector2(885, 725);
            menuChoices[5].position = new Vector2(960, 815);

            base.LoadContent();
        }

        /// <summary>
        /// Draws a string and colours it orange when the mouse lies inside its measured bounds,
        /// scaled like the buttons. Only the first hovered string claims choosed, because the test
        /// also requires choosed to still be -1.
        /// </summary>
        private void DrawText(String text, Vector2 position, int index)
        {
            if (AMouse.Position.X > position.X * BaseGame.widthScale && AMouse.Position.X < (position.X + aText.Font.MeasureString(text).X) * BaseGame.widthScale &&
                AMouse.Position.Y > position.Y * BaseGame.heightScale && AMouse.Position.Y < (position.Y + aText.Font.MeasureString(text).Y) * BaseGame.heightScale
                && choosed == -1)
            {
                choosed = index;
                aText.Draw(text, position, Color.Orange);
            }
            else
            {
                aText.Draw(text, position, Color.White);
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (BaseGame.EnableController)
            {
                // Moving down wraps from the last button to the first: choosed 5 gives (5 + 1) % 6
                // = 0. A disabled target is passed over by one extra step.
                if (controller.ButtonPressedFrame(Buttons.DPadDown) || controller.ButtonPressedFrame(Buttons.LeftThumbstickDown))
                {
                    choosed = (choosed + 1) % menuChoicesText.Length;

                    if (!menuChoices[choosed].Enabled)
                    {
                        choosed++;
                    }

                    if (BaseGame.EnableSFX)
                        menuMoving.Play();
                }

                if (controller.ButtonPressedFrame(Buttons.DPadUp) || controller.ButtonPressedFrame(Buttons.LeftThumbstickUp))
                {
                    // In C# the remainder keeps the sign of the dividend, so from 0 this gives -1
                    // rather than 5, and the check below wraps it to the last index.
                    choosed = (choosed - 1) % menuChoicesText.Length;

                    if (choosed < 0)
                        choosed = menuChoicesText.Length - 1;

                    if (!menuChoices[choosed].Enabled)
                    {
                        choosed--;
                    }

                    if (BaseGame.EnableSFX)
                        menuMoving.Play();
                }

                if (controller.ButtonPressedFrame(Buttons.A, BaseGame.currentController))
                {
                    if (BaseGame.EnableSFX)
                        menuChoosing.Play();

                    // Resume and restart close the menu in the same way here; the caller tells
                    // them apart through currentResponse.
                    if (choosed == 0)
                    {
                        Game.Components.Remove(this);
                        Paused = false;

                        if (MediaPlayer.State == MediaState.Paused)
                        {
                            MediaPlayer.Resume();
                        }
                    }
                    else if (choosed == 1)
                    {
                        Game.Components.Remove(this);
                        Paused = false;

                        if (MediaPlayer.State == MediaState.Paused)
                        {
                            MediaPlayer.Resume();
                        }
                    }
                    else if (choosed == 2)
                    {
                        // Each sub-screen is built with a reference to this menu and takes its
                        // place in the component list, while Paused stays true.
                        Controls controls = new Controls(Game, this);

                        Game.Components.Remove(this);
                        Game.Components.Add(controls);
                    }
                    else if (choosed == 3)
                    {
                        Achievements achievements = new Achievements(Game, this);

                        Game.Components.Add(achievements);
                        Game.Components.Remove(this);
                    }
                    else if (choosed == 4)
                    {
                        Options options = new Options(Game, this);
                        Game.Components.Remove(this);

                        Game.Components.Add(options);
                    }
                    else if (choosed == 5)
                    {
                        Game.Components.Remove(this);
                        Paused = false;

                        // The instance is stopped only when it exists and is not yet disposed.
                        if (MachineGun.machineGunLoop != null && !MachineGun.machineGunLoop.IsDisposed)
                        {
                            MachineGun.machineGunLoop.Stop();
                        }
                    }

                    // The cast is valid because choice indices 0 to 5 match Resume through Exit.
                    currentResponse = (Responses)choosed;
                }

                // B and Start close the menu the way Resume does, but they do not set
                // currentResponse.
                if (controller.ButtonPressedFrame(Buttons.B, BaseGame.currentController) || controller.ButtonPressedFrame(Buttons.Start, BaseGame.currentController))
                {
                    Game.Components.Remove(this);
                    Paused = false;

                    if (MediaPlayer.State == MediaState.Paused)
                    {
                        MediaPlayer.Resume();
                    }
                }
            }
            else
            {
                // The game loop runs Update before Draw, so choosed here is the hover index left
                // by the previous Draw. A value of -1 means the cursor was over no button, and the
                // click is ignored.
                if (AMouse.LeftButtonFrame() && choosed != -1)
                {
                    if (BaseGame.EnableSFX)
                        menuChoosing.Play();

                    if (choosed == 0)
                    {
                        Game.Components.Remove(this);

                        if (MediaPlayer.State == MediaState.Paused)
                        {
                            MediaPlayer.Resume();
                        }

                        Paused = false;
                    }
                    else if (choosed == 1)
                    {
                        Game.Components.Remove(this);
                        Paused = false;

                        if (MediaPlayer.State == MediaState.Paused)
                        {
                            MediaPlayer.Resume();
                        }
                    }
                    else if (choosed == 2)
                    {
                        Controls controls = new Controls(Game, this);
                        Game.Components.Remove(this);

                        Game.Components.Add(controls);
                    }
                    else if (choosed == 3)
                    {
                        Achievements achievements = new Achievements(Game, this);

                        Game.Components.Add(achievements);
                        Game.Components.Remove(this);
                    }
                    else if (choosed == 4)
                    {
                        Options options = new Options(Game, this);
                        Game.Components.Remove(this);

                        Game.Components.Add(options);
                    }
                    else if (choosed == 5)
                    {
                        Game.Components.Remove(this);
                        Paused = false;

                        if (MachineGun.machineGunLoop != null && !MachineGun.machineGunLoop.IsDisposed)
                        {
                            MachineGun.machineGunLoop.Stop();
                        }
                    }

                    currentResponse = (Responses)choosed;
                }

                // Escape is the keyboard counterpart of B and Start: it resumes without recording
                // a response.
                if (AKeyboard.KeyPressedFrame(Keys.Escape))
                {
                    Game.Components.Remove(this);
                    Paused = false;

                    if (MediaPlayer.State == MediaState.Paused)
                    {
                        MediaPlayer.Resume();
                    }
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Hit-tests one button against the mouse in scaled screen space, then draws it. Passing
        /// the index by ref lets the first hovered button claim it, so later overlapping buttons
        /// are not highlighted. A hovered button is drawn yellow at 1.15 times its reduced size,
        /// while its hit area keeps the unenlarged size: a 400-pixel-wide texture with
        /// WidthDecrease 100 is hit-tested 300 wide but drawn 345 wide.
        /// </summary>
        protected void DrawButton(Texture2D texture, Vector2 position, int widthDecrease, int heightDecrease, int index, ref int currentIndex)
        {
            if (AMouse.Position.X > position.X * BaseGame.widthScale && AMouse.Position.X < (position.X + texture.Width - widthDecrease) * BaseGame.widthScale &&
                AMouse.Position.Y > position.Y * BaseGame.heightScale && AMouse.Position.Y < (position.Y + texture.Height - heightDecrease) * BaseGame.heightScale
                && currentIndex == -1)
            {
                currentIndex = index;

                aTexture.Draw(texture, position.X, position.Y, (int)((texture.Width - widthDecrease) * 1.15f), (int)((texture.Height - heightDecrease) * 1.15f), Color.Yellow);
            }
            else
            {
                aTexture.Draw(texture, position.X, position.Y, texture.Width - widthDecrease, texture.Height - heightDecrease, Color.White);
            }
        }

        /// <summary>
        /// Controller-mode counterpart of DrawButton: the highlight comes only from index matching
        /// currentIndex, with no mouse test and no change to the selection.
        /// </summary>
        protected void DrawXboxButton(TextureMenuChoice menuChoice, int index, int currentIndex)
        {
            if (index == currentIndex)
            {
                aTexture.Draw(menuChoice.texture, menuChoice.position.X, menuChoice.position.Y, (int)((menuChoice.texture.Width - menuChoice.WidthDecrease) * 1.15f), (int)((menuChoice.texture.Height - menuChoice.HeightDecrease) * 1.15f), Color.Yellow);
            }
            else
            {
                aTexture.Draw(menuChoice.texture, menuChoice.position.X, menuChoice.position.Y, menuChoice.texture.Width - menuChoice.WidthDecrease, menuChoice.texture.Height - menuChoice.HeightDecrease, Color.White);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn unless Paused is set, though Update still handles input whenever
            // the component is in the list.
            if (Paused)
            {
                // Immediate mode with BaseGame.spriteScale as the transform, so button positions
                // are given in unscaled coordinates.
                spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, BaseGame.spriteScale);

                if (BaseGame.EnableController)
                {
                    for (int i = 0; i < menuChoicesText.Length; i++)
                    {
                        DrawXboxButton(menuChoices[i], i, choosed);
                    }
                }
                else
                {
                    // Reset every frame so the selection reflects only where the mouse is now.
                    choosed = -1;
                    for (int i = 0; i < menuChoicesText.Length; i++)
                    {
                        DrawButton(menuChoices[i].texture, menuChoices[i].position, menuChoices[i].WidthDecrease, menuChoices[i].HeightDecrease, i, ref choosed);
                    }
                }

                spriteBatch.End();
            }

            base.Draw(gameTime);
        }
    }
}
