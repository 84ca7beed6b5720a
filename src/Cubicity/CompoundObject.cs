/*
 * Welds a group of game objects into one rigid compound with Farseer weld joints, and can undo the
 * group later. Initialize welds bodies in pairs chosen through the indices list, then takes in the
 * members and joints of any compound a member already belonged to. Finally it points every member
 * at this instance. Seperate removes each stored joint from the world and clears every member's
 * link back to the group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics.Joints;
using Microsoft.Xna.Framework.Graphics;

namespace Cubicity
{
    class CompoundObject
    {
        public List<GameObject> objects;
        public List<int> indices;

        List<WeldJoint> weldJoints = new List<WeldJoint>();

        World world;

        /// <summary>
        /// indices holds pairs, where entry 2i is the anchor body and entry 2i+1 is the body it
        /// welds to, so n objects need at least 2(n-1) entries. For example, 3 objects with
        /// {0,1,1,2} weld object 0 to object 1 and object 1 to object 2. objects refers to the
        /// caller's list, so members appended below also appear in that list.
        /// </summary>
        public void Initialize(List<GameObject> gameObjects, World world, ObjectsManager objectsManager, List<int> indices)
        {
            objects = gameObjects;
            this.world = world;
            this.indices = indices;

            // This gives n-1 joints for n objects, counted before any members are taken in from
            // other compounds.
            for (int i = 0; i < objects.Count - 1; i++)
            {
                Body b1 = gameObjects[indices[i * 2 + 1]].physicsBody;
                Body b2 = gameObjects[indices[i * 2]].physicsBody;
                // The world-space offset from b1 to b2 is rotated by -b1.Rotation into b1's local
                // frame. For example, with b1 turned 90° and an offset of (1,0), cos is 0 and sin
                // is -1, giving (0,-1).
                Vector2 localAnchorA = b2.Position - b1.Position;
                Vector2 localAnchorB = Vector2.Zero;
                float angle = -b1.Rotation;
                float cos = (float)Math.Cos(angle);
                float sin = (float)Math.Sin(angle);
                localAnchorB.X = (localAnchorA.X * cos - localAnchorA.Y * sin);
                localAnchorB.Y = (localAnchorA.X * sin + localAnchorA.Y * cos);

                // b2 is anchored at its own origin and b1 at the rotated offset, so the weld holds
                // both bodies in their current relative placement.
                WeldJoint weldJoint = new WeldJoint(b2, b1, Vector2.Zero, localAnchorB);
                weldJoints.Add(weldJoint);
                gameObjects[indices[i * 2 + 1]].WeldJoints.Add(weldJoint);
                gameObjects[indices[i * 2]].WeldJoints.Add(weldJoint);
                world.AddJoint(weldJoint);
            }

            // if there was any compound object in my collection add its gameobjects and weld joints to the current list. Because melting can be happened recursivly
            for (int i = 0; i < objects.Count; i++)
            {
                // The loop bound is reread each pass, so members appended from another compound
                // are checked too, which merges nested groups. The Contains checks keep both lists
                // free of duplicates.
                if (objects[i].IsCompoundObject)
                {
                    for (int j = 0; j < objects[i].CompoundObject.objects.Count; j++)
                    {
                        if(!objects.Contains(objects[i].CompoundObject.objects[j]))
                            objects.Add(objects[i].CompoundObject.objects[j]);
                    }
                    for (int j = 0; j < objects[i].CompoundObject.weldJoints.Count; j++)
                    {
                        if(!weldJoints.Contains(objects[i].CompoundObject.weldJoints[j]))
                            weldJoints.Add(objects[i].CompoundObject.weldJoints[j]);
                    }
                }
            }
            // This runs after the merge, so members taken in from an older compound now point at
            // this one.
            for (int i = 0; i < objects.Count; i++)
            {
                objects[i].IsCompoundObject = true;
                objects[i].CompoundObject = this;
            }
        }

        /// <summary>
        /// Joints are removed from the world but stay in weldJoints and in each member's WeldJoints
        /// list.
        /// </summary>
        public void Seperate()
        {
            for (int i = 0; i < weldJoints.Count; i++)
            {
                world.RemoveJoint(weldJoints[i]);
            }
            for (int i = 0; i < objects.Count; i++)
            {
                objects[i].IsCompoundObject = false;
                objects[i].CompoundObject = null;
            }
        }
    }
}
