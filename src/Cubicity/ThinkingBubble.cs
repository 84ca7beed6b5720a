/*
 * A bubble that types a sentence onto itself one character at a time, plays a scroll sound per
 * character, and closes after a fixed time. Load must run before Appear, Update or Draw, since it
 * creates the text renderer and the sound instance. Appear starts a sentence or, while one is
 * showing, queues a single next one. Update advances the timer, swaps in the queued sentence or
 * hides the bubble, and moves the text onto a second line after about 25 characters. Draw centres
 * one or two lines on the bubble texture.
 */
using DrateDex;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace Cubicity
{
    class ThinkingBubble:ITexture
    {
        /// <summary>
        /// Seconds the bubble stays up per sentence, counted from Appear with typing included; at
        /// one character per 0.05 s, at most about 70 characters appear before it closes or moves
        /// on.
        /// </summary>
        private const float AppearingLength = 3.5f;
        private const float characterAppearingLength = 0.05f;
        float appearTimer;
        bool appear;
        bool sentenceOne = true;

        string text;
        string nextText;

        string currentText;
        string currentText2 = " ";

        AText aText;

        float textIncreaseTimer;
        int currentLength;

        SoundEffectInstance soundEffect;
        public ThinkingBubble(SpriteBatch batch, ContentManager content)
            :base(batch, content)
        {
            layer = 0.99f;
        }

        public void Load()
        {
            Load("Textures\\Hud\\Think bubble2");
            aText = new AText(content, "Text\\Thinking Font", spriteBatch);
            soundEffect = content.Load<SoundEffect>("Sounds\\effects\\CUB_SFX_TextScroll_003").CreateInstance();
            // Widens the bubble by 50, which shifts the centre Draw uses to place text by 25.
            Width += 50;
            soundEffect.Volume = 0.5f;
        }

        public void Appear(string text)
        {
            // Only one sentence is queued: a second call while showing overwrites nextText, and
            // the current sentence keeps its timer.
            if (appear)
            {
                nextText = text;
            }
            else
            {
                if (BaseGame.EnableSFX)
                {
                    soundEffect.Play();
                }
                sentenceOne = true;
                appearTimer = 0;
                appear = true;
                this.text = text;
            }
        }

        /// <summary>
        /// Hides the bubble at once and clears the typed text; nextText is kept, and the sound is
        /// not stopped here.
        /// </summary>
        public void Disappear()
        {
            appear = false;
            appearTimer = 0;
            currentLength = 0;
            currentText = null;
            currentText2 = "";
        }

        public void Update(float timeDelta)
        {
            if (appear)
            {
                appearTimer += timeDelta;

                // Once time is up, the bubble either hides when nothing is queued or restarts
                // typing with the queued sentence and a fresh timer.
                if (appearTimer >= AppearingLength)
                {
                    if (nextText == null)
                    {
                        appear = false;
                        appearTimer = 0;
                        currentLength = 0;
                        currentText = null;
                        currentText2 = "";
                        soundEffect.Stop();
                    }
                    else
                    {
                        sentenceOne = true;
                        text = nextText;
                        appearTimer = 0;
                        nextText = null;
                        currentLength = 0;
                        currentText = null;
                        currentText2 = "";
                    }
                }

                if (currentLength < text.Length)
                {
                    if (sentenceOne == true)
                    {
                        if (currentText != null)
                        {
                            if (currentText.Length > 24)
                            {
                                if (text[currentLength] == ' ')
                                {
                                    sentenceOne = false;
                                }
                            }
                        }
                    }

                    textIncreaseTimer += timeDelta;
                    // Resetting to 0 drops any overshoot, so at most one character is added per
                    // Update call.
                    if (textIncreaseTimer >= characterAppearingLength)
                    {
                        textIncreaseTimer = 0;

                        if (sentenceOne == true)
                        {
                            currentText += text[currentLength];
                        }
                        else
                        {
                            currentText2 += text[currentLength];
                        }
                        currentLength++;

                        if (BaseGame.EnableSFX)
                        {
                            soundEffect.Play();
                        }
                    }
                }
            }
        }

        public void Draw()
        {
            if (appear)
            {
                if (currentText != null)
                {
                    // A single line is centred on the bubble; with two lines, the first is raised
                    // by 5 and the second lowered by 20, each centred on its own measured width.
                    if (sentenceOne == true)
                        aText.Draw(currentText, position + (new Vector2(Width / 2f, Height / 2f) - aText.Font.MeasureString(currentText) / 2f), Color.Black, 0f, Vector2.Zero, Vector2.One, 1f);
                    else
                    {
                        aText.Draw(currentText, new Vector2(0,-5) + position + (new Vector2(Width / 2f, Height / 2f) - aText.Font.MeasureString(currentText) / 2f), Color.Black, 0f, Vector2.Zero, Vector2.One, 1f);
                        aText.Draw(currentText2, new Vector2(0,20) + position + (new Vector2(Width / 2f, Height / 2f) - aText.Font.MeasureString(currentText2) / 2f), Color.Black, 0f, Vector2.Zero, Vector2.One, 1f);
                    }
                    // The bubble texture itself is drawn only once some text has been typed.
                    base.Draw();
                }
            }
        }
    }
}
