/*
 * Bullet fired by a machine gun, built on Bullet. Load sets its texture, four hit sounds and a 1x1
 * rectangle body before the base Load, then re-enables collision with the second player body. The
 * collision callback decides the outcome. Bullet-on-bullet contacts are ignored. A non-dynamic
 * body stops the bullet with a random hit sound and calls player.GotHit(false) when it is the
 * player's bullet collision body. A dynamic body stops the bullet unless it is one of the two
 * portals.
 */
namespace Cubicity
{
    using System;
    using System.Collections.Generic;
    using FarseerPhysics.Dynamics;
    using FarseerPhysics.Dynamics.Contacts;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    internal class MachineBullet : Bullet
    {
        private Player player;
        private List<SoundEffect> hittingEffects = new List<SoundEffect>();
        private Random random = new Random();

        public MachineBullet(SpriteBatch spriteBatch, ContentManager contentManager, Player player) :
            base(spriteBatch, contentManager)
        {
            this.player = player;
            onCollision = new OnCollision(BulletCollided);
            layer = 0.14f;
            origin = new Vector2(Width / 2f, Height / 2f);
        }

        public override void Load(World world, Body playerCollisionBody, Body playerCollisionBody2, Portal[] portals)
        {
            Load(@"Textures\Enemies\machinegun bullet");

            // i runs from 1 to 4, so the loaded paths end in 001 through 004 and the list holds
            // four effects.
            for (int i = 1; i < 5; i++)
            {
                hittingEffects.Add(content.Load<SoundEffect>(@"Sounds\effects\bullethittingEffects\CUB_SFX_BulletHit_00" + i));
            }

            float width = 1;
            float height = 1;
            // Width and height are 1 display unit each, converted to simulation units, with a
            // density of 0.01.
            body = FarseerPhysics.Factories.BodyFactory.CreateRectangle(world,
                                                                        DrateDex.ConvertUnits.ToSimUnits(width),
                                                      DrateDex.ConvertUnits.ToSimUnits(height), 0.01f);
            origin = new Vector2(width / 2, height / 2);
            base.Load(world, playerCollisionBody, playerCollisionBody2, portals);
            // Restored only after base.Load, so this bullet can collide with playerCollisionBody2
            // whatever collision setup base.Load applied.
            body.RestoreCollisionWith(playerCollisionBody2);
        }

        public void Activate(Vector2 startingPosition, Vector2 direction)
        {
            base.Activate(startingPosition, direction);
            // Adds a quarter turn to the rotation set by the base Activate; for example, a
            // rotation of 0 becomes about 1.571.
            rotation += (float)Math.PI / 2;
        }

        public void Update(float timeDelta)
        {
            base.Update(timeDelta);
        }

        private bool BulletCollided(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            // Returning false from a Farseer OnCollision handler cancels the contact, so bullets
            // pass through each other.
            if (fixtureB.Body.IsBullet)
            {
                return false;
            }
            if (fixtureB.Body.BodyType != BodyType.Dynamic)
            {
                if (BaseGame.EnableSFX)
                {
                    // random.Next(0, Count) picks an index from 0 to 3 among the four loaded
                    // sounds, played at half volume.
                    hittingEffects[random.Next(0, hittingEffects.Count)].Play(0.5f, 0, 0);
                }
                Deactivate();
                // Only the player's bullet collision body counts as a hit; the bullet is
                // deactivated either way.
                if (fixtureB.Body == player.BulletsCollisionBody)
                {
                    player.GotHit(false);
                }
            }
            else
            {
                bool hitPortal = false;
                // Only the first two portal entries are checked. A hit on either portal leaves the
                // bullet active.
                for (int i = 0; i < 2; i++)
                {
                    if (fixtureB.Body == portals[i].PhysicsBody)
                    {
                        hitPortal = true;
                    }
                }
                if (!hitPortal)
                {
                    Deactivate();
                    if (BaseGame.EnableSFX)
                    {
                        hittingEffects[random.Next(0, hittingEffects.Count)].Play(0.5f, 0, 0);
                    }
                }

                // Contacts with dynamic bodies are always cancelled, whether or not a portal was
                // hit.
                return false;
            }
            // Only contacts with non-dynamic bodies are kept as real collisions.
            return true;
        }
    }
}
