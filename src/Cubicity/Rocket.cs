/*
 * Runs a missile projectile that explodes on impact and can hurt the player. Load sets up the
 * sprite, the explosion sound, a five-frame explosion animation and a thin rectangular body. The
 * collision callback chooses between passing through and exploding based on the body type, mass
 * and whether the body belongs to the objects manager. Update keeps the explosion animation
 * running after the rocket is deactivated, and Draw shows the explosion and the rocket sprite
 * turned half a turn. SetObjectsManager must be called before a light dynamic body is hit at speed
 * factor 1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Common;
using DrateDex;
using Microsoft.Xna.Framework.Audio;

namespace Cubicity
{
    /// <summary>
    /// here we build a missile bullet which explodes when it hits something
    /// updated by the missile launcher
    /// </summary>
    class Rocket : Bullet
    {
        public float ChangeDirTimer
        {
            get;
            set;
        }

        /// <summary>
        /// Set to true when an active rocket is found in a portal during Update. This class never
        /// sets it back to false.
        /// </summary>
        public bool WasInPortal
        {
            get;
            set;
        }


        Player player;

        ObjectsManager objectsManager;

        SoundEffect explosion;

        Animation explosionAnim;

        public Rocket(SpriteBatch spriteBatch, ContentManager contentManager, Player player)
            : base(spriteBatch, contentManager)
        {
            this.player = player;

            onCollision = new OnCollision(BulletCollided);
        }

        public void Load(FarseerPhysics.Dynamics.World world,  Body playerCollisionBody, Body playerCollisionBody2,Portal[] portals,ATexture aTexture)
        {
            Load("Textures\\Enemies\\rocket");
            this.explosion = content.Load<SoundEffect>("Sounds\\effects\\CUB_SFX_Explosion_001");

            explosionAnim = new Animation();

            explosionAnim.Load("Textures\\Enemies\\bigboss\\explode000", 5, aTexture);

            explosionAnim.Active = false;
            // DieAtEnd with a 0.1 second delay plays the five frames over about half a second.
            explosionAnim.currentState = Animation.States.DieAtEnd;
            explosionAnim.Origin = new Vector2(explosionAnim.CurrentTexture().Width / 2f, explosionAnim.CurrentTexture().Height / 2f);
            explosionAnim.Delay = 0.1f;

            explosionAnim.Layer = 0.5f;

            // A 0.5 by 0.15 simulation-unit box with density 1.
            body = BodyFactory.CreateRectangle(world, 0.5f, 0.15f, 1);

            base.Load(world, playerCollisionBody, playerCollisionBody2, portals);

            // This is called after base.Load, so collision with playerCollisionBody2 ends up
            // enabled whatever base.Load set for it.
            body.RestoreCollisionWith(playerCollisionBody2);

            // Turns on Farseer's continuous collision detection so the fast rocket does not tunnel
            // through thin bodies.
            body.IsBullet = true;

            origin = new Vector2(Width / 2f, Height / 2f);

            
        }

        public void SetObjectsManager(ObjectsManager objectsManager)
        {
            this.objectsManager = objectsManager;
        }


        public void Update(float timeDelta)
        {
            // Updated whether or not the rocket is active, so an explosion started by a collision
            // keeps playing after Deactivate.
            explosionAnim.Update(timeDelta);

            if (active) 
            {
                if (inPortal) //also the object who shot the missile is updated just after this object, so will be at his old position
                    // later on the object in portal will set his velocity to be where the portal is and his rotation-to where the portal is facing. 
                    WasInPortal = true;


                base.Update(timeDelta);
            }
        }


        bool BulletCollided(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            if (fixtureB.IsSensor && fixtureB.Body.UserData != null && fixtureB.Body.UserData.GetType() == typeof(Door))
                return false;


            if (fixtureB.Body.BodyType != BodyType.Dynamic)
            {
                // The player takes damage only when the static body hit is the player's
                // bullet-collision body. The rocket explodes against any static body.
                if (fixtureB.Body == player.BulletsCollisionBody)
                    player.GotHit(true);

                
                if (BaseGame.EnableSFX)
                    explosion.Play();

                explosionAnim.Active = true;
                explosionAnim.Position = position;
                
                Deactivate();
               
                // Returning false means the explosion gives no physical push to the body hit.
                return false;
            }
            else if (fixtureB.Body.Mass > 10)
            {
                
                explosionAnim.Active = true;
                explosionAnim.Position = position;
               
                Deactivate();

                if (BaseGame.EnableSFX)
                    explosion.Play();


            }

            else
            {
               

                bool isDynamicObject = false;

                // The scan runs only when speedFactor is exactly 1; at any other value, managed
                // objects are not recognised and the rocket explodes against them.
                if (speedFactor == 1)
                {
                    for (int i = 0; i < objectsManager.Objects.Count; i++)
                    {
                        if (objectsManager.Objects[i].physicsBody == fixtureB.Body)
                            isDynamicObject = true;
                    }
                }
                   
                

                


                // Managed objects, other bullets and sensors let the rocket pass through without
                // exploding.
                if (isDynamicObject || fixtureB.Body.IsBullet)
                    return false;


                if (fixtureB.IsSensor)
                    return false;

                
                explosionAnim.Active = true;
                explosionAnim.Position = position;
               
                Deactivate();

                if (BaseGame.EnableSFX)
                    explosion.Play();

                // Returning true lets the light body receive the contact response, unlike the
                // heavy and static cases.
                return true;
            }    


            return false;
        }


        public void Draw()
        {
            if (explosionAnim.Active)
                explosionAnim.Draw();

            // The sprite is drawn half a turn from the body rotation. Subtracting Pi afterwards
            // restores the stored rotation so physics and aiming are not affected.
            rotation += MathHelper.Pi;
            base.Draw();
            rotation -= MathHelper.Pi;
        }
    }
}
