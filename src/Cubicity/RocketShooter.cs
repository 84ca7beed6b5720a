/*
 * An enemy that scans along its facing with a laser ray cast. When the ray reaches the player's
 * bullet-collision body, it fires one of three pooled homing rockets. Initialize must run before
 * Update or Draw. It sets the orientation, hooks up the collision handler, loads textures and
 * sounds, and builds the rockets. LaserRayCast writes the closest hit into the shared fields
 * savedFraction, contactBody and contactPoint. Each cast resets those fields around itself. Update
 * steers active rockets toward the player and plays the launch sound 0.3 seconds after each shot.
 * Draw adds the aiming marker and, while in a portal, a second laser cast from the portal side.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Factories;

using DrateDex;

namespace Cubicity
{
    class RocketShooter : Enemy
    {
        /// <summary>
        /// Rocket pool. It is filled once in Initialize and reused. A rocket is fired again only
        /// after it stops being active.
        /// </summary>
        List<Rocket> bullets = new List<Rocket>(maximumBullets); //The bullets
        const float shootingBoundaries = 200; //Sets how far he will shoot
        const int maximumBullets = 3;           //How manu bullets at one time

        Texture2D aimingTexture; //The texture of the man that shows where it will hit
        ITexture laserTexture; //The texture for the laser
        const float timeToChangeDir = 0.1f; //Time that has to pass until it can change the direction again
        float changeDirTimer = 0.0f; //The timer for the change dir timeO_O

        /// <summary>
        /// A value of 1 means the full length of the ray. Each cast lowers it to the nearest
        /// accepted hit, and it is reset to 1 after the cast.
        /// </summary>
        float savedFraction = 1; //The closest fraction found by the laser ray cast

        Vector2 contactPoint; //The point where the laser collides with smth
        Body contactBody; //The body with which the laser collided
        Body pastContactBody; //The past body with which the laser collided

        SoundEffect lockinEffect, missileLaunchingEffect;

        /// <summary>
        /// Set when a rocket fires. The launch sound plays once playRocketLaunchingTimer reaches
        /// 0.3 seconds.
        /// </summary>
        bool playRocketLaunhing = false;
        float playRocketLaunchingTimer = 0;

        /// <summary>
        /// Re-arm flag. It becomes true only after the laser sees something other than the player,
        /// and arming a shot clears it. The laser must therefore leave the player between shots.
        /// </summary>
        bool canBeActive = false;

        ATexture aTexture;

        /// <summary>
        /// For a body tagged "Bullet" or "WeaponBullet", only one whose mass equals
        /// EnemiesManager.EnemiesBulletsMass kills the shooter and turns it into a falling dynamic
        /// body. The shooter's own rockets are given that mass. Other tagged bullets return false,
        /// so the contact is ignored.
        /// </summary>
        private bool bodyCollided(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            if (fixtureB.Body.UserData != null)
            {
                string bodyUserDataString = fixtureB.Body.UserData.ToString();
                if (bodyUserDataString == "Bullet" || bodyUserDataString == "WeaponBullet")
                {
                    if (fixtureB.Body.Mass == EnemiesManager.EnemiesBulletsMass)
                    {
                        killed = true;
                        physicsBody.IgnoreGravity = false;
                        physicsBody.ResetDynamics();
                        physicsBody.BodyType = BodyType.Dynamic;
                        return true;
                    }
                    else
                        return false;
                }
            }
            // While the shooter is still kinematic, any other contact except the two portals makes
            // it dynamic and subject to gravity. Only a shooter facing Left or Right is also
            // marked killed.
            if (physicsBody.BodyType == BodyType.Kinematic &&
                fixtureB.Body != portals[0].PhysicsBody && fixtureB.Body != portals[1].PhysicsBody)
            {
                if (direction == Direction.Left || direction == Direction.Right)
                    killed = true;
                physicsBody.IgnoreGravity = false;
                physicsBody.ResetDynamics();
                physicsBody.BodyType = BodyType.Dynamic;
            }
            ADebug.AddString(" rocket shooter collided " + fixtureB.Body.BodyType + " id " + fixtureB.Body.BodyId);
            // Untagged contacts are kept.
            return true;
        }

        /// <summary>
        /// Initializes the rocket shooter
        /// </summary>
        /// <param name="player">Player object</param>
        /// <param name="direction">Left or right</param>
        /// <param name="spriteBatch">The spritebatch</param>
        /// <param name="world">The world</param>
        /// <param name="contentManager">The content</param>
        public void Initialize(
            Player player, 
            Direction direction, 
            SpriteBatch spriteBatch, 
            World world, 
            ContentManager contentManager,
            ATexture aTexture,
            Portal[] portals,
            ObjectsManager objectsManager)
        {
            this.aTexture = aTexture;
            this.player = player;
            this.direction = direction;
            this.portals = portals;
            //Set enemy direction and rotation
            if (direction == Direction.Down)
                physicsBody.Rotation = -MathHelper.ToRadians(90);
            else if (direction == Direction.Up)
                physicsBody.Rotation = MathHelper.ToRadians(90);
            else if (direction == Direction.Right)
                SpriteEffect = SpriteEffects.FlipHorizontally;

            // Registered once. Calling Initialize again would subscribe the handler a second time.
            physicsBody.OnCollision += new OnCollisionEventHandler(bodyCollided);
            this.spriteBatch = spriteBatch;
            this.world = world;
            this.contentManager = contentManager;
            aimingTexture = aTexture.Load("Textures\\Enemies\\nuclear");
            laserTexture = new ITexture(spriteBatch, contentManager);
            laserTexture.Load("Textures\\Enemies\\laser");

            lockinEffect = contentManager.Load<SoundEffect>("Sounds\\effects\\CUB_SFX_LockOn_002");
            missileLaunchingEffect = contentManager.Load<SoundEffect>(
                "Sounds\\effects\\CUB_SFX_Missile_001");

            //Initialize the rockets
            for (int i = 0; i < maximumBullets; i++)
            {
                // All rockets are created here and reused. None are made during play.
                Rocket currentRocket = new Rocket(spriteBatch, contentManager, player);

                currentRocket.Load(
                    world,
                    player.ObjectsCollisionBody,
                    player.BulletsCollisionBody,
                    portals,
                    aTexture);

                currentRocket.timeToDie = 10;

                // A fresh rocket ignores the shooter's body. Update restores the collision after
                // the rocket has passed through a portal, so a returning rocket can kill the
                // shooter through the mass check in bodyCollided.
                currentRocket.Body.IgnoreCollisionWith(physicsBody);
                currentRocket.Body.Mass = EnemiesManager.EnemiesBulletsMass;
                currentRocket.SetObjectsManager(objectsManager);
                bullets.Add(currentRocket);
            }
            laserTexture.layer = 0.04f;
        }

        /// <summary>
        /// Farseer ray-cast callback. Returning -1 skips the fixture, returning fraction clips the
        /// ray at that point, and returning 1 lets the cast go on. The player's body is recorded
        /// when it is the nearest hit so far. Other dynamic bodies are recorded but the ray
        /// continues. Any other nearer solid body, except ones tagged as Cube, the shooter's own
        /// body and the player's objects body, is recorded and clips the ray.
        /// </summary>
        private float LaserRayCast(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
        {
            //Door sensor doesnt matter/ same as bullets
            if ((fixture.IsSensor && fixture.Body.UserData != null && fixture.Body.UserData.GetType() == typeof(Door))
                || fixture.Body.IsBullet)
                return -1;

            //If the body is player
            if (fixture.Body == player.BulletsCollisionBody)
            {
                // With savedFraction at 1, the player reached at 0.4 is recorded. A wall reported
                // later at 0.6 fails the nearer test and is skipped.
                if (fraction < savedFraction)
                {
                    pastContactBody = contactBody;
                    contactBody = fixture.Body;
                    savedFraction = fraction;

                    contactPoint = ConvertUnits.ToDisplayUnits(point);
                }
                else
                {
                    // Example: a game object was recorded at 0.3 and the player then arrives at
                    // 0.5. contactBody becomes the player and savedFraction 0.5, but contactPoint
                    // stays at the object. The beam is still drawn to the object while Update sees
                    // the player as hit.
                    if (contactBody != null && contactBody.UserData != null)
                    {
                        //If the current point is the player, but it has directly hit a game object
                        //Change the values, so the laser doesnt hit the player
                        if (contactBody.UserData is GameObject)
                        {
                            pastContactBody = contactBody;
                            contactBody = fixture.Body;
                            savedFraction = fraction;
                        }
                    }
                }
            }

            else if (fraction < savedFraction)
            {
                //Own body doesnt count
                if (fixture.Body == physicsBody)
                    return -1;
                //Boundaries doesnt count
                if (fixture.Body.UserData != null && fixture.Body.UserData is Cube)
                {
                    return -1;
                }
                //If its a dynamic body, it is hit, but the ray goes on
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
                    //Objects manager doesnt count, cause its has no physics body
                    if (fixture.Body == player.ObjectsCollisionBody)
                        return -1;
                    //Anything else stops the laser there


                    contactPoint = ConvertUnits.ToDisplayUnits(point);

                    savedFraction = fraction;
                    pastContactBody = contactBody;
                    contactBody = fixture.Body;
                    // Clipping to this fraction stops farther fixtures from being reported for the
                    // rest of this cast.
                    return fraction;
                }
            }
            // Fixtures no nearer than the best hit so far are ignored, but the cast continues.
            return 1;
        }

        float playLockinFrameTimer = 0;

        /// <summary>
        /// Updates the rocket shooter and his/its towers
        /// </summary>
        /// <param name="timeDelta">Passed time between updates</param>
        public override void Update(float timeDelta)
        {
            // Recomputed from scratch every frame from the rockets' InPortal flags.
            BulletsInPortal = false;
            //Update bullets
            for (int i = 0; i < bullets.Count; i++)
            {
                bullets[i].Update(timeDelta);
                if (bullets[i].InPortal)
                    BulletsInPortal = true;
            }

            // The rockets above are updated even after the shooter is killed. Everything below,
            // including steering and firing, stops once killed is set.
            base.Update(timeDelta);

            if (killed)
                return;

            // The laser starts 15 pixels from the centre, rotated with the body, and points half a
            // turn from the body's rotation.
            laserTexture.position = Position + RotationClass.RotateVector(new Vector2(0, 15), physicsBody.Rotation);

            laserTexture.rotation = physicsBody.Rotation + MathHelper.Pi;
            Vector2 dir = RotationClass.RotToVector(laserTexture.rotation);
            dir.Normalize();
            // Cleared before the cast. If the ray hits nothing, contactBody stays null while
            // contactPoint keeps its value from an earlier cast.
            contactBody=null;
            world.RayCast(LaserRayCast, ConvertUnits.ToSimUnits(Position), ConvertUnits.ToSimUnits(Position + dir * 2000));

            laserTexture.Width = (int)Vector2.Distance(contactPoint, laserTexture.position) + 10;

            // The laser sees something other than the player, including nothing at all, which
            // re-arms the shooter for its next shot.
            if (contactBody != player.BulletsCollisionBody &&
                contactBody != player.ObjectsCollisionBody &&
                !canBeActive)
            {
                canBeActive = true;
            }

            // Must be reset before the next cast, both here and in Draw, or later hits would have
            // to beat a stale fraction.
            savedFraction = 1;

            ADebug.AddString("can be active " + canBeActive);
            // A shooter facing Up or Down arms only while the player's X exceeds Position.X - 1.5
            // × texture width. With a 40-pixel texture at X = 500, the player needs X > 440. The
            // laser must also be on the player and the shooter re-armed. Otherwise active is
            // cleared.
            if (direction == Direction.Down || direction == Direction.Up)
            {
                //need to check, if cube is not between
                if (player.Position.X > Position.X - Texture.Width * 1.5f)
                {
                    if (contactBody == player.BulletsCollisionBody && canBeActive)
                    {
                        if (!active)
                        {
                            active = true;
                            canBeActive = false;
                        }
                    }
                    else
                        active = false;
                }
                else active = false;
            }
            else
            {
                // A shooter facing sideways compares heights instead, using MagnetOffset.Y and the
                // texture width. Here active is cleared only when that height test fails, not when
                // the laser misses the player.
                if (player.Position.Y + TwoPoleMagnetElectric.MagnetOffset.Y > Position.Y - Texture.Width)
                {
                    if (contactBody == player.BulletsCollisionBody && canBeActive && !active)
                    {
                        active = true;
                        canBeActive = false;
                    }
                }
                else active = false;
            }

            changeDirTimer += timeDelta;

            for (int i = 0; i < maximumBullets; i++)
            {
                if (bullets[i].IsActive)
                {
                    // Rockets that came back through a portal collide with the shooter again and
                    // are no longer steered.
                    if (bullets[i].WasInPortal)
                    {
                        bullets[i].Body.RestoreCollisionWith(physicsBody);
                    }
                    else
                    {
                        bullets[i].ChangeDirTimer += timeDelta;
                        // Steering starts once a rocket's own timer passes 0.25 seconds. For an Up
                        // or Down shooter, the rocket must be within X - 100 to X + 400 of it. For
                        // a sideways shooter, the rocket's Y must exceed Position.Y + 10.
                        if (bullets[i].ChangeDirTimer > 0.25f)
                        {
                            if (direction == Direction.Down || direction == Direction.Up)
                            {
                                if (bullets[i].position.X > Position.X - 100 && bullets[i].position.X < Position.X + 400)
                                {
                                    bullets[i].rotation = RotationClass.TurnToFace(
                                        bullets[i].position,
                                        ConvertUnits.ToDisplayUnits(player.BulletsCollisionBody.Position),
                                        bullets[i].rotation, 3f * timeDelta);

                                    Vector2 r = RotationClass.RotToVector(bullets[i].rotation);
                                    // The new direction is half of the unit vector for the turned
                                    // rotation.
                                    bullets[i].ChangeDir(r / 2);
                                }
                            }
                            else
                            {
                                if (bullets[i].position.Y > Position.Y + 10)
                                {
                                    bullets[i].rotation = RotationClass.TurnToFace(
                                        bullets[i].position,
                                        ConvertUnits.ToDisplayUnits(player.BulletsCollisionBody.Position),
                                        bullets[i].rotation,
                                        3f * timeDelta);

                                    Vector2 r = RotationClass.RotToVector(bullets[i].rotation);
                                    bullets[i].ChangeDir(r / 2);
                                }
                            }
                        }
                    }
                }
            }

            if (playRocketLaunhing)
            {
                playRocketLaunchingTimer += timeDelta;

                // Gives a 0.3-second gap between the lock-on sound and the launch sound.
                if (playRocketLaunchingTimer >= 0.3f)
                {
                    if (BaseGame.EnableSFX)
                        missileLaunchingEffect.Play();
                    playRocketLaunchingTimer = 0;
                    playRocketLaunhing = false;
                }
            }

            // One shot per arming. The first inactive rocket fires and the loop breaks. If all
            // three rockets are active, active stays true and a rocket fires as soon as one frees
            // up.
            if (active)
            {
                for (int i = 0; i < maximumBullets; i++)
                    if (!bullets[i].IsActive)
                    {
                        //Shoot
                        active = false;

                        if (BaseGame.EnableSFX)
                            lockinEffect.Play();

                        playRocketLaunhing = true;

                        ADebug.AddString("rocket " + i);
                        Vector2 pos, impulse;
                        if (direction == Direction.Up || direction == Direction.Down)
                        {
                            pos = Position;
                            // Up and Down shooters both launch with the same upward impulse (0,
                            // -0.35). Sideways shooters use ±0.45 on X.
                            impulse = new Vector2(0, -0.35f);
                        }
                        else
                        {
                            pos = Position;
                            impulse = (direction == Direction.Right) ?
                                new Vector2(0.45f, 0) : new Vector2(-0.45f, 0);
                        }

                        bullets[i].WasInPortal = false;
                        bullets[i].Body.IgnoreCollisionWith(physicsBody);
                        // Every rocket spawns 7 pixels below the shooter's position.
                        bullets[i].Activate(
                            pos + new Vector2(0, 7),
                            impulse);
                        break;
                    }
            }

        }

        /// <summary>
        /// Removes the rocket bodies from the world but leaves them in the list.
        /// </summary>
        public override void ClearBullets()
        {
            for (int i = 0; i < bullets.Count; i++)
            {
                world.RemoveBody(bullets[i].Body);
            }
        }

        /// <summary>
        /// Draws the rocket shooter and his bullets
        /// </summary>
        public override void Draw(bool portalic)
        {
            // Called once with portalic true and once with false, so each rocket is drawn in
            // exactly one of the two passes.
            for (int i = 0; i < bullets.Count; i++)
            {
                if (portalic && bullets[i].InPortal)
                    bullets[i].Draw();
                else if (!portalic && !bullets[i].InPortal)
                    bullets[i].Draw();
            }
            // The marker is drawn once, beside the player, if any rocket is active.
            for (int i = 0; i < bullets.Count; i++)
            {
                if (bullets[i].IsActive)
                {
                    aTexture.Draw(aimingTexture, 
                        player.Position.X + 75, player.Position.Y + TwoPoleMagnetElectric.MagnetOffset.Y - 0,
                        Color.White, OriginStates.LeftCorner, 0, 0.5f, 0.9f);
                    break;
                }
            }

            if (!killed)
            {
                laserTexture.Draw();
                // While in a portal, a second laser is cast from portalicPos, rotated a quarter
                // turn back from portalicRot. This overwrites the laser's position, rotation and
                // width, which Update recomputes on the next frame.
                if (InPortal)
                {
                    laserTexture.position = portalicPos;
                    laserTexture.rotation = portalicRot + -MathHelper.PiOver2;
                    Vector2 dir = RotationClass.RotToVector(laserTexture.rotation);
                    dir.Normalize();
                    world.RayCast(LaserRayCast, 
                        ConvertUnits.ToSimUnits(laserTexture.position), 
                        ConvertUnits.ToSimUnits(laserTexture.position + dir * 2000));

                    laserTexture.Width = (int)Vector2.Distance(contactPoint, laserTexture.position) + 15;
                    savedFraction = 1;
                    laserTexture.Draw();
                }
            }
        }
    }
}
