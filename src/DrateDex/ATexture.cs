/*
 * Holds two drawing helpers. FPS is a game component that counts Draw calls and, once per second
 * of game time in Update, publishes the count as FrameRate and writes it into the window title.
 * ATexture wraps a ContentManager and a SpriteBatch: Load fetches textures, and the Draw and
 * PhysicsDraw overloads fill in defaults and forward to SpriteBatch.Draw, so they must be called
 * between Begin and End on the current batch. The PhysicsDraw overloads place a sprite at a
 * Farseer body's position converted to display units and rotate it by the body's angle.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DrateDex
{
    public class FPS : DrawableGameComponent
    {
        public FPS(Microsoft.Xna.Framework.Game Game)
            : base(Game)
        {
        }

        /// <summary>
        /// Game time gathered since the last published count; frames are counted in Draw and read
        /// in Update.
        /// </summary>
        TimeSpan elapsedTime = TimeSpan.Zero;
        int frameCounter = 0;
        int frameRate = 0;

        public int FrameRate { get { return frameRate; } }

        public override void Update(GameTime gameTime)
        {
            // Subtracting one second rather than zeroing keeps the remainder: 1.02 s elapsed
            // leaves 0.02 s toward the next count. Only frames actually drawn in that window are
            // counted.
            if ((elapsedTime += gameTime.ElapsedGameTime) > TimeSpan.FromSeconds(1))
            {
                elapsedTime -= TimeSpan.FromSeconds(1);
                frameRate = frameCounter;
                frameCounter = 0;
                Game.Window.Title = "" + frameRate;
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            frameCounter++;

            base.Draw(gameTime);
        }
    }

    public class ATexture
    {
        private ContentManager content;
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Stored from the constructor and only handed out through TargetResolution; nothing in
        /// this class scales by it.
        /// </summary>
        Vector2 targetResolution;
        public Vector2 TargetResolution
        {
            get
            {
                return targetResolution;
            }
        }

        public ATexture(Game game, SpriteBatch spriteBatch, float wantedWidth, float wantedHeight, ContentManager content)
        {
            this.content = content;
            this.spriteBatch = spriteBatch;
            targetResolution = new Vector2(wantedWidth, wantedHeight);
        }

        /// <summary>
        /// Swaps the batch used by every later Draw call; the content manager stays the same.
        /// </summary>
        public void SetSpriteBatch(SpriteBatch spriteBatch)
        {
            this.spriteBatch = spriteBatch;
        }
        public SpriteBatch GetSpriteBatch()
        {
            return spriteBatch;
        }
        public Texture2D Load(string texturePath)                                                                                       //loads and returns the texture at the specified location
        {
          
                return content.Load<Texture2D>(texturePath);
       }

        /// <summary>
        /// The short overloads chain downward: position defaults to (0,0), colour to white, and
        /// size to the texture's own size, ending in the destination-rectangle Draw.
        /// </summary>
        public void Draw(Texture2D texture)                                                                                                 //draws specified texture at the axis (0,0)
        {
            Draw(texture, 0, 0);
        }

        public void Draw(Texture2D texture, float x, float y)                                                                               //draws specified texture at the specified position
        {
            Draw(texture, x, y, Color.White);
        }

        public void Draw(Texture2D texture, float x, float y, int width, int height)                                                        //draw a specified texture at a specified position of specific dimentions
        {
            Draw(texture, x, y, width, height, Color.White);
        }

        public void Draw(Texture2D texture, float x, float y, Color color)
        {
            Draw(texture, x, y, texture.Width, texture.Height, color);
        }
        public void Draw(Texture2D texture, float x, float y, int width, int height, Color color)                                                            ////takes a color parameter which can be used, when drawing for example a health bar which changes color depending on the health left
        {
            // The int casts truncate positions to whole pixels, so an x of 10.9 draws at 10.
            spriteBatch.Draw(texture, new Rectangle((int)x, (int)y, width, height), null, color);

        }

        public void Draw(Texture2D texture, float x, float y, int width, int height, int sourceX, int sourceY, int sourceWidth, int sourceHeight, Color color)    //works much like the previous function, but takes a chunk of the specified texture instead of the whole thing
        {
            // Passes layer 1.0 with no rotation or effects; the source rectangle picks the part of
            // the texture that is stretched into width by height.
            Draw(texture, (int)x, (int)y, width, height, new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight), color,1.0f);
        }

        /// <summary>
        /// A null source uses the whole texture; with a zero origin, rotation turns the sprite
        /// around its top-left corner.
        /// </summary>
        public void Draw(Texture2D texture, float x, float y, int width, int height, Rectangle? source, Color color, SpriteEffects spriteEffect, float layer, float rotation)
        {
            spriteBatch.Draw(texture, new Rectangle((int)x, (int)y, width, height), source, color, rotation, Vector2.Zero, spriteEffect, layer);
        }

        /// <summary>
        /// Origin is given in texture pixels and is both the rotation pivot and the point placed at
        /// (x, y).
        /// </summary>
        public void Draw(Texture2D texture, float x, float y, int width, int height, Rectangle? source, Color color, Vector2 origin, SpriteEffects spriteEffect, float layer, float rotation)
        {
            spriteBatch.Draw(texture, new Rectangle((int)x, (int)y, width, height), source, color, rotation, origin, spriteEffect, layer);

        }

        public void Draw(Texture2D texture, float x, float y, int width, int height, Rectangle? source, Color color, float layer)
        {
            spriteBatch.Draw(texture, new Rectangle((int)x, (int)y, width, height), source, color, 0.0f, Vector2.Zero, SpriteEffects.None, layer);
        }

        /// <summary>
        /// Always uses the whole texture as source, so a width or height other than the texture's
        /// stretches it.
        /// </summary>
        public void Draw(Texture2D texture, float x, float y, int width, int height, Color color, Vector2 origin, float rotation, float layer)
        {
            spriteBatch.Draw(texture, new Rectangle((int)x, (int)y, width, height), new Rectangle(0, 0, texture.Width, texture.Height), color, rotation, origin, SpriteEffects.None, layer);
        }

        /// <summary>
        /// LeftCorner pins the texture's top-left at (x, y); any other state centres it there using
        /// integer halves, so a 33-pixel width gives an origin of 16. Size comes from the uniform
        /// scale, not a target width and height.
        /// </summary>
        public void Draw(Texture2D texture, float x, float y, Color color, OriginStates originState, float rotation, float scale, float layer)
        {
            if (originState == OriginStates.LeftCorner)
                spriteBatch.Draw(texture, new Vector2(x, y), new Rectangle(0, 0, texture.Width, texture.Height), color, rotation, new Vector2(0, 0), scale, SpriteEffects.None, layer);
            else
                spriteBatch.Draw(texture, new Vector2(x, y), new Rectangle(0, 0, texture.Width, texture.Height), color, rotation, new Vector2(texture.Width / 2, texture.Height / 2), scale, SpriteEffects.None, layer);
        }

        /// <summary>
        /// Centres the texture on the body by using half its size as the origin, drawn on layer 0.
        /// </summary>
        public void PhysicsDraw(Texture2D texture, FarseerPhysics.Dynamics.Body body)                                                      //allows for drawing about between farseer unit and XNA unit, conversion for X,Y cordinates,texture size etc
        {
            Vector2 origin = new Vector2(texture.Width / 2, texture.Height / 2);
            PhysicsDraw(texture, body, ref origin);

        }

        public void PhysicsDraw(Texture2D texture, FarseerPhysics.Dynamics.Body body, ref Vector2 origin)                                  //acts like above function, but gives option to change drawing offset using origin
        {
            PhysicsDraw(texture, body, ref origin, 0);
        }


        /// <summary>
        /// The body position is converted from simulation units to pixels and truncated; the
        /// texture keeps its own size and turns with body.Rotation around origin.
        /// </summary>
        public void PhysicsDraw(Texture2D texture, FarseerPhysics.Dynamics.Body body, ref Vector2 origin, float layer)
        {
            spriteBatch.Draw(texture, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y), texture.Width, texture.Height), new Rectangle(0, 0, texture.Width, texture.Height), Color.White, body.Rotation, origin, SpriteEffects.None, layer);
        }

        public void PhysicsDraw(Texture2D texture, FarseerPhysics.Dynamics.Body body, ref Vector2 origin, float layer, SpriteEffects spriteEffect)
        {
            spriteBatch.Draw(texture, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y), texture.Width, texture.Height), new Rectangle(0, 0, texture.Width, texture.Height), Color.White, body.Rotation, origin, spriteEffect, layer);
        }
        /// <summary>
        /// offsetFromBody is added in pixels after the conversion, each part truncated separately,
        /// so it shifts the sprite without any unit conversion.
        /// </summary>
        public void PhysicsDraw(Texture2D texture, FarseerPhysics.Dynamics.Body body, ref Vector2 origin, float layer, SpriteEffects spriteEffect, Vector2 offsetFromBody)
        {
            spriteBatch.Draw(texture, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X) + (int)offsetFromBody.X, (int)ConvertUnits.ToDisplayUnits(body.Position.Y) + (int)offsetFromBody.Y, texture.Width, texture.Height), new Rectangle(0, 0, texture.Width, texture.Height), Color.White, body.Rotation, origin, spriteEffect, layer);
        }
        
        public void PhysicsDraw(Texture2D texture, FarseerPhysics.Dynamics.Body body, ref Vector2 origin, float layer, Color color)
        {
            spriteBatch.Draw(texture, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y), texture.Width, texture.Height), new Rectangle(0, 0, texture.Width, texture.Height), color, body.Rotation, origin, SpriteEffects.None, layer);
        }


        /// <summary>
        /// The source rectangle is (0,0,width,height), so this overload and the next crop the
        /// texture's top-left corner instead of scaling it: a 64x64 texture drawn at 32x32 shows
        /// only its top-left quarter, centred on the body.
        /// </summary>
        public void PhysicsDraw(Texture2D texture, FarseerPhysics.Dynamics.Body body, int width, int height)
        {
            spriteBatch.Draw(texture, new Rectangle((int)ConvertUnits.ToDisplayUnits(body.Position.X), (int)ConvertUnits.ToDisplayUnits(body.Position.Y), width, height), new Rectangle(0, 0, width, height), Color.White, body.Rotation, new Vector2(width / 2, height / 2), SpriteEffects.None, 0);
        }

        public void PhysicsDraw(Texture2D texture, FarseerPhysics.Dynamics.Body body, int width, int height, float layer)
        {
            int xCord = (int)ConvertUnits.ToDisplayUnits(body.Position.X);
            int yCord = (int)ConvertUnits.ToDisplayUnits(body.Position.Y);

            spriteBatch.Draw(texture, new Rectangle(xCord, yCord, width, height), new Rectangle(0, 0, width, height), Color.White, body.Rotation, new Vector2(width / 2, height / 2), SpriteEffects.None, layer);
        }
      
        /// <summary>
        /// Unlike the two above, the source is null, so the whole texture is squeezed into width by
        /// height; origin is still in texture pixels.
        /// </summary>
        public void PhysicsDraw(Texture2D texture, FarseerPhysics.Dynamics.Body body, int width, int height, float layer, Vector2 origin)
        {
            int xCord = (int)ConvertUnits.ToDisplayUnits(body.Position.X);
            int yCord = (int)ConvertUnits.ToDisplayUnits(body.Position.Y);

            spriteBatch.Draw(texture, new Rectangle(xCord, yCord, width, height), null, Color.White, body.Rotation, origin, SpriteEffects.None, layer);

        }

      

        /// <summary>
        /// Takes the same path as the origin overload with a layer, centring the texture on the
        /// body.
        /// </summary>
        public void PhysicsDraw(Texture2D texture, FarseerPhysics.Dynamics.Body body, float layer)
        {
            Vector2 origin = new Vector2(texture.Width / 2, texture.Height / 2);

            PhysicsDraw(texture, body, ref origin, layer);

        }
    }
}
