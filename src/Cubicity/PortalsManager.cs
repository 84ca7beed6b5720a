/*
 * Owns the two portals and places them in the physics world. Load must run first: it creates both
 * portals and stores the World used by every later point test. ActivatePortalOne places the first
 * portal and attaches it to the body found under that point. ActivatePortalTwo checks the second
 * placement against the first portal and the hit surface. ActivatePortalTwoCheckConditions then
 * probes around the spot and nudges the position by calling back into ActivatePortalTwo, until the
 * portal fits on one body or the search gives up. tryingTimes is shared across that recursion,
 * caps it, and is zeroed whenever the search stops.
 */
namespace Cubicity
{
    using System.Collections.Generic;
    using DrateDex;
    using FarseerPhysics.Common;
    using FarseerPhysics.Dynamics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    using Vector2 = Microsoft.Xna.Framework.Vector2;

    internal class PortalsManager
    {
        private const int portalOffset = 4;
        Portal[] portals = new Portal[2];
        /// <summary>
        /// Set only by ActivatePortalOne and cleared only by Clear; placing portal two leaves it
        /// unchanged.
        /// </summary>
        bool activated;

        World world;
        int tryingTimes;

        public bool IsActivated
        {
            get
            {
                return activated;
            }
        }

        public Portal[] Portals
        {
            get
            {
                return portals;
            }
        }

        public void Load(SpriteBatch spriteBatch, ContentManager content, World world)
        {
            this.world = world;
            for (int i = 0; i < 2; i++)
            {
                portals[i] = new Portal(spriteBatch, content);

                portals[i].Load(world, i);
            }
        }

        public void ActivatePortalOne(Vector2 position, PortalDirection portalDirection, float layer)
        {
            ActivatePortalOne(position, portalDirection, layer, null);
        }

        public void ActivatePortalOne(Vector2 position,
                                                PortalDirection portalDirection,
                                                float layer,
                                                Body body)
        {
            activated = true;
            portals[0].Position = position;
            portals[0].PortalDirection = portalDirection;
            portals[0].layer = layer;
            // The passed body is kept only when no fixture is found at the position; a fixture
            // found by TestPoint overwrites it.
            portals[0].BodyIamOn = body;

            // TestPoint works in simulation units, so the display-space position is converted
            // first.
            Fixture fixtur = world.TestPoint(ConvertUnits.ToSimUnits(ref position));
            if (fixtur != null)
            {
                portals[0].BodyIamOn = fixtur.Body;
            }
            else
            {
                ADebug.AddString("Error no physical body for portal 1", Color.Red);
            }
        }

        public void ActivatePortalTwo(Vector2 position,
                                                Vector2 normals,
                                                float layer,
                                                Body bodyCollidedWith)
        {
            // A second portal within 150 display units of the first is rejected outright.
            if (Vector2.Distance(position, portals[0].position) > 150)
            {
                // Probes 1/50 of the normal into the surface, then out of it, in simulation units.
                // If neither point lies in the body that was hit, placement is abandoned. If only
                // the outward point does, the normal is flipped, so that subtracting it, as every
                // later probe does, steps into the body.
                Fixture testFixture = world.TestPoint(ConvertUnits.ToSimUnits(ref position) - normals / 50);
                if (testFixture == null || testFixture.Body != bodyCollidedWith)
                {
                    testFixture = world.TestPoint(ConvertUnits.ToSimUnits(ref position) + normals / 50);

                    if (testFixture == null || testFixture.Body != bodyCollidedWith)
                    {
                        tryingTimes = 0;
                        return;
                    }
                    normals = -normals;
                }
                ADebug.AddString("normal " + normals);

                ActivatePortalTwoCheckConditions(position, normals, layer, bodyCollidedWith);
            }
            else
            {
                tryingTimes = 0;
            }
        }

