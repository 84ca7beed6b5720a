/*
 * Drives a Farseer-backed game object through a state machine: falling freely, being pulled toward
 * the player or a magnet, being held, passing between a pair of portals, riding a plane, and
 * flying back to its start column after touching a closing door or a resetting obstacle.
 * GoToPosition starts a pull, outside code signals arrival through ReachedPlayer or ReachedMagnet,
 * and Update, given the elapsed time, applies forces and switches states. LeftIt drops a held
 * object and OutOfPortal finishes a portal trip. SetStartingPos hooks bodyCollided, which decides
 * for each contact whether it counts, based on the states of both objects. Grouped objects share
 * transitions through CompoundObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DrateDex;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Collision.Shapes;

namespace Cubicity
{
    class GameObject : PhysicsObject
    {
        #region public
        /// <summary>
        /// Read only when isCompoundObject is true; its objects list includes this object itself.
        /// </summary>
        public CompoundObject CompoundObject;
        public bool objectGettingOutOfPortal { get; set; }
        private bool isCompoundObject;
        /// <summary>
        /// Setting either value frees this object from the follower state, so a member joining or
        /// leaving a group is not left as a follower; the field write bypasses pastState.
        /// </summary>
        public bool IsCompoundObject
        {
            get
            {
                return isCompoundObject;
            }
            set
            {
                isCompoundObject = value;

                if (currentState == States.FollowingCompoundObject)
                    currentState = States.Physician;
            }
        }
        public float SavedLength { get; set; }
        public bool IsMagnet { get; set; }

        private float savedDrawingLayer;
        public Plane PlaneIamOn { get; set; }

        public bool ReachedPlayer
        {
            get { return reachedPlayer; }
            set { reachedPlayer = value; }
        }

        public bool ReachedMagnet
        {
            get { return reachedMagnet; }
            set { reachedMagnet = value; }
        }

        public bool CollidedWhileGoingToMagnet { get; set; }

        public float DrawingLayer { get; set; }
        public delegate void WithPlayer(GameObject gameObject);
        /// <summary>
        /// Update raises this without a null check when the object reaches the player, so a handler
        /// must be attached beforehand.
        /// </summary>
        public event WithPlayer ObjectWithPlayer;

        public delegate void GetobjectsToMe(GameObject gameobject);
        /// <summary>
        /// Update raises this on every call for objects with IsMagnet set, also without a null
        /// check.
        /// </summary>
        public event GetobjectsToMe GetObjectsToMe;

        public bool Collided
        {
            get
            {
                return collided;
            }
            set
            {
                collided = value;
            }
        }

        public enum States { Physician, Resetting, ReachedPosition, MovingToPlayer, MovingToMagnet, WithPlayer, InPortal, WithMagnet, OnPlane, FollowingCompoundObject, CantBeHolded }

        public enum TexturesTypes { End, Usual, WoodEnd, Wood, ForceCube }

        public States PastState
        {
            get { return pastState; }
            set { pastState = value; }
        }

        /// <summary>
        /// The setter records the old state in pastState. Code that writes currentState directly,
        /// as the resetting and door paths do, leaves pastState unchanged.
        /// </summary>
        public States CurrentState
        {
            get { return currentState; }
            set
            {
                pastState = currentState;
                currentState = value;
            }
        }

        public bool AttachedToTwoPoles { get; set; }

        public Portal[] Portals { get; set; }
        /// <summary>
        /// Stays -1 until the object first enters a portal; OutOfPortal indexes Portals with it.
        /// </summary>
        public int PortalIndexGoingInsideIt
        {
            get
            {
                return portalIndexGoingInsideIt;
            }
        }

        public enum PoleState { FirstPole, SecondPole, TwoPoles }

        public MagnetElectric MagnetPullingMe
        {
            get
            {
                return magnetPullingMe;
            }
        }

        public TexturesTypes CurrentTextureType { get; set; }

        /// <summary>
        /// True for 0.25 seconds of accumulated update time after LeftIt; bodyCollided uses it to
        /// let the dropped object pass through held ones.
        /// </summary>
        public bool JustLefted
        {
            get { return justLefted; }
        }
        #endregion

        #region private

        /// <summary>
        /// Base multiplier for pull and in-portal forces, which are all scaled by body mass.
        /// </summary>
        const float speed = 35f;
        bool collided = false;
        public float OffsetRot = 0;

        private States pastState;
        protected States currentState;

        private Vector2 positionToGo;

        private World world;

        public Vector2 OffsetPosWithPlayer = Vector2.Zero;

        /// <summary>
        /// Cap applied to each velocity component separately, skipped while the object is being
        /// pulled.
        /// </summary>
        private static float MaximumBodySpeed = 15f;

        /// <summary>
        /// Also used as the fraction of the remaining gap covered per update while resetting, and
        /// as the torque applied while pulled.
        /// </summary>
        const float rotationSpeed = 0.1f;

        bool reachedPlayer;
        bool reachedMagnet;

        public List<WeldJoint> WeldJoints = new List<WeldJoint>();


        int portalIndexGoingInsideIt = -1;
        /// <summary>
        /// Passed straight to SetTransformIgnoreContacts without conversion, so it must be in
        /// simulation units.
        /// </summary>
        public Vector2 PortalPosition;

        MagnetElectric magnetPullingMe;

        float timeResetting = 0;

        #endregion

        public GameObject()
        {
            // SavedLength starts at 100000; nothing in this class reads it.
            SavedLength = 100000;
        }

        /// <summary>
        /// Starts a pull toward positionToGo, given in display units and converted in Update.
        /// Setting CurrentState through the property stores the prior state in pastState, which
        /// OutOfPortal and the portal push later read. magnetPullingMe must be non-null for the
        /// pulled states, because Update dereferences it without a check.
        /// </summary>
        public void GoToPosition(Vector2 positionToGo, World world, States state, MagnetElectric magnetPullingMe)
        {
            this.positionToGo = positionToGo;
            this.world = world;
            this.magnetPullingMe = magnetPullingMe;
            reachedMagnet = false;
            reachedPlayer = false;
            CurrentState = state;
            CollidedWhileGoingToMagnet = false;

            this.Disable();

            // In a group every member regains all collision categories, and every member except
            // this one becomes a follower, so only this body is steered.
            if (isCompoundObject)
            {
                for (int i = 0; i < CompoundObject.objects.Count; i++)
                {
                    CompoundObject.objects[i].physicsBody.CollisionCategories = Category.All;

                    if (CompoundObject.objects[i] != this)
                        CompoundObject.objects[i].CurrentState = States.FollowingCompoundObject;
                }
            }
            else
                this.physicsBody.CollisionCategories = Category.All;
        }

        /// <summary>
        /// Must be called to register bodyCollided; each call adds another subscription.
        /// </summary>
        public void SetStartingPos(Vector2 pos)
        {
            base.SetStartingPos(pos);

            physicsBody.OnCollision += bodyCollided;
        }

        /// <summary>
        /// Zeroes velocities, puts the body to sleep and turns off gravity, so only Update's forces
        /// move it.
        /// </summary>
        public void Disable()
        {
            this.physicsBody.ResetDynamics();
            this.physicsBody.Awake = false;
            reachedPlayer = false;
            this.physicsBody.IgnoreGravity = true;
        }

        public bool PlayHitEffect { get; set; }


        bool justLefted = false;

        /// <summary>
        /// Farseer OnCollision handler: returning false cancels the contact, returning true lets it
        /// resolve. Sensors are ignored. A held object passes through static and kinematic bodies,
        /// bullets pass through everything, and object pairs follow the state rules below.
        /// </summary>
        bool bodyCollided(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            if (fixtureB.IsSensor)
                return false;
            if(fixtureB.UserData != null)
                ADebug.AddString("user data " + fixtureB.UserData);
            // A closing door hitting a free object moves its reset target next to the door's
            // opener and starts resetting through the field, so pastState is kept. The method does
            // not return here; the checks below still run.
            if (fixtureB.Body.UserData != null && fixtureB.Body.UserData.GetType() == typeof(Door) && ((Door)fixtureB.Body.UserData).isClosing && currentState == States.Physician)
            {
                startingPos = ((Door)fixtureB.Body.UserData).GetOpenerPosition() + new Vector2(-0.1f, -0.1f);
                currentState = States.Resetting;
            }


            // A held object passes through level geometry but sets collided, which other code
            // reads through Collided.
            if (fixtureB.Body.IsStatic || fixtureB.Body.BodyType == BodyType.Kinematic)
            {
                if (currentState == States.WithPlayer)
                {
                    collided = true;
                    return false;
                }
            }
            if (currentState == States.WithPlayer)
            {
                bool touchedObject = false;
                // Only an exact Cube, or a type whose direct base is Cube or GameObject, counts as
                // an object here; a type two levels down would not.
                if (fixtureB.Body.UserData != null && fixtureB.Body.UserData.GetType() !=null && fixtureB.Body.UserData.GetType() != typeof(string) )
                    if (fixtureB.Body.UserData.GetType() == typeof(Cube) || fixtureB.Body.UserData.GetType().BaseType == typeof(Cube) || fixtureB.Body.UserData.GetType().BaseType == typeof(GameObject))
                    {
                        touchedObject = true;
                        States cubeState = ((GameObject)fixtureB.Body.UserData).currentState;

                        // A held magnet collides normally with free objects, and collided stays
                        // unset.
                        if (IsMagnet && cubeState == States.Physician)
                            return true;
                    }
                // Any other non-bullet body touching a held object marks it as collided.
                if (!touchedObject && !fixtureB.Body.IsBullet)
                    collided = true;
            }

            if (fixtureB.Body.IsBullet)
                return false;
            if (fixtureB.Body.UserData != null)
                if (fixtureB.Body.UserData.GetType() != typeof(string) && (fixtureB.Body.UserData.GetType() == typeof(GameObject) || fixtureB.Body.UserData.GetType().BaseType == typeof(GameObject)))
                {
                    States cubeState = ((GameObject)fixtureB.Body.UserData).currentState;

                    // A free object always collides with a magnet object.
                    if (currentState == States.Physician && ((GameObject)fixtureB.Body.UserData).IsMagnet)
                    {
                        return true; 
                    }
                    else
                        if ((currentState == States.Physician || currentState == States.OnPlane) && cubeState == States.WithPlayer ||
                            (currentState == States.WithPlayer && (cubeState == States.Physician || cubeState == States.OnPlane)))
                            return false;
                        else
                            if (currentState == States.WithPlayer && cubeState == States.MovingToPlayer ||
                                currentState == States.MovingToPlayer && cubeState == States.WithPlayer || currentState == States.WithPlayer && cubeState == States.WithPlayer)
                                return false;
                            else
                                if (justLefted && cubeState == States.WithPlayer)
                                    return false;
                                else
                                    if (currentState == States.WithPlayer && ((GameObject)fixtureB.Body.UserData).JustLefted)
                                        return false;

                    // PlayHitEffect is only ever set to true here; clearing it is left to its
                    // readers.
                    PlayHitEffect = true;
                    return true;
                }

            // A held object ignores whatever the rules above did not cover.
            if (currentState == States.WithPlayer)
                return false;

            PlayHitEffect = true;
            return true;
        }

        /// <summary>
        /// Drops a held or pulled object back into free physics. It is ignored while in a portal.
        /// Group members are all returned to solid Physician bodies first.
        /// </summary>
        public void LeftIt()
        {
            if (currentState == States.InPortal)
                return;
            if (isCompoundObject)
            {
                for (int i = 0; i < CompoundObject.objects.Count; i++)
                {
                    CompoundObject.objects[i].CurrentState = States.Physician;
                    CompoundObject.objects[i].physicsBody.ResetDynamics();
                    CompoundObject.objects[i].physicsBody.IsSensor = false;
                }
            }

            // world is set only by GoToPosition, so this check needs a prior GoToPosition call. A
            // bomb whose body has left the world stops here, after its group has been released.
            if (this is Bomb && !world.BodyList.Contains(physicsBody))
                return;

            this.physicsBody.IsSensor = false;
            CurrentState = States.Physician;
            physicsBody.ResetDynamics();
            physicsBody.IgnoreGravity = false;
            // Farseer's ApplyForce wakes a sleeping body, so this near-zero push restarts
            // simulation after Disable without visibly moving it.
            this.physicsBody.ApplyForce(new Vector2(0, 0.00001f));

            // Clears the hold offset so the next pickup starts from zero.
            OffsetPosWithPlayer = Vector2.Zero;

            justLefted = true;
        }

        /// <summary>
        /// Takes display units and converts them, unlike SetPositionKeepRotation, which expects
        /// simulation units.
        /// </summary>
        public void SetPosition(ref Vector2 position)
        {
            physicsBody.Position = ConvertUnits.ToSimUnits(ref position);
        }

        public void SetPositionKeepRotation(ref Vector2 position)
        {
            physicsBody.SetTransformIgnoreContacts(ref position, physicsBody.Rotation);
        }

        /// <summary>
        /// Finishes a portal trip. An object that was being pulled resumes the pull only if its
        /// magnet is still active (not Nothing); otherwise it becomes free. It then regains
        /// collision with the entry portal's body and jumps to PortalPosition. This needs
        /// portalIndexGoingInsideIt set by an earlier entry.
        /// </summary>
        public void OutOfPortal()
        {
            
            ADebug.AddString("out of portal called");
            if (this.pastState == States.MovingToMagnet || this.pastState == States.MovingToPlayer)
            {
                if (magnetPullingMe != null)
                {
                    if (magnetPullingMe.CurrentState != MagnetElectric.State.Nothing)
                        CurrentState = PastState;
                    else
                        CurrentState = States.Physician;
                }
                else
                    CurrentState = States.Physician;
            }
            else
                CurrentState = States.Physician;

            physicsBody.RestoreCollisionWith(Portals[portalIndexGoingInsideIt].BodyIamOn);
            SetPositionKeepRotation(ref PortalPosition);

            ADebug.AddString( "restore id " + Portals[portalIndexGoingInsideIt].BodyIamOn.BodyId + "object " + physicsBody.BodyId);
        }

        /// <summary>
        /// The offset is in display units; it is converted and added to the body position,
        /// bypassing forces.
        /// </summary>
        public void MoveX(float xTransform)
        {
            this.physicsBody.Position += new Vector2(ConvertUnits.ToSimUnits(xTransform), 0);
        }
        public void MoveY(float yTransform)
        {
           this.physicsBody.Position += new Vector2(0, ConvertUnits.ToSimUnits(yTransform));
        }

        /// <summary>
        /// Shared by the portal pushes and the pull, which overwrites it each update with the
        /// direction toward the target.
        /// </summary>
        Vector2 savedDirection;

        float cantBeHoldedTimer = 0;

        /// <summary>
        /// The steps run in a fixed order: obstacle contact check, the reset sequence, collision
        /// and speed upkeep, portal entry, plane and pull forces, arrival, portal entry while
        /// pulled, the magnet event, and the drop timer. A state changed early in the call is seen
        /// by the later steps in the same call.
        /// </summary>
        public override void Update(float timeDelta)
        {
            // Any touching contact with one of the level's resetting obstacles sends a free object
            // into Resetting through the field, leaving pastState alone; LevelBuilder.Me must
            // exist.
            for (ContactEdge edge = physicsBody.ContactList; edge != null; edge = edge.Next)
            {
                List<DynamicResettingObstacle> dynamicResettingObstacles = LevelBuilder.Me.ResettingObstacles;
                for (int i = 0; i < dynamicResettingObstacles.Count; i++ )
                {
                    if (edge.Contact.FixtureA.Body == dynamicResettingObstacles[i].Body || edge.Contact.FixtureB.Body == dynamicResettingObstacles[i].Body)
                    {
                        if (edge.Contact.IsTouching() && currentState == States.Physician)
                        {
                            currentState = States.Resetting;
                        }
                    }
                }
            }

            // Resetting turns off gravity and makes the body a sensor so it flies through
            // geometry. On each update it covers a tenth of the gap to (startingPos.X, 2) in
            // simulation units, or that times the member count for a group. Example: at (8, 6)
            // with start X 2 the step is (-0.6, -0.4). It finishes within one unit of the target
            // or after 2 seconds.
            if (currentState == States.Resetting)
            {
                timeResetting += timeDelta;

                if (isCompoundObject)
                {
                    for (int i = 0; i < CompoundObject.objects.Count; i++)
                    {
                        CompoundObject.objects[i].physicsBody.IgnoreGravity = true;
                        CompoundObject.objects[i].physicsBody.IsSensor = true;
                    }
                    for (int i = 0; i < CompoundObject.objects.Count; i++)
                    {
                        // Group members are measured against height 1.5, while the body is moved
                        // toward height 2.
                        if (Vector2.Distance(CompoundObject.objects[i].PhysicalPosition, new Vector2(startingPos.X, 1.5f)) <= 1f || timeResetting >2)
                        {
                            timeResetting = 0;
                            currentState = States.ReachedPosition;
                        }
                    }
                }
                else
                {
                    this.physicsBody.IgnoreGravity = true;
                    this.physicsBody.IsSensor = true;
                    if (Vector2.Distance(this.physicsBody.Position, new Vector2(startingPos.X, 2)) <= 1f || timeResetting > 2)
                    {
                        timeResetting = 0;
                        currentState = States.ReachedPosition;
                    }
                }; 
                // The move still runs in the same update that switched to ReachedPosition.
                Vector2 rotationDir = (new Vector2(startingPos.X, 2)  -  physicsBody.Position) * rotationSpeed;
                if (isCompoundObject)
                    rotationDir *= CompoundObject.objects.Count;
                Vector2 newPosition = physicsBody.Position + rotationDir;
                if(!isCompoundObject)
                    physicsBody.Rotation = RotationClass.TurnToFace(0, physicsBody.Rotation, 15 * timeDelta);

                physicsBody.SetTransformIgnoreContacts(ref newPosition, physicsBody.Rotation);
            }
            else if (currentState == States.ReachedPosition)
            {
                // A single object keeps turning toward angle 0 by at most 15 * timeDelta per
                // update and leaves this state only once its rotation is exactly 0. A group leaves
                // at once.
                if (!isCompoundObject)
                    physicsBody.Rotation = RotationClass.TurnToFace(0, physicsBody.Rotation, 15 * timeDelta);
                if (physicsBody.Rotation == 0 || isCompoundObject)
                {
                    this.physicsBody.IsSensor = false;
                    this.physicsBody.ResetDynamics();
                    currentState = States.CantBeHolded;
                    if (isCompoundObject)
                    {
                        for (int i = 0; i < CompoundObject.objects.Count; i++)
                        {
                            CompoundObject.objects[i].physicsBody.IsSensor = false;
                            CompoundObject.objects[i].physicsBody.IgnoreGravity = false;
                            CompoundObject.objects[i].physicsBody.ResetDynamics();
                        }
                    }
                }
            }

            // For 0.75 seconds of accumulated time the object falls as a solid body but is marked
            // as not holdable, then it returns to Physician and the timer restarts from zero.
            if (currentState == States.CantBeHolded)
            {
                this.physicsBody.IsSensor = false;
                this.physicsBody.IgnoreGravity = false;
                this.physicsBody.ApplyForce(new Vector2(0, 0.000001f));
                cantBeHoldedTimer += timeDelta;
                if (cantBeHoldedTimer >= 0.75f)
                {
                    currentState = States.Physician;
                    cantBeHoldedTimer = 0;
                }
            }




            // Once the magnet that pulled this object goes idle, the object regains all collision
            // categories, unless it is in a portal, held, or stuck to the magnet.
            if (currentState != States.InPortal && magnetPullingMe !=null && magnetPullingMe.CurrentState == MagnetElectric.State.Nothing &&
                currentState != States.WithPlayer && currentState != States.WithMagnet)
                physicsBody.CollisionCategories = Category.All;

            if (currentState != States.MovingToMagnet && currentState != States.MovingToPlayer)
            {
                // Example: velocity (20, -3) becomes (15, -3).
                this.physicsBody.LinearVelocity = new Vector2(MathHelper.Clamp(this.physicsBody.LinearVelocity.X, -MaximumBodySpeed, MaximumBodySpeed),
        MathHelper.Clamp(this.physicsBody.LinearVelocity.Y, -MaximumBodySpeed, MaximumBodySpeed));
            }

            // Portal entry checks for Up, Left and Down portals in turn. Free objects are checked,
            // and Wood-textured objects are checked in any state. The object's texture-sized
            // rectangle must lie entirely inside the portal's rectangle, both portals must be
            // active, and the velocity must point the right way. Portals must hold at least two
            // entries, since (i + 1) % 2 looks up the partner.
            if (this.currentState == States.Physician || CurrentTextureType == TexturesTypes.Wood)
            {
               for (int i = 0; i < 2; i++)
                {
                    if (Portals[i].PortalDirection == PortalDirection.Up)
                    {
                        rectangle.X = (int)Position.X - texture.Width / 2;
                        rectangle.Y = (int)Position.Y - texture.Height / 2;
                        // An Up portal needs Y velocity of zero or more, and it splits a group
                        // apart. It saves no direction, so the in-portal push below skips it.
                        if (Portals[i].Rectangle.Contains(rectangle) && Portals[(i + 1) % 2].Active && this.physicsBody.LinearVelocity.Y >= 0 && Portals[i].Active)
                        {
                            ADebug.AddString("Ignore ");
                            CurrentState = States.InPortal;
                            this.physicsBody.IgnoreCollisionWith(Portals[i].BodyIamOn);
                            portalIndexGoingInsideIt = i;
                            this.physicsBody.ApplyForce(new Vector2(0, -0.001f));
                            if (IsCompoundObject)
                                CompoundObject.Seperate();
                            break;
                        }
                    }
                }
            }

            if (this.currentState == States.Physician || CurrentTextureType == TexturesTypes.Wood)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (Portals[i].PortalDirection == PortalDirection.Left)
                    {
                        rectangle.X = (int)Position.X - texture.Width / 2;
                        rectangle.Y = (int)Position.Y - texture.Height / 2;
                        // A Left portal needs positive X velocity; the direction from the object
                        // to the portal centre is saved for the push below.
                        if (Portals[i].Rectangle.Contains(rectangle) && Portals[(i + 1) % 2].Active && this.physicsBody.LinearVelocity.X > 0 && Portals[i].Active)
                        {
                            CurrentState = States.InPortal;
                            this.physicsBody.IgnoreCollisionWith(Portals[i].BodyIamOn);
                            portalIndexGoingInsideIt = i;
                            this.physicsBody.ApplyForce(new Vector2(0, 0.001f));
                            savedDirection = Portals[portalIndexGoingInsideIt].position - Position;
                            savedDirection.Normalize();
                            ADebug.AddString("Ignore id " + Portals[i].BodyIamOn.BodyId + "object " + physicsBody.BodyId);
                            break;
                        }
                    }
                }
            }

            if (this.currentState == States.Physician || CurrentTextureType == TexturesTypes.Wood)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (Portals[i].PortalDirection == PortalDirection.Down)
                    {
                        rectangle.X = (int)Position.X - texture.Width / 2;
                        rectangle.Y = (int)Position.Y - texture.Height / 2;
                        // A Down portal needs negative Y velocity.
                        if (Portals[i].Rectangle.Contains(rectangle) && Portals[(i + 1) % 2].Active && this.physicsBody.LinearVelocity.Y < 0 && Portals[i].Active)
                        {
                            CurrentState = States.InPortal;
                            this.physicsBody.IgnoreCollisionWith(Portals[i].BodyIamOn);
                            portalIndexGoingInsideIt = i;
                            this.physicsBody.ApplyForce(new Vector2(0, 0.001f));
                            savedDirection = Portals[portalIndexGoingInsideIt].position - Position;
                            savedDirection.Normalize();
                            break;
                        }
                    }
                }
            }

                // While in a Left or Down portal, the object is pushed along the saved direction
                // with force speed * mass / 4, which is 8.75 per unit of mass.
                if (this.currentState == States.InPortal)
                {
                    if(Portals[this.portalIndexGoingInsideIt].PortalDirection == PortalDirection.Left || Portals[this.portalIndexGoingInsideIt].PortalDirection == PortalDirection.Down)
                    this.physicsBody.ApplyForce(savedDirection * speed * physicsBody.Mass / 4);
                }

                // Pulls toward the plane's body with force offset * 50, so an object 0.2 units off
                // gets 10. It draws just under the plane, and its own layer is saved only while it
                // does not already hold that value.
                if (this.currentState == States.OnPlane)
                {
                    Vector2 planePos = this.PlaneIamOn.body.Position;

                    Vector2 posRelativeToPlane = planePos - physicsBody.Position;

                    physicsBody.ApplyForce(posRelativeToPlane * 50f);

                    if (this.DrawingLayer != this.PlaneIamOn.DrawingLayer - 0.01f)
                        savedDrawingLayer = this.DrawingLayer;

                    this.DrawingLayer = this.PlaneIamOn.DrawingLayer - 0.01f;
                }

                // pastState changes only through the CurrentState setter, so the saved layer is
                // reapplied on every update until another property-driven change.
                if (pastState == States.OnPlane)
                {
                    this.DrawingLayer = savedDrawingLayer;
                }

                // Pulls toward positionToGo. A single body gets force speed * mass, or 1.5 times
                // that when AttachedToTwoPoles is set, plus a small torque. A group's velocity is
                // set directly to dir * 5.25 * mass, so mass 2 moves at 10.5.
                if (this.currentState == States.MovingToPlayer || this.currentState == States.MovingToMagnet)
                {
                    Vector2 dir = (ConvertUnits.ToSimUnits(ref positionToGo) - PhysicalPosition);
                    dir.Normalize();

                    savedDirection = dir;
                    float dist = Vector2.Distance(ConvertUnits.ToSimUnits(ref positionToGo), PhysicalPosition);

                    if (!isCompoundObject)
                    {
                        if (AttachedToTwoPoles)
                            physicsBody.ApplyForce(dir * speed * physicsBody.Mass * 1.5f);
                        else
                            physicsBody.ApplyForce(dir * speed * physicsBody.Mass);
                        physicsBody.ApplyTorque(rotationSpeed);
                    }
                    else
                        physicsBody.LinearVelocity = dir * speed * 0.15f * physicsBody.Mass;

                    // Arrival depends on outside code setting ReachedPlayer or ReachedMagnet,
                    // since this class only ever clears them.
                    if ((reachedPlayer && this.currentState == States.MovingToPlayer) || (reachedMagnet && this.currentState == States.MovingToMagnet))
                    {
                        // Reaching the player makes the object held and a sensor (magnets stay
                        // solid). Group members become sensors with their collided flags cleared.
                        if (reachedPlayer)
                        {
                            DrawingLayer = ObjectsManager.ObjectsLayer;
                            CurrentState = States.WithPlayer;

                            if (!IsMagnet)
                                this.physicsBody.IsSensor = true;
                             if(isCompoundObject)
                                for (int i = 0; i < CompoundObject.objects.Count; i++)
                                {
                                    CompoundObject.objects[i].physicsBody.IsSensor = true;
                                    CompoundObject.objects[i].Collided = false;
                                }
                        }
                        else
                        {
                            // Reaching a magnet puts this object and every other group member into
                            // WithMagnet.
                            CurrentState = States.WithMagnet;
                            if (isCompoundObject)
                                for (int i = 0; i < CompoundObject.objects.Count; i++)
                                {
                                    if(CompoundObject.objects[i]!=this)
                                        CompoundObject.objects[i].CurrentState = States.WithMagnet;
                                }
                        }

                        // The event is raised after the state change, so handlers see WithPlayer.
                        if (reachedPlayer)
                            ObjectWithPlayer(this);

                        reachedMagnet = false;
                        reachedPlayer = false;

                        // Stops and sleeps the body; only single objects snap their rotation to 0.
                        this.physicsBody.ResetDynamics();
                        if(!isCompoundObject)
                        this.physicsBody.Rotation = 0;
                        this.physicsBody.Awake = false;
                    }
                }

                // Velocities are zeroed on every update so the body stays where the magnet holds
                // it.
                if (this.currentState == States.WithMagnet)
                {
                    physicsBody.ResetDynamics();
                }


                // While the magnet is bringing the object through a portal, the object enters the
                // portal opposite the magnet's: a magnet at portal 0 means entry at portal 1.
                // Velocity along the portal normal must point inward, and the object's rectangle
                // must sit inside the portal's rectangle.
                if (this.currentState == States.MovingToMagnet || this.currentState == States.MovingToPlayer)
                {
                    int magnetlink = (magnetPullingMe.PortalIndex + 1) % 2;
                    if (magnetPullingMe.CurrentState == MagnetElectric.State.GettingObjectToPortal)
                    {
                        rectangle.X = (int)Position.X - texture.Width / 2;
                        rectangle.Y = (int)Position.Y - texture.Height / 2;
                        if (physicsBody.LinearVelocity.X * -Portals[magnetlink].Normal.X > 0 || physicsBody.LinearVelocity.Y * Portals[magnetlink].Normal.Y > 0)
                        {
                            if (Portals[magnetlink].Rectangle.Contains(rectangle))
                            {
                                CurrentState = States.InPortal;
                                this.physicsBody.IgnoreCollisionWith(Portals[magnetlink].BodyIamOn);
                                portalIndexGoingInsideIt = magnetlink;
                                physicsBody.CollisionCategories = Category.All;
                                ADebug.AddString("going to player , in portal , ignoring collision with body " + Portals[magnetlink].BodyIamOn.BodyId);
                            }
                        }
                    }
                }

                // InPortal was set through the property, so pastState still names the pull. The
                // saved direction's component along the portal's axis is raised to 0.5 into the
                // portal before normalizing. Example: normal (-1, 0) and direction (0.2, 0.98)
                // give about (0.45, 0.89), pushed with speed * mass / 10.
                if (pastState == States.MovingToPlayer || pastState == States.MovingToMagnet)
                {
                    if (this.currentState == States.InPortal)
                    {
                        ADebug.AddString("in portal mode");
                        if (Portals[this.portalIndexGoingInsideIt].Normal.X != 0)
                        {
                            if (savedDirection.X < 0.5f)
                                this.savedDirection.X = 0.5f * -Portals[portalIndexGoingInsideIt].Normal.X;
                        }
                        else
                        {
                            if (savedDirection.Y < 0.5f)
                                this.savedDirection.Y = 0.5f * Portals[portalIndexGoingInsideIt].Normal.Y;
                        }
                        savedDirection.Normalize();
                        this.physicsBody.ApplyForce(savedDirection * speed * physicsBody.Mass / 10f);
                    }
                }
               
            if (IsMagnet)
                GetObjectsToMe(this);

            // Closes the 0.25-second just-dropped window that bodyCollided reads; the timer
            // restarts at zero for the next drop.
            if (justLefted)
            {
                leftTimer += timeDelta;
                if (leftTimer >= 0.25f)
                {
                    leftTimer = 0;
                    justLefted = false;
                }
            }
        }

        float leftTimer = 0;

    }
}
