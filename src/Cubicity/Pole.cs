/*
 * Adds a magnet beam to Animation that finds what lies on a line from Position to range, using a
 * physics ray cast. InitializePosition places the pole beside a source point, facing a target.
 * RayCast clears the old result, casts once and returns true when the nearest hit is a GameObject
 * that can be pulled. Callers then read BodyCollidedWithMagnet, ContactPoint and
 * ObjectWillMoveToPole.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using FarseerPhysics.Factories;
using DrateDex;

namespace Cubicity
{
    class Pole : Animation
    {
        /// <summary>
        /// Distance in pixels from Position to range.
        /// </summary>
        const float rangeLong = 1920;
        const float collisionDistance = 45;

        World world;
        public bool InPortal { get; set; }
        
        /// <summary>
        /// the end of the magnet rect
        /// </summary>
        public Vector2 range;
        public delegate float MagnetHitRayTestCallBack(Fixture fixture, Vector2 point, Vector2 normal, float fraction);

        /// <summary>
        /// Fraction of the nearest hit accepted so far. Farther fixtures are rejected, so the
        /// nearest one wins whatever order they are reported in.
        /// </summary>
        float savedFraction;
        
        Player player;

        ObjectsManager objectsManager;
        MagnetElectric magnetElectric;

        RayCastCallback magnetHitRayCallBack;

        public FarseerPhysics.Dynamics.Body BodyCollidedWithMagnet { get; set; }
        public GameObject ObjectWillMoveToPole { get; set; }
        /// <summary>
        /// Separate from Animation.Active. It gates Draw only and does not pause frame updates.
        /// </summary>
        public bool Active { get; set; }
        public int PortalIn { get; set; }

        Vector2 contactPoint;
        public Vector2 ContactPoint { get { return contactPoint; } }

        Portal[] portals = new Portal[2];
        Vector2 direction;

        public Pole(SpriteBatch spriteBatch, ContentManager content,World world,Player player,ObjectsManager objectsManager,MagnetElectric magnetElectric,PortalsManager portalsManager)
            {
            
            this.Position = new Vector2(0,-200);
            
            this.world = world;

            this.player = player;
            
            this.objectsManager = objectsManager;
                        
            this.magnetElectric = magnetElectric;

            portals = portalsManager.Portals;

            this.Active = true;

            savedFraction = 1;

            magnetHitRayCallBack = new FarseerPhysics.Dynamics.RayCastCallback(MagnetHitSomeThing);

            Layer = 0.15f;
        }

        public void InitializePosition(Vector2 newPosition, Vector2 target, int offsetPer,float offsetFromPos)
        {
            // Swapping X and Y, then negating X, gives the unit perpendicular to the source–target
            // line. Example: source (0,0), target (100,0), offsetPer 10 and offsetFromPos 5 give a
            // perpendicular of (0,1), Position (0,10), direction (-1,0), then Position (5,10) and
            // range (1925,10).
            Vector2 vector = (target - newPosition);
            Vector2 vector2 = vector;
            vector.X = vector2.Y;
            vector.Y = vector2.X;
            vector.Normalize();
            vector.X = vector.X * (-1);
            Vector2 offset = vector * offsetPer;
            Vector2 pos = target + offset;

            Position = newPosition + offset;

            Vector2 direction = Position - pos;
            direction.Normalize();
            this.direction = direction;

            this.Rotation = RotationClass.TurnToFace(this.Position, pos, this.Rotation,100);

            Position -= direction * offsetFromPos;
            range = Position - direction * rangeLong;
        }

        /// <summary>
        /// Hides Animation.Reset and clears only savedFraction. The frame and the animation state
        /// are left alone.
        /// </summary>
        public void Reset()
        {
            savedFraction = 1;
        }

        public void SetFullSize()
        {
            SourceWidth = Width;
            SourceHeight = Height;
        }

        /// <summary>
        /// A return of -1 ignores the fixture, a fraction clips the ray there, and 1 continues.
        /// Bullets and sensors are skipped, except the two portals. The entry portal is
        /// portals[PortalIn]; (PortalIn + 1) % 2 indexes the other portal.
        /// </summary>
        private float MagnetHitSomeThing(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
        {
            //If sensor or is it self
            if (fixture.Body.IsBullet || (fixture.IsSensor && fixture.Body != portals[PortalIn].PhysicsBody &&  fixture.Body != portals[(PortalIn + 1) % 2].PhysicsBody) )
               return 1;
            
            if (fraction < savedFraction && fixture.Body != player.ObjectsCollisionBody && fixture.Body != player.BulletsCollisionBody)
            {
                // While InPortal is set, the entry portal and the body it sits on are skipped as
                // well.
                if (!InPortal || (fixture.Body != portals[PortalIn].PhysicsBody && fixture.Body != portals[PortalIn].BodyIamOn))
                {
                    List<GameObject> objectList = objectsManager.Objects;
                    for (int i = 0; i < objectList.Count; i++)
                    {
                        if (fixture.Body == objectList[i].physicsBody)
                        {
                            // These objects block the beam but are not pulled. Returning fraction
                            // clips the ray so that farther fixtures stop arriving.
                            if (objectList[i].CurrentTextureType == GameObject.TexturesTypes.Wood || objectList[i].CurrentState == GameObject.States.MovingToPlayer || objectList[i].CurrentState == GameObject.States.FollowingCompoundObject)
                            {
                                this.savedFraction = fraction;
                                BodyCollidedWithMagnet = fixture.Body;
                                this.contactPoint = point;
                                ObjectWillMoveToPole = null;
                                return fraction;
                            }
                            else if (objectList[i].CurrentState == GameObject.States.Physician || objectList[i].CurrentState == GameObject.States.MovingToMagnet
                                || objectList[i].CurrentState == GameObject.States.WithMagnet || objectList[i].CurrentState == GameObject.States.OnPlane)
                            {
                                // Objects in these states are pulled toward the pole. Any other
                                // state returns -1, which lets the beam pass through.
                                ObjectWillMoveToPole = objectList[i];
                                this.savedFraction = fraction;
                                this.BodyCollidedWithMagnet = fixture.Body;
                                this.contactPoint = point;
                                return fraction;
                            }
                            else
                                return -1;
                        } 
                    }//for
                    // A body that is not a GameObject blocks the beam with nothing to pull.
                    // Returning 1 leaves the ray unclipped, but savedFraction still rejects
                    // farther hits.
                    this.BodyCollidedWithMagnet = fixture.Body;
                    this.savedFraction = fraction;
                    this.contactPoint = point;
                    this.ObjectWillMoveToPole = null;
                }
            }
            return 1;
        }

        public bool RayCast()
        {
            Active = true;
            savedFraction = 1;
            ObjectWillMoveToPole = null;
            BodyCollidedWithMagnet = null;
            Vector2 tmpPosition = Position;
            Vector2 vector = range - tmpPosition;
            vector.Normalize();
            Vector2 vector2 = vector;
            vector.X = vector2.Y;
            vector.Y = vector2.X;
            vector.Normalize();
            vector.X = vector.X * (-1);
            // The ray starts 45 pixels to the side and 30 pixels back along direction. It ends at
            // range, shifted the same 45 pixels to the side.
            world.RayCast(magnetHitRayCallBack, ConvertUnits.ToSimUnits(tmpPosition + vector * collisionDistance + direction * 30),ConvertUnits.ToSimUnits(range + vector * collisionDistance));

            // Cleared after every cast, so the portal skip applies to one cast only.
            InPortal = false;

            if (ObjectWillMoveToPole != null)
                return true;
            return false;
        }


        /// <summary>
        /// Casts the same side-offset line into the caller's callback, without the 30 pixel shift.
        /// It does not touch the stored hit.
        /// </summary>
        public void RaycastToCheckObject(RayCastCallback polesRayTest)
        {
            Vector2 tmpPosition = Position;
            Vector2 vector = range - tmpPosition;
            vector.Normalize();
            Vector2 vector2 = vector;
            vector.X = vector2.Y;
            vector.Y = vector2.X;
            vector.Normalize();
            vector.X = vector.X * (-1);
            Vector2 offset1 = tmpPosition + vector * collisionDistance;
            Vector2 offset2 = range + vector * collisionDistance;
            world.RayCast(polesRayTest, ConvertUnits.ToSimUnits(ref offset1), ConvertUnits.ToSimUnits(ref offset2));
        }

        public void Draw()
        {
            if (Active)
                base.Draw();
        }

    }
}
