/*
 * Drives a portal-gun projectile through its physics contacts. The bullet reflects off level
 * obstacles listed as reflecting, opens a portal on other static surfaces, and passes through
 * dynamic bodies and doors. Each frame the caller passes an in-portal flag through Update, and the
 * collision callback reads it to decide whether to consume the bullet without placing a portal.
 * The PortalsManager supplied at construction receives the new portal's position, normal and
 * owning body.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Common;
using FarseerPhysics.Collision;
using DrateDex;

namespace Cubicity
{
    /// <summary>
    /// To use with the portal gun
    /// </summary>
    class PortalBullet : Bullet
    {
        /// <summary>
        /// Receives ActivatePortalTwo when the bullet lands on a non-reflecting static surface.
        /// </summary>
        PortalsManager portalsManager;

        /// <summary>
        /// Set by Update(timeDelta, objectInPortal) and read by BulletCollided, so it holds the
        /// value from the latest Update call.
        /// </summary>
        bool objectInPortal = false;


        public PortalBullet(SpriteBatch spriteBatch, ContentManager contentManager, PortalsManager portalsManager)
            : base(spriteBatch, contentManager)
        {
            this.portalsManager = portalsManager;

            // Replaces the collision handler so that contacts are routed to BulletCollided.
            onCollision = new OnCollision(BulletCollided);
        }


        public override void Load(FarseerPhysics.Dynamics.World world, FarseerPhysics.Dynamics.Body playerCollisionBody, FarseerPhysics.Dynamics.Body playerCollisionBody2,Portal[] portals)
        {
            this.Width = 60;
            this.Height = 60;
            // Width-40 gives a circle of radius 20 display units, smaller than the 60 by 60
            // sprite.
            this.body = BodyFactory.CreateCircle(world, ConvertUnits.ToSimUnits(Width-40), 1);
            base.Load(world, playerCollisionBody, playerCollisionBody2, portals);

            // Centres the sprite on the body, at (30, 30) for the 60 by 60 size.
            origin = new Vector2(Width / 2f, Height / 2f);

            this.body.UserData = ("WeaponBullet");
        }


        /// <summary>
        /// Updates the object, passing a boolean telling is the object is inside a portal.
        /// And saves the instance for the previous frame too.
        /// </summary>
        public void Update(float timeDelta, bool objectInPortal)
        {
            this.objectInPortal = objectInPortal;

            Update(timeDelta);
        }


        /// <summary>
        /// Returning false disables the contact so the bullet passes through; returning true lets
        /// Farseer resolve it.
        /// </summary>
        bool BulletCollided(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            if (fixtureB.IsSensor && fixtureB.Body.UserData != null && fixtureB.Body.UserData.GetType()==typeof(Door))
                return false;
           

            // Once the bullet has been in a portal, any contact consumes it without placing
            // another portal.
            if (objectInPortal)//if the bullet is in the portal, this is for the previous frame. So the player won't set two portals
            {
                Deactivate();
                return true;
            }

            else if (fixtureB.Body.UserData != null && fixtureB.Body.UserData.GetType().BaseType==typeof(GameObject))
                return false;

            else if (fixtureB.Body.BodyType != BodyType.Dynamic)
            {
                Vector2 normal;
                FarseerPhysics.Common.FixedArray2<Vector2> points;


                contact.GetWorldManifold(out normal, out points);

               
                List<DynamicReflectingObstacle> reflectingObstacles = LevelBuilder.Me.ReflectingObstacles;

                for (int i = 0; i < reflectingObstacles.Count; i++)
                {
                    if (fixtureB.Body == reflectingObstacles[i].Body)
                    {

                        // Mirrors the travel direction about the contact normal, then renormalizes
                        // it to unit length.
                        direction = (Vector2.Reflect(direction, normal));

                        direction.Normalize();

                        this.body.Rotation = RotationClass.TurnToFace(direction, body.Rotation);

                        // Moves the body half a simulation unit along the new direction, away from
                        // the surface it hit.
                        body.Position += direction / 2;

                        rotation = this.body.Rotation;

                        lastBodyCollidedWith = fixtureB.Body;
                        ADebug.AddString("reflection");
                        return true;
                    }

                }


                Vector2 point1=new Vector2(points[0].X,points[0].Y);       

                // Taking absolute values lets one test cover walls, floors and ceilings whatever
                // the sign of the normal.
                Vector2 norm=MathUtils.Abs(normal);

                // The bullet is used up on every non-reflecting static hit, even when no portal is
                // placed.
                Deactivate();

                Manifold manifold;
                contact.GetManifold(out manifold);

                  // Places a portal only on near axis-aligned surfaces: a normal of (0, -1) gives
                  // 1 - 0 = 1 > 0.95 and opens one, while (0.7, 0.7) gives 0 and only ends the
                  // bullet.
                  if (norm.X - norm.Y > 0.95f || norm.Y - norm.X > 0.95f)
                  {
                         portalsManager.ActivatePortalTwo(ConvertUnits.ToDisplayUnits(ref point1), normal, 0, fixtureB.Body);
                  }
            
            }

            else
            {
                // Disables further contact between this dynamic body and the bullet, so later
                // frames pass through it too.
                fixtureB.IgnoreCollisionWith(fixtureA);
                return false;
            }

            return true;
        }


    }
}
