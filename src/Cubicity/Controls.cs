/*
 * Shows a static help screen of controls, with one layout for keyboard and mouse and another for a
 * controller, picked by BaseGame.EnableController. Update closes the screen and re-adds the screen
 * that opened it, on B/A with a controller, or on Escape or a click on the back button otherwise.
 * Draw sets mouseOverBack from the back button hover test, and the next Update reads it. All
 * positions are in 1920x1080 layout units, scaled by BaseGame.spriteScale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using DrateDex;
using Microsoft.Xna.Framework.Storage;

namespace Cubicity
{
    class Controls:MenuState
    {
        /// <summary>
        /// Reset by every Draw and set only while DrawButton reports a hover, so a click counts
        /// only over the back button as drawn in the previous frame.
        /// </summary>
        bool mouseOverBack = false;
        AText aText;
        /// <summary>
        /// Re-added to Game.Components on close unless it is already there, so the previous screen
        /// is never added twice.
        /// </summary>
        GameComponent gameComponentToBackTo;

        Texture2D key,
                    mouse,
                    xboxController,
                    line,
                    arrowDown,
                    back,
                    controlsTex;
        public Controls(Game game,GameComponent gameComponentToBackTo)
            : base(game)
        {
            this.gameComponentToBackTo = gameComponentToBackTo;
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            aText = new AText(menusManager, "Text\\MenuFont", spriteBatch);

            key = menusManager.Load<Texture2D>("Textures\\GUI\\key");

            mouse = menusManager.Load<Texture2D>("Textures\\GUI\\mouse");

            xboxController = menusManager.Load<Texture2D>("Textures\\GUI\\controller");

            line = menusManager.Load<Texture2D>("Textures\\GUI\\line");

            arrowDown = menusManager.Load<Texture2D>("Textures\\GUI\\arrow-down");

            back = menusManager.Load<Texture2D>("Textures\\GUI\\back");

            controlsTex = menusManager.Load<Texture2D>("Textures\\GUI\\controls");
        }
        public override void Update(GameTime gameTime)
        {
            // With a controller, only B or A can close the screen; the keyboard and mouse branch
            // is not checked at all.
            if (BaseGame.EnableController)
            {
                if (controller.ButtonPressedFrame(Buttons.B)||controller.ButtonPressedFrame(Buttons.A)==true)
                {
                    Game.Components.Remove(this);
                    //add game component that was used
                    if (Game.Components.Contains(gameComponentToBackTo)==false)
                        Game.Components.Add(gameComponentToBackTo);
                    if(BaseGame.EnableSFX)
                        menuChoosing.Play();
                }
            }
            //  if player press an escape, or mouse left click is over back button then back to options screen
            else if (AKeyboard.KeyPressedFrame(Keys.Escape) || AMouse.LeftButtonFrame() && mouseOverBack == true)
            {
                Game.Components.Remove(this);
                //add game component that was used
                if (Game.Components.Contains(gameComponentToBackTo)==false)
                    Game.Components.Add(gameComponentToBackTo);
                if (BaseGame.EnableSFX)
                    menuChoosing.Play();
            }
            base.Update(gameTime);
        }
        /// <summary>
        /// Draws a key image and centers the label on the point 55,35 inside it by subtracting half
        /// of the measured text size. For example, a 40x30 label is drawn at position plus 35,20.
        /// </summary>
        private void DrawKey(Vector2 position, string character)
        {
            aTexture.Draw(key, position.X, position.Y);
            aText.Draw(character, position + new Vector2(55, 35) - aText.Font.MeasureString(character) / 2, Color.Black);
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null,null, BaseGame.spriteScale);

            // The base drawing is skipped when the screen to return to is a PauseMenu.
            if(!(gameComponentToBackTo is PauseMenu))
                base.Draw(gameTime);
            mouseOverBack = false;
            int Hover=-1;
            aTexture.Draw(controlsTex, 865, 125, Color.White, OriginStates.LeftCorner,0.05f, 0.75f,1);
            // do back button
            if (!BaseGame.EnableController)
            {
                DrawButton(back, new Vector2(900, 940), 50, 50,0, ref Hover);
                if (Hover != -1)
                {
                    mouseOverBack = true;
                }
            }
            // Keyboard and mouse layout: movement keys on the left, the restart key in the middle,
            // and the mouse with labelled pointer lines on the right.
            if (!BaseGame.EnableController)
            {
                // xShift and yShift move the whole left-hand key group together; xShift2 and
                // yShift2 below do the same for the mouse group.
                int xShift = 75;
                int yShift = 25;
                DrawKey(new Vector2(275 + xShift, 400 + yShift), " <");
                DrawKey(new Vector2(425 + xShift, 400 + yShift), " >");

                aText.Draw("or", new Vector2(380+xShift, 540+yShift), Color.White);

                DrawKey(new Vector2(275 + xShift, 600 + yShift), "A");
                DrawKey(new Vector2(425 + xShift, 600 + yShift), "D");

                aText.Draw("Moving", new Vector2(315 + xShift, 750 + yShift), Color.White);
                DrawKey(new Vector2(750 + xShift, 600 + yShift), "R");

                aText.Draw("Restart level", new Vector2(700+xShift, 750+yShift), Color.White);

                int xShift2 = -100;
                int yShift2 = 75;
                aTexture.Draw(mouse, 1250+xShift2, 500+yShift2);
                aTexture.Draw(line, 1180+xShift2, 475+yShift2, Color.White,  OriginStates.LeftCorner,-0.9f, 0.75f,1);
                aText.Draw("  Use weapon or\nstop casting magnet", new Vector2(800+xShift2, 375+yShift2), Color.White);

                aTexture.Draw(line, 1378+xShift2, 400+yShift2, Color.White, OriginStates.LeftCorner,0f, 0.8f,1);
                aText.Draw("Change Weapons", new Vector2(1240+xShift2, 350+yShift2), Color.White);

                aTexture.Draw(line, 1540+xShift2, 475+yShift2, Color.White, OriginStates.LeftCorner,+0.9f, 0.75f,1);
                aText.Draw("Drop object", new Vector2(1520+xShift2, 425+yShift2), Color.White);
                aTexture.Draw(line, 1610+xShift2, 475+yShift2, Color.White, OriginStates.LeftCorner,0f,0.75f,1);
                aTexture.Draw(line, 1700+xShift2, 475+yShift2, Color.White, OriginStates.LeftCorner,-0.5f, 0.75f,1);

                DrawKey(new Vector2(1550+xShift2, 550+yShift2), "S");
                // The key is drawn with an empty label so that the arrow image drawn next, 35
                // units right and 5 down, serves as its symbol.
                DrawKey(new Vector2(1700+xShift2, 550+yShift2),"");
                aTexture.Draw(arrowDown, 1735+xShift2, 555+yShift2, 50,50);

                // Number keys 1 to 4 form a two-by-two grid above the "Change Weapons" line,
                // spaced 130 across and 75 down.
                DrawKey(new Vector2(1260 + xShift2, 150+yShift2) , "1");
                DrawKey(new Vector2(1390 + xShift2, 150+yShift2) , "2");
                DrawKey(new Vector2(1260 + xShift2, 225+yShift2) , "3");
                DrawKey(new Vector2(1390 + xShift2, 225+yShift2), "4");
            }
            else
            {
                // Controller layout: xShift moves the controller image and every label and line
                // together, so they stay lined up.
                int xShift = -50;
                aTexture.Draw(xboxController, 650+xShift, 350);

                aText.Draw("Moving", new Vector2(450+xShift, 550), Color.White);
                aTexture.Draw(line, 575+xShift, 600, Color.White, OriginStates.LeftCorner,-1.5f, 1, 1);

                aText.Draw("Aiming", new Vector2(1450+xShift, 625), Color.White);
                aTexture.Draw(line, 1420+xShift, 650, Color.White, OriginStates.LeftCorner,1.4f, 1.5f, 1);

                aText.Draw("  Use Weapon or\nstop casting magnet", new Vector2(1400+xShift, 170), Color.White);
                aTexture.Draw(line, 1380+xShift, 240, Color.White, OriginStates.LeftCorner,0.9f, 1, 1);

                aText.Draw("Drop Object", new Vector2(510+xShift, 190), Color.White);
                aTexture.Draw(line, 650+xShift, 240, Color.White, OriginStates.LeftCorner,- 0.9f, 1, 1);

                aText.Draw("Change Weapon", new Vector2(350+xShift, 375), Color.White);
                aTexture.Draw(line, 570+xShift, 425, Color.White, OriginStates.LeftCorner,- 1.5f, 1, 1);

                aText.Draw("Change selected Object", new Vector2(1350+xShift, 350), Color.White);
                aTexture.Draw(line, 1500+xShift, 405, Color.White, OriginStates.LeftCorner,1.4f, 1, 1);
            }
            spriteBatch.End();
        }
    }
}
