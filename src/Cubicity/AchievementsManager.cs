/*
 * Queues achievement pop-up rows and shows them one at a time. AddOne builds, loads and appends a
 * row for the given achievement. Update works only on the head of the queue: it starts the head if
 * it is not appearing, updates it, and drops it once it stops appearing. Draw renders every queued
 * row.
 */
namespace Cubicity
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    public class AchievementsManager 
    {
        List<AchievementGUI> achievementsGUI = new List<AchievementGUI>(3);
        SpriteBatch spriteBatch;
        ContentManager content;

        public AchievementsManager(SpriteBatch spriteBatch, ContentManager content)
        {
            this.spriteBatch = spriteBatch;
            this.content = content;
        }

        public void AddOne(Achievements.AchievementsType currentAchievement)
        {
            AchievementGUI newRow = new AchievementGUI(spriteBatch, content);

            // The achievement enum value, cast to int, is what selects the row's content in Load.
            newRow.Load((int)currentAchievement);

            achievementsGUI.Add(newRow);
        }

        public void Update(GameTime gameTime)
        {

            float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (achievementsGUI.Count > 0)
            {
                // The head is started when it is not yet appearing. After its Update, a false
                // GetAppear means it has finished, so it is removed and the next row starts on the
                // following frame.
                if (achievementsGUI[0].GetAppear == false)
                {
                    achievementsGUI[0].Appear();
                }
                achievementsGUI[0].Update(timeDelta);

                if (achievementsGUI[0].GetAppear == false)
                {
                    achievementsGUI.RemoveAt(0);
                }
            }
        }

        public void Draw(GameTime gameTime)
        {
            // Draw walks every queued row, not only the head that Update drives.
            for (int i = 0; i < achievementsGUI.Count; i++)
            {
                achievementsGUI[i].Draw();
            }
        }
    }
}
