/*
 * Runs a scripted boss cutscene. After GoToPlace the boss flies from a start point to a speaking
 * spot, types each string of a supplied list into a speech bubble, then flies off horizontally
 * toward an exit point. Update drives a four-state machine (GoingToPlace, Speaking, Leaving,
 * Finished), and Draw renders according to the same state. Load must run once before the other
 * methods, and GoToPlace must run before each appearance. Text is revealed character by character
 * into two buffers that Draw centers as one or two lines. A flying sound and a scroll sound follow
 * the state and the global SFX switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using DrateDex;
using Microsoft.Xna.Framework.Audio;

namespace Cubicity
{
    class Boss{
        /// <summary>
        /// Strings shown in order. GoToPlace replaces this with the caller's list reference, which
        /// is then read by index.
        /// </summary>
        List<string> listToSay = new List<string>(3);

        /// <summary>
        /// Seconds that must accumulate before the next character is revealed. Any excess is
        /// dropped because the timer resets to zero, so at most one character appears per Update.
        /// </summary>
        const float characterAppearingLength = 0.05f;

        ATexture aTexture;
        AText aText;
        Animation speakingAnimation;
        ITexture speechBubble;

        /// <summary>
        /// Count of strings already loaded from listToSay, not the index of the one on screen: 3
        /// means the third entry is showing.
        /// </summary>
        int currentTextIndex;
        /// <summary>
        /// Number of characters of text revealed so far, spread across currentText and
        /// currentText2.
        /// </summary>
        int currentLength;
        float textIncreaseTimer;
        string text = "";
        /// <summary>
        /// First and second bubble lines. Characters move to the second once the first has more
        /// than 24 characters and the next character is a space.
        /// </summary>
        string currentText = "";
        string currentText2 = "";

        /// <summary>
        /// Vertical bob velocity in units per second. It sweeps between about -40 and 40 at 50
        /// units per second per second, so each sweep takes about 1.6 seconds.
        /// </summary>
        float dir = 50;
        float changeDirTimer;
        bool goingUp;
        /// <summary>
        /// Seconds since the current string was loaded. When it reaches TimeToChangeText, the next
        /// string loads.
        /// </summary>
        float speakingTimer = 5f;
        /// <summary>
        /// Display time of the current string, recomputed for each string as 0.09 seconds per
        /// character.
        /// </summary>
        float TimeToChangeText = 4f;

        Animation yellAnimation;
        Animation currentAnimation;

        public States CurrentState
        {
            get
            {
                return currentState;
            }
        }

        States currentState;
        public enum States
        {
           GoingToPlace, Speaking, Leaving, Finished
        }

        Vector2 desiredLocation;

        Vector2 desiredLocation2;

        SoundEffectInstance movingInstance;

        SoundEffectInstance scrollSound;

        /// <summary>
        /// True while revealed characters still go to the first bubble line.
        /// </summary>
        bool sentenceOne;

        public void Load(ATexture aTexture, ContentManager content)
        {
            //set the atexture
            this.aTexture = aTexture;

            //setup the text
            aText = new AText(content, "Text\\Thinking font", aTexture.GetSpriteBatch());

            //load in all the sprites or textures
            speakingAnimation = new Animation();
            speakingAnimation.Load("Textures\\boss\\talk_000", 8, aTexture);
            speakingAnimation.Active = true;
            speakingAnimation.currentState = Animation.States.Loop;

            yellAnimation = new Animation();
            yellAnimation.Load("Textures\\boss\\yell_000", 8, aTexture);
            yellAnimation.Active = true;
            yellAnimation.currentState = Animation.States.Loop;

            speechBubble = new ITexture(aTexture.GetSpriteBatch(), content);
            speechBubble.Load("Textures\\boss\\speech bubble2");

            speakingAnimation.WidthDecrease = 50;
            speakingAnimation.Width = 261;
            speakingAnimation.Height = 264;

            speechBubble.Width = (int)(speechBubble.Width * 1.2f);

            // The yell animation copies the talk size, so switching between the two does not
            // change the drawn size.
            yellAnimation.Width = speakingAnimation.Width;
            yellAnimation.Height = speakingAnimation.Height;

            movingInstance = content.Load<SoundEffect>("Sounds\\effects\\CUB_SFX_SmallBossShip_004").CreateInstance();

            scrollSound = content.Load<SoundEffect>("Sounds\\effects\\CUB_SFX_TextScroll_003").CreateInstance();
            scrollSound.Volume = 0.7f;

            currentAnimation = speakingAnimation;

            // Only the talk animation gets this layer here. The yell animation copies whatever
            // layer is current when it is switched in.
            currentAnimation.Layer = 0.01f;
            speechBubble.layer = 0.8f;

            // Finished makes Draw skip everything until GoToPlace starts an appearance.
            currentState = States.Finished;
        }

        public void GoToPlace(Vector2 startingPos, Vector2 position, List<string> thingsToSay, Vector2 position2)
        {
            currentAnimation = speakingAnimation;

            currentAnimation.Position = startingPos;
            currentState = States.GoingToPlace;
            desiredLocation = position;
            listToSay = thingsToSay;
            desiredLocation2 = position2;

            currentTextIndex = 0;
            // Starting the timer at the threshold makes the first Speaking update load the first
            // string at once instead of waiting.
            speakingTimer = TimeToChangeText;

            sentenceOne = true;
        }

        /// <summary>
        /// Stops only the flying sound; the scroll sound is left alone.
        /// </summary>
        public void StopSound()
        {
            movingInstance.Stop();
        }

        public void Update(float timeDelta)
        {
            if(currentState == States.GoingToPlace)
            {
                Vector2 dif = desiredLocation - currentAnimation.Position;
                dif.Normalize();
                // Moves at 125 units per second toward the speaking spot.
                currentAnimation.Position += dif * 125f * timeDelta;
                if (BaseGame.EnableSFX)
                {
                    movingInstance.Play();
                }

                // Arrival counts anywhere within 50 units rather than on an exact match, since the
                // fixed-speed step rarely lands exactly on the target.
                if(Vector2.Distance(currentAnimation.Position, desiredLocation) < 50f)
                {
                    currentState = States.Speaking;
                    movingInstance.Stop();
                }
            }
            else if(currentState == States.Speaking)
            {
                // Skipping the cutscene reveals the rest of the current string in one go. It uses
                // the same line-split rule and plays the scroll sound for each character.
                if (InputHandler.IgnoreCutScene)
                {
                    while (currentLength < text.Length)
                    {
                        textIncreaseTimer += timeDelta;
                        // The flag flips before the space is appended, so the space that triggers
                        // the split becomes the first character of the second line.
                        if (sentenceOne && currentText != null && currentText.Length > 24 && text[currentLength] == ' ')
                        {
                            sentenceOne = false;
                        }
                        textIncreaseTimer = 0;
                        if (sentenceOne)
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
                            scrollSound.Play();
                        }

                        // Raising the timer to 4 seconds lets short strings advance in this same
                        // update. A 30-character string has a 2.7-second limit, so the check below
                        // loads the next one right away. A string of 45 or more characters (4.05
                        // seconds) still waits.
                        if(speakingTimer < 4f)
                        {
                            speakingTimer = 4f;
                        }
                    }
                }

                // The plain talking animation plays only while the third string is showing. Every
                // other string uses the yell animation, placed where the previous animation was.
                if(currentTextIndex == 3)
                {
                    speakingAnimation.Position = currentAnimation.Position;
                    currentAnimation = speakingAnimation;
                }
                else
                {
                    yellAnimation.Layer = currentAnimation.Layer;
                    yellAnimation.Position = currentAnimation.Position;
                    currentAnimation = yellAnimation;
                }
                
                speakingTimer += timeDelta;

                if(speakingTimer >= TimeToChangeText)
                {
                    // Once every string has been shown, the boss leaves. An empty list reaches
                    // this on the first Speaking update.
                    if(currentTextIndex == listToSay.Count)
                    {
                        currentState = States.Leaving;
                    }
                    else
                    {
                        currentLength = 0;
                        currentText = "";
                        currentText2 = "";

                        sentenceOne = true;

                        text = listToSay[currentTextIndex];

                        // Example: a 40-character string stays 3.6 seconds, of which at least 2
                        // seconds go to revealing it at 0.05 seconds per character.
                        TimeToChangeText = text.Length * 0.09f;
                        ADebug.AddString("Time to change " + TimeToChangeText);

                        currentTextIndex++;
                        speakingTimer = 0;
                    }
                }

                // Normal reveal of one character per 0.05 seconds while any of the string remains
                // hidden.
                if(currentLength < text.Length)
                {
                    textIncreaseTimer += timeDelta;
                    if (sentenceOne && currentText != null && currentText.Length > 24 && text[currentLength] == ' ')
                    {
                        sentenceOne = false;
                    }

                    if (textIncreaseTimer >= characterAppearingLength)
                    {
                        textIncreaseTimer = 0;
                        if (sentenceOne)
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
                            scrollSound.Play();
                        }
                    }
                }
                changeDirTimer += timeDelta;
                // Reverses the sweep once dir passes -40 or 40, giving a smooth up-and-down drift
                // while speaking.
                if (goingUp)
                {
                    if (dir > -40)
                    {
                        dir -= 50f * timeDelta;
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
                        dir += 50f * timeDelta;
                    }
                    else
                    {
                        goingUp = !goingUp;
                    }
                }

                Vector2 pos = currentAnimation.Position;
                pos.Y += dir * timeDelta;
                currentAnimation.Position = pos;

                        
                // Animation frames advance only here and, while leaving, for the yell animation.
                currentAnimation.Update(timeDelta);
            }else if(currentState == States.Leaving)
            {
                // While leaving, the yell animation keeps playing until it reaches frame 5. The
                // talk animation then takes over at the same position and is no longer updated, so
                // it holds its current frame.
                if(currentAnimation.CurrentFrame == 5){
                    speakingAnimation.Position = currentAnimation.Position;
                    currentAnimation = speakingAnimation;
                }else{
                    if(currentAnimation == yellAnimation){
                        currentAnimation.Update(timeDelta);
                    }
                }
                Vector2 dif = desiredLocation2 - currentAnimation.Position;
                // Any horizontal offset makes the exit purely horizontal. The Y of both the step
                // and the target is pinned to the current height, so the distance check below
                // compares on X only.
                if(dif.X != 0)
                {
                    dif.Y = 0;
                    desiredLocation2.Y = currentAnimation.Position.Y;
                }
                // Faces the sprite right when the exit lies to the right.
                if(dif.X > 0)
                {
                    currentAnimation.spriteEffect = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
                }

                dif.Normalize();
                // Leaves at 300 units per second, faster than the 125 used to arrive.
                currentAnimation.Position += dif * 300f * timeDelta;

                // Finished stops all drawing, and callers can poll CurrentState to learn that the
                // cutscene is over.
                if(Vector2.Distance(currentAnimation.Position, desiredLocation2) < 50f)
                {
                    currentState = States.Finished;
                }
            }
        }

        public void Draw()
        {
            if(currentState == States.Finished)
            {
                return;
            }

            currentAnimation.Draw();

            // The bubble and its text appear only while Speaking and not during a fade-out.
            if (BaseGame.fade.CurrentState != Fade.FadeStates.Out && currentState == States.Speaking)
            {
                //calculate the position of the bubble
                speechBubble.position = currentAnimation.Position + new Vector2(160,-60);
                speechBubble.Draw();
                // Each line is centered on the bubble by subtracting half its measured size from
                // the bubble's center. A single line sits 10 units below center; with two lines,
                // the second sits 25 units below the first.
                if (sentenceOne)
                    aText.Draw(currentText, new Vector2(0, 10) + speechBubble.position + new Vector2(speechBubble.Width / 2f, speechBubble.Height / 2f) - aText.Font.MeasureString(currentText) / 2, Color.Red, 0.0f, Vector2.Zero, new Vector2(1.0f), 1);
                else
                {
                    aText.Draw(currentText, new Vector2(0, 0) + speechBubble.position + new Vector2(speechBubble.Width / 2f, speechBubble.Height / 2f) - aText.Font.MeasureString(currentText) / 2, Color.Red, 0.0f, Vector2.Zero, new Vector2(1.0f), 1);
                    aText.Draw(currentText2, new Vector2(0, 25) + speechBubble.position + new Vector2(speechBubble.Width / 2f, speechBubble.Height / 2f) - aText.Font.MeasureString(currentText2) / 2, Color.Red, 0.0f, Vector2.Zero, new Vector2(1.0f), 1);
                }
            }
        }
    }
}
