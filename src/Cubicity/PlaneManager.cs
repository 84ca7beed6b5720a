/*
 * Holds flying planes that share one texture loaded from "Textures\\flyingmagnet". Load must run
 * before AddPlane, because AddPlane passes the stored world, texture and resolution to
 * Plane.Initialize. Update and Draw forward to each plane in list order. Clear removes each body
 * from the world and then empties the list.
 */
#region Using Statements
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using FarseerPhysics.Factories;
using DrateDex;

#endregion

namespace Cubicity
{
    class PlaneManager : Manager
    {
        /// <summary>
        /// The initial capacity is 3; the list grows if more planes are added.
        /// </summary>
        List<Plane> planes = new List<Plane>(3);
        Texture2D planesTexture;
        ATexture atexture;
        World world;
        Vector2 targetResolution;
        Player player;
        public void Load(World world, ATexture atexture, ref Vector2 targetResolution,Player player)
        {
            planesTexture = atexture.Load("Textures\\flyingmagnet");
            this.targetResolution = targetResolution;
            this.world = world;
            this.atexture = atexture;
            this.player = player;
        }
        public void AddPlane(Vector2 position)
        {
            Plane p = new Plane();
            p.Initialize(world, position, planesTexture, ref targetResolution);
            planes.Add(p);
        }
        /// <summary>
        /// This overload also passes startPos and endPos through to Plane.Initialize.
        /// </summary>
        public void AddPlane(Vector2 position, float startPos, float endPos)
        {
            Plane p = new Plane();
            p.Initialize(world, position, planesTexture,ref targetResolution,startPos,endPos);
            planes.Add(p);
        }
        public override void Draw()
        {
            for (int i = 0; i < planes.Count; i++)
            {
                // Each plane is drawn through PhysicsDraw from its body and its own DrawingLayer.
                atexture.PhysicsDraw(planesTexture, planes[i].body, planes[i].DrawingLayer);
            }
        }
        public override void Update(float timeDelta)
        {
            for (int i = 0; i < planes.Count; i++)
            {
                planes[i].Update(timeDelta);
            }
        }
        public void Clear()
        {
            for (int i = 0; i < planes.Count; i++)
            {
                // Bodies are removed from the world first, because clearing the list alone would
                // leave them in the simulation.
                world.RemoveBody(planes[i].body);
            }
            planes.Clear();
        }

        public void SetGameObjects(List<GameObject> gameobjects)
        {
            for (int i = 0; i < planes.Count; i++)
            {
                // Only planes present at this call receive the list; planes added afterwards do
                // not.
                planes[i].SetGameObjects(gameobjects);
            }
        }
    }
}
