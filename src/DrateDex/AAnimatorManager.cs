using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DrateDex
{ 
    /// <summary>
    /// use for storing different animations in one place and different instances. it's easier to use and you can add and remove animations
    /// because you don't need to declare AnimateTexture for each animation an then check the state of them
    /// </summary>
    public class AAnimatorManager
    {
        /// <summary>
        /// Animations and AnimationsNames are parallel lists, matched by index. Every add and
        /// remove must touch both in the same order.
        /// </summary>
        ATexture textures;
        List<AAnimateTexture> Animations = new List<AAnimateTexture>();
        List<string> AnimationsNames = new List<string>();

        public AAnimatorManager(ATexture textures)
        {
            this.textures = textures;
        }

        /// <summary>
        /// add an animation to the list
        /// </summary>
        public void AddAnimation(int rowNumber, int columnsNumber, string animationName, string path)
        {
            // Defaults: Continue, Active and OnDeactivateRemove are all false, so a new animation
            // does not play until ActiveAnimation is called.
            AddAnimation(rowNumber, columnsNumber, 0.04f, animationName, path);
        }
        /// <summary>
        /// add an animation to the list
        /// </summary>
        public void AddAnimation(int rowNumber, int columnsNumber, float Speed, string animationName, string path)
        {
            AddAnimation(rowNumber, columnsNumber, Speed, animationName, path, false);
        }
        /// <summary>
        /// add an animation to the list
        /// </summary>
        public void AddAnimation(int rowNumber, int columnsNumber, float Speed, string animationName, string path, bool Continue)
        {
            AddAnimation(rowNumber, columnsNumber, Speed, animationName, path, Continue, false, false);
        }
        /// <summary>
        /// add an animation to the list
        /// </summary>
        public void AddAnimation(int rowNumber, int columnsNumber, float Speed, string animationName, string path, bool Continue, bool OnDeactivateRemove)
        {
            AddAnimation(rowNumber, columnsNumber, Speed, animationName, path, Continue, false, OnDeactivateRemove);
        }
        /// <summary>
        /// add an animation to the list
        /// </summary>
        public void AddAnimation(int rowNumber, int columnsNumber, float Speed, string animationName, string path, bool Continue, bool Active, bool OnDeactivateRemove)
        {
            AddAnimation(rowNumber, columnsNumber, Speed, animationName, path, Continue, Active, OnDeactivateRemove, 0, 0);
        }
        /// <summary>
        /// add an animation to the list
        /// </summary>
        public void AddAnimation(int rowNumber, int columnsNumber, float Speed, string animationName, string path, bool Continue, bool Active, bool OnDeactivateRemove, int texturesNumber)
        {
            AddAnimation(rowNumber, columnsNumber, Speed, animationName, path, Continue, Active, OnDeactivateRemove, 0, 0, texturesNumber);
        }
        /// <summary>
        /// add an animation to the list
        /// </summary>
        public void AddAnimation(int rowNumber, int columnsNumber, float Speed, string animationName, string path, bool Continue, bool Active,bool OnDeactivateRemove, int widthDecrease, int hightDecrease)
        {
            // The frame count defaults to the full grid, rowNumber times columnsNumber.
            AddAnimation(rowNumber, columnsNumber, Speed, animationName, path, Continue, Active, OnDeactivateRemove, widthDecrease, hightDecrease, rowNumber * columnsNumber);
        }
        /// <summary>
        /// add an animation to the list
        /// </summary>
        public void AddAnimation(int rowNumber, int columnsNumber, float Speed, string animationName, string path, bool Continue, bool Active, bool OnDeactivateRemove, int widthDecrease, int hightDecrease, int texturesNumber)
        {
            Texture2D tempTex = textures.Load(path);
            // Integer division. A 500-pixel sheet with 3 frames gives 166-pixel cells, and the
            // last 2 pixels are never drawn. A zero count throws DivideByZeroException.
            int width = tempTex.Width / rowNumber;
            int hight = tempTex.Height / columnsNumber;
            AAnimateTexture aTex = new AAnimateTexture(rowNumber, columnsNumber, width, hight, Speed, Continue, Active, OnDeactivateRemove, widthDecrease, hightDecrease, texturesNumber);
            aTex.texture = tempTex;
            Animations.Add(aTex);
            // Duplicate names are accepted, but IndexOf only ever finds the first one.
            AnimationsNames.Add(animationName);
        }
        /// <summary>
        /// update all of the animations in the list
        /// </summary>
        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < Animations.Count; i++)
            {
                Animations[i].Update(gameTime);
                // This is checked after the animation's own Update, so an animation that ends this
                // tick is removed in the same tick. Animations deactivated by InActiveAnimation
                // are removed as well.
                if (Animations[i].Active == false && Animations[i].OnDeactivateRemove)
                {
                    Animations.RemoveAt(i);
                    AnimationsNames.RemoveAt(i);
                    // Step back so the item that shifted into slot i is not skipped.
                    i--;
                }
            }
        }
        /// <summary>
        /// draw all of the animations in the list
        /// </summary>
        public void DrawAll()
        {
            for (int i = 0; i < Animations.Count; i++)
            {
                // The destination is the cell minus the decrease while the source stays the full
                // cell, so the frame is scaled down, not cropped. A 64-pixel cell with
                // widthDecrease 16 draws 48 wide. Inactive animations are drawn too, on their held
                // frame.
                textures.Draw(Animations[i].texture, Animations[i].position.X, Animations[i].position.Y, Animations[i].SourceWidth - Animations[i].widthDecrease, Animations[i].SourceHeight - Animations[i].heightDecrease, Animations[i].SourceX, Animations[i].SourceY, Animations[i].SourceWidth, Animations[i].SourceHeight, Animations[i].color);
            }
        }
        /// <summary>
        /// Draw an animation
        /// </summary>
        public void Draw(string animationName)
        {
            // An unknown name gives index -1 and an ArgumentOutOfRangeException. The same holds
            // for every lookup by name below.
            int index = AnimationsNames.IndexOf(animationName);
            textures.Draw(Animations[index].texture, Animations[index].position.X, Animations[index].position.Y, Animations[index].SourceWidth - Animations[index].widthDecrease, Animations[index].SourceHeight - Animations[index].heightDecrease, Animations[index].SourceX, Animations[index].SourceY, Animations[index].SourceWidth, Animations[index].SourceHeight, Animations[index].color);
        }
        /// <summary>
        /// Activate and animation in the list
        /// </summary>
        public void ActiveAnimation(string animationName)
        {
            // Frames are not reset here. A finished non-continuing animation sits on its last
            // cell, so its next tick wraps past the end and deactivates it again. Call Reset first
            // to replay it.
            Animations[AnimationsNames.IndexOf(animationName)].Active = true;
        }
        /// <summary>
        /// Deactivate an animation in the list
        /// </summary>
        public void InActiveAnimation(string animationName)
        {
            Animations[AnimationsNames.IndexOf(animationName)].Active = false;
        }
        /// <summary>
        /// Return true if the animation is active
        /// </summary>
        public bool IsActive(string animationName)
        {
            return Animations[AnimationsNames.IndexOf(animationName)].Active;
        }
        /// <summary>
        /// Remove an animation from the list
        /// </summary>
        public void Remove(string animationName)
        {
            int index = AnimationsNames.IndexOf(animationName);
            Animations.RemoveAt(index);
            AnimationsNames.RemoveAt(index);
        }
        /// <summary>
        /// Clear the list from the animations
        /// </summary>
        public void Clear()
        {
            Animations.Clear();
            AnimationsNames.Clear();
        }
        /// <summary>
        /// Reset all the animations to their first frames
        /// </summary>
        public void Reset()
        {
            // Frames and timers go back to the start, but the drawn source rectangle only follows
            // at the next frame change.
            foreach (AAnimateTexture tex in Animations)
            {
                tex.ResetTexture();
            }
        }
        /// <summary>
        /// Get an animation in the list
        /// </summary>
        public AAnimateTexture GetTexture(string animationName)
        {
            int index = AnimationsNames.IndexOf(animationName);
            // This returns the live instance, so changes made to it affect what the manager
            // updates and draws.
            return Animations[index];
        }
    }
}
