/*
 * Shows a tip panel with lines of text. AddText appends a line, shows the panel at full opacity
 * and places it. Deactive starts a fade, while InstaDeactive hides the panel at once.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using DrateDex;

namespace Cubicity
{
    class Sign : ITexture
    {
        const float fontSize = 0.6f;
        List<string> text;
        AText aText;
        bool active;
        float alpha = 1.0f;
        public Sign(SpriteBatch batch, ContentManager content)
            : base(batch, content)
        {
            text = new List<string>();
            layer = 0.01f;
        }

        public void Load()
        {
            position = new Vector2(700, 540);
            Load("Textures\\GUI\\tips3b");
            aText = new AText(content, "Text\\Menufont", spriteBatch);
            alpha = 0;
            // Draws at 80% size, so a 500 pixel texture draws 400 pixels wide.
            Width = (int)(Width / 1.25f);
            Height = (int)(Height / 1.25f);
        }

        public void AddText(string text)
        {
            AddText(text, Vector2.Zero);
        }

        public void AddText(string text, Vector2 AddPosition)
        {
            active = true;
            this.text.Add(text);
            alpha = 1.0f;
            // Overrides the position set in Load.
            position = AddPosition + new Vector2(700, 650);
        }

        public void Clear()
        {
            text.Clear();
        }

        public void Deactive()
        {
            active = false;
        }

        public void InstaDeactive()
        {
            alpha = 0.0f;
            active = false;
        }

        public void Update(float timeDelta)
        {
            if (!active)
                if (alpha > 0)
                    alpha -= timeDelta * 0.4f;
            color = Color.White * alpha;
        }

        public void Draw()
        {
            for (int i = 0; i < text.Count; i++)
                aText.Draw(text[i], position + new Vector2(310, 75 + i * 50) -
                    aText.Font.MeasureString(text[i]) / 2.0f * fontSize - (text.Count - 1) * new Vector2(0, 20), Color.Black * alpha, 0, Vector2.Zero, new Vector2(fontSize), layer + 0.00001f);

            base.Draw();
        }

    }
}
