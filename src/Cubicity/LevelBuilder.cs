/*
 * Builds and draws static level geometry. Each Add method turns pixel extents into a whole number
 * of texture tiles, creates a static Farseer rectangle body of that tiled size in the shared
 * World, stores tile data on a Dynamic* record and appends the record to one of four lists.
 * LoadContent has to run before any Add call, because it stores the World and ATexture and loads
 * the textures and the electric animation whose Width and Height the Add methods divide by. Draw
 * walks the four lists and sends the stored or recomputed tile positions to ATexture. Update only
 * advances the one shared electric animation, and Clear removes every created body from the World
 * and empties the lists so the same instance can build the next level.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using FarseerPhysics.Factories;
using DrateDex;

namespace Cubicity
{
    /// <summary>
    /// Keeps one list per kind of piece. Entries are added only by the Add methods and removed only
    /// through Clear, or by callers through the list getters.
    /// </summary>
    class LevelBuilder
    {
        /// <summary>
        /// Layer value passed last to aTexture.Draw for plain and slope pieces. Horizontal plain
        /// pieces add 0.0001 to it and slope joints add 0.001, so those parts do not share the
        /// exact value of the pieces drawn with it.
        /// </summary>
        float layer = 0.26f;
        /// <summary>
        /// Shared by every tile of both the resetting grids and the reflecting grids.
        /// </summary>
        float resettingLayer = 0.35f;
        /// <summary>
        /// Assigned to electric.Layer in LoadContent. The sparks take their layer from the
        /// animation, not from a Draw argument.
        /// </summary>
        float electricLayer = 0.41f;

        /// <summary>
        /// Set in LoadContent. Every Add method creates its body in this World, and Clear removes
        /// the bodies from it.
        /// </summary>
        World world;

        /// <summary>
        /// Points to the instance whose LoadContent ran last, and stays null until LoadContent has
        /// run once.
        /// </summary>
        public static LevelBuilder Me;

        List<DynamicObstacle> obstacles = new List<DynamicObstacle>();
        /// <summary>
        /// Has no public getter, unlike the other three lists, so slopes are read here only by Draw
        /// and Clear.
        /// </summary>
        List<DynamicSlope> slopes = new List<DynamicSlope>();
        List<DynamicResettingObstacle> resettingObstacles = new List<DynamicResettingObstacle>();
        List<DynamicReflectingObstacle> reflectingObstacles = new List<DynamicReflectingObstacle>();

        /// <summary>
        /// Pixel distance added along the slope direction when placing slope mid pieces. The end
        /// joint uses it times 2.5, which is -50, pulling the joint back over the last mid piece.
        /// </summary>
        int offsetFromJoint = -20;

        /// <summary>
        /// These textures are read for their Width and Height in the Add methods, so any Add call
        /// before LoadContent would dereference a null texture.
        /// </summary>
        Texture2D world1ObstacleStart;
        Texture2D world1ObstacleEnd;
        Texture2D world1ObstacleMid;
        Texture2D world1ObstacleJoint;

        Texture2D world1ObstacleVerticalStart;
        Texture2D world1ObstacleVerticalMid;
        Texture2D world1ObstacleVerticalEnd;

        Texture2D world1ResettingObstacleMid;
        Texture2D world1ResettingObstacleEdge;
        Texture2D world1ResettingObstacleCorner;

        Texture2D world2ReflectingObstacleMid;
        Texture2D world2ReflectingObstacleCorner;
        Texture2D world2ReflectingObstacleEdge;

        /// <summary>
        /// A single Animation is shared by all resetting obstacles. Draw moves and rotates it
        /// before each spark, so every spark shows the same frame, and Update advances that frame
        /// once for all of them.
        /// </summary>
        Animation electric;
        ATexture aTexture;

        /// <summary>
        /// Returns the live list rather than a copy. Changes made by a caller affect what Draw
        /// renders and which bodies Clear removes.
        /// </summary>
        public List<DynamicResettingObstacle> ResettingObstacles 
        {
            get { return resettingObstacles; }
        }

        /// <summary>
        /// Live list, same as ResettingObstacles.
        /// </summary>
        public List<DynamicReflectingObstacle> ReflectingObstacles
        {
            get { return reflectingObstacles; }
        }

        /// <summary>
        /// Live list. It holds both horizontal and vertical plain obstacles, which differ only by
        /// their Horizontal flag.
        /// </summary>
        public List<DynamicObstacle> Obstacles
        {
            get { return obstacles; }
        }

        /// <summary>
        /// Must run once before any Add, Draw or Update call. It records this instance in Me, keeps
        /// the World for body creation and keeps the ATexture for all later drawing.
        /// </summary>
        public void LoadContent(World world, ATexture aTexture)
        {
            Me = this;
            this.world = world;

            // All paths are relative content names handed to aTexture.Load.
            world1ObstacleStart = aTexture.Load("Textures\\levels\\world1ObstacleStart");
            world1ObstacleEnd = aTexture.Load("Textures\\levels\\world1ObstacleEnd");
            world1ObstacleMid = aTexture.Load("Textures\\levels\\world1ObstacleMid");
            world1ObstacleJoint = aTexture.Load("Textures\\levels\\world1ObstacleJoint");

            world1ObstacleVerticalStart = aTexture.Load("Textures\\levels\\vert_top");
            world1ObstacleVerticalEnd = aTexture.Load("Textures\\levels\\vert_bottom");
            world1ObstacleVerticalMid = aTexture.Load("Textures\\levels\\vert_mid");

            world1ResettingObstacleMid = aTexture.Load("Textures\\levels\\obstacles\\middle3");
            world1ResettingObstacleEdge = aTexture.Load("Textures\\levels\\obstacles\\edge3");
            world1ResettingObstacleCorner = aTexture.Load("Textures\\levels\\obstacles\\corner3");

            world2ReflectingObstacleMid = aTexture.Load("Textures\\levels\\obstacles\\reflect s");
            world2ReflectingObstacleEdge = aTexture.Load("Textures\\levels\\obstacles\\reflectrims");
            world2ReflectingObstacleCorner = aTexture.Load("Textures\\levels\\obstacles\\reflectrimc");

            electric = new Animation();
            electric.Load("Textures\\levels\\obstacles\\electric_000", 4, aTexture);
            this.aTexture = aTexture;

            // The layer is set after Load, so whatever Load leaves in Layer is replaced.
            electric.Layer = electricLayer;
            electric.Delay = 0.085f;
        }

        /// <summary>
        /// Builds a flat platform from a start piece, whole mid pieces and an end piece. Example
        /// with a mid width of 32, start and end widths of 16, xStart 100 and xEnd 200: length 100
        /// gives 3 mid pieces, realLength 16+96+16 = 128, and a body centre x of 100 + (96+16)/2 =
        /// 156.
        /// </summary>
        public void AddObstacle(int y, int xStart, int xEnd)
        {
            DynamicObstacle obstacle = new DynamicObstacle();
            obstacle.Y = y;
            obstacle.XStart = xStart;
            obstacle.XEnd = xEnd;

            int lenght = xEnd - xStart;
            // Integer division drops the remainder: in the example, the last 4 of the 100 pixels
            // get no piece. A span shorter than one mid piece gives 0 mid pieces, and the platform
            // is just the start and the end.
            obstacle.MiddleParts = lenght / world1ObstacleMid.Width;

            // Uses the tiled width, not xEnd - xStart, so the collision body matches the drawn
            // pieces rather than the requested span.
            int realLength = world1ObstacleStart.Width + obstacle.MiddleParts * world1ObstacleMid.Width + world1ObstacleEnd.Width;

            //create body and position it
            obstacle.Body = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(realLength), ConvertUnits.ToSimUnits(world1ObstacleMid.Height - 10), 1f);
            // Body height is the mid texture height minus 10. The centre x is offset from xStart
            // by half of the mid-plus-end width, and y is used unchanged as the centre line.
            obstacle.Body.Position = ConvertUnits.ToSimUnits(new Vector2(xStart + (obstacle.MiddleParts * world1ObstacleMid.Width + world1ObstacleEnd.Width) / 2f, y));
            obstacle.Body.BodyType = FarseerPhysics.Dynamics.BodyType.Static;

            //add texture positions

            //start position
            obstacle.Positions.Add(new Vector2(xStart + 2, y));

            //middle parts
            for (int i = 0; i < obstacle.MiddleParts; i++)
            {
                obstacle.Positions.Add(new Vector2(xStart + i * world1ObstacleMid.Width + world1ObstacleStart.Width, y));
            }

            //end position
            obstacle.Positions.Add(new Vector2(xStart + obstacle.MiddleParts * world1ObstacleMid.Width + world1ObstacleEnd.Width, y));

            //add created obstacle to list
            obstacles.Add(obstacle);
        }

        /// <summary>
        /// Builds a vertical wall in the same DynamicObstacle type. It stores no Positions, so only
        /// Draw's non-horizontal branch can render it.
        /// </summary>
        public void AddObstacleVertically(int x, int yStart, int yEnd)
        {
            DynamicObstacle obstacle = new DynamicObstacle();
            // The horizontal fields are reused with swapped meaning: Y holds the x coordinate, and
            // XStart and XEnd hold yStart and yEnd. Draw's vertical branch reads them back in that
            // same sense.
            obstacle.Y = x;
            obstacle.XStart = yStart;
            obstacle.XEnd = yEnd;

            int lenght = yEnd - yStart;
            // The span is divided by the vertical mid texture's Width, not its Height. That same
            // Width also sets the body centre offset here and the draw spacing in Draw.
            obstacle.MiddleParts = lenght / world1ObstacleVerticalMid.Width;

            // realLength sums texture Heights and is used only for the body height.
            int realLength = world1ObstacleVerticalStart.Height + obstacle.MiddleParts * world1ObstacleVerticalMid.Height + world1ObstacleVerticalEnd.Height;

            //create body and position it
            obstacle.Body = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(world1ObstacleVerticalMid.Width - 15), ConvertUnits.ToSimUnits(realLength - 20), 1f);
            // x is used directly as the centre. The centre y starts 5 pixels below yStart and
            // moves down by half of the mid-plus-end span.
            obstacle.Body.Position = ConvertUnits.ToSimUnits(new Vector2(x, yStart + 5 + (obstacle.MiddleParts * world1ObstacleVerticalMid.Width + world1ObstacleVerticalEnd.Width) / 2f));
            obstacle.Body.BodyType = FarseerPhysics.Dynamics.BodyType.Static;
            // Draw sends any obstacle whose Horizontal is not true to the vertical branch, so this
            // flag decides how the record is interpreted.
            obstacle.Horizontal = false;

            //add created obstacle to list
            obstacles.Add(obstacle);
        }

        /// <summary>
        /// Builds a rotated platform from a joint, mid pieces and a second joint. The body, like
        /// the drawing, runs from (xStart, y) along the direction that RotationClass.RotToVector
        /// gives for the rotation. xEnd only sets the piece count and is not used as an end point.
        /// </summary>
        public void AddSlope(int y, int xStart, int xEnd, float rotation)
        {
            DynamicSlope slope = new DynamicSlope();
            slope.Y = y;
            slope.XStart = xStart;
            slope.XEnd = xEnd;
            slope.rotation = rotation;

            int lenght = xEnd - xStart;
            slope.MiddleParts = lenght / world1ObstacleMid.Width;

            // Counts a single joint width on top of the mid pieces, although Draw places two
            // joints.
            int realLength = slope.MiddleParts * world1ObstacleMid.Width + world1ObstacleJoint.Width;

            //create body and position it
            slope.Body = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(realLength), ConvertUnits.ToSimUnits(world1ObstacleMid.Height), 1f);
            // The centre lies half the mid-piece length from (xStart, y), scaled by each component
            // of RotToVector(rotation). With 4 mid pieces of width 32, that is 64 times the
            // vector, added to the start point.
            slope.Body.Position = ConvertUnits.ToSimUnits(new Vector2(xStart + RotationClass.RotToVector(rotation).X * ((slope.MiddleParts * world1ObstacleMid.Width) / 2f), y + RotationClass.RotToVector(rotation).Y * ((slope.MiddleParts * world1ObstacleMid.Width) / 2f)));
            // The same rotation is stored on the record, so Draw can rotate the textures to match
            // the body.
            slope.Body.Rotation = rotation;
            slope.Body.BodyType = FarseerPhysics.Dynamics.BodyType.Static;

            //add created obstacle to list
            slopes.Add(slope);
        }

        /// <summary>
        /// Builds a rectangular grid of tiles with a ring of electric sparks around it. The tile
        /// width divides the x span and the tile height divides the y span, and each remainder is
        /// dropped.
        /// </summary>
        public void AddResettingObstacle(int yStart, int yEnd, int xStart, int xEnd)
        {
            DynamicResettingObstacle resettingObstacle = new DynamicResettingObstacle();
            resettingObstacle.Y = yStart;
            resettingObstacle.YEnd = yEnd;
            resettingObstacle.XStart = xStart;
            resettingObstacle.XEnd = xEnd;

            int lenghtX = xEnd - xStart;
            int lenghtY = yEnd - yStart;
            // RowNumber counts tiles along x and ColumnNumber counts tiles along y. Example with
            // 64-pixel tiles: x 100 to 356 and y 50 to 242 give 4 and 3.
            resettingObstacle.RowNumber = lenghtX / world1ResettingObstacleMid.Width;
            resettingObstacle.ColumnNumber = lenghtY / world1ResettingObstacleMid.Height;

            // MiddleParts ends up as the total tile count, 4 × 3 = 12 in the example, border tiles
            // included.
            resettingObstacle.MiddleParts = lenghtX / world1ResettingObstacleMid.Width;
            resettingObstacle.MiddleParts *= (lenghtY / world1ResettingObstacleMid.Height);

            int realLengthX = resettingObstacle.RowNumber * world1ResettingObstacleMid.Width;

            //create body and position it
            resettingObstacle.Body = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(realLengthX), ConvertUnits.ToSimUnits(world1ResettingObstacleMid.Height * resettingObstacle.ColumnNumber), 1f);
            // Tiles are drawn centred on their positions, so the first tile centre sits at
            // (xStart, yStart). The body centre is the midpoint between the first and last tile
            // centres: in the example, x = 100 + 3*64/2 = 196 and y = 50 + 2*64/2 = 114.
            resettingObstacle.Body.Position = ConvertUnits.ToSimUnits(new Vector2(xStart + ((resettingObstacle.RowNumber - 1) * world1ResettingObstacleMid.Width) / 2f, yStart + ((resettingObstacle.ColumnNumber - 1) * world1ResettingObstacleMid.Height) / 2f));
            resettingObstacle.Body.BodyType = FarseerPhysics.Dynamics.BodyType.Static;

            //add texture positions

            for (int i = 0; i < resettingObstacle.RowNumber; i++)
            {
                for (int j = 0; j < resettingObstacle.ColumnNumber; j++)
                {
                    resettingObstacle.Positions.Add(new Vector2(xStart + i * world1ResettingObstacleMid.Width, yStart + j * world1ResettingObstacleMid.Height));
                }
            }

            //positions and rotation of electric
            resettingObstacle.AnimationNumber = lenghtX / electric.Width * 2;
            resettingObstacle.AnimationNumber += lenghtY / electric.Width * 2;

            // Top border: RowNumber - 1 sparks placed one tile height above yStart plus 10,
            // unrotated. Each step adds one tile width plus 2 pixels, so the x values run 90, 156,
            // 222 in the example.
            for (int i = 0; i < resettingObstacle.RowNumber - 1; i++)
            {
                resettingObstacle.AnimationPositions.Add(new Vector2(xStart + i * world1ResettingObstacleMid.Width - 10 + i * 2, yStart - world1ResettingObstacleMid.Height + 10));
                // AnimationRotations is appended in step with AnimationPositions, so both lists
                // stay the same length and Draw can index them together.
                resettingObstacle.AnimationRotations.Add(0);
            }

            // Bottom border: the same count, placed just below the last tile row and rotated half
            // a turn. They start 40 pixels to the right of xStart instead of 10 to the left.
            for (int i = 0; i < resettingObstacle.RowNumber - 1; i++)
            {
                resettingObstacle.AnimationPositions.Add(new Vector2(xStart + i * 2 + i * world1ResettingObstacleMid.Width + 40, yStart + resettingObstacle.ColumnNumber * world1ResettingObstacleMid.Height - 5));
                resettingObstacle.AnimationRotations.Add((float)Math.PI);
            }

            // Left border: ColumnNumber - 1 sparks one tile width left of xStart, rotated a
            // quarter turn back. They step down by tile width plus 2, using the Width even for the
            // y step. The four loops together add 2*(RowNumber-1) + 2*(ColumnNumber-1) sparks,
            // which is 10 in the example.
            for (int i = 0; i < resettingObstacle.ColumnNumber - 1; i++)
            {
                resettingObstacle.AnimationPositions.Add(new Vector2(xStart - world1ResettingObstacleMid.Width + 5, yStart + i * 2 + i * world1ResettingObstacleMid.Width + 40));
                resettingObstacle.AnimationRotations.Add(-MathHelper.PiOver2);
            }

            // Right border: the same count just right of the last tile column, rotated a quarter
            // turn forward, starting 10 pixels above yStart.
            for (int i = 0; i < resettingObstacle.ColumnNumber - 1; i++)
            {
                resettingObstacle.AnimationPositions.Add(new Vector2(xStart + resettingObstacle.RowNumber * world1ResettingObstacleMid.Width - 5, yStart + i * 2 + i * world1ResettingObstacleMid.Width - 10));
                resettingObstacle.AnimationRotations.Add(MathHelper.PiOver2);
            }

            resettingObstacles.Add(resettingObstacle);
        }

        /// <summary>
        /// Builds the same tile grid and body as AddResettingObstacle, using the reflecting
        /// textures and no sparks. The same worked numbers and the same x-major Positions order
        /// apply.
        /// </summary>
        public void AddReflectingObstacle(int yStart, int yEnd, int xStart, int xEnd)
        {
            DynamicReflectingObstacle reflectObstacle = new DynamicReflectingObstacle();
            reflectObstacle.Y = yStart;
            reflectObstacle.YEnd = yEnd;
            reflectObstacle.XStart = xStart;
            reflectObstacle.XEnd = xEnd;

            int lenghtX = xEnd - xStart;
            int lenghtY = yEnd - yStart;
            reflectObstacle.RowNumber = lenghtX / world2ReflectingObstacleMid.Width;
            reflectObstacle.ColumnNumber = lenghtY / world2ReflectingObstacleMid.Height;

            reflectObstacle.MiddleParts = lenghtX / world2ReflectingObstacleMid.Width;
            reflectObstacle.MiddleParts *= (lenghtY / world2ReflectingObstacleMid.Height);

            int realLengthX = reflectObstacle.RowNumber * world2ReflectingObstacleMid.Width;

            //create body and position it
            reflectObstacle.Body = BodyFactory.CreateRectangle(world, ConvertUnits.ToSimUnits(realLengthX), ConvertUnits.ToSimUnits(world2ReflectingObstacleMid.Height * reflectObstacle.ColumnNumber), 1f);
            reflectObstacle.Body.Position = ConvertUnits.ToSimUnits(new Vector2(xStart + ((reflectObstacle.RowNumber - 1) * world2ReflectingObstacleMid.Width) / 2f, yStart + ((reflectObstacle.ColumnNumber - 1) * world2ReflectingObstacleMid.Height) / 2f));
            reflectObstacle.Body.BodyType = FarseerPhysics.Dynamics.BodyType.Static;

            //add texture positions

            for (int i = 0; i < reflectObstacle.RowNumber; i++)
            {
                for (int j = 0; j < reflectObstacle.ColumnNumber; j++)
                {
                    reflectObstacle.Positions.Add(new Vector2(xStart + i * world2ReflectingObstacleMid.Width, yStart + j * world2ReflectingObstacleMid.Height));
                }
            }

            //add created obstacle to list
            reflectingObstacles.Add(reflectObstacle);
        }

        /// <summary>
        /// Each body is removed from the World before its list is emptied, because only the list
        /// still refers to it. Emptying a list alone would leave its bodies colliding in the World
        /// with nothing drawn for them.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < obstacles.Count; i++)
            {
                world.RemoveBody(obstacles[i].Body);
            }
            obstacles.Clear();

            for (int i = 0; i < slopes.Count; i++)
            {
                world.RemoveBody(slopes[i].Body);
            }
            slopes.Clear();

            for (int i = 0; i < resettingObstacles.Count; i++)
            {
                world.RemoveBody(resettingObstacles[i].Body);
            }
            resettingObstacles.Clear();

            for (int i = 0; i < reflectingObstacles.Count; i++)
            {
                world.RemoveBody(reflectingObstacles[i].Body);
            }
            reflectingObstacles.Clear();
        }

        /// <summary>
        /// A single call per frame advances the one shared electric animation for every resetting
        /// obstacle.
        /// </summary>
        public void Update(float timeDelta)
        {
            electric.Update(timeDelta);
        }

        /// <summary>
        /// Draws the pieces in list order: plain obstacles, slopes, resetting grids with their
        /// sparks, and then reflecting grids. Horizontal obstacles use their stored Positions,
        /// while vertical ones and slopes recompute their positions from the record fields.
        /// </summary>
        public void Draw()
        {
            for (int i = 0; i < obstacles.Count; i++)
            {
                // Horizontal pieces are read from Positions by the fixed layout set in
                // AddObstacle: the first entry, then entries 1 to MiddleParts, then the last
                // entry.
                if (obstacles[i].Horizontal == true)
                {
                    //draw start
                    aTexture.Draw(world1ObstacleStart, obstacles[i].Positions[0].X, obstacles[i].Positions[0].Y, Color.White, OriginStates.Middle, 0, 1, layer + 0.0001f);

                    //middle parts
                    for (int j = 1; j < obstacles[i].MiddleParts + 1; j++)
                    {
                        aTexture.Draw(world1ObstacleMid, obstacles[i].Positions[j].X, obstacles[i].Positions[j].Y, Color.White, OriginStates.Middle, 0, 1, layer + 0.0001f);
                    }

                    //end
                    aTexture.Draw(world1ObstacleEnd, obstacles[i].Positions[obstacles[i].Positions.Count - 1].X, obstacles[i].Positions[obstacles[i].Positions.Count - 1].Y, Color.White, OriginStates.Middle, 0, 1, layer + 0.0001f);
                }
                else
                {
                    //draw start
                    aTexture.Draw(world1ObstacleVerticalStart, obstacles[i].Y, obstacles[i].XStart + 2, Color.White, OriginStates.Middle, 0, 1, layer);

                    //middle parts
                    for (int j = 0; j < obstacles[i].MiddleParts; j++)
                    {
                        aTexture.Draw(world1ObstacleVerticalMid, obstacles[i].Y, obstacles[i].XStart + j * world1ObstacleVerticalMid.Width + world1ObstacleVerticalStart.Width, Color.White, OriginStates.Middle, 0, 1, layer);
                    }

                    //end
                    aTexture.Draw(world1ObstacleVerticalEnd, obstacles[i].Y, obstacles[i].XStart + obstacles[i].MiddleParts * world1ObstacleVerticalMid.Width + world1ObstacleVerticalEnd.Width, Color.White, OriginStates.Middle, 0, 1, layer);
                }
            }

            // Each piece is placed at a distance from (XStart, Y) along RotToVector(rotation). For
            // mid piece j, the distance is j * mid width + joint width - 20. For the end joint, it
            // is MiddleParts * mid width + joint width - 50.
            for (int i = 0; i < slopes.Count; i++)
            {
                //draw start
                aTexture.Draw(world1ObstacleJoint, slopes[i].XStart, slopes[i].Y, Color.White, OriginStates.Middle, slopes[i].rotation, 1, layer + 0.001f);

                //middle parts
                for (int j = 0; j < slopes[i].MiddleParts; j++)
                {
                    aTexture.Draw(world1ObstacleMid, slopes[i].XStart + RotationClass.RotToVector(slopes[i].rotation).X * (j * world1ObstacleMid.Width + world1ObstacleJoint.Width + offsetFromJoint), slopes[i].Y + RotationClass.RotToVector(slopes[i].rotation).Y * (j * world1ObstacleMid.Width + world1ObstacleJoint.Width + offsetFromJoint), Color.White, OriginStates.Middle, slopes[i].rotation, 1, layer);
                }

                //end
                aTexture.Draw(world1ObstacleJoint, slopes[i].XStart + RotationClass.RotToVector(slopes[i].rotation).X * (slopes[i].MiddleParts * world1ObstacleMid.Width + world1ObstacleJoint.Width + offsetFromJoint * 2.5f), slopes[i].Y + RotationClass.RotToVector(slopes[i].rotation).Y * (slopes[i].MiddleParts * world1ObstacleMid.Width + world1ObstacleJoint.Width + offsetFromJoint * 2.5f), Color.White, OriginStates.Middle, slopes[i].rotation, 1, layer + 0.001f);
            }

            // For each grid, the sparks are drawn first and then the tiles.
            for (int i = 0; i < resettingObstacles.Count; i++)
            {
                for (int k = 0; k < resettingObstacles[i].AnimationPositions.Count; k++)
                {
                    // Position and Rotation must be set immediately before each electric.Draw
                    // call, because the animation object is shared and keeps only the last values.
                    electric.Position = resettingObstacles[i].AnimationPositions[k];
                    electric.Rotation = resettingObstacles[i].AnimationRotations[k];
                    electric.Draw();
                }

                //draw resetting objects
                for (int j = 0; j < resettingObstacles[i].RowNumber; j++)
                {
                    for (int k = 0; k < resettingObstacles[i].ColumnNumber; k++)
                    {
                        #region different texture drawing
                        // The branch order decides shared tiles: any tile with j equal to 0 is
                        // handled here first. With a single tile along x, every tile falls into
                        // this branch.
                        if (j == 0)//first row
                        {
                            if (k == 0)//top left corner
                            {
                                aTexture.Draw(world1ResettingObstacleCorner, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].X, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, 0, 1, resettingLayer);
                            }
                            else if (k == resettingObstacles[i].ColumnNumber - 1)//top rigt corner
                            {
                                aTexture.Draw(world1ResettingObstacleCorner, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].X, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, -MathHelper.PiOver2, 1, resettingLayer);
                            }
                            else//top edge
                            {
                                aTexture.Draw(world1ResettingObstacleEdge, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].X, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, -MathHelper.PiOver2, 1, resettingLayer);
                            }
                        }
                        else if (k == 0)//left collumn
                        {
                            if (j == resettingObstacles[i].RowNumber - 1)//bottom left corner
                            {
                                aTexture.Draw(world1ResettingObstacleCorner, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].X, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, MathHelper.PiOver2, 1, resettingLayer);
                            }
                            else//left edge
                            {
                                aTexture.Draw(world1ResettingObstacleEdge, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].X, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, 0, 1, resettingLayer);
                            }
                        }
                        else if (k == resettingObstacles[i].ColumnNumber - 1)//right collumn
                        {
                            if (j == resettingObstacles[i].RowNumber - 1)//bootom right corner
                            {
                                aTexture.Draw(world1ResettingObstacleCorner, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].X, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, MathHelper.Pi, 1, resettingLayer);
                            }
                            else//right edge
                            {
                                aTexture.Draw(world1ResettingObstacleEdge, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].X, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, MathHelper.Pi, 1, resettingLayer);
                            }
                        }
                        else if (j == resettingObstacles[i].RowNumber - 1)//bottom edge
                        {
                            aTexture.Draw(world1ResettingObstacleEdge, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].X, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, MathHelper.PiOver2, 1, resettingLayer);
                        }
                        else//middle
                        {
                            aTexture.Draw(world1ResettingObstacleMid, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].X, resettingObstacles[i].Positions[j * resettingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, 0, 1, resettingLayer);
                        }
                        #endregion
                    }
                }
            }

            // Uses the same border classification and rotations as the resetting grids, with the
            // reflecting textures. It also draws at resettingLayer and has no sparks.
            for (int i = 0; i < reflectingObstacles.Count; i++)
            {
                //draw reflecting objects
                for (int j = 0; j < reflectingObstacles[i].RowNumber; j++)
                {
                    for (int k = 0; k < reflectingObstacles[i].ColumnNumber; k++)
                    {
                        #region different texture drawing
                        if (j == 0)//first row
                        {
                            if (k == 0)//top left corner
                            {
                                aTexture.Draw(world2ReflectingObstacleCorner, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].X, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, 0, 1, resettingLayer);
                            }
                            else if (k == reflectingObstacles[i].ColumnNumber - 1)//top rigt corner
                            {
                                aTexture.Draw(world2ReflectingObstacleCorner, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].X, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, -MathHelper.PiOver2, 1, resettingLayer);
                            }
                            else//top edge
                            {
                                aTexture.Draw(world2ReflectingObstacleEdge, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].X, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, -MathHelper.PiOver2, 1, resettingLayer);
                            }
                        }
                        else if (k == 0)//left collumn
                        {
                            if (j == reflectingObstacles[i].RowNumber - 1)//bottom left corner
                            {
                                aTexture.Draw(world2ReflectingObstacleCorner, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].X, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, MathHelper.PiOver2, 1, resettingLayer);
                            }
                            else//left edge
                            {
                                aTexture.Draw(world2ReflectingObstacleEdge, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].X, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, 0, 1, resettingLayer);
                            }
                        }
                        else if (k == reflectingObstacles[i].ColumnNumber - 1)//right collumn
                        {
                            if (j == reflectingObstacles[i].RowNumber - 1)//bootom right corner
                            {
                                aTexture.Draw(world2ReflectingObstacleCorner, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].X, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, MathHelper.Pi, 1, resettingLayer);
                            }
                            else//right edge
                            {
                                aTexture.Draw(world2ReflectingObstacleEdge, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].X, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, MathHelper.Pi, 1, resettingLayer);
                            }
                        }
                        else if (j == reflectingObstacles[i].RowNumber - 1)//bottom edge
                        {
                            aTexture.Draw(world2ReflectingObstacleEdge, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].X, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, MathHelper.PiOver2, 1, resettingLayer);
                        }
                        else//middle
                        {
                            aTexture.Draw(world2ReflectingObstacleMid, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].X, reflectingObstacles[i].Positions[j * reflectingObstacles[i].ColumnNumber + k].Y, Color.White, OriginStates.Middle, 0, 1, resettingLayer);
                        }
                        #endregion
                    }
                }
            }
        }
    }
}
