/*
 * Plays a sprite animation made of numbered frame textures. Load fills the frame list, keeps the
 * ATexture used for drawing and sets Width, Height and the source size from the first frame, so it
 * must run before Update, CurrentTexture or Draw. Update moves the frame index at most one step
 * per call, following currentState. An inactive animation that is not on frame 0 steps back toward
 * frame 0.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using DrateDex;
namespace Cubicity
{
    class Animation
    {
        #region Variables
        /// <summary>
        /// Behaviour at the last frame: Loop wraps to frame 0. ResetAtEnd returns to frame 0 and
        /// deactivates. StopAtEnd holds the last frame and stays active. DieAtEnd deactivates on
        /// the last frame, and the inactive branch of Update then rewinds it to frame 0.
        /// </summary>
        public enum States { Loop, ResetAtEnd, StopAtEnd, DieAtEnd }; 
        public States currentState;

        /// <summary>
        /// Seconds gathered toward the next step. Update subtracts Delay instead of zeroing it, so
        /// leftover time carries over.
        /// </summary>
        float timer;
        int currentTexture;
        int length;
        ATexture aTexture;
        
        #endregion
        #region Max.
        public float Delay { get; set; }

        public Vector2 Position { get; set; }

        public int Width;
        public int Height;

        public int SourceHeight;
        public int SourceWidth;
        public int WidthDecrease;
        public int HeightDecrease;

        /// <summary>
        /// Controls whether or not the texture animates. Reset to false when it reaches the end of the animation.
        /// </summary>
        public bool Active { get; set; }

        public float Layer { get; set; }

        public SpriteEffects spriteEffect { get; set; }

        public Vector2 Origin { get; set; }

        public float Rotation { get; set; }

        public int CurrentFrame { get { return this.currentTexture; } }

        List<Texture2D> textures = new List<Texture2D>();
        #endregion

        /// <summary>
        /// Constructor. Defaults the starting image to the first in the list.
        /// </summary>
        public Animation()
        {
            Delay = 0.1f;
        }

        public void Load(string path, int length, ATexture aTexture)
        {
            // Frames are numbered from 1 and the number is appended to path. For two-digit numbers
            // the last character of path is dropped first. With "Walk_000" and length 12, the
            // names run from "Walk_0001" to "Walk_0009", then from "Walk_0010" to "Walk_0012".
            for (int i = 0; i < length; i++)
            {
                if(i + 1 > 9)
                    this.textures.Add(aTexture.Load(path.Remove(path.Length - 1) + (i + 1)));
                else
                    this.textures.Add(aTexture.Load(path + (i + 1)));
            }

            this.length = length;
            this.aTexture = aTexture;
            Active = true;
            // With length 0 on an empty list there is no first frame, and this index throws.
            this.Width = textures[0].Width;
            this.Height = textures[0].Height;
            SourceWidth = Width;
            SourceHeight = Height;
        }

        public void Update(float timeDelta)
        {
            if (Active)
            {
                timer += timeDelta;
                // Only one step is taken per call, even when timer holds several delays. With
                // Delay 0.1 and a 0.25 s delta, the frame moves once and 0.15 remains, so the next
                // call steps again.
                if (timer >= Delay)
                {
                    if (currentState == States.Loop)
                        currentTexture = (currentTexture + 1) % length;
                    else if (currentState == States.ResetAtEnd)
                    {
                        if (currentTexture + 1 == length)
                        {
                            Active = false;
                            currentTexture = 0;
                        }
                        else
                            currentTexture++;
                    }
                    else if (currentState == States.StopAtEnd)
                    {
                        if (currentTexture + 1 != length)
                            currentTexture++;
                    }
                    else
                    {
                        if (currentTexture + 1 != length)
                            currentTexture++;
                        else
                            Active = false;
                    }

                    timer -= Delay;
                } //timer

            }
            else if(currentTexture != 0)
            {
                timer += timeDelta;
                if (length - currentTexture > length)
                {
                    if (timer >= Delay)
                    {
                        currentTexture = (currentTexture + 1) % length;
                        timer -= Delay;
                    }

                }
                else
                {
                    // An inactive animation on a later frame steps back one frame per Delay until
                    // it reaches frame 0.
                    if (timer >= Delay)
                    {
                        currentTexture--;
                        timer -= Delay;
                    }
                }
            }
        }

        /// <summary>
        /// Timer is left as it is, so time already gathered counts toward the first step.
        /// </summary>
        public void Reset()
        {
            Active = true;
            this.currentTexture = 0;
        }

        public Texture2D CurrentTexture()
        {
            return textures[currentTexture];
        }

        public List<Texture2D> GetTextures()
        {
            return textures;
        }

        /// <summary>
        /// Draws the active frame of the animation.
        /// </summary>
        public void Draw()
        {
            // The drawn size is the source size minus the decreases, while the source rectangle
            // keeps the full size. The frame is therefore scaled down, not cropped.
            this.aTexture.Draw(textures[currentTexture],Position.X,Position.Y,SourceWidth - WidthDecrease,SourceHeight - HeightDecrease,new Rectangle(0, 0, SourceWidth, SourceHeight),Color.White,Origin,spriteEffect,Layer,Rotation);
        }
    }
}
