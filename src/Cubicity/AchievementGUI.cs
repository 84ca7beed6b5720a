/*
 * Shows an achievement banner that fades in, holds, then fades out, and plays a sound when it is
 * triggered. Load must run before Appear or Draw, because it loads the texture and font helper,
 * sets the size and stores the index that the parameterless Appear uses. Either Appear overload
 * restarts the timer and alpha. Update moves alpha each frame, and Draw renders only while the
 * appear flag is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DrateDex;
using Microsoft.Xna.Framework.Content;

namespace Cubicity
{
    class AchievementGUI:ITexture
    {
        /// <summary>
        /// Seconds since the last Appear; the fade-out begins once this reaches timeToAppear.
        /// </summary>
        float timer;
        const float timeToAppear = 3;
        bool appear;
        float alpha = 1;
        const float alphaSpeed = 1;
        string title;
        AText aText;
        SoundEffect soundEffect;
        int currentAchi;


        public bool GetAppear { get { return appear; } }


        public AchievementGUI(SpriteBatch spriteBatch, ContentManager content)
            : base(spriteBatch, content)
        {
            position = new Vector2(820, 820);
            layer = 0.99f;
            soundEffect = content.Load<SoundEffect>("Sounds\\effects\\CUB_SFX_Achievement_001");
        }

        public void Load(int ach)
        {
            texture = content.Load<Texture2D>("Textures\\GUI\\achievement");
            aText = new AText(content, "Text\\MenuFont", spriteBatch);

            Width = texture.Width;
            Height = texture.Height;
            currentAchi = ach;

        }

        public void Appear(Achievements.AchievementsType currentAchievement)
        {
            timer = 0;
            appear = true;
            // The enum's integer value indexes the titles table, so the enum order must match the
            // table order.
            title = Achievements.AchievementsTitles[(int)currentAchievement];
            alpha = 0;
            if (BaseGame.EnableSFX)
                soundEffect.Play();

            // Alpha is 0 here, so nothing shows until Update raises it.
            color = Color.White * alpha;
        }


        public void Appear()
        {
            timer = 0;
            appear = true;
            title = Achievements.AchievementsTitles[currentAchi];
            alpha = 0;
            if (BaseGame.EnableSFX)
                soundEffect.Play();

            color = Color.White * alpha;
        }


        public void Update(float timeDelta)
        {
            ADebug.AddString("alpha " + alpha);

            if (appear)
            {

                timer += timeDelta;

                // For the first 3 seconds alpha rises by 1 per second. After that it falls by 1.5
                // per second, and the banner hides at 0.1 or below, about 0.6 seconds after
                // starting from full.
                if (timer >= timeToAppear)
                {

                    if (alpha >= 0)
                        alpha -= alphaSpeed * timeDelta * 1.5f;

                    if (alpha <= 0.1)
                        appear = false;

                }
                else
                {
                    if (alpha < 1)
                        alpha += alphaSpeed * timeDelta;
                }
            }

            // Draw multiplies this already faded color by alpha again, so at alpha 0.5 the text
            // color is scaled to 0.25.
            color = Color.Cyan * alpha;
        }

        public void Draw()
        {
            if (appear)
            {
                base.Draw();

                aText.Draw("Achievement!", new Vector2(950, 855), color * alpha,
                    0, Vector2.Zero, new Vector2(0.5f, 0.5f), 1);

                // MeasureString divided by 4 is half the size at the 0.5 draw scale, so the title
                // is centred on (1015, 910); a title 200 pixels wide spans 965 to 1065.
                aText.Draw(title, new Vector2(1015, 910)
                     - aText.Font.MeasureString(title) / 4
                   , color * alpha,
                    0, Vector2.Zero, new Vector2(0.5f, 0.5f), 1);
            }

        }
    }

}
