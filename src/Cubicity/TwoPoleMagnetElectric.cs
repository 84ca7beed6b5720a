/*
 * Drives a magnet made of two beam poles that reach from the player toward a target to pull an
 * object in, plus a second pair of poles that carry a beam on through a pair of portals. Used aims
 * and raycasts both poles, sends any beam that strikes an active portal out of the other one, then
 * takes one pole's result and sends its object toward the midpoint of a pole pair.
 * StartGettingTheObject and BodyCutWithYou then make that object the held one and size the beams
 * to their contact points. Update, in steps of just over 0.02 seconds, re-casts the beams through
 * polesRayTest and releases the held object once no beam reaches it and it has drifted too far.
 * Load must run first, since it builds the four poles and the portal array that the raycasting and
 * drawing methods rely on.
 */
using System;
using DrateDex;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.Factories;

namespace Cubicity
{
    /// <summary>
    /// Hides the base magnet's MaximumMagnetForce, MagnetPolesOffset and PolesPos with its own
    /// values; all state is per instance except the static player and MagnetOffset.
    /// </summary>
    class TwoPoleMagnetElectric : MagnetElectric
    {
        /// <summary>
        /// controls magnet that contains two poles,and the two poles will be power up according to moving of the magnet
        /// </summary>
        /// 
        Pole rightPole;
        Pole leftPole;

        /// <summary>
        /// Second pair of poles, aimed only when a main pole's ray strikes a portal while both
        /// portals are active; they then cast from the exit portal.
        /// </summary>
        Pole rightPortalPole;
        Pole leftPortalPole;


        /// <summary>
        /// Static and declared with new, so callers going through the base type see the base
        /// member, not this 10.
        /// </summary>
        public static new float MaximumMagnetForce
        {
            get { return 10f; }
        }

        /// <summary>
        /// Shared by every instance; each Load overwrites it with the instance field magnetOffset,
        /// which starts at (40, 1010).
        /// </summary>
        public static Microsoft.Xna.Framework.Vector2 MagnetOffset;

        /// <summary>
        /// Static, so the most recent Load decides which player polesRayTest filters against for
        /// every instance.
        /// </summary>
        static Player player;

        World world;

        //the object held with me
        GameObject gameObjectHoldedWithMagnet;

        /// <summary>
        /// Set by polesRayTest: true only while the held object is the nearest fixture the current
        /// ray has counted; a nearer obstacle found later clears it.
        /// </summary>
        bool MagnetHitTheObjectThisFrame;

        /// <summary>
        /// Pole position captured in GetInformationFromPole; Update measures the held object's
        /// distance from it against the 50 and 75 thresholds.
        /// </summary>
        Microsoft.Xna.Framework.Vector2 savedPolePosition;

        /// <summary>
        /// The position passed to Used; when an object pulled through a portal comes back out,
        /// Update redirects it here.
        /// </summary>
        Microsoft.Xna.Framework.Vector2 savedRealObjectPosition;

        /// <summary>
        /// State taken from Load and passed on to every GoToPosition call.
        /// </summary>
        GameObject.States savedObjectState;

        /// <summary>
        /// Builds a new (20, 0) on each read.
        /// </summary>
        public new static Microsoft.Xna.Framework.Vector2 MagnetPolesOffset
        {
            get { return new Microsoft.Xna.Framework.Vector2(20, 0); }
        }

        /// <summary>
        /// Body the chosen pole's ray hit; polesRayTest compares fixtures with it when the held
        /// object is not compound.
        /// </summary>
        public Body BodyCollidedWithMagnet { get; set; }

        public new Microsoft.Xna.Framework.Vector2 PolesPos
        {
            get
            {
                // Midpoint of the main pole pair, e.g. poles at (0,0) and (40,10) give (20,5);
                // GetInformationFromPole sends a non-portal object to the same midpoint.
                return (leftPole.Position + rightPole.Position) / 2f;
            }
        }

        /// <summary>
        /// Written by polesRayTest; before each cast Update seeds it with the pole's range in sim
        /// units, so a cast with no counted hit sizes the beam to full range.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 contactPoint;

