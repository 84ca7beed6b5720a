/*
 * Runs a boss-mounted gun that opens with an animation and fires bursts from a pool of ten
 * reusable bullets. Load builds a kinematic body from the fully open frame and fills the pool. The
 * bullets, the gun and the boss body are set to ignore each other. StartShooting enters Shoot and
 * starts the opening. Update fires three-shot bursts until the requested count, then switches to
 * FinishedShooting. The Set methods supply a drawn pose for one frame; otherwise Update copies the
 * pose from the body.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using DrateDex;


namespace Cubicity
{
    class BossMachineGun : ITexture
    {
        /// <summary>
        /// Pool size, and therefore the most bullets that can be in flight at once.
        /// </summary>
        const int maximumBullets = 10;

        const float timeBetweenBullets = 1;
        const float timeBetweenInstaBullets = 0.1f;

        public enum States { Idle, Shoot, FinishedShooting }

        public States CurrentState { get; set; }

        /// <summary>
        /// Shots fired in the current burst. Reaching 3 ends the burst and resets it to 0.
        /// </summary>
        int instaBulletShot;

        float timer;
        float instaTimer;

        List<MachineBullet> bullets = new List<MachineBullet>(maximumBullets);

        Player player;

        /// <summary>
        /// Counts finished bursts, not single bullets. It is compared with maximumBulletsToShoot.
        /// </summary>
        int bulletsShot;

        int maximumBulletsToShoot;

        Body body;

        public Body Body { get { return body; } }

        SoundEffect soundEffect;

        Animation animation;
        SoundEffect openingEffect;

        /// <summary>
        /// Set by the Set methods and cleared at the end of each Update. While it is set, Update
        /// keeps the given pose instead of reading it from the body.
        /// </summary>
        bool visualPositionWasSet;

        public BossMachineGun(SpriteBatch spriteBatch, ContentManager content)
            : base(spriteBatch, content)
        {
            color = Color.White;
            layer = 0.69f;
            rotation = -MathHelper.PiOver2;
        }

        public void Load(World world, Player player, Portal[] portals, Body bossBody,ATexture aTexture)
        {

            this.soundEffect = this.content.Load<SoundEffect>("Sounds\\effects\\CUB_SFX_MachineGunTail_001");
            this.openingEffect = this.content.Load<SoundEffect>("Sounds\\effects\\CUB_SFX_BossLaserOpen_001");
            this.animation = new Animation();
            this.animation.Load("Textures\\Enemies\\bigboss\\MGun_000", 7, aTexture);
            animation.currentState = Animation.States.StopAtEnd;
            animation.Delay = 0.11f;
            animation.Active = false;
            this.texture = animation.CurrentTexture();

            AABB aabb;
            // The last frame is used so that the collision shape matches the open gun. The call
            // also writes the drawing origin.
            this.body = LevelManager.BuildConcaveBodyFromTexture(this.animation.GetTextures()[this.animation.GetTextures().Count - 1], world, out origin ,out aabb);
            this.body.BodyType = BodyType.Kinematic;

            for (int i = 0; i < maximumBullets; i++)
            {
                MachineBullet bullet = new MachineBullet(spriteBatch, content, player);
                bullet.Load(world, player.ObjectsCollisionBody, player.BulletsCollisionBody, portals);
                bullet.timeToDie = 4;
                // Ignoring each other both ways lets bullets spawn inside the gun without
                // colliding with it.
                this.body.IgnoreCollisionWith(bullet.Body);
                bullet.Body.IgnoreCollisionWith(this.body);
                this.body.UserData = this;
                bullet.Body.Mass = EnemiesManager.EnemiesBulletsMass;
                bullets.Add(bullet);
            }

            body.IgnoreCollisionWith(bossBody);

            this.player = player;
        }

        public void StartShooting(int bulletsToShoot)
        {
            // An argument of 0 ends Shoot on the first Update, after at most one shot, because
            // bulletsShot already equals it.
            maximumBulletsToShoot = bulletsToShoot;
            this.CurrentState = States.Shoot;
            // With StopAtEnd the animation stays active on its last frame, so later calls do not
            // replay the opening sound.
            if (!animation.Active)
            {
                animation.Active = true;
                if (BaseGame.EnableSFX)
                    this.openingEffect.Play();
            }
        }

        public void SetTransform(Vector2 position, float rotation)
        {
            // The drawn position is unchanged, so the body is resynced only if it has drifted or
            // its rotation differs.
            if (this.position == position)
            {
                if (this.body.Position != ConvertUnits.ToSimUnits(position) || rotation != body.Rotation)
                {
                    Vector2 vector = ConvertUnits.ToSimUnits(position);
                    body.SetTransformIgnoreContacts(ref vector, rotation);
                }
            }
            else
            {
                // A jump of more than 150 pixels from the body teleports the body at once. A
                // smaller move updates only the drawn pose, and the body catches up on a later
                // call that repeats the same position.
                if (Vector2.Distance(position, ConvertUnits.ToDisplayUnits(body.Position)) > 150)
                {
                    Vector2 vector = ConvertUnits.ToSimUnits(position);
                    body.SetTransformIgnoreContacts(ref vector, rotation);
                    this.position = position;
                    this.rotation = rotation;
                    this.visualPositionWasSet = true;
                    return;
                }
                this.position = position;
                this.rotation = rotation;
                this.visualPositionWasSet = true;
            }
        }
        /// <summary>
        /// Follows the same rules as SetTransform, but keeps the body's own rotation.
        /// </summary>
        public void SetPosition(Vector2 position)
        {
            if (this.position == position)
            {
                if (this.body.Position != ConvertUnits.ToSimUnits(position) || rotation != body.Rotation)
                {
                    Vector2 vector = ConvertUnits.ToSimUnits(position);
                    body.SetTransformIgnoreContacts(ref vector, body.Rotation);
                }
            }
            else
            {
                if (Vector2.Distance(position, ConvertUnits.ToDisplayUnits(body.Position)) > 150)
                {
                    Vector2 vector = ConvertUnits.ToSimUnits(position);
                    body.SetTransformIgnoreContacts(ref vector, body.Rotation);
                    this.position = position;
                    this.visualPositionWasSet = true;
                    return;
                }
                this.position = position;
                this.visualPositionWasSet = true;
            }
        }

        /// <summary>
        /// Turns the body in place. The drawn rotation follows on the next Update unless a Set call
        /// this frame marks the pose as set.
        /// </summary>
        public void SetRotation(float rotation)
        {
            if (rotation != body.Rotation)
            {
                Vector2 vector = body.Position;
                body.SetTransformIgnoreContacts(ref vector, rotation);
            }
        }

        public void Update(float timeDelta)
        {
            if (CurrentState == States.Shoot)
            {
                timer += timeDelta;
                instaTimer += timeDelta;
                // Timer is zeroed only after the third shot, so during a burst instaTimer alone
                // spaces the shots. Example: shots fire at 1.0, 1.1 and 1.2 s, then the next burst
                // waits another second. A new StartShooting also waits 1 s.
                if (timer >= timeBetweenBullets && instaTimer >= timeBetweenInstaBullets)
                    for (int i = 0; i < maximumBullets; i++)
                    {
                        if (!bullets[i].IsActive)
                        {
                            Vector2 spawnPosition = this.position + RotationClass.RotateVector(new Vector2(10,15), rotation);
                            Vector2 velocity;

                            // Adding 2π points along rotation itself. A flipped gun fires along
                            // its rotation and an unflipped gun fires the opposite way.
                            if (spriteEffects == SpriteEffects.FlipHorizontally)
                                velocity = RotationClass.RotToVector(rotation + MathHelper.Pi + MathHelper.Pi);
                            else
                                velocity = RotationClass.RotToVector(rotation + MathHelper.Pi);

                            // Speed is always 0.5, whatever the angle.
                            velocity.Normalize();
                            velocity /= 2;

                            bullets[i].Activate(spawnPosition, velocity);
                            this.instaBulletShot++;
                            instaTimer = 0;
                            if (instaBulletShot == 3)
                            {
                                this.instaBulletShot = 0;
                                bulletsShot++;
                                timer = 0;
                            }

                            if (BaseGame.EnableSFX)
                                soundEffect.Play(0.65f, 0, 0);
                            // At most one shot per Update. If no pooled bullet is free, nothing
                            // fires and the timers keep growing.
                            break;
                        }
                    }
                if (bulletsShot == maximumBulletsToShoot)
                {
                    CurrentState = States.FinishedShooting;
                    bulletsShot = 0;
                }
            }

            for (int i = 0; i < bullets.Count; i++)
                if (bullets[i].IsActive)
                    bullets[i].Update(timeDelta);
            // The body stays a sensor until the opening starts, so the closed gun does not
            // collide.
            if (!animation.Active)
                this.body.IsSensor = true;
            else
                this.body.IsSensor = false;
            animation.Update(timeDelta);
            this.texture = animation.CurrentTexture();
            if (!visualPositionWasSet)
            {
                this.position = ConvertUnits.ToDisplayUnits(this.body.Position);
                this.rotation = body.Rotation;
            }
            this.visualPositionWasSet = false;
        }

        /// <summary>
        /// Idle stops firing, but bullets already in flight keep updating in Update.
        /// </summary>
        public void Die()
        {
            body.BodyType = BodyType.Dynamic;
            body.IgnoreGravity = false;
            CurrentState = States.Idle;
        }

        public void Draw()
        {
            for (int i = 0; i < bullets.Count; i++)
                bullets[i].Draw();
            this.spriteBatch.Draw(texture, new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height), new Rectangle(0, 0, texture.Width, texture.Height), Color.White, rotation, origin, this.spriteEffects, this.layer);
        }

        public void Clear(World world)
        {
            for (int i = 0; i < maximumBullets; i++)
                world.RemoveBody(bullets[i].Body);
            world.RemoveBody(body);
        }
    }
}
