/*
 * Collectible is a GameObject that adds a field for which of two kinds it is, Logo or Scientist,
 * and a got flag that starts false.
 */
using FarseerPhysics.Dynamics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Cubicity
{
    class Collectible : GameObject
    {
        public enum CollectibleType { Logo, Scientist };
        public CollectibleType currentType;

        public bool got = false;
        public Collectible()
        {
        }
    }
}
