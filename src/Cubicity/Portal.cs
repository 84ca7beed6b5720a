/*
 * A portal made of a sensor edge body and a sprite that grows into view once placed. Setting
 * Position activates it, zeroes its size and moves the body out along Normal. Setting Rotation
 * chooses a PortalDirection, which sets Normal, snaps the rotation and builds the trigger
 * rectangle. Update grows the scale to 1 and realigns the body once. Load must run first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using DrateDex;
namespace Cubicity
{
    enum PortalDirection
    { Right, Left, Up, Down};
    class Portal : ITexture
    {
        /// <summary>
        /// Growth per second, so a portal reaches full size in about 0.2 s.
        /// </summary>
        const float scalingSpeed = 5;
        bool active;
        float scale;
        
        private PortalDirection direction = PortalDirection.Left;
        
        Body physicsBody;

        Rectangle rectangle = new Rectangle();

        Vector2 normal;

        public bool Active { get { return active; } }
        /// <summary>
        /// the position in pixles
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set
            {
                position = value;
                // The body offset uses the Normal current at this moment. Update realigns it once
                // scale passes 1.
                physicsBody.Awake = true;
                this.active = true;
                this.scale = 0;
                this.Width = 0;
                this.Height = 0;
                this.physicsBody.SetTransform(ConvertUnits.ToSimUnits(this.position) + this.Normal / 5, this.rotation);
            }
        }
        public float Rotation
        { 
            get { return rotation; }
            set 
            {
                rotation = value;
                // The cast truncates toward zero, so angles from -1° to 1° mean Right, and 179.6°
                // becomes 179, which means Left. Angles outside the four bands keep the old
                // direction.
                int rotate = (int)MathHelper.ToDegrees(rotation);
                if (rotate == 0)
                    PortalDirection =  PortalDirection.Right;
                else if ((rotate <= -179 && rotate >= -181) || (rotate <= 181 && rotate >= 179))
                    PortalDirection =  PortalDirection.Left;
                else if (rotate <= -89 && rotate >= -91)
                    PortalDirection = PortalDirection.Up;
                else if (rotate <= 91 && rotate >= 89)
                    PortalDirection = PortalDirection.Down;
            }
        }

        public Rectangle Rectangle
        {
            get { return rectangle; }
        }

        public PortalDirection PortalDirection
        {
            get { return direction; }
            set
            {
                this.direction = value;
                // The setter also overwrites rotation with the snapped angle. Up and Down swap
                // texture width and height. The rectangle uses the current position and is not
                // rebuilt when Position changes, so set Position before Rotation.
                if (direction == PortalDirection.Right)
                {
                    this.Normal = new Vector2(1, 0);
                    this.rotation = MathHelper.ToRadians(0);
                    this.rectangle = new Rectangle((int)position.X + texture.Width / 2 + 50, (int)position.Y - texture.Height / 2, texture.Width + 150, texture.Height + 50);
                }
                else if (direction == PortalDirection.Left)
                {
                    this.Normal = new Vector2(-1, 0);
                    this.rotation = MathHelper.ToRadians(-180);
                    this.rectangle = new Rectangle((int)position.X - texture.Width / 2 - 100, (int)position.Y - texture.Height / 2, texture.Width + 200, texture.Height + 50);
                }
                else if (direction == PortalDirection.Up)
                {
                    this.rectangle = new Rectangle((int)position.X - texture.Height / 2 + 10, (int)position.Y - texture.Width / 2 - 150, texture.Height - 10, texture.Width + 150);
                    this.Normal = new Vector2(0,1);
                    this.rotation = MathHelper.ToRadians(-90);

                }
                else if (direction == PortalDirection.Down)
                {
                    this.Normal = new Vector2(0, -1);
                    this.rotation = MathHelper.ToRadians(90);
                    this.rectangle = new Rectangle((int)position.X - texture.Height / 2, (int)position.Y - texture.Width / 2, texture.Height + 30, texture.Width + 95);
                }
            }
        }

        public Body BodyIamOn { get; set; }

        public Vector2 Normal
        {
            get { return this.normal; }
            set 
            {
                // Only the first matching component is snapped, so (0.95, 0.3) becomes (1, 0.3).
                if(value.X > 0.9f)
                    value.X = 1;
                else if(value.X < -0.9f)
                    value.X = -1;
                else if(value.Y < -0.9f)
                    value.Y = -1;
                else if(value.Y > 0.9f)
                    value.Y = 1;
                this.normal = value;
            }
        }

        public Body PhysicsBody { get { return physicsBody; } }

        public int textureWidth { get { return this.texture.Width; } }
        public int textureHeight { get { return this.texture.Height; } }

        public Portal(SpriteBatch spriteBatch,ContentManager contentManager) : base(spriteBatch,contentManager)
        {
        }

        public void Load(World world, int portalNumber)
        {
            // Names count from 1, so portal 0 loads "Textures\\portal1".
            this.Load("Textures\\portal" + (portalNumber + 1));
            this.origin = new Vector2(this.texture.Width / 2, this.texture.Height / 2);
            Vector2 vertices = new Vector2(0, ConvertUnits.ToSimUnits(this.texture.Height) / 2);
            this.physicsBody = BodyFactory.CreateEdge(world, -vertices, vertices);
            this.physicsBody.BodyType = BodyType.Dynamic;
            this.physicsBody.IsSensor = true;
            this.physicsBody.IgnoreGravity = true;
            this.physicsBody.Awake = false;
            this.physicsBody.FixedRotation = true;
        }

        public void Deactivate()
        {
            this.active = false;
            // Scale is kept, so the sprite stops growing but keeps its last size.
            physicsBody.SetTransform(new Vector2(0), 0);
        }

        public void Update(float timeDelta)
        {
            if (active)
                if (scale < 1)
                    scale += timeDelta * scalingSpeed;
            Width = (int)(15 * scale);
            Height = (int)(texture.Height * scale);
            // Runs when scale first passes 1. Clamping then stops it from running until the next
            // placement. For Up and Down the offset is subtracted.
            if (scale > 1)
            {
                if (normal.Y != 0)
                    this.physicsBody.SetTransform(ConvertUnits.ToSimUnits(position) - this.Normal / 5, this.rotation);
                else
                    this.physicsBody.SetTransform(ConvertUnits.ToSimUnits(position) + this.Normal / 5, this.rotation);
                scale = 1;
            }
        }

        /// <summary>
        /// to determine the top layer
        /// </summary>
        /// <param name="layer"></param>
        public void Draw(float layer)
        {
            this.layer = layer;
            if (active)
                Draw();
        }

    }
}
