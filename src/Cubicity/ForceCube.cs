/*
 * Pushes nearby objects away from this cube on each update while the cube itself is in the free
 * Physician state, with a push that grows as the distance shrinks. Initialize hands it the level's
 * shared object list, which Update scans. Update then falls through to the base GameObject.Update
 * for the usual state handling.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Factories;

namespace Cubicity
{
    class ForceCube : Cube
    {
        /// <summary>
        /// Radius in the same units as Position; objects at or beyond it get no push.
        /// </summary>
        float maxDistanceToApplyForce = 300;
        public float MaxDistanceToApplyForce
        {
            get
            {
                return maxDistanceToApplyForce;
            }
            set
            {
                maxDistanceToApplyForce = value;
            }
        }
        float forcePower = 15f;
        /// <summary>
        /// The setter divides by three while the getter returns the stored value, so assigning 45
        /// reads back as 15.
        /// </summary>
        public float ForcePower
        {
            get
            {
                return forcePower;
            }
            set
            {
                forcePower = value / 3f;
            }
        }
        List<GameObject> gameObjects;

        /// <summary>
        /// Must run before Update reaches the Physician branch, since that branch walks this list;
        /// the list reference is stored, so later additions to it are seen.
        /// </summary>
        public void Initialize(List<GameObject> gameObjectsInLevel)
        {
            gameObjects = gameObjectsInLevel;
            this.CurrentTextureType = TexturesTypes.Usual;
        }

        public override void Update(float timeDelta)
        {
            if (this.currentState == States.Physician)
            {
                for (int i = 0; i < gameObjects.Count; i++)
                {
                    // Only other free objects are pushed; Wood-textured ones are skipped.
                    if (gameObjects[i] != this && gameObjects[i].CurrentState == States.Physician && gameObjects[i].CurrentTextureType != TexturesTypes.Wood)
                    {
                        float dist = Vector2.Distance(gameObjects[i].Position, Position);
                        if (dist < maxDistanceToApplyForce)
                        {
                            Vector2 direction = gameObjects[i].Position - Position;
                            direction.Normalize();
                            // The magnitude is forcePower * max / dist, pointing away from this
                            // cube: with the defaults 15 and 300, an object 150 away gets 30 and
                            // one 30 away gets 150.
                            gameObjects[i].physicsBody.ApplyForce(direction * forcePower / (dist / maxDistanceToApplyForce));
                        }
                    }
                }
            }
            base.Update(timeDelta);
        }
    }
}
