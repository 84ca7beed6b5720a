/*
 * Runs a four-stage boss fight: a physics body carrying two machine guns and a rocket launcher
 * moves between right, middle and left spots and fires at each stop, while health thresholds move
 * it to the next stage. Load must run before Update or Draw, because it builds the body from the
 * texture, hooks the collision handler and loads the weapons. Each Update applies the hit flash,
 * runs the current stage's state machine, aims and places the weapons through UpdateGunPositions,
 * updates them, and copies the body's position and rotation back into the sprite fields. The
 * collision handler turns bullet and rocket contacts into GotHit damage depending on the stage. In
 * Stage4 the body sinks and spins until the state becomes Dead.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using DrateDex;
using Microsoft.Xna.Framework.Storage;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;

namespace Cubicity
{
    class BigBoss : ITexture
    {
        const float enteringSpeed = 1;
        /// <summary>
        /// Display-unit X that ends the entrance; it is compared against position, which is copied
        /// from the body at the end of each Update.
        /// </summary>
        const float stoppingPoint = 1600;
        const float movingSpeed = 2.5f;
        /// <summary>
        /// About 1.77 radians, the heading the body turns to while travelling to MiddlePosition.
        /// </summary>
        const float MiddleRotation = (float)Math.PI / 2 + 0.2f;
        const float LeftRotation = 0;
        const float rotationSpeed = 2.5f;
        const float gunsRotationSpeed = 0.5f;
        /// <summary>
        /// Stage thresholds come from this: Stage1 ends at 60 or less, Stage2 at 75 - 75/1.5 = 25
        /// or less, and Stage3 at 0 or less.
        /// </summary>
        const float maximumHealth = 75;
        /// <summary>
        /// Seconds between new random aim offsets in UpdateGunPositions.
        /// </summary>
        const float changeRandomRot = 1.5f;
        /// <summary>
        /// The hit flash ends once colorTimer reaches this; it toggles red and white every
        /// timeToChangeColors seconds, so 0.75 / 0.06 gives about 12 toggles.
        /// </summary>
        const float timeToRemainRed = 0.75f;
        const float timeToChangeColors = 0.06f;

        public enum Stages
        {
            Stage1,
            Stage2,
            Stage3,
            Stage4
        }
        public enum States
        {
            Entering,
            ShootingBullets,
            MovingToMiddle,
            MovingToLeft,
            MovingToRight,
            ShootingMissiles,
            Dead,
            Idle
        }

        enum Positions
        {
            Right,
            Middle,
            Left
        }

        Stages currentStage;
        States currentState;
        /// <summary>
        /// Both default to Right, the first enum value, so the first finished volley after the
        /// entrance sends the boss to the middle.
        /// </summary>
        Positions currentPositon;
        Positions pastPosition;
        Body body;
        Vector2 startingPosition = new Vector2(2700, 400);
        BossMachineGun topMachineGun;
        BossMachineGun bottomMachineGun;
        BossRocketLauncher rocketShooter;
        World world;
        private float health = maximumHealth;
        /// <summary>
        /// Set in the constructor to the most recently constructed instance.
        /// </summary>
        public static BigBoss Me;
        ATexture aTexture;
        Player player;
        Texture2D healthBase;
        Texture2D healthbars;
        Random random = new Random();

        /// <summary>
        /// Travel targets in display units, compared with position in GoToPosition.
        /// </summary>
        Vector2 MiddlePosition = new Vector2(900, 745);
        Vector2 LeftPosition = new Vector2(300, 400);
        Vector2 RightPosition = new Vector2(1550, 400);

        Vector2 middleWeaponOffset = new Vector2(-215, -5);
        Vector2 topWeaponOffset = new Vector2(0, -300);
        Vector2 bottomWeaponOffset = new Vector2(0, 300);

        PortalsManager portalsManager;
        ObjectsManager objectsManager;

        float changeRandomRotTimer;
        /// <summary>
        /// Random aim offset in radians, added around the TurnToFace call for each aimed gun.
        /// </summary>
        float moreRotation;

        /// <summary>
        /// Time since the last hit; bullet hits start it at 0.7 so their flash lasts only about
        /// 0.05 seconds.
        /// </summary>
        float colorTimer;
        float colorChangeTimer;
        bool justGotHit;

        public Stages CurrentStage { get { return currentStage; } }
        public States CurrentState { get { return currentState; } }

        /// <summary>
        /// The weapons are created here but get their world, player and body only in Load.
        /// </summary>
        public BigBoss(SpriteBatch spriteBatch, ContentManager content)
            : base(spriteBatch, content)
        {
            color = Color.White;
            layer = 0.7f;
            topMachineGun = new BossMachineGun(spriteBatch, content);
            bottomMachineGun = new BossMachineGun(spriteBatch, content);
            rocketShooter = new BossRocketLauncher(spriteBatch, content);

            Me = this;
        }

        SoundEffect entrance;
        bool playedEntrance;
        public void Load(ContentManager content, World world, SpriteBatch spriteBatch, ATexture aTexture, Player player, PortalsManager portalsManager, ObjectsManager objectsManager)
        {
            Load("Textures\\Enemies\\BigBoss");

            player.PortalLevel();

            position = startingPosition;
            AABB aabb;
            // Builds a concave body from the texture outline, which also sets origin so the sprite
            // lines up with the body.
            body = LevelManager.BuildConcaveBodyFromTexture(texture, world, out origin, out aabb);
            body.Position = ConvertUnits.ToSimUnits(position);
            body.BodyType = BodyType.Dynamic;

            body.OnCollision += bodyCollided;

            // The body is dynamic but floats; its velocity is driven only by GoToPosition and
            // zeroed in every non-moving state.
            body.IgnoreGravity = true;
            this.world = world;

            topMachineGun.Load(world, player, portalsManager.Portals, body, aTexture);
            bottomMachineGun.Load(world, player, portalsManager.Portals, body, aTexture);
            rocketShooter.Load(world, player, portalsManager.Portals, body, objectsManager, aTexture);
            this.player = player;
            this.aTexture = aTexture;

            healthBase = aTexture.Load("Textures\\HUD\\boss\\healthbase");
            healthbars = aTexture.Load("Textures\\HUD\\boss\\healthbar");

            this.portalsManager = portalsManager;
            this.objectsManager = objectsManager;

            entrance = content.Load<SoundEffect>("sounds\\CUB_SFX_BossEntryMusic_001");
        }

        /// <summary>
        /// Bombs cost 4 health, rockets 5, and anything else 1. Each hit restarts the red and white
        /// flash that Update runs.
        /// </summary>
        public void GotHit(bool bomb, bool rocket)
        {
            colorTimer = 0;

            if (bomb)
            {
                health -= 4;
            }
            else if (rocket)
            {
                health -= 5;
            }
            else
            {
                health--;
                colorTimer = 0.7f;
            }

            color = Color.Red;

            justGotHit = true;
        }

        /// <summary>
        /// Damage depends on the stage: Stage1 and Stage4 take none. Stage2 counts only bullet
        /// bodies tagged with the string "Bullet". Stage3 counts every bullet body, and anything
        /// whose mass is not the enemies' bullet mass is treated as a rocket.
        /// </summary>
        bool bodyCollided(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            if (currentStage == Stages.Stage2)
            {
                if (fixtureB.Body.BodyType == BodyType.Dynamic)
                {
                    ADebug.AddString("Fixture b type " + fixtureB.Body.BodyId);
                }

                if (fixtureB.Body.IsBullet && fixtureB.Body.UserData != null && fixtureB.Body.UserData.GetType() == typeof(string) &&
                    (string)fixtureB.Body.UserData == "Bullet")
                {
                    GotHit(false, false);
                }
            }
            else if (currentStage == Stages.Stage3 && fixtureB.Body.IsBullet)
            {
                // A bullet with the enemies' bullet mass costs 1 health; any other bullet body
                // costs 5 through the rocket branch.
                if (fixtureB.Body.Mass == EnemiesManager.EnemiesBulletsMass)
                {
                    GotHit(false, false);
                }
                else
                {
                    GotHit(false, true);
                }
            }

            // Touching the player's bullet collision body hurts the player unless the player is
            // entering a portal.
            if (fixtureB.Body == player.BulletsCollisionBody && player.CurrentState != Cubicity.States.EnteringPortal)
            {
                player.GotHit(true);

                return false;
            }

            // Every path returns false, which in Farseer cancels the contact, so the boss never
            // gets or gives a physical response.
            return false;
        }

        /// <summary>
        /// Turns the body toward desiredRotation, passing rotationSpeed * timeDelta as the turn
        /// limit, and pushes it at movingSpeed along the straight line to the target. It returns
        /// true once position is within 25 display units. It leaves the velocity set on arrival;
        /// the Start methods zero it.
        /// </summary>
        private bool GoToPosition(Vector2 positionToGo, float desiredRotation, float timeDelta)
        {
            Vector2 simPosition = body.Position;

            body.SetTransformIgnoreContacts(
               ref simPosition
               , RotationClass.TurnToFace(desiredRotation, rotation, rotationSpeed * timeDelta));

            // position is last frame's display position, so arrival is judged one frame late; the
            // distance check also keeps Normalize away from a zero vector.
            if (Vector2.Distance(position, positionToGo) > 25)
            {
                Vector2 addVector = (positionToGo - position);
                addVector.Normalize();
                addVector *= movingSpeed;

                if (body.LinearVelocity != addVector)
                {
                    body.LinearVelocity = addVector;
                }

                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Top gun only. The velocity is zeroed so the boss stops where it arrived.
        /// </summary>
        void StartCenterShooting(int numberOfBullets)
        {
            currentState = States.ShootingBullets;
            topMachineGun.CurrentState = BossMachineGun.States.Shoot;
            topMachineGun.StartShooting(numberOfBullets);
            body.LinearVelocity = Vector2.Zero;
        }

        /// <summary>
        /// Both guns fire the same number of bullets.
        /// </summary>
        void StartWingsShooting(int numberOfBullets)
        {
            currentState = States.ShootingBullets;

            StartCenterShooting(numberOfBullets);

            bottomMachineGun.CurrentState = BossMachineGun.States.Shoot;
            bottomMachineGun.StartShooting(numberOfBullets);
            body.LinearVelocity = Vector2.Zero;
        }

        /// <summary>
        /// With bombs true the launcher fires alone, and numberOfBullets is ignored. Otherwise both
        /// guns also fire numberOfBullets.
        /// </summary>
        void StartRocketShooting(int numberOfBullets, bool bombs)
        {
            rocketShooter.StartShooting(bombs);
            body.LinearVelocity = Vector2.Zero;
            currentState = States.ShootingBullets;

            if (!bombs)
            {
                StartCenterShooting(numberOfBullets);

                bottomMachineGun.CurrentState = BossMachineGun.States.Shoot;
                bottomMachineGun.StartShooting(numberOfBullets);
            }
        }

        void AddWeldJoint(Body body2, ref WeldJoint weldjoint)
        {
            Vector2 anchor2 = new Vector2();
            Vector2 relative = body.Position - body2.Position;
            float angle = -body2.Rotation;

            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);

            anchor2.X = relative.X * cos - relative.Y * sin;
            anchor2.Y = relative.X * sin + relative.Y * cos;

            weldjoint = new WeldJoint(body, body2, Vector2.Zero, anchor2);

            world.AddJoint(weldjoint);
        }

        /// <summary>
        /// Places and aims the weapons relative to the body each frame; the branch depends on
        /// whether the boss sprite is flipped. Offsets are rotated by the body's rotation, so the
        /// weapons stay attached while it turns.
        /// </summary>
        private void UpdateGunPositions(float timeDelta)
        {
            if (spriteEffects == SpriteEffects.None)
            {
                changeRandomRotTimer += timeDelta;

                if (changeRandomRotTimer >= changeRandomRot)
                {
                    changeRandomRotTimer -= changeRandomRot;
                    // Next(-6, 8) gives -6 to 7, so the offset ranges from -0.06 to 0.07 radians.
                    moreRotation = random.Next(-6, 8) / 100f;

                    ADebug.AddString("more rot " + moreRotation);
                }

                // While travelling to the middle, both guns hold fixed angles relative to the body
                // instead of aiming.
                if (currentState == States.MovingToMiddle)
                {
                    topMachineGun.SetTransform(position + RotationClass.RotateVector(new Vector2(0, -240), rotation), rotation + 0.2f);
                    bottomMachineGun.SetTransform(position + RotationClass.RotateVector(new Vector2(-20, 240), rotation), rotation + (float)Math.PI - 0.1f);
                }
                else if (currentPositon != Positions.Middle && currentState == States.ShootingBullets)
                {
                    // The top gun's angle is shifted by pi and moreRotation before turning toward
                    // the player's bullet body by at most 1, then shifted back. The result is
                    // clamped to 5.86 to 10 radians.
                    float newRotation = RotationClass.TurnToFace(topMachineGun.position, player.BulletCollisionBody, topMachineGun.rotation - (float)Math.PI - moreRotation, 1) + (float)Math.PI + moreRotation;

                    topMachineGun.SetTransform(position + RotationClass.RotateVector(new Vector2(0, -240), rotation),
                        MathHelper.Clamp(newRotation, 5.86f, 10));

                    // In Stage1 the bottom gun only follows the body and keeps its angle; from
                    // Stage2 on it aims too, clamped to -6 to -2.75.
                    if (currentStage != Stages.Stage1)
                    {
                        newRotation = RotationClass.TurnToFace(bottomMachineGun.position, player.BulletCollisionBody, bottomMachineGun.rotation - moreRotation, 1) + moreRotation;

                        newRotation = MathHelper.Clamp(newRotation, -6, -2.75f);

                        bottomMachineGun.SetTransform(position + RotationClass.RotateVector(new Vector2(-40, 240), rotation), newRotation);
                    }
                    else
                    {
                        bottomMachineGun.SetPosition(position + RotationClass.RotateVector(new Vector2(-40, 240), rotation));
                    }
                }
                else
                {
                    topMachineGun.SetTransform(position + RotationClass.RotateVector(new Vector2(0, -240), rotation), rotation - 0.1f);
                    bottomMachineGun.SetTransform(position + RotationClass.RotateVector(new Vector2(-20, 240), rotation), rotation + (float)Math.PI - 0.1f);
                }

                if (rocketShooter.CurrentState == BossRocketLauncher.States.ShootRockets)
                {
                    rocketShooter.SetTransform(position + RotationClass.RotateVector(new Vector2(-240, 50), rotation), rotation - 0.12f);
                }
                else
                {
                    rocketShooter.SetTransform(position + RotationClass.RotateVector(new Vector2(-240, 50), rotation), rotation - 0.12f);
                }
            }
            else
            {
                changeRandomRotTimer += timeDelta;

                if (changeRandomRotTimer >= changeRandomRot)
                {
                    changeRandomRotTimer -= changeRandomRot;
                    // When flipped, the range is -6 to 2, so -0.06 to 0.02 radians.
                    moreRotation = random.Next(-6, 3) / 100f;

                    ADebug.AddString("more rot " + moreRotation);
                }

                if (currentPositon != Positions.Middle && currentState == States.ShootingBullets)
                {
                    float newRotation = RotationClass.TurnToFace(topMachineGun.position, player.BulletCollisionBody, topMachineGun.rotation - moreRotation, 1) + moreRotation;

                    // The flipped top gun turns toward the player directly, with no pi shift, and
                    // is capped at 0.45 radians.
                    newRotation = MathHelper.Clamp(newRotation, -10, 0.45f);

                    topMachineGun.SetRotation(newRotation);

                    if (currentStage != Stages.Stage1)
                    {
                        newRotation = RotationClass.TurnToFace(bottomMachineGun.position, player.BulletCollisionBody, bottomMachineGun.rotation - (float)Math.PI - moreRotation, 1) + (float)Math.PI + moreRotation;

                        // The flipped bottom gun uses the pi shift and is clamped to 2.85 to 7
                        // radians.
                        newRotation = MathHelper.Clamp(newRotation, 2.85f, 7);

                        bottomMachineGun.SetRotation(newRotation);
                    }
                    else
                    {
                        // In Stage1 the flipped bottom gun points straight back, at pi radians.
                        bottomMachineGun.SetRotation((float)Math.PI);
                    }
                }
                else
                {
                    topMachineGun.SetRotation(rotation + 0.1f);
                    bottomMachineGun.SetRotation(rotation + (float)Math.PI - 0.1f);
                }

                // Flipped offsets mirror the unflipped ones: the launcher sits on the right side
                // at 260 instead of -240, and the guns shift to positive X.
                rocketShooter.SetTransform(position + RotationClass.RotateVector(new Vector2(260, 50), rotation), rotation + 0.15f);
                topMachineGun.SetPosition(position + RotationClass.RotateVector(new Vector2(40, -240), rotation));
                bottomMachineGun.SetPosition(position + RotationClass.RotateVector(new Vector2(20, 240), rotation));
            }
        }

        public void Update(float timeDelta)
        {
            // The entrance sound plays once, the first frame the entering boss passes display X
            // 2150.
            if(currentState == States.Entering && position.X < 2150 && !playedEntrance)
            {
                playedEntrance = true;
                entrance.Play();
            }

            // Outside the three moving states, velocity and dynamics are cleared every frame, so
            // nothing leaves the boss drifting while it shoots, enters or dies.
            if (currentState != States.MovingToLeft && currentState != States.MovingToMiddle && currentState != States.MovingToRight)
            {
                body.LinearVelocity = Vector2.Zero;
                body.ResetDynamics();
            }

            if (justGotHit)
            {
                colorChangeTimer += timeDelta;

                // Every 0.06 seconds the tint swaps between red and white until colorTimer reaches
                // 0.75, then it settles on white.
                if (colorChangeTimer >= timeToChangeColors)
                {
                    if (color == Color.Red)
                    {
                        color = Color.White;
                    }
                    else
                    {
                        color = Color.Red;
                    }

                    colorChangeTimer = 0;
                }

                colorTimer += timeDelta;

                if (colorTimer >= timeToRemainRed)
                {
                    color = Color.White;
                    justGotHit = false;
                }
            }

            if (currentStage == Stages.Stage1)
            {
                UpdateGunPositions(timeDelta);

                // Entering slides the body left by enteringSpeed sim units per second through
                // SetTransform, which also forces rotation to 0. Below X 1600 the top gun starts a
                // 5-shot volley.
                if (currentState == States.Entering)
                {
                    body.SetTransform(body.Position - new Vector2(enteringSpeed * timeDelta, 0), 0);

                    if (position.X < stoppingPoint)
                    {
                        currentState = States.ShootingBullets;
                        topMachineGun.StartShooting(5);
                    }
                }
                else if (currentState == States.ShootingBullets)
                {
                    // Either the launcher or the top gun finishing ends the volley. From a side
                    // spot the boss goes to the middle. From the middle it goes to the side it did
                    // not come from: after Left it goes Right, otherwise Left.
                    if (rocketShooter.CurrentState == BossRocketLauncher.States.FinishedShooting ||
                        topMachineGun.CurrentState == BossMachineGun.States.FinishedShooting)
                    {
                        if (currentPositon == Positions.Right || currentPositon == Positions.Left)
                        {
                            currentState = States.MovingToMiddle;
                        }
                        else if (currentPositon == Positions.Middle)
                        {
                            if (pastPosition == Positions.Left)
                            {
                                currentState = States.MovingToRight;
                            }
                            else
                            {
                                currentState = States.MovingToLeft;
                            }
                        }

                        // Resetting the top gun to Idle stops this finished state from triggering
                        // another move on the next frame.
                        topMachineGun.CurrentState = BossMachineGun.States.Idle;
                    }
                }
                else if (currentState == States.MovingToMiddle)
                {
                    spriteEffects = SpriteEffects.None;

                    if (GoToPosition(MiddlePosition, MiddleRotation, timeDelta))
                    {
                        // At the middle only the launcher fires, in bomb mode.
                        StartRocketShooting(0, true);
                        pastPosition = currentPositon;
                        currentPositon = Positions.Middle;

                        rocketShooter.Activate();
                    }
                }
                else if (currentState == States.MovingToLeft)
                {
                    if (GoToPosition(LeftPosition, LeftRotation, timeDelta))
                    {
                        // Arriving on the left flips the sprite to face the other way, and the top
                        // gun fires 5.
                        spriteEffects = SpriteEffects.FlipHorizontally;
                        StartCenterShooting(5);
                        pastPosition = currentPositon;
                        currentPositon = Positions.Left;
                    }
                }
                else if (currentState == States.MovingToRight)
                {
                    topMachineGun.spriteEffects = spriteEffects;
                    rocketShooter.spriteEffects = spriteEffects;

                    if (GoToPosition(RightPosition, LeftRotation, timeDelta))
                    {
                        spriteEffects = SpriteEffects.None;
                        StartCenterShooting(5);
                        pastPosition = currentPositon;
                        currentPositon = Positions.Right;
                    }
                }

                // This runs once, since it moves the stage to Stage2. A boss at the middle heads
                // to the side it did not come from and opens a portal on that side. One travelling
                // to the middle turns left. In any other state it keeps its current state.
                if (health <= 60)
                {
                    rocketShooter.CurrentState = BossRocketLauncher.States.FinishedShooting;
                    currentStage = Stages.Stage2;

                    if (currentPositon == Positions.Middle)
                    {
                        if (pastPosition == Positions.Left)
                        {
                            currentState = States.MovingToRight;
                            // 1440 + 400 puts the portal at display X 1840 on the right, facing
                            // left.
                            portalsManager.ActivatePortalOne(new Vector2(1440 + 400, 300), PortalDirection.Left, 1);
                        }
                        else
                        {
                            currentState = States.MovingToLeft;
                            portalsManager.ActivatePortalOne(new Vector2(75, 300), PortalDirection.Right, 1);
                        }
                    }
                    else if (currentState == States.MovingToMiddle)
                    {
                        // The trip to the middle is dropped, and the boss goes left with a
                        // right-facing portal at X 75.
                        currentState = States.MovingToLeft;
                        portalsManager.ActivatePortalOne(new Vector2(75, 300), PortalDirection.Right, 1);
                    }

                    player.PortalLevel();
                }
            }
            else if (currentStage == Stages.Stage2)
            {
                UpdateGunPositions(timeDelta);

                // Stage2 goes back and forth between Left and Right. Each arrival fires both guns
                // 5 times, and the top gun finishing starts the next crossing.
                if (currentState == States.ShootingBullets && topMachineGun.CurrentState == BossMachineGun.States.FinishedShooting)
                {
                    if (currentPositon == Positions.Right)
                    {
                        currentState = States.MovingToLeft;
                    }
                    else
                    {
                        currentState = States.MovingToRight;
                    }

                    topMachineGun.CurrentState = BossMachineGun.States.Idle;
                }

                if (currentState == States.MovingToLeft)
                {
                    if (GoToPosition(LeftPosition, LeftRotation, timeDelta))
                    {
                        spriteEffects = SpriteEffects.FlipHorizontally;
                        StartWingsShooting(5);
                        pastPosition = currentPositon;
                        currentPositon = Positions.Left;
                    }
                }
                else if (currentState == States.MovingToRight)
                {
                    if (GoToPosition(RightPosition, LeftRotation, timeDelta))
                    {
                        spriteEffects = SpriteEffects.None;
                        StartWingsShooting(5);
                        pastPosition = currentPositon;
                        currentPositon = Positions.Right;
                    }
                }

                // 75 - 75 / 1.5 = 25, so Stage3 starts at 25 health or less with the launcher set
                // to fire rockets.
                if (health <= maximumHealth - (maximumHealth / 1.5f))
                {
                    currentStage = Stages.Stage3;
                    rocketShooter.CurrentState = BossRocketLauncher.States.ShootRockets;
                }
            }
            else if (currentStage == Stages.Stage3)
            {
                UpdateGunPositions(timeDelta);

                // Stage3 crosses sides only once the launcher reports its rocket exploded. The
                // bottom gun is marked finished so the next volley starts from that state.
                if (currentState == States.ShootingBullets && rocketShooter.CurrentState == BossRocketLauncher.States.RocketExploded)
                {
                    if (currentPositon == Positions.Right)
                    {
                        currentState = States.MovingToLeft;
                    }
                    else
                    {
                        currentState = States.MovingToRight;
                    }

                    bottomMachineGun.CurrentState = BossMachineGun.States.FinishedShooting;
                }

                if (currentState == States.MovingToLeft)
                {
                    if (GoToPosition(LeftPosition, LeftRotation, timeDelta))
                    {
                        spriteEffects = SpriteEffects.FlipHorizontally;
                        // Each arrival fires rockets, not bombs, plus 10 bullets from each gun.
                        StartRocketShooting(10, false);
                        pastPosition = currentPositon;
                        currentPositon = Positions.Left;
                    }
                }
                else if (currentState == States.MovingToRight)
                {
                    spriteEffects = SpriteEffects.None;
                    if (GoToPosition(RightPosition, LeftRotation, timeDelta))
                    {
                        StartRocketShooting(10, false);
                        pastPosition = currentPositon;
                        currentPositon = Positions.Right;
                    }
                }

                // maximumHealth - maximumHealth is 0, so Stage4 starts at zero health or below.
                // Portals are cleared and all three weapons die.
                if (health <= maximumHealth - (maximumHealth))
                {
                    portalsManager.Clear();
                    currentStage = Stages.Stage4;

                    bottomMachineGun.Die();
                    topMachineGun.Die();
                    rocketShooter.Die();
                }
            }
            else if (currentStage == Stages.Stage4)
            {
                // As a sensor, the falling body keeps reporting contacts but no longer collides
                // physically.
                body.IsSensor = true;

                // These steps are per frame, not scaled by timeDelta: 0.1 sim units down and 0.075
                // radians of spin each frame.
                body.Position += new Vector2(0, 0.1f);
                body.Rotation += 0.075f;

                // The state becomes Dead once the display Y passes 1500.
                if (position.Y > 1500)
                {
                    currentState = States.Dead;
                }
            }

            // The top gun and launcher copy the boss's facing; the bottom gun always gets the
            // opposite flip.
            topMachineGun.spriteEffects = spriteEffects;
            rocketShooter.spriteEffects = spriteEffects;

            if (spriteEffects == SpriteEffects.FlipHorizontally)
            {
                bottomMachineGun.spriteEffects = SpriteEffects.None;
            }
            else
            {
                bottomMachineGun.spriteEffects = SpriteEffects.FlipHorizontally;
            }

            // Weapons update after they are placed and aimed this frame.
            topMachineGun.Update(timeDelta);
            bottomMachineGun.Update(timeDelta);
            rocketShooter.Update(timeDelta);

            // The sprite fields come from the body last, so code earlier in Update sees last
            // frame's position and rotation.
            position = ConvertUnits.ToDisplayUnits(body.Position);
            rotation = body.Rotation;
        }

        /// <summary>
        /// Removes the boss body and each weapon's physics from the world.
        /// </summary>
        public void Destroy()
        {
            world.RemoveBody(body);
            topMachineGun.Clear(world);
            bottomMachineGun.Clear(world);
            rocketShooter.Clear(world);
        }

        /// <summary>
        /// Weapons are drawn before the boss. The health bar is hidden during the entrance.
        /// </summary>
        public void Draw()
        {

            topMachineGun.Draw();
            bottomMachineGun.Draw();

            rocketShooter.Draw();

            if (currentState != States.Entering)
            {
                aTexture.Draw(healthBase, 1500, 75, healthBase.Width, healthBase.Height, null, Color.White, 0.99f);
                // The width and source rectangle are both scaled by health / 75, so the bar is
                // cropped, not squashed; at 30 health it shows 40% of its width.
                aTexture.Draw(healthbars, 1500, 75, (int)(healthbars.Width * (health / maximumHealth)), healthbars.Height,
                    new Rectangle(0, 0, (int)(healthbars.Width * (health / maximumHealth)), healthbars.Height), Color.White, 1);
            }


            base.Draw();
        }

    }
}
