using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using DrateDex;
using FarseerPhysics.Dynamics;
using System.ComponentModel.Design.Serialization;

namespace DrateDex
{
    /// <summary>
    /// Plays one animation from a sheet. currentRow counts frames across a sheet row, up to
    /// rowNumber, and currentColumn counts sheet rows, up to columnsNumber.
    /// </summary>
    public class AnimateTexture : ITexture
    {
        //the function of this class is to play a single animation in an animation sheet,like shooting animation

        public bool Active;
        public bool OnDeactivateRemove;
        //to animate the animation
        float Seconds;

        //speed of animation(how much animation will cost)
        public float Speed;

        //number of sprites in one image in animation sheet
        int rowNumber;

        //number of sprite row in the animation sheet
        int columnsNumber;

        //width of sprite in the animation sheet
        int rowWidth;

        //height of sprite in the animation sheet
        int columnHeight;


        int currentRow;
        int currentColumn;

        int texturesNumber;



        bool Continue;
        public bool playAnimation = true;
        public AnimateTexture(SpriteBatch SpriteBatch, int rowNumber, int columnsNumber, int rowWidth, int columnHeight, float Speed, bool Continue,bool Active,bool OnDeactivateRemove,int widthDecrease,int heightDecrease,int texturesNumber,Texture2D texture,ContentManager content)
            : base(SpriteBatch,content)
        {

            this.Speed = Speed;
            this.rowNumber = rowNumber;
            this.columnsNumber = columnsNumber;
            this.rowWidth = rowWidth;
            this.columnHeight = columnHeight;
            this.Continue = Continue;
            this.Active = Active;
            this.OnDeactivateRemove = OnDeactivateRemove;
            this.SourceWidth = rowWidth;
            this.SourceHeight = columnHeight;
            this.widthDecrease = widthDecrease;
            this.heightDecrease = heightDecrease;
            this.texturesNumber = texturesNumber;
            this.texture = texture;
       }

        public void Update(float timeDelta)
        {
            if (Active&&playAnimation)
            {
                Seconds += timeDelta;        //to animate
                // At most one frame advances per call; leftover time stays in Seconds for later
                // calls.
                if (Seconds >= Speed)
                {
                    Seconds -= Speed; //control the speed of animation
                    currentRow++;                           //animate
                    if (currentRow == rowNumber)
                    {
                        currentRow = 0;
                        currentColumn++;
                        if (currentColumn == columnsNumber)
                        {
                            if (!Continue)
                            {
                                // currentColumn is left one past the last row; the texturesNumber
                                // check below moves it back onto the last sprite when
                                // texturesNumber is rowNumber * columnsNumber.
                                playAnimation = false;
                            }
                            else
                            {
                                ResetFrames();
                            }
                        }
                    }
                    int frame = 0;
                    // With rowNumber 4, currentColumn 2 and currentRow 1, this is frame 9.
                    frame = currentColumn * rowNumber;
                    frame += currentRow;
                    // texturesNumber allows a partly filled last row: with 4 per row and 10
                    // frames, a non-looping animation stops on frame 9 (currentRow 1,
                    // currentColumn 2).
                    if (frame == texturesNumber)
                    {
                        if (!Continue)
                        {
                            playAnimation = false;
                            //stay on the last sprite
                            currentRow = (texturesNumber - 1) % rowNumber;
                            currentColumn = (texturesNumber - 1) / rowNumber;
                        }
                        else
                        {
                            ResetFrames();
                        }
                    }
                    //move the source rectange according to the current row and column
                    SourceX = rowWidth * currentRow;
                    SourceY = columnHeight * currentColumn;
                }
            }
        }

        public void draw()
        {
            if (Active)
            {
                Draw();
            }
        }

        public int GetCurrentFrame()
        {
            return currentColumn * rowNumber + currentRow;
        }

        private void ResetFrames()
        {
            currentColumn = 0;
            currentRow = 0;
            Seconds = 0;
        }
        /// <summary>
        /// playAnimation and the source rectangle stay as they are; the rectangle moves only when
        /// Update next advances a frame.
        /// </summary>
        public void DeActive()
        {
            this.Active=false;
            ResetFrames();
        }
    }
}
