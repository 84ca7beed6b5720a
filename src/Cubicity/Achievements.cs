/*
 * Shows a scrollable list of achievements and records which ones the player has earned. Earned
 * flags live in a static array that gameplay code sets through YouGotAchievement, which also
 * writes the save file asynchronously through XNA storage. Each frame, Update moves a scroll bar
 * with mouse drag or thumbsticks and closes the screen on Escape, B/A or a click on the back
 * button. Draw then draws the titles and descriptions offset by that bar, clipped to the window by
 * a scissor rectangle. Update relies on mouseOverBack, which the previous Draw sets, so a back
 * click acts one frame after the hover is detected.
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
using System.IO;
using Microsoft.Xna.Framework.Storage;
using DrateDex;

namespace Cubicity
{
    public class Achievements : MenuState
    {
        /// <summary>
        /// Each value's int is the index into gotAchievements, achievementsTitle and
        /// achievementsDescribtion, so all three must keep this order; there are 20 values, 0 to
        /// 19.
        /// </summary>
        public enum AchievementsType:int
        {
            NoHolding,
            MagnetCaster,
            Bored ,
            Level4NoHolding,
            GetStuck,
            ObjectsHolder,
            NewWeapon,
            PortalAllowed1,
            NoMagnetUsed,
            SupportIndieDeveloper,
            CompanyLogo,
            FlyingCube,
            PortalAllowed1Again,
            UnOfficialWin,//=13
            ObjectsMerger,
            LowHealth,
            EvilScientistPortrait,
            Magnetiser,
            Egypt,
            AllOfThem
        };
        
        /// <summary>
        /// One title per AchievementsType value, in enum order; Draw shows it in ForestGreen once
        /// earned and in Gray otherwise.
        /// </summary>
        static string[] achievementsTitle = {
                                            "No holding",
                                            "Magnet Caster",
                                            "Bored",
                                            "Level 4 don't hold object",
                                            "Get Stuck",
                                            "Objects holder",
                                            "New Weapon",
                                            "Only 1 portal allowed",
                                            "Don't use magnet",
                                            "Support indie developer",
                                            "(B +C) logo",
                                            "Make flying cubes",
                                            "Only 1 portal allowed again",
                                            "Unoffical win",
                                            "Objects merger",
                                            "Low health",
                                            "Evil scientist",
                                            "Objects magnetiser!",
                                            "Visit foreign country",
                                            "Got them all"};
        /// <summary>
        /// Entry 12 is built from two joined literals, so the array still holds 20 entries; entry
        /// 13 is overwritten in LoadContent when the controller is enabled.
        /// </summary>
        static string[] achievementsDescribtion={"Win level without holding object",
                                                "Cast magnet 25 times in one level",
                                                "Let seamus get bored",
                                                "Win level 4, in world 1, without holding object",
                                                "Get stuck",
                                                "Hold 8 objects at the same time",
                                                "Get new weapon",
                                                "Beat level 3, In world 2, by casting only 1 portal",
                                                "Win level without casting magnet",
                                                "Support poor indie developer and get the full game",
                                                "Find our logo",
                                                "Let the cubes fly!",
                                                "Beat level 10, In world 3, " +
                                                "By casting only 1 portal",
                                                "Beat level 2, In world 4 unofficially (w )",
                                                  "Merge 11 objects",
                                                  "Get low health but don't die",
                                                  "Find scientist portrait",
                                                  "Change 6 cubes into magnetic cube",
                                                  "Visit Egypt",
                                                  "Get all achievements!"};
        /// <summary>
        /// Static, so every instance and all gameplay code share the same flags; the length 20
        /// matches the enum, and SaveAchievement writes these values in index order.
        /// </summary>
        public static bool[] gotAchievements = new bool[20];

        /// <summary>
        /// The screen that opened this one; it is added back to Game.Components when this screen
        /// closes.
        /// </summary>
        GameComponent gameComponentToBackTo;
        AText aText;
        Matrix spriteScale;
        Texture2D window,
                achievement,
                awards;
        ITexture bar;
        /// <summary>
        /// Set when the left button is held inside the bar, and cleared as soon as the button is
        /// released, so dragging continues even if the cursor leaves the bar.
        /// </summary>
        bool barIsHolded;
        /// <summary>
        /// Written by Draw after the back button hover test and read by the next Update, so a click
        /// is only acted on once a Draw has run.
        /// </summary>
        bool mouseOverBack = false;

        Texture2D back;

        /// <summary>
        /// Ratio of the real viewport to the 1920x1080 layout, used to turn layout coordinates into
        /// screen pixels for the mouse test and the scissor rectangle.
        /// </summary>
        float widthScale;
        float heightScale;

        public static string[] AchievementsTitles { get { return achievementsTitle; } }
        public Achievements(Game game,GameComponent gameComponentToBackTo)
            : base(game)
        {
            this.gameComponentToBackTo = gameComponentToBackTo;
        }
        protected override void LoadContent()
        {
            base.LoadContent();
            aText = new AText(Game.Content, "Text\\MenuFont", spriteBatch);
            // width and height scale
            widthScale = GraphicsDevice.Viewport.Width / 1920f;
            heightScale = GraphicsDevice.Viewport.Height / 1080f;

            spriteScale = Matrix.CreateScale(widthScale, heightScale, 1);

            window = menusManager.Load<Texture2D>(@"Textures\gui\achievementsWindow");//900,950
            achievement = menusManager.Load<Texture2D>(@"Textures\gui\achievements");

            awards = menusManager.Load<Texture2D>(@"Textures\gui\awards");

            // The bar's Y position is the scroll state for the list; Update keeps it between 300
            // and 700, and Draw turns it into the text offset.
            bar = new ITexture(spriteBatch, menusManager);
            bar.Load(@"Textures\gui\bar");
            bar.Height = 150;
            bar.position = new Vector2(1463, 300);
            back = menusManager.Load<Texture2D>(@"Textures\GUI\back");

            // The array is static, so this replacement stays in place for any later instance as
            // well.
            if (BaseGame.EnableController == true)
            {
                achievementsDescribtion[(int)AchievementsType.UnOfficialWin] = "In world 4 unofficially (B )";
            }
        }
        public override void Update(GameTime gameTime)
        {
            // The mouse is in screen pixels, while the bar is in layout coordinates, so the bar's
            // edges are scaled before comparing. For example, at scale 0.667 the bar's left edge
            // 1463 becomes about 975 pixels.
            if (AMouse.Position.X > bar.position.X * widthScale && AMouse.Position.X < (bar.position.X + bar.Width) * widthScale &&
                AMouse.Position.Y > bar.position.Y * heightScale && AMouse.Position.Y < (bar.position.Y + bar.Height) * heightScale &&
                AMouse.LeftButtonPressed() == true)
            {
                barIsHolded = true;
            }

            // Releasing the button ends the drag.
            if (AMouse.LeftButtonPressed() == false)
                barIsHolded = false;
            if (barIsHolded == true)
            {
                // The bar follows the mouse's vertical movement since the last frame, then is
                // clamped back into 300..700.
                bar.position.Y += AMouse.Position.Y - AMouse.LastPosition.Y;
                bar.position.Y = MathHelper.Clamp(bar.position.Y, 300, 700);
            }
            if (BaseGame.EnableController)
            {
                // Either button closes the screen. This screen is removed first, then the previous
                // screen is added only if it is not already a component, so it is never added
                // twice.
                if (controller.ButtonPressedFrame(Buttons.B) || controller.ButtonPressedFrame(Buttons.A) == true)
                {
                    Game.Components.Remove(this);
                    //add game component that was used
                    if (Game.Components.Contains(gameComponentToBackTo) == false)
                        Game.Components.Add(gameComponentToBackTo);
                    if (BaseGame.EnableSFX)
                        menuChoosing.Play();
                }
                // Only the first of the four pads with a nonzero stick Y scrolls; the right stick
                // is checked before the left one, and break stops the loop after one move per
                // frame.
                for (int i = 0; i < 4; i++)
                {
                    if (controller.RightStick(i).Y != 0)
                    {
                        // Y is subtracted because the stick reports up as positive, while screen Y
                        // grows downward, so pushing up scrolls toward the top.
                        bar.position.Y -= controller.RightStick(i).Y;
                        bar.position.Y = MathHelper.Clamp(bar.position.Y, 300, 700);
                        break;
                    }
                    else if (controller.LeftStick(i).Y != 0)
                    {
                        bar.position.Y -= controller.LeftStick(i).Y;
                        bar.position.Y = MathHelper.Clamp(bar.position.Y, 300, 700);
                        break;
                    }
                }
            }
            //  if player press an escape, or mouse left click is over back button then back to options screen
            else if (AKeyboard.KeyPressedFrame(Keys.Escape) || AMouse.LeftButtonFrame() && mouseOverBack == true)
            {
                Game.Components.Remove(this);
                //add game component that was used
                if (Game.Components.Contains(gameComponentToBackTo) == false)
                    Game.Components.Add(gameComponentToBackTo);
                if (BaseGame.EnableSFX)
                    menuChoosing.Play();
            }
            base.Update(gameTime); 
        }
        /// <summary>
        /// Sets the flag for this achievement, saves the whole progress file, and then passes the
        /// achievement on to BaseGame.achievementsManager.
        /// </summary>
        static public void YouGotAchievement(AchievementsType currentAchievement)
        {
            gotAchievements[(int)currentAchievement] = true;
            SaveAchievement();
            //  add total "got achievements"
            BaseGame.achievementsManager.AddOne(currentAchievement);
        }
        /// <summary>
        /// Writes the save file: the achieved level on one line, then one line per option, then one
        /// true/false line per achievement in enum order. Only exceptions thrown while the save is
        /// being started are dropped by the empty catch, so the game keeps running.
        /// </summary>
        private static void SaveAchievement()
        {
            try
            {
                // With no known device, or one that has been disconnected, a storage device
                // selector is shown first, and the write happens in its callback only if a device
                // was chosen.
                if (BaseGame.device == null||BaseGame.device.IsConnected==false)
                {
                    StorageDevice.BeginShowSelector(
                        (result) =>
                        {
                            BaseGame.device = StorageDevice.EndShowSelector(result);
                            if (BaseGame.device != null)
                            {
                                BaseGame.device.BeginOpenContainer("data", (s) =>
                                {
                                    //opening storage device
                                    using (StorageContainer container = BaseGame.device.EndOpenContainer(s))
                                    {
                                        // The file is opened once just to truncate it to zero
                                        // length, so a shorter new save leaves no leftover bytes
                                        // from the old one.
                                        using (Stream stream = container.OpenFile("data.BAC", FileMode.OpenOrCreate))
                                        {
                                            stream.SetLength(0);
                                        }
                                        //openning file
                                        using (StreamWriter writer = new StreamWriter(container.OpenFile("data.BAC", FileMode.OpenOrCreate)))
                                        {
                                            //  write level achieved
                                            writer.WriteLine(BaseGame.achievedLevel);
                                            //  write options
                                            for (int i = 0; i < BaseGame.options.Length; i++)
                                                writer.WriteLine(BaseGame.options[i]);
                                            //  write what achievements have achieved
                                            for (int i = 0; i < gotAchievements.Length; i++)
                                                writer.WriteLine(gotAchievements[i]);
                                        }
                                    }
                                }, null);
                            }
                        }, null);
                }
                else
                    BaseGame.device.BeginOpenContainer("data", (s) =>
                    {
                        //opening storage device
                        using (StorageContainer container = BaseGame.device.EndOpenContainer(s))
                        {
                            // Same truncate-then-write steps as the selector branch, started at
                            // once because a connected device is already known.
                            using (Stream stream = container.OpenFile("data.BAC", FileMode.OpenOrCreate))
                            {
                                stream.SetLength(0);
                            }
                            //openning file
                            using (StreamWriter writer = new StreamWriter(container.OpenFile("data.BAC", FileMode.OpenOrCreate)))
                            {
                                //  write level achieved
                                writer.WriteLine(BaseGame.achievedLevel);
                                //  write options
                                for (int i = 0; i < BaseGame.options.Length; i++)
                                    writer.WriteLine(BaseGame.options[i]);
                                //  write what achievements have achieved
                                for (int i = 0; i < gotAchievements.Length; i++)
                                    writer.WriteLine(gotAchievements[i]);
                            }
                        }
                    }, null);
            }
            catch
            {
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Immediate mode sends each draw at once, which lets the rasterizer state change below
            // apply only to the list text; BaseGame.spriteScale maps layout coordinates to the
            // screen.
            spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null,null, BaseGame.spriteScale);

            // The base drawing is skipped when this screen was opened from a PauseMenu.
            if (!(gameComponentToBackTo is PauseMenu))
                base.Draw(gameTime);

            // Cleared every frame, and set again only while DrawButton reports a hover through
            // Hover, which starts at -1.
            mouseOverBack = false;
            int Hover=-1;
            if (!BaseGame.EnableController)
            {
                DrawButton(back, new Vector2(920, 940), 50, 50,0, ref Hover);
                if (Hover != -1)
                {
                    mouseOverBack = true;
                }
            }
            // The window keeps its texture width but is stretched or cut to 700 layout pixels
            // high.
            spriteBatch.Draw(window, new Rectangle(590, 225, window.Width, 700),Color.White);

            //  internal bounds will represent a texture to draw using scissors test
            //              remember: values should be scaled
            spriteBatch.GraphicsDevice.ScissorRectangle = new Rectangle((int)(625 * widthScale),
                (int)(255 * heightScale), (int)(window.Width * widthScale), (int)(635 * heightScale));
            //  keep back old raster state
            RasterizerState oldRaster = spriteBatch.GraphicsDevice.RasterizerState;
            //  create a raster state to let hardware use scissors test
            RasterizerState raster = new RasterizerState();
            // The scissor rectangle is in screen pixels and does not go through the sprite matrix,
            // so it is scaled by hand; it keeps text between layout Y 255 and 890.
            raster.ScissorTestEnable = true;
            // assign that raster state
            spriteBatch.GraphicsDevice.RasterizerState = raster;
            // Each achievement takes a 100-unit row, and the bar's travel of 400 times 3.4 scrolls
            // the list by 1360. At bar Y 300, the first title sits at 1285 - 1020 = 265. At bar Y
            // 700, the last title (i = 19) sits at 1285 + 1900 - 2380 = 805, and its description
            // at 855, both still inside the clip.
            for (int i = 0; i < achievementsTitle.Length; i++)
            {
                //  draw title of achievement
                aText.Draw(achievementsTitle[i], new Vector2(660, 1285 + i * 100 - bar.position.Y * 3.4f),
                    gotAchievements[i] == true ? Color.ForestGreen : Color.Gray);
                //  draw it's achievement
                aText.Draw(achievementsDescribtion[i], new Vector2(660, 1335 + i * 100 - bar.position.Y * 3.4f),
                    gotAchievements[i] == true ? Color.ForestGreen : Color.Gray,0,Vector2.Zero,new Vector2(.5f,.5f));
            }
            //  restore raster
            spriteBatch.GraphicsDevice.RasterizerState = oldRaster;
            // Drawn after the raster state is restored, so the bar and header are not clipped.
            bar.Draw();
            aTexture.Draw(achievement, 850, 125, 300, 75,Color.White, Vector2.Zero, 0.06f, 1);
            spriteBatch.End();
        }
    }
}
