/*
 * Owns every door in a level. Load fetches the shared door textures and sound once, AddDoor builds
 * a door from them and registers it, and Update, Draw and Clear walk the list in insertion order.
 * Load must run before AddDoor, since each new door takes these assets.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DrateDex;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using FarseerPhysics.Dynamics;

namespace Cubicity
{
    class DoorManager : Manager
    {
        private List<Door> doors = new List<Door>(5);

        // The textures
        Texture2D doorOpenerColTex, doorOpenerTex, doorTex, doorObstacleTex;

        ATexture atexture;

        SoundEffect doorSoundEffect;

        // Loads all the textures
        public void Load(ATexture atexture, ContentManager contentManager)
        {
            this.atexture = atexture;

            // Load all the textures
            doorOpenerTex = atexture.Load(@"Textures\Door\door button");
            doorOpenerColTex = atexture.Load(@"Textures\Door\door button col");
            doorTex = atexture.Load(@"Textures\Door\door top");
            doorObstacleTex = atexture.Load(@"Textures\Door\door wall");

            doorSoundEffect = contentManager.Load<SoundEffect>(@"sounds\effects\CUB_SFX_Doors_001");
        }

        public Door AddDoor(Vector2 doorPosition, Vector2 openerPosition, World world)
        {
            Door door = new Door();

            door.DoorTex = doorTex;
            door.DoorObstacleTex = doorObstacleTex;
            door.DoorOpenerTex = doorOpenerTex;
            door.DoorOpenerColTex = doorOpenerColTex;

            // Each door gets its own SoundEffectInstance from the single loaded effect, so doors
            // can play their sound independently of one another.
            door.Initialize(doorPosition, openerPosition, world, atexture, doorSoundEffect.CreateInstance());

            doors.Add(door);

            return door;
        }

        /// <summary>
        /// Same as the other overload, but it also passes maximumHeight to Door.Initialize.
        /// </summary>
        public Door AddDoor(Vector2 doorPosition, Vector2 openerPosition, World world, float maximumHeight)
        {
            Door door = new Door();

            door.DoorTex = doorTex;
            door.DoorObstacleTex = doorObstacleTex;
            door.DoorOpenerTex = doorOpenerTex;
            door.DoorOpenerColTex = doorOpenerColTex;

            door.Initialize(doorPosition, openerPosition, world, atexture, doorSoundEffect.CreateInstance(), maximumHeight);

            doors.Add(door);

            return door;
        }

        public void Clear(World world)
        {
            for (int i = 0; i < doors.Count; i++)
            {
                // Each door is handed the world so it can clear itself from it before the list
                // drops the door.
                doors[i].Clear(world);
            }

            doors.Clear();
        }

        // Update the doors
        public override void Update(float timeDelta)
        {
            for (int i = 0; i < doors.Count; i++)
            {
                doors[i].Update(timeDelta);
            }
        }

        // Draw them
        public override void Draw()
        {
            for(int i = 0; i < doors.Count; i++)
            {
                doors[i].Draw();
            }
        }
    }
}