        /// <summary>
        /// Two-step release in Update: the first check that finds the object unreached and beyond
        /// 75 units only sets this, a later one drops the object; only Used clears it.
        /// </summary>
        bool nextFrameDisableMagnet;

        ObjectsManager objectsManager;

        /// <summary>
        /// Must run before Used, Update or Draw: builds the four poles, each side's main and portal
        /// pole sharing one texture, and fills the portal array indexed at 0 and 1.
        /// </summary>
        public void Load(SpriteBatch spriteBatch, ContentManager contentManager, World world, Player player, ObjectsManager objectsManager,PortalsManager portalsManager,GameObject.States state,ATexture aTexture)
        {            
            rightPole = new Pole(spriteBatch, contentManager, world, player,objectsManager,this,portalsManager);
            rightPole.Load("Textures\\player\\BeamA_000", 3,aTexture);
            leftPole = new Pole(spriteBatch, contentManager, world, player, objectsManager, this,portalsManager);
            leftPole.Load("Textures\\player\\BeamB_000", 3,aTexture);

            rightPortalPole = new Pole(spriteBatch, contentManager, world, player, objectsManager, this, portalsManager);
            rightPortalPole.Load("Textures\\player\\BeamA_000", 3, aTexture);
            leftPortalPole = new Pole(spriteBatch, contentManager, world, player, objectsManager, this, portalsManager);
            leftPortalPole.Load("Textures\\player\\BeamB_000", 3, aTexture);

            // Writes static fields, so another magnet's Load replaces the player and offset for
            // this one too.
            TwoPoleMagnetElectric.player = player;
            this.world = world;
            MagnetOffset = magnetOffset;
            portals = portalsManager.Portals;
            this.objectsManager = objectsManager;
            savedObjectState = state;
        }

        /// <summary>
        /// Only re-reads the portal array; pole and held-object state are kept.
        /// </summary>
        public void Reset(PortalsManager portalsManager)
        {
            portals = portalsManager.Portals;          
        }

        /// <summary>
        /// Farseer ray callback: returning -1 skips the fixture, 1 carries on without clipping, and
        /// fraction clips the ray there. Fixtures arrive in no set order, so savedFraction keeps
        /// the nearest counted hit; the flag ends true only if the held object, or any part of a
        /// compound one, is that nearest hit. Example: an obstacle at 0.4 and then the object at
        /// 0.7 leaves the flag false, since 0.7 fails the fraction test.
        /// </summary>
        private float polesRayTest(Fixture fixture, Microsoft.Xna.Framework.Vector2 point, Microsoft.Xna.Framework.Vector2 normal, float fraction)
        {
            // Bullet bodies neither block nor count.
            if (fixture.Body.IsBullet )
            {
             return 1;
            }
            // Sensors are passed over unless they are one of the two portal bodies.
            if (fixture.IsSensor && fixture.Body != portals[0].PhysicsBody && fixture.Body != portals[1].PhysicsBody)
            {
                return 1;
            }
            // Only fixtures nearer than the best so far count; portal bodies, the bodies portals
            // sit on and the player's bullet body fall through to the final return 1.
            if (fraction < savedFraction && fixture.Body != player.BulletsCollisionBody
                && fixture.Body != portals[0].PhysicsBody
                && fixture.Body != portals[1].PhysicsBody
                && fixture.Body != portals[0].BodyIamOn
                && fixture.Body != portals[1].BodyIamOn 
                 )
            {
                // The held object must be non-null here; Update checks it before casting.
                if (gameObjectHoldedWithMagnet.IsCompoundObject)
                {
                    CompoundObject compound = gameObjectHoldedWithMagnet.CompoundObject;
                    for (int i = 0; i < compound.objects.Count; i++)
                    {
                        if (compound.objects[i].physicsBody == fixture.Body)
                        {
                            MagnetHitTheObjectThisFrame = true;
                            savedFraction = fraction;
                            contactPoint = point;
                            return fraction;
                        }
                    }                    
                }
                else if (BodyCollidedWithMagnet == fixture.Body)
                {
                    MagnetHitTheObjectThisFrame = true;
                    savedFraction = fraction;
                    contactPoint = point;                    
                    return fraction;
                }

                // Objects the player already carries are filtered with -1, so they neither block
                // nor count.
                for (int i = 0; i < player.GameObjectsWithMe.Count; i++)
                {
                    if (fixture.Body == player.GameObjectsWithMe[i].physicsBody)
                    {
                        return -1;
                    }
                }


                if (fixture.Body == player.ObjectsCollisionBody)
                {
                    return -1;
                }

               

                // Any other nearer fixture is an obstacle: it becomes the nearest hit and cancels
                // an earlier object hit.
                savedFraction = fraction;
                contactPoint = point;
                MagnetHitTheObjectThisFrame = false;
            }
            return 1;
        }

