/*
 * Owns a level's magnets and the openers linked to them, builds each one from references stored by
 * Load, and updates, draws and removes them together. Load must run before any Add method, since
 * those pass its stored sprite batch, world, player and managers to Magnet.Load and give its two
 * opener textures to each opener. Clear removes each magnet's two physics bodies from the world,
 * lets each opener clear itself and empties both lists for the next level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using DrateDex;
using Microsoft.Xna.Framework;

namespace Cubicity
{
    class MagnetManager
    {
        /// <summary>
        /// The 3 is only an initial capacity; the list grows as magnets are added.
        /// </summary>
        List<Magnet> magnets = new List<Magnet>(3);
        /// <summary>
        /// Stores the references used by every later Add call and loads the two opener textures
        /// once, to be shared by all openers.
        /// </summary>
        public void Load(Player player, SpriteBatch spriteBatch, ContentManager content, World world, ObjectsManager objectsManager, Vector2 targetResolution, PortalsManager portalsManager, ATexture atexture)
        {
            this.player = player;
            this.spriteBatch = spriteBatch;
            this.content = content;
            this.world = world;
            this.objectsManager = objectsManager;
            this.targetResolution = targetResolution;
            this.portalsManager = portalsManager;
            this.magnetOpenerTex = atexture.Load("Textures\\Magnet\\magnet button");
            this.magnetOpenerColTex = atexture.Load("Textures\\Door\\door button col");
            this.atexture = atexture;
        }
        List<MagnetOpener> magnetsOpeners = new List<MagnetOpener>(3);
        Player player;
        SpriteBatch spriteBatch;
        ContentManager content;
        World world;
        ObjectsManager objectsManager;
        Vector2 targetResolution;
        PortalsManager portalsManager;

        Texture2D magnetOpenerTex;
        Texture2D magnetOpenerColTex;
        ATexture atexture;
        /// <summary>
        /// Adds a magnet with no opener.
        /// </summary>
        public void AddMagnet(Direction direction, Vector2 position)
        {
            Magnet tempMagnet = new Magnet(spriteBatch);
            tempMagnet.Load(spriteBatch, content, world, player, objectsManager, direction, position, targetResolution, portalsManager, atexture);
            this.magnets.Add(tempMagnet);
        }
        /// <summary>
        /// Adds one magnet and one opener bound to that magnet.
        /// </summary>
        public void AddMagnetWithOpener(Direction direction, Vector2 magnetPosition, Vector2 openerPosition)
        {
            Magnet tempMagnet = new Magnet(spriteBatch);
            tempMagnet.Load(spriteBatch, content, world, player, objectsManager, direction, magnetPosition , targetResolution, portalsManager, atexture);
            this.magnets.Add(tempMagnet);

            MagnetOpener magnetOpener = new MagnetOpener();
            magnetOpener.Texture = magnetOpenerTex;
            magnetOpener.magnetOpenerColTex = magnetOpenerColTex;
            magnetOpener.Initialize(openerPosition, world, atexture, tempMagnet);
            magnetsOpeners.Add(magnetOpener);
        }

        /// <summary>
        /// Adds one magnet per pair of direction and position, all bound to a single opener. If the
        /// counts differ, an error is logged and nothing is added, e.g. 2 directions with 3
        /// positions builds no magnet.
        /// </summary>
        public void AddMagnetsWithOpener(List<Direction> directions, List<Vector2> magnetPositions, Vector2 openerPosition)
        {
            if (directions.Count != magnetPositions.Count)
            {
                ADebug.AddString("Error in magnets manager ", Color.Red);
                return;
            }

            List<Magnet> tempMagnets = new List<Magnet>();
            for (int i = 0; i < directions.Count; i++)
            {
                Magnet tempMagnet = new Magnet(spriteBatch);
                tempMagnet.Load(spriteBatch, content, world, player, objectsManager, directions[i], magnetPositions[i], targetResolution, portalsManager, atexture);
                tempMagnets.Add(tempMagnet);
            }
            this.magnets.AddRange(tempMagnets);

            MagnetOpener magnetOpener = new MagnetOpener();
            magnetOpener.Texture = this.magnetOpenerTex;
            magnetOpener.magnetOpenerColTex = magnetOpenerColTex;
            magnetOpener.Initialize(openerPosition, world, atexture, tempMagnets);
            magnetsOpeners.Add(magnetOpener);
        }

        /// <summary>
        /// Magnets update before the openers that control them.
        /// </summary>
        public void Update(float timeDelta)
        {
            for (int i = 0; i < magnets.Count; i++)
                magnets[i].Update(timeDelta);

            for (int i = 0; i < magnetsOpeners.Count; i++)
                magnetsOpeners[i].Update();
        }

        public void Draw()
        {
            for (int i = 0; i < magnets.Count; i++)
                magnets[i].Draw();

            for (int i = 0; i < magnetsOpeners.Count; i++)
                magnetsOpeners[i].Draw();
        }
        /// <summary>
        /// Removes both bodies of each magnet from the physics world before dropping the magnets,
        /// then clears each opener before emptying that list.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < magnets.Count; i++)
            {
                world.RemoveBody(magnets[i].body);
                world.RemoveBody(magnets[i].SensorBody);
            }
                
            magnets.Clear();

            for (int i = 0; i < magnetsOpeners.Count; i++)
                magnetsOpeners[i].Clear();
            magnetsOpeners.Clear();
        }
    }
}
