/*
 * Base class for enemies that can fall through a portal pair. Update checks whether the enemy's
 * rectangle lies inside an enlarged active portal while its velocity points into that portal. If
 * so, it marks the enemy InPortal, ignores the portal's surface body and makes the body dynamic
 * under gravity. While the enemy is in the portal, a stopped body is pushed inward. Subclasses
 * supply Draw(bool) and ClearBullets and set the portals array.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using DrateDex;
#endregion

namespace Cubicity
{
	abstract class Enemy : PhysicsObject
	{
		#region variables
		protected Portal[] portals = new Portal[2];
		protected Direction direction;
		protected Player player;
		protected bool active;
		protected Microsoft.Xna.Framework.Content.ContentManager contentManager;
		protected SpriteBatch spriteBatch;
		protected World world;
		public Vector2 OffsetPos;
		protected int portalIndexGoingInsideIt;
		public bool InPortal { get; set; }
		public float SavedLength { get; set; }
		public bool objectGettingOutOfPortal { get; set; }
		public int PortalIndexGoingInsideIt { get { return portalIndexGoingInsideIt; } }
		public Vector2 portalicPos { get; set; }
		public float portalicRot { get; set; }
		public bool Killed { get { return killed; } }
		protected bool killed;
		#endregion

		#region abstract_methods
		public abstract void Draw(bool portalic);
		public abstract void ClearBullets();
		#endregion

		public SpriteEffects SpriteEffect
		{
			get;
			set;
		}

		public bool BulletsInPortal { get; set; }
		public Texture2D KilledTexture
		{
			get;
			set;
		}

		public override void Update(float timeDelta)
		{
			if (!InPortal)
			{
				if (portals[0].Active && portals[1].Active)
				{
					for (int i = 0; i < portals.Length; i++)
					{
						// The Up case uses >= 0, so an enemy at rest vertically still counts as
						// moving into an Up portal; the other cases need strict motion.
						if (portals[i].PortalDirection == PortalDirection.Up && physicsBody.LinearVelocity.Y >= 0 ||
								portals[i].PortalDirection == PortalDirection.Down && physicsBody.LinearVelocity.Y < 0 ||
								portals[i].PortalDirection == PortalDirection.Right && physicsBody.LinearVelocity.X < 0 ||
								portals[i].PortalDirection == PortalDirection.Left && physicsBody.LinearVelocity.X > 0)
						{
							// The test area is 100 wider (50 on each side) and 200 taller,
							// extending downward only; a 100x200 portal becomes 200x400.
							Rectangle r = portals[i].Rectangle;
							r.Width += 100;
							r.X -= 50;
							r.Height += 200;
							if (r.Contains(Rectangle))
							{
								InPortal = true;
								physicsBody.IgnoreCollisionWith(portals[i].BodyIamOn);
								portalIndexGoingInsideIt = i;
								// The tiny force wakes the body so the gravity and type changes
								// take effect.
								physicsBody.ApplyForce(new Vector2(0, 0.0001f));
								SavedLength = 1000;
								ADebug.AddString(" in portal");
								physicsBody.IgnoreGravity = false;
								physicsBody.BodyType = BodyType.Dynamic;
							}
						}
					}
				}
			}
			else
			{
				if (physicsBody.LinearVelocity == Vector2.Zero)
				{
					// A stopped enemy inside a portal is given speed 2 along the negative portal
					// normal so it keeps moving through.
					physicsBody.LinearVelocity = -portals[portalIndexGoingInsideIt].Normal * 2;
				}
			}
		}
		
	}
}
