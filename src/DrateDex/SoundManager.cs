/*
 * Stores the content manager passed to its constructor and creates empty private lists for songs
 * and sound effects.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace DrateDex
{
    class SoundManager
    {
        private ContentManager contentManager;
        private List<Song> songs = new List<Song>();
        private List<SoundEffect> soundEffects = new List<SoundEffect>();

        public SoundManager(ContentManager contentManager)
        {
            this.contentManager = contentManager;
        }
    }
}