        private void ActivatePortalTwoCheckConditions(Vector2 position, Vector2 normals, float layer, Body bodyCollidedWith)
        {
            // More than 200 nested attempts end the search without placing the portal.
            if (tryingTimes > 200)
            {
                tryingTimes = 0;
                return;
            }

            // Swapping X and Y and taking absolute values gives a positive vector along the
            // surface. For example, a floor normal of (0, -1) gives (1, 0), so the probes below
            // move left and right.
            Vector2 rotation = MathUtils.Abs(new Vector2(normals.Y, normals.X));

            Fixture test2Fixture = world.TestPoint(ConvertUnits.ToSimUnits(ref position) - normals / 50);

            // Incremented after the cap check, this count carries through the recursive calls
            // below.
            tryingTimes++;
            bool isSpecialObstacle = false;

            if (test2Fixture == null)
            {
                tryingTimes = 0;
                return;
            }

            // A body other than the level body whose UserData is a string other than "Border"
            // rejects the placement. Null or non-string UserData passes.
            if (!isSpecialObstacle && test2Fixture.Body != LevelManager.Me.LevelBody && test2Fixture.Body.UserData != null && test2Fixture.Body.UserData.GetType() == typeof(string) && (string)test2Fixture.Body.UserData != "Border")
            {
                tryingTimes = 0;
                return;
            }

            // Probes half the portal texture height along the surface in each direction, 1/25 of
            // the normal inside it. TestPointAll returns every fixture at a point, so its count
            // shows whether an end lands on nothing, on one body or on overlapping bodies.
            List<Fixture> bordercheck1 = world.TestPointAll(ConvertUnits.ToSimUnits(position + rotation * new Vector2(portals[1].textureHeight / 2, portals[1].textureHeight / 2)) - normals / 25);

            List<Fixture> bordercheck2 = world.TestPointAll(ConvertUnits.ToSimUnits(position - rotation * new Vector2(portals[1].textureHeight / 2, portals[1].textureHeight / 2)) - normals / 25);

            // An empty end means the portal overhangs. The position shifts one unit toward the
            // other end and the whole check restarts through ActivatePortalTwo.
            if (bordercheck2.Count == 0)
            {
                ActivatePortalTwo(position + rotation, normals, layer, bodyCollidedWith);

                return;
            }
            else if (bordercheck1.Count == 0)
            {
                ActivatePortalTwo(position - rotation, normals, layer, bodyCollidedWith);

                return;
            }
            else if (bordercheck1.Count > 1)
            {
                ActivatePortalTwo(position - rotation * Vector2.One, normals, layer, bodyCollidedWith);

                return;
            }
            else if (bordercheck2.Count > 3 && bordercheck2[1].Body.BodyType != BodyType.Kinematic)
            {
                ActivatePortalTwo(position + rotation * Vector2.One, normals, layer, bodyCollidedWith);

                return;
            }

            // Scans 1, 11, up to 91 units along both directions. Finding a second non-kinematic
            // fixture on either side pushes the portal 1.5 units away from that side and restarts
            // the check.
            for (int i = 1; i <= 100; i += 10)
            {
                List<Fixture> bordercheck3 = world.TestPointAll(ConvertUnits.ToSimUnits(position - rotation * i) - normals / 50);
                if (bordercheck3.Count > 1 && bordercheck3[1].Body.BodyType != BodyType.Kinematic)
                {
                    ActivatePortalTwo(position + rotation * Vector2.One * 1.5f, normals, layer, bodyCollidedWith);
                    return;
                }
                bordercheck3 = world.TestPointAll(ConvertUnits.ToSimUnits(position + rotation * i) - normals / 50);
                if (bordercheck3.Count > 1 && bordercheck3[1].Body.BodyType != BodyType.Kinematic)
                {
                    ActivatePortalTwo(position - rotation * Vector2.One * 1.5f, normals, layer, bodyCollidedWith);
                    return;
                }
            }

            // Both ends must lie on the same body as the centre probe; otherwise the portal moves
            // one unit away from the mismatching end.
            if (test2Fixture.Body != bordercheck1[0].Body)
            {
                ActivatePortalTwo(position - rotation, normals, layer, bodyCollidedWith);

                return;
            }
            else if (test2Fixture.Body != bordercheck2[0].Body)
            {
                ActivatePortalTwo(position + rotation, normals, layer, bodyCollidedWith);

                return;
            }

            // Reached only when every probe passes. The default turn speed of 10 exceeds pi, so
            // the rotation becomes exactly the normal's angle; for example, (0, -1) gives -pi/2.
            portals[1].Position = position + normals * 0;
            portals[1].Rotation = RotationClass.TurnToFace(normals, portals[1].rotation);
            portals[1].layer = layer;
            portals[1].BodyIamOn = test2Fixture.Body;

            tryingTimes = 0;
        }

        public void Update(float timeDelta)
        {
            for (int i = 0; i < 2; i++)
            {
                portals[i].Update(timeDelta);
            }
        }

        /// <summary>
        /// Deactivates both portals and resets IsActivated; the portal objects themselves are kept
        /// for later placement.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < 2; i++)
            {
                portals[i].Deactivate();
            }

            activated = false;
        }

        public void Draw(float layer)
        {
            for (int i = 0; i < 2; i++)
            {
                portals[i].Draw(layer);
            }
        }
    }
}