        /// <summary>
        /// Setting true restarts the Update timer, so the first hold check after Used comes only
        /// once timer exceeds 0.02 again.
        /// </summary>
        bool WaitOneFrame
        {
            get { return waitOneFrame; }
            set 
            { 
                waitOneFrame = value;
                if (value)
                {
                    timer = 0;
                }
            }
        }

        Microsoft.Xna.Framework.Vector2 magnetOffset = new Microsoft.Xna.Framework.Vector2(40, 1010);

        /// <summary>
        /// Starts above 0.02, so the first Update can check at once; Update sets it back to 0 after
        /// each full check.
        /// </summary>
        float timer = 1;
        /// <summary>
        /// Fraction of the nearest counted hit; reset to 1, the ray's end, before each cast and by
        /// IgnoreObjectHoldedWithMe.
        /// </summary>
        float savedFraction = 1;
        /// <summary>
        /// Holds nulls until Load or Reset fills it; slots 0 and 1 are read directly.
        /// </summary>
        Portal[] portals = new Portal[2];

        bool waitOneFrame=true;
        /// <summary>
        /// Looks at what the right pole hit only when its RayCast returns false; the left pole is
        /// cast afterwards in every case.
        /// </summary>
        private void UseRightPole(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 target,int rightOffset,int leftoffset)
        {
            if (!rightPole.RayCast())
            {
                if (rightPole.BodyCollidedWithMagnet == portals[0].PhysicsBody)
                {
                    portalIndex = 0;
                }
                if (rightPole.BodyCollidedWithMagnet == portals[1].PhysicsBody)
                {
                    portalIndex = 1;
                }
                if (rightPole.BodyCollidedWithMagnet == portals[0].PhysicsBody || rightPole.BodyCollidedWithMagnet == portals[1].PhysicsBody)
                {
                    // The other portal: index 0 gives 1, index 1 gives 0.
                    int x = (portalIndex + 1) % 2;
                    if (portals[x].Active && portals[portalIndex].Active)
                    {
                        Portal portalIn = portals[portalIndex];
                        Portal portalOut = portals[x];

                        Microsoft.Xna.Framework.Vector2 collidingPoint = ConvertUnits.ToDisplayUnits(rightPole.ContactPoint);
                        // Portal centre minus the contact point, in display units, since
                        // ContactPoint is in sim units.
                        Microsoft.Xna.Framework.Vector2 fromCenterVectorToCollidingPoint = portalIn.Position - collidingPoint;
                        Microsoft.Xna.Framework.Vector2 cVector;

                        // Example: entry rotation 0.5 and exit rotation 2.0 give 1.5; the offset
                        // is turned by 1.5 and the aim direction by 1.5 + π, about 4.64.
                        float rotation = portalOut.rotation - portalIn.rotation;
                        cVector = RotationClass.RotateVector(fromCenterVectorToCollidingPoint, rotation);
                        Microsoft.Xna.Framework.Vector2 direction = target - position;
                        direction.Normalize();
                        direction = RotationClass.RotateVector(direction, rotation + (float)Math.PI);
                        // The portal pole starts at the exit portal plus the turned offset and
                        // aims 2000 display units along the turned direction.
                        rightPortalPole.InitializePosition(portals[x].position + cVector, portals[x].position + cVector + direction * 2000, 0, 0f);
                        DrateDex.ADebug.AddString("right  " + cVector);
                        // Set to x, the exit portal's index.
                        rightPortalPole.PortalIn = x;
                        rightPortalPole.InPortal = true;
                        rightPortalPole.RayCast();
                    }
                }
            }
          // Runs whether the right pole's RayCast returned true or false.
          UseLeftPole(position, target, leftoffset);
        }

