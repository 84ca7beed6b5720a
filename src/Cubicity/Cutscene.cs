using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using DrateDex;
using Microsoft.Xna.Framework.Storage;

// A simple cutscene for the game
namespace Cubicity
{
    /// <summary>
    /// Intro scene: the ship flies in and speaks two sentences, then this component replaces itself
    /// with a GameState.
    /// </summary>
    class Cutscene : DrawableGameComponent
    {
        /// <summary>
        /// Seconds per character. At most one character appears per update and leftover time is
        /// dropped, so text never runs faster than 20 characters a second.
        /// </summary>
        const float characterAppearingLength = 0.05f;

        /// <summary>
        /// Measured by finishTime, which only starts counting once the ship has arrived, not from
        /// the start of the scene.
        /// </summary>
        const float goToGameTime = 9f;
        ATexture aTexture;
        AText aText;
        Texture2D background;
        Animation speakingAnimation;
        ITexture speechBubble;
        SpriteBatch spriteBatch;
        int currentLength;
        float textIncreaseTimer, finishTime;
        bool changedText;

        // For the y sine effect
        float dir = 50, changeDirTimer;
        bool goingUp;

        // The matrix for the sprite batch
        Matrix spriteScale;

        // Whether the talking has started
        bool startedTalking;

        // The moving sound
        SoundEffectInstance movingInstance;

        // The sound for the scrolling
        SoundEffectInstance scrollSound;

        // How long the ship has been moving
        float movingTimer;

        bool finished;

        private float userFinishedTimer;

        // The text and how far we are into displaying it
        string text = "Once again, another curious guy finds his way into my secret lab.";
        string currentText = "";
        bool sentenceOne = true;

        string currentText2 = "";

        public Cutscene(Game game)
            : base(game)
        {

        }

        // Load all the content and set a few variables
        protected override void LoadContent()
        {
            // Get the scale factors
            float scaleXDir = GraphicsDevice.Viewport.Width / 1920.0f, scaleYDir = GraphicsDevice.Viewport.Height / 1080.0f;

            // Load all the sounds
            movingInstance = Game.Content.Load<SoundEffect>(@"Sounds\effects\CUB_SFX_SmallBossShip_004").CreateInstance();
            movingInstance.Volume = 0.75f;

            scrollSound = Game.Content.Load<SoundEffect>(@"Sounds\effects\CUB_SFX_TextScroll_003").CreateInstance();
            scrollSound.Volume = 0.4f;
            scrollSound.Pitch = 0.5f;

            // Startup spritebatch and atexture
            spriteBatch = new SpriteBatch(GraphicsDevice);
            aTexture = new ATexture(Game, spriteBatch, 1920, 1080, Game.Content);
            aText = new AText(Game.Content, @"Text\Thinking font", spriteBatch);

            // Load the background and strange ship
            background = Game.Content.Load<Texture2D>(@"Textures\boss\Boss bg");
            speakingAnimation = new Animation();
            speakingAnimation.Load(@"Textures\boss\talk_000", 8, aTexture);

            speakingAnimation.Active = true;
            speakingAnimation.currentState = Animation.States.Loop;

            // Load in the speech bubble
            speechBubble = new ITexture(spriteBatch, Game.Content);
            speechBubble.Load(@"Textures\boss\speech bubble2");

            // Show the fade
            BaseGame.fade.CurrentState = Fade.FadeStates.In;

            // Move the animation to the start position
            speakingAnimation.Position = new Vector2(-200, 500);

            speechBubble.position = new Vector2(990, 410);
            speechBubble.Width += 135;

            // Flip the sprite horizontally
            speakingAnimation.spriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;

            // Create the scale matrix for the sprite batch
            spriteScale = Matrix.CreateScale(scaleXDir, scaleYDir, 1);
            base.LoadContent();
        }

