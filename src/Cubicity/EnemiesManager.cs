/*
 * Keeps the level's enemies (machine guns and rocket shooters), builds their Farseer physics
 * bodies from the loaded enemy textures, and updates and draws them each frame. Load must run
 * before AddMachineGun or AddRocketShooter, because both index EnemiesTextures and hand the stored
 * world, player and portals to each enemy. Every enemy goes into the shared enemies list as well
 * as its own type list, and Update, Draw and Clear walk the shared list. DrawPortalicEnemies moves
 * an enemy through the pair of portals, drawing it at both ends and returning it to normal physics
 * at the exit portal once it has come far enough out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision;
using DrateDex;

namespace Cubicity
{
	internal class EnemiesManager
	{
		/// <summary>
		/// Type-specific lists; each new enemy is also added to the combined enemies list below,
		/// which is the one every per-frame loop uses.
		/// </summary>
		List<MachineGun> machineGuns;
		List<RocketShooter> rocketShooters;
		List<Enemy> enemies;

		const float machineGunFriction = 0.5f;
		const float machineGunMass = 12.75f;
		public static float EnemiesBulletsMass = 5;

		List<Texture2D> EnemiesTextures; // 0: machine gun , 1: rocket shooter , 2: killed machine gun

		SpriteBatch spriteBatch;
		World world;
		ATexture aTexture;
		ContentManager contentManager;
		Player player;
		Portal[] portals;
		ObjectsManager objectsManager;

		/// <summary>
		/// Both flags are recomputed from scratch on every Update.
		/// </summary>
		bool enemiesInPortal, bulletsInPortal;
		public bool EnemiesInPortal
		{
			get
			{
				return enemiesInPortal;
			}
			set
			{
				enemiesInPortal = value;
			}
		}
		public bool BulletsInPortal
		{
			get
			{
				return bulletsInPortal;
			}
			set
			{
				bulletsInPortal = value;
			}
		}
		
		const float enemiesLayer = 0.7f;

		public EnemiesManager()
		{
			machineGuns = new List<MachineGun>(5);
			rocketShooters = new List<RocketShooter>(5);
			enemies = new List<Enemy>(10);

			// The capacity is only a starting size; Load adds three textures, so the list grows.
			EnemiesTextures = new List<Texture2D>(2);
		}

		/// <summary>
		/// The sound effects are loaded but not kept; ContentManager caches assets by name, so a
		/// later load of the same name returns the cached asset.
		/// </summary>
		public void Load(ATexture aTexture, World world, SpriteBatch spriteBatch, ContentManager contentManager, Player player, Portal[] portals, ObjectsManager objectsManager)
		{ 
			// load textures
			EnemiesTextures.Add(aTexture.Load(@"Textures\Enemies\machinegun"));
			EnemiesTextures.Add(aTexture.Load(@"Textures\Enemies\RocketShooter"));
			EnemiesTextures.Add(aTexture.Load(@"Textures\Enemies\machinegun2")); // killed enemy texture

			// Load Sounds
			contentManager.Load<SoundEffect>(@"Sounds\effects\CUB_SFX_MachineGunLoop_001");
			contentManager.Load<SoundEffect>(@"Sounds\effects\CUB_SFX_MachineGunTail_001");
			contentManager.Load<SoundEffect>(@"Sounds\effects\CUB_SFX_LockOn_002");

			this.aTexture = aTexture;
			this.world = world;
			this.spriteBatch = spriteBatch;
			this.contentManager = contentManager;
			this.player = player;
			this.portals = portals;
			this.objectsManager = objectsManager;
		}

		public MachineGun AddMachineGun(Vector2 position,Direction direction)
		{
			MachineGun machineGun = new MachineGun();
			// The body is a box the size of the texture in pixels, converted to simulation units;
			// density 1 is used only to create it, since Mass is set directly below.
			machineGun.physicsBody = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(EnemiesTextures[0].Width),
				ConvertUnits.ToSimUnits(EnemiesTextures[0].Height), 1f);
			machineGun.physicsBody.BodyType = BodyType.Dynamic;
			machineGun.physicsBody.Mass = machineGunMass;
			machineGun.physicsBody.Friction = machineGunFriction;
			machineGun.Texture = EnemiesTextures[0];
			machineGun.KilledTexture = EnemiesTextures[2];
			machineGun.SetStartingPos(position);
			// The machine gun floats in place instead of falling.
			machineGun.physicsBody.IgnoreGravity = true;
			machineGun.Initialize(player, direction, spriteBatch,world, contentManager,portals);

			machineGuns.Add(machineGun);
			enemies.Add(machineGun);

			return machineGun;
		}

		public RocketShooter AddRocketShooter(Vector2 position, Direction direction)
		{
			RocketShooter rocketShooter = new RocketShooter();
			// Facing up, the rocket shooter is a static box 30 pixels shorter than its texture,
			// drawn shifted by OffsetPos (0, 10); any other direction gets a dynamic concave body
			// traced from the texture, which also writes the draw Origin, and the returned
			// boundary is not used.
			if (direction == Direction.Up)
			{
				rocketShooter.physicsBody = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(EnemiesTextures[1].Width),
				ConvertUnits.ToSimUnits(EnemiesTextures[1].Height - 30), 1f);

				rocketShooter.OffsetPos = new Vector2(0, 10);

				rocketShooter.physicsBody.BodyType = BodyType.Static;
			}
			else
			{
				AABB totalBoundary;
				rocketShooter.physicsBody = LevelManager.BuildConcaveBodyFromTexture(EnemiesTextures[1], world, out rocketShooter.Origin, out totalBoundary);
				rocketShooter.physicsBody.BodyType = BodyType.Dynamic;
			}
			// Reuses the machine gun's mass and friction; gravity is left on, so a dynamic rocket
			// shooter falls.
			rocketShooter.physicsBody.Mass = machineGunMass;
			rocketShooter.physicsBody.Friction = machineGunFriction;
			rocketShooter.physicsBody.IgnoreGravity = false;
			rocketShooter.Texture = EnemiesTextures[1];
			rocketShooter.SetStartingPos(position);
			rocketShooter.Initialize(player, direction, spriteBatch, world, contentManager, aTexture, portals, objectsManager);
			
			rocketShooters.Add(rocketShooter);
			enemies.Add(rocketShooter);

			return rocketShooter;
		}

		/// <summary>
		/// Each flag is cleared and then set if any enemy reports it, e.g. three enemies with one
		/// in a portal gives EnemiesInPortal true.
		/// </summary>
		public void Update(float timeDelta)
		{
			EnemiesInPortal = false;
			BulletsInPortal = false;
			for (int i = 0; i < enemies.Count; i++)
			{
				enemies[i].Update(timeDelta);
				if (enemies[i].InPortal)
					EnemiesInPortal = true;
				if (enemies[i].BulletsInPortal)
					BulletsInPortal = true;
			}
		}

		/// <summary>
		/// The body sprite is drawn here only while the enemy is outside a portal;
		/// DrawPortalicEnemies draws the in-portal ones. Each enemy's own Draw runs with false here
		/// and with true in DrawPortalBullets.
		/// </summary>
		public void Draw()
		{
			for (int i = 0; i < enemies.Count; i++)
			{
				if (!enemies[i].InPortal)
				    aTexture.PhysicsDraw(enemies[i].Texture, enemies[i].physicsBody, ref enemies[i].Origin, enemiesLayer, enemies[i].SpriteEffect,enemies[i].OffsetPos);
				enemies[i].Draw(false);
			}
		}

		public void DrawPortalBullets()
		{
			for (int i = 0; i < enemies.Count; i++)
			{
				enemies[i].Draw(true);
			}
		}

		/// <summary>
		/// The enemy is first drawn at its real body position, then a second copy at the other
		/// portal; (index + 1) % 2 maps entry portal 0 to exit 1 and 1 to 0.
		/// </summary>
		public void DrawPortalicEnemies()
		{
			for (int i = 0; i < enemies.Count; i++)
			{
				if (enemies[i].InPortal)
				{
					aTexture.PhysicsDraw(enemies[i].Texture, enemies[i].physicsBody, ref enemies[i].Origin, 0);

					Vector2 CalculatedPos = enemies[i].Position;
					float calculatedRot = enemies[i].physicsBody.Rotation;

					float oldRot = calculatedRot;
					int GoingInIndex = enemies[i].PortalIndexGoingInsideIt;
					Portal PortalIAmIn = portals[GoingInIndex];
					Portal PortalOpenned = portals[(GoingInIndex + 1) % 2];
					Vector2 PosDiff = PortalIAmIn.Position - CalculatedPos;
				
					// The copy's angle is the enemy's angle plus the turn between the portals plus
					// π, e.g. entry 0, exit π/2 and enemy 0 give 3π/2.
					calculatedRot = oldRot + PortalOpenned.rotation - PortalIAmIn.rotation;
					calculatedRot += (float)Math.PI;
					float rotDiff = PortalOpenned.rotation - PortalIAmIn.rotation;
					Vector2 FinalPosDiff;
					// The vector from the enemy to the entry portal is turned by the same portal
					// rotation difference and later added to the exit portal's position.
					FinalPosDiff = RotationClass.RotateVector(PosDiff, rotDiff);
					{
						// The offset is held within half a portal height along the exit portal's
						// opening, on X for Up/Down portals and on Y otherwise; the lower bound
						// uses portals[0] and the upper bound portals[1].
						if (PortalOpenned.PortalDirection == PortalDirection.Up || PortalOpenned.PortalDirection == PortalDirection.Down)
						{
							ADebug.AddString(FinalPosDiff.X + " old x depth");
							FinalPosDiff.X = MathHelper.Clamp(FinalPosDiff.X, -portals[0].Height / 2f, portals[1].Height / 2f);
							ADebug.AddString(FinalPosDiff.X + " new x depth");
						}
						else
						{
							ADebug.AddString(FinalPosDiff.Y + " old y depth");
							FinalPosDiff.Y = MathHelper.Clamp(FinalPosDiff.Y, -portals[0].Height / 2f, portals[1].Height / 2f);
							ADebug.AddString(FinalPosDiff.Y + " new y depth");
						}
					}
					CalculatedPos = PortalOpenned.position + FinalPosDiff;
					aTexture.Draw(enemies[i].Texture, CalculatedPos.X, CalculatedPos.Y, enemies[i].Texture.Width, enemies[i].Texture.Height, Color.White, enemies[i].Origin, calculatedRot, 0f);
				
					// Saved so other code can read where the copy was drawn this frame.
					enemies[i].portalicPos = CalculatedPos;
					enemies[i].portalicRot = calculatedRot;

					// Each component of the offset is multiplied by the matching component of the
					// exit normal, and the length of that product is the distance compared across
					// frames.
					Vector2 BeforeNorm = FinalPosDiff;
					FinalPosDiff *= PortalOpenned.Normal;
					float length = FinalPosDiff.Length();

					// When the unscaled offset's X has the same sign as the normal's X, or its Y
					// the opposite sign of the normal's Y, and the distance grew since last frame,
					// the enemy is marked as coming out.
					if (
						((BeforeNorm.X > 0 && PortalOpenned.Normal.X > 0) || (BeforeNorm.X < 0 && PortalOpenned.Normal.X < 0)) 
						|| (BeforeNorm.Y < 0 && PortalOpenned.Normal.Y > 0) || (BeforeNorm.Y > 0 && PortalOpenned.Normal.Y < 0))
					{
						if (enemies[i].SavedLength < length)
						{
							enemies[i].objectGettingOutOfPortal = true;
						}
					}

					// Stored every frame, so the next frame compares against this one.
					enemies[i].SavedLength = length;

					// Once marked and more than 100 away, the enemy leaves the portal: its body
					// jumps to the copy's position and angle, its velocity is turned by the portal
					// difference plus π and then normalized to length 1, and collision with the
					// entry portal's body is restored.
					if ((FinalPosDiff.Length() > 100) && (enemies[i].objectGettingOutOfPortal))
					{
						enemies[i].InPortal = false;
						enemies[i].physicsBody.Position = ConvertUnits.ToSimUnits(CalculatedPos);
						enemies[i].physicsBody.Rotation = calculatedRot;
						enemies[i].physicsBody.LinearVelocity = RotationClass.RotateVector(enemies[i].physicsBody.LinearVelocity, PortalOpenned.rotation - PortalIAmIn.rotation + (float)Math.PI);
						enemies[i].physicsBody.LinearVelocity = Vector2.Normalize(enemies[i].physicsBody.LinearVelocity);
						enemies[i].physicsBody.RestoreCollisionWith(PortalIAmIn.BodyIamOn);
						enemies[i].objectGettingOutOfPortal = false;


						ADebug.AddString("enemy out of portal , velocity + " + enemies[i].physicsBody.LinearVelocity);
					}
				}
			}
		}

		/// <summary>
		/// Bodies are removed from the world and bullets cleared before the lists are emptied;
		/// textures and references from Load stay, so enemies can be added again without reloading.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i < enemies.Count; i++)
			{
				world.RemoveBody(enemies[i].physicsBody);
				enemies[i].ClearBullets();
			}
			machineGuns.Clear();
			rocketShooters.Clear();
			enemies.Clear();
		}
	}
}