        private void UseLeftPole(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 target, int leftoffset)
        {
            // The RayCast result is not checked here; portal handling depends only on the body
            // hit.
            leftPole.RayCast();

            if (leftPole.BodyCollidedWithMagnet == portals[0].PhysicsBody)
            {
                portalIndex = 0;
            }
            if (leftPole.BodyCollidedWithMagnet == portals[1].PhysicsBody)
            {
                portalIndex = 1;
            }

            if (leftPole.BodyCollidedWithMagnet == portals[0].PhysicsBody || leftPole.BodyCollidedWithMagnet == portals[1].PhysicsBody)
            {
                int x = (portalIndex + 1) % 2; ;
                if (portals[x].Active && portals[portalIndex].Active)
                {
                    Portal portalIn = portals[portalIndex];
                    Portal portalOut = portals[x];

                    Microsoft.Xna.Framework.Vector2 collidingPoint = ConvertUnits.ToDisplayUnits(leftPole.ContactPoint);
                    Microsoft.Xna.Framework.Vector2 fromCenterVectorToCollidingPoint = portalIn.Position - collidingPoint;
                    Microsoft.Xna.Framework.Vector2 cVector;

                    float rotation = portalOut.rotation - portalIn.rotation;
                    cVector = RotationClass.RotateVector(fromCenterVectorToCollidingPoint, rotation);
                    Microsoft.Xna.Framework.Vector2 direction = target - position;
                    direction.Normalize();
                    direction = RotationClass.RotateVector(direction, rotation + (float)Math.PI);
                    leftPortalPole.InitializePosition(portals[x].position + cVector, portals[x].position + cVector + direction * 2000, 0, 0f);
                    DrateDex.ADebug.AddString("left " + cVector);
                    leftPortalPole.PortalIn = x;
                    leftPortalPole.InPortal = true;
                    leftPortalPole.RayCast();
                }
            }
        }
        /// <summary>
        /// Fires the magnet from position toward target: clears held and pending state, casts both
        /// poles and any portal poles, then takes one pole's result. A pole with an object to pull
        /// wins, in the order right, left, left portal, right portal; failing that, a pole that
        /// merely hit a body, in the order right, left, right portal, left portal. If the chosen
        /// pole is inactive, nothing is taken and no lower-priority pole is tried.
        /// </summary>
        public void Used(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 target, int rightOffset, int leftOffset, int positionOffset)
        {
            currentState = State.Nothing;
            ObjectWillMoveToMagnet = null;
            BodyCollidedWithMagnet = null;
            gameObjectHoldedWithMagnet = null;
            // Portal poles are switched off each shot; they are re-aimed only when a ray reaches a
            // pair of active portals.
            rightPortalPole.Active = false;
            leftPortalPole.Active = false;
            nextFrameDisableMagnet = false;
            rightPole.InitializePosition(position, target, rightOffset,positionOffset);
            leftPole.InitializePosition(position, target, leftOffset, positionOffset);
            // Pending objects are cleared before casting, so the checks below see only this shot's
            // results.
            leftPole.ObjectWillMoveToPole = null;
            rightPole.ObjectWillMoveToPole = null;
            leftPortalPole.ObjectWillMoveToPole = null;
            rightPortalPole.ObjectWillMoveToPole = null;
            UseRightPole(position,target,rightOffset,leftOffset);

            if (rightPole.ObjectWillMoveToPole != null)
            {
                GetInformationFromPole(rightPole, false);                
            }
            else if (leftPole.ObjectWillMoveToPole != null)
            {
                GetInformationFromPole(leftPole, false);
            }
            else if (leftPortalPole.ObjectWillMoveToPole != null)
            {
                GetInformationFromPole(leftPortalPole, true);
            }
            else if (rightPortalPole.ObjectWillMoveToPole != null)
            {
                GetInformationFromPole(rightPortalPole, true);
            }
            else if(rightPole.BodyCollidedWithMagnet!=null)
            {
                GetInformationFromPole(rightPole, false);
            }
            else if (leftPole.BodyCollidedWithMagnet != null)
            {
                GetInformationFromPole(leftPole, false);
            }
            else if (rightPortalPole.BodyCollidedWithMagnet != null)
            {
                GetInformationFromPole(rightPortalPole, true);
            }
            else if (leftPortalPole.BodyCollidedWithMagnet != null)
            {
                GetInformationFromPole(leftPortalPole, true);
            }
            // Kept so that an object coming back out of a portal can be sent to where the magnet
            // fired from.
            savedRealObjectPosition = position;
            // Restarts the Update timer through the property setter.
            WaitOneFrame = true;
        }

