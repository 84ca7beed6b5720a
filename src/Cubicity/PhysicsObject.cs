#region Using Statements
using System;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DrateDex;
#endregion
namespace Cubicity
{
    #region Physics Object
    /// <summary>
    /// Base for objects backed by a Farseer body. The body holds sim units, and Position converts
    /// them to display units.
    /// </summary>
    abstract class PhysicsObject
    {
        public Body physicsBody;//The Physical Collider And Updater
        public Vector2 Origin;//The Center Of The Texture Size. Used To Draw The Texture In Its Center, In Other Words, Its Center Will Be The Origin
        #region Properties
        public Vector2 Position { get { return ConvertUnits.ToDisplayUnits(physicsBody.Position); } }//The textures position
        public Vector2 PhysicalPosition { get { return physicsBody.Position; } }
        /// <summary>
        /// Takes display units and stores them converted to sim units.
        /// </summary>
        public void SetStartingPos(Vector2 pos)
        {
            startingPos = ConvertUnits.ToSimUnits(pos);
            physicsBody.Position = startingPos;
        }
        public Rectangle Rectangle { get { return new Rectangle((int)Position.X, (int)Position.Y, texture.Width, texture.Height); } }
        #endregion

        #region Fields
        protected Rectangle rectangle = new Rectangle();
        protected Vector2 startingPos;
        protected Texture2D texture;
        #endregion

        #region Texture
        /// <summary>
        /// Set This Value To Change The Size Of The Collider And The Origin
        /// </summary>
        public Texture2D Texture
        {
            get
            {
                return texture;
            }
            set
            {
                texture = value;
                // Integer division. A 33x33 texture gives an origin of (16,16). The value must not
                // be null.
                Origin = new Vector2(texture.Width / 2, texture.Height / 2);
                rectangle.Width = texture.Width;
                rectangle.Height = texture.Height;
            }
        }
        #endregion

        #region Xna Methods
        public abstract void Update(float timeDelta);
        #endregion
    }
    #endregion
}
