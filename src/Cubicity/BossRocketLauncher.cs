/*
 * A boss-mounted launcher that owns a kinematic physics body, a one-shot opening animation and a
 * pool of rockets, and runs a small shooting state machine. Each Update casts a laser ray from the
 * launcher to size the laser sprite and record the nearest body hit. In bomb mode it lobs bombs
 * toward the player on a timer until four are out. In rocket mode it sweeps the laser and fires a
 * rocket when the recorded hit becomes the player's bullet-collision body. Load must run before
 * Update or Draw; the owner starts a volley with StartShooting and watches CurrentState reach
 * FinishedShooting and then RocketExploded.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using DrateDex;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
#endregion

namespace Cubicity
{
    class BossRocketLauncher:DrateDex.ITexture
    {
        /// <summary>
        /// Size of the rocket pool; the FinishedShooting check reads only bullets[0], which covers
        /// the whole pool while it holds one rocket.
        /// </summary>
        const int maximumBullets = 1;
        /// <summary>
        /// StartShooting enters ShootsBombs or ShootRockets, both end in FinishedShooting, and
        /// RocketExploded follows once the rocket is inactive; Die returns to Idle.
        /// </summary>
        public enum States { Idle, ShootsBombs, ShootRockets, FinishedShooting, RocketExploded}
        const float timeToChangeDir = 0.1f;
        /// <summary>
        /// Radians per second added to the laser angle while sweeping, so 0.5 s of sweep turns it
        /// by 0.375 rad.
        /// </summary>
        const float rotationSpeed = 0.75f;
        /// <summary>
        /// Seconds between bombs; since StartShooting preloads the timer with 2, the first bomb
        /// comes after 2 s and four bombs take 2 + 3 × 4 = 14 s.
        /// </summary>
        const float TimeToShootBombs = 4f;
        private DrateDex.ITexture aimingTexture;
        private DrateDex.ITexture laserTexture;
        /// <summary>
        /// Display-space point of the nearest accepted ray hit; it keeps its old value on a frame
        /// where nothing is hit, so the laser length stays as it was.
        /// </summary>
        private Vector2 contactPoint;
        private List<Rocket> bullets = new List<Rocket>(maximumBullets);
        private FarseerPhysics.Dynamics.Body body;
        private Player player;
        /// <summary>
        /// contactBody is the latest accepted hit of the current cast, and pastContactBody is the
        /// value contactBody held just before that hit was accepted.
        /// </summary>
        private Body contactBody;
        private Body pastContactBody;
        private World world;

        /// <summary>
        /// Smallest ray fraction accepted so far in the current cast; Update resets it to 1 after
        /// each cast so the next one starts over.
        /// </summary>
        private float savedFraction = 1f;
        public Body Body { get { return body; } }
        private Animation animation;
        private float bombTimer;
        ObjectsManager objectsManager;
        SoundEffect openingEffect;
        int bombsShoot;
        /// <summary>
        /// Raised by SetTransform or SetPosition and cleared at the end of every Update; while
        /// false, Update copies the body pose onto the sprite.
        /// </summary>
        bool visualPositionWasSet;
        public States CurrentState { get; set; }

        public BossRocketLauncher(SpriteBatch spriteBatch, ContentManager content)
            : base(spriteBatch, content)
        {
            
            this.color = Color.White;
            this.layer = 0.5f;
            this.rotation = -MathHelper.Pi / 2f;

        }

        /// <summary>
        /// The physics shape comes from the last animation frame, so it matches the fully opened
        /// launcher, and the body is kinematic so it moves only through transforms and velocity.
        /// Each pooled rocket ignores the launcher body and carries the launcher as its UserData.
        /// </summary>
        public void Load(World world, Player player, Portal[] portals, Body bossBody, ObjectsManager objectsManager, DrateDex.ATexture aTexture)
        {

            animation = new Animation();
            animation.Load("Textures\\Enemies\\bigboss\\missle_000", 6, aTexture);
            animation.currentState = Animation.States.StopAtEnd;
            animation.Delay = 0.11f;
            // Stays inactive until Activate, and StopAtEnd leaves it on the last frame.
            animation.Active = false;

            texture = animation.CurrentTexture();
            AABB aabb;

            var textures = animation.GetTextures();
            body = LevelManager.BuildConcaveBodyFromTexture(textures[textures.Count-1], world, out origin, out aabb);
            body.BodyType = BodyType.Kinematic;
            openingEffect = content.Load<SoundEffect>("Sounds\\effects\\CUB_SFX_BossLaserOpen_002");

            aimingTexture = new DrateDex.ITexture(spriteBatch, content);
            aimingTexture.Load("Textures\\Enemies\\nuclear");

            laserTexture = new DrateDex.ITexture(spriteBatch, content);
            laserTexture.Load("Textures\\Enemies\\laser");

            for (int i = 0; i < maximumBullets; i++)
            {

                Rocket bullet = new Rocket(spriteBatch, content, player);
                bullet.Load(world, player.ObjectsCollisionBody, player.BulletsCollisionBody, portals, aTexture);
                bullet.timeToDie = 10f;

                bullet.Body.IgnoreCollisionWith(body);
                bullet.SetObjectsManager(objectsManager);
                bullet.Body.UserData = this;
                bullets.Add(bullet);

            }
            laserTexture.layer = 0.04f;
            this.body.Rotation = 2f;
            this.player = player;
            this.world = world;
            this.objectsManager = objectsManager;
            this.body.IgnoreCollisionWith(bossBody);
        }
        public void StartShooting(bool bombs)
        {
            if (bombs)
            {
                CurrentState = States.ShootsBombs;
                // Starting at 2 rather than 0 shortens the wait before the first bomb to 2 s.
                bombTimer = 2f;
            }
            else
                CurrentState = States.ShootRockets;
        }

        /// <summary>
        /// Three cases. If the position is unchanged, the body is only re-posed if it has drifted.
        /// If the new position is more than 150 display units from the body, body and sprite both
        /// jump there. Otherwise only the sprite moves. With the body at (0,0), a target of (200,0)
        /// moves both, while (100,0) moves only the sprite.
        /// </summary>
        public void SetTransform(Vector2 position, float rot)
        {
            if (this.position == position)
            {
                if (body.Position != ConvertUnits.ToSimUnits(position) ||
                    rot != body.Rotation)
                {
                    Vector2 simPosition = ConvertUnits.ToSimUnits(position);
                    body.SetTransformIgnoreContacts(ref simPosition, rot);
                }
            }
            else
            {
                if (Vector2.Distance(position, ConvertUnits.ToDisplayUnits(body.Position)) > 150)
                {
                    Vector2 simPosition = ConvertUnits.ToSimUnits(position);
                    body.SetTransformIgnoreContacts(ref simPosition, rot);
                    this.position = position;
                    rotation = rot;
                    visualPositionWasSet = true;

                }
                else
                {
                    this.position = position;
                    rotation = rot;
                    visualPositionWasSet = true;
                }
            }
        }
        /// <summary>
        /// Same three cases as SetTransform, but the body keeps its current rotation and the sprite
        /// rotation is not changed.
        /// </summary>
        public void SetPosition(Vector2 position)
        {
            if (this.position == position)
            {
                if (body.Position != ConvertUnits.ToSimUnits(position) ||
                    rotation != body.Rotation)
                {
                    Vector2 simPosition = ConvertUnits.ToSimUnits(position);
                    body.SetTransformIgnoreContacts(ref simPosition, body.Rotation);
                }
            }
            else
            {
                if (Vector2.Distance(position, ConvertUnits.ToDisplayUnits(body.Position)) > 150)
                {
                    Vector2 simPosition = ConvertUnits.ToSimUnits(position);
                    body.SetTransformIgnoreContacts(ref simPosition, body.Rotation);
                    this.position = position;
                    visualPositionWasSet = true;

                }
                else
                {
                    this.position = position;
                    visualPositionWasSet = true;
                }
            }
        }
        public void SetVelocity(Vector2 velocity)
        {
            body.LinearVelocity = velocity;
        }
        /// <summary>
        /// The guard makes the animation and opening sound start only once, since the animation is
        /// never switched off here.
        /// </summary>
        public void Activate()
        {
            if (!animation.Active)
            {
                animation.Active = true;
                if (BaseGame.EnableSFX)
                {
                    openingEffect.Play();
                }
            }
        }

        public void Update(float timeDelta)
        {
            // The laser sprite starts 15 units from the launcher centre, rotated with the body.
            laserTexture.position = position + RotationClass.RotateVector(new Vector2(0, 15), body.Rotation);

            Vector2 direction = RotationClass.RotToVector(laserTexture.rotation);
            direction.Normalize();
            contactBody = null;
            // The ray starts at the launcher position and reaches 2000 display units along the
            // laser angle; LaserRayCast fills contactBody, contactPoint and savedFraction.
            world.RayCast(new RayCastCallback(LaserRayCast), ConvertUnits.ToSimUnits(position), ConvertUnits.ToSimUnits(position + direction * 2000));
            // The extra 10 units let the beam reach slightly past the hit point.
            laserTexture.Width = (int)Vector2.Distance(contactPoint, laserTexture.position) + 10;
            savedFraction = 1f;

            if (CurrentState == States.ShootsBombs)
            {
                bombTimer += timeDelta;
                if (bombTimer >= TimeToShootBombs)
                {
                    bombTimer = 0f;
                    // Aims from the launcher body to a point offset from the player's body in
                    // simulation units, and the bomb gets speed 85 along that line.
                    Vector2 dir = player.BulletsCollisionBody.Position + new Vector2(-0.5f, -1) - body.Position;
                    dir.Normalize();
                    Bomb bomb = objectsManager.AddBomb(position + RotationClass.RotateVector(new Vector2(-10, -25),rotation), dir * 85);
                    bomb.physicsBody.IgnoreCollisionWith(body);
                    bombsShoot++;
                }
                // The fourth bomb ends the volley and resets the count for the next one.
                if (bombsShoot == 4)
                {
                    CurrentState = States.FinishedShooting;
                    bombsShoot = 0;
                }
            }
            else if (CurrentState == States.ShootRockets)
            {
                laserTexture.rotation += rotationSpeed * timeDelta;

                // Fires when this cast's accepted hit is the player and the hit before it in the
                // same record differs, so a cast with a single player hit is enough to fire.
                if (contactBody == player.BulletsCollisionBody && pastContactBody != contactBody)
                {

                    for (int i = 0; i < maximumBullets; i++)
                    {
                        if (!bullets[i].IsActive)
                        {
                            ADebug.AddString("rocket " + i);
                            // The rocket direction leads the laser by 0.04 rad and is scaled to
                            // length 0.25 before being passed to Activate.
                            Vector2 dir = RotationClass.RotToVector(laserTexture.rotation + 0.04f);
                            dir.Normalize();
                            dir /= 4;
                            Vector2 pos = position;
                            // The spawn point moves 25 units along X, and the side depends on
                            // whether the sprite is flipped.
                            if (spriteEffects == SpriteEffects.FlipHorizontally)
                                pos.X += 25;
                            else
                                pos.X -= 25;
                            bullets[i].WasInPortal = false;
                            bullets[i].Body.IgnoreCollisionWith(body);
                            bullets[i].Activate(pos, dir);
                            CurrentState = States.FinishedShooting;
                            break;

                        }
                    }


                }
            }
            else if (CurrentState == States.FinishedShooting)
            {
                // The state advances only after the rocket has deactivated. After a bomb volley
                // this happens on the next frame, because no rocket was fired.
                if (!bullets[0].IsActive)
                {
                    CurrentState = States.RocketExploded;
                }
            }

            for (int i = 0; i < bullets.Count; i++)
                bullets[i].Update(timeDelta);
            animation.Update(timeDelta);
            texture = animation.CurrentTexture();
            // While no setter ran this frame, the sprite follows the physics body.
            if (!visualPositionWasSet)
            {
                position = ConvertUnits.ToDisplayUnits(body.Position);
                rotation = body.Rotation;
            }
            visualPositionWasSet = false;
        }

        /// <summary>
        /// Farseer ray callback: -1 skips the fixture, 1 continues unchanged, and returning the
        /// fraction clips the ray there. Door sensors and any bullet body are skipped, since
        /// &amp;&amp; binds before ||. Player hits are recorded without clipping. A closer dynamic
        /// hit is recorded but does not clip, while a closer static or kinematic hit clips the ray
        /// so that farther fixtures are no longer reported.
        /// </summary>
        private float LaserRayCast(Fixture fixture, Microsoft.Xna.Framework.Vector2 point, Microsoft.Xna.Framework.Vector2 normal, float fraction)
        {
            if (fixture.IsSensor && fixture.Body.UserData != null && fixture.Body.UserData.GetType() == typeof(Door) || fixture.Body.IsBullet)
                return -1f;

            if (fixture.Body == player.BulletsCollisionBody)
            {
                if (fraction < savedFraction)
                {
                    pastContactBody = contactBody;
                    contactBody = fixture.Body;
                    savedFraction = fraction;
                    contactPoint = ConvertUnits.ToDisplayUnits(point);
                }
                else if (contactBody != null && contactBody.UserData != null && contactBody.UserData is GameObject)
                {
                    pastContactBody = contactBody;
                    contactBody = fixture.Body;
                    savedFraction = fraction;
                }
            }
            else if (fraction < savedFraction)
            {
                if (body == fixture.Body)
                    return -1f;
                if (fixture.Body.BodyType == BodyType.Dynamic)
                {
                    contactPoint = ConvertUnits.ToDisplayUnits(point);
                    savedFraction = fraction;
                    pastContactBody = contactBody;
                    contactBody = fixture.Body;
                    return 1;
                }
                else
                {
                    contactPoint = ConvertUnits.ToDisplayUnits(point);
                    savedFraction = fraction;
                    pastContactBody = contactBody;
                    contactBody = fixture.Body;
                    return fraction;
                }
            }

            return 1f;
        }
      
        /// <summary>
        /// Turning the body dynamic with gravity lets it fall, and Idle stops all shooting logic in
        /// Update.
        /// </summary>
        public void Die()
        {
            body.BodyType = BodyType.Dynamic;
            body.IgnoreGravity = false;
            CurrentState = States.Idle;
        }
        /// <summary>
        /// Rockets and the aiming texture always draw, the laser only while sweeping, and the
        /// launcher draws its whole current frame at its own rotation and layer.
        /// </summary>
        public void Draw()
        {
            foreach (Rocket bullet in bullets) bullet.Draw();
            aimingTexture.Draw();
            if(CurrentState == States.ShootRockets)
                laserTexture.Draw();
            spriteBatch.Draw(texture, new Rectangle((int)this.position.X,
            (int)this.position.Y, this.texture.Width, this.texture.Height),
            new Rectangle(0, 0, this.texture.Width, this.texture.Height),
            Color.White, this.rotation, this.origin,
           this.spriteEffects, layer);
        }

        /// <summary>
        /// Removes every pooled rocket body and the launcher body from the world; the instance
        /// should not be updated afterwards.
        /// </summary>
        public void Clear(World world)
        {
            for (int i = 0; i < maximumBullets; i++)
                world.RemoveBody(bullets[i].Body);
            world.RemoveBody(body);
        }
    }
}