        /// <summary>
        /// Copies the pole's position, object and body into the magnet; when there is an object it
        /// sets the pull state and starts the object moving. A portal pole sends it to the midpoint
        /// of both portal poles when both are active, otherwise to that pole alone; main poles
        /// always use the main-pair midpoint.
        /// </summary>
        void GetInformationFromPole(Pole pole,bool portalPole)
        {
            if (!pole.Active)
            {
                // An inactive pole contributes nothing, so the fields keep the values Used
                // cleared.
                return;
            }
            savedPolePosition = pole.Position;
            ObjectWillMoveToMagnet = pole.ObjectWillMoveToPole;
            BodyCollidedWithMagnet = pole.BodyCollidedWithMagnet;
            if (ObjectWillMoveToMagnet!=null)
            {
                if (pole == rightPortalPole || pole == leftPortalPole)
                {
                    currentState = State.GettingObjectToPortal;
                }
                else
                {
                    currentState = State.GettingObject;
                }
                if (portalPole)
                {
                    ObjectWillMoveToMagnet.GoToPosition(leftPortalPole.Active && rightPortalPole.Active ? (leftPortalPole.Position + rightPortalPole.Position) / 2f : pole.Position, world, savedObjectState, this);
                }
                else
                {
                    ObjectWillMoveToMagnet.GoToPosition((leftPole.Position + rightPole.Position) / 2f, world,savedObjectState,this);                    
                }
            }
        }

        /// <summary>
        /// Drops the held object, so Update stops checking it, and resets savedFraction to the
        /// ray's end.
        /// </summary>
        public void IgnoreObjectHoldedWithMe()
        {
            gameObjectHoldedWithMagnet = null;
            savedFraction = 1;
        }

