/*
 * Creates, updates and draws the level's physics objects (cubes, force cubes, sticks, triangles,
 * weapon shapes, bombs and collectibles) and merges groups of them into compound objects. Load
 * must run before any Add method, because the Add methods take their textures, sounds and
 * animations from the lists Load fills. Each Add method builds a Farseer body and points its
 * UserData back at the object. It also subscribes the object to the attraction callback and the
 * player event, and records it in the shared objects list plus one typed list. Update then
 * advances the objects, resolves exploded bombs, collected items, portal transit and achievements,
 * and Draw uses the stencil flags to choose which objects to render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DrateDex;
using FarseerPhysics;
using FarseerPhysics.Collision;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
namespace Cubicity
{
    /// <summary>
    /// Most Add methods give each new object its own drawing depth from the static objectsLayer
    /// counter, so later objects stack above earlier ones; Clear resets that counter.
    /// </summary>
    class ObjectsManager
    {
        const int texturesCount = 1;
        /// <summary>
        /// Holds plain cubes, including end cubes, and members returned by a dissolved compound;
        /// members are taken out again whenever a new compound is built.
        /// </summary>
        List<Cube> cubes = new List<Cube>(15);
        List<Cube> forceCubes = new List<Cube>(5);
        List<Stick> sticks = new List<Stick>(1);
        List<Triangle> triangles = new List<Triangle>(1);
        List<CompoundObject> compoundObjects = new List<CompoundObject>(10);
        /// <summary>
        /// Weapon shapes are kept here as well as in objects; Clear does not empty this list.
        /// </summary>
        List<WeaponObject> weaponObjects = new List<WeaponObject>();
        Animation bombAnimation;
        Texture2D forceCubeCircleTex;
        /// <summary>
        /// Looping glow drawn over every object whose IsMagnet flag is set; the single instance is
        /// moved to each magnet in turn while drawing.
        /// </summary>
        Animation boxGlow;
        const float cubeWidth = 0.79f;
        const float cubeHeight = 0.79f;
        const float cubeDensity = 2f;
        const float cubeMass = 1f;
        const float cubeFriction = 0.1f;
        const float bombMass = 0.1f;
        const float trianglesMass = 5f;


        /// <summary>
        /// Each read advances the static counter by 0.0001 before returning it, so two reads never
        /// give the same layer; the Add methods bypass this and step the field directly by 0.001.
        /// </summary>
        public static float ObjectsLayer
        {
            get
            {
                objectsLayer += 0.0001f;
                return objectsLayer;
            }
        }
        List<Texture2D> cubeTextures = new List<Texture2D>(5);
        List<Texture2D> stickTextures = new List<Texture2D>(1);
        List<Texture2D> triangleTextures = new List<Texture2D>(1);
        List<Texture2D> weaponTextures = new List<Texture2D>(3);
        List<SoundEffect> hittingEffects = new List<SoundEffect>();
        List<Texture2D> logos = new List<Texture2D>();
        SoundEffect bombSoundEffect;
        /// <summary>
        /// Handlers subscribed through ObjectWithPlayer are combined here, and every Add method
        /// copies the current combination onto the new object. Delegates are immutable, so a
        /// handler added later reaches only objects created after it.
        /// </summary>
        GameObject.WithPlayer objectWithPlayer;
        public event GameObject.WithPlayer ObjectWithPlayer
        {
            add { objectWithPlayer += value; }
            remove { objectWithPlayer -= value; }
        }
        const float stickWidth = 3.19f;
        const float stickHeight = 0.15f;
        const float stickDensity = 1f;
        const float stickFriction = 0.25f;
        const float stickMass = 2f;
        public List<GameObject> Objects
        {
            get { return objects; }
        }
        List<GameObject> objects = new List<GameObject>(20);
        List<Bomb> bombs = new List<Bomb>(3);
        List<Collectible> collectibles = new List<Collectible>(2);
        /// <summary>
        /// Fixed pool of three explosion animations, filled in Load; an exploding bomb takes the
        /// first inactive one, so a fourth simultaneous explosion is not shown.
        /// </summary>
        List<Animation> explosions = new List<Animation>(3);
        PortalsManager portalsManager;

        /// <summary>
        /// Force numerator for AttractObjectsToObject: the pull is attractingSpeed divided by
        /// distance, so it weakens as objects are further apart.
        /// </summary>
        const float attractingSpeed = 2000;
        const float minAttractingDistance = 100;
        const float maxAttractingDistance = 800;
        /// <summary>
        /// Offset added to every force cube's circle size, oscillating between growth and shrinkage
        /// so the circle pulses.
        /// </summary>
        float forceBuzzSize = 0f;
        /// <summary>
        /// Growth rate of forceBuzzSize per second; Update flips its sign every
        /// forceCubeAnimationDelay seconds.
        /// </summary>
        float buzzSizeIncreament = 100f;
        const float forceCubeAnimationDelay = 0.5f;
        float forceCubeAnimationTimer = 0f;
        public static float CubeMass
        {
            get { return cubeMass; }
        }
        public static float TriangleMass
        {
            get { return trianglesMass; }
        }
        public static float StickMass
        {
            get { return stickMass; }
        }
        World world;
        ATexture aTexture;
        Cube endCube;
        public Cube EndCube
        {
            get { return endCube; }
        }
        /// <summary>
        /// Hit sound instances still in use; Update disposes and removes them once their state is
        /// Stopped.
        /// </summary>
        List<SoundEffectInstance> hitInsts = new List<SoundEffectInstance>();
        AText aText;
        /// <summary>
        /// Recomputed at the start of every Update: true when at least one object is in the
        /// InPortal state.
        /// </summary>
        public bool ObjectsInPortal
        {
            set;
            get;
        }
        /// <summary>
        /// Compared by reference in DrawObject to tint the selected object: yellow inside a
        /// compound, orange otherwise.
        /// </summary>
        public GameObject SelectedGameObject
        {
            set;
            get;
        }
        Texture2D mergeTexture;
        /// <summary>
        /// Stores the world, texture loader and portals manager that every Add method later relies
        /// on. The order of the Add calls into cubeTextures matters, because AddCube indexes that
        /// list by casting the texture type enum, and AddEndCubeWood and AddForceCube use slots 2
        /// and 4 directly.
        /// </summary>
        public void Load(World world, ATexture aTexture, PortalsManager portalsManager, ContentManager content)
        {
            this.world = world;
            this.aTexture = aTexture;

            bombSoundEffect = content.Load<SoundEffect>("Sounds\\effects\\CUB_SFX_Explosion_001");

            cubeTextures.Add(aTexture.Load(@"Textures\Cubes\endCube"));
            cubeTextures.Add(aTexture.Load(@"Textures\Cubes\cube"));
            cubeTextures.Add(aTexture.Load(@"Textures\Cubes\woodCube"));
            cubeTextures.Add(aTexture.Load(@"Textures\Cubes\woodCube2"));
            cubeTextures.Add(aTexture.Load(@"Textures\Cubes\forceCube"));
            forceCubeCircleTex = aTexture.Load(@"Textures\Cubes\circle");
            stickTextures.Add(aTexture.Load(@"Textures\Stick\Stick"));
            triangleTextures.Add(aTexture.Load("Textures\\triangles\\triangle"));
            weaponTextures.Add(aTexture.Load("Textures\\Weapons\\portalWeapon"));
            weaponTextures.Add(aTexture.Load("Textures\\Weapons\\mergeWeapon"));
            weaponTextures.Add(aTexture.Load("Textures\\Weapons\\magnetiseWeapon"));

            mergeTexture = aTexture.Load(@"Textures\Cubes\box glow");
            boxGlow = new Animation();
            // Five-frame looping magnet glow centred on its own frame size so it can be rotated
            // with the object.
            boxGlow.Load(@"Textures\Cubes\magnetiseGlow\boxglo_mag_000", 5, aTexture);
            boxGlow.Delay = 0.1f;
            boxGlow.currentState = Animation.States.Loop;
            boxGlow.Origin = new Vector2(boxGlow.Width / 2f, boxGlow.Height / 2f);

            // One shared bomb animation drives all bombs; Update copies its current frame into
            // each live bomb's texture.
            bombAnimation = new Animation();
            bombAnimation.Load("Textures\\Enemies\\bigboss\\bomb_000", 3, aTexture);
            bombAnimation.Active = true;
            bombAnimation.currentState = Animation.States.Loop;
            bombAnimation.Delay = 0.1f;
            for (int i = 0; i < 3; i++)
            {
                // Explosions start inactive and use DieAtEnd, so each plays once when Update
                // activates it and then becomes free for reuse.
                Animation bengAnim = new Animation();
                bengAnim.Load("Textures\\Enemies\\bigboss\\explode000", 5, aTexture);
                explosions.Add(bengAnim);
                explosions[i].Active = false;
                explosions[i].currentState = Animation.States.DieAtEnd;
                Texture2D f = bengAnim.CurrentTexture();
                explosions[i].Origin = new Vector2(f.Width / 2f, f.Height / 2f);
                explosions[i].Delay = 0.1f;
                explosions[i].Layer = 0.5f;
            }

            // Loads thirty hit sounds; names are zero-padded to three digits, so i = 7 gives the
            // suffix "007" and i = 12 gives "012".
            for (int i = 1; i < 31; i++)
            {
                if (i < 10)
                {
                    hittingEffects.Add(content.Load<SoundEffect>("Sounds\\effects\\hittingEffects\\CUB_SFX_Hit_00" + i));
                }
                else
                {
                    hittingEffects.Add(content.Load<SoundEffect>("Sounds\\effects\\hittingEffects\\CUB_SFX_Hit_0" + i));
                }
            }
            // Order matters: AddCollectible indexes this list with (int)type, so the Logo type
            // must map to index 0 to get the logo texture.
            logos.Add(content.Load<Texture2D>(@"Textures\collectible\logo"));
            logos.Add(content.Load<Texture2D>(@"Textures\collectible\portrait"));
            aText = new AText(content, "Text\\Thinking font", aTexture.GetSpriteBatch());
            this.portalsManager = portalsManager;
        }
        /// <summary>
        /// All the shorter AddCube overloads pass down to the four-argument version, supplying the
        /// default texture type, cubeDensity and cubeFriction.
        /// </summary>
        public Cube AddCube(Vector2 position)
        {
            return AddCube(position, GameObject.TexturesTypes.Usual);
        }
        public Cube AddCube(Vector2 position, GameObject.TexturesTypes textureType)
        {
            return AddCube(position, textureType, cubeDensity, cubeFriction);
        }
        public Cube AddCube(Vector2 position, GameObject.TexturesTypes textureType, float density)
        {
            return AddCube(position, textureType, density, cubeFriction);
        }
        /// <summary>
        /// Builds a dynamic square body of cubeWidth by cubeHeight. Mass is assigned after creation
        /// from density, and the texture is picked by the enum's integer value. The object is also
        /// wired to the player event, the portals and the attraction callback, and added to both
        /// cubes and objects.
        /// </summary>
        public Cube AddCube(Vector2 position, GameObject.TexturesTypes textureType, float density, float friction)
        {
            Cube newCube = new Cube();
            newCube.physicsBody = BodyFactory.CreateRectangle(world, cubeWidth, cubeHeight, density);
            newCube.physicsBody.BodyType = BodyType.Dynamic;
            newCube.physicsBody.Mass = CubeMass;
            newCube.physicsBody.Friction = friction;
            newCube.CurrentTextureType = textureType;
            newCube.Texture = cubeTextures[(int)textureType];
            newCube.ObjectWithPlayer += objectWithPlayer;
            newCube.Portals = portalsManager.Portals;
            // SetStartingPos places the body, since no Position is assigned here directly.
            newCube.SetStartingPos(position);
            newCube.DrawingLayer = objectsLayer;
            newCube.physicsBody.UserData = newCube;
            newCube.GetObjectsToMe += AttractObjectsToObject;
            // Each new object gets the current layer and then bumps it by 0.001, keeping the
            // depths of separate objects distinct.
            objectsLayer += 0.001f;
            cubes.Add(newCube);
            objects.Add(newCube);
            return newCube;

        }
        /// <summary>
        /// The texture argument indexes weaponTextures in Load order (0 to 2). The body outline is
        /// traced from that texture, and the call also writes the drawing Origin. The position is
        /// set on the body in simulation units and then passed to SetStartingPos.
        /// </summary>
        public void AddWeaponObject(Vector2 position, int texture)
        {
            WeaponObject newCube = new WeaponObject();

            AABB aabb;

            newCube.physicsBody = LevelManager.BuildConcaveBodyFromTexture(weaponTextures[texture], world, out newCube.Origin, out aabb);
            newCube.physicsBody.BodyType = BodyType.Dynamic;
            newCube.physicsBody.Position = ConvertUnits.ToSimUnits(position);
            newCube.Texture = weaponTextures[texture];
            newCube.physicsBody.Mass = trianglesMass;
            newCube.physicsBody.Friction = 0.5f;
            newCube.Portals = portalsManager.Portals;
            newCube.SetStartingPos(position);
            newCube.DrawingLayer = objectsLayer;
            newCube.physicsBody.UserData = newCube;
            newCube.GetObjectsToMe += AttractObjectsToObject;
            objectsLayer += 0.001f;
            newCube.ObjectWithPlayer += objectWithPlayer;
            objects.Add(newCube);
            weaponObjects.Add(newCube);
        }
        /// <summary>
        /// Spawns a dynamic circle of radius 0.5 and density 0.3. The torque and the direction
        /// force are applied once at creation, so direction sets the throw rather than a steady
        /// push. Each bomb gets its own explosion sound instance.
        /// </summary>
        public Bomb AddBomb(Vector2 position, Vector2 direction)
        {
            Bomb newCube = new Bomb();
            newCube.physicsBody = BodyFactory.CreateCircle(world, 0.5f, 0.3f);
            newCube.physicsBody.BodyType = BodyType.Dynamic;
            newCube.physicsBody.Mass = bombMass;
            newCube.physicsBody.Friction = 0.5f;
            newCube.physicsBody.ApplyTorque(10);
            newCube.physicsBody.ApplyForce(ref direction);

            newCube.Texture = bombAnimation.CurrentTexture();
            newCube.ObjectWithPlayer += objectWithPlayer;
            newCube.Portals = portalsManager.Portals;
            newCube.soundEffect = bombSoundEffect.CreateInstance();
            newCube.SetStartingPos(position);
            newCube.DrawingLayer = objectsLayer;
            newCube.physicsBody.UserData = newCube;
            newCube.GetObjectsToMe += AttractObjectsToObject;
            objectsLayer += 0.001f;
            bombs.Add(newCube);
            objects.Add(newCube);
            return newCube;
        }
        /// <summary>
        /// Logo collectibles get a 1.1 by 0.9 box, and other types get 1.25 by 1.6. Collectibles
        /// float because gravity is ignored, and they pass through the right border, top border and
        /// level body.
        /// </summary>
        public Collectible AddCollectible(Vector2 position, Collectible.CollectibleType type)
        {
            Collectible newCube = new Collectible();
            if (type == Collectible.CollectibleType.Logo)
            {

                newCube.physicsBody = BodyFactory.CreateRectangle(world, 1.1f, 0.9f, 0.3f);
            }
            else
            {
                newCube.physicsBody = BodyFactory.CreateRectangle(world, 1.25f, 1.6f, 0.3f);

            }
            newCube.physicsBody.BodyType = BodyType.Dynamic;
            newCube.physicsBody.Mass = bombMass;
            newCube.physicsBody.Friction = 0.5f;
            newCube.physicsBody.IgnoreGravity = true;
            newCube.Texture = logos[(int)type];
            newCube.currentType = type;
            newCube.ObjectWithPlayer += objectWithPlayer;
            newCube.Portals = portalsManager.Portals;
            newCube.SetStartingPos(position);
            // Collectibles use a fixed layer of 0.2 rather than the counter, yet the counter is
            // still advanced below.
            newCube.DrawingLayer = 0.2f;
            newCube.physicsBody.UserData = newCube;
            newCube.GetObjectsToMe += AttractObjectsToObject;
            objectsLayer += 0.001f;
            newCube.physicsBody.IgnoreCollisionWith(LevelManager.Me.RightBorderBody);
            newCube.physicsBody.IgnoreCollisionWith(LevelManager.Me.TopBorderBody);
            newCube.physicsBody.IgnoreCollisionWith(LevelManager.Me.LevelBody);
            collectibles.Add(newCube);
            objects.Add(newCube);
            return newCube;
        }
        /// <summary>
        /// Sticks are thin dynamic rectangles, stickWidth by stickHeight, with their mass forced to
        /// stickMass after the body is built from stickDensity.
        /// </summary>
        public void AddStick(Vector2 position)
        {
            Stick newStick = new Stick();
            newStick.physicsBody = BodyFactory.CreateRectangle(world, stickWidth, stickHeight, stickDensity);
            newStick.physicsBody.BodyType = BodyType.Dynamic;
            newStick.Texture = stickTextures[0];
            newStick.physicsBody.Mass = stickMass;
            newStick.physicsBody.Friction = stickFriction;
            newStick.ObjectWithPlayer += objectWithPlayer;
            newStick.Portals = portalsManager.Portals;
            newStick.SetStartingPos(position);
            newStick.DrawingLayer = objectsLayer;
            newStick.physicsBody.UserData = newStick;
            newStick.GetObjectsToMe += AttractObjectsToObject;
            objectsLayer += 0.001f;
            objects.Add(newStick);
            sticks.Add(newStick);

        }
        /// <summary>
        /// Like AddWeaponObject, the body is traced from the triangle texture, which also yields
        /// Origin.
        /// </summary>
        public void AddTriangle(Vector2 position)
        {
            Triangle newCube = new Triangle();

            AABB aabb;

            newCube.physicsBody = LevelManager.BuildConcaveBodyFromTexture(triangleTextures[0], world, out newCube.Origin, out aabb);
            newCube.physicsBody.BodyType = BodyType.Dynamic;
            newCube.physicsBody.Position = ConvertUnits.ToSimUnits(position);
            newCube.Texture = triangleTextures[0];
            newCube.physicsBody.Mass = trianglesMass;
            newCube.physicsBody.Friction = 0.5f;
            newCube.Portals = portalsManager.Portals;
            // Shifts the drawing origin 25 pixels down after tracing, changing where the texture
            // sits relative to the body.
            newCube.Origin += new Vector2(0, 25);
            newCube.SetStartingPos(position);
            newCube.DrawingLayer = objectsLayer;
            newCube.physicsBody.UserData = newCube;
            newCube.GetObjectsToMe += AttractObjectsToObject;
            objectsLayer += 0.001f;
            newCube.ObjectWithPlayer += objectWithPlayer;
            objects.Add(newCube);
            triangles.Add(newCube);
        }
        /// <summary>
        /// Reuses AddCube with the End texture, so the end cube is also an ordinary member of cubes
        /// and objects. Only the endCube field is replaced; a previous end cube stays in the lists.
        /// </summary>
        public void AddEndCube(Vector2 position)
        {
            endCube = AddCube(position, GameObject.TexturesTypes.End);
            endCube.IsEndCube = true;
        }
        public void AddEndCube(Vector2 position, float friction)
        {
            endCube = AddCube(position, GameObject.TexturesTypes.End);
            endCube.physicsBody.Friction = friction;
            endCube.IsEndCube = true;
        }
        /// <summary>
        /// Builds the end cube by hand instead of through AddCube, so it can use friction 1 and the
        /// wood texture in slot 2 while still being flagged IsEndCube.
        /// </summary>
        public void AddEndCubeWood(Vector2 position)
        {
            Cube newCube = new Cube();
            newCube.physicsBody = BodyFactory.CreateRectangle(world, cubeWidth, cubeHeight, cubeDensity);
            newCube.physicsBody.BodyType = BodyType.Dynamic;
            newCube.physicsBody.Mass = CubeMass;
            newCube.physicsBody.Friction = 1f;
            newCube.SetStartingPos(position);
            newCube.CurrentTextureType = GameObject.TexturesTypes.Wood;
            newCube.DrawingLayer = objectsLayer;
            newCube.Texture = cubeTextures[2];
            newCube.ObjectWithPlayer += objectWithPlayer;
            newCube.Portals = portalsManager.Portals;
            objectsLayer += 0.001f;
            newCube.IsEndCube = true;
            newCube.physicsBody.UserData = newCube;
            newCube.GetObjectsToMe += AttractObjectsToObject;
            cubes.Add(newCube);
            objects.Add(newCube);
            endCube = newCube;
        }
        /// <summary>
        /// Defaults: an effect distance of 300 and, through the next overload, a force power of 15.
        /// </summary>
        public void AddForceCube(Vector2 position)
        {
            AddForceCube(position, 300);
        }
        public void AddForceCube(Vector2 position, float maxDisToApplyForce)
        {
            AddForceCube(position, maxDisToApplyForce, 15f);
        }
        /// <summary>
        /// Dissolves a compound: the compound is dropped from compoundObjects and told to separate,
        /// and its members return to cubes. The members never left objects, so they are not
        /// re-added there.
        /// </summary>
        public void RemoveCompoundObject(CompoundObject compoundObject)
        {
            compoundObjects.Remove(compoundObject);

            compoundObject.Seperate();
            for (int i = 0; i < compoundObject.objects.Count; i++)
            {
                cubes.Add(compoundObject.objects[i] as Cube);
            }
        }
        /// <summary>
        /// Force cubes use slot 4 of cubeTextures and friction 0.3, and they go into forceCubes
        /// rather than cubes.
        /// </summary>
        public void AddForceCube(Vector2 position, float maxDisToApplyForce, float cubePower)
        {
            ForceCube newCube = new ForceCube();
            newCube.physicsBody = BodyFactory.CreateRectangle(world, cubeWidth, cubeHeight, cubeDensity);
            newCube.physicsBody.BodyType = BodyType.Dynamic;
            newCube.physicsBody.Mass = CubeMass;
            newCube.physicsBody.Friction = 0.3f;
            newCube.Texture = cubeTextures[4];
            newCube.ObjectWithPlayer += objectWithPlayer;
            newCube.Portals = portalsManager.Portals;
            newCube.SetStartingPos(position);
            newCube.DrawingLayer = objectsLayer;
            newCube.physicsBody.UserData = newCube;
            objectsLayer += 0.001f;
            newCube.MaxDistanceToApplyForce = maxDisToApplyForce;
            newCube.GetObjectsToMe += AttractObjectsToObject;

            newCube.physicsBody.UserData = newCube;
            newCube.ForcePower = cubePower;
            forceCubes.Add(newCube);
            // Initialize receives the shared objects list before this cube is appended to it.
            newCube.Initialize(objects);
            objects.Add(newCube);

        }
        /// <summary>
        /// Linear reference search. When the object is missing it logs a debug string and returns
        /// 0, so the caller silently gets the first slot.
        /// </summary>
        int GetIndex(List<GameObject> objects, GameObject gameObject)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (gameObject == objects[i])
                {
                    return i;
                }
            }
            ADebug.AddString("coudn't find the object in the list", Color.Red);
            return 0;
        }
        /// <summary>
        /// Merges gameObjects into one new compound. indices arrives from the caller and is
        /// extended with the index data of any compound being absorbed.
        /// </summary>
        public void AddCompoundObject(List<GameObject> gameObjects, List<int> indices)
        {
            // The loop bound is re-read each pass, so members appended below are also visited.
            for (int i = 0; i < gameObjects.Count; i++)
            {
                if (gameObjects[i].IsCompoundObject)
                {
                    // Pulls in the other members of an existing compound, skipping duplicates. For
                    // example, gameObjects [A, B] where B belongs to a compound {B, C} becomes [A,
                    // B, C].
                    for (int j = 0; j < gameObjects[i].CompoundObject.objects.Count; j++)
                    {
                        if (!gameObjects.Contains(gameObjects[i].CompoundObject.objects[j]))
                            gameObjects.Add(gameObjects[i].CompoundObject.objects[j]);
                    }
                    // The old compound's indices point into its own member list, so each one is
                    // translated to the member's position in gameObjects. In the example, old
                    // indices [0, 1] give GetIndex(B) = 1 and GetIndex(C) = 2 appended to indices.
                    List<int> lst = gameObjects[i].CompoundObject.indices;
                    for (int j = 0; j < lst.Count; j++)
                    {
                        indices.Add(GetIndex(gameObjects, gameObjects[i].CompoundObject.objects[lst[j]]));

                    }

                    // The absorbed compound is dissolved only after its data has been copied,
                    // because RemoveCompoundObject separates it.
                    RemoveCompoundObject(gameObjects[i].CompoundObject);
                }
            }
            CompoundObject newCompound = new CompoundObject();
            newCompound.Initialize(gameObjects, world, this, indices);
            // Each member is flagged, given its own layer with a smaller 0.0001 step so the group
            // stays close in depth, and removed from cubes.
            for (int i = 0; i < gameObjects.Count; i++)
            {
                gameObjects[i].IsCompoundObject = true;
                gameObjects[i].DrawingLayer = objectsLayer;
                objectsLayer += 0.0001f;
                cubes.Remove((gameObjects[i] as Cube));
            }
            compoundObjects.Add(newCompound);
        }
        /// <summary>
        /// Removes the physics body of every entry in objects from the world before the lists are
        /// cleared, then restarts the layer counter at 0.3 so a reloaded level draws in the same
        /// order.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < objects.Count; i++)
            {
                world.RemoveBody(objects[i].physicsBody);
            }
            objectsLayer = 0.3f;
            triangles.Clear();
            cubes.Clear();
            sticks.Clear();
            forceCubes.Clear();
            objects.Clear();
            compoundObjects.Clear();
            bombs.Clear();
            collectibles.Clear();
            endCube = null;
        }
        /// <summary>
        /// Registered on each object's GetObjectsToMe event and called with that object. It pulls
        /// every other object in the Physician state toward it, skipping objects it is touching and
        /// objects closer than 30 or at least maxAttractingDistance away.
        /// </summary>
        public void AttractObjectsToObject(GameObject gameObject)
        {

            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i] != gameObject && objects[i].CurrentState == GameObject.States.Physician)
                {

                    // The direction is normalised before the distance test, so coincident
                    // positions give NaN here; the distance test below then skips them.
                    Vector2 direction = gameObject.Position - objects[i].Position;
                    float distance = Vector2.Distance(gameObject.Position, objects[i].Position);
                    direction.Normalize();
                    bool isContactingThisObject = false;
                    // Walks the attracting body's contact list to find whether it is currently
                    // touching this object; touching objects get no extra pull.
                    for (FarseerPhysics.Dynamics.Contacts.ContactEdge c = gameObject.physicsBody.ContactList; c != null; c = c.Next)
                    {
                        if (c.Contact.IsTouching())
                        {
                            if (c.Contact.FixtureB.Body == objects[i].physicsBody || c.Contact.FixtureA.Body == objects[i].physicsBody)
                            {
                                isContactingThisObject = true;
                                break;
                            }
                        }
                    }
                    if (!isContactingThisObject)
                    {
                        if (distance < maxAttractingDistance)
                        {
                            if (distance > 30)
                            {
                                // The force falls off with distance, and its vertical part is
                                // tripled. At distance 200 the length is 2000 / 200 = 10, so a
                                // straight-down direction (0, 1) yields (0, 30).
                                Vector2 magnitude = (direction * attractingSpeed) / distance;
                                magnitude.Y *= 3f;

                                if (!float.IsNaN(magnitude.X) && !float.IsNaN(magnitude.Y))
                                    objects[i].physicsBody.ApplyForce(magnitude);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Picks one of the loaded hit sounds at random and plays it at volume 0.35 when sound
        /// effects are enabled. The instance is tracked either way; an unplayed instance is already
        /// Stopped, so Update disposes it on its next pass.
        /// </summary>
        public void PlayHittingSound()
        {
            Random r = new Random();
            SoundEffectInstance hSFX = hittingEffects[r.Next(0, hittingEffects.Count)].CreateInstance();
            hSFX.Volume = 0.35f;
            if (BaseGame.EnableSFX)
                hSFX.Play();
            hitInsts.Add(hSFX);
        }
        /// <summary>
        /// Runs once per frame. Objects are updated first so the hit, portal, bomb and collectible
        /// flags read below are current.
        /// </summary>
        public void Update(float timeDelta)
        {
            ObjectsInPortal = false;
            for (int i = 0; i < objects.Count; i++)
            {
                objects[i].Update(timeDelta);
                if (objects[i].PlayHitEffect)
                {
                    PlayHittingSound();
                    objects[i].PlayHitEffect = false;
                }
            }
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].CurrentState == GameObject.States.InPortal)
                {
                    ObjectsInPortal = true;
                    break;
                }
            }
            // At most one exploded bomb is handled per frame because of the break. It damages the
            // boss if it is within 350, loses its body, claims a free explosion slot and leaves
            // both lists.
            for (int i = 0; i < bombs.Count; i++)
            {
                if (bombs[i].Exploded)
                {
                    if (Vector2.Distance(BigBoss.Me.position, bombs[i].Position) < 350f)
                        BigBoss.Me.GotHit(true, false);
                    world.RemoveBody(bombs[i].physicsBody);
                    for (int j = 0; j < explosions.Count; j++)
                    {
                        if (!explosions[j].Active)
                        {
                            explosions[j].Active = true;
                            explosions[j].Position = bombs[i].Position;
                            break;
                        }
                    }
                    objects.Remove(bombs[i]);
                    bombs.RemoveAt(i);
                    break;
                }
                // Bombs that are still live show the shared animation's current frame.
                bombs[i].Texture = bombAnimation.CurrentTexture();
            }
            for (int i = 0; i < explosions.Count; i++)
            {
                explosions[i].Update(timeDelta);
            }
            // Collected items are removed one per frame, their body first and then both list
            // entries.
            for (int i = 0; i < collectibles.Count; i++)
            {
                if (collectibles[i].got)
                {
                    world.RemoveBody(collectibles[i].physicsBody);
                    objects.Remove(collectibles[i]);
                    collectibles.RemoveAt(i);
                    break;
                }
            }

            for (int i = 0; i < hitInsts.Count; i++)
            {
                if (hitInsts[i].State == SoundState.Stopped)
                {
                    hitInsts[i].Dispose();
                    hitInsts.RemoveAt(i);
                }
            }
            // Every 0.5 seconds the buzz growth reverses. Starting from 0 at 100 per second, the
            // size climbs to 50 in half a second, then falls back, so it swings roughly between 0
            // and 50, and the clamp catches any overshoot.
            forceCubeAnimationTimer += timeDelta;
            if (forceCubeAnimationTimer > forceCubeAnimationDelay)
            {
                forceCubeAnimationTimer -= forceCubeAnimationDelay;
                buzzSizeIncreament = -buzzSizeIncreament;
            }
            forceBuzzSize += buzzSizeIncreament * timeDelta;
            forceBuzzSize = MathHelper.Clamp(forceBuzzSize, -10f, 50f);
            UpdatePortalicObjects();
            boxGlow.Update(timeDelta);
            bombAnimation.Update(timeDelta);

            // Achievement 14 is granted when any object belongs to a compound of 11 or more
            // members; the check stops once the achievement is recorded.
            if (!Achievements.gotAchievements[14])
            {
                for (int i = 0; i < objects.Count; i++)
                {
                    if (objects[i].IsCompoundObject)
                    {
                        if (objects[i].CompoundObject.objects.Count >= 11)
                        {
                            Achievements.YouGotAchievement(Achievements.AchievementsType.ObjectsMerger);
                            break;
                        }
                    }
                }
            }
            int mCount = 0;
            // Achievement 17 is granted once six or more objects are magnets at the same time.
            if (!Achievements.gotAchievements[17])
            {
                for (int i = 0; i < objects.Count; i++)
                {
                    if (objects[i].IsMagnet)
                    {
                        mCount++;
                    }
                }
                if (mCount >= 6)
                {
                    Achievements.YouGotAchievement(Achievements.AchievementsType.Magnetiser);

                }
            }
        }
        /// <summary>
        /// For each object inside a portal, mirrors its offset from the entry portal onto the exit
        /// portal. That mirrored point becomes PortalPosition for drawing, and once the object has
        /// moved far enough out of the exit side, the body is teleported there.
        /// </summary>
        void UpdatePortalicObjects()
        {
            Portal[] portals = portalsManager.Portals;

            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].CurrentState == GameObject.States.InPortal)
                {
                    Vector2 savedPos = objects[i].Position;
                    float angle = objects[i].physicsBody.Rotation;

                    float savedAngle = angle;
                    int portalIndex = objects[i].PortalIndexGoingInsideIt;
                    Portal portal = portals[portalIndex];
                    // Only two portals are supported: index 0 pairs with 1 and 1 with 0.
                    Portal intendedPortal = portals[(portalIndex + 1) % 2];

                    Vector2 relativeHitPosition = portal.Position - savedPos;

                    // The exit heading adds the rotation difference between the portals plus half
                    // a turn, so the object leaves facing away from the exit portal.
                    angle = savedAngle + intendedPortal.rotation - portal.rotation;

                    angle += MathHelper.Pi;

                    Vector2 exitPosition;
                    float rotation = intendedPortal.rotation - portal.rotation;
                    exitPosition = RotationClass.RotateVector(relativeHitPosition, rotation);


                    // The offset is clamped along the exit portal's length to half the portal
                    // height, using portals[0] for the negative limit and portals[1] for the
                    // positive one.
                    if (intendedPortal.PortalDirection == PortalDirection.Up || intendedPortal.PortalDirection == PortalDirection.Down)
                    {
                        exitPosition.X = MathHelper.Clamp(exitPosition.X, -portals[0].Height / 2f, portals[1].Height / 2f);


                    }
                    else
                    {
                        exitPosition.Y = MathHelper.Clamp(exitPosition.Y, -portals[0].Height / 2f, portals[1].Height / 2f);
                    }
                    Vector2 beforeNorm = exitPosition;
                    // The clamped offset relative to the exit portal gives the mirrored position
                    // that DrawPortalicObjects uses.
                    savedPos = intendedPortal.position + exitPosition;

                    objects[i].PortalPosition = savedPos;
                    // Component-wise scaling by the normal keeps only the offset along the exit
                    // normal. With normal (1, 0) and offset (40, 5), the result is (40, 0) and
                    // exitDistance is 40.
                    exitPosition *= intendedPortal.Normal;
                    float exitDistance = exitPosition.Length();


                    // Counts as leaving only when the offset is on the matching side: the X sign
                    // equals the normal's X sign, or the Y sign is opposite to the normal's Y
                    // sign. A growing distance compared with last frame then marks the object as
                    // getting out.
                    if ((beforeNorm.X > 0 && intendedPortal.Normal.X > 0) || (beforeNorm.X < 0 && intendedPortal.Normal.X < 0) || (beforeNorm.Y < 0 && intendedPortal.Normal.Y > 0) || (beforeNorm.Y > 0 && intendedPortal.Normal.Y < 0))
                    {
                        if (objects[i].SavedLength < exitDistance)
                        {
                            objects[i].objectGettingOutOfPortal = true;
                        }
                    }




                    objects[i].SavedLength = exitDistance;
                    // Beyond 60 units along the normal, a marked object is moved onto the exit.
                    // Its position, rotation and velocity are turned by the same angle used for
                    // drawing.
                    if (exitDistance > 60f)
                    {
                        if (objects[i].objectGettingOutOfPortal)
                        {
                            objects[i].OutOfPortal();
                            objects[i].physicsBody.Position = ConvertUnits.ToSimUnits(savedPos);
                            objects[i].physicsBody.Rotation = angle;
                            objects[i].physicsBody.LinearVelocity = RotationClass.RotateVector(objects[i].physicsBody.LinearVelocity, (intendedPortal.rotation - portal.rotation) + MathHelper.Pi);
                            // The rotated velocity is then normalised, so the object leaves the
                            // portal with speed 1 whatever speed it entered with.
                            objects[i].physicsBody.LinearVelocity = Vector2.Normalize(objects[i].physicsBody.LinearVelocity);


                            // Collision with the body the entry portal sits on is restored.
                            // SavedLength is reset to a large value, so the first frame of the
                            // next portal trip cannot look like growth.
                            objects[i].physicsBody.RestoreCollisionWith(portal.BodyIamOn);
                            objects[i].objectGettingOutOfPortal = false;
                            objects[i].SavedLength = 10000;
                            // An object leaving a portal breaks up its compound.
                            if (objects[i].IsCompoundObject)
                            {
                                RemoveCompoundObject(objects[i].CompoundObject);
                            }
                            ADebug.AddString("object out of portal , velocity + " + objects[i].physicsBody.LinearVelocity);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The layer argument only acts as a switch: 0 draws held objects at layer 0, and any other
        /// value uses each object's own DrawingLayer.
        /// </summary>
        public void DrawObjectsWithPlayer(float layer)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].CurrentState == GameObject.States.WithPlayer)
                {
                    aTexture.PhysicsDraw(objects[i].Texture, objects[i].physicsBody,ref objects[i].Origin, layer == 0f?0f: objects[i].DrawingLayer);

                }
            }
        }
        /// <summary>
        /// Draws each object in transit at its mirrored PortalPosition; DrawObjectsInPortal draws
        /// the real body, so together they show the object at both portals.
        /// </summary>
        public void DrawPortalicObjects()
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].CurrentState == GameObject.States.InPortal)
                {
                    aTexture.Draw(objects[i].Texture, objects[i].PortalPosition.X, objects[i].PortalPosition.Y, objects[i].Texture.Width, objects[i].Texture.Height, Color.White, objects[i].Origin, objects[i].physicsBody.Rotation, 0f);
                }
            }
        }
        public void DrawObjectsInPortal()
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].CurrentState == GameObject.States.InPortal)
                {
                    aTexture.PhysicsDraw(objects[i].Texture, objects[i].physicsBody,ref objects[i].Origin, 0);

                }
            }
        }
        /// <summary>
        /// Chooses the tint, layer and overlays for one object. Compound members get the merge
        /// glow, force cubes get their pulsing range circle, and magnets get the glow animation
        /// placed on them.
        /// </summary>
        void DrawObject(GameObject gameObject)
        {

            if (gameObject.IsCompoundObject)
            {

                Color c = Color.White;
                if (gameObject == SelectedGameObject)
                {
                    c = Color.Yellow;
                }
                // The merge glow is drawn 5 pixels larger than its texture, centred on the body
                // and turned with it, at a layer a tiny step from the object's own.
                aTexture.Draw(mergeTexture, ConvertUnits.ToDisplayUnits(gameObject.physicsBody.Position.X), ConvertUnits.ToDisplayUnits(gameObject.physicsBody.Position.Y), mergeTexture.Width + 5, mergeTexture.Height + 5, Color.White, new Vector2(mergeTexture.Width / 2f, mergeTexture.Height / 2f), gameObject.physicsBody.Rotation, gameObject.DrawingLayer + 0.0000001f);

                aTexture.PhysicsDraw(gameObject.Texture, gameObject.physicsBody, ref gameObject.Origin, gameObject.DrawingLayer, c);
                if (gameObject is ForceCube)
                {
                    ForceCube f = gameObject as ForceCube;
                    // The circle size comes from the effect distance plus the pulse. With
                    // MaxDistanceToApplyForce 300, s = 600 - 200 + buzz, which gives 400 to 450.
                    // Subtracting s / 2 from the position centres it, because the origin is the
                    // top-left corner.
                    int s = ((int)f.MaxDistanceToApplyForce * 2 - 200 + (int)forceBuzzSize);
                    aTexture.Draw(forceCubeCircleTex, gameObject.Position.X - s / 2f, gameObject.Position.Y - s / 2f, s, s, Color.White, Vector2.Zero, 0, 0.9f);
                }
                if (gameObject.IsMagnet)
                {
                    boxGlow.Position = gameObject.Position;
                    boxGlow.Rotation = gameObject.physicsBody.Rotation;
                    boxGlow.Layer = gameObject.DrawingLayer + 0.01f;
                    boxGlow.Draw();
                }
            }
            else
            {

                Color c = Color.White;
                if (gameObject == SelectedGameObject)
                {
                    c = Color.Orange;
                }
                if (gameObject is ForceCube)
                {
                    // During the Winning state force cubes draw at layer 0.25. Their circle and
                    // glow are hidden while the player holds them.
                    float drawingLayer = GameState.Me.CurrentState == GameState.GameStates.Winning ? 0.25f : gameObject.DrawingLayer;
                    aTexture.PhysicsDraw(gameObject.Texture, gameObject.physicsBody, ref gameObject.Origin, drawingLayer, c);
                    ForceCube f = gameObject as ForceCube;
                    if (f.CurrentState != GameObject.States.WithPlayer)
                    {
                        int s = ((int)f.MaxDistanceToApplyForce * 2 - 200 + (int)(forceBuzzSize));
                        aTexture.Draw(forceCubeCircleTex, gameObject.Position.X - s / 2f, gameObject.Position.Y - s / 2f, s, s, Color.White, Vector2.Zero, 0, 0.9f);

                        if (gameObject.IsMagnet)
                        {
                            boxGlow.Position = gameObject.Position;
                            boxGlow.Rotation = gameObject.physicsBody.Rotation;
                            boxGlow.Layer = gameObject.DrawingLayer + 0.01f;
                            boxGlow.Draw();
                        }
                    }
                }
                else
                {
                    // For other objects the 0.25 Winning layer survives only while the player
                    // holds the object; otherwise it is overwritten by the object's own layer.
                    float drawingLayer = GameState.Me.CurrentState == GameState.GameStates.Winning ? 0.25f : gameObject.DrawingLayer;
                    if(gameObject.CurrentState != GameObject.States.WithPlayer)
                    {
                        drawingLayer = gameObject.DrawingLayer;
                    }
                    aTexture.PhysicsDraw(gameObject.Texture, gameObject.physicsBody, ref gameObject.Origin, drawingLayer, c);
                    if (gameObject.IsMagnet)
                    {
                        boxGlow.Position = gameObject.Position;
                        boxGlow.Rotation = gameObject.physicsBody.Rotation;
                        boxGlow.Layer = gameObject.DrawingLayer + 0.01f;
                        boxGlow.Draw();
                    }


                }
            }
        }
        /// <summary>
        /// Explosions are always drawn first. The two flags then select exactly one pass: both set
        /// skips held and in-portal objects; player only skips held objects; objects only skips
        /// in-portal objects; neither draws everything.
        /// </summary>
        public void Draw(bool playerInStencil, bool objectsInStencil)
        {
            for (int i = 0; i < explosions.Count; i++)
            {
                if (explosions[i].Active)
                    explosions[i].Draw();
            }

            if (playerInStencil)
            {

                if (objectsInStencil)
                {

                    for (int i = 0; i < objects.Count; i++)
                    {
                        if (objects[i].CurrentState != GameObject.States.WithPlayer && objects[i].CurrentState != GameObject.States.InPortal)
                        {
                            DrawObject(objects[i]);
                        }
                    }
                }
            }
            if (playerInStencil && !objectsInStencil)
            {

                for (int i = 0; i < objects.Count; i++)
                {
                    if (objects[i].CurrentState != GameObject.States.WithPlayer)
                    {
                        DrawObject(objects[i]);
                    }
                }

            }
            else if (!playerInStencil)
            {


                if (objectsInStencil)
                {
                    for (int i = 0; i < objects.Count; i++)
                    {
                        if (objects[i].CurrentState != GameObject.States.InPortal)
                        {
                            DrawObject(objects[i]);
                        }
                    }

                }
                else
                {

                    for (int i = 0; i < objects.Count; i++)
                    {
                        DrawObject(objects[i]);
                    }

                }
            }
        }
        /// <summary>
        /// Static, so the layer sequence is shared by every ObjectsManager instance and survives
        /// across levels until Clear resets it.
        /// </summary>
        private static float objectsLayer = 0.3f;
    }
}
