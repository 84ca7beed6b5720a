/*
 * A static wall magnet that keeps firing two beam emitters of type OnePoleMagnetElectric along one
 * direction to pull objects toward it. Load must run before Update or Draw. It builds the
 * emitters, a static body for the magnet, and a kinematic sensor body placed five units along the
 * beam. It also builds a matching screen rectangle. Update relaunches idle emitters and resets the
 * collision categories of held objects. The sensor's collision handler marks held objects as
 * arrived and disables the parts of compound objects. DeActivate resets both emitters and calls
 * LeftIt on what they hold. Activate only raises the flag again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Factories;

using DrateDex;

namespace Cubicity
{
    class Magnet : ITexture
    {
        /// <summary>
        /// Exactly two emitters, indexed 0 and 1. Update launches each one with its own pair of
        /// numbers.
        /// </summary>
        OnePoleMagnetElectric[] magnetElectric = new OnePoleMagnetElectric[2]; //The magnet beam
        #region Variables
        Direction direction = Direction.Right; //The beam direction

        float xOffset; //ScreenResolution offset x
        float yOffset; //ScreenResolution offset y

        Vector2 target = Vector2.Zero; //The direction where the magnet beam is heading
        Vector2 magnetPosition; //The current position of the magnet

        Body sensorBody; //The collision body that detects if there is collision with the player on the go to screen
        World world; //The physics world
        Body magnetBody; //The collision body of the magnet
        /// <summary>
        /// Screen-space box centred on the sensor's position. Update tests it against a held
        /// object's Rectangle to spot an object that is already at the magnet.
        /// </summary>
        Rectangle rectangle;
        /// <summary>
        /// Starts true, so a loaded magnet runs without a call to Activate.
        /// </summary>
        bool active = true;
        public Body SensorBody { get { return sensorBody; } }

        public Body body { get { return magnetBody; } }
        #endregion

        /// <summary>
        /// Added to position to give magnetPosition, the point where the beams start and around
        /// which the sensor is placed.
        /// </summary>
        Vector2 magnetOffset = new Vector2(5, -10);

        public Magnet(SpriteBatch spriteBatch)
            : base(spriteBatch)
        {
            base.layer = 0.81f;
        }

        /// <summary>
        /// Initializes everything
        /// </summary>
        /// <param name="world">The physics world</param>
        /// <param name="player">The player</param>
        /// <param name="direction">The magnet beam direction</param>
        /// <param name="position">The magnet position</param>
        public void Load(
            SpriteBatch spriteBatch,
            ContentManager content, 
            World world, 
            Player player, 
            ObjectsManager objectsManager, 
            Direction direction, 
            Vector2 position, 
            Vector2 targetResolution,
            PortalsManager portalsManager,
            ATexture aTexture)
        {
            // Ratio of back buffer to target resolution. For example, a 1920-wide back buffer with
            // a 1280-wide target gives 1.5.
            xOffset = spriteBatch.GraphicsDevice.PresentationParameters.BackBufferWidth / targetResolution.X;
            yOffset = spriteBatch.GraphicsDevice.PresentationParameters.BackBufferHeight / targetResolution.Y;
            //Load textures
            this.content = content;
            // Has to run before origin is set below, because origin reads the loaded texture's
            // width and height.
            base.Load( "Textures\\magnet\\magnet");

            for (int i = 0; i < 2; i++)
            {
                magnetElectric[i] = new OnePoleMagnetElectric();
                // Both emitters share the same world, player and managers, and both are given the
                // MovingToMagnet state.
                magnetElectric[i].Load(spriteBatch, content, world, player, objectsManager, portalsManager, GameObject.States.MovingToMagnet, aTexture);
            }
            //Set variables
            this.direction = direction;
            this.position = position;
            this.world = world;

            // All beam geometry below starts from this offset point, not from the sprite position.
            magnetPosition = position + magnetOffset;

            //Set direction of the beam
            if (direction == Direction.Left)
            {
                // Target is always exactly one unit from magnetPosition, so r below has components
                // of -1, 0 or 1. Any direction other than Left, Down or Up takes the final else,
                // which points right and leaves rotation unchanged.
                rotation = MathHelper.ToRadians(180);
                target = magnetPosition + new Vector2(-1, 0);
            }
            else if (direction == Direction.Down)
            {
                rotation = MathHelper.ToRadians(90);
                target = magnetPosition + new Vector2(0, 1);
            }
            else if (direction == Direction.Up)
            {
                rotation = -MathHelper.ToRadians(90);
                target = magnetPosition + new Vector2(0, -1);
            }
            else
                target = magnetPosition + new Vector2(1, 0);

            // Centres the sprite so that rotation turns it about its middle.
            origin = new Vector2(texture.Width / 2, texture.Height / 2);

            //Create physics bodies
            //Create magnet body
            magnetBody = BodyFactory.CreateRectangle(
                world,
                ConvertUnits.ToSimUnits(base.Width),
                ConvertUnits.ToSimUnits(base.Height),
                1);
            // The magnet body sits at position, not at magnetPosition. It is static and shares the
            // sprite's rotation.
            magnetBody.Position = ConvertUnits.ToSimUnits(position);
            magnetBody.BodyType = BodyType.Static;
            magnetBody.Rotation = rotation;

            //Calculate the target
            Vector2 r = target - magnetPosition;

            // The sensor is the same size as the magnet body and sits five units along the beam
            // from magnetPosition. With direction Down and magnetPosition (100, 200), its centre
            // is at (100, 205) in display units before conversion.
            sensorBody = BodyFactory.CreateRectangle(
                world,
                ConvertUnits.ToSimUnits(base.Width), 
                ConvertUnits.ToSimUnits(base.Height),
                1);
            sensorBody.Position = ConvertUnits.ToSimUnits(magnetPosition + r * 5);
            sensorBody.BodyType = BodyType.Kinematic;
            // As a sensor it reports contacts through OnCollision without pushing anything.
            sensorBody.IsSensor = true;
            sensorBody.OnCollision += 
                new OnCollisionEventHandler(
                CollisionBodyOnCollision);

            // Uses the same five-unit shift as the sensor, in pixels, centred on that point. With
            // Width and Height 40, magnetPosition (100, 200) and direction Down, this gives X =
            // 100 - 20 + 0 = 80, Y = 200 - 20 + 5 = 185, so the box is (80, 185, 40, 40).
            rectangle = new Rectangle(
                (int)magnetPosition.X - Width / 2 + (int)r.X * 5,
                (int)magnetPosition.Y - Height / 2 + (int)r.Y * 5,
                Width,
                Height);
        }

        /// <summary>
        /// Runs when something touches the sensor. For each emitter whose held object's physics
        /// body is fixtureB, it sets ReachedMagnet. If that object is compound, each part in the
        /// MovingToMagnet or FollowingCompoundObject state is switched to WithMagnet and disabled.
        /// </summary>
        bool CollisionBodyOnCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            for (int i = 0; i < 2; i++)
            {
                if (magnetElectric[i].GameObjectHoldedWithMagnet != null && fixtureB.Body == magnetElectric[i].GameObjectHoldedWithMagnet.physicsBody)
                {
                    magnetElectric[i].GameObjectHoldedWithMagnet.ReachedMagnet = true;
                    if (magnetElectric[i].GameObjectHoldedWithMagnet != null && fixtureB.Body == magnetElectric[i].GameObjectHoldedWithMagnet.physicsBody)
                    {
                        magnetElectric[i].GameObjectHoldedWithMagnet.ReachedMagnet = true;
                        if (magnetElectric[i].GameObjectHoldedWithMagnet.IsCompoundObject)
                        {
                            for (int j = 0; j < magnetElectric[i].GameObjectHoldedWithMagnet.CompoundObject.objects.Count; j++)
                            {
                                GameObject currentObject = magnetElectric[i].GameObjectHoldedWithMagnet.CompoundObject.objects[j];
                                if (currentObject.CurrentState == GameObject.States.MovingToMagnet || currentObject.CurrentState == GameObject.States.FollowingCompoundObject)
                                {
                                    currentObject.CurrentState = GameObject.States.WithMagnet;
                                    currentObject.Disable();
                                }
                            }
                        }
                    }
                }
            }
            // Returning false tells Farseer to ignore this contact, so the sensor never affects
            // the touching body.
            return false;
        }
        /// <summary>
        /// Updates the magnet
        /// </summary>
        /// <param name="timeDelta"></param>
        public void Update(float timeDelta)
        {
            // While inactive the emitters are neither updated nor relaunched. Draw still shows the
            // magnet sprite.
            if (active)
            {
                for (int i = 0; i < 2; i++)
                {
                    magnetElectric[i].Update(timeDelta);
                    // An emitter in the Nothing state is idle. It is relaunched from
                    // magnetPosition toward target, using 15 and -70 for Right, Up and Down, or 0
                    // and -90 for Left, each paired with 40 or 50.
                    if (magnetElectric[i].CurrentState == MagnetElectric.State.Nothing)
                    {
                        if (direction == Direction.Right || direction == Direction.Up || direction == Direction.Down)
                        {
                            if (i == 0)
                                magnetElectric[i].Used(magnetPosition, target, 15, 40);
                            else
                                magnetElectric[i].Used(magnetPosition, target, -70, 40);
                        }
                        else if (direction == Direction.Left)
                        {
                            if (i == 0)
                                magnetElectric[i].Used(magnetPosition, target, 0, 50);
                            else
                                magnetElectric[i].Used(magnetPosition, target, -90, 50);
                        }
                        // An object already overlapping the sensor rectangle is flagged as arrived
                        // before the emitter starts getting it, since no new sensor contact may
                        // occur for it.
                        if (magnetElectric[i].GameObjectHoldedWithMagnet != null && rectangle.Intersects(magnetElectric[i].GameObjectHoldedWithMagnet.Rectangle))
                            magnetElectric[i].ObjectWillMoveToMagnet.ReachedMagnet = true;
                        magnetElectric[i].StartGettingTheObject();
                    }
                    else
                    {
                        // A busy emitter with nothing held is set back to Nothing, so the next
                        // Update relaunches it. The continue skips the held-object checks below,
                        // which would dereference null.
                        if (magnetElectric[i].GameObjectHoldedWithMagnet == null)
                        {
                            magnetElectric[i].CurrentState = MagnetElectric.State.Nothing;
                            continue;
                        }
                        // Once the held object is moving to the player or following a compound
                        // object, its collision categories are set back to All and the emitter is
                        // told to ignore it.
                        if (magnetElectric[i].GameObjectHoldedWithMagnet.CurrentState == GameObject.States.MovingToPlayer
                            || magnetElectric[i].GameObjectHoldedWithMagnet.CurrentState == GameObject.States.FollowingCompoundObject)
                        {
                            magnetElectric[i].GameObjectHoldedWithMagnet.physicsBody.CollisionCategories = Category.All;
                            magnetElectric[i].IgnoreObjectHoldedWithMe();
                        }
                        else
                        {
                            // An object that collided with something on its way keeps being held,
                            // but it collides with all categories again.
                            if (magnetElectric[i].GameObjectHoldedWithMagnet.CollidedWhileGoingToMagnet)
                            {
                                magnetElectric[i].GameObjectHoldedWithMagnet.physicsBody.CollisionCategories = Category.All;
                            }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Draws the magnet
        /// </summary>
        public void Draw()
        {
            // The beams are drawn only while active. The magnet sprite is drawn in every case.
            if (active)
            {
                for (int i = 0; i < 2; i++)
                {
                    magnetElectric[i].Draw();
                }
            }
            base.Draw();
        }

        /// <summary>
        /// Only raises the flag. DeActivate left both emitters in Nothing, so the next Update
        /// relaunches them.
        /// </summary>
        public void Activate()
        {
            if (active)
                return;
            active = true;
        }

        /// <summary>
        /// A second call while already inactive returns at once. Otherwise each emitter is set to
        /// Nothing, and its held object is released through LeftIt. For a compound object, LeftIt
        /// is called on each of its parts instead.
        /// </summary>
        public void DeActivate()
        {
            if (!active)
                return;
            active = false;
            
            for (int i = 0; i < 2; i++)
            {
                magnetElectric[i].CurrentState = MagnetElectric.State.Nothing;
                //If there is magnet holded with the magnet
                if (magnetElectric[i].GameObjectHoldedWithMagnet != null)
                {
                    if (magnetElectric[i].GameObjectHoldedWithMagnet.IsCompoundObject)
                    {
                        //Set every makes of it to leave
                        for (int j = 0; j < magnetElectric[i].GameObjectHoldedWithMagnet.CompoundObject.objects.Count; j++)
                        {
                            magnetElectric[i].GameObjectHoldedWithMagnet.CompoundObject.objects[j].LeftIt();
                        }
                    }
                    else
                    {
                        magnetElectric[i].GameObjectHoldedWithMagnet.LeftIt();
                    }
                }
            }
        }
    }
}