        /// <summary>
        /// Updates all four poles on every call, but the hold check runs only when timer exceeds
        /// 0.02. When idle or holding nothing it returns before the timer reset and advance, so the
        /// check runs again on the next call.
        /// </summary>
        public void Update(float timeDelta)
        {
            leftPole.Update(timeDelta);
            rightPortalPole.Update(timeDelta);
            rightPole.Update(timeDelta);
            leftPortalPole.Update(timeDelta);
            if (timer > 0.02f)
            {

                if (currentState == State.Nothing ||gameObjectHoldedWithMagnet == null)
                {
                    return;
                }
                else
                { 
                if (currentState == State.GettingObject)
	            {
                    // Within 50 units of the saved pole position the object counts as arrived, and
                    // no ray is cast.
                    if (Microsoft.Xna.Framework.Vector2.Distance(gameObjectHoldedWithMagnet.Position, savedPolePosition) > 50 )
                    {
                        savedFraction = 1;
                        MagnetHitTheObjectThisFrame = false;
                        contactPoint = ConvertUnits.ToSimUnits(rightPole.range);
                        rightPole.RaycastToCheckObject(polesRayTest);
                        float distance = Microsoft.Xna.Framework.Vector2.Distance(ConvertUnits.ToDisplayUnits(contactPoint), rightPole.Position);
                        // Beam width is the distance from pole to hit plus 20, e.g. a hit 180
                        // display units away gives 200.
                        rightPole.SourceWidth = (int)(distance) + 20;


                        // The left cast reuses the flag, so the right result is saved first.
                        bool collidedWithRight = MagnetHitTheObjectThisFrame;
                        savedFraction = 1;
                        MagnetHitTheObjectThisFrame = false;
                        contactPoint = ConvertUnits.ToSimUnits(leftPole.range);
                        leftPole.RaycastToCheckObject(polesRayTest);
                        distance = Microsoft.Xna.Framework.Vector2.Distance(ConvertUnits.ToDisplayUnits(contactPoint), leftPole.Position);
                        leftPole.SourceWidth = (int)(distance) + 20;


                        // True only when both rays reached the object; a hit on one side alone
                        // gives false.
                        gameObjectHoldedWithMagnet.AttachedToTwoPoles = MagnetHitTheObjectThisFrame ? collidedWithRight : false;
                        // Release needs both rays to miss and the object to be beyond 75 units,
                        // and it takes effect only on the second such check.
                        if (!MagnetHitTheObjectThisFrame && !collidedWithRight)
                        {
                            if (Microsoft.Xna.Framework.Vector2.Distance(gameObjectHoldedWithMagnet.Position, savedPolePosition) > 75f)
                            {
                                if (nextFrameDisableMagnet)
                                {
                                    // LeftIt is called only for an object with a physics body, but
                                    // the flags are set either way.
                                    if (gameObjectHoldedWithMagnet.physicsBody != null)
                                    {
                                        gameObjectHoldedWithMagnet.LeftIt();
                                    }
                                    gameObjectHoldedWithMagnet.CollidedWhileGoingToMagnet = true;
                                    gameObjectHoldedWithMagnet = null;
                                    currentState = State.Nothing;
                                }
                                nextFrameDisableMagnet = true;
                            }
                        }
                    }
	            }
             else if (currentState == State.GettingObjectToPortal)
             {
                 // An object that has left a portal, with past state InPortal and now moving to
                 // the player or magnet, becomes a normal pull toward the firing position; the
                 // portal poles go off, and the return skips the timer reset.
                 if ((gameObjectHoldedWithMagnet.CurrentState == GameObject.States.MovingToPlayer || gameObjectHoldedWithMagnet.CurrentState == GameObject.States.MovingToMagnet) && gameObjectHoldedWithMagnet.PastState == GameObject.States.InPortal)
                 {
                     currentState = State.GettingObject;
                     gameObjectHoldedWithMagnet.GoToPosition(savedRealObjectPosition, world, savedObjectState, this);
                     rightPortalPole.Active = false;
                     leftPortalPole.Active = false;
                    return;                    
                 }
                 // No casts while the object is inside a portal or within 50 units.
                 if (Microsoft.Xna.Framework.Vector2.Distance(gameObjectHoldedWithMagnet.Position, savedPolePosition) > 50 && gameObjectHoldedWithMagnet.CurrentState != GameObject.States.InPortal)
                 {
                     float distance;
                     if (rightPortalPole.Active)
                     {
                         savedFraction = 1;
                         MagnetHitTheObjectThisFrame = false;
                         contactPoint = ConvertUnits.ToSimUnits(rightPortalPole.range);
                         rightPortalPole.RaycastToCheckObject(polesRayTest);
                         distance = Microsoft.Xna.Framework.Vector2.Distance(ConvertUnits.ToDisplayUnits(contactPoint), rightPortalPole.Position);
                         // Unlike the main poles, portal beams get no extra 20.
                         rightPortalPole.SourceWidth = (int)(distance);
                     }
                     // Counts as a right hit only if the right portal pole was active and cast
                     // this step.
                     bool collidedWithRight = rightPortalPole.Active && MagnetHitTheObjectThisFrame;
                     if (leftPortalPole.Active)
                     {
                         savedFraction = 1;
                         MagnetHitTheObjectThisFrame = false;
                         contactPoint = ConvertUnits.ToSimUnits(leftPortalPole.range);
                         leftPortalPole.RaycastToCheckObject(polesRayTest);
                         distance = Microsoft.Xna.Framework.Vector2.Distance(ConvertUnits.ToDisplayUnits(contactPoint), leftPortalPole.Position);
                         leftPortalPole.SourceWidth = (int)(distance);
                     }

                     gameObjectHoldedWithMagnet.AttachedToTwoPoles = MagnetHitTheObjectThisFrame ? collidedWithRight : false;
                     if (!MagnetHitTheObjectThisFrame && !collidedWithRight)
                     {
                         if (Microsoft.Xna.Framework.Vector2.Distance(gameObjectHoldedWithMagnet.Position, savedPolePosition) > 75f)
                         {
                             if (nextFrameDisableMagnet)
                             {
                                 if (gameObjectHoldedWithMagnet.physicsBody != null)
                                 {
                                     gameObjectHoldedWithMagnet.LeftIt();
                                 }
                                 gameObjectHoldedWithMagnet.CollidedWhileGoingToMagnet = true;
                                 gameObjectHoldedWithMagnet = null;
                                 currentState = State.Nothing;
                             }
                             nextFrameDisableMagnet = true;
                         }
                     }
                 }
                 // Heights are reset on every portal-mode step; the portal poles take the main
                 // poles' heights.
                 rightPole.SourceHeight = rightPole.Height;
                 leftPole.SourceHeight = leftPole.Height;
                 rightPortalPole.SourceHeight = rightPole.Height;
                 leftPortalPole.SourceHeight = leftPole.Height;
             }
                }
                // Reached only after a full check; the early returns above skip it.
                timer = 0;
            }
            timer += timeDelta;
        }

