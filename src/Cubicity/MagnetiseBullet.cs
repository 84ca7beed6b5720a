/*
 * A bullet that flips the IsMagnet flag of a game object it hits, if that object is in the
 * Physician or OnPlane state. The constructor installs BulletCollided as the collision handler.
 * Load gives the bullet a small circular body tagged "WeaponBullet". Each contact then decides
 * whether the bullet deactivates, passes through or keeps the contact.
 */
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using DrateDex;

namespace Cubicity
{
    class MagnetiseBullet : Bullet
    {
        public MagnetiseBullet(SpriteBatch spriteBatch, ContentManager content)
            : base(spriteBatch, content)
        {
            onCollision = new OnCollision(
            BulletCollided);
        }

        /// <summary>
        /// Sets a 60 by 60 size and a 0.125-radius circle body before base.Load runs. The origin is
        /// moved 20 pixels below the centre.
        /// </summary>
        public override void Load(World world, Body playerCollisionBody, Body playerCollisionBody2, Portal[] portals)
        {
            base.Width = 60;
            base.Height = 60;

            this.body = BodyFactory.CreateCircle(world, 0.125f, 1f);
            base.Load(world, playerCollisionBody, playerCollisionBody2, portals);
            origin = new Vector2(base.Width / 2f, base.Height / 2f + 20);
            // RocketShooter's collision handler looks for this exact string when it checks for
            // bullets.
            body.UserData = "WeaponBullet";
        }

        public void Update(float timeDelta)
        {
            base.Update(timeDelta);
        }

        bool BulletCollided(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            // For a non-dynamic body, a repeat contact with lastBodyCollidedWith is ignored. Any
            // other contact deactivates the bullet and clears that record.
            if (fixtureB.Body.BodyType != BodyType.Dynamic)
            {
                Vector2 normal;
                FarseerPhysics.Common.FixedArray2<Vector2> points;
                contact.GetWorldManifold(out normal, out points);
                if (lastBodyCollidedWith == fixtureB.Body)
                {
                    return false;
                }

                ADebug.AddString("Static disable");
                Deactivate();
                lastBodyCollidedWith = null;
            }
            else
            {
                bool shouldBreak = false;
                // Hitting either portal body keeps the contact and leaves the bullet active.
                for (int i = 0; i < 2; i++)
                {
                    if (fixtureB.Body == portals[i].PhysicsBody)
                        shouldBreak = true;
                }

                // A dynamic body with no UserData simply stops the bullet.
                if (!shouldBreak && fixtureB.Body.UserData == null)
                {
                    Deactivate();
                    ADebug.AddString("Deactivated yea");
                }

                if (shouldBreak)
                    return true;

                lastBodyCollidedWith = null;

                if (fixtureB.Body.UserData != null)
                {
                    // Only the direct base type is compared. A subclass of GameObject such as
                    // Collectible matches, but a class derived from Collectible would not.
                    if (fixtureB.Body.UserData.GetType().BaseType == typeof(GameObject) || fixtureB.Body.UserData.GetType().BaseType == typeof(Cube))
                    {
                        if (((GameObject)fixtureB.Body.UserData).CurrentState == GameObject.States.Physician || ((GameObject)fixtureB.Body.UserData).CurrentState == GameObject.States.OnPlane)
                        {
                            GameObject hittedGameObject = (GameObject)fixtureB.Body.UserData;
                            hittedGameObject.IsMagnet = !hittedGameObject.IsMagnet;
                            ADebug.AddString(" is magnet " + hittedGameObject.IsMagnet);

                            Deactivate();
                        }
                    }
                }

                // Dynamic contacts are always cancelled, so the bullet never pushes the bodies it
                // passes through.
                return false;
            }

            return true;
        }
    }
}
