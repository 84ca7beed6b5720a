/*
 * Drives a magnet beam that can pass through a pair of portals and pull a game object back toward
 * its source. Used resets the beam and casts the main pole; when that hits an active portal, it
 * casts a second pole from the other portal. GetInformationFromPole then starts the object moving
 * toward whichever pole found it. Update, throttled by a timer, re-casts the beam with
 * polesRayTest to check the object is still in line and releases it after repeated misses.
 * StartGettingTheObject and BodyCutWithYou stretch both beam sprites to their contact points.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using DrateDex;
namespace Cubicity {
	class OnePoleMagnetElectric : MagnetElectric {
		private Pole pole;
		private Pole portalPole;
		public static Vector2 MagnetOffset;
		/// <summary>
		/// Load copies this into the static MagnetOffset, so the last loaded instance sets the
		/// shared value.
		/// </summary>
		private Vector2 magnetOffset = new Vector2(40, 1010);
		/// <summary>
		/// Static and shared by every instance; Load overwrites it, and polesRayTest reads the
		/// player's bodies from it.
		/// </summary>
		private static Player player;
		private FarseerPhysics.Dynamics.World world;
		public GameObject GameObjectHoldedWithMagnet {
			get { return gameObjectHoldedWithMagnet; }
		}
		private GameObject gameObjectHoldedWithMagnet;
		/// <summary>
		/// Starts at 1 so that the first Update call passes the 0.02-second throttle at once.
		/// </summary>
		float timer = 1f;
		/// <summary>
		/// Set by polesRayTest, and ends true only when the held object is the nearest blocking hit
		/// of the latest cast.
		/// </summary>
		private bool MagnetHitTheObjectThisFrame;
		public static float MaximumMagnetForce {
			get { return 10;}
		}
		/// <summary>
		/// Offset of one pole in pixels
		/// </summary>
		public static Vector2 MagnetPolesOffset {
			get { return new Vector2(20, 0); }
		}
		/// <summary>
		/// Vectors that saved to make magnet rotate to one side
		/// </summary>
		#region VectorsToSideMagnet
		private Vector2 savedPolePosition;
		private Vector2 savedRealObjectPosition;
		/// <summary>
		/// Fraction along the ray of the nearest hit so far; it is reset to 1 before each check
		/// cast so that any hit counts.
		/// </summary>
		private float savedFraction = 1f;
		public Vector2 contactPoint;
		/// <summary>
		/// Armed by the first failed line-of-sight check and cleared only in Used, so any later
		/// miss after it releases the object.
		/// </summary>
		private bool nextFrameDisableMagnet;
		private ObjectsManager objectsManager;
		private Portal[] portals = new Portal[2];
		private bool waitOneFrame = true;
		private bool WaitOneFrame {
			get { return waitOneFrame; }
			// Setting true restarts the throttle timer, so Update skips its checks until more than
			// 0.02 seconds have accumulated.
			set {
				waitOneFrame = value;
				if (value) timer = 0f;
			}
		}
		#endregion
		/// <summary>
		/// Load the magnet
		/// </summary>
		#region Load
		private GameObject.States savedObjectState;
		/// <summary>
		/// Load the magnet and convert cubes when it's neccesary
		/// </summary>
		public void Load (SpriteBatch spriteBatch, ContentManager contentManager, FarseerPhysics.Dynamics.World world, Player player, ObjectsManager objectsManager, PortalsManager portalsManager, GameObject.States state, ATexture aTexture) {
			// Both poles load the same beam texture; portalPole is the segment leaving the exit
			// portal.
			pole = new Pole(spriteBatch, contentManager, world, player, objectsManager, this, portalsManager);
			pole.Load("Textures\\player\\BeamB_000", 3, aTexture);
			portalPole = new Pole(spriteBatch, contentManager, world, player, objectsManager, this, portalsManager);
			portalPole.Load("Textures\\player\\BeamB_000", 3, aTexture);
			OnePoleMagnetElectric.player = player;
			this.world = world;
			MagnetOffset = magnetOffset;
			portals = portalsManager.Portals;
			this.objectsManager = objectsManager;
			savedObjectState = state;
		}
		/// <summary>
		/// Reset portals
		/// </summary>
		public void Reset (PortalsManager portalsManager) {
			portals = portalsManager.Portals;
		}
		#endregion
		/// <summary>
		/// Gets where the beam will collide
		/// </summary>
		#region RayCast
		private float polesRayTest (FarseerPhysics.Dynamics.Fixture fixture, Vector2 point, Vector2 normal, float fraction) {
			// Farseer ray callback: returning 1 continues without clipping, a fraction clips the
			// ray there, and -1 ignores the fixture. Sensors other than the two portals are passed
			// through.
			if (fixture.IsSensor && fixture.Body != portals[0].PhysicsBody && fixture.Body != portals[1].PhysicsBody)
				return 1f;
			else
				if (fraction < savedFraction &&
					fixture.Body != player.BulletsCollisionBody && 
					fixture.Body != portals[0].PhysicsBody && 
					fixture.Body != portals[1].PhysicsBody && 
					fixture.Body != portals[0].BodyIamOn && 
					fixture.Body != portals[1].BodyIamOn) {
						// Requires gameObjectHoldedWithMagnet to be non-null, which Update checks
						// before casting. A hit on any part of a compound object counts as hitting
						// the object.
						if (gameObjectHoldedWithMagnet.IsCompoundObject) {
							CompoundObject compoundObject = gameObjectHoldedWithMagnet.CompoundObject;
							for (int x = 0; x < compoundObject.objects.Count; x++) {
								if (compoundObject.objects[x].physicsBody == fixture.Body) {
									MagnetHitTheObjectThisFrame = true;
									savedFraction = fraction;
									contactPoint = point;
									return fraction;
								}
							}
						}
						else
							if (BodyCollidedWithMagnet == fixture.Body) {
								MagnetHitTheObjectThisFrame = true;
								savedFraction = fraction;
								contactPoint = point;
								return fraction;
							}
						// Objects the player carries and the player's object collision body never
						// block the beam.
						for(int x = 0; x < player.GameObjectsWithMe.Count;x ++) {
							if(fixture.Body == player.GameObjectsWithMe[x].physicsBody)
								return -1f;
						}
						if(fixture.Body == player.ObjectsCollisionBody)
							return -1f;
						// Any other body closer than the best hit so far becomes the nearest point
						// and marks the object as not hit. Whatever order the callbacks arrive in,
						// the flag ends true only when the held object is nearer than every other
						// blocking fixture.
						savedFraction = fraction;
						this.contactPoint = point;
						MagnetHitTheObjectThisFrame = false;
				}
			return 1f;
		}
		/// <summary>
		/// Used when the beam is used and magnet is activated
		/// </summary>
		/// <param name="position">Position</param>
		/// <param name="target">Target</param>
		/// <param name="leftoffset">Offset on x-axis in pixels</param>
		private void UsePole (Vector2 position, Vector2 target, int leftoffset) {
			// The main pole is cast first; only a hit on a portal body leads to a second cast from
			// the other portal.
			pole.RayCast();
			if (pole.BodyCollidedWithMagnet == portals[0].PhysicsBody)
				portalIndex = 0;
            if(pole.BodyCollidedWithMagnet == portals[1].PhysicsBody)
                portalIndex = 1;
            if(pole.BodyCollidedWithMagnet == portals[0].PhysicsBody || pole.BodyCollidedWithMagnet == portals[1].PhysicsBody) {
				// p is the other portal of the pair, so a beam entering portal 0 exits at 1 and
				// one entering 1 exits at 0.
				int p = (portalIndex + 1) % 2;
                if (portals[p].Active && portals[portalIndex].Active) {
                    Portal inPortal = portals[portalIndex];
					Portal outPortal = portals[p];
					// The offset between the contact point and the entry portal's center is
					// rotated by the difference of the two portals' rotations. This places the
					// exit point at the matching spot on the other portal.
					Vector2 contactPoint = ConvertUnits.ToDisplayUnits(pole.ContactPoint);
					Vector2 fromCenterVectorToCollidingPoint = inPortal.Position - contactPoint;
					Vector2 cVector;
					float rotation = outPortal.rotation - inPortal.rotation;
					cVector = RotationClass.RotateVector(fromCenterVectorToCollidingPoint, rotation);
					// The component running along the exit portal is clamped to within 70 pixels
					// of its ends. For a portal 300 pixels high, the range is -80 to 80.
					if (outPortal.PortalDirection == PortalDirection.Up || outPortal.PortalDirection == PortalDirection.Down) {
                        ADebug.AddString(cVector.X + " old x depth");
						cVector.X = MathHelper.Clamp(cVector.X, -portals[0].Height / 2 + 70, portals[1].Height / 2 - 70);
						ADebug.AddString(cVector.X + " new x depth");
					} else {
						ADebug.AddString(cVector.Y + " old y depth");
						cVector.Y = MathHelper.Clamp(cVector.Y, -portals[0].Height / 2 + 70, portals[1].Height / 2 - 70);
						ADebug.AddString(cVector.Y + " new y depth");
					}
					Vector2 direction = target - position;
					direction.Normalize();
					// The beam direction is rotated by the same rotation difference plus pi, and
					// the exit pole reaches 2000 pixels along it.
					direction = RotationClass.RotateVector(direction, rotation + MathHelper.Pi);
					this.portalPole.InitializePosition(outPortal.position + cVector, outPortal.position + cVector + direction * 2000, 0, 0);
					this.portalPole.PortalIn = p;
					this.portalPole.InPortal = true;
					this.portalPole.RayCast();
                }
            }
        }
		/// <summary>
		/// When pole got used initialize pole and get information 
		/// </summary>
		public void Used (Vector2 position, Vector2 target, int leftOffset, int positionOffset) {
			// Clears every result of the previous use before casting, so bodies and objects from
			// an earlier beam are not carried over.
			currentState = State.Nothing;
			ObjectWillMoveToMagnet = null;
			BodyCollidedWithMagnet = null;
			gameObjectHoldedWithMagnet = null;
			portalPole.Active = false;
			nextFrameDisableMagnet = false;
			pole.InitializePosition(position, target, leftOffset, positionOffset);
			pole.ObjectWillMoveToPole = null;
			portalPole.ObjectWillMoveToPole = null;
			UsePole(position, target, leftOffset);
			// Priority order: an object heading to the main pole, then one heading to the portal
			// pole, then a body hit by the main pole, then one hit by the portal pole.
			if (pole.ObjectWillMoveToPole != null)
				GetInformationFromPole(pole, false);
			else if (portalPole.ObjectWillMoveToPole != null)
				GetInformationFromPole(portalPole, true);
			else if (pole.BodyCollidedWithMagnet != null)
				GetInformationFromPole(pole, false);
			else if (portalPole.BodyCollidedWithMagnet != null)
				GetInformationFromPole(portalPole, true);
			// The beam origin is kept so that an object coming out of a portal can be redirected
			// to it in Update.
			savedRealObjectPosition = position;
			WaitOneFrame = true;
		}
		/// <summary>
		/// Gets needed information from the pole to start to get the object
		/// </summary>
		private void GetInformationFromPole (Pole pole, bool portalPole) {
			// The parameters shadow the fields of the same names, so this.portalPole is used
			// wherever the field is meant.
			if (!pole.Active) return;
			savedPolePosition = pole.Position;
			ObjectWillMoveToMagnet = pole.ObjectWillMoveToPole;
			BodyCollidedWithMagnet = pole.BodyCollidedWithMagnet;
			// Only an object to pull changes the state; a plain body hit just records
			// BodyCollidedWithMagnet.
			if (ObjectWillMoveToMagnet != null) {
				if(pole == this.portalPole)
					currentState = State.GettingObjectToPortal;
				else
					currentState = State.GettingObject;
				if (portalPole)
					ObjectWillMoveToMagnet.GoToPosition(this.portalPole.Position, world, savedObjectState, this);
				else
					ObjectWillMoveToMagnet.GoToPosition(this.pole.Position, world, savedObjectState, this);
			}
		}
		/// <summary>
		/// This function called when the cube is going to magnet but you need to ignore him that the magnet stops. Ex- spheres
		/// </summary>
		public void IgnoreObjectHoldedWithMe () {
			// Resetting savedFraction lets the next check cast start from the full ray length.
			gameObjectHoldedWithMagnet = null;
			savedFraction = 1f;
		}
		#endregion
		#region Update and Cut
		/// <summary>
		/// Updates the magnet and checks for the distance 
		/// </summary>
		/// <param name="timeDelta">Number of seconds</param>
		public void Update (float timeDelta) {
			// Both poles update on every call, while the checks below run at most once per 0.02
			// seconds. The early return skips the timer update, so an idle magnet checks again on
			// the next call.
			pole.Update(timeDelta);
			portalPole.Update(timeDelta);
			if (timer > .02f) {
				if (currentState == State.Nothing || gameObjectHoldedWithMagnet == null)
					return;
				if (currentState == State.GettingObject) {
					// The line-of-sight check only starts once the object is more than 50 pixels
					// from the pole position it was sent toward.
					if (Vector2.Distance(gameObjectHoldedWithMagnet.Position, savedPolePosition) > 50) {
						savedFraction = 1f;
						MagnetHitTheObjectThisFrame = false;
						pole.RaycastToCheckObject(polesRayTest);
						float distance = Vector2.Distance(ConvertUnits.ToDisplayUnits(contactPoint), pole.Position);
						// The beam sprite is cut to the hit point plus 20 pixels.
						pole.SourceWidth = (int)distance + 20;
						gameObjectHoldedWithMagnet.AttachedToTwoPoles = false;
						if (!MagnetHitTheObjectThisFrame) {
							if (nextFrameDisableMagnet) {
								if (gameObjectHoldedWithMagnet.MagnetPullingMe == this) {
									gameObjectHoldedWithMagnet.LeftIt();
									gameObjectHoldedWithMagnet.CollidedWhileGoingToMagnet = true;
								}
								gameObjectHoldedWithMagnet = null;
								currentState = State.Nothing;
							}
							nextFrameDisableMagnet = true;
						}
					}
				} else if (currentState == State.GettingObjectToPortal) {
					// An object that has just left a portal and is moving toward the player or a
					// magnet is sent on to the original beam origin, and the exit beam is turned
					// off.
					if ((gameObjectHoldedWithMagnet.CurrentState == 
						GameObject.States.MovingToPlayer ||
						gameObjectHoldedWithMagnet.CurrentState == GameObject.States.MovingToMagnet) &&
						gameObjectHoldedWithMagnet.PastState == GameObject.States.InPortal) {
						currentState = State.GettingObject;
						gameObjectHoldedWithMagnet.GoToPosition(savedRealObjectPosition,
							world, 
							savedObjectState, 
							this);
						portalPole.Active = false;
						return;
					}
					// The previous check's result is kept so that AttachedToTwoPoles is true only
					// when the object was hit on both this cast and the one before.
					bool beforeContact = MagnetHitTheObjectThisFrame;
					if ((Vector2.Distance(gameObjectHoldedWithMagnet.Position, savedPolePosition) > 50)) {
						if (gameObjectHoldedWithMagnet.CurrentState != GameObject.States.InPortal) {
							if (portalPole.Active) {
								savedFraction = 1f;
								MagnetHitTheObjectThisFrame = false;
								portalPole.RaycastToCheckObject(polesRayTest);
								float distance = Vector2.Distance(ConvertUnits.ToDisplayUnits(contactPoint), portalPole.Position);
								portalPole.SourceWidth = (int)distance;
							}
							gameObjectHoldedWithMagnet.AttachedToTwoPoles = !MagnetHitTheObjectThisFrame ? false : beforeContact;
							// Through a portal, release needs two misses in a row and a distance
							// above 75 pixels, and still goes through the same
							// nextFrameDisableMagnet arming step.
							if (!MagnetHitTheObjectThisFrame && !beforeContact && Vector2.Distance(gameObjectHoldedWithMagnet.Position, savedPolePosition) > 75) {
								if (nextFrameDisableMagnet) {
									if (gameObjectHoldedWithMagnet.MagnetPullingMe == this) {
										gameObjectHoldedWithMagnet.LeftIt();
										gameObjectHoldedWithMagnet.CollidedWhileGoingToMagnet = true;
									}
									gameObjectHoldedWithMagnet = null;
									currentState = State.Nothing;
								}
								nextFrameDisableMagnet = true;
							}
						}
					}
					pole.SourceHeight = pole.Height;
					portalPole.SourceHeight = pole.Height;
				}
				timer = 0f;
			}
			timer += timeDelta;
		}
		/// <summary>
		/// Gets information from <see cref="BodyCutPacket"/> and set pole bodies so the magnet will act like its cutted
		/// </summary>
		public void BodyCutWithYou (FarseerPhysics.Dynamics.Body body, GameObject gameObject) {
			// Sets the held object directly, so Update's line-of-sight checks apply to it from now
			// on.
			BodyCollidedWithMagnet = body;
			gameObjectHoldedWithMagnet = gameObject;
			pole.SetFullSize();
			portalPole.SetFullSize();
			// Each pole that hit something has its sprite cut to its contact point plus 20 pixels;
			// the other stays at full size.
			if(pole.BodyCollidedWithMagnet != null)
				pole.SourceWidth = (int)Vector2.Distance(ConvertUnits.ToDisplayUnits(pole.ContactPoint), pole.Position) + 20;
			pole.SourceHeight = pole.Height;
			if (portalPole.BodyCollidedWithMagnet != null)
				portalPole.SourceWidth = (int)Vector2.Distance(ConvertUnits.ToDisplayUnits(portalPole.ContactPoint), portalPole.Position) + 20;
			portalPole.SourceHeight = portalPole.Height;
		}
		/// <summary>
		/// Used when we know where the pole will collide with the magentic
		/// </summary>
		public FarseerPhysics.Dynamics.Body BodyCollidedWithMagnet {
			get;
			set;
		}
		/// <summary>
		/// A pending object takes priority. With none, the hit body is passed on with a null object
		/// and then cleared.
		/// </summary>
		public void StartGettingTheObject() {
			pole.Reset();
			portalPole.Reset();
			if (ObjectWillMoveToMagnet != null) {
				BodyCutWithYou(BodyCollidedWithMagnet, ObjectWillMoveToMagnet);
				ObjectWillMoveToMagnet = null;
			} else {
				BodyCutWithYou(BodyCollidedWithMagnet, null);
				BodyCollidedWithMagnet = null;
			}
		}
		#endregion
		/// <summary>
		/// Draw pole
		/// </summary>
		public void Draw () {
			// Draws the main beam, then the exit-portal beam.
			pole.Draw();
			portalPole.Draw();
		}
	}
}
