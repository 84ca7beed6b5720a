/*
 * Runs a kinematic moving platform that shuttles sideways and carries game objects between its
 * limits. Initialize builds the body from its texture, makes it ignore obstacles and the left,
 * right and top borders, and records the travel range. When a gravity-affected body first touches
 * it, Collided makes that body ignore the same obstacles and borders, and marks its GameObject as
 * OnPlane. Update moves the platform and reverses it at the limits. It also restores collisions
 * for bodies that have left a 4 by 4 unit box around it. SetGameObjects must follow Initialize,
 * which replaces the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrateDex;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;

namespace Cubicity
{
    class Plane
    {
        public float DrawingLayer { get; set; }
        const float mass = 1f;
        public Body body { get; set; }
        Texture2D texture;
        AABB boundingBox;

        Vector2 origin;
        /// <summary>
        /// This is in simulation units per second, and its sign gives the direction of travel.
        /// </summary>
        float xSpeed = 2f;

        float screenSize;
        Vector2 startingPosition;

        float endingPosX;
        float startingPosX;

        static public float Mass { get { return mass; } }

        List<Fixture> bodiesInContact = new List<Fixture>(5);

        List<GameObject> gameObjectList = new List<GameObject>();

        public void Initialize(World world, Vector2 position, Texture2D texture, ref Vector2 targetResolution)
        {
            // The default travel range runs from 0 to 1550 display units.
            Initialize(world, position, texture, ref targetResolution, 0, 1550);
        }

        public void Initialize(World world, Vector2 position, Texture2D texture, ref Vector2 targetResolution, float startingPosX, float endingPosX)
        {
            this.texture = texture;
            this.body = LevelManager.BuildConcaveBodyFromTexture(texture, world, out origin, out boundingBox);
            // A kinematic body is moved only by its velocity, so gravity and collisions do not
            // push it.
            this.body.BodyType = BodyType.Kinematic;
            this.body.IgnoreGravity = true;
            this.body.FixedRotation = true;

            this.body.Mass = mass;
            this.body.Position = ConvertUnits.ToSimUnits(ref position);
            this.body.Friction = 10f;

            for (int i = 0; i < LevelBuilder.Me.ResettingObstacles.Count; i++)
            {
                body.IgnoreCollisionWith(LevelBuilder.Me.ResettingObstacles[i].Body);
            }
            for (int i = 0; i < LevelBuilder.Me.Obstacles.Count; i++)
            {
                body.IgnoreCollisionWith(LevelBuilder.Me.Obstacles[i].Body);
            }
            body.IgnoreCollisionWith(LevelManager.Me.LeftBorderBody);
            body.IgnoreCollisionWith(LevelManager.Me.RightBorderBody);
            body.IgnoreCollisionWith(LevelManager.Me.TopBorderBody);

            this.body.OnCollision += new OnCollisionEventHandler(Collided);

            screenSize = ConvertUnits.ToSimUnits(targetResolution.X);
            // The spawn height is stored so Update can snap Y back to it every frame.
            startingPosition.Y = body.Position.Y;
            startingPosition.X = startingPosX;
            this.startingPosX = startingPosX;
            this.endingPosX = endingPosX;

            gameObjectList = new List<GameObject>();
            DrawingLayer = 0.32f;
        }

        public void SetGameObjects(List<GameObject> gameobjectList)
        {
            gameObjectList = gameobjectList;
        }

        bool Collided(Fixture fixtureA, Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact)
        {
            // Only bodies that feel gravity are taken on. The Contains check sets each one up only
            // once while it stays tracked.
            if (!fixtureB.Body.IgnoreGravity && !bodiesInContact.Contains(fixtureB))
            {
                bodiesInContact.Add(fixtureB);

                for (int i = 0; i < LevelBuilder.Me.Obstacles.Count; i++)
                {
                    fixtureB.Body.IgnoreCollisionWith(LevelBuilder.Me.Obstacles[i].Body);
                }
                for (int i = 0; i < LevelBuilder.Me.ResettingObstacles.Count; i++)
                {
                    fixtureB.Body.IgnoreCollisionWith(LevelBuilder.Me.ResettingObstacles[i].Body);
                }
                fixtureB.Body.IgnoreCollisionWith(LevelManager.Me.LeftBorderBody);
                fixtureB.Body.IgnoreCollisionWith(LevelManager.Me.RightBorderBody);
                fixtureB.Body.IgnoreCollisionWith(LevelManager.Me.TopBorderBody);
                // check with the list and find the body with the same reference 
                for (int i = 0; i < gameObjectList.Count; i++)
                {
                    // The match is by reference, so only the GameObject that owns this exact body
                    // is marked.
                    if (gameObjectList[i].physicsBody == fixtureB.Body)
                    {
                        gameObjectList[i].CurrentState = GameObject.States.OnPlane;
                        gameObjectList[i].PlaneIamOn = this;
                    }
                }
            }
            // Returning false cancels the contact, so an object held by the player passes through
            // the platform. String user data is excluded before the cast.
            if (fixtureB.Body.UserData != null &&
                fixtureB.Body.UserData.GetType() != typeof(string) &&
                ((GameObject)fixtureB.Body.UserData) != null &&
                ((GameObject)fixtureB.Body.UserData).CurrentState == GameObject.States.WithPlayer)
                return false;
            return true;
        }

        public void Update(float timeDelta)
        {
            Vector2 position = body.Position;
            // The platform's left edge is X minus half the texture width. For example, with a
            // texture 200 wide the edge is X-100 pixels, and the direction flips once that edge is
            // below 60.
            if (position.X - ConvertUnits.ToSimUnits(texture.Width / 2) < ConvertUnits.ToSimUnits(60))
            {
                xSpeed = -xSpeed;
            }
            if (position.X - ConvertUnits.ToSimUnits(texture.Width / 2) < ConvertUnits.ToSimUnits(endingPosX))
            {
                // Velocity and height are both reapplied each frame, which keeps the platform on a
                // fixed horizontal line.
                body.LinearVelocity = new Vector2(xSpeed, 0);
                body.Position = new Vector2(body.Position.X, startingPosition.Y);
                if (position.X > ConvertUnits.ToSimUnits(startingPosition.X) + ConvertUnits.ToSimUnits(texture.Width))
                {
                    DrawingLayer = 0.32f;
                }
            }
            else
            {
                body.LinearVelocity = new Vector2(xSpeed, 0);
                body.Position = new Vector2(body.Position.X, startingPosition.Y);
                // Once the left edge passes endingPosX, the direction flips and the platform heads
                // back.
                if (position.X - ConvertUnits.ToSimUnits(texture.Width / 2) > ConvertUnits.ToSimUnits(endingPosX))
                {
                    xSpeed = -xSpeed;
                    body.Position = new Vector2(body.Position.X, startingPosition.Y);
                    body.LinearVelocity = new Vector2(xSpeed, 0);
                }
            }

            // The loop walks backwards so that RemoveAt does not skip the entry after a removed
            // one.
            for (int i = bodiesInContact.Count - 1; i >= 0; i--)
            {
                boundingBox = new AABB(
                    body.Position - new Vector2(2f, 2f),
                    body.Position + new Vector2(2f, 2f));
                AABB contactorAABB;
                bodiesInContact[i].GetAABB(out contactorAABB, 0);

                contactorAABB = new AABB(
                    bodiesInContact[i].Body.Position + contactorAABB.LowerBound,
                    bodiesInContact[i].Body.Position + contactorAABB.UpperBound);

                if (!AABB.TestOverlap(ref boundingBox, ref contactorAABB))
                {
                    // The body that left gets back its collisions with the level, obstacles and
                    // borders before it stops being tracked.
                    bodiesInContact[i].Body.RestoreCollisionWith(LevelManager.Me.LevelBody);
                    for (int j = 0; j < LevelBuilder.Me.Obstacles.Count; j++)
                    {
                        bodiesInContact[i].Body.RestoreCollisionWith(LevelBuilder.Me.Obstacles[j].Body);
                    }
                    for (int j = 0; j < LevelBuilder.Me.ResettingObstacles.Count; j++)
                    {
                        bodiesInContact[i].Body.RestoreCollisionWith(LevelBuilder.Me.ResettingObstacles[j].Body);
                    }
                    bodiesInContact[i].Body.RestoreCollisionWith(LevelManager.Me.LeftBorderBody);
                    bodiesInContact[i].Body.RestoreCollisionWith(LevelManager.Me.RightBorderBody);
                    bodiesInContact[i].Body.RestoreCollisionWith(LevelManager.Me.TopBorderBody);
                    bodiesInContact.RemoveAt(i);
                }
            }
        }
    }
}