        // Update
        public override void Update(GameTime gameTime)
        {
            // Work out the time elapsed
            float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            movingTimer += timeDelta;

            // Get the animation position and move it into place
            Vector2 position = speakingAnimation.Position;
            // At 220 px/s the ship needs about 4.1 s to get from x = −200 to 700. The early return
            // holds skip input, talking and the timer until then.
            if (position.X < 700)
            {
                position.X += 220 * timeDelta;
                speakingAnimation.Position = position;
                movingInstance.Play();
                return;
            }

            startedTalking = true;
            speakingAnimation.Update(timeDelta);
            finishTime += timeDelta;
            if (controller.ButtonPressedFrame(Buttons.Start) || controller.ButtonPressedFrame(Buttons.A) || controller.ButtonPressedFrame(Buttons.B) || AKeyboard.KeyPressedFrame(Keys.Escape) || finishTime >= goToGameTime)
            {
                // A skip only acts once the fade-in has finished; presses before that are ignored,
                // not queued.
                if (BaseGame.fade.CurrentState == Fade.FadeStates.In && BaseGame.fade.Ended())
                {
                    BaseGame.fade.CurrentState = Fade.FadeStates.Out;
                    speakingAnimation.Active = false;
                    finished = true;
                }
            }

            // Change the text if necessary
            if (finishTime > 5 && !changedText)
            {
                // Five seconds into talking, the second sentence replaces the first, so every
                // counter and both lines restart.
                changedText = true;
                currentLength = 0;
                textIncreaseTimer = 0;
                currentText = "";
                currentText2 = "";
                sentenceOne = true;

                text = "I'll enjoy putting him through many trials and tests.";
                movingInstance.Stop();
            }
            // After a skip or the timeout, the ship flies off to the right while the fade runs
            // out.
            if (BaseGame.fade.CurrentState == Fade.FadeStates.Out || finished)
            {
                // Move the ship away
                position = speakingAnimation.Position;
                if (position.X < 2000)
                {
                    position.X += 220 * timeDelta;
                    speakingAnimation.Position = position;
                    movingInstance.Play();
                }

                // If the fade has ended, create a new game state and clear this one
                if (BaseGame.fade.Ended())
                {
                    GameState gameState = new GameState(Game, 1);
                    
                    // Removed before the GameState is added, so this scene stops updating.
                    Game.Components.Remove(this);
                    Game.Components.Add(gameState);

                    movingInstance.Stop();
                }
            }
            else
            {
                movingInstance.Stop();
                // The y sine effect on the ship
                changeDirTimer += timeDelta;
                // dir is the bob speed in px/s. It swings between about −40 and 40, turning once
                // it passes either bound, so it overshoots slightly.
                if (goingUp)
                {
                    if (dir > -40)
                    {
                        dir -= 50 * timeDelta;
                    }
                    else
                    {
                        goingUp = !goingUp;
                    }
                }
                else
                {
                    if (dir < 40)
                    {
                        dir += 50 * timeDelta;
                    }
                    else
                    {
                        goingUp = !goingUp;
                    }
                }

                position = speakingAnimation.Position;
                position.Y += dir * timeDelta;
                speakingAnimation.Position = position;
            }
            
            // Once the first line holds more than 24 characters, the next space moves output to
            // the second line. The first sentence splits into "Once again, another curious" and "
            // guy finds his way into my secret lab.", with the space carried over.
            if (currentLength < text.Length)
            {
                // Check if we need to swap from the first line to the second
                if (sentenceOne && currentText != null && currentText.Length > 24 && text[currentLength] == ' ')
                {
                    sentenceOne = false;
                }
                textIncreaseTimer += timeDelta;
                if (textIncreaseTimer >= characterAppearingLength)
                {
                    if (sentenceOne)
                    {
                        currentText += text[currentLength];
                    }
                    else
                    {
                        currentText2 += text[currentLength];
                    }
                    textIncreaseTimer = 0;
                    currentLength++;
                    // No scroll sound after a skip, because a skip deactivates the animation.
                    if (speakingAnimation.Active)
                    {
                        scrollSound.Play();
                    }
                }
            }

            base.Update(gameTime);
        }

        // Draw the background, ship, speech bubble and text
        public override void Draw(GameTime gameTime)
        {
            // spriteScale maps the 1920×1080 layout to the viewport, e.g. 0.667 on both axes at
            // 1280×720.
            spriteBatch.Begin(SpriteSortMode.Immediate, null, null, null, null, null, spriteScale);
            aTexture.Draw(background);
            speakingAnimation.Draw();


            // The bubble and text vanish as soon as the fade-out starts.
            if (BaseGame.fade.CurrentState != Fade.FadeStates.Out && !finished)
            {
                if (startedTalking)
                {
                    speechBubble.Draw();
                }
                // A single line sits 5 px below the bubble centre; with two lines, the second is
                // drawn 25 px below the first.
                if (sentenceOne)
                    aText.Draw(currentText, new Vector2(0, 5) + speechBubble.position + new Vector2(speechBubble.Width / 2f, speechBubble.Height / 2f) - aText.Font.MeasureString(currentText) / 2, Color.Red, 0.0f, Vector2.Zero, new Vector2(1.0f), 1);
                else
                {
                    aText.Draw(currentText, new Vector2(0, 0) + speechBubble.position + new Vector2(speechBubble.Width / 2f, speechBubble.Height / 2f) - aText.Font.MeasureString(currentText) / 2, Color.Red, 0.0f, Vector2.Zero, new Vector2(1.0f), 1);
                    aText.Draw(currentText2, new Vector2(0, 25) + speechBubble.position + new Vector2(speechBubble.Width / 2f, speechBubble.Height / 2f) - aText.Font.MeasureString(currentText2) / 2, Color.Red, 0.0f, Vector2.Zero, new Vector2(1.0f), 1);
                }
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
