/*
 * Stationary enemy that fires pooled MachineBullets in pairs while the player is inside a band in
 * front of it. Initialize must run first: it rotates the body to face direction, builds 55
 * bullets, loads sounds and zeroes the shared counter. Update updates the bullets, toggles active
 * as the player enters or leaves the band and spawns bullets on a timer. The static firingGuns
 * count makes the one shared loop sound play while any active gun is counted. The gun becomes
 * killed when it enters a portal or is hit by an enemy bullet, identified by its mass.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DrateDex;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
#endregion

namespace Cubicity
{
	class MachineGun : Enemy
	{
		#region variables
		/// <summary>
		/// The pool is filled once in Initialize; bullets are reused through Activate and
		/// Deactivate and never added during play.
		/// </summary>
		private List<MachineBullet> bullets = new List<MachineBullet>(maximumBullets);
		const float shootingBoundaries = 230;
		const int maximumBullets = 55;
		/// <summary>
		/// This is the muzzle offset in the gun's unrotated frame; its X sign flips after each
		/// spawn, so paired shots come from alternating sides.
		/// </summary>
		private Vector2 bulletsOffset = new Vector2(25, -40);
		float timer;
		private const float bulletsRespawnTime = 0.1f;
		/// <summary>
		/// Shared by all guns; Initialize creates a new instance only when the current one is null
		/// or disposed.
		/// </summary>
		public static SoundEffectInstance machineGunLoop;
		static int firingGuns; // the guns for which the shared loop plays
		private SoundEffectInstance machineGunTail;
		#endregion
		int activeBullets;

		#region initialize
		public void Initialize(Player player, Direction direction, SpriteBatch spriteBatch, World world, ContentManager contentManager, Portal[] portals)
		{
			this.player = player;
			this.direction = direction;
			this.portals = portals;
			// Up keeps the current rotation; Down, Right and Left turn the body by 180, 90 and -90
			// degrees.
			if (direction == Direction.Down)
			{
				physicsBody.Rotation = MathHelper.ToRadians(180);
			}
			else if (direction == Direction.Right)
			{
				physicsBody.Rotation = MathHelper.ToRadians(90);
			}
			else if (direction == Direction.Left)
			{
				physicsBody.Rotation = -MathHelper.ToRadians(90);
			}

			physicsBody.OnCollision += bodyCollided;

			this.spriteBatch = spriteBatch;
			this.world = world;
			this.contentManager = contentManager;
			for (int i = 0; i < maximumBullets; i++)
			{
				MachineBullet bullet = new MachineBullet(spriteBatch, contentManager, player);
				bullet.Load(world, player.ObjectsCollisionBody, player.BulletsCollisionBody,portals);
				bullet.timeToDie = 4f;
				// Bullets ignore their own gun. Their shared mass EnemiesBulletsMass is what
				// bodyCollided uses to recognize an enemy bullet.
				bullet.Body.IgnoreCollisionWith(physicsBody);
				bullet.Body.Mass = EnemiesManager.EnemiesBulletsMass;
				bullet.Body.IgnoreCCD = true;
				bullets.Add(bullet);
			}
			
			if (machineGunLoop == null || machineGunLoop.IsDisposed)
				machineGunLoop = contentManager.Load<SoundEffect>("Sounds\\effects\\CUB_SFX_MachineGunLoop_001").CreateInstance();
			firingGuns = 0;
			machineGunLoop.IsLooped = true;
			machineGunLoop.Volume = 0.35f;
			machineGunTail = contentManager.Load<SoundEffect>("Sounds\\effects\\CUB_SFX_MachineGunTail_001").CreateInstance();
			machineGunTail.Volume = 0.35f;
		}

		public static void PauseLoopSound()
		{
			if(machineGunLoop != null && !machineGunLoop.IsDisposed)
				if (machineGunLoop.State == SoundState.Playing)
				{
					machineGunLoop.Pause();
				}
		}
		#endregion

		#region update
		public override void Update(float timeDelta)
		{
			// Recomputed from scratch each frame from the active bullets, so it reflects only the
			// current state.
			BulletsInPortal = false;
			activeBullets = 0;
			for (int i = 0; i < bullets.Count; i++)
			{
				if (bullets[i].IsActive)
				{
					bullets[i].Update(timeDelta);
					activeBullets++;
					if (bullets[i].InPortal)
					{
						BulletsInPortal = true;
					}
				}
			}
			// The base update may set InPortal, and it is checked right below.
			base.Update(timeDelta);
			if (killed)
			{
				texture = KilledTexture;
				return;
			}
			if (InPortal)
			{
				// Short-circuit evaluation decrements the shared count only for an active gun, and
				// the loop stops when this was the last firing gun.
				if (active && --firingGuns == 0)
					machineGunLoop.Stop();
				killed = true;
			}
			if (active)
			{
				if (machineGunLoop.State == SoundState.Paused)
				{
					machineGunLoop.Resume();
				}
			}
			if (direction == Direction.Down || direction == Direction.Up)
			{
				// With shootingBoundaries 230 and texture width w, the player's X must lie
				// strictly between Position.X - 230 - 2w and Position.X + w/2 + 230.
				if (player.Position.X > Position.X - shootingBoundaries - Texture.Width * 2 && player.Position.X < Position.X + Texture.Width / 2f + shootingBoundaries)
				{
					if (!active)
					{
						active = true;
						// The post-increment compares the old count, so only the first gun to
						// become active starts the loop.
						if(firingGuns++ == 0 && BaseGame.EnableSFX)
							machineGunLoop.Play();
					}
				}
				else 
				{
					if (active)
					{
						active = false;
						if (--firingGuns == 0)
							machineGunLoop.Stop(false);
						if (BaseGame.EnableSFX)
							machineGunTail.Play();
					}
				}
			}
			else
			{
				// Side-facing guns test a vertical band with a 57.5 margin, using the player's Y
				// plus the magnet offset.
				if (player.Position.Y + TwoPoleMagnetElectric.MagnetOffset.Y > Position.Y - 57.5f - Texture.Width * 2 && player.Position.Y + TwoPoleMagnetElectric.MagnetOffset.Y < Position.Y + Texture.Width / 2f + 57.5f)
				{
					if (!active)
					{
						active = true;
						if (firingGuns++ == 0 && BaseGame.EnableSFX)
							machineGunLoop.Play();
					}
				}
				else
				{
					if (active)
					{
						active = false;
						if (BaseGame.EnableSFX)
							machineGunTail.Play();
						if (--firingGuns == 0)
							machineGunLoop.Stop(false);
					}
				}
			}

			timer += timeDelta;
			// At most every 0.1 seconds, up to two free bullets are launched; if fewer are free,
			// fewer are fired, and the timer still resets.
			if (active && timer >= bulletsRespawnTime)
			{
				int i = 0;
				for (int k = 0; k < maximumBullets; k++)
				{
					if (!bullets[k].IsActive)
					{
						Vector2 startPos = Position + RotationClass.RotateVector(bulletsOffset, physicsBody.Rotation);
						// The shot direction is the body rotation minus 90 degrees, normalized and
						// halved, so bullet speed is 17.5 * 0.5 = 8.75.
						Vector2 dir = RotationClass.RotToVector(physicsBody.Rotation - MathHelper.ToRadians(90));
						dir.Normalize();
						dir /= 2;
						bullets[k].Activate(startPos, dir);
						i++;
						bulletsOffset.X = -bulletsOffset.X;
						if (i == 2)
						{
							break;
						}
					}
				}
				timer = 0;
			}
		}
		#endregion

		#region collision
		bool bodyCollided(Fixture fixtureA, Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
		{
			// While the gun floats without gravity, any contact with a non-portal body makes it
			// fall as a dynamic body.
			if(physicsBody.IgnoreGravity)
				if (fixtureB.Body != portals[0].PhysicsBody && fixtureB.Body != portals[1].PhysicsBody)
				{
					physicsBody.IgnoreGravity = false;
					physicsBody.ResetDynamics();
					physicsBody.BodyType = BodyType.Dynamic;
				}
			
			if (fixtureB.Body.IsBullet && fixtureB.Body.Mass == EnemiesManager.EnemiesBulletsMass)
			{
				// The guard on active and !killed stops a second hit from decrementing the shared
				// count again. Returning false cancels the physical response to the bullet.
				if (active && !killed && --firingGuns == 0)
					machineGunLoop.Stop();
				killed = true;
				physicsBody.IgnoreGravity = false;
				physicsBody.ResetDynamics();
				physicsBody.BodyType = BodyType.Dynamic;
				return false;
			}
			return true;
		}
		#endregion

		#region clear
		public override void ClearBullets()
		{
			for (int i = 0; i < bullets.Count; i++)
			{
				// Bullet bodies are removed from the world before the list is emptied. Disposing
				// the static loop affects every gun until the next Initialize recreates it.
				world.RemoveBody(bullets[i].Body);
			}
			bullets.Clear();
			machineGunLoop.Dispose();
			machineGunTail.Dispose();
		}
		#endregion

		#region draw
		/// <summary>
		/// draws the bullets
		/// </summary>
		/// <param name="portalic"></param>
		public override void Draw(bool portalic)
		{
			// A portalic pass draws only bullets inside portals and the other pass draws the rest,
			// so each bullet is drawn once across the two calls.
			for (int i = 0; i < bullets.Count; i++)
			{
				if (portalic && bullets[i].InPortal)
				{
					bullets[i].Draw();
				}
				else if (!portalic && !bullets[i].InPortal)
				{
					bullets[i].Draw();
				}
			}
		}
		#endregion
	}
}
