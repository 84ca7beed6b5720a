/*
 * Loads shared menu art and sounds through the static menusManager, which must be assigned before
 * LoadContent runs. Draws the current world's background beneath the GUI panel. Gives subclasses
 * helpers that highlight buttons either by a selected index or by mouse hover. The mouse helpers
 * only claim currentIndex while it is -1, so the first hovered button drawn in a frame wins.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Cubicity
{
    /// <summary>
    /// This is the base class for the pause, game over, and finish level states.
    /// </summary>
    public class MenuState : DrawableGameComponent
    {
        Texture2D backgroundGUI;
        Texture2D worldbackground;


        protected DrateDex.ATexture aTexture;
        protected SpriteBatch spriteBatch;
        protected SoundEffect menuMoving;
        protected SoundEffect menuChoosing;
        public static ContentManager menusManager;
        public MenuState(Game game)
            : base(game)
        {
        }
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // ATexture receives a 1920 by 1080 virtual resolution, and button positions are given
            // in that space.
            aTexture = new DrateDex.ATexture(Game,spriteBatch, 1920f, 1080f , menusManager);
            backgroundGUI = aTexture.Load(@"Textures\GUI\ui bg");
            // The background is picked by BaseGame.CurrentWorld at load time, so a world change
            // only takes effect on the next load.
            worldbackground = aTexture.Load(@"Textures\levels\BG " + BaseGame.CurrentWorld);
            menuChoosing = menusManager.Load<SoundEffect>(@"Sounds\effects\CUB_SFX_MenuClick_005");
            menuMoving = menusManager.Load<SoundEffect>(@"Sounds\effects\CUB_SFX_MenuHover_002");
            base.LoadContent();
        }

        /// <summary>
        /// This variant selects by index, as with a gamepad, instead of by mouse. For example, a
        /// texture 200 wide with WidthDecrease 20 draws 180 wide normally and (int)(180*1.15)=207
        /// wide, in yellow, when selected.
        /// </summary>
        protected void DrawXboxButton(TextureMenuChoice menuChoice, int index,int currentIndex)
        {
            if (index == currentIndex)
            {
                aTexture.Draw(menuChoice.texture, menuChoice.position.X, menuChoice.position.Y, (int)((menuChoice.texture.Width - menuChoice.WidthDecrease) * 1.15f), (int)((menuChoice.texture.Height - menuChoice.HeightDecrease) * 1.15f), Color.Yellow);
            }
            else
            {
                aTexture.Draw(menuChoice.texture, menuChoice.position.X, menuChoice.position.Y, (menuChoice.texture.Width - menuChoice.WidthDecrease), (menuChoice.texture.Height - menuChoice.HeightDecrease), Color.White);
            }
        }

        protected void DrawButton(Texture2D texture, Vector2 position, int widthDecrease,int heightDecrease,int index, ref int currentIndex)
        {
             // The button's virtual rectangle is scaled to screen pixels before it is compared
             // with the mouse. For example, X 100, width 200 and widthScale 0.5 need a mouse X
             // strictly between 50 and 150. The hit test uses the unenlarged size.
             if (DrateDex.AMouse.Position.X > position.X * BaseGame.widthScale &&
                        DrateDex.AMouse.Position.X < (position.X + texture.Width - widthDecrease)*BaseGame.widthScale &&
                        DrateDex.AMouse.Position.Y > position.Y*BaseGame.heightScale &&
                        DrateDex.AMouse.Position.Y < (position.Y + texture.Height-heightDecrease)*BaseGame.heightScale
                        && currentIndex == -1)
             {
                 currentIndex = index;
                 aTexture.Draw(texture, position.X, position.Y, (int)((texture.Width - widthDecrease) * 1.15f), (int)((texture.Height - heightDecrease) * 1.15f), Color.Yellow);
             }
             else
             {
                 aTexture.Draw(texture, position.X, position.Y, (texture.Width - widthDecrease), (texture.Height - heightDecrease), Color.White);
             }
        }
        /// <summary>
        /// second texture means second state of the texture for changing the texture back and forth when mouse hover or not
        /// </summary>
        protected void DrawButton(Texture2D texture, Texture2D secondTex, Vector2 position, int widthDecrease, int heightDecrease, int index, ref int currentIndex)
        {
            // On hover this swaps in secondTex instead of enlarging the button. The size still
            // comes from the first texture, and the colour stays white.
            if (DrateDex.AMouse.Position.X > position.X * BaseGame.widthScale &&
                       DrateDex.AMouse.Position.X < (position.X + texture.Width - widthDecrease) * BaseGame.widthScale &&
                       DrateDex.AMouse.Position.Y > position.Y * BaseGame.heightScale &&
                       DrateDex.AMouse.Position.Y < (position.Y + texture.Height - heightDecrease) * BaseGame.heightScale
                       && currentIndex == -1)
            {
                currentIndex = index;
                aTexture.Draw(secondTex, position.X, position.Y, (texture.Width - widthDecrease), (texture.Height - heightDecrease), Color.White);
            }
            else
            {
                aTexture.Draw(texture, position.X, position.Y, (texture.Width - widthDecrease), (texture.Height - heightDecrease), Color.White);
            }
        }

  
        public override void Draw(GameTime gameTime)
        {
            // The world background is drawn first so the GUI panel sits on top of it.
            aTexture.Draw(worldbackground);
            aTexture.Draw(backgroundGUI);
            base.Draw(gameTime);
        }
    }
}
