/*
 * Bullet that merges touching or nearby objects into one compound object. Its collision handler
 * stops the bullet on static bodies, on plain dynamic bodies and on Stick or Bomb. On hitting a
 * free GameObject or Cube it collects a group plus index pairs and asks ObjectsManager to remove
 * the compound or add a new one. Load builds a circular body before the base setup.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DrateDex;
using FarseerPhysics.Dynamics;
using System.Collections.Generic;
using FarseerPhysics.Factories;
#endregion

namespace Cubicity
{
	class MergerBullet : Bullet
	{
		/// <summary>
		/// The constructor replaces this with the manager it is given, and objects holds whatever
		/// that manager's Objects returns.
		/// </summary>
		private ObjectsManager objectsManager = new ObjectsManager();
		List<GameObject> objects = new List<GameObject>();
		
		public MergerBullet(SpriteBatch spriteBatch, Microsoft.Xna.Framework.Content.ContentManager content, ObjectsManager objectsManager)
			: base(spriteBatch, content)
		{
			// The base BulletCollided calls this handler for every contact that is not filtered
			// out first.
			onCollision = BulletCollided;
			this.objectsManager = objectsManager;
			objects = objectsManager.Objects;
		}

		public override void Load(World world, Body playerCollisionBody, Body playerCollisionBody2,Portal[] portals)
		{
			// With Width 60, the circle radius is 60 - 40 = 20 display units, converted to
			// simulation units; the body must exist before base.Load.
			Width = 60;
			Height = 60;
			// In order to interact with other bodies using Farseer Physics, we need to create a body for it.
			// Every body need a shape and a density to be completely initialized.
			// A body can contain several shapes.
			body = BodyFactory.CreateCircle(world, (Width - 40).ToSimUnits(), 1f);
			
			base.Load(world, playerCollisionBody, playerCollisionBody2,portals);
			// This overwrites the "Bullet" tag that base.Load just set.
			body.UserData = "WeaponBullet";
			origin = new Vector2(Width / 2f, Height / 2f);
		}
		public void Update(float timeDelta)
		{
			base.Update(timeDelta);
		}

        /// <summary>
        /// reaction if the bullet collides somerhing
        /// </summary>
        /// <param name="fixtureA"></param>
        /// <param name="fixtureB"></param>
        /// <param name="contact"></param>
        /// <returns></returns>
		bool BulletCollided(Fixture fixtureA, Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
		{
			ADebug.AddString("" + fixtureB.Body.BodyId + "bodyid");
			// A static or kinematic body stops the bullet, and the contact then resolves normally
			// through the final return true.
			if (fixtureB.Body.BodyType != BodyType.Dynamic)
			{
				
				FarseerPhysics.Common.FixedArray2<Vector2> points;
				Vector2 normal;
				contact.GetWorldManifold(out normal,out points);
				if (lastBodyCollidedWith == fixtureB.Body)
					return false;
				ADebug.AddString("Static disable");
				Deactivate();
				lastBodyCollidedWith = null;
			}
			else
			{
				bool destroy = false;
				// Portal bodies do not stop the bullet, so it can enter portals; any other dynamic
				// body without UserData deactivates it.
				for (int i = 0; i < 2; i++)
				{
					if (fixtureB.Body == portals[i].PhysicsBody)
						destroy = true;
				}
				if (!destroy && fixtureB.Body.UserData == null)
				{
					Deactivate();
					ADebug.AddString("Deactivated yea");
				}
				lastBodyCollidedWith = null;

				if (fixtureB.Body.UserData != null)
				{
					if (fixtureB.Body.UserData.GetType() == typeof(Stick) || fixtureB.Body.UserData.GetType() == typeof(Bomb))
					{
						Deactivate();
						return true;
					}
				}

				if (fixtureB.Body.UserData != null)
				{
					// BaseType must be exactly GameObject or Cube, so only direct subclasses
					// qualify for merging.
					if (fixtureB.Body.UserData.GetType().BaseType == typeof(GameObject) || fixtureB.Body.UserData.GetType().BaseType == typeof(Cube))
					{
						for (int i = 0; i < objects.Count; i++)
						{
							if (objects[i].physicsBody == fixtureB.Body)
							{
								// An object the player is holding is never merged.
								if (objects[i].CurrentState != GameObject.States.WithPlayer)
								{
									Deactivate();
									List<GameObject> objectsToMerge = new List<GameObject>();
									objectsToMerge.Add(objects[i]);
									List<int> indexes = new List<int>();
									List<CompoundObject> compoundObjectsExist = new List<CompoundObject>();
									// objectsToMerge grows while this loop runs, so newly added
									// objects are also scanned, walking the whole touching chain.
									// Each addition records the pair (source index, new index);
									// for example, A touching B gives [0, 1], and B touching C
									// adds [1, 2].
									for (int j = 0; j < objectsToMerge.Count; j++)
									{
										for (FarseerPhysics.Dynamics.Contacts.ContactEdge contact2 = objectsToMerge[j].physicsBody.ContactList; contact2 != null; contact2 = contact2.Next)
										{
											for (int k = 0; k < objects.Count; k++)
											{
												if (k != i && !(objects[k] is Stick) && !(objects[k] is Bomb))
												{
													if (contact2.Contact.FixtureA.Body == objects[k].physicsBody || contact2.Contact.FixtureB.Body == objects[k].physicsBody)
													{
														if (!objectsToMerge.Contains(objects[k]))
														{
															if (contact2.Contact.IsTouching())
															{
																// An object in a compound is taken only if its
																// compound is not already listed, so at most one
																// member of each compound is added.
																if ((objects[k].IsCompoundObject && !compoundObjectsExist.Contains(objects[k].CompoundObject)) || !objects[k].IsCompoundObject)
																{

																	ADebug.AddString("merge");
																	// Achievement 11 is granted when either the hit
																	// object or a merge partner is a ForceCube.
																	if (!Achievements.gotAchievements[11])
																	{
																		if ((objects[k] is ForceCube) || (objects[i] is ForceCube))
																		{
																			Achievements.YouGotAchievement(Achievements.AchievementsType.FlyingCube);
																		}
																	}
																	compoundObjectsExist.Add(objects[k].CompoundObject);
																	objectsToMerge.Add(objects[k]);
																	indexes.Add(j);
																	indexes.Add(objectsToMerge.Count-1);
																}
															}
														}
													}
												}
											}
										}
									}
									// The second pass adds free objects within 100 units of any
									// collected object, even if they are not touching it.
									for (int j = 0; j < objectsToMerge.Count; j++)
									{
										for (int k = 0; k < objectsManager.Objects.Count; k++)
										{
											if (!objectsToMerge.Contains(objectsManager.Objects[k]))
											{
												if ((objects[k].IsCompoundObject && !compoundObjectsExist.Contains(objects[k].CompoundObject)) || !objects[k].IsCompoundObject)
												{
													if (!(objects[k] is Stick) && !(objects[k] is Bomb) && Vector2.Distance(objectsToMerge[j].Position, objectsManager.Objects[k].Position) < 100 && objectsManager.Objects[k].CurrentState != GameObject.States.WithPlayer)
													{
														ADebug.AddString("merge");
														if (!Achievements.gotAchievements[11])
														{
															if ((objects[k] is ForceCube) || (objects[i] is ForceCube))
															{
																Achievements.YouGotAchievement(Achievements.AchievementsType.FlyingCube);
															}
														}
														compoundObjectsExist.Add(objects[k].CompoundObject);
														objectsToMerge.Add(objectsManager.Objects[k]);
														indexes.Add(j);
														indexes.Add(objectsToMerge.Count-1);
													}
												}
											}
										}
									}
									// If the hit object is already part of a compound, that
									// compound is removed and no new one is built.
									if (objectsToMerge[0].IsCompoundObject)
									{
										objectsManager.RemoveCompoundObject(objectsToMerge[0].CompoundObject);
										break;
									}
									// With only the hit object collected, there is nothing to
									// merge.
									if (objectsToMerge.Count <= 1)
										break;
									if (indexes.Count > 0)
									{
										objectsManager.AddCompoundObject(objectsToMerge,indexes);
									}
									break;
								}
							}
						}
					}
				}
				// Returning false means a dynamic contact produces no collision response.
				return false;
			}
			return true;
		}
	}
}
