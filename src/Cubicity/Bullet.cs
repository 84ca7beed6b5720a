/*
 * Pooled physics projectile that can pass through a pair of portals. Load configures a Farseer
 * body that the subclass must already have created, then Activate places the body and hooks
 * BulletCollided. Each frame, Update re-applies velocity, detects entry into a portal, snaps back
 * sudden jumps, and parks the bullet when it leaves the 1920x1080 area or outlives its lifetime.
 * While the bullet is inside a portal, Draw also draws a copy at the other portal and moves the
 * body there once the copy is far enough out. BulletCollided filters door contacts and hands all
 * other contacts to the onCollision delegate.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DrateDex;
using FarseerPhysics.Dynamics;
#endregion

namespace Cubicity
{
	class Bullet : ITexture
	{
		#region variables
		/// <summary>
		/// Multiplied by direction and speedFactor every Update; direction is not normalized here,
		/// so a direction of length 0.5 gives 17.5 * 0.5 = 8.75.
		/// </summary>
		protected const float speed = 17.5f;
		protected bool active;
		protected Body body;
		protected Vector2 direction;
		protected World world;
		private float timer;
		protected float minusTimetoDie;
		/// <summary>
		/// The effective lifetime in seconds is timeToDie - minusTimetoDie; for example, 5 - 0
		/// gives 5 seconds before Update deactivates the bullet.
		/// </summary>
		public float timeToDie = 5f;

		//for overriden delegates
		#region delegate
		public delegate bool OnCollision(Fixture fixtureA, Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact);
		#endregion
		
		/// <summary>
		/// Called at the end of BulletCollided to decide the contact result; Bullet never assigns
		/// it itself, and MergerBullet's constructor does.
		/// </summary>
		protected OnCollision onCollision;
		protected Body lastBodyCollidedWith;
		/// <summary>
		/// Expected to hold exactly two portals: Update reads indices 0 and 1, and Draw picks the
		/// partner with (i + 1) % 2.
		/// </summary>
		protected Portal[] portals = new Portal[2];
		protected bool inPortal;
		private int portalIndexGoingInsideIt;
		private bool objectGettingOut;
		/// <summary>
		/// The value 1000 is a sentinel larger than any first measured depth, so Draw's first
		/// comparison never marks the bullet as getting out.
		/// </summary>
		private float savedLength = 1000;
		#endregion

		#region properties
		/// <summary>
		/// is active or not
		/// </summary>
		public bool IsActive
		{
			get { return active; }
		}
		public Body Body
		{
			get { return body; }
		}

		public bool InPortal
		{
			get { return inPortal; }
		}
		#endregion

		#region construnctor

		public Bullet(SpriteBatch spriteBatch,Microsoft.Xna.Framework.Content.ContentManager contentManager)
			: base(spriteBatch, contentManager)
		{
			// Each constructed bullet takes the shared layer and then raises it by 0.0001, so
			// bullets draw at distinct depths: 0.09, 0.0901, 0.0902 and so on.
			layer = bulletsLayer;
			bulletsLayer += 0.0001f;
		}
	
		#endregion


		/// <summary>
		/// loads the bullet's body settings
		/// </summary>
		/// <param name="world"></param>
		/// <param name="playerCollisionBody"></param>
		/// <param name="playerCollisionBody2"></param>
		/// <param name="portals"></param>
		public virtual void Load(World world, Body playerCollisionBody, Body playerCollisionBody2, Portal[] portals)
		{
			// body is dereferenced without being created here, so the caller must assign it first;
			// MergerBullet.Load does this before calling base.Load.
			this.world = world;
			origin = new Vector2(Width / 2, Height / 2);
			body.BodyType = BodyType.Dynamic;
			body.IgnoreGravity = true;
			body.IgnoreCollisionWith(playerCollisionBody);
			body.IgnoreCollisionWith(playerCollisionBody2);
			body.IsBullet = true;
			// A loaded bullet sleeps with no collision categories, so an unused pooled bullet
			// touches nothing until Activate sets Category.All.
			body.Awake = false;
			body.UserData = "Bullet";
			body.CollisionCategories = Category.None;
			rectangle = new Rectangle((int)position.X, (int)position.Y, texture.Width, texture.Height);
			this.portals = portals;
		}

        /// <summary>
        /// Static and shared by every bullet; it is never lowered here, so it grows with each
        /// bullet constructed.
        /// </summary>
        private static float bulletsLayer = 0.09f;
        /// <summary>
		/// reaction when the bullet collides something
		/// </summary>
		/// <param name="fixtureA"></param>
		/// <param name="fixtureB"></param>
		/// <param name="contact"></param>
		/// <returns></returns>
		bool BulletCollided(Fixture fixtureA, Fixture fixtureB,FarseerPhysics.Dynamics.Contacts.Contact contact)
		{
			// Returning false cancels the contact, so bullets pass through sensor fixtures whose
			// body belongs to a Door.
			if (fixtureB.IsSensor)
			{
				if(fixtureB.Body.UserData != null)
				{
					if(fixtureB.Body.UserData.GetType() == typeof(Door))
						return false;
				}
			}

			if (fixtureB.Body.UserData != null)
			{
				if (fixtureB.Body.UserData.GetType() == typeof(string))
				{
					if (fixtureB.Body.UserData.GetType() == typeof(Door))
					{
						Deactivate();
						return true;
					} 
				}
			}
			return onCollision(fixtureA,fixtureB,contact);
		}
		/// <summary>
		/// reset some variable, stops the bullet
		/// </summary>
		public void Deactivate()
		{
			// Deactivate returns early on a second call, so the collision handler is unsubscribed
			// only once.
			if (!active)
				return;

			speedFactor = 1;
			inPortal = false;
			body.OnCollision -= BulletCollided;
			active = false;
			body.ResetDynamics();
			body.Awake = false;
			// Parked bullets are held at the world origin with zero velocity.
			body.SetTransform(Vector2.Zero, 0);
			body.CollisionCategories = Category.None;
			lastBodyCollidedWith = null;
			timer = 0;
			minusTimetoDie = 0;
			savedLength = 1000;
			position = Vector2.Zero;
		}
		/// <summary>
		/// activates the bullet
		/// </summary>
		/// <param name="startingPosition"></param>
		/// <param name="direction"></param>
		public void Activate(Vector2 startingPosition, Vector2 direction)
		{
			// Ignoring a second Activate keeps exactly one BulletCollided subscription per active
			// period.
			if (active)
				return;

			body.OnCollision += BulletCollided;
			active = true;
			body.Awake = true;
			position = startingPosition;
			this.direction = direction;
			body.ResetDynamics();
			// position is in display units, so it is converted to simulation units before the body
			// is placed and turned to face direction.
			Vector2 vec2 = position.ToSimUnits();
			body.SetTransformIgnoreContacts(ref vec2, RotationClass.TurnToFace(direction, body.Rotation));
			rotation = body.Rotation;
			body.CollisionCategories = Category.All;
			speedFactor = 1;
			// Resetting pastPosition makes the first Update's jump check measure from the start
			// point instead of the old parked position.
			pastPosition = startingPosition;
			timer = 0;
		}

		/// <summary>
		/// change the bullet direction
		/// </summary>
		/// <param name="direction"></param>
		public void ChangeDir(Vector2 direction)
		{
			this.direction = direction;
		}
		Rectangle rectangle = new Rectangle();
		protected float speedFactor = 1;
		/// <summary>
		/// updates the bullet
		/// </summary>
		/// <param name="timeDelta"></param>
		protected void Update(float timeDelta)
		{
			if (!active)
			{
				body.SetTransform(Vector2.Zero, 0);
				return;
			}
			// The rectangle is moved so that position is its center; it is used only for the
			// portal containment test.
			rectangle.X = (int)position.X - (int)origin.X;
			rectangle.Y = (int)position.Y - (int)origin.Y;

			if (!(this is PortalBullet))
			{
				// Entry requires both portals to be active and the bullet rectangle to lie wholly
				// inside one of them.
				if (!inPortal && portals[0].Active && portals[1].Active)
				{
					for (int i = 0; i < portals.Length; i++)
					{
						if (portals[i].Rectangle.Contains(rectangle))
						{
							// The bullet enters only when it moves into the portal's face; for
							// example, an Up portal requires direction.Y > 0. It then ignores the
							// surface body so it can pass through that surface.
							if (portals[i].PortalDirection == PortalDirection.Up && direction.Y > 0  ||
								portals[i].PortalDirection == PortalDirection.Down && direction.Y < 0 ||
								portals[i].PortalDirection == PortalDirection.Right && direction.X < 0 ||
								portals[i].PortalDirection == PortalDirection.Left && direction.X > 0)
							{
								inPortal = true;
								body.IgnoreCollisionWith(portals[i].BodyIamOn);
								portalIndexGoingInsideIt = i;
								ADebug.AddString(" in portal");
							}
						}
					}
				}
			}
			
			// Velocity is set fresh every frame, so a contact cannot permanently slow the bullet.
			body.LinearVelocity = direction * speed * speedFactor;
			position = body.Position.ToDisplayUnits();
			// A move of more than 50 display units in one frame is undone by snapping back to
			// pastPosition. This is skipped on the frame after a portal exit, where the teleport
			// jump is intended.
			if (Vector2.Distance(pastPosition, position) > 50 && !justOutOfPortal)
			{
				body.Position = pastPosition.ToSimUnits();
				position = body.Position.ToDisplayUnits();
			}
			if (justOutOfPortal)
				justOutOfPortal = false;
			pastPosition = position;
			// Leaving the screen ends the bullet only when it is not in a portal, because a portal
			// copy may be visible elsewhere.
			if (position.X > 1920 || position.X < 0 || position.Y < 0 || position.Y > 1080)
			{
				if (!inPortal)
					Deactivate();
			}
			timer += timeDelta;
			// For example, MachineGun sets timeToDie to 4, so with minusTimetoDie at 0 the bullet
			// stops after 4 accumulated seconds.
			if(timer >= timeToDie-minusTimetoDie)
			{
				Deactivate();
				timer = 0;
			}
		}

		protected bool justOutOfPortal;
		private Vector2 pastPosition;

		/// <summary>
		/// draws the bullet, and its copy at the other portal while it is inside one
		/// </summary>
		public virtual void Draw()
		{
			if (active)
			{

				float pastlayer = layer;
				if (inPortal)
				{
					// Layer 0 is used while the bullet is in a portal; pastlayer is restored after
					// both copies are drawn.
					layer = 0;
				}

				base.Draw();
				if (inPortal)
				{
					Vector2 savedPos = position;
					float savedRot = rotation;
					// The portal that was entered is nonEventPortal; the copy appears at its
					// partner, eventPortal.
					Portal nonEventPortal = portals[portalIndexGoingInsideIt];
					Portal eventPortal = portals[(portalIndexGoingInsideIt + 1) % 2];
					// The offset from the bullet to the entry portal is rotated by the difference
					// between the portal rotations and placed at the exit portal. The extra Pi
					// flips the sprite to face outward.
					Vector2 transportVec = nonEventPortal.Position - position;

					rotation += eventPortal.rotation - nonEventPortal.rotation;
					rotation += MathHelper.Pi;
					Vector2 transportVecRotated;
					float savedTurn = eventPortal.rotation - nonEventPortal.rotation;
					transportVecRotated = RotationClass.RotateVector(transportVec, savedTurn);
					if (eventPortal.PortalDirection == PortalDirection.Up || eventPortal.PortalDirection == PortalDirection.Down)
					{
						// This keeps the copy within 25 units of the portal edge along the
						// portal's length; a height of 200 gives the range [-75, 75].
						transportVecRotated.X = MathHelper.Clamp(transportVecRotated.X, -portals[0].Height / 2f + 25, portals[1].Height / 2f - 25);
					}
					else
					{
						transportVecRotated.Y = MathHelper.Clamp(transportVecRotated.Y, -portals[0].Height / 2f + 25, portals[1].Height / 2f - 25);
					}
					position = eventPortal.position + transportVecRotated;

					base.Draw();
					// A component-wise multiply by the exit normal keeps only the depth part. A
					// depth greater than the previous frame's depth means the copy is moving out.
					transportVecRotated *= eventPortal.Normal;
					float correctTestLength = transportVecRotated.Length();
					if (savedLength < correctTestLength)
						objectGettingOut = true;
					savedLength = correctTestLength;
					// Once the copy is more than 60 units out and moving away, the body is moved
					// to it, direction is rotated like the sprite, the surface collision is
					// restored and the jump clamp is skipped for one frame.
					if (transportVecRotated.Length() > 60 && objectGettingOut)
					{
						inPortal = false;
						body.Position = position.ToSimUnits();
						direction = RotationClass.RotateVector(direction, eventPortal.rotation - nonEventPortal.rotation + MathHelper.Pi);
						body.LinearVelocity.Normalize();
						body.RestoreCollisionWith(nonEventPortal.BodyIamOn);
						objectGettingOut = false;
						savedLength = 1000;
						justOutOfPortal = true;
						ADebug.AddString("bullet out of portal");
					}
					else
					{
						// If the bullet has not exited, the real position and rotation are
						// restored so Update keeps working with the body's own location.
						position = savedPos;
						rotation = savedRot;
					}
					layer = pastlayer;
				}
			}
		}

	}
}
