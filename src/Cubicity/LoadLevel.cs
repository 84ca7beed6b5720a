/*
 * Lets the player pick a level of one world from two rows of six boxes plus a back button. It then
 * replaces itself with a GameState for that level or a LoadWorld screen. The constructor works out
 * how many of this world's levels are unlocked, and every move and draw keeps to that count.
 * choosed is the shared selection: 0 to levelsPerWorld - 1 name boxes, levelsPerWorld names the
 * back button, and in mouse mode -1 means nothing is hovered. With a controller, Update moves
 * choosed and Draw highlights it; with the mouse, drawing the buttons sets it and the next Update
 * acts on it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DrateDex;

namespace Cubicity
{
    /// <summary>
    /// Level choosing menu. It contains a lot of numbers based on achieved
    /// levels of player, index of world, and level achieved limit per world.
    /// In level choosing menu, it uses a lot of setting up for drawing texts
    /// on right positions, and setting up back button.
    /// </summary>
    public class LoadLevel : MenuState
    {
        private int choosed = 0;

        private AText aText;

        private int worldAchieved = 1;
        private int currentWorld;
        private int levelAchieved = 1;

        private Texture2D cubeTex;
        private Texture2D cubeTexPressed;
        private Texture2D back;

        /// <summary>
        /// The grid is two rows of halfChoices boxes with 12 labels. BaseGame.levelsPerWorld must
        /// not exceed menuChoices.Length, or the draw loops index past the array.
        /// </summary>
        int halfChoices = 6;
        int choices = 12;

        string[] menuChoices = { "1", "2", "3", "4", "5", "6", "7", 
                               "8", "9", "10", "11", "12" };

        public LoadLevel(Game game, int worldAchieved, int thisWorld)
            : base(game)
        {
            this.worldAchieved = worldAchieved;
            // thisWorld arrives zero-based; currentWorld is one-based so it can be compared with
            // worldAchieved and used in the level number formula.
            this.currentWorld = thisWorld + 1;
            // Only a world equal to worldAchieved is partly unlocked. For example, with
            // levelsPerWorld 12, achievedLevel 17 and worldAchieved 2, levelAchieved = 17 - (2 -
            // 1) * 12 = 5, so boxes 1 to 5 open. Any other world shows all its levels.
            if (worldAchieved == currentWorld)
            {
                levelAchieved = BaseGame.achievedLevel - (worldAchieved - 1) * BaseGame.levelsPerWorld;
            }
            else levelAchieved = BaseGame.levelsPerWorld;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            aText = new AText(menusManager, "Text\\MenuFont",
                spriteBatch);
            cubeTex = menusManager.Load<Texture2D>("Textures\\GUI\\worldbox");
            cubeTexPressed = menusManager.Load<Texture2D>("Textures\\GUI\\worldbox select");
            back = menusManager.Load<Texture2D>("Textures\\GUI\\back");
        }

        public override void Update(GameTime gameTime)
        {
            if (BaseGame.EnableController)
            {
                // Polls four controller indexes; the first with a handled press leaves through
                // break, so at most one action happens per frame.
                for (int i = 0; i < 4; i++)
                {

                    if (controller.ButtonPressedFrame(Buttons.A, i))
                    {
                        if (BaseGame.EnableSFX)
                        {
                            menuChoosing.Play();
                        }
                        // Confirming on the back button returns to world selection instead of
                        // starting a level.
                        if (choosed == BaseGame.levelsPerWorld)
                        {
                            LoadWorld loadWorld = new
                                LoadWorld(Game);

                            Game.Components.Remove(this);
                            Game.Components.Add(loadWorld);
                        }

                        else
                        {
                            // Global level number: world 2 with box index 3 and 12 levels per
                            // world gives (2 - 1) * 12 + 1 + 3 = 16. The pad that confirmed is
                            // stored in BaseGame.currentController.
                            GameState levelState = new GameState(Game,
                                (currentWorld - 1) * BaseGame.levelsPerWorld + 1 + choosed);
                            Game.Components.Remove(this);
                            Game.Components.Add(levelState);
                            BaseGame.currentController = i;
                        }
                        break;
                    }

                    if (controller.ButtonPressedFrame(Buttons.DPadRight, i)
                        || controller.ButtonPressedFrame(Buttons.LeftThumbstickRight, i))
                    {
                        // Right moves only while a further unlocked box exists. With levelAchieved
                        // 5 it stops at index 4, and on the back button it has no effect. While
                        // levelAchieved is at most 12, choosed + 1 stays below 12, so the modulo
                        // leaves it unchanged.
                        if (choosed < levelAchieved - 1)
                            choosed = (choosed + 1) % (menuChoices.Length);
                        if (BaseGame.EnableSFX)
                        {
                            menuMoving.Play();
                        }
                        break;
                    }

                    else if (controller.ButtonPressedFrame(Buttons.DPadLeft, i)
                        || controller.ButtonPressedFrame(Buttons.LeftThumbstickLeft, i))
                    {
                        // In C#, -1 % 12 is -1, so stepping left from 0 goes below zero and jumps
                        // to the last unlocked box. From the back button, 11 is pulled back to
                        // levelAchieved - 1 when that level is locked.
                        choosed = (choosed - 1) % (menuChoices.Length);
                        if (choosed < 0 || choosed >= levelAchieved)
                            choosed = levelAchieved - 1;
                        if (BaseGame.EnableSFX)
                        {
                            menuMoving.Play();
                        }
                        break;
                    }

                    else if (controller.ButtonPressedFrame(Buttons.DPadDown, i)
                        || controller.ButtonPressedFrame(Buttons.LeftThumbstickDown, i))
                    {
                        // Down goes to the box below when that level is unlocked, otherwise to the
                        // back button. With levelAchieved 9, index 2 goes to 8; with levelAchieved
                        // 5 it goes to the back button. On the back button the test fails and it
                        // stays there.
                        if (choosed + halfChoices < levelAchieved && choosed + halfChoices <= (choices - 1))
                            choosed = choosed + halfChoices;
                        else choosed = BaseGame.levelsPerWorld;

                        if (BaseGame.EnableSFX)
                        {
                            menuMoving.Play();
                        }
                        break;
                    }

                    else if (controller.ButtonPressedFrame(Buttons.DPadUp, i)
                        || controller.ButtonPressedFrame(Buttons.LeftThumbstickUp, i))
                    {
                        // Up goes to the box above only when the result is above zero; otherwise
                        // it goes to index 0, which index 6 reaches either way. From the back
                        // button with all 12 unlocked, 12 - 6 = 6 lands on the first box of the
                        // lower row.
                        if (choosed - halfChoices < levelAchieved && choosed - halfChoices > 0)
                            choosed = choosed - halfChoices;
                        else choosed = 0;

                        if (BaseGame.EnableSFX)
                        {
                            menuMoving.Play();
                        }

                        break;
                    }

                    else if (controller.ButtonPressedFrame(Buttons.B, i))
                    {
                        // B leaves for world selection from any position.
                        LoadWorld loadWorld = new
                            LoadWorld(Game);
                        Game.Components.Remove(this);
                        Game.Components.Add(loadWorld);

                        if (BaseGame.EnableSFX)
                        {
                            menuChoosing.Play();
                        }
                        break;
                    }
                }
            }

            else
            {
                // Acts only when the last Draw left choosed on a button. Draw resets it to -1 and
                // passes it by reference only to DrawButton calls for unlocked boxes and the back
                // button, so a locked box's index is never passed to them.
                if (AMouse.LeftButtonFrame() && choosed != -1)
                {
                    if (BaseGame.EnableSFX)
                    {
                        menuChoosing.Play();
                    }

                    if (choosed == BaseGame.levelsPerWorld)
                    {
                        LoadWorld loadWorld = new
                            LoadWorld(Game);

                        Game.Components.Remove(this);
                        Game.Components.Add(loadWorld);
                    }
                    else
                    {
                        GameState levelState = new GameState(Game,
                            (currentWorld - 1) * BaseGame.levelsPerWorld + 1 + choosed);

                        Game.Components.Remove(this);

                        Game.Components.Add(levelState);
                    }
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Lays out the same grid as DrawFullChoices at other positions: the top row starts at x
        /// 705 and the lower row at 100 + i * 180, so box 6 sits at 1180. Unlocked boxes show green
        /// numbers; locked ones are gray and are never drawn as buttons.
        /// </summary>
        private void DrawDemoChoices()
        {
            if (BaseGame.EnableController)
            {
                for (int i = 0; i < halfChoices; i++)
                {

                    if (i < this.levelAchieved)
                    {
                        this.aTexture.Draw(i == this.choosed ? this.cubeTexPressed : this.cubeTex, 705 + i * 180, 320, Color.White);

                        this.aText.Draw(menuChoices[i], new Vector2(785 + i * 180, 400), Color.Green);
                    }
                    else
                    {
                        this.aTexture.Draw(this.cubeTex, 750 + i * 180, 320, Color.Gray);
                        this.aText.Draw(menuChoices[i], new Vector2(785 + i * 180, 400), Color.Gray);
                    }
                }
                for (int i = halfChoices; i < BaseGame.levelsPerWorld; i++)
                {
                    if (i < this.levelAchieved)
                    {
                        this.aTexture.Draw(i == this.choosed ? this.cubeTexPressed : this.cubeTex, 100 + i * 180, 500, Color.White);

                        this.aText.Draw(menuChoices[i], new Vector2(190 + i * 180, 580), Color.Green);
                    }
                    else
                    {
                        this.aTexture.Draw(this.cubeTex, 90 + i * 180, 500, Color.Gray);

                        this.aText.Draw(menuChoices[i], new Vector2(190 + i * 180, 580), Color.Gray);
                    }
                }
                // The back button is drawn 50 units smaller each way and turns orange when choosed
                // equals levelsPerWorld.
                this.aTexture.Draw(back, 900, 800,
                    this.back.Width - 50, this.back.Height - 50,
                    this.choosed == BaseGame.levelsPerWorld ? Color.Orange : Color.White);
            }
            else
            {
                // Reset before the buttons are drawn, so a hover from the previous frame is not
                // kept.
                choosed = -1;
                for (int i = 0; i < halfChoices; i++)
                {

                    if (i < this.levelAchieved)
                    {
                        this.DrawButton(this.cubeTex, this.cubeTexPressed,
                            new Vector2(705 + i * 180, 320), 0, 0, i,
                             ref this.choosed);
                        this.aText.Draw(menuChoices[i], new Vector2(785 + i * 180, 400), Color.Green);
                    }
                    else
                    {
                        this.aTexture.Draw(this.cubeTex, 705 + i * 180, 320, Color.Gray);
                        this.aText.Draw(menuChoices[i], new Vector2(785 + i * 180, 400), Color.Gray);
                    }
                }
                for (int i = halfChoices; i < BaseGame.levelsPerWorld; i++)
                {
                    if (i < this.levelAchieved)
                    {
                        this.DrawButton(this.cubeTex, this.cubeTexPressed,
                                        new Vector2(100 + i * 180, 500), 0, 0,
                                        i, ref this.choosed);

                        this.aText.Draw(menuChoices[i], new Vector2(190 + i * 180, 580), Color.Green);
                    }
                    else
                    {
                        this.aTexture.Draw(this.cubeTex, i * 180 + 90, 500, Color.Gray);

                        this.aText.Draw(menuChoices[i], new Vector2(190 + i * 180, 580), Color.Gray);
                    }
                }
                this.DrawButton(this.back, new Vector2(900, 800), 50, 50, BaseGame.levelsPerWorld,
                                ref this.choosed);
            }
        }

        /// <summary>
        /// The grid Draw uses. The lower row's formula -650 + i * 180 starts at i = 6, so boxes 6
        /// to 11 land at 430 to 1330, ten units right of the top row's 420 to 1320. Each number
        /// sits 85 right of and 80 below its box's corner.
        /// </summary>
        private void DrawFullChoices()
        {
            if (BaseGame.EnableController)
            {
                for (int i = 0; i < halfChoices; i++)
                {

                    if (i < this.levelAchieved)
                    {
                        this.aTexture.Draw(i == this.choosed ? this.cubeTexPressed : this.cubeTex, 420 + i * 180, 320, Color.White);

                        this.aText.Draw(menuChoices[i], new Vector2(505 + i * 180, 400), Color.Green);
                    }
                    else
                    {
                        this.aTexture.Draw(this.cubeTex, 420 + i * 180, 320, Color.Gray);
                        this.aText.Draw(menuChoices[i], new Vector2(505 + i * 180, 400), Color.Gray);
                    }
                }
                for (int i = halfChoices; i < BaseGame.levelsPerWorld; i++)
                {
                    if (i < this.levelAchieved)
                    {
                        this.aTexture.Draw(i == this.choosed ? this.cubeTexPressed : this.cubeTex, -650 + i * 180, 500, Color.White);

                        this.aText.Draw(menuChoices[i], new Vector2(-565 + i * 180, 580), Color.Green);
                    }
                    else
                    {
                        this.aTexture.Draw(this.cubeTex, -650 + i * 180, 500, Color.Gray);

                        this.aText.Draw(menuChoices[i], new Vector2(-565 + i * 180, 580), Color.Gray);
                    }
                }
                this.aTexture.Draw(back, 900, 800,
                    this.back.Width - 50, this.back.Height - 50,
                    this.choosed == BaseGame.levelsPerWorld ? Color.Orange : Color.White);
            }
            else
            {
                // In mouse mode choosed carries nothing between frames; it is rebuilt from the
                // pointer each time.
                choosed = -1;
                for (int i = 0; i < halfChoices; i++)
                {

                    if (i < this.levelAchieved)
                    {
                        this.DrawButton(this.cubeTex, this.cubeTexPressed,
                            new Vector2(420 + i * 180, 320), 0, 0, i,
                             ref this.choosed);
                        this.aText.Draw(menuChoices[i], new Vector2(505 + i * 180, 400), Color.Green);
                    }
                    else
                    {
                        this.aTexture.Draw(this.cubeTex, 420 + i * 180, 320, Color.Gray);
                        this.aText.Draw(menuChoices[i], new Vector2(505 + i * 180, 400), Color.Gray);
                    }
                }
                for (int i = halfChoices; i < BaseGame.levelsPerWorld; i++)
                {
                    if (i < this.levelAchieved)
                    {
                        this.DrawButton(this.cubeTex, this.cubeTexPressed,
                                        new Vector2(-650 + i * 180, 500), 0, 0,
                                        i, ref this.choosed);

                        this.aText.Draw(menuChoices[i], new Vector2(-565 + i * 180, 580), Color.Green);
                    }
                    else
                    {
                        this.aTexture.Draw(this.cubeTex, i * 180 - 650, 500, Color.Gray);

                        this.aText.Draw(menuChoices[i], new Vector2(i * 180 - 565, 580), Color.Gray);
                    }
                }
                // The back button is given index levelsPerWorld, the value Update checks to leave
                // for LoadWorld.
                this.DrawButton(this.back, new Vector2(900, 800), 50, 50, BaseGame.levelsPerWorld,
                                ref this.choosed);
            }
        }



        public override void Draw(GameTime gameTime)
        {
            // Immediate mode draws in call order, so whatever base.Draw puts into this batch lies
            // under the level grid. BaseGame.spriteScale is applied to every position given in
            // layout units.
            spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, BaseGame.spriteScale);

            base.Draw(gameTime);

            DrawFullChoices();
            spriteBatch.End();
        }
    }
}
