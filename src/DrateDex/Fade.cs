/*
 * Draws a black overlay over a set area and moves its alpha toward an end value on each update, to
 * fade a scene in or out. A 1x1 opaque black texture is stretched to Width by Height, and the
 * alpha of the inherited color sets how much of it shows. Setting CurrentState picks the starting
 * alpha: In starts opaque at 255 and falls to 0, while Out starts clear at 0 and rises to 255.
 * Finished and Ended report when that end value is reached.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;


namespace DrateDex
{
    public class Fade : ITexture
    {
        public enum FadeStates
        {
            In,
            Out,
            /// <summary>
            /// OutThenIn resets alpha the way Out does, but Update has no branch for it, so the
            /// alpha stays where the setter left it.
            /// </summary>
            OutThenIn
        }

        /// <summary>
        /// This byte overload sizes the overlay to the viewport and does not set CurrentState, so
        /// the state keeps its field default, Out.
        /// </summary>
        public Fade(SpriteBatch SpriteBatch, GraphicsDevice graphicsDevice, byte alphaSpeed, ContentManager content)
            : base(SpriteBatch, content)
        {
            texture = new Texture2D(graphicsDevice, 1, 1, false, SurfaceFormat.Color);
            texture.SetData<Color>(new Color[] { new Color(0, 0, 0, 255) });
            this.Width = graphicsDevice.Viewport.Width;
            this.Height = graphicsDevice.Viewport.Height;
            this.alphaSpeed = alphaSpeed;
        }
        public Fade(SpriteBatch SpriteBatch, GraphicsDevice graphicsDevice, float alphaSpeed, int wantedWidth, int wantedHeight, ContentManager content)
            : base(SpriteBatch, content)
        {
            texture = new Texture2D(graphicsDevice, 1, 1, false, SurfaceFormat.Color);
            texture.SetData<Color>(new Color[] { new Color(0, 0, 0, 255) });
            this.Width = wantedWidth;
            this.Height = wantedHeight;
            this.alphaSpeed = alphaSpeed;
        }
        public Fade(SpriteBatch SpriteBatch, GraphicsDevice graphicsDevice, float alphaSpeed, FadeStates state, ContentManager content)
            : base(SpriteBatch, content)
        {
            texture = new Texture2D(graphicsDevice, 1, 1, false, SurfaceFormat.Color);
            texture.SetData<Color>(new Color[] { new Color(0, 0, 0, 255) });
            this.Width = graphicsDevice.Viewport.Width;
            this.Height = graphicsDevice.Viewport.Height;
            this.alphaSpeed = alphaSpeed;
            CurrentState = state;
        }

        /// <summary>
        /// Alpha units added or removed per unit of the timeDelta passed to Update.
        /// </summary>
        public float alphaSpeed;

        FadeStates currentState = FadeStates.Out;
        FadeStates outThenInState = FadeStates.Out;

        /// <summary>
        /// Float copy of the alpha, so small per-update steps accumulate instead of being lost to
        /// byte truncation.
        /// </summary>
        float currentAlpha = 255; 

        public FadeStates OutThenInState
        {
            get { return outThenInState; }
        }

        /// <summary>
        /// How long does it take in seconds.
        /// </summary>
        public float AlphaChangeDuration
        {
            get;
            set;
        }

        public bool Finished
        {
            get 
            {
                if (currentState == FadeStates.Out)
                {
                    if (color.A == 255)
                        return true;
                }
                else if (currentState == FadeStates.In)
                {
                    if (color.A == 0)
                        return true;
                }

                return false;
            }
        }

        public FadeStates CurrentState
        {
            get
            {
                return currentState;
            }
            set
            {
                currentState = value;

                if (currentState == FadeStates.In)
                    color.A = 255;
                else if (currentState == FadeStates.Out)
                    color.A = 0;
                else if (currentState == FadeStates.OutThenIn)
                {
                    outThenInState = FadeStates.Out;
                    color.A = 0;
                }
                // Keeps the float copy in step with the reset alpha, so the next Update starts
                // from the new value.
                currentAlpha = color.A;
            }
        }

        public bool Ended()
        {
            if (CurrentState == FadeStates.In && color.A == 0)
                return true;
            else if (CurrentState == FadeStates.Out && color.A == 255)
                return true;

            return false;
        }

        /// <summary>
        /// color.A takes the value from before the step, so it trails currentAlpha by one update.
        /// With alphaSpeed 510 and timeDelta 0.1 the step is 51: color.A reads 255, 204, 153 and
        /// 102, and on the fifth update 51 - 51 is not above 0, so both snap to 0.
        /// </summary>
        private void UpdateFadeInAlpha(float timeDelta)
        {
            if (currentAlpha - alphaSpeed * timeDelta > 0)
            {
                color.A = (byte)currentAlpha;
                currentAlpha -= alphaSpeed * timeDelta;
            }
            else
            {
                color.A = 0;
                currentAlpha = 0;
            }
        }
        /// <summary>
        /// Mirror of the fade-in update, snapping to 255 once a step would reach or pass it.
        /// </summary>
        private void UpdateFadeOutAlpha(float timeDelta)
        {
            if (currentAlpha + alphaSpeed * timeDelta < 255)
            {
                color.A = (byte)currentAlpha;
                currentAlpha += alphaSpeed * timeDelta;
            }
            else
            {
                color.A = 255;
                currentAlpha = 255;
            }
        }
        private void UpdateFadeOutThenInAlpha(float timeDelta)
        {

        }

        /// <summary>
        /// The delta is only read, never changed; OutThenIn falls through both branches and leaves
        /// the alpha as it is.
        /// </summary>
        public void Update(ref float timeDelta)
        {
            if (CurrentState == FadeStates.In)
            {
                UpdateFadeInAlpha(timeDelta);
            }
            else if (currentState == FadeStates.Out)
            {
                UpdateFadeOutAlpha(timeDelta);
            }
        }

        /// <summary>
        /// Puts color.A back at the starting value of the current state, 255 for In and 0
        /// otherwise, without touching currentAlpha, so the next Update writes color.A from
        /// currentAlpha again.
        /// </summary>
        public void AddAlpha()
        {
            if (CurrentState == FadeStates.In)
                color.A = 255;
            else
                color.A = 0;
        }

        public void draw()
        {
            Draw();
        }
    }
}
