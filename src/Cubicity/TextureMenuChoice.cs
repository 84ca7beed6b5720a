/*
 * A menu entry whose texture is loaded through ATexture when it is constructed. It also holds a
 * position, size decreases and an Enabled flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using DrateDex;

namespace Cubicity
{
    public class TextureMenuChoice
    {

        public Texture2D texture;
        public Vector2 position;

        public int WidthDecrease;
        public int HeightDecrease;

        public bool Enabled = true;

        public TextureMenuChoice(string path, ATexture aTexture)
        {
            texture = aTexture.Load(path);            
        }
    }
}
