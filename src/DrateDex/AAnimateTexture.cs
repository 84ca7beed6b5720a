using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DrateDex
{
    /// <summary>
    /// A texture sheet with frames in columns, frames in rows or both, data is set in the constractor
    /// </summary>
    public class AAnimateTexture
    {
        //Fixed time step added on every update.
        const float constantFrame = 1f / 60f;

        public Vector2 position;
        //The speed of animation you can change it.
        public float Speed;

        //The number of textures in a Row.
        public int rowNumber;
        //The number of coulumn Textures
        public int columnsNumber;
        //The Textures Width. (Not the source width => Source = 0, Width = Textures.Width)
        public int rowWidth;
        //The Textures Height
        public int columnHeight;
        //The total number of textures in the sheet.
        public int texturesNumber;

        //Is it playing me?
        public bool Active;
        //Should it be removed when deactivated?
        public bool OnDeactivateRemove;
        //Calculation of the next texture.
        private float Seconds;//Reset

        //Current row of the texture you are showing
        public int currentRow;//Reset

        //Current column of the texture you are showing
        public int currentColumn;//Reset

        //The Animation Textures, as a texture.
        public Texture2D texture;

        //The height of the current texture.
        public int SourceHeight;
        //The width of the current texture.
        public int SourceWidth;
        //Width decrease of the texture.
        public int widthDecrease;
        //Height decrease of the texture.
        public int heightDecrease;
        //The X coord. the current texture.
        public int SourceX;
        //The Y coord. the current texture.
        public int SourceY;


        //Color
        public Color color = Color.White;

        //Is continuing when he plays to the end.
        private bool Continue;
        //Is it active?
        public bool playAnimation = true;

        /// <summary>
        /// Frame size starts as the full cell (rowWidth by columnHeight); widthDecrease and
        /// heightDecrease only shrink the drawn size later, not the source rectangle.
        /// </summary>
        public AAnimateTexture(int rowNumber, int columnsNumber, int rowWidth, int columnHeight,
            float Speed, bool Continue, bool Active, bool OnDeactivateRemove, int widthDecrease, int heightDecrease, int texturesNumber)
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
        }

        //Opdate:
        public void Update(GameTime gameTime)
        {
            //Is active?
            if (Active)
            {
                if (playAnimation)
                {
                    //Next Texture Calculation.
                    Seconds += constantFrame;

                    // The clock advances a fixed 1/60 per Update, whatever gameTime says, so Speed
                    // is in seconds only at 60 updates a second. With Speed 0.04, two ticks give
                    // 0.033 and three give 0.05, so the frame changes every third update.
                    if (Seconds >= Speed)
                    {
                        //Reset Seconds.
                        Seconds = 0.0f;

                        // Move to the next frame
                        currentRow++;
                        // Frames step across first: currentRow is the horizontal index and
                        // rowNumber is the frame count across the sheet. Moving down one cell
                        // happens only after a full pass across.
                        if (currentRow == rowNumber)
                        {
                            //Reset CurrentRow And Set to next Column
                            currentRow = 0;
                            currentColumn++;

                            //End of animation
                            if (currentColumn == columnsNumber)
                            {
                                // Without Continue the animation stops and holds the bottom-right
                                // cell instead of wrapping.
                                if (!this.Continue)
                                {
                                    Active = false;
                                    //Stay on the last texture
                                    currentColumn--;
                                    currentRow = rowNumber - 1;
                                }
                                else
                                {
                                    ResetFrames();
                                }

                            }

                        }

                        //Passed the last texture of the sheet
                        if (currentColumn * rowNumber + currentRow == texturesNumber && Continue)
                        {
                            // This only applies with Continue. Example: 4 across and
                            // texturesNumber 10, so leaving index 9 (row 1, column 2) for index 10
                            // wraps back to the first cell. Without Continue, play runs to the end
                            // of the grid.
                            ResetFrames();
                        }

                        //Now the pixels are in their current position.
                        SourceX = rowWidth * currentRow;
                        // Pixel origin is the cell index times the cell size. With 48-wide cells
                        // and currentRow 2, SourceX is 96.
                        SourceY = columnHeight * currentColumn;
                    }
                }
            }
        }

        /// <summary>
        /// There is no range check, and Seconds is kept. The source position is set here so the
        /// chosen frame draws before the next tick.
        /// </summary>
        public void SetFrame(int row, int column)
        {
            currentRow = row;
            currentColumn = column;

            SourceX = rowWidth * currentRow;
            SourceY = columnHeight * currentColumn;
        }
        /// <summary>
        /// SourceX and SourceY are left as they were, so the old frame keeps drawing until the next
        /// frame change.
        /// </summary>
        void ResetFrames()
        {
            currentColumn = 0;
            currentRow = 0;
        }

        public void ResetTexture()
        {
            ResetFrames();
            Seconds = 0;
        }

        /// <summary>
        /// With OnDeactivateRemove set, the manager's next Update removes this animation.
        /// </summary>
        public void DeActive()
        {
            Active = false;
            ResetFrames();
        }

    }
}
