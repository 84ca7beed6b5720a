/*
 * Acts as a floor switch that turns its magnets on while a Cube in the Physician state touches its
 * sensor, and off otherwise. Initialize builds a solid body from magnetOpenerColTex and a sensor
 * rectangle at the same spot. magnetOpenerColTex must therefore be set before Initialize is
 * called. Each frame, Update walks the sensor's contact list, counts the qualifying cubes and
 * switches every magnet to match. Draw renders the solid body, and Clear removes both bodies from
 * the world.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using DrateDex;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Collision;
using FarseerPhysics.Factories;

namespace Cubicity
{
    class MagnetOpener
    {
        public Texture2D Texture { get; set; }
        Body body;
        Body bodySensor;
        ATexture atexture;
        List<Body> gameobjectsInCollision = new List<Body>();

        enum States
        {
            Opened, Closed
        }
        States currentState = States.Closed;

        int numberOfObjectCollidingWithDoorOpener;
        /// <summary>
        /// The setter clamps negative values to zero, so extra decrements can never push the count
        /// below zero.
        /// </summary>
        int NumberOfObjectCollidingWithDoorOpener
        {
            get { return numberOfObjectCollidingWithDoorOpener; }
            set
            {
                if (value < 0)
                {
                    numberOfObjectCollidingWithDoorOpener = 0;
                }
                else
                {
                    numberOfObjectCollidingWithDoorOpener = value;
                }
            }
        }
        Vector2 origin;
        List<Magnet> magnets;
        World world;
        AABB boundingBox;

        List<Fixture> bodiesInContact = new List<Fixture>();

        float layer = 0.33f;
        public Texture2D magnetOpenerColTex { get; set; }

        /// <summary>
        /// This single-magnet overload wraps the magnet in a new list of its own.
        /// </summary>
        public void Initialize(Vector2 pos, World world, ATexture atexture, Magnet magnet)
        {
            magnets = new List<Magnet>();
            this.atexture = atexture;
            this.world = world;
            magnets.Add(magnet);
            AABB AABB;
            // The bounding box output is discarded, while origin is kept so Draw can line the
            // texture up with the body.
            body = LevelManager.BuildConcaveBodyFromTexture(magnetOpenerColTex, world, out origin, out AABB);
            body.Position = ConvertUnits.ToSimUnits(ref pos);
            // The sensor is 0.8 by 0.5 simulation units with density 1. As a sensor it reports
            // contacts but does not push bodies.
            bodySensor = BodyFactory.CreateRectangle(world, 0.8f, 0.5f, 1);
            bodySensor.Position = ConvertUnits.ToSimUnits(ref pos);
            bodySensor.IsSensor = true;
            bodySensor.OnCollision += new OnCollisionEventHandler(OpenerBodyCollided);
            bodySensor.OnSeparation += new OnSeparationEventHandler(OpenerBodySeperated);
        }

        /// <summary>
        /// This overload keeps the caller's list itself, so later changes to that list change which
        /// magnets are switched.
        /// </summary>
        public void Initialize(Vector2 pos, World world, ATexture atexture, List<Magnet> magnet)
        {
            magnets = new List<Magnet>();
            this.atexture = atexture;
            this.world = world;
            magnets = magnet;
            AABB AABB;
            body = LevelManager.BuildConcaveBodyFromTexture(magnetOpenerColTex, world, out origin, out AABB);
            body.Position = ConvertUnits.ToSimUnits(ref pos);
            bodySensor = BodyFactory.CreateRectangle(world, 0.8f, 0.5f, 1);
            bodySensor.Position = ConvertUnits.ToSimUnits(ref pos);
            bodySensor.IsSensor = true;
            bodySensor.OnCollision += new OnCollisionEventHandler(OpenerBodyCollided);
            bodySensor.OnSeparation += new OnSeparationEventHandler(OpenerBodySeperated);
        }
        /// <summary>
        /// This accepts every contact and keeps no state, because Update reads the sensor's
        /// ContactList directly instead.
        /// </summary>
        bool OpenerBodyCollided(Fixture fixtureA, Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            return true;
        }
        void OpenerBodySeperated(Fixture fixtureA, Fixture fixtureB)
        {
        }

        public void Update()
        {
            ContactEdge contactEdge = bodySensor.ContactList;
            // The count is rebuilt from zero every frame. Both fixtures are tested because the
            // sensor can be either side of a contact. The exact GetType match means only objects
            // whose type is exactly Cube are counted.
            NumberOfObjectCollidingWithDoorOpener = 0;
            while (contactEdge != null)
            {
                if (contactEdge.Contact.FixtureB.Body.UserData != null && contactEdge.Contact.FixtureB.Body.UserData.GetType() == typeof(Cube) && ((Cube)contactEdge.Contact.FixtureB.Body.UserData).CurrentState == GameObject.States.Physician ||
                    contactEdge.Contact.FixtureA.Body.UserData != null && contactEdge.Contact.FixtureA.Body.UserData.GetType() == typeof(Cube) && ((Cube)contactEdge.Contact.FixtureA.Body.UserData).CurrentState == GameObject.States.Physician)
                    NumberOfObjectCollidingWithDoorOpener++;
                contactEdge = contactEdge.Next;
            }

            // One qualifying cube is enough to open the switch.
            if (NumberOfObjectCollidingWithDoorOpener > 0)
            {
                currentState = States.Opened;
            }
            else
            {
                currentState = States.Closed;
            }
            // Activate or DeActivate is called on every frame, not only when the state changes.
            if (currentState != States.Closed)
            {
                for (int i = 0; i < magnets.Count; i++)
                {
                    magnets[i].Activate();
                }
            }
            else
            {
                for (int i = 0; i < magnets.Count; i++)
                {
                    magnets[i].DeActivate();
                }
            }

            for (int i = 0; i < bodiesInContact.Count; i++)
            {
                // This is a box of 3 by 4 simulation units centred on the solid body. A tracked
                // fixture whose reduced box no longer overlaps it is dropped, and the count is
                // lowered.
                boundingBox = new AABB(
                    body.Position - new Vector2(1.5f,2),
                    body.Position + new Vector2(1.5f,2));
                AABB contactorAABB;
                bodiesInContact[i].GetAABB(out contactorAABB, 0);

                contactorAABB = new AABB(
                    bodiesInContact[i].Body.Position - contactorAABB.LowerBound / 2,
                    bodiesInContact[i].Body.Position + contactorAABB.UpperBound / 2);

                if (!AABB.TestOverlap(ref boundingBox, ref contactorAABB))
                {
                    bodiesInContact.RemoveAt(i);
                    NumberOfObjectCollidingWithDoorOpener--;
                }
            }
        }
        public void Draw()
        {
            atexture.PhysicsDraw(Texture, body, ref origin, layer);
        }

        /// <summary>
        /// The sensor's event handlers leave the world along with the sensor body.
        /// </summary>
        public void Clear()
        {
            world.RemoveBody(body);
            world.RemoveBody(bodySensor);
        }
    }
}
