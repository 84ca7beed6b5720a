/*
 * World-selection menu with five world buttons and a Back button; worlds beyond the unlocked count
 * are drawn gray and cannot be selected. With a controller, Update moves the selection with the
 * pad, and A opens either the main menu or a LoadLevel for the chosen world; B always goes back.
 * Without a controller, Draw resets the selection and DrawButton reports the hovered button
 * through a ref. The next Update acts on that index when the left mouse button is pressed. Leaving
 * the menu swaps this component for the next one in Game.Components.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DrateDex;
#endregion
namespace Cubicity
{
    public class LoadWorld : MenuState
    {
        #region Fields
        /// <summary>
        /// Selected index: 0 to 4 are worlds, 5 is Back, and -1 means nothing is hovered in mouse
        /// mode.
        /// </summary>
        private int choosed;
        /// <summary>
        /// Order matters here: the labels also name the textures, and Back must stay at index 5
        /// because that index is written as a literal throughout.
        /// </summary>
        private readonly String[] menuChoicesText = { "World 1", "World 2", "World 3", "World 4", "World 5", "Back" };
        private AText aText;
        /// <summary>
        /// Number of unlocked worlds, starting at 1; only indexes below it can be selected or
        /// opened.
        /// </summary>
        private int worldAchieved = 1;
        private List<TextureMenuChoice> menuChoices = new List<TextureMenuChoice>();
        #endregion

        #region Initialization
        public LoadWorld(Game game)
            : base(game)
        {
            // Integer division counts completed worlds. With achievedLevel 7 and levelsPerWorld 5,
            // (7 - 1) / 5 = 1, giving 2 unlocked worlds. Level 5 gives 4 / 5 = 0, so world 2 opens
            // only at level 6.
            worldAchieved += (BaseGame.achievedLevel - 1) / BaseGame.levelsPerWorld;
        }
        protected override void LoadContent()
        {
            base.LoadContent();
            aText = new AText(menusManager, "Text\\MenuFont", spriteBatch);
            #region Textures
            for (int i = 0; i < menuChoicesText.Length; i++)
                menuChoices.Add(new TextureMenuChoice("Textures\\GUI\\" + menuChoicesText[i], aTexture));
            menuChoices[0].position = new Vector2(35, 500);
            menuChoices[1].position = new Vector2(385, 500);
            menuChoices[2].position = new Vector2(760, 500);
            menuChoices[3].position = new Vector2(1135, 500);
            menuChoices[4].position = new Vector2(1510, 500);
            menuChoices[5].position = new Vector2(900, 800);
            #region WidthDecrease
            // These amounts are subtracted from each texture's width and height when a locked
            // world is drawn gray in Draw, and they are also handed to the button-drawing helpers.
            menuChoices[0].WidthDecrease = 50;
            menuChoices[1].WidthDecrease = 50;
            menuChoices[2].WidthDecrease = 50;
            menuChoices[3].WidthDecrease = 50;
            menuChoices[4].WidthDecrease = 50;
            menuChoices[5].WidthDecrease = 50;
            #endregion
            #region HeightDecrease
            menuChoices[0].HeightDecrease = 50;
            menuChoices[1].HeightDecrease = 50;
            menuChoices[2].HeightDecrease = 50;
            menuChoices[3].HeightDecrease = 50;
            menuChoices[4].HeightDecrease = 50;
            menuChoices[5].HeightDecrease = 50;
            #endregion
            #endregion
        }
        #endregion

        #region Update and Draw
        public override void Update(GameTime gameTime)
        {
            if (BaseGame.EnableController)
            {
                #region If Controller is connected
                if (controller.ButtonPressedFrame(Buttons.DPadRight) || controller.ButtonPressedFrame(Buttons.LeftThumbstickRight))
                {
                    ADebug.AddString("right");
                    // The selection moves right only while it is below the last unlocked world, so
                    // the modulo never wraps. At the last unlocked world the press changes
                    // nothing, though the sound still plays.
                    if (choosed < worldAchieved - 1)
                        choosed = ((choosed + 1) % worldAchieved);
                    if (BaseGame.EnableSFX)
                        menuMoving.Play();
                }
                if (controller.ButtonPressedFrame(Buttons.DPadLeft) || controller.ButtonPressedFrame(Buttons.LeftThumbstickLeft))
                {
                    // From Back, left jumps to the last unlocked world. C#'s % keeps the sign, so
                    // stepping left from 0 gives -1, which the check below wraps to the last
                    // unlocked world.
                    if (choosed == 5)
                        choosed = worldAchieved - 1;
                    else
                    {
                        choosed = (choosed - 1) % menuChoices.Count;
                        if (choosed < 0)
                            choosed = worldAchieved - 1;
                    }
                    if (BaseGame.EnableSFX)
                        menuMoving.Play();
                }
                if (controller.ButtonPressedFrame(Buttons.DPadDown) || controller.ButtonPressedFrame(Buttons.LeftThumbstickDown))
                {
                    // Down always selects Back; up only leaves Back, returning to world 0.
                    choosed = 5;
                    if (BaseGame.EnableSFX)
                        menuMoving.Play();
                }
                if (controller.ButtonPressedFrame(Buttons.DPadUp) || controller.ButtonPressedFrame(Buttons.LeftThumbstickUp))
                    if (choosed == 5)
                    {
                        choosed = 0;
                        if (BaseGame.EnableSFX)
                            menuMoving.Play();
                    }
                if (controller.ButtonPressedFrame(Buttons.A))
                {
                    if (choosed == 5)
                    {
                        MainMenuState mainMenu;
                        mainMenu = new MainMenuState(Game);
                        Game.Components.Remove(this);
                        Game.Components.Add(mainMenu);
                    }
                    else
                    {
                        LoadLevel loadLevel;
                        // Passes the unlocked-world count and the chosen world index to LoadLevel.
                        loadLevel = new LoadLevel(Game, worldAchieved, choosed);
                        Game.Components.Remove(this);
                        Game.Components.Add(loadLevel);
                    }
                    if (BaseGame.EnableSFX)
                        menuChoosing.Play();
                }
                // B returns to the main menu whatever is selected.
                if (controller.ButtonPressedFrame(Buttons.B))
                {
                    MainMenuState mainMenu;
                    mainMenu = new MainMenuState(Game);
                    Game.Components.Remove(this);
                    Game.Components.Add(mainMenu);
                    if (BaseGame.EnableSFX)
                        menuChoosing.Play();
                }
                #endregion
            }
            else
            {
                #region If Controller is disconnected
                // choosed here is the value left by the previous Draw. If no button reported a
                // hover, it stays -1 and the click is ignored.
                if (AMouse.LeftButtonFrame())
                    if (choosed != -1)
                    {
                        if (choosed == 5)
                        {
                            MainMenuState mainMenu;
                            mainMenu = new MainMenuState(Game);
                            Game.Components.Remove(this);
                            Game.Components.Add(mainMenu);
                        }
                        else
                        {
                            LoadLevel loadLevel;
                            loadLevel = new LoadLevel(Game, worldAchieved, choosed);
                            Game.Components.Remove(this);
                            Game.Components.Add(loadLevel);
                        }
                        if (BaseGame.EnableSFX)
                            menuChoosing.Play();
                    }
                #endregion
            }
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, BaseGame.spriteScale);
            #region Draw
            #region Menu Pictures
            // Called between Begin and End and before the buttons, so the buttons are drawn after
            // it.
            base.Draw(gameTime);
            #endregion

            #region Menu Choices
            if (BaseGame.EnableController)
            {
                #region If Controler Is Connected
                // The loop stops before Back, which is drawn on its own afterwards. Worlds at or
                // above worldAchieved get a gray, shrunken texture and no selection.
                for (int i = 0; i < (menuChoices.Count - 1); i++)
                    if (i < worldAchieved)
                        DrawXboxButton(menuChoices[i], i, choosed);
                    else
                        aTexture.Draw(menuChoices[i].texture, menuChoices[i].position.X, menuChoices[i].position.Y, menuChoices[i].texture.Width - menuChoices[i].WidthDecrease, menuChoices[i].texture.Height - menuChoices[i].HeightDecrease, Color.Gray);
                DrawXboxButton(menuChoices[5], 5, choosed);
                #endregion
            }
            else
            {
                #region If Controler Is Disconnected
                // Cleared every frame, so a hover only counts while DrawButton reports it in the
                // current frame.
                choosed = -1;
                for (int i = 0; i < (menuChoices.Count - 1); i++)
                    if (i < worldAchieved)
                        DrawButton(menuChoices[i].texture, menuChoices[i].position, menuChoices[i].WidthDecrease, menuChoices[i].HeightDecrease, i, ref choosed);
                    else
                        aTexture.Draw(menuChoices[i].texture, menuChoices[i].position.X, menuChoices[i].position.Y, menuChoices[i].texture.Width - menuChoices[i].WidthDecrease, menuChoices[i].texture.Height - menuChoices[i].HeightDecrease, Color.Gray);
                DrawButton(menuChoices[5].texture, menuChoices[5].position, menuChoices[5].WidthDecrease, menuChoices[5].HeightDecrease, 5, ref choosed);
                #endregion
            }
            #endregion
            #endregion
            spriteBatch.End();
        }
        #endregion
    }
}
