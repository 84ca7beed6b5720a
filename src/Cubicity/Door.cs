/*
 * Runs a two-part sliding door in a Farseer physics world that opens while a Cube rests on a
 * separate opener. Initialize builds the kinematic door halves, static copies of them at the
 * closed position, static obstacle columns above and below, and the opener body with a sensor over
 * it. Each Update counts Cube contacts on that sensor, moves the halves apart or back together,
 * and stops and snaps them at their limits. Draw renders the halves, the tiled columns and the
 * opener, and Clear removes every body Initialize created.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DrateDex;
using Microsoft.Xna.Framework.Audio;
namespace Cubicity {
	class Door {
		public Texture2D DoorOpenerTex { get; set; }
		public Texture2D DoorTex { get; set; }
		public Texture2D DoorObstacleTex { get; set; }
		public Texture2D DoorOpenerColTex { get; set; }
		public bool isClosing {
			// True only while the door is in the Closed state and the bottom half is still moving
			// back; Update zeroes that velocity once the half reaches its starting position.
			get { return currentState == States.Closed && bottomDoorBody.LinearVelocity != Vector2.Zero; }
		}
		/// <summary>
		/// The static copies sit at the closed positions and block passage while the door is shut;
		/// Update turns them into sensors while it is open, so only the moving kinematic halves
		/// collide.
		/// </summary>
		private FarseerPhysics.Dynamics.Body upperDoorBodyStatic, bottomDoorBodyStatic, upperDoorBody, bottomDoorBody, openerBody;
		private FarseerPhysics.Dynamics.Body upperObstacleBody, bottomObstacleBody;
		private FarseerPhysics.Dynamics.Body openerBodySensor;
		private ATexture atexture;
		private const float openningSpeed = 3.125f;
		private int upperObstacleHeight, bottomObstacleHeight;
		private Vector2 openerBodyOrigin;
		public enum States {
			Opened,
			Closed
		}
		private int NumberOfObjectCollidingWithDoorOpener {
			get { return numberOfObjectCollidingWithDoorOpener; }
			// Clamps at zero, so decrementing an empty count never gives a negative number of
			// colliding objects.
			set {
				if (value < 0)
					numberOfObjectCollidingWithDoorOpener = 0;
				else
					numberOfObjectCollidingWithDoorOpener = value;
			}
		}
		private int numberOfObjectCollidingWithDoorOpener;
		private const float doorLayer = .25f;
		List<FarseerPhysics.Dynamics.Body> gameObjects = new List<FarseerPhysics.Dynamics.Body>();
		States currentState = States.Closed;
		Vector2 startingUpperDoorPosition, startingBottomDoorPosition;
		private const float doorSpeed = .75f;
		private int topTiles, bottomTiles;
		/// <summary>
		/// Load the door
		/// </summary>
		/// <param name="doorPosition">Door position</param>
		/// <param name="openerPosition">Opener position</param>
		/// <param name="world">World</param>
		#region Load
		private SoundEffectInstance doorOpeningIns;
		/// <summary>
		/// Passes a maximum height of 0, which makes the bottom obstacle run from the door down to
		/// the bottom edge of the target resolution.
		/// </summary>
		public void Initialize(Vector2 doorPosition, Vector2 openerPosition, FarseerPhysics.Dynamics.World world, ATexture atexture, SoundEffectInstance soundInstance) {
			Initialize(doorPosition, openerPosition, world, atexture, soundInstance, 0f);
		}
		public void Initialize(Vector2 doorPosition, Vector2 openerPosition, FarseerPhysics.Dynamics.World world, ATexture atexture, SoundEffectInstance soundInstance, float maximumHeight) {
			doorOpeningIns = soundInstance;
			doorOpeningIns.Volume = .6f;
			this.atexture = atexture;
			// Both halves are the size of the door texture, and doorPosition is the point where
			// they meet. With a 64-pixel-tall texture, the upper half is centered 32 pixels above
			// it and the bottom half 32 pixels below.
			float doorWidth = ConvertUnits.ToSimUnits(DoorTex.Width);
			float doorHeight = ConvertUnits.ToSimUnits(DoorTex.Height);
			startingUpperDoorPosition = ConvertUnits.ToSimUnits(ref doorPosition) - new Vector2(0, doorHeight / 2);
			startingBottomDoorPosition = ConvertUnits.ToSimUnits(ref doorPosition) + new Vector2(0, doorHeight / 2);
			// The four texture properties must be set before this call, since sizes and tile
			// counts are read from them here.
			upperDoorBodyStatic = FarseerPhysics.Factories.BodyFactory.CreateRectangle(world, doorWidth, doorHeight, 1f);
			upperDoorBodyStatic.Position = startingUpperDoorPosition;
			upperDoorBodyStatic.BodyType = FarseerPhysics.Dynamics.BodyType.Static;
			upperDoorBodyStatic.UserData = this;
			bottomDoorBodyStatic = FarseerPhysics.Factories.BodyFactory.CreateRectangle(world, doorWidth, doorHeight, 1f);
			bottomDoorBodyStatic.Position = startingBottomDoorPosition;
			bottomDoorBodyStatic.BodyType = FarseerPhysics.Dynamics.BodyType.Static;
			bottomDoorBodyStatic.UserData = this;
			upperDoorBody = FarseerPhysics.Factories.BodyFactory.CreateRectangle(world, doorWidth, doorHeight, 1f);
			upperDoorBody.Position = startingUpperDoorPosition;
			upperDoorBody.BodyType = FarseerPhysics.Dynamics.BodyType.Kinematic;
			upperDoorBody.FixedRotation = true;
			upperDoorBody.IgnoreGravity = true;
			upperDoorBody.Mass = 500;
			upperDoorBody.Friction = .1f;
			upperDoorBody.OnCollision += DoorBodyCollided;
			upperDoorBody.UserData = this;
			bottomDoorBody = FarseerPhysics.Factories.BodyFactory.CreateRectangle(world, doorWidth, doorHeight, 1f);
			bottomDoorBody.Position = startingBottomDoorPosition;
			bottomDoorBody.BodyType = FarseerPhysics.Dynamics.BodyType.Kinematic;
			// Rotating the bottom half by pi flips its texture; Update restores this rotation
			// whenever it snaps the half back.
			bottomDoorBody.Rotation = MathHelper.Pi;
			bottomDoorBody.FixedRotation = true;
			bottomDoorBody.IgnoreGravity = true;
			bottomDoorBody.Mass = 500;
			bottomDoorBody.Friction = .1f;
			bottomDoorBody.OnCollision += DoorBodyCollided;
			bottomDoorBody.UserData = this;
			// Each kinematic half ignores its own static copy, which overlaps it exactly at the
			// closed position.
			bottomDoorBody.IgnoreCollisionWith(bottomDoorBodyStatic);
			upperDoorBody.IgnoreCollisionWith(upperDoorBodyStatic);
			float obstacleWidth = ConvertUnits.ToSimUnits(DoorObstacleTex.Width);
			// The upper obstacle fills the space from y = 0 down to the top edge of the upper
			// half. For example, a top edge at 236 pixels with 32-pixel obstacle tiles gives
			// upperObstacleHeight 236 and topTiles 7 by integer division.
			float upperHeight = upperDoorBody.Position.Y - doorHeight / 2;
			topTiles = Convert.ToInt32(ConvertUnits.ToDisplayUnits(upperHeight)) / DoorObstacleTex.Height;
			upperObstacleHeight = Convert.ToInt32(ConvertUnits.ToDisplayUnits(upperHeight));
			upperObstacleBody = FarseerPhysics.Factories.BodyFactory.CreateRectangle(world, obstacleWidth, upperHeight, 1f);
			upperObstacleBody.Position = new Vector2(upperDoorBody.Position.X, (upperDoorBody.Position.Y - doorHeight/2)/2);
			upperObstacleBody.BodyType = FarseerPhysics.Dynamics.BodyType.Static;
			float bottomHeight;
			// An exact comparison with 0 matches the value the shorter Initialize overload passes.
			if (maximumHeight == 0)
				bottomHeight = ConvertUnits.ToSimUnits(atexture.TargetResolution.Y) - (bottomDoorBody.Position.Y + doorHeight / 2);
			else
				bottomHeight = maximumHeight;
			bottomObstacleHeight = Convert.ToInt32(ConvertUnits.ToDisplayUnits(bottomHeight));
			bottomObstacleBody = FarseerPhysics.Factories.BodyFactory.CreateRectangle(world, obstacleWidth, bottomHeight, 1f);
			bottomObstacleBody.Position = new Vector2(upperDoorBody.Position.X, bottomDoorBody.Position.Y + doorHeight / 2 + bottomHeight/2);
			bottomObstacleBody.BodyType = FarseerPhysics.Dynamics.BodyType.Static;
			bottomTiles = Convert.ToInt32(ConvertUnits.ToDisplayUnits(bottomHeight)) / DoorObstacleTex.Height;
			FarseerPhysics.Collision.AABB a;
			// The opener's solid body takes its shape from the collision texture. A separate 0.8
			// by 0.5 sensor rectangle at the same position detects what stands on it.
			openerBody = LevelManager.BuildConcaveBodyFromTexture(DoorOpenerColTex, world, out openerBodyOrigin, out a);
			openerBody.Position = ConvertUnits.ToSimUnits(ref openerPosition);
			openerBodySensor = FarseerPhysics.Factories.BodyFactory.CreateRectangle(world, .8f, .5f, 1f);
			openerBodySensor.Position = ConvertUnits.ToSimUnits(ref openerPosition);
			openerBodySensor.IsSensor = true;
			openerBodySensor.OnCollision += OpenerBodyCollided;
			openerBodySensor.OnSeparation += OpenerBodySeperated;
			upperDoorBody.IgnoreCollisionWith(upperObstacleBody);
			bottomDoorBody.IgnoreCollisionWith(bottomObstacleBody);
		}
		/// <summary>
		/// Returning false cancels the contact, so the moving halves pass through static bodies and
		/// bullets and only push other bodies.
		/// </summary>
		bool DoorBodyCollided (FarseerPhysics.Dynamics.Fixture fixtureA, FarseerPhysics.Dynamics.Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact) {
			if (fixtureB.Body.BodyType == FarseerPhysics.Dynamics.BodyType.Static)
				return false;
			if (fixtureB.Body.IsBullet)
				return false;
			return true;
		}
		public Vector2 GetOpenerPosition() {
			return openerBody.Position;
		}
		#endregion
		/// <summary>
		/// Opener body function
		/// </summary>
		#region Opener Body
		bool OpenerBodyCollided (FarseerPhysics.Dynamics.Fixture fixtureA, FarseerPhysics.Dynamics.Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact) {
			return true;
		}
		void OpenerBodySeperated (FarseerPhysics.Dynamics.Fixture fixtureA, FarseerPhysics.Dynamics.Fixture fixtureB) {
		}
		#endregion
		/// <summary>
		/// Update the door
		/// </summary>
		#region Update
		public void Update (float timeDelta) {
			// The count is rebuilt from zero on every call from the sensor's current contact list
			// instead of being tracked across collision events.
			var contactEdge = openerBodySensor.ContactList;
			numberOfObjectCollidingWithDoorOpener = 0;
			while (contactEdge != null) {

				// && binds tighter than ||, so the contact counts when either fixture's body
				// carries a Cube as user data. The exact GetType comparison does not match
				// subclasses of Cube.
				if (contactEdge.Contact.FixtureA.Body.UserData != null && 
					contactEdge.Contact.FixtureA.Body.UserData.GetType() == typeof(Cube) || 
					contactEdge.Contact.FixtureB.Body.UserData != null &&
					contactEdge.Contact.FixtureB.Body.UserData.GetType() == typeof(Cube))
					NumberOfObjectCollidingWithDoorOpener++;
				contactEdge = contactEdge.Next;

			}
			// Opening happens only on the Closed-to-Opened transition, so the halves are set
			// moving and the sound played once, not on every frame a Cube stays on the opener.
			if (NumberOfObjectCollidingWithDoorOpener > 0) {
				if (currentState == States.Closed) {
					currentState = States.Opened;
					upperDoorBody.LinearVelocity = new Vector2(0, -doorSpeed);
					bottomDoorBody.LinearVelocity = new Vector2(0, +doorSpeed);
					// The static copies stop blocking so objects can pass through the widening
					// gap.
					bottomDoorBodyStatic.IsSensor = true;
					upperDoorBodyStatic.IsSensor = true;
					if (BaseGame.EnableSFX) doorOpeningIns.Play();
				}
			} else 
				if(currentState == States.Opened) {
					currentState = States.Closed;
					upperDoorBody.LinearVelocity = new Vector2(0, +doorSpeed);
					bottomDoorBody.LinearVelocity = new Vector2(0, -doorSpeed);
					if (BaseGame.EnableSFX) doorOpeningIns.Play();
				} else if (upperDoorBody.LinearVelocity == Vector2.Zero) {
					upperDoorBody.SetTransform(startingUpperDoorPosition, 0f);
					bottomDoorBody.SetTransform(startingBottomDoorPosition, MathHelper.Pi);
					bottomDoorBodyStatic.IsSensor = false;
					upperDoorBodyStatic.IsSensor = false;
				}
			// Pins each half to its starting X every frame so that only its Y can change.
			upperDoorBody.SetTransform(new Vector2(startingUpperDoorPosition.X, upperDoorBody.Position.Y), upperDoorBody.Rotation);
			bottomDoorBody.SetTransform(new Vector2(startingBottomDoorPosition.X, bottomDoorBody.Position.Y), bottomDoorBody.Rotation);
			if (currentState == States.Opened) {
				Vector2 upperBodyPos = upperDoorBody.Position;
				// The upper half stops after rising more than 1.30 simulation units, about 1.7
				// seconds at doorSpeed 0.75. Both halves stop together because they move at the
				// same speed.
				if (startingUpperDoorPosition.Y - upperBodyPos.Y > 1.30f) {
					upperDoorBody.LinearVelocity = Vector2.Zero;
					bottomDoorBody.LinearVelocity = Vector2.Zero;
					return;
				}
			} else {
				Vector2 upperBodyPos = upperDoorBody.Position;
				// While closing, the upper half moves down. Once it reaches or passes its start it
				// is stopped and snapped there; while it is still above the start, only an upward
				// velocity is cancelled.
				if (startingUpperDoorPosition.Y - upperBodyPos.Y > 0) {
					if (upperDoorBody.LinearVelocity.Y < 0)
						upperDoorBody.LinearVelocity = Vector2.Zero;
				} else {
					upperDoorBody.LinearVelocity = Vector2.Zero;
					upperDoorBody.SetTransform(startingUpperDoorPosition, 0f);
				}
				// Mirrors the upper check for the bottom half, which closes by moving up. Below
				// its start a downward velocity is cancelled and the method returns; at or above
				// the start the half is stopped and snapped.
				if (startingBottomDoorPosition.Y - bottomDoorBody.Position.Y < 0) {
					if (bottomDoorBody.LinearVelocity.Y > 0) {
						bottomDoorBody.LinearVelocity = Vector2.Zero;
						return;
					}
				} else {
					bottomDoorBody.LinearVelocity = Vector2.Zero;
					bottomDoorBody.SetTransform(startingBottomDoorPosition, MathHelper.Pi);
				}
			}
		}
		#endregion
		/// <summary>
		/// Clear level physics
		/// </summary>
		public void Clear(FarseerPhysics.Dynamics.World world) {
			// Resets the opener count and removes all eight bodies; the door needs Initialize
			// again before any further Update or Draw.
			numberOfObjectCollidingWithDoorOpener = 0;
			world.RemoveBody(upperDoorBody);
			world.RemoveBody(bottomDoorBody);
			world.RemoveBody(openerBody);
			world.RemoveBody(upperObstacleBody);
			world.RemoveBody(bottomObstacleBody);
			world.RemoveBody(openerBodySensor);
			world.RemoveBody(upperDoorBodyStatic);
			world.RemoveBody(bottomDoorBodyStatic);
		}
		/// <summary>
		/// Draw door
		/// </summary>
		public void Draw () {
			// Both halves are drawn at layer .251, just above the obstacle tiles at doorLayer .25.
			atexture.PhysicsDraw(DoorTex, upperDoorBody, .251f);
			atexture.PhysicsDraw(DoorTex, bottomDoorBody, .251f);
			// Obstacle tiles are anchored to the fixed starting positions, not the moving halves,
			// and stack outward from one door height past each starting center. One tile beyond
			// the integer tile count is drawn to cover the remainder of the column.
			for (int x = 0; x < topTiles + 1; x++) {
				atexture.Draw(DoorObstacleTex, ConvertUnits.ToDisplayUnits(upperDoorBody.Position.X), ConvertUnits.ToDisplayUnits(startingUpperDoorPosition.Y) - (x * DoorObstacleTex.Height) - DoorTex.Height, Color.White, OriginStates.Middle, 0f, 1f, doorLayer);
			}
			for (int x = 0; x < bottomTiles + 1; x++) {
				atexture.Draw(DoorObstacleTex, ConvertUnits.ToDisplayUnits(upperDoorBody.Position.X), ConvertUnits.ToDisplayUnits(startingBottomDoorPosition.Y) + (x * DoorObstacleTex.Height) + DoorTex.Height, Color.White, OriginStates.Middle, 0f, 1f, doorLayer);
			}
			atexture.PhysicsDraw(DoorOpenerTex, openerBody, ref openerBodyOrigin, .55f);
		}
	}
}