        /// <summary>
        /// Makes gameObject the held object that Update tracks and lays out the beams. All poles
        /// are set to full size, then each pole that hit a body is trimmed to its contact distance
        /// plus 20, e.g. a contact 80 units away gives 100.
        /// </summary>
        public void BodyCutWithYou(Body body,GameObject gameObject)
        {
            BodyCollidedWithMagnet = body;
            gameObjectHoldedWithMagnet = gameObject;
            rightPole.SetFullSize();
            leftPole.SetFullSize();

            rightPortalPole.SetFullSize();
            leftPortalPole.SetFullSize();


            if (rightPole.BodyCollidedWithMagnet!=null)
            {
                rightPole.SourceWidth = (int)Microsoft.Xna.Framework.Vector2.Distance(ConvertUnits.ToDisplayUnits(rightPole.ContactPoint), rightPole.Position) + 20;                
            }
            if (leftPole.BodyCollidedWithMagnet != null)
            {
                leftPole.SourceWidth = (int)Microsoft.Xna.Framework.Vector2.Distance(ConvertUnits.ToDisplayUnits(leftPole.ContactPoint), leftPole.Position) + 20;
            }
            rightPole.SourceHeight = rightPole.Height;
            leftPole.SourceHeight = leftPole.Height;


            if (rightPortalPole.BodyCollidedWithMagnet != null)
            {
                rightPortalPole.SourceWidth = (int)Microsoft.Xna.Framework.Vector2.Distance(ConvertUnits.ToDisplayUnits(rightPortalPole.ContactPoint), rightPortalPole.Position) + 20;
            }
            if (leftPortalPole.BodyCollidedWithMagnet != null)
            {
                leftPortalPole.SourceWidth = (int)Microsoft.Xna.Framework.Vector2.Distance(ConvertUnits.ToDisplayUnits(leftPortalPole.ContactPoint), leftPortalPole.Position) + 20;
            }
            rightPortalPole.SourceHeight = rightPortalPole.Height;
            leftPortalPole.SourceHeight = leftPortalPole.Height;
        }

       /// <summary>
       /// Resets all poles, then passes the pending object and body to BodyCutWithYou and clears
       /// the pending reference. With no pending object the held object becomes null, so Update
       /// stays idle, and the body reference is cleared after use.
       /// </summary>
       public void StartGettingTheObject()
        {
            rightPole.Reset();
            leftPole.Reset();
            leftPortalPole.Reset();
            rightPortalPole.Reset();
            if (ObjectWillMoveToMagnet!=null)
            {
                BodyCutWithYou(BodyCollidedWithMagnet, ObjectWillMoveToMagnet);
                ObjectWillMoveToMagnet = null;
            }
            else
            {
                BodyCutWithYou(BodyCollidedWithMagnet, null);
                BodyCollidedWithMagnet = null;
            }
        }

       /// <summary>
       /// Draws all four poles on every call; whether a pole shows anything is up to the pole.
       /// </summary>
       public void Draw()
       {
           rightPole.Draw();
           leftPole.Draw();
           leftPortalPole.Draw();
           rightPortalPole.Draw();
       }
    }
}
