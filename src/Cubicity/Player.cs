/*
 * Runs the player character of a Farseer physics world each frame. Input moves it sideways at a
 * height that drops as it carries more. Ray casts decide whether it is blocked or has walked into
 * a portal. A state machine in Update swings the magnet arm toward a target before casting the
 * magnet or firing one of three pooled bullet kinds. Load must run once before anything else: it
 * builds the clips, sensor bodies and bullet pools, hooks the static ray callback and ends with
 * Reset, which restores the per-level values. The ray flags, the held-object lists and the
 * selection kept in objectsManager are shared by movement, aiming, selection and drawing, so the
 * order of calls inside Update matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;

using FarseerPhysics.Dynamics.Contacts;
using DrateDex;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Cubicity
{
    class Player
    {
        /// <summary>
        /// Eight HUD images, loaded in Load as pairs in Weapons order: the even index is the plain
        /// icon and the odd index is the highlighted icon DrawInfo uses for the equipped weapon.
        /// </summary>
        private List<Texture2D> HUDTex = new List<Texture2D>();
        private String[] weaponsTitles = new String[] { "Magnet", "Portal", "Merging", "Magnetising" };
        /// <summary>
        /// Lines for the thinking bubble; AddIdleIdea picks one with equal odds when the player has
        /// been idle long enough.
        /// </summary>
        private String[] IdleIdeas = new String[] { "Am so hungry...", "I need to go home",
                                                    "Try figuring out this puzzle..",
                                                    "Are you still there?",
                                                    "I wish I touch the ground again!"};
        /// <summary>
        /// The numeric values are used directly. ChangeWeapon compares them with maximumWeapon,
        /// cycling wraps them with modulo and DrawInfo turns them into HUD slot and texture
        /// indices, so this order must match the HUD textures and the unlock steps in Reset.
        /// </summary>
        private enum Weapons { Magnet, Portal, Merging, Magnetising };

        // Speed of the magnet, how fast it goes.
        private const float maximumSpeed = 500f, maximumGettingDownSpeed = 300f, minimumSpeed = 70f,
               minimumGettingDownSpeed = 50f, eachObjectDecreaseHeight = 63f, gettingHitBomb = 1.5f,
               startHeight = -1525f, desiredHeight = -825f;

        /// <summary>
        /// Size of each of the three bullet pools. Draw, DrawBulletsInPortal and the
        /// BulletsInPortal check index all three lists up to this count, so every pool must hold
        /// exactly this many bullets.
        /// </summary>
        private const int maximumBullets = 5;
        /// <summary>
        /// Horizontal speed in pixels per second while walking into a portal; at 60 frames per
        /// second that is about 4.2 pixels a frame.
        /// </summary>
        private const float enteringPortalSpeed = 250f;
        /// <summary>
        /// Seconds the magnet beam stays drawn after a cast; Draw counts drawMagnetTimer down from
        /// this value.
        /// </summary>
        private const float drawMagnetDuration = 0.05f;
        /// <summary>
        /// Downward speed in pixels per second of the rope, clip, arm and held objects during the
        /// winning fall.
        /// </summary>
        private const float fallingSpeed = 500f;

        /// <summary>
        /// Shared generator for picking hit grunts; AddIdleIdea makes its own instead.
        /// </summary>
        private Random random = new Random();

        // The assets is loaded here.

        private ITexture characterTexture; 
        private ITexture rope;
        private ITexture arm;
        /// <summary>
        /// currentAnimation always points at one of the other clips and is what gets drawn. Its
        /// spriteEffect is the player's facing, which the arm, rays, sensors and held-object slots
        /// all read. Most switches copy Position and spriteEffect into the new clip first, so the
        /// body neither jumps nor turns when the clip changes.
        /// </summary>
        Animation currentAnimation, MovingAnimation, blinkAnimation, waveAnimation, fallingAnimationStart,
        fallingAnimationLoop, portAnimation, portalBulletAnimation, mergeBulletAnimation, magnetiseBulletAnimation,
        gotHitAnimation, deadAnimation;
        /// <summary>
        /// Kept from Load for DrawInfo and DrawInPortal2.
        /// </summary>
        ATexture aTexture;
        // Thinking bubble
        ThinkingBubble thinkingBubble;
        Texture2D healthBase, healthbars;
        // Some bools and timers.
        private bool positionChangedLastFrame, idle;
        /// <summary>
        /// enteringTimer delays the descent at level start by 0.8 s. noActionTimer counts seconds
        /// without input and triggers an idle idea at 12.
        /// </summary>
        private float enteringTimer, noActionTimer;
        /// <summary>
        /// A blink is requested every 3 s by blinkTimer, or when the walk clip halts on frame 0.
        /// Update plays it as soon as the current clip is inactive.
        /// </summary>
        private bool playBlink;
        private float blinkTimer;

        // Cubes I have with me.
        private List<Cube> cubesWithMe = new List<Cube>(15);
        /// <summary>
        /// Typed sub-lists of gameObjectsWithMe. Each pick-up appends to gameObjectsWithMe and to
        /// at most one of these in the same call, so the last entry of a typed list is the most
        /// recently held object of that type, which LeftObject relies on. The capacities are only
        /// starting sizes.
        /// </summary>
        private List<CompoundObject> compoundObjectsWithMe = new List<CompoundObject>(10);
        private List<Stick> sticksWithMe = new List<Stick>(1);
        private List<Triangle> trianglesWithMe = new List<Triangle>(1);
        private List<ForceCube> forceCubesWithMe = new List<ForceCube>(5);

        // All objects I have with me.
        private List<GameObject> gameObjectsWithMe = new List<GameObject>(20);
        
        // Magnet Electric.
        private TwoPoleMagnetElectric magnetElectric;

        /// <summary>
        /// Selects the branch Update runs; exactly one state branch runs per frame.
        /// </summary>
        private States currentState;
        /// <summary>
        /// Blocks horizontal movement toward the side where a held object collided; pressing the
        /// other way clears it.
        /// </summary>
        private ObjectsCollideStates currentObjectsCollidedState;
        /// <summary>
        /// Y the player settles at. It starts at desiredHeight (-825) and grows by 63 per pick-up,
        /// so with two held objects it is -699 and the player hangs 126 px lower. HandleMovement
        /// moves toward it at gettingDownSpeed.
        /// </summary>
        private float wantedHeight = desiredHeight;
        /// <summary>
        /// Set when a magnet cast found an object that will be pulled.
        /// </summary>
        private bool rayHitThing = false;
        /// <summary>
        /// Keeps the beam visible briefly after a cast; Draw clears it when drawMagnetTimer runs
        /// out.
        /// </summary>
        private bool drawMagnetForOneFrame;
        private bool hasWeaponObject = false;

        // Private World 
        private World world;

        private float screenSize;

        /// <summary>
        /// Counts down from drawMagnetDuration in Draw; the beam is drawn while it is still at or
        /// above 0.
        /// </summary>
        private float drawMagnetTimer;

        private SpriteBatch spriteBatch;

        // The milestone collision body for the bullets.
        private Body bulletsCollisionBody;

        // The milestone collision body for the objects.
        private Body objectsCollisionBody;

        // First object thinks about hitting me.
        private GameObject gameObjectCommingToYou;

        // Magnet Hit Ray Test
        // This variable helps us to know if the ray hit something.
        private bool rayHitSomething;

        // When magnet hit ray test happens, basically we send every ray we get to this callback.
        private static Pole.MagnetHitRayTestCallBack magnetHitRayTest;

        // Every ray cast of the player goes through this callback.
        private RayCastCallback hitRayTestCallBack = new RayCastCallback(HitRayTest);

        /// <summary>
        /// Add and remove for the static delegate build the new combined delegate from a snapshot
        /// and swap it in with Interlocked.CompareExchange, retrying if another thread replaced the
        /// field in between, so no subscription is lost. Because the delegate is static, it
        /// collects the handler of every Player whose Load ran.
        /// </summary>
        private static event Pole.MagnetHitRayTestCallBack magnetHitRayTestEvent
        {
            add
            {
                Pole.MagnetHitRayTestCallBack current = magnetHitRayTest;
                Pole.MagnetHitRayTestCallBack previous;
                do
                {
                    previous = current;
                    Pole.MagnetHitRayTestCallBack combined = (Pole.MagnetHitRayTestCallBack)Delegate.Combine(previous, value);
                    // CompareExchange returns the value it found; if that is not the snapshot,
                    // another thread changed the list, and the loop retries with the newer one.
                    current = System.Threading.Interlocked.CompareExchange(ref magnetHitRayTest, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                Pole.MagnetHitRayTestCallBack current = magnetHitRayTest;
                Pole.MagnetHitRayTestCallBack previous;
                do
                {
                    previous = current;
                    // Delegate.Remove returns the list unchanged when value is not in it, and null
                    // when value was the only handler.
                    Pole.MagnetHitRayTestCallBack combined = (Pole.MagnetHitRayTestCallBack)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref magnetHitRayTest, combined, previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// Recomputed at the end of every Update: true when any merge or magnetise bullet is inside
        /// a portal, in which case those bullets are drawn by DrawBulletsInPortal instead of Draw.
        /// </summary>
        public bool BulletsInPortal { get; set; }
        
        /// <summary>
        /// Unlock flags for the current level. portalLevel comes from the portals manager or from
        /// PortalLevel, and the other three come from GameState. Together they gate the weapon
        /// keys, the bullet updates and the HUD.
        /// </summary>
        private bool portalLevel, mergeLevel, enemiesLevel, magnetisingLevel;

        // Portal Related.
        private int portalBodyIndexGoingToEnter;
        /// <summary>
        /// Counts how many of the sideways movement rays reached an active portal. RayHitSomeThing
        /// advances it, HandleMovement zeroes it before each group of rays, and reaching
        /// FourRaysHit starts the portal entry.
        /// </summary>
        private RayState currentRayState;

        /// <summary>
        /// Screen scale used to turn mouse coordinates into game coordinates; refreshed at the
        /// start of every Update.
        /// </summary>
        private float widthScale = BaseGame.widthScale, heightScale = BaseGame.heightScale;
        /// <summary>
        /// Replaced by fresh lists in Load, which fills each with maximumBullets inactive bullets.
        /// </summary>
        private List<PortalBullet> portalBullets = new List<PortalBullet>(5);        
        private List<MergerBullet> mergerBullets = new List<MergerBullet>(5);
        private List<MagnetiseBullet> magnetiseBullets = new List<MagnetiseBullet>(5);
        /// <summary>
        /// Replaced by the portals manager's array in Load. Every lookup assumes two entries, the
        /// partner of index i being (i + 1) % 2.
        /// </summary>
        private Portal[] portals = new Portal[2];
        /// <summary>
        /// Last X gap to the portal being entered. It starts at infinity so the first measurement
        /// is always smaller; a later increase means the player has passed the entry point.
        /// </summary>
        private float pastPortalDistance = float.PositiveInfinity;

        /// <summary>
        /// Stored near the end of Load, after the first Reset, so that Reset skips its object
        /// selection on the first load.
        /// </summary>
        private ObjectsManager objectsManager;

        private AText aText;
        

        // The timer when you press the drop object button and want to stop dropping.
        private float stopDroppingTimer;

        /// <summary>
        /// Reset to true on every HandleMovement call and cleared when a downward ray is blocked
        /// while lowering, which then skips sideways movement for that frame.
        /// </summary>
        private bool canMove = true;
        /// <summary>
        /// wantToDropObject marks a drop in progress. canStopDropping, set once the drop swing has
        /// settled, lets a colliding held object cancel that drop.
        /// </summary>
        private bool wantToDropObject = false;
        private bool canStopDropping = false;
        /// <summary>
        /// Set on the first frame the aim stick leaves centre; UpdateAiming waits two more frames
        /// before snapping the arm.
        /// </summary>
        private bool wantToAim = false;
        /// <summary>
        /// Frame counter for the drop swing; MovingHandDroppingObject releases an object when it
        /// reaches 2.
        /// </summary>
        private int framesTimer = 0;
        /// <summary>
        /// aimingFramesTimer counts frames since an aim was requested; controllerFramesTimer counts
        /// frames since a controller drop press.
        /// </summary>
        private int aimingFramesTimer = 0, controllerFramesTimer = 0;
        private bool drawHud;
        /// <summary>
        /// When true, sideways movement, firing and the idle counter are ignored, while weapon
        /// switching and dropping still run.
        /// </summary>
        public bool StopControlling { get; set; }

        /// <summary>
        /// Seconds the weapon HUD has been visible; it is hidden at 3.
        /// </summary>
        private float hudTimer;

        /// <summary>
        /// True while the aim stick is off centre; FireMagnet then casts along the arm instead of
        /// swinging to the selected object.
        /// </summary>
        private bool aimingExist;

        #region Sound Effects
        /// <summary>
        /// Instances are used where the sound must be stopped or looped; magnetElectricInst loops
        /// while the magnet pulls and movingEffectInst plays while walking.
        /// </summary>
        private SoundEffectInstance movingEffectInst, magnetElectricInst;
        private SoundEffect firingPortalEffect, firingMergeEffect;
        private SoundEffectInstance enteringPortalEffect;
        /// <summary>
        /// Eleven grunts. The last one is reserved for death, because the random picks use Next(0,
        /// Count - 1), whose upper bound is exclusive.
        /// </summary>
        private List<SoundEffect> gotHitEffects;
        private SoundEffect selectWeapon, firingMagnetiseEffect;

        #endregion

        /// <summary>
        /// Ranges up to 40; DrawInfo divides by 40 for the bar width and Reset sets it back to 40.
        /// </summary>
        private float health = 40f;
        /// <summary>
        /// Number of weapons that can be cycled, from 1 (magnet only) to 4; Reset raises it from
        /// the unlocks.
        /// </summary>
        private int maximumWeapon = 1;
        /// <summary>
        /// Current sideways and vertical speeds in pixels per second. GotHit lowers them and
        /// UpdateGettingFired brings them back 10 per frame.
        /// </summary>
        private float speed = maximumSpeed, gettingDownSpeed = maximumGettingDownSpeed;

        /// <summary>
        /// Created with no shape in CreateCollisionBody; RayHitSomeThing ignores it.
        /// </summary>
        private Body armBody;

        // Saved arm rotation for aiming.
        private float saveArmRot = 0f;

        // This is the position of the hand we want to move the hand to fire.
        private Vector2 desiredHandPos;

        /// <summary>
        /// Chooses the arm texture, which Fire method runs and how far held objects sit in
        /// GetObjectPosition.
        /// </summary>
        private Weapons currentWeapon;

        /// <summary>
        /// Per-attempt counters that Won reads for achievements; Reset zeroes them.
        /// </summary>
        private int magnetsCasted = 0, objectsHolded = 0, portalsCasted = 0;
        private bool usedMagnet = false;

        /// <summary>
        /// Index in portals of the portal being entered; its partner is the exit.
        /// </summary>
        public int PortalBodyIndexGoingToEnter
        {
            get
            {
                return portalBodyIndexGoingToEnter;
            }
        }

        // For test.
        private Texture2D test;

        // Last time from taking hit
        private float lastTimeFromTakingHit, lastTimePlayedHitEffect;

        // Check if you hit an object while you were holding another object
        private bool objectWithMeCollided = false;
        private Vector2 savePos;
        /// <summary>
        /// Smallest ray fraction accepted so far by aimingRayTest; set to 1 before each cast so
        /// hits anywhere along the ray can count.
        /// </summary>
        private float aimingSavedFraction = 0;
        /// <summary>
        /// objectToCheckAgainst is the target whose line of sight a selection ray tests;
        /// objectWasHitWithMe receives the nearest game object the ray hit.
        /// </summary>
        private GameObject objectToCheckAgainst, objectWasHitWithMe;
        /// <summary>
        /// Result of a line-of-sight ray: true only if the nearest fixture that counts belonged to
        /// objectToCheckAgainst.
        /// </summary>
        private bool hittedObject = false;
        /// <summary>
        /// Latched by a controller drop press and cleared once an object is actually released.
        /// </summary>
        private bool dropObjectWithController;

        #region proporties
        /// <summary>
        /// Whether the player holds a weapon object.
        /// </summary>
        public bool HasWeaponObject
        {
            get
            { return hasWeaponObject; }
            set
            { hasWeaponObject = value; }
        }

        /// <summary>
        /// Player's position.
        /// </summary>
        public Vector2 Position
        {
            get
            { return characterTexture.position; }
            set
            {
                // Only X is taken; Y stays under the control of the movement code. The flag stops
                // the next Reset from moving X back to 100.
                characterTexture.position.X = value.X;
                positionChangedLastFrame = true;
            }
        }

        /// <summary>
        /// The position of the collision body for the bullets.
        /// </summary>
        public Vector2 BulletCollisionBody
        {
            get
            {
                // Physics positions are in simulation units; ConvertUnits turns them back into
                // pixels.
                return DrateDex.ConvertUnits.ToDisplayUnits(bulletsCollisionBody.Position);
            }
        }

        public Vector2 ObjectsPosition
        {
            get
            {
                // Pixel point where YouHaveNewObject places a newly held object and where
                // DrawInPortal2 starts its object positions.
                return Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(10f, 30);
            }
        }

        public int NumOfCompoundObjectsWithMe
        {
            get { return compoundObjectsWithMe.Count; }
        }

        public int NumOfSticksWithMe
        {
            get { return sticksWithMe.Count; }
        }

        public int NumOfTrianglesWithMe
        {
            get { return trianglesWithMe.Count; }
        }

        public int NumOfForceCubes
        {
            get { return forceCubesWithMe.Count; }
        }

        /// <summary>
        /// Game Objects I have with me.
        /// </summary>
        public List<GameObject> GameObjectsWithMe
        {
            // Returns the live list rather than a copy, so callers see, and can change, what the
            // player holds.
            get
            { return gameObjectsWithMe; }
        }

        /// <summary>
        /// Returns Current state.
        /// </summary>
        public States CurrentState
        {
            get { return currentState; }
        }

        public Body BulletsCollisionBody { get { return bulletsCollisionBody; } }

        public Body ObjectsCollisionBody { get { return objectsCollisionBody; } }

        /// <summary>
        /// Player's health.
        /// </summary>
        public float Health
        {
            get { return health; }
        }

        /// <summary>
        /// Whether the weapons HUD is shown. Setting it restarts the HUD timer.
        /// </summary>
        private bool DrawHUD
        {
            get { return drawHud; }
            set
            {
                // Any assignment, even false, zeroes hudTimer, so each weapon change keeps the HUD
                // up for a full 3 seconds.
                drawHud = value;
                hudTimer = 0;
            }
        }
        #endregion

        /// <summary>
        /// Help you to start the game.
        /// </summary>
        /// <param name="spriteBatch">Sprite Batch.</param>
        /// <param name="contentManager">Content Manager.</param>
        /// <param name="targetResolution">Target Resolution.</param>
        /// <param name="world">The World.</param>
        /// <param name="portalsManager">Portals Manager.</param>
        /// <param name="atexture">Texture drawer.</param>
        /// <param name="objectsManager">Game Objects Manager.</param>
        /// <param name="aText">Text.</param>
        public void Load(SpriteBatch spriteBatch, ContentManager contentManager, ref Vector2 targetResolution, World world, PortalsManager portalsManager, ATexture atexture,
                            ObjectsManager objectsManager, AText aText)
        {
            #region Player animations
            // Reset, called near the end of Load, uses deadAnimation, currentAnimation,
            // magnetElectric and the bullet pools, so all of them are created before it.
            MovingAnimation = new Animation();
            fallingAnimationStart = new Animation();
            fallingAnimationLoop = new Animation();
            portalBulletAnimation = new Animation();
            mergeBulletAnimation = new Animation();
            portAnimation = new Animation();
            magnetiseBulletAnimation = new Animation();

            // The second argument is the clip's frame count; Animation.Load takes the path prefix
            // of the frames and the texture drawer.
            portAnimation.Load("Textures\\player\\electrocuted\\port_000", 4, atexture);
            fallingAnimationStart.Load("Textures\\player\\falling\\fallstart000", 4, atexture);
            // Set to ResetAtEnd; UpdateWinningAnimation switches to the looping fall once this
            // clip reports that it is no longer Active.
            fallingAnimationStart.currentState = Animation.States.ResetAtEnd;
            fallingAnimationLoop.Load("Textures\\player\\falling\\fallloop000", 2, atexture);

            MovingAnimation.Load("Textures\\player\\Moving\\move000", 6, atexture);
            MovingAnimation.Layer = 0.05f;

            blinkAnimation = new Animation();
            blinkAnimation.Load("Textures\\player\\idle\\blink_000", 4, atexture);
            // Every body clip uses the same 75 and 85 decreases, so switching clips keeps the same
            // drawn size.
            blinkAnimation.WidthDecrease = 75;
            blinkAnimation.HeightDecrease = 85;

            waveAnimation = new Animation();
            waveAnimation.currentState = Animation.States.ResetAtEnd;
            waveAnimation.HeightDecrease = 85;
            waveAnimation.WidthDecrease = 75;

            blinkAnimation.currentState = Animation.States.ResetAtEnd;
            waveAnimation.Load("Textures\\player\\waving\\wave_000", 31, atexture);
            MovingAnimation.Load("Textures\\player\\Moving\\move000", 6, atexture);
            blinkAnimation.Layer = 0.05f;
            waveAnimation.Layer = 0.05f;
            MovingAnimation.Layer = 0.05f;

            rope = new ITexture(spriteBatch, contentManager);
            rope.Load("Textures\\player\\rope");

            arm = new ITexture(spriteBatch, contentManager);
            arm.Load("Textures\\player\\magnet");
            // The arm's pivot; UpdateArm moves it to (70, 15) when the sprite is flipped.
            arm.origin = new Vector2(30, 15);

            // These clips are shared by every bullet of a kind: Update advances them and copies
            // the current frame into each bullet, so pooled bullets animate in step.
            portalBulletAnimation.Load("Textures\\Bullets\\pbullet_000", 3, atexture);
            magnetiseBulletAnimation.Load("Textures\\Bullets\\ora_000", 3, atexture);
            mergeBulletAnimation.Load("Textures\\Bullets\\blu_000", 3, atexture);

            gotHitAnimation = new Animation();
            gotHitAnimation.Load("Textures\\player\\gotHit\\hurt_000", 4, atexture);
            gotHitAnimation.currentState = Animation.States.Loop;
            gotHitAnimation.Layer = 0.05f;
            gotHitAnimation.WidthDecrease = 75;
            gotHitAnimation.HeightDecrease = 85;
            gotHitAnimation.Delay = 0.1f;

            deadAnimation = new Animation();
            deadAnimation.Load("Textures\\player\\death\\death_000", 8, atexture);
            deadAnimation.currentState = Animation.States.Loop;
            deadAnimation.Layer = 0.05f;
            deadAnimation.WidthDecrease = 75;
            deadAnimation.HeightDecrease = 85;
            deadAnimation.Delay = 0.08f;
            // The last state assignment is the one kept, so the death clip plays once and stops at
            // its end.
            deadAnimation.currentState = Animation.States.StopAtEnd;

            magnetiseBulletAnimation.Layer = 0.075f;
            // Layer depths are 0.05 for the body clips, 0.075 for magnetise bullets, 0.09 for the
            // rope and 0.1 for the arm and body texture. The portal draws set some of them to 0
            // and restore these values afterward.
            rope.layer = 0.09f;
            portalBulletAnimation.Delay = 0.075f;
            mergeBulletAnimation.Delay = 0.075f;
            arm.layer = 0.1f;

            #endregion

            fallingAnimationStart.Layer = 0.05f;
            fallingAnimationLoop.Layer = 0.05f;

            // Starts on the walk clip; Reset sets it again.
            currentAnimation = MovingAnimation;
            
            #region Decreasing animations            
            fallingAnimationStart.WidthDecrease = 75;
            fallingAnimationLoop.WidthDecrease = 75;
            fallingAnimationStart.HeightDecrease = 85;
            fallingAnimationLoop.HeightDecrease = 85;
            MovingAnimation.WidthDecrease = 75;
            MovingAnimation.HeightDecrease = 85;
            portAnimation.WidthDecrease = 75;
            portAnimation.HeightDecrease = 85;
            portAnimation.Delay = 0.08f;

            #endregion

            this.spriteBatch = spriteBatch;

            this.screenSize = targetResolution.X;

            // Save the world variable.
            this.world = world;

            magnetElectric = new TwoPoleMagnetElectric();
            // The magnet is given this player, both managers and the MovingToPlayer state, the
            // same state ObjectsCollisionBodyOnCollision checks when a compound object arrives.
            magnetElectric.Load(spriteBatch, contentManager, world, this, objectsManager, portalsManager, GameObject.States.MovingToPlayer, atexture);

            healthBase = atexture.Load("Textures\\HUD\\healthbase");
            healthbars = atexture.Load("Textures\\HUD\\healthbar");

            // characterTexture is not drawn by Draw. Its position and Width serve as the player's
            // logical position and size, with Y starting at startHeight (-1525).
            this.characterTexture = new ITexture(spriteBatch, contentManager);
            test = this.characterTexture.Load("Textures\\Cubes\\cube");
            this.characterTexture.Load("Textures\\Player");
            this.characterTexture.position.Y = Player.startHeight;

            // Runs after world is stored, because all three bodies are made in it, and before the
            // bullet pools, which are given the two sensor bodies.
            CreateCollisionBody();

            portalBullets = new List<PortalBullet>();
            mergerBullets = new List<MergerBullet>();
            magnetiseBullets = new List<MagnetiseBullet>();

            // Create the bullets with specific texture.
            for (int i = 0; i < maximumBullets; i++)
            {
                portalBullets.Add(new PortalBullet(spriteBatch, contentManager, portalsManager));
                portalBullets[i].Load(portalBulletAnimation.CurrentTexture());
                portalBullets[i].Load(world, objectsCollisionBody, bulletsCollisionBody, portalsManager.Portals);

                mergerBullets.Add(new MergerBullet(spriteBatch, contentManager, objectsManager));
                mergerBullets[i].Load(mergeBulletAnimation.CurrentTexture());
                mergerBullets[i].Load(world, objectsCollisionBody, bulletsCollisionBody, portalsManager.Portals);

                magnetiseBullets.Add(new MagnetiseBullet(spriteBatch, contentManager));
                magnetiseBullets[i].Load(magnetiseBulletAnimation.CurrentTexture());
                magnetiseBullets[i].Load(world, objectsCollisionBody, bulletsCollisionBody, portalsManager.Portals);
            }

            this.arm.Load("Textures\\player\\magnetise");

            // Adds this player's handler to the static delegate behind HitRayTest, which is how
            // world ray casts made through hitRayTestCallBack reach RayHitSomeThing.
            magnetHitRayTestEvent += new Pole.MagnetHitRayTestCallBack(RayHitSomeThing);

            this.portalLevel = portalsManager.IsActivated;
            this.portals = portalsManager.Portals;

            aTexture = atexture;

            // Passing newLevel true puts the player in the Entering state at startHeight.
            Reset(portalsManager, true);
            this.characterTexture.layer = 0.1f;

            mergeLevel = GameState.Me.mergeLevel;
            enemiesLevel = GameState.Me.enemiesLevel;
            magnetisingLevel = GameState.Me.magnetiseLevel;
            this.aText = aText;
            this.objectsManager = objectsManager;

            // On a first Load, objectsManager was still unset when Reset ran above, so its
            // selection step was skipped. Here the loop keeps the index of the smallest physics X:
            // objects at X 4, 2 and 7 select index 1.
            if (objectsManager 
                != null && objectsManager.SelectedGameObject == null && objectsManager.Objects.Count > 0)
            {
                int pickIndex = 0;
                float minimumX = float.MaxValue;
                for (int i = 0; i < objectsManager.Objects.Count; i++)
                {
                    if (objectsManager.Objects[i].physicsBody.Position.X < minimumX)
                    {
                        minimumX = objectsManager.Objects[i].physicsBody.Position.X;

                        pickIndex = i;
                    }
                }
                objectsManager.SelectedGameObject = objectsManager.Objects[pickIndex];
            }

            // Loaded as instances where the code must stop or loop the sound; the plain
            // SoundEffects are fired with Play.
            movingEffectInst = contentManager.Load<SoundEffect>("sounds\\effects\\CUB_SFX_Reeling_001").CreateInstance();
            magnetElectricInst = contentManager.Load<SoundEffect>("sounds\\effects\\CUB_SFX_SparkLoop_002").CreateInstance();
            firingPortalEffect = contentManager.Load<SoundEffect>("sounds\\effects\\CUB_SFX_Laser_001");
            firingMergeEffect = contentManager.Load<SoundEffect>("sounds\\effects\\CUB_SFX_Laser_003");
            enteringPortalEffect = contentManager.Load<SoundEffect>("sounds\\effects\\CUB_SFX_SparkLoop_001").CreateInstance();

            gotHitEffects = new List<SoundEffect>();
            // Loads grunts 1 to 9, then 10 and 11 by full name; the last one added is the death
            // grunt GotHit plays when health runs out.
            for (int i = 1; i < 10; i++)
            {
                gotHitEffects.Add(contentManager.Load<SoundEffect>("Sounds\\effects\\PlayerGotHit\\CUB_SFX_Grunt_00" + i));
            }
            gotHitEffects.Add(contentManager.Load<SoundEffect>("Sounds\\effects\\PlayerGotHit\\CUB_SFX_Grunt_010"));
            gotHitEffects.Add(contentManager.Load<SoundEffect>("Sounds\\effects\\PlayerGotHit\\CUB_SFX_Grunt_011"));

            selectWeapon = contentManager.Load<SoundEffect>("sounds\\effects\\selectWeapon");

            firingMagnetiseEffect = contentManager.Load<SoundEffect>("sounds\\effects\\CUB_SFX_PlayerGun_002");

            // Only the magnet spark loops; the walking sound restarts on each Play call while
            // movement keys are held.
            magnetElectricInst.IsLooped = true;
            movingEffectInst.Volume = 0.4f;
            magnetElectricInst.Volume = 0.7f;

            #region Load HUD Textures
            // Loads the eight HUD textures, two per weapon, in the order DrawInfo indexes them.
            for (int i = 1; i < 9; i++)
            {
                HUDTex.Add(contentManager.Load<Texture2D>("Textures\\HUD\\hud_000" + i));
            }
            #endregion

            thinkingBubble = new ThinkingBubble(spriteBatch, contentManager);
            thinkingBubble.Load(); 
        }

        /// <summary>
        /// Get an idea for the player to pop up the though bubble.
        /// </summary>
        /// <param name="text"></param>
        public void AddIdea(String text)
        {
            // Every idea, idle ones included, goes through the bubble, which Update ticks and
            // places beside the player.
            thinkingBubble.Appear(text);
        }

        /// <summary>
        /// Reset the player position and values.
        /// </summary>
        public void Reset(PortalsManager portalsManager, bool newLevel)
        {
            // Clears the selection so that the leftmost-object pick at the end of Reset runs
            // again.
            if (objectsManager != null)
            {
                objectsManager.SelectedGameObject = null;
            }

            // Achievement counters cover a single attempt.
            magnetsCasted = 0;
            objectsHolded = 0;
            // I used my magnet or not!
            usedMagnet = false;
            portalsCasted = 0;

            // X goes back to 100 unless the Position setter has moved the player since the last
            // Reset.
            if (!positionChangedLastFrame)
                this.characterTexture.position.X = 100f;

            // I only want to move him down one time. not every Reset.
            if (newLevel)
            {
                // A new level starts in Entering at -1525, so Update lowers the player first; a
                // retry starts Idle at -825 straight away.
                this.currentState = States.Entering;
                this.characterTexture.position.Y = Player.startHeight;
                this.enteringTimer = 0;
            }
            else
            {
                this.currentState = States.Idle;
                this.characterTexture.position.Y = Player.desiredHeight;
            }
            // Index 0 is allowed for any maximumWeapon, so the magnet is always a valid starting
            // weapon.
            currentWeapon = Weapons.Magnet;


            // The position changed from another class, so don't reset it.
            this.positionChangedLastFrame = false;

            // clear all of the lists.
            cubesWithMe.Clear();
            // Only the lists are emptied; no LeftIt call is made for the objects that were in
            // them.
            sticksWithMe.Clear();
            trianglesWithMe.Clear();
            gameObjectsWithMe.Clear();
            forceCubesWithMe.Clear();
            compoundObjectsWithMe.Clear();

            // Height returns to -825 to match the emptied hands.
            wantedHeight = Player.desiredHeight;

            mergeLevel = GameState.Me.mergeLevel;
            enemiesLevel = GameState.Me.enemiesLevel;
            magnetisingLevel = GameState.Me.magnetiseLevel;
            currentAnimation = MovingAnimation;

            // Unlocks stack: 2 weapons with weaponsLevel, 3 with merge and 4 with magnetise, even
            // when merge is off. Without weaponsLevel, maximumWeapon keeps its earlier value,
            // which is 1 after construction.
            if (GameState.Me.weaponsLevel)
            {
                maximumWeapon = 2;
                if (mergeLevel)
                    maximumWeapon = 3;
                if (magnetisingLevel)
                    maximumWeapon = 4;
            }

            // Returns every portal bullet to its pool.
            for (int i = 0; i < portalBullets.Count; i++)
            {
                portalBullets[i].Deactivate();
            }
            

            // Forgets any half-finished portal entry, so the next entry starts with an infinite
            // previous gap.
            pastPortalDistance = float.PositiveInfinity;
            magnetElectric.Reset(portalsManager);
            
            health = 40;
            portalLevel = portalsManager.IsActivated;
            // Rewinds the death clip so a later death plays it from the start.
            deadAnimation.Reset();
            // Both the texture and the current clip face right again; the arm copies the clip's
            // facing in Update.
            characterTexture.spriteEffects = SpriteEffects.None;
            currentAnimation.spriteEffect = SpriteEffects.None;
            // Same leftmost pick as in Load, now that objectsManager may be set.
            if (objectsManager != null && objectsManager.SelectedGameObject == null && objectsManager.Objects.Count > 0)
            {
                int pickIndex = 0;
                float minimumX = float.MaxValue;
                for (int i = 0; i < objectsManager.Objects.Count; i++)
                {
                    if (objectsManager.Objects[i].physicsBody.Position.X < minimumX)
                    {
                        minimumX = objectsManager.Objects[i].physicsBody.Position.X;

                        pickIndex = i;
                    }
                }

                objectsManager.SelectedGameObject = objectsManager.Objects[pickIndex];
            }

            // Puts the clip at the standard draw offset of (-65, -100) past the magnet point, the
            // offset the movement and portal code also use.
            currentAnimation.Position = characterTexture.position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(-65, -100);
        }

        #region Micro Methods
        /// <summary>
        /// Create the collision bodies.
        /// </summary>
        private void CreateCollisionBody()
        {
            // Radius 0.3 simulation units. UpdateCollisionBody keeps it at the magnet tip, and its
            // contacts tell a pulled object that it has reached the player.
            objectsCollisionBody = BodyFactory.CreateCircle(world, 0.3f, 1);
            // Make the collision body kinematic.
            objectsCollisionBody.BodyType = BodyType.Kinematic;
            // Tell it that when it collides do something.
            objectsCollisionBody.OnCollision += ObjectsCollisionBodyOnCollision;
            // Make it sensor so it will not give physics influence to the object.
            objectsCollisionBody.IsSensor = true;

            // A 1.5 by 1.5 square, using gettingHitBomb, which is also the health a bomb costs. It
            // follows the body and reacts to bombs in BulletsCollisionBodyOnCollision.
            bulletsCollisionBody = BodyFactory.CreateRectangle(world, gettingHitBomb, gettingHitBomb, 1);
            // Make the collision body kinematic.
            bulletsCollisionBody.BodyType = BodyType.Kinematic;
            // Make it sensor so it will not give physics influence to the object.
            bulletsCollisionBody.IsSensor = true;
            // When the bullets collides with something do something.
            bulletsCollisionBody.OnCollision += BulletsCollisionBodyOnCollision;

            // A body with no fixtures, dynamic and free of gravity; RayHitSomeThing skips it by
            // reference.
            armBody = BodyFactory.CreateBody(world);
            armBody.BodyType = BodyType.Dynamic;
            armBody.IgnoreGravity = true;

        }

        /// <summary>
        /// Player got hit by a bomb or a minion it has.
        /// </summary>
        public void GotHit(bool die)
        {
            // A dead player takes no further hits and plays no further sounds.
            if (health <= 0)
                return;
            noActionTimer = 0;

            // Outside boss levels a hit costs 3 health and slows both directions. On boss levels
            // it costs 0.3 health and slows only the vertical speed.
            if (!GameState.Me.BossLevel)
            {
                if (die)
                    health = 0;
                else if (health > 0)
                {
                    // From 40, the thirteenth hit leaves 1 and the fourteenth takes health below
                    // zero.
                    health -= 3f;
                    // The hurt clip is only switched in when it is not already showing, so
                    // repeated hits do not restart it.
                    if (currentAnimation != gotHitAnimation)
                    {
                        gotHitAnimation.Position = currentAnimation.Position;
                        gotHitAnimation.spriteEffect = currentAnimation.spriteEffect;
                        currentAnimation = gotHitAnimation;
                        currentAnimation.Active = true;
                    }
                }

                // Sideways speed falls 150 per hit but never below 70: 500, 350, 200, 70.
                if (speed > Player.minimumSpeed)
                    speed = Math.Max(speed - 150f, Player.minimumSpeed);
                else
                    speed = Player.minimumSpeed;

                // Vertical speed falls 50 per hit down to 50: 300, 250, 200 and so on until 50.
                if (gettingDownSpeed > Player.minimumGettingDownSpeed)
                    gettingDownSpeed = Math.Max(gettingDownSpeed - Player.minimumGettingDownSpeed, Player.minimumGettingDownSpeed);
                else
                    gettingDownSpeed = Player.minimumGettingDownSpeed;
            }
            else
            {
                if (die)
                    health = 0;
                else
                {
                    // At 0.3 per hit, it takes 134 hits to empty 40 health.
                    health -= 0.3f;
                    // Here the hurt clip is switched in and re-activated on every hit, even if it
                    // is already showing.
                    gotHitAnimation.Position = currentAnimation.Position;
                    gotHitAnimation.spriteEffect = currentAnimation.spriteEffect;
                    currentAnimation = gotHitAnimation;
                    currentAnimation.Active = true;
                }

                // Vertical speed falls 50 per hit to a floor of 150: 300, 250, 200, 150, then it
                // stays at 150.
                if (gettingDownSpeed > 150)
                {
                    gettingDownSpeed -= minimumGettingDownSpeed;
                }
                else
                {
                    gettingDownSpeed = 150;
                }
            }

            // A killing hit plays the last grunt. Other hits play a random one of the rest, at
            // most once per 0.5 s as measured by lastTimePlayedHitEffect.
            if (die || health <= 0)
            {
                if (BaseGame.EnableSFX)
                {
                    this.gotHitEffects[gotHitEffects.Count-1].Play();
                }
            }
            else if (lastTimePlayedHitEffect > 0.5f)
            {
                if (BaseGame.EnableSFX)
                {
                    this.gotHitEffects[random.Next(0, gotHitEffects.Count - 1)].Play();
                }
                lastTimePlayedHitEffect = 0;
            }
            // Restarts the 0.5 s quiet period that UpdateGettingFired waits for before restoring
            // speed and health.
            lastTimeFromTakingHit = 0;
            
        }

        #endregion

        #region Big Methods

        /// <summary>
        /// Player change the desired height and the speed of the player due to some parameter.
        /// </summary>
        /// <param name="timeDelta"></param>
        private void HandleMovement(float timeDelta)
        {
            // Pins held objects to the arm before any ray is cast, so the compound piece positions
            // used below are current.
            UpdateObjectsPosition();
            // A frame longer than 0.1 s is skipped, so a stall never turns into one large step
            // past an obstacle.
            if(timeDelta> 0.1f)
                return;

            // The walking sound plays while a direction is held and control is allowed, and stops
            // as soon as neither direction is held.
            if (InputHandler.MoveRight || InputHandler.MoveLeft)
            {
                if (!StopControlling)
                {
                    this.noActionTimer = 0;
                    if (BaseGame.EnableSFX)
                        this.movingEffectInst.Play();
                   
                }
            }

            else
                this.movingEffectInst.Stop();

            this.canMove = true;

            // Started as false so always any call back we use we need to set this value to false again.
            objectWithMeCollided = false;
            // Finds the first held object that collided and clears its flag. When the player is
            // idle, the arm tilts away at 5 radians per second in a direction set by facing. Once
            // canStopDropping is set, a collision also cancels the pending drop.
            for (int i = 0; i < gameObjectsWithMe.Count; i++)
            {
                if (gameObjectsWithMe[i].Collided)
                {
                    if (canStopDropping)
                        wantToDropObject = false;
                    objectWithMeCollided = true;
                    gameObjectsWithMe[i].Collided = false;
                    if (currentState == States.Idle)
                    {
                        wantToAim = false;
                        framesTimer = 0;
                        aimingFramesTimer = 0;
                        if (MovingAnimation.spriteEffect == SpriteEffects.None)
                            arm.rotation += 5 * timeDelta;
                        else
                            arm.rotation -= 5 * timeDelta;
                    }
                    ADebug.AddString("rotation " + arm.rotation);
                    break;
                }
            }
            // Screen Y grows downward, so a Y below wantedHeight means the player must descend.
            // Short 0.3 unit rays go down from the magnet and from every piece of each held
            // compound; any blocking hit stops the descent and also freezes sideways movement for
            // this frame.
            if (characterTexture.position.Y < wantedHeight)
            {
                    rayHitSomething = false;
                    Vector2 p = DrateDex.ConvertUnits.ToSimUnits(this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(20, 20));
                    world.RayCast(this.hitRayTestCallBack, p, p + new Vector2(0, 0.3f));
                    for (int i = 0; i < compoundObjectsWithMe.Count; i++)
                    {
                        for (int j = 0; j < compoundObjectsWithMe[i].objects.Count; j++)
                        {
                            Vector2 p1 = compoundObjectsWithMe[i].objects[j].PhysicalPosition;
                            world.RayCast(this.hitRayTestCallBack, p1, p1 + new Vector2(0, 0.3f));
                        }
                    }
                    // Vertical rays can reach a portal and advance the counter too, so it is
                    // zeroed before the sideways rays start counting.
                    currentRayState = RayState.HitNoPortals;
                    if (!rayHitSomething)
                    {
                        rayHitSomething = false;

                        // Descends at gettingDownSpeed and clamps to wantedHeight so it never
                        // overshoots; at 300 px/s and 60 fps that is 5 px a frame.
                        characterTexture.position.Y += gettingDownSpeed * timeDelta;
                        if (characterTexture.position.Y > wantedHeight)
                            characterTexture.position.Y = wantedHeight;
                    }
                    else
                        this.canMove = false;
            }
            else if (characterTexture.position.Y > wantedHeight)
            {
                    // Rising uses the same test with 0.5 unit rays upward from the compound pieces
                    // and from 50 px above the magnet. A blocked ascent simply waits and does not
                    // freeze sideways movement.
                    rayHitSomething = false;
                    for (int i = 0; i < compoundObjectsWithMe.Count; i++)
                    {
                        for (int j = 0; j < compoundObjectsWithMe[i].objects.Count; j++)
                        {
                            Vector2 p = compoundObjectsWithMe[i].objects[j].PhysicalPosition;
                            world.RayCast(this.hitRayTestCallBack, p, p + new Vector2(0, -0.5f));
                        }
                    }
                    currentRayState = RayState.HitNoPortals;
                    Vector2 p1 = DrateDex.ConvertUnits.ToSimUnits(this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(20, -50));
                    world.RayCast(this.hitRayTestCallBack, p1, p1 + new Vector2(0, -0.5f));
                    if (!rayHitSomething)
                    {
                        characterTexture.position.Y -= gettingDownSpeed * timeDelta;
                        if (characterTexture.position.Y < wantedHeight)
                            characterTexture.position.Y = wantedHeight;
                    }
            }
            // Blocked while descending: the stuck achievement is granted once, objects stay pinned
            // and the rest of the movement is skipped.
            if (!this.canMove)
            {
                if (!Achievements.gotAchievements[4])
                    Achievements.YouGotAchievement(Achievements.AchievementsType.GetStuck);
                UpdateObjectsPosition();
                return;
            }
            // If there is no colliding objects.
            bool oneColliding = false;
            // When no held object reports a collision any more, any left or right block is lifted.
            for (int i = 0; i < gameObjectsWithMe.Count; i++)
            {
                if (gameObjectsWithMe[i].Collided)
                {
                    oneColliding = true;
                    break;
                }
            }
            if (!oneColliding)
                currentObjectsCollidedState = ObjectsCollideStates.NoCollision;

            // We assume the ray hit nothing.
            currentRayState = RayState.HitNoPortals;

            bool collisionReleased = false;
            // Pressing away from the blocked side lifts the block. collisionReleased then skips
            // the collision scan for this frame, so the same contact cannot block again at once.
            if (InputHandler.MoveRight && currentObjectsCollidedState == ObjectsCollideStates.DontMoveLeft)
            {
                currentObjectsCollidedState = ObjectsCollideStates.NoCollision;
                collisionReleased = true;
            }
            if (InputHandler.MoveLeft && currentObjectsCollidedState == ObjectsCollideStates.DontMoveRight)
            {
                currentObjectsCollidedState = ObjectsCollideStates.NoCollision;
                collisionReleased = true;
            }


            // Move to the right
            if (InputHandler.MoveRight && currentObjectsCollidedState != ObjectsCollideStates.DontMoveRight && !StopControlling)
            {
                
                // Moving right keeps the hurt clip if it is playing and otherwise switches to the
                // walk clip, then faces right.
                this.noActionTimer = 0;
                if (currentAnimation != gotHitAnimation)
                {
                    MovingAnimation.Position = currentAnimation.Position;
                    MovingAnimation.Active = true;
                    currentAnimation = MovingAnimation;
                }

                currentAnimation.spriteEffect = SpriteEffects.None;

                // If no collision happened.
                if (currentObjectsCollidedState == ObjectsCollideStates.NoCollision && !collisionReleased)
                {
                    // Check if colliding with Cubes.
                    for (int i = 0; i < gameObjectsWithMe.Count; i++)
                    {
                        // A colliding held object blocks further movement to the right. A
                        // colliding compound piece does the same and also ends the method,
                        // skipping the clip repositioning at the end.
                        if (gameObjectsWithMe[i].Collided)
                        {
                            currentObjectsCollidedState = ObjectsCollideStates.DontMoveRight;
                            gameObjectsWithMe[i].Collided = false;
                            break;
                        }

                        if (gameObjectsWithMe[i].IsCompoundObject)
                        {
                            for (int j = 0; j < gameObjectsWithMe[i].CompoundObject.objects.Count; j++)
                            {
                                if (gameObjectsWithMe[i].CompoundObject.objects[j].Collided)
                                {
                                    currentObjectsCollidedState = ObjectsCollideStates.DontMoveRight;
                                    gameObjectsWithMe[i].CompoundObject.objects[j].Collided = false;
                                    return;
                                }
                            }
                        }
                    }
                }
                // The keyboard leaves the stick X at 0, so a full step of 1 is used. An analogue
                // stick scales the step: X 0.5 at speed 500 moves 250 px/s.
                float stickDir;
                if (InputHandler.MovingStick.X == 0)
                {
                    stickDir = 1;
                }
                else
                {
                    stickDir = InputHandler.MovingStick.X;
                }

                // Right edge: the magnet point may not pass X 1800.
                if ((characterTexture.position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(speed * timeDelta * stickDir, 0)).X > 1800)
                {
                    return;
                }

                // Up to four sideways rays of one simulation unit from different heights on the
                // magnet. Each later ray is cast only while no blocker has been hit and the portal
                // count matches the rays cast so far, so four portal hits in a row bring
                // currentRayState to FourRaysHit.
                rayHitSomething = false;
                Vector2 p = DrateDex.ConvertUnits.ToSimUnits(this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(20, 55));

                currentRayState = RayState.HitNoPortals;
                world.RayCast(this.hitRayTestCallBack,p, p + new Vector2(1, 0));

                if (currentRayState == RayState.OneRayHit || !rayHitSomething)
                {
                    p = DrateDex.ConvertUnits.ToSimUnits(this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(40, 10));
                    world.RayCast(this.hitRayTestCallBack, p, p + new Vector2(1, 0));
                }

                if (currentRayState == RayState.TwoRaysHit || !rayHitSomething)
                {
                    p = DrateDex.ConvertUnits.ToSimUnits(this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(40, -35));
                    world.RayCast(this.hitRayTestCallBack, p, p + new Vector2(1, 0));
                }
                if (currentRayState == RayState.ThreeRaysHit || !rayHitSomething)
                {
                    p = DrateDex.ConvertUnits.ToSimUnits(this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(40, -65));
                    world.RayCast(this.hitRayTestCallBack, p, p + new Vector2(1, 0));
                }

                // The step is taken only when no ray met a blocking fixture.
                if (!rayHitSomething)
                {
                    characterTexture.position.X += speed * timeDelta * stickDir;
                }
            }
            // Move to the left.
            else if (InputHandler.MoveLeft && currentObjectsCollidedState != ObjectsCollideStates.DontMoveLeft && !StopControlling)
            {
                // Moving left mirrors the right case: same clip rules, facing flipped, and a block
                // toward the left when a held object collides.
                noActionTimer = 0;
                if (currentAnimation != gotHitAnimation)
                {
                    currentAnimation.Active = true;
                    MovingAnimation.Position = currentAnimation.Position;
                    MovingAnimation.Active = true;
                    currentAnimation = MovingAnimation;
                }

                currentAnimation.spriteEffect = SpriteEffects.FlipHorizontally;

                // If no collision happened.
                if (currentObjectsCollidedState == ObjectsCollideStates.NoCollision && !collisionReleased)
                {
                    // Check if colliding with Cubes.
                    for (int i = 0; i < gameObjectsWithMe.Count; i++)
                    {
                        if (gameObjectsWithMe[i].Collided)
                        {
                            currentObjectsCollidedState = ObjectsCollideStates.DontMoveLeft;
                            gameObjectsWithMe[i].Collided = false;
                            break;
                        }

                        if (gameObjectsWithMe[i].IsCompoundObject)
                        {
                            for (int j = 0; j < gameObjectsWithMe[i].CompoundObject.objects.Count; j++)
                            {
                                if (gameObjectsWithMe[i].CompoundObject.objects[j].Collided)
                                {
                                    currentObjectsCollidedState = ObjectsCollideStates.DontMoveLeft;
                                    gameObjectsWithMe[i].CompoundObject.objects[j].Collided = false;
                                    return;
                                }
                            }
                        }
                    }
                }

                rayHitSomething = false;
                float stickDir;
                if (InputHandler.MovingStick.X == 0)
                {
                    stickDir = -1;
                }
                else
                {
                    stickDir = InputHandler.MovingStick.X;
                }

                // The left edge depends on the world: 70 in world 1 and 115 elsewhere, again
                // measured at the magnet point.
                if (GameState.Me.CurrentWorld == 1)
                {
                    if ((characterTexture.position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(speed * timeDelta * stickDir, 0)).X < 70)
                    {
                        return;
                    }
                }
                else
                {
                    if ((characterTexture.position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(speed * timeDelta * stickDir, 0)).X < 115)
                    {
                        return;
                    }
                }

                // The same four-ray chain as the right side, cast leftward from other heights.
                currentRayState = RayState.HitNoPortals;

                Vector2 p = DrateDex.ConvertUnits.ToSimUnits(this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(20, 40));
                
                world.RayCast(this.hitRayTestCallBack, p, p + new Vector2(-1, 0));

                if (currentRayState == RayState.OneRayHit || !rayHitSomething)
                {
                    p = DrateDex.ConvertUnits.ToSimUnits(this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(20, -65));
                    world.RayCast(this.hitRayTestCallBack, p, p + new Vector2(-1, 0));
                }
                if (currentRayState == RayState.TwoRaysHit || !rayHitSomething)
                {
                    p = DrateDex.ConvertUnits.ToSimUnits(this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(20, -35));
                    world.RayCast(this.hitRayTestCallBack, p, p + new Vector2(-1, 0));
                }
                if (currentRayState == RayState.ThreeRaysHit || !rayHitSomething)
                {
                    p = DrateDex.ConvertUnits.ToSimUnits(this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(20, -55));
                    world.RayCast(this.hitRayTestCallBack, p, p + new Vector2(-1, 0));
                }

                // Wraps the arm angle into the range -π to π; for example, 4 rad becomes 4 - 2π,
                // about -2.28.
                while (arm.rotation < -MathHelper.Pi)
                {
                    arm.rotation += MathHelper.TwoPi;
                }
                while (arm.rotation > MathHelper.Pi)
                {
                    arm.rotation -= MathHelper.TwoPi;
                }
                if (!rayHitSomething)
                {
                    characterTexture.position.X += speed * timeDelta * stickDir;
                }
            }
            else if (idle)
            {
                // A pending idle idea plays the wave clip from its start, unless the walk clip is
                // current; the flag is consumed either way.
                if(currentAnimation != MovingAnimation)
                {
                    waveAnimation.spriteEffect = currentAnimation.spriteEffect;
                    waveAnimation.Position = currentAnimation.Position;
                    waveAnimation.Reset();
                    currentAnimation = waveAnimation;
                    currentAnimation.Active = true;
                }
                idle = false;
            }
            else if(currentAnimation == MovingAnimation)
            {
                // When walking has stopped and the walk clip is back on frame 0, it is halted and
                // a blink is queued; Update plays the blink once the clip is inactive.
                if(currentAnimation.CurrentFrame == 0)
                {
                    currentAnimation.Active = false;
                    playBlink = true;
                }
            }
            // Keeps the clip at the standard offset from the body after any move this frame.
            if (currentAnimation.Position != characterTexture.position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(-65, -100))
            {
                currentAnimation.Position = characterTexture.position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(-65, -100);
            }

            // All four sideways rays counted the same portal, so the player starts walking through
            // it.
            if (currentRayState == RayState.FourRaysHit)
            {
                currentState = States.EnteringPortal;
            }
        }

        /// <summary>
        /// Update the aiming
        /// </summary>
        private void UpdateAiming()
        {
            // Turns the aim stick into an arm angle: π is added, plus 0.3 more when facing right,
            // the same offset FireMagnet removes when it turns the angle back into a direction.
            Vector2 secondJoyStick = InputHandler.AimingStick;
            float newRot = 0;
            if (currentAnimation.spriteEffect == SpriteEffects.None)
            {
                newRot = RotationClass.VectorToRot(secondJoyStick) + MathHelper.Pi + 0.3f;
            }
            else
            {
                newRot = RotationClass.VectorToRot(secondJoyStick) + MathHelper.Pi;
            }
            aimingExist = secondJoyStick != Vector2.Zero;
            // The stick must stay off centre. The first frame only sets wantToAim, the counter
            // reaches 2 two frames later and the arm snaps to the stick, and then the cycle
            // restarts, so a held stick re-aims every third frame.
            if (wantToAim && aimingExist)
            {
                aimingFramesTimer++;
                if (aimingFramesTimer == 2)
                {
                    arm.rotation = newRot;
                    aimingFramesTimer = 0;
                    wantToAim = false;

                    Vector2 dir;
                    if (arm.spriteEffects == SpriteEffects.None)
                    {
                        // Turns the arm angle back into a pointing direction with the offset for
                        // the current facing, then casts 2000 px and selects the nearest game
                        // object hit, if any.
                        dir = RotationClass.RotToVector(arm.rotation + MathHelper.PiOver2 - 0.3f);
                    }
                    else
                    {
                        dir = RotationClass.RotToVector(arm.rotation + MathHelper.PiOver2 + 0.175f);
                    }
                    dir.Normalize();
                    ADebug.AddString("Dir " + dir);
                    // Fraction 1 accepts hits along the whole ray. objectToCheckAgainst is left
                    // over from earlier casts, so only objectWasHitWithMe is used here.
                    aimingSavedFraction = 1;
                    objectWasHitWithMe = null;
                    world.RayCast(aimingRayTest, ConvertUnits.ToSimUnits(ref arm.position), ConvertUnits.ToSimUnits(arm.position + dir * 2000));
                    if (objectWasHitWithMe != null)
                    {
                        objectsManager.SelectedGameObject = objectWasHitWithMe;
                    }
                }
            }
            else
            {
                if (aimingExist)
                {
                    wantToAim = true;
                }
            }
        }

        /// <summary>
        /// Fire the magnet if the player press the fire button.
        /// </summary>
        /// <param name="timeDelta"></param>
        private void FireMagnet(float timeDelta)
        {
            usedMagnet = true;
            if (!Achievements.gotAchievements[1])
            {
                // Casts are only counted until the achievement is won; the 25th cast grants it.
                this.magnetsCasted++;
                if (this.magnetsCasted >= 25)
                {
                    Achievements.YouGotAchievement(Achievements.AchievementsType.MagnetCaster);
                }
            }
            this.noActionTimer = 0;
            if (BaseGame.EnableSFX)
            {
                magnetElectricInst.Play();
            }
            // Blocks dropping for 0.1 s so the same press does not also release an object.
            this.stopDroppingTimer = 0.1f;

            this.rayHitThing = false;

            // The same three values are passed to magnetElectric.Used here and in the
            // MovingHandCastingMagnet state.
            int rightSide = 95;

            int rayDepth = -40;
            int rayStartHeight = -20;

            if (BaseGame.EnableController)
            {
                // With a controller, a selected object and a centred aim stick, the arm first
                // swings to the object and the cast happens when the swing settles. Otherwise the
                // magnet is cast at once along the arm.
                if (this.objectsManager.SelectedGameObject != null && !aimingExist)
                {
                    currentState = States.MovingHandCastingMagnet;
                    desiredHandPos = objectsManager.SelectedGameObject.Position;
                }
                else
                {
                    Vector2 dir;
                    if (arm.spriteEffects == SpriteEffects.None)
                    {
                        dir = RotationClass.RotToVector(arm.rotation + MathHelper.PiOver2 - 0.3f);
                    }
                    else
                    {
                        dir = RotationClass.RotToVector(arm.rotation + MathHelper.PiOver2 + 0.175f);
                    }
                    dir.Normalize();
                    // Casts 2000 px along the arm. If an object will come, the state becomes
                    // UsingMagnet and the object is remembered for the arrival callback.
                    magnetElectric.Used(arm.position, arm.position + dir * 2000, rayStartHeight, rayDepth, rightSide);
                    drawMagnetForOneFrame = true;
                    drawMagnetTimer = drawMagnetDuration;

                    // If our magnet found an object that can move to our magnet.
                    if (magnetElectric.ObjectWillMoveToMagnet != null)
                    {
                        this.rayHitThing = true;
                        this.currentState = States.UsingMagnet;
                        this.gameObjectCommingToYou = this.magnetElectric.ObjectWillMoveToMagnet;
                    }
                    else
                        this.currentState = States.Idle;
                    // Starts the pull and updates the magnet once right away, in the same order as
                    // the swing path uses.
                    magnetElectric.StartGettingTheObject();
                    magnetElectric.Update(timeDelta);
                }
            }
            else
            {
                // With the mouse the arm always swings toward the cursor first; screen coordinates
                // are divided by the scale to get game coordinates.
                currentState = States.MovingHandCastingMagnet;
                desiredHandPos = new Vector2(DrateDex.AMouse.Position.X / widthScale, DrateDex.AMouse.Position.Y / heightScale);
            }
        }

        /// <summary>
        /// Update the position of the collision bodies.
        /// </summary>
        private void UpdateCollisionBody()
        {
            
            // Puts the objects sensor 100 px from the arm pivot along the arm, at angle offset 1.3
            // facing right or 1.8 flipped, the same directions GetObjectPosition uses for held
            // objects.
            if (currentAnimation.spriteEffect == SpriteEffects.None)
            {
                objectsCollisionBody.Position = DrateDex.ConvertUnits.ToSimUnits(arm.position + 
                                            RotationClass.RotToVector(arm.rotation + 1.3f) * 100);
            }

            else
            {
                objectsCollisionBody.Position = DrateDex.ConvertUnits.ToSimUnits(arm.position + 
                                            RotationClass.RotToVector(arm.rotation + 1.8f) * 100);
            }
                

            // If the texture is flipped horizontally.
            if (currentAnimation.spriteEffect == SpriteEffects.None)
            {
                // The bullets sensor sits 60 px right of and 10 px below the magnet point in both
                // facings.
                bulletsCollisionBody.Position = DrateDex.ConvertUnits.ToSimUnits(this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(60, 10));
            }
            else
                bulletsCollisionBody.Position = DrateDex.ConvertUnits.ToSimUnits(this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(60, 10));
        }

        /// <summary>
        /// Fire Merge bullets.
        /// </summary>
        private void FireMergeBullet()
        {
            // With a controller, the first idle bullet fires along the arm and appears 75 px ahead
            // of the start point; with all five in flight nothing fires. With the mouse the arm
            // swings first and Update fires toward the cursor.
            this.noActionTimer = 0;
            if (BaseGame.EnableController)
            {
                for (int i = 0; i < mergerBullets.Count; i++)
                {
                    if (!mergerBullets[i].IsActive)
                    {
                        Vector2 start = this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(50, 0);
                        Vector2 dir = RotationClass.RotToVector(arm.rotation + MathHelper.PiOver2 - 0.3f);
                        if (arm.spriteEffects == SpriteEffects.FlipHorizontally)
                        {
                            dir = RotationClass.RotToVector(arm.rotation + MathHelper.PiOver2 + 0.3f);
                        }
                        dir.Normalize();
                        mergerBullets[i].Activate(start + dir * 75, dir);
                        if (BaseGame.EnableSFX)
                        {
                            firingMergeEffect.Play(0.75f, 0, 0);
                        }
                        break;
                    }
                }
            }
            else
            {
                this.currentState = States.MovingHandFireMerge;
                desiredHandPos = new Vector2(DrateDex.AMouse.Position.X / widthScale, DrateDex.AMouse.Position.Y / heightScale);
            }
        }

        /// <summary>
        /// Update merge bullets.
        /// </summary>
        /// <param name="timeDelta"></param>
        private void UpdateMerging(float timeDelta)
        {
            // Every merge bullet is updated, active or not; portal bullets instead are updated
            // only when active.
            for(int i =0; i < mergerBullets.Count; i ++)
            {
                mergerBullets[i].Update(timeDelta);
            }
        }


        private void UpdateMagnetising(float timeDelta)
        {
            for (int i = 0; i < magnetiseBullets.Count; i++)
            {
                magnetiseBullets[i].Update(timeDelta);
            }
        }


        /// <summary>
        /// Fire portal.
        /// </summary>
        private void FirePortal()
        {
            // Counted on every request, even when no bullet is free or the mouse swing has not yet
            // fired; Won reads this count.
            this.portalsCasted++;
            this.noActionTimer = 0;
            if (BaseGame.EnableController)
            {
                for (int i = 0; i < portalBullets.Count; i++)
                {
                    if (!portalBullets[i].IsActive)
                    {
                        Vector2 start = this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(30, 0);
                        // Portal shots use an angle offset of -0.4 facing right, a little more
                        // than the -0.3 used by the other weapons.
                        Vector2 dir = RotationClass.RotToVector(arm.rotation + MathHelper.PiOver2 - 0.4f);
                        if (arm.spriteEffects == SpriteEffects.FlipHorizontally)
                        {
                            dir = RotationClass.RotToVector(arm.rotation + MathHelper.PiOver2 + 0.3f);
                        }
                        dir.Normalize();
                        portalBullets[i].Activate(start + dir * 75, dir);
                        if (BaseGame.EnableSFX)
                        {
                            firingPortalEffect.Play(0.5f, 0, 0);
                        }
                        break;
                    }
                }
            }
            else
            {
                this.currentState = States.MovingHandFirePortal;
                desiredHandPos = new Vector2(DrateDex.AMouse.Position.X / widthScale, DrateDex.AMouse.Position.Y / heightScale);
            }
        }

        /// <summary>
        /// Fire Magnetising bullet.
        /// </summary>
        private void FireMagnetising()
        {
            // Same pattern as the merge shot, but the bullet appears 100 px out along the
            // direction and the flipped offset is +0.25.
            this.noActionTimer = 0;
            if (BaseGame.EnableController)
            {
                for (int i = 0; i < magnetiseBullets.Count; i++)
                {
                    if (!magnetiseBullets[i].IsActive)
                    {
                        Vector2 start = this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(30, 0);
                        Vector2 dir;
                        if (arm.spriteEffects == SpriteEffects.FlipHorizontally)
                        {
                            dir = RotationClass.RotToVector(arm.rotation + MathHelper.PiOver2 + 0.25f);
                        }
                        else
                        {
                            dir = RotationClass.RotToVector(arm.rotation + MathHelper.PiOver2 - 0.3f);
                        }
                        dir.Normalize();
                        magnetiseBullets[i].Activate(start + dir * 100, dir);
                        if (BaseGame.EnableSFX)
                        {
                            firingMagnetiseEffect.Play(0.95f, 0, 0);
                        }
                        break;
                    }
                }
            }
            else
            {
                this.currentState = States.MovingHandFireMagnetising;
                desiredHandPos = new Vector2(DrateDex.AMouse.Position.X / widthScale, DrateDex.AMouse.Position.Y / heightScale);
            }
        }

        /// <summary>
        /// Update portal bullets.
        /// </summary>
        /// <param name="timeDelta"></param>
        /// <param name="objectsInPortal"></param>
        private void UpdatePortalBullets(float timeDelta, bool objectsInPortal)
        {
            // Only active portal bullets are updated; objectsInPortal is passed through unchanged.
            for (int i = 0; i < portalBullets.Count; i++)
            {
                if (portalBullets[i].IsActive)
                {
                    portalBullets[i].Update(timeDelta, objectsInPortal);
                }
            }
        }

        /// <summary>
        /// Update entering portal.
        /// </summary>
        /// <param name="timeDelta"></param>
        private void UpdateEnteringPortal(float timeDelta)
        {
            // A frame longer than 0.1 s is skipped, as in HandleMovement.
            if(timeDelta > 0.1f)
                return;
            // Entering portal.
            Portal enteringPortal = portals[portalBodyIndexGoingToEnter];
            // The target point is 30 px in front of the entry portal, along its normal.
            Vector2 pPos = DrateDex.ConvertUnits.ToDisplayUnits(enteringPortal.PhysicsBody.Position) + new Vector2(30 * -enteringPortal.Normal.X, 0);

            // The gap's sign times 250, then its absolute value, so the speed is always 250; the
            // walking direction comes from the portal normal instead.
            float speed = pPos.X - currentAnimation.Position.X;

            speed = speed / Math.Abs(speed);
            speed *= enteringPortalSpeed;
            speed = Math.Abs(speed);

            speed = Math.Abs(speed);
            if (BaseGame.EnableSFX)
            {
                enteringPortalEffect.Play();
            }
            // Walks against the entry portal's normal; a normal X of -1 moves the player right at
            // 250 px/s.
            this.characterTexture.position.X += speed * timeDelta * -enteringPortal.Normal.X;
            currentAnimation.Position = characterTexture.position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(-65, -100);
            float distance;
            // The gap is measured on X only, from the target to the player's leading edge: the
            // right edge (X + Width) for a portal facing right, otherwise the left edge.
            if (enteringPortal.PortalDirection == PortalDirection.Right)
            {
                distance = Vector2.Distance(new Vector2(pPos.X, 0),
                                    new Vector2(characterTexture.position.X + this.characterTexture.Width, 0));
            }
            else
            {
                distance = Vector2.Distance(new Vector2(pPos.X, 0),
                                    new Vector2(characterTexture.position.X, 0));
            }
            // The port clip is shown for every frame of the entry.
            portAnimation.spriteEffect = currentAnimation.spriteEffect;
            portAnimation.Position = currentAnimation.Position;
            currentAnimation = portAnimation;

            // The entry is finished once the gap is 0.1 px or less, or when it grew since last
            // frame, meaning the target was passed between frames; otherwise the gap is stored for
            // the next frame's test.
            if (distance <= 0.1f || distance > pastPortalDistance)
            {
                currentAnimation = MovingAnimation;
                // Adds 63 px of height for every piece after the first of each held compound, for
                // example 126 for a three-piece compound, then hands all held compounds to
                // RemoveCompoundObject and forgets them.
                for (int i = 0; i < compoundObjectsWithMe.Count; i++)
                {
                    for (int j = 1; j < compoundObjectsWithMe[i].objects.Count; j++)
                    {
                        wantedHeight += eachObjectDecreaseHeight;
                    }
                }
                for (int i = 0; i < compoundObjectsWithMe.Count; i++)
                {
                    objectsManager.RemoveCompoundObject(compoundObjectsWithMe[i]);
                }
                this.compoundObjectsWithMe.Clear();
                pastPortalDistance = float.PositiveInfinity;
                this.currentState = States.Idle;
                
                // The partner portal is the exit.
                Portal portal2 = portals[(portalBodyIndexGoingToEnter + 1) % 2];

                Vector2 pos;
                // The player appears at the exit by the same gap, out along the exit normal, with
                // Y at the portal less the magnet offset. For an exit not facing right, the body
                // width is shifted too so the left edge lines up.
                if (portal2.PortalDirection == PortalDirection.Right)
                {
                    pos = DrateDex.ConvertUnits.ToDisplayUnits(portal2.PhysicsBody.Position) +
                        new Vector2(distance * -portal2.Normal.X, -TwoPoleMagnetElectric.MagnetOffset.Y);
                }
                else
                {
                    pos = DrateDex.ConvertUnits.ToDisplayUnits(portal2.PhysicsBody.Position) +
                        new Vector2(-characterTexture.Width * -portal2.Normal.X + distance * -portal2.Normal.X, -TwoPoleMagnetElectric.MagnetOffset.Y);
                }

                characterTexture.position = pos;
                currentAnimation.Position = characterTexture.position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(-65, -100);
                ADebug.AddString("new pos " + currentAnimation.Position);
                // When both portals face the same way, the player walks out reversed, so the
                // facing flips.
                if (portals[(portalBodyIndexGoingToEnter + 1) % 2].PortalDirection == portals[portalBodyIndexGoingToEnter].PortalDirection)
                {
                    if (currentAnimation.spriteEffect == SpriteEffects.FlipHorizontally)
                        currentAnimation.spriteEffect = SpriteEffects.None;
                    else currentAnimation.spriteEffect = SpriteEffects.FlipHorizontally;
                }
            }
            else
                pastPortalDistance = distance;

            // Keeps held objects on the arm after the move or the jump to the exit.
            UpdateObjectsPosition();
        }

        /// <summary>
        /// Places every held object at its arm slot and stops it, so physics cannot carry it away
        /// between frames.
        /// </summary>
        public void UpdateObjectsPosition()
        {
            for (int i = 0; i < gameObjectsWithMe.Count; i++)
            {
                // GetObjectPosition returns pixels, but bodies take simulation units.
                Vector2 pos = GetObjectPosition(gameObjectsWithMe[i]);
                pos = DrateDex.ConvertUnits.ToSimUnits(pos);

                if (gameObjectsWithMe[i].IsCompoundObject)
                {
                    // Compound pieces keep their own rotation, so the shape stays as it was
                    // grabbed.
                    gameObjectsWithMe[i].SetPositionKeepRotation(ref pos);
                }

                if (!gameObjectsWithMe[i].IsCompoundObject)
                {
                    // Other objects take the arm angle less 0.3 facing right, or plus 0.3 flipped,
                    // the same angles DrawInPortal2 draws them with.
                    if (arm.spriteEffects == SpriteEffects.None)
                    {
                        gameObjectsWithMe[i].physicsBody.SetTransform(ref pos, arm.rotation - 0.3f);
                    }
                    else
                    {
                        gameObjectsWithMe[i].physicsBody.SetTransform(ref pos, arm.rotation + 0.3f);
                    }
                }
                gameObjectsWithMe[i].physicsBody.LinearVelocity = Vector2.Zero;
            }
            saveArmRot = arm.rotation;
            savePos = characterTexture.position;
        }

        /// <summary>
        /// Update player get hit.
        /// </summary>
        /// <param name="timeDelta"></param>
        private void UpdateGettingFired(float timeDelta)
        {
            // Both timers grow every frame; hits reset them to 0.
            this.lastTimeFromTakingHit += timeDelta;
            this.lastTimePlayedHitEffect += timeDelta;

            // After 0.5 s without a hit, speeds climb 10 per frame back to 500 and 300; from 70 it
            // takes 43 frames to reach 500.
            if (this.lastTimeFromTakingHit > 0.5f)
            {
                if (speed < Player.maximumSpeed)
                {
                    speed += 10f;
                }
                else
                    speed = Player.maximumSpeed;

                if (gettingDownSpeed < Player.maximumGettingDownSpeed)
                {
                    gettingDownSpeed += 10f;
                }
                else
                    gettingDownSpeed = Player.maximumGettingDownSpeed;
                if (!GameState.Me.BossLevel)
                {
                    // Ends the hurt clip and keeps its position and facing for the walk clip.
                    MovingAnimation.spriteEffect = currentAnimation.spriteEffect;
                    MovingAnimation.Position = currentAnimation.Position;
                    if (currentAnimation == gotHitAnimation)
                    {
                        currentAnimation = MovingAnimation;
                    }

                    // Player gets healthier.
                    if (health < 40)
                    {
                        // Recovering from below 5 health grants the low-health achievement.
                        if (health < 5 && !Achievements.gotAchievements[15])
                        {
                            Achievements.YouGotAchievement(Achievements.AchievementsType.LowHealth);
                        }
                        // Health climbs 2 per frame until it reaches or passes 40, then is set to
                        // exactly 40; from 34 it takes three frames to get back to 40.
                        health += 2f;
                    }
                    else
                    {
                        health = 40;
                    }
                }
                else
                {
                    // Boss levels end the hurt clip but never restore health.
                    MovingAnimation.spriteEffect = currentAnimation.spriteEffect;
                    MovingAnimation.Position = currentAnimation.Position;
                    if (currentAnimation == gotHitAnimation)
                    {
                        currentAnimation = MovingAnimation;
                    }
                }
            }
        }

        /// <summary>
        /// Player won!
        /// </summary>
        public void Won()
        {
            // The three holding and magnet checks are skipped on level 38, and the no-magnet check
            // also skips level 4.
            if (GameState.Me.CurrentLevel != 38)
            {
                if (!Achievements.gotAchievements[0] && objectsHolded == 0)
                {
                    Achievements.YouGotAchievement(Achievements.AchievementsType.NoHolding);
                }
                if (GameState.Me.CurrentLevel == 4 && !Achievements.gotAchievements[3] && objectsHolded == 0)
                {
                    Achievements.YouGotAchievement(Achievements.AchievementsType.Level4NoHolding);
                }
                if (!Achievements.gotAchievements[8] && !usedMagnet && GameState.Me.CurrentLevel != 4)
                {
                    Achievements.YouGotAchievement(Achievements.AchievementsType.NoMagnetUsed);
                }
            }
            // The portal achievements need exactly one portal shot on levels 15 and 34.
            if (!Achievements.gotAchievements[7] && GameState.Me.CurrentLevel == 15 && portalsCasted == 1)
            {
                Achievements.YouGotAchievement(Achievements.AchievementsType.PortalAllowed1);
            }
            if (!Achievements.gotAchievements[12] && GameState.Me.CurrentLevel == 34 && portalsCasted == 1)
            {
                Achievements.YouGotAchievement(Achievements.AchievementsType.PortalAllowed1Again);
            }
            // Starts the falling clip that UpdateWinningAnimation continues.
            fallingAnimationStart.Position = currentAnimation.Position;
            fallingAnimationStart.spriteEffect = currentAnimation.spriteEffect;
            currentAnimation = fallingAnimationStart;
            thinkingBubble.Disappear();
            movingEffectInst.Stop();
            // An object still on its way to the magnet is released with LeftIt.
            if (currentState == States.UsingMagnet)
            {
                gameObjectCommingToYou.LeftIt();
            }
        }

        /// <summary>
        /// Animation When Dies
        /// </summary>
        public void Dead()
        {
            // Shows the death clip in place of the current one, hides the bubble and stops
            // walking; UpdateDyingAnimation only advances the clip after this.
            deadAnimation.Position = currentAnimation.Position;
            deadAnimation.spriteEffect = currentAnimation.spriteEffect;
            currentAnimation = deadAnimation;
            thinkingBubble.Disappear();
            movingEffectInst.Stop();
            if (currentState == States.UsingMagnet)
            {
                gameObjectCommingToYou.LeftIt();
            }
        }

        /// <summary>
        /// Update winning animation.
        /// </summary>
        /// <param name="timeDelta">Time between frames.</param>
        public void UpdateWinningAnimation(float timeDelta)
        {
            currentAnimation.Update(timeDelta);

            // Switches to the looping fall once the start clip is no longer Active.
            if (currentAnimation == fallingAnimationStart && !currentAnimation.Active)
            {
                fallingAnimationLoop.Position = currentAnimation.Position;
                fallingAnimationLoop.spriteEffect = currentAnimation.spriteEffect;
                currentAnimation = fallingAnimationLoop;
            }

            // Rope, clip, arm and held objects move down by 500 px/s times the frame time, and the
            // bullets sensor follows at (50, -5) or (10, -5) by facing; characterTexture itself is
            // not moved.
            Vector2 changeVect = new Vector2(0, fallingSpeed) * timeDelta;

            rope.position += changeVect;
            currentAnimation.Position += changeVect;
            arm.position += changeVect;

            for (int i = 0; i < gameObjectsWithMe.Count; i++)
            {
                gameObjectsWithMe[i].MoveY(fallingSpeed * timeDelta);
            }

            if (currentAnimation.spriteEffect == SpriteEffects.None)
            {
                this.bulletsCollisionBody.Position = DrateDex.ConvertUnits.ToSimUnits(this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(50, -5));
            }
            else
                this.bulletsCollisionBody.Position = DrateDex.ConvertUnits.ToSimUnits(this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(10, -5));
        }

        public void UpdateDyingAnimation(float timeDelta)
        {
            currentAnimation.Update(timeDelta);
        }

        /// <summary>
        /// Release one object.
        /// </summary>
        private void LeftObject()
        {
            // Every caller here checks first that something is held. Height is raised back by 63
            // once per call, whatever is released.
            this.LeftingSomething();

            
            // The most recently held object decides what kind of release happens.
            int index = gameObjectsWithMe.Count - 1;
            if (gameObjectsWithMe[index].IsCompoundObject)
            {
                // A compound is released whole: every piece gets LeftIt and leaves
                // gameObjectsWithMe, then the compound leaves its list. The method returns before
                // the final removal because the pieces are already gone.
                for (int i = 0; i < compoundObjectsWithMe[compoundObjectsWithMe.Count - 1].objects.Count; i++)
                {
                    compoundObjectsWithMe[compoundObjectsWithMe.Count - 1].objects[i].LeftIt();
                    gameObjectsWithMe.Remove(compoundObjectsWithMe[compoundObjectsWithMe.Count - 1].objects[i]);
                }
                compoundObjectsWithMe.Remove(compoundObjectsWithMe[compoundObjectsWithMe.Count - 1]);
                return;
            }
            else if (gameObjectsWithMe[index] is ForceCube)
            {
                // ForceCube is tested before Cube here and in YouHaveNewObject, so both methods
                // sort an object the same way.
                this.forceCubesWithMe[forceCubesWithMe.Count - 1].LeftIt();
                this.forceCubesWithMe.RemoveAt(forceCubesWithMe.Count - 1);
            }
            else if (gameObjectsWithMe[index] is Cube)
            {
                if (cubesWithMe.Count > 0)
                {
                    // On magnetise levels, the first held magnet cube that is not an end cube is
                    // released instead of the last one, if there is such a cube.
                    if (GameState.Me.magnetiseLevel)
                    {
                        for (int i = 0; i < cubesWithMe.Count; i++)
                        {
                            if (cubesWithMe[i].IsMagnet && !cubesWithMe[i].IsEndCube)
                            {
                                index = gameObjectsWithMe.IndexOf(cubesWithMe[i]);
                                break;
                            }
                        }
                    }
                    // The cubes of a merged pair parted in a portal are held but in no list of their kind.
                    gameObjectsWithMe[index].LeftIt();
                    cubesWithMe.Remove(gameObjectsWithMe[index] as Cube);
                }
                else
                {
                    gameObjectsWithMe[index].LeftIt();
                }
            }
            else if (gameObjectsWithMe[index] is Triangle)
            {
                // The last held triangle is released; it is the same object as the last entry of
                // gameObjectsWithMe.
                this.trianglesWithMe[trianglesWithMe.Count - 1].LeftIt();
                trianglesWithMe.RemoveAt(trianglesWithMe.Count - 1);
            }
            else if (gameObjectsWithMe[index] is Stick)
            {
                this.sticksWithMe[sticksWithMe.Count - 1].LeftIt();
                sticksWithMe.RemoveAt(sticksWithMe.Count - 1);
            }

            // Removal by reference takes out the chosen object even when index no longer points at
            // the last entry.
            gameObjectsWithMe.Remove(gameObjectsWithMe[index]);
        }

        /// <summary>
        /// Add a new idle idea to the though bubble.
        /// </summary>
        public void AddIdleIdea()
        {
            
            // A new Random on each call; Next(0, 2) returns 0 or 1, so half of the calls show an
            // idea and grant the bored achievement.
            Random ran = new Random();
            int ok = ran.Next(0, 2);
            if (ok == 1)
            {
                int text = ran.Next(0, IdleIdeas.Length);
                AddIdea(IdleIdeas[text]);
                if (!Achievements.gotAchievements[2])
                {
                    Achievements.YouGotAchievement(Achievements.AchievementsType.Bored);
                }
            }
            
            // The wave is requested either way; HandleMovement plays it.
            idle = true;

        }
        #endregion

        /// <summary>
        /// Player plays portal level.
        /// </summary>
        public void PortalLevel()
        {
            this.portalLevel = true;
        }

        /// <summary>
        /// Change current weapon.
        /// </summary>
        /// <param name="newWeapon"> new Weapon to equip with.</param>
        private void ChangeWeapon(Weapons newWeapon)
        {
            this.noActionTimer = 0;
            // The HUD is shown and its timer restarted even when the request is refused.
            DrawHUD = true;
            // A negative value from cycling left past the magnet wraps to the last allowed weapon;
            // with maximumWeapon 4 that is Magnetising.
            if (newWeapon < 0)
                newWeapon = (Weapons)(this.maximumWeapon - 1);

            // Only a different weapon inside the unlocked range is taken; Update's number keys
            // also check the level flags.
            if (currentWeapon != newWeapon
                    && (int)newWeapon < this.maximumWeapon)
            {
                currentWeapon = newWeapon;

                if (BaseGame.EnableSFX)
                {
                    selectWeapon.Play();
                }
            }
        }

        /// <summary>
        /// We hit a point with our ray and the callback will get the first fixture the ray hit.
        /// </summary>
        /// <returns>A fraction so we can control how much of the ray we want to continue proccess before the object the ray hit.</returns>
        private float aimingRayTest(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
        {
            // We hit bullet so ignore this and set default to 1 so the ray will continue to the colliders.
            if (fixture.Body.IsBullet ||
                (fixture.IsSensor && fixture.Body != portals[0].PhysicsBody && fixture.Body != portals[1].PhysicsBody))
                return 1;

            // This is the shortest fraction.
            // If the ray hit an object.
            if (fraction < aimingSavedFraction
                && fixture.Body != bulletsCollisionBody
                && fixture.Body != portals[0].PhysicsBody && fixture.Body != portals[1].PhysicsBody
                && fixture.Body != portals[0].BodyIamOn && fixture.Body != portals[1].BodyIamOn)
            {
                // Only fixtures nearer than the nearest accepted so far get here, excluding the
                // bullets sensor, both portals and the bodies they sit on. Bullets and sensors
                // other than portals were skipped above by returning 1, which lets the ray
                // continue.
                List<GameObject> gameObjects = objectsManager.Objects;
                aimingSavedFraction = fraction;
                // A nearer fixture clears the earlier result, so a wall reported after the target
                // but closer still blocks it; a wall reported first makes later, farther hits fail
                // the fraction test.
                hittedObject = false;
                objectWasHitWithMe = null;
                // Look for it in the objects manager until we find it.
                for (int i = 0; i < gameObjects.Count; i++)
                {
                    if (fixture.Body == gameObjects[i].physicsBody)
                    {
                        objectWasHitWithMe = gameObjects[i];
                        if (gameObjects[i] == objectToCheckAgainst)
                        {
                            hittedObject = true;
                            // Returning the fraction clips the ray there, so nothing beyond the
                            // target is reported.
                            return fraction;
                        }
                    }
                }
            }

            // Returning 1 keeps the ray at full length, so the other fixtures are still reported.
            return 1f;
        }

        /// <summary>
        /// Update the objects to return to previous objects selected.
        /// </summary>
        private void UpdateSelectingObjects()
        {
            // Drops the selection when the arm has lost line of sight to it.
            if (objectsManager.SelectedGameObject != null)
            {
                aimingSavedFraction = 1;
                hittedObject = false;
                objectToCheckAgainst = objectsManager.SelectedGameObject;
                world.RayCast(aimingRayTest, ConvertUnits.ToSimUnits(ref arm.position), objectToCheckAgainst.PhysicalPosition);
                if (!hittedObject)
                {
                    objectsManager.SelectedGameObject = null;
                }
            }

            if (objectsManager.Objects.Count > 0)
            {
                // If the player wants to select the right object on the right and nothing collided with him.
                if (InputHandler.GetNextRightObject ||
                    (objectsManager.SelectedGameObject != null && objectsManager.SelectedGameObject.CurrentState == GameObject.States.WithPlayer
                    || objectsManager.SelectedGameObject == null))
                {
                    // Right pass: runs on the right-select input, or on its own when nothing
                    // usable is selected. It picks the nearest visible object at or to the right
                    // of the selection within 1000 simulation units; with nothing selected, the
                    // search starts at X 0.
                    int pickIndex = -1;
                    float pastObj1Pos = 0;
                    if (objectsManager.SelectedGameObject != null)
                    {
                        pastObj1Pos = objectsManager.SelectedGameObject.physicsBody.Position.X;
                    }

                    float minimumX = 1000;
                    for (int i = 0; i < objectsManager.Objects.Count; i++)
                    {
                        if (objectsManager.Objects[i].CurrentState != GameObject.States.WithPlayer && objectsManager.Objects[i] != objectsManager.SelectedGameObject)
                        {
                            aimingSavedFraction = 1;
                            hittedObject = false;
                            objectToCheckAgainst = objectsManager.Objects[i];
                            world.RayCast(aimingRayTest, ConvertUnits.ToSimUnits(ref arm.position), objectsManager.Objects[i].PhysicalPosition);

                            float distance = objectsManager.Objects[i].physicsBody.Position.X - pastObj1Pos;
                            if (distance >= 0 && distance < minimumX && hittedObject)
                            {
                                minimumX = distance;

                                pickIndex = i;
                            }
                        }
                    }
                    // Nothing found to the right: wraps to the visible object farthest to the left
                    // of the selection.
                    if (objectsManager.SelectedGameObject != null && pickIndex == -1)
                    {
                        pastObj1Pos = 0;
                        if (objectsManager.SelectedGameObject != null)
                        {
                            pastObj1Pos = objectsManager.SelectedGameObject.physicsBody.Position.X;
                        }

                        minimumX = 0;
                        for (int i = 0; i < objectsManager.Objects.Count; i++)
                        {
                            if (objectsManager.Objects[i].CurrentState != GameObject.States.WithPlayer && objectsManager.Objects[i] != objectsManager.SelectedGameObject)
                            {
                                aimingSavedFraction = 1;
                                hittedObject = false;
                                objectToCheckAgainst = objectsManager.Objects[i];
                                world.RayCast(aimingRayTest, ConvertUnits.ToSimUnits(ref arm.position), objectsManager.Objects[i].PhysicalPosition);

                                float distance = pastObj1Pos - objectsManager.Objects[i].physicsBody.Position.X;
                                if (distance > 0 && distance > minimumX && hittedObject)
                                {
                                    minimumX = distance;

                                    pickIndex = i;
                                }
                            }
                        }
                    }

                    if (pickIndex != -1)
                        objectsManager.SelectedGameObject = objectsManager.Objects[pickIndex];
                }
                // If the player wants to select the left object on the left and nothing is collided with him.
                if (InputHandler.GetNextLeftObject ||
                (objectsManager.SelectedGameObject != null && objectsManager.SelectedGameObject.CurrentState == GameObject.States.WithPlayer
                || objectsManager.SelectedGameObject == null))
                {
                    // Left pass: picks the nearest visible object strictly to the left of the
                    // selection, within 10000 units.
                    int pickIndex = -1;
                    float pastObj1Pos = float.MaxValue;
                    if (objectsManager.SelectedGameObject != null)
                    {
                        pastObj1Pos = objectsManager.SelectedGameObject.physicsBody.Position.X;
                    }
                    float minimumX = 10000;
                    for (int i = 0; i < objectsManager.Objects.Count; i++)
                    {
                        if (objectsManager.Objects[i].CurrentState != GameObject.States.WithPlayer && objectsManager.Objects[i] != objectsManager.SelectedGameObject)
                        {
                            float distance = pastObj1Pos - objectsManager.Objects[i].physicsBody.Position.X;
                            aimingSavedFraction = 1;
                            hittedObject = false;
                            objectToCheckAgainst = objectsManager.Objects[i];
                            world.RayCast(aimingRayTest, ConvertUnits.ToSimUnits(ref arm.position), objectsManager.Objects[i].PhysicalPosition);
                            if (distance > 0 && distance < minimumX && hittedObject)
                            {
                                minimumX = distance;

                                pickIndex = i;
                            }
                        }
                    }

                    if (pickIndex != -1)
                        objectsManager.SelectedGameObject = objectsManager.Objects[pickIndex];
                }
            }

            // A held object cannot stay selected.
            if (objectsManager.SelectedGameObject != null && objectsManager.SelectedGameObject.CurrentState == GameObject.States.WithPlayer)
                objectsManager.SelectedGameObject = null;
        }


        /// <summary>
        /// someone could turn off the magnet sound effect.
        /// </summary>
        public void StopMagnetSound()
        {
            // Stops both the magnet loop and the walking sound.
            this.magnetElectricInst.Stop();
            this.movingEffectInst.Stop();
        }

        /// <summary>
        /// Move the magnet to the desired position.
        /// </summary>
        /// <param name="timeDelta">Time between frames.</param>
        /// <returns>True if we reached the position.</returns>
        private bool MoveHandToPos(float timeDelta)
        {
            // Overload with no extra angle offsets, used for the magnet cast and the drop swing.
            return MoveHandToPos(timeDelta, 0, 0);
        }

        /// <summary>
        /// Move the magnet to the desired position.
        /// </summary>
        /// <param name="timeDelta">Time between frames.</param>
        /// <param name="offsetHoriz">The offset if the magnet was horizontal.</param>
        /// <param name="offsetUsual">The offset if hte magnet was namal.</param>
        /// <returns>True if we reached the position.</returns>
        private bool MoveHandToPos(float timeDelta, float offsetHoriz, float offsetUsual)
        {
            // The old position of the hand.
            float lastRotation = arm.rotation;

            // If we are flipped horizontal.
            if (arm.spriteEffects == SpriteEffects.FlipHorizontally)
            {
                // Move the arm to the new position.
                arm.rotation = RotationClass.TurnToFace(arm.position, desiredHandPos, arm.rotation + MathHelper.PiOver2 + 0.175f - offsetUsual, 15 * timeDelta) - MathHelper.PiOver2 - 0.175f + offsetUsual;
            }
            else
                arm.rotation = RotationClass.TurnToFace(arm.position, desiredHandPos, arm.rotation + MathHelper.PiOver2 - 0.3f - offsetHoriz, 15 * timeDelta) - MathHelper.PiOver2 + 0.3f + offsetHoriz;

            // The arm turns toward desiredHandPos at up to 15 radians per second. The ±π/2 terms
            // and the 0.3 or 0.175 offsets convert between the arm angle and the pointing angle,
            // and the firing states add their own offsets. Held objects follow at once.
            UpdateObjectsPosition();

            // If we got close enough to the desired position.
            if (Math.Abs(arm.rotation - lastRotation) <= 0.05f)
            {
                // A frame in which the arm turned by 0.05 rad or less counts as arrival.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Update the player.
        /// </summary>
        /// <param name="timeDelta"></param>
        /// <param name="objectsInPortal"></param>
        public void Update(float timeDelta, bool objectsInPortal)
        {
            #region needed stuff
            // Scales may change between frames, so they are read fresh before any mouse position
            // is converted.
            widthScale = BaseGame.widthScale;
            heightScale = BaseGame.heightScale;

            // Idle time counts only while control is allowed.
            if(!StopControlling)
                noActionTimer += timeDelta;
            #endregion

            blinkTimer += timeDelta;
            // A held bomb that exploded costs 1.5 health, shows the hurt clip, leaves the held
            // lists and gives back 63 px of height. The loop breaks right after Remove because
            // changing the list during foreach would throw on the next step, so one bomb is
            // handled per frame.
            foreach (GameObject i in gameObjectsWithMe)
            {
                Bomb bomb = i as Bomb;
                // Bomb exploded on the player.
                if (bomb != null && bomb.Exploded)
                {
                    this.health -= Player.gettingHitBomb;

                    gotHitAnimation.Position = currentAnimation.Position;
                    gotHitAnimation.spriteEffect = currentAnimation.spriteEffect;
                    currentAnimation = gotHitAnimation;
                    currentAnimation.Active = true;
                    this.lastTimeFromTakingHit = 0;
                    gameObjectsWithMe.Remove(bomb);
                    LeftingSomething();
                    if (BaseGame.EnableSFX)
                    {
                        this.gotHitEffects[random.Next(0, gotHitEffects.Count - 1)].Play();
                    }
                    cubesWithMe.Remove(bomb);
                    break;
                }
            }
            #region weapon changing
            // After 12 s idle, an idea may appear; setting the counter to -5 makes the next one
            // come 17 s later.
            if (noActionTimer >= 12)
            {
                AddIdleIdea();
                noActionTimer = -5;
            }
            // The arm texture is reloaded every frame from the current weapon.
            if (currentWeapon == Weapons.Magnet)
                arm.Load("Textures\\player\\magnet");
            else if (currentWeapon == Weapons.Portal)
                arm.Load("Textures\\player\\portalWeapon");
            else if (currentWeapon == Weapons.Merging)
                arm.Load("Textures\\player\\merge");
            else
                arm.Load("Textures\\player\\magnetise");
            // Change the weapon
            if (DrateDex.AKeyboard.ButtonPressed(Keys.D1))
            {
                // Keys 1 to 4 select weapons directly, 2 to 4 only when the level allows them;
                // ChangeWeapon still checks maximumWeapon.
                ChangeWeapon(Weapons.Magnet);
            }
            else if (DrateDex.AKeyboard.ButtonPressed(Keys.D2))
            {
                if (portalLevel)
                    ChangeWeapon(Weapons.Portal);
            }
            else if (DrateDex.AKeyboard.ButtonPressed(Keys.D3))
            {
                if (mergeLevel)
                    ChangeWeapon(Weapons.Merging);
            }
            else if (DrateDex.AKeyboard.ButtonPressed(Keys.D4))
            {
                if (magnetisingLevel)
                    ChangeWeapon(Weapons.Magnetising);
            }

            #endregion

            // Eight held objects, with compound pieces counted one each, grant the holder
            // achievement.
            if (!Achievements.gotAchievements[5] && gameObjectsWithMe.Count >= 8)
                Achievements.YouGotAchievement(Achievements.AchievementsType.ObjectsHolder);

            // Recovery runs in every state, not only while idle.
            UpdateGettingFired(timeDelta);

            #region Animation Blinking.
            // Blinks are requested every 3 s.
            if (blinkTimer >= 3)
            {
                playBlink = true;
            }
            if (playBlink && !currentAnimation.Active)
            {
                blinkAnimation.spriteEffect = currentAnimation.spriteEffect;
                blinkAnimation.Position = currentAnimation.Position;
                currentAnimation = blinkAnimation;
                currentAnimation.Active = true;
                playBlink = false;
                blinkTimer = 0;
            }
            #endregion

            // After 0.8 s the body eases toward Y -810 by 4% of the remaining gap each frame, rope
            // included, and turns Idle once Y passes -825. From -1525 the first step is 28.6 px,
            // and it takes about 95 frames to arrive.
            if (currentState == States.Entering)
            {
                enteringTimer += timeDelta;
                if (enteringTimer > 0.8f)
                {
                    Vector2 target = new Vector2(characterTexture.position.X, -810f);
                    Vector2 changeVector = (target - this.characterTexture.position) * 0.04f;
                    this.rope.position += changeVector;
                    this.characterTexture.position += changeVector;
                    currentAnimation.Position = characterTexture.position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(-65, -100);
                    if (characterTexture.position.Y > Player.desiredHeight)
                    {
                        this.currentState = States.Idle;
                    }
                }
                // In mouse mode, nothing stays selected during the entry.
                if (!BaseGame.EnableController)
                {
                    this.objectsManager.SelectedGameObject = null;
                }
            }
            else if (currentState == States.Idle)
            {
                // With a controller and nothing selected, the leftmost object not already held is
                // selected.
                if (BaseGame.EnableController)
                {
                    // If the player didn't select an object and there is objects then select the left object.
                    if (this.objectsManager.SelectedGameObject == null && this.objectsManager.Objects.Count > 0)
                    {
                        // The position of the object.
                        int pickIndex = -1;
                        float minimumX = float.MaxValue;
                        for (int i = 0; i < this.objectsManager.Objects.Count; i++)
                        {
                            if (this.objectsManager.Objects[i].CurrentState != GameObject.States.WithPlayer && objectsManager.Objects[i].physicsBody.Position.X < minimumX)
                            {
                                minimumX = this.objectsManager.Objects[i].physicsBody.Position.X;

                                pickIndex = i;
                            }
                        }
                        if (pickIndex != -1)
                            this.objectsManager.SelectedGameObject = objectsManager.Objects[pickIndex];
                    }

                    UpdateAiming();
                    UpdateSelectingObjects();
                }
                else
                {
                    this.objectsManager.SelectedGameObject = null;
                }

                

                // If the player wants to drop an object and the timer wants him to keep dropping.
                if (BaseGame.EnableController && framesTimer == 4)
                {
                    // A drop with framesTimer at 4 releases one object and resets the counter.
                    wantToDropObject = false;
                    framesTimer = 0;
                    if (this.gameObjectsWithMe.Count > 0)
                    {
                        this.LeftObject();
                    }
                }

                if (!rayHitThing)
                {
                    this.currentState = States.Idle;
                }
                // Change your weapon toward the left.
                if (InputHandler.ChangeWeaponUp)
                {
                    // Cycling left skips the portal slot on non-portal levels; from the magnet, -1
                    // is wrapped by ChangeWeapon.
                    Weapons newWeapon = currentWeapon - 1;
                    if (newWeapon == Weapons.Portal && !portalLevel)
                    {
                        newWeapon -= 1;
                    }
                    ChangeWeapon(newWeapon);
                }
                // Change your weapon toward the right.
                else if (InputHandler.ChangeWeaponDown)
                {
                    // Cycling right wraps with modulo; with three weapons and no portals, Magnet
                    // plus one is Portal, which is skipped to Merging.
                    Weapons newWeapon = (Weapons)(((int)currentWeapon + 1) % this.maximumWeapon);
                    if (newWeapon == Weapons.Portal && !portalLevel)
                    {
                        newWeapon = (Weapons)(((int)newWeapon + 1) % this.maximumWeapon);
                    }
                    ChangeWeapon(newWeapon);
                }

                // If the player wants to fire the weapon.
                if (!StopControlling && InputHandler.FireWeapon)
                {
                    // Firing resets the idle counter and dispatches on the current weapon.
                    noActionTimer = 0;
                    // Fire magnet bullet if the weapon is magnet.
                    if (currentWeapon == Weapons.Magnet)
                    {
                        FireMagnet(timeDelta);
                    }
                    // Fire portal bullet if the weapon is portal gun.
                    else if (currentWeapon == Weapons.Portal)
                    {
                        FirePortal();
                    }
                    // Fire merge bullet if the weapon ia merge gun.
                    else if (currentWeapon == Weapons.Merging)
                    {
                        FireMergeBullet();
                    }
                    // Fire magnetise bullet if the weapon is magnetise gun.
                    else if (currentWeapon == Weapons.Magnetising)
                    {
                        FireMagnetising();
                    }
                }
                // If the stop dropping timer has a value then reduce it.
                if (stopDroppingTimer > 0)
                {
                    // The drop block set by casting or drop swings runs down here.
                    stopDroppingTimer -= timeDelta;
                }
                
                // If the player is holding the drop key and just as he got the key change state.
                if (!BaseGame.EnableController)
                {
                    // Keyboard and mouse: the drop input releases the last object once the 0.1 s
                    // block has passed.
                    if (this.stopDroppingTimer <= 0 && InputHandler.DropObjectWithoutAiming)
                    {
                        if (this.gameObjectsWithMe.Count > 0)
                        {
                            this.LeftObject();
                        }
                    }
                }
                // If we are using the xbox controller.
                else
                {
                    // A press latches dropObjectWithController; two frames later, once the block
                    // has passed, one object is released unless a held object collided. That
                    // collision flag comes from the previous frame's HandleMovement, which runs
                    // below.
                    if (InputHandler.DropObjectWithoutAiming)
                    {
                        this.dropObjectWithController = true;
                    }

                    if (this.dropObjectWithController)
                        this.controllerFramesTimer++;

                    if (stopDroppingTimer <= 0 && dropObjectWithController && this.controllerFramesTimer >= 2)
                    {
                        this.controllerFramesTimer = 0;
                        // If none of the objects we have with us collided we can drop the objects
                        if (!objectWithMeCollided)
                        {
                            this.dropObjectWithController = false;
                            if (this.gameObjectsWithMe.Count > 0)
                            {
                                this.LeftObject();
                            }
                        }
                        this.noActionTimer = 0;
                    }
                }

                // If the player want to drop an object and the timer is over so he can drop the object.
                if (InputHandler.DropObject && stopDroppingTimer <= 0)
                {
                    // Aimed drop: the arm swings toward the cursor and MovingHandDroppingObject
                    // releases the object.
                    this.noActionTimer = 0;
                    this.currentState = States.MovingHandDroppingObject;
                    this.wantToDropObject = true;
                    this.desiredHandPos = new Vector2(DrateDex.AMouse.Position.X / widthScale, DrateDex.AMouse.Position.Y / heightScale);
                    canStopDropping = false;
                }

                // Movement runs last in the Idle branch, after firing or dropping may have changed
                // the state.
                this.HandleMovement(timeDelta);
            }
            else if (currentState == States.MovingHandCastingMagnet)
            {
                // The player keeps moving while the arm swings; the cast goes toward the exact
                // swing target once the swing settles.
                HandleMovement(timeDelta);
                if (MoveHandToPos(timeDelta))
                {
                    int rightSide = 95;

                    int rayDepth = -40;
                    int rayStartHeight = -20;

                    magnetElectric.Used(arm.position, desiredHandPos, rayStartHeight, rayDepth, rightSide);
                    drawMagnetForOneFrame = true;
                    drawMagnetTimer = drawMagnetDuration;
                    // If our magnet found an object that can move to our magnet.
                    if (magnetElectric.ObjectWillMoveToMagnet != null)
                    {
                        this.rayHitThing = true;
                        this.currentState = States.UsingMagnet;
                        this.gameObjectCommingToYou = this.magnetElectric.ObjectWillMoveToMagnet;
                    }
                    else
                    {
                        this.currentState = States.Idle;
                    }
                    magnetElectric.StartGettingTheObject();
                    magnetElectric.Update(timeDelta);
                }
            }
            else if (currentState == States.MovingHandDroppingObject)
            {
                // Held at 0.1 on every frame of this state, so dropping stays blocked for 0.1 s
                // after the state ends.
                stopDroppingTimer = 0.1f;
                if (MoveHandToPos(timeDelta))
                {
                    // If the drop was cancelled by a collision, the player just returns to Idle;
                    // otherwise the object is released on the second settled frame.
                    if (!wantToDropObject)
                    {
                        this.currentState = States.Idle;
                        this.framesTimer = 0;
                    }
                    else if (this.framesTimer == 2)
                    {
                        this.wantToDropObject = false;
                        this.framesTimer = 0;
                        if (this.gameObjectsWithMe.Count > 0)
                        {
                            this.LeftObject();
                        }
                        this.currentState = States.Idle;
                    }
                    canStopDropping = true;
                    this.framesTimer++;
                }
                this.HandleMovement(timeDelta);
            }
            // If we are moving the magnet to fire the portal bullet.
            else if (currentState == States.MovingHandFirePortal)
            {
                // Each firing state passes its own angle offsets and does not move the player.
                // Once the swing settles, a free bullet fires toward desiredHandPos.
                if (MoveHandToPos(timeDelta, 0.07f, -0.2f))
                {
                    this.currentState = States.Idle;
                    for (int i = 0; i < portalBullets.Count; i++)
                    {
                        if (!portalBullets[i].IsActive)
                        {
                            // The start point is 30 px along the arm angle from the magnet point,
                            // and the bullet appears 75 px further along the aim.
                            Vector2 start = this.Position + TwoPoleMagnetElectric.MagnetOffset +
                                                    RotationClass.RotateVector(new Vector2(30, 0), arm.rotation);
                            Vector2 dir = desiredHandPos - start;
                            dir.Normalize();
                            portalBullets[i].Activate(start + dir * 75, dir);
                            if (BaseGame.EnableSFX)
                            {
                                firingPortalEffect.Play(0.5f, 0, 0);
                            }
                            break;
                        }
                    }
                }
            }
            // If we are moving the magnet to fire the merge bullet.
            else if (currentState == States.MovingHandFireMerge)
            {
                if (MoveHandToPos(timeDelta, 0.085f, -0.07f))
                {
                    this.currentState = States.Idle;
                    for (int i = 0; i < mergerBullets.Count; i++)
                    {
                        if (!mergerBullets[i].IsActive)
                        {
                            // Merge bullets start from a fixed point 50 px right of the magnet
                            // point and appear 100 px along the aim.
                            Vector2 start = this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(50, 0);
                            Vector2 dir = desiredHandPos - start;
                            dir.Normalize();
                            mergerBullets[i].Activate(start + dir * 100, dir);
                            if (BaseGame.EnableSFX)
                            {
                                firingMergeEffect.Play(0.75f, 0, 0);
                            }
                            break;
                        }
                    }

                }
            }
            // If we are moving the magnet to fire the magnetising bullet.
            else if (currentState == States.MovingHandFireMagnetising)
            {
                if (MoveHandToPos(timeDelta, 0.015f, -0.15f))
                {
                    this.currentState = States.Idle;
                    for (int i = 0; i < magnetiseBullets.Count; i++)
                    {
                        if (!magnetiseBullets[i].IsActive)
                        {
                            // Magnetise bullets start 30 px right of the magnet point, or 55 px
                            // when flipped.
                            Vector2 start = this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(30, 0);
                            if (currentAnimation.spriteEffect == SpriteEffects.FlipHorizontally)
                            {
                                start = this.Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(55, 0);
                            }
                            Vector2 dir = desiredHandPos - start;
                            dir.Normalize();
                            magnetiseBullets[i].Activate(start + dir * 100, dir);
                            if (BaseGame.EnableSFX)
                            {
                                firingMagnetiseEffect.Play(0.95f, 0, 0);
                            }
                            break;
                        }
                    }
                }
            }
            // If the player is using the magnet.
            else if (currentState == States.UsingMagnet)
            {
                // While pulling, objects stay pinned and the magnet updates. The pull is abandoned
                // when the object collides on its way or fire is pressed again, unless the object
                // is inside a portal. The body clip stays inactive meanwhile.
                this.UpdateObjectsPosition();
                this.magnetElectric.Update(timeDelta);

                if (gameObjectCommingToYou.CollidedWhileGoingToMagnet || InputHandler.FireWeapon)
                {
                    if (gameObjectCommingToYou.CurrentState != GameObject.States.InPortal)
                    {
                        this.gameObjectCommingToYou.LeftIt();
                        this.currentState = States.Idle;
                    }
                }

                currentAnimation.Active = false;
            }
            // If the player is entering portal.
            else if (currentState == States.EnteringPortal)
            {
                UpdateEnteringPortal(timeDelta);
            }

            // Bullets are only updated on levels that allow their weapon.
            if (portalLevel)
                UpdatePortalBullets(timeDelta, objectsInPortal);

            if (magnetisingLevel)
                UpdateMagnetising(timeDelta);
            if (mergeLevel)
                UpdateMerging(timeDelta);
            if (currentAnimation == portAnimation)
            {
                ADebug.AddString("port animation active");
            }
            // Advances the body clip and the three shared bullet clips once per frame.
            currentAnimation.Update(timeDelta);
            portalBulletAnimation.Update(timeDelta);
            magnetiseBulletAnimation.Update(timeDelta);
            mergeBulletAnimation.Update(timeDelta);


            // Set the flip to arm.
            arm.spriteEffects = currentAnimation.spriteEffect;
            // The rope is never flipped; only its X changes with facing.
            rope.spriteEffects = SpriteEffects.None;

            // UpdateArm must run after the clip update and the flip, since it places the arm and
            // rope from the clip's position.
            UpdateArm();

            // Copies the shared frame into every bullet, inactive ones included.
            for (int i = 0; i < portalBullets.Count; i++)
            {
                portalBullets[i].ChangeTexture(portalBulletAnimation.CurrentTexture());
            }
            for (int i = 0; i < mergerBullets.Count; i++)
            {
                mergerBullets[i].ChangeTexture(mergeBulletAnimation.CurrentTexture());
            }
            for (int i = 0; i < magnetiseBullets.Count; i++)
            {
                magnetiseBullets[i].ChangeTexture(magnetiseBulletAnimation.CurrentTexture());
            }
            // The spark loop plays only while pulling.
            if (currentState == States.UsingMagnet)
            {
                if (BaseGame.EnableSFX)
                {
                    magnetElectricInst.Play();
                }
            }
            else
            {
                magnetElectricInst.Stop();
            }
            // The HUD hides after 3 s, or at once when only the magnet exists.
            if (DrawHUD)
            {
                hudTimer += timeDelta;

                if (hudTimer >= 3)
                {
                    DrawHUD = false;
                    this.hudTimer = 0;
                }
                if (maximumWeapon == 1)
                    DrawHUD = false;
            }

            // The bubble is frozen during the entry descent but still follows the player.
            if (currentState != States.Entering)
                this.thinkingBubble.Update(timeDelta);
            if (currentAnimation.spriteEffect == SpriteEffects.None)
                thinkingBubble.position = Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(125, -180);
            else
                thinkingBubble.position = Position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(10, -180);
            // Keeps the bubble's X between -100 and 1700; any X beyond 1700 is held at 1700.
            thinkingBubble.position.X = MathHelper.Clamp(thinkingBubble.position.X, -100, 1700);

            this.BulletsInPortal = false;
            // True if any merge or magnetise bullet is inside a portal.
            for (int i = 0; i < maximumBullets; i++)
            {
                if (mergerBullets[i].InPortal || magnetiseBullets[i].InPortal)
                {
                    this.BulletsInPortal = true;
                    break;
                }
            }
            // Sensors move last so they match this frame's arm and facing.
            UpdateCollisionBody();
        }

        /// <summary>
        /// Hangs the rope 870 px above the clip and puts the arm pivot at (105, 105) from the clip;
        /// facing changes only the rope X (50 or 70) and the arm origin.
        /// </summary>
        private void UpdateArm()
        {
            if (currentAnimation.spriteEffect == SpriteEffects.None)
            {
                rope.position = currentAnimation.Position + new Vector2(50, -870);
                arm.position = currentAnimation.Position + new Vector2(105, 105);
                arm.origin = new Vector2(30, 15);
            }
            else
            {
                rope.position = currentAnimation.Position + new Vector2(70, -870);
                arm.position = currentAnimation.Position + new Vector2(105, 105);
                arm.origin = new Vector2(70, 15);
            }
        }

        /// <summary>
        /// Handler for the world rays cast through hitRayTestCallBack. A hit blocks only when it is
        /// a non-sensor fixture with a collision category that is not on the player's own bodies or
        /// any managed game object, so loose and held objects never stop the player. On portal
        /// levels it returns -1, which makes Farseer ignore the fixture and keep reporting the
        /// rest; elsewhere it returns the fraction, clipping the ray at this hit.
        /// </summary>
        float RayHitSomeThing(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
        {
            if (!fixture.IsSensor && fixture.Body != armBody && fixture.Body != objectsCollisionBody && fixture.Body != bulletsCollisionBody
                && fixture.CollisionCategories != Category.None)
            {
                this.rayHitSomething = true;
                for (int i = 0; i < objectsManager.Objects.Count; i++)
                {
                    // The object with the player.
                    if (fixture.Body == objectsManager.Objects[i].physicsBody)
                    {
                        rayHitSomething = false;
                        break;
                    }
                }
            }
            if (this.portalLevel)
            {
                for (int i = 0; i < portals.Length; i++)
                {
                    // If the ray hit a portal.
                    if (fixture.Body == portals[i].PhysicsBody && portals[0].Active && portals[1].Active)
                    {
                        // A portal hit counts when no portal has been hit yet in this group of
                        // rays, or when it is the same portal again; the portal opposite
                        // portalBodyIndexGoingToEnter must face sideways, otherwise the hit is not
                        // counted.
                        if (this.currentRayState == RayState.HitNoPortals
                            || portalBodyIndexGoingToEnter == i)
                        {
                            if (portals[(portalBodyIndexGoingToEnter + 1) % 2].PortalDirection == PortalDirection.Up ||
                                portals[(portalBodyIndexGoingToEnter + 1) % 2].PortalDirection == PortalDirection.Down)
                                break;

                            this.portalBodyIndexGoingToEnter = i;
                            // Advances the ray counter one step toward FourRaysHit.
                            this.currentRayState++;
                            break;
                        }
                    }
                }
                return -1f;
            }
            
            return fraction;
        }

        /// <summary>
        /// Static bridge: it invokes the static delegate, which runs every subscribed Player's
        /// handler and returns the value of the last one.
        /// </summary>
        public static float HitRayTest(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
        {
            return magnetHitRayTest(fixture, point, normal, fraction);
        }

        /// <summary>
        /// Objects collides with the magnet electric.
        /// </summary>
        /// <param name="fixtureA"></param>
        /// <param name="fixtureB"></param>
        /// <param name="contact"></param>
        /// <returns></returns>
        bool ObjectsCollisionBodyOnCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            // Marks the pulled object as arrived when it touches the magnet-tip sensor. For a
            // compound, the touched piece is marked instead. Either way the pull target is
            // cleared, so later contacts do nothing.
            if (gameObjectCommingToYou != null)
            {
                // If the object going to me was a compound object and I just tell the source object
                // that it hit the player.
                if (gameObjectCommingToYou.IsCompoundObject)
                {
                    for (int i = 0; i < gameObjectCommingToYou.CompoundObject.objects.Count; i++)
                    {
                        if (gameObjectCommingToYou.CompoundObject.objects[i].physicsBody == fixtureB.Body
                            && gameObjectCommingToYou.CurrentState == GameObject.States.MovingToPlayer)
                        {
                            gameObjectCommingToYou = gameObjectCommingToYou.CompoundObject.objects[i];
                            // The piece gets the moving state before being marked as arrived.
                            gameObjectCommingToYou.CurrentState = GameObject.States.MovingToPlayer;
                            gameObjectCommingToYou.ReachedPlayer = true;
                            gameObjectCommingToYou = null;
                            break;
                        }
                    }
                }
                // Normal case
                else
                {
                    if (fixtureB.Body == (gameObjectCommingToYou.physicsBody))
                    {
                        gameObjectCommingToYou.ReachedPlayer = true;
                        gameObjectCommingToYou = null;
                    }
                }
            }

            // Returning false cancels the contact, so this sensor never pushes anything.
            return false;
        }

        /// <summary>
        /// Bullets collided body callback.
        /// </summary>
        /// <param name="fixtureA">Bullets body fixture.</param>
        /// <param name="fixtureB">Contact body fixture.</param>
        /// <param name="contact"></param>
        /// <returns>True if we want the physics engine to resolve this collision</returns>
        bool BulletsCollisionBodyOnCollision(Fixture fixtureA, Fixture fixtureB, Contact contact)
        {
            // If the bullets collided with a bomb.
            if (fixtureB.Body.UserData != null && fixtureB.Body.UserData is Bomb)
            {
                // Only a resting bomb (Physician state) that was not just let go explodes; carried
                // or flying bombs are ignored. The hit costs 1.5 health, shows the hurt clip and
                // restarts the recovery delay.
                Bomb bomb = fixtureB.Body.UserData as Bomb;

                // If the bomb didn't exploded
                // And the bomb is not moving and not being dragged by the player then explode!
                if (!bomb.Exploded && bomb.CurrentState == GameObject.States.Physician
                    && !bomb.JustLefted)
                {
                    // Explode the bomb.
                    bomb.Explode();

                    // Lose health.
                    this.health -= gettingHitBomb;

                    gotHitAnimation.Position = currentAnimation.Position;
                    gotHitAnimation.spriteEffect = currentAnimation.spriteEffect;
                    currentAnimation = gotHitAnimation;
                    currentAnimation.Active = true;

                    // This is very important so the function
                    //  UpdateGettingFire doesn't give us health every time.
                    this.lastTimeFromTakingHit = 0;
                    if (BaseGame.EnableSFX)
                    {
                        this.gotHitEffects[random.Next(0, gotHitEffects.Count - 1)].Play();
                    }
                }

            }
            // Returns true for every contact; the body is a sensor, so this still produces no
            // push.
            return true;
        }

        /// <summary>
        /// You have new Object.
        /// </summary>
        /// <param name="gameObject">new object.</param>
        public void YouHaveNewObject(GameObject gameObject)
        {
            // Counts the pick-up for achievements, plays the hit sound and lists the object;
            // height grows 63 px for any pick-up.
            objectsHolded++;
            objectsManager.PlayHittingSound();
            this.gameObjectsWithMe.Add(gameObject);

            Vector2 pos = ObjectsPosition;
            wantedHeight += Player.eachObjectDecreaseHeight;

            if (gameObject.IsCompoundObject)
            {
                // A compound is held whole. Each other piece becomes WithPlayer, is disabled,
                // joins gameObjectsWithMe and stores its offset from the grabbed piece, so
                // GetObjectPosition keeps the shape. The grabbed piece is then placed at
                // ObjectsPosition and the method returns early.
                compoundObjectsWithMe.Add(gameObject.CompoundObject);
                for (int i = 0; i < gameObject.CompoundObject.objects.Count; i++)
                {
                    GameObject gO = gameObject.CompoundObject.objects[i];
                    if (gO != gameObject)
                    {
                        gO.CurrentState = GameObject.States.WithPlayer;
                        gO.Disable();
                        gameObjectsWithMe.Add(gO);
                        Vector2 offsetPos = gO.Position - gameObject.Position;
                        gO.OffsetPosWithPlayer = offsetPos;
                        Vector2 somePos = pos + offsetPos;
                        gO.SetPositionKeepRotation(ref somePos);
                        gO.OffsetRot = arm.rotation;
                    }
                }
                currentState = States.Idle;
                gameObject.SetPositionKeepRotation(ref pos);
                return;
            }
            else if (gameObject is ForceCube)
            {
                ForceCube fCube = gameObject as ForceCube;
                this.forceCubesWithMe.Add(fCube);

            }
            else if (gameObject is Collectible)
            {
                // Collectibles are not kept: they grant their achievement, are marked as got and
                // leave the list, and LeftingSomething undoes the 63 px added above.
                Collectible collectible = gameObject as Collectible;
                if (collectible.currentType == Collectible.CollectibleType.Logo)
                {
                    if (!Achievements.gotAchievements[10])
                    {
                        Achievements.YouGotAchievement(Achievements.AchievementsType.CompanyLogo);
                    }
                }
                else if (collectible.currentType == Collectible.CollectibleType.Scientist)
                {
                    if (!Achievements.gotAchievements[16])
                    {
                        Achievements.YouGotAchievement(Achievements.AchievementsType.EvilScientistPortrait);
                    }
                }
                collectible.got = true;
                this.gameObjectsWithMe.Remove(collectible);
                LeftingSomething();
            }
            else if (gameObject is Cube)
            {
                Cube cube = gameObject as Cube;
                cubesWithMe.Add(cube);

            }
            else if (gameObject is WeaponObject)
            {
                // A weapon object is held in gameObjectsWithMe only and raises the HasWeaponObject
                // flag.
                hasWeaponObject = true;
            }
            else if (gameObject is Stick)
            {
                this.sticksWithMe.Add((gameObject as Stick));
            }
            else if (gameObject is Triangle)
            {
                this.trianglesWithMe.Add((gameObject as Triangle));
            }
            // Any pick-up ends a pull, returns to Idle and puts the object at the held point.
            this.currentState = States.Idle;

            gameObject.SetPosition(ref pos);
        }

        /// <summary>
        /// Call back so the player know that he left something.
        /// </summary>
        private void LeftingSomething()
        {
            // Undoes one pick-up's 63 px of height.
            wantedHeight -= Player.eachObjectDecreaseHeight;
        }

        /// <summary>
        /// Draw the HUD.
        /// </summary>
        public void DrawInfo()
        {
            // On enemy levels the health bar is drawn over its base. Its width is the texture
            // width times Health / 40, cropped by the same source rectangle, so health 20 draws
            // half the bar; layers 0.99 and 0.991 keep the bar above the base.
            if (enemiesLevel)
            {

                aTexture.Draw(healthBase, 900, 75, Color.White,
                                DrateDex.OriginStates.LeftCorner
                                , 0, 1, 0.99f);
                aTexture.Draw(healthbars, 900, 75, (int)(healthbars.Width * (this.Health / 40)), healthbars.Height,
                    new Rectangle(0, 0, (int)(healthbars.Width * (this.Health / 40)), healthbars.Height),
                            Color.White,
                             0.991f);
            }

            if (DrawHUD)
            {
                // Two textures per weapon slot: i steps by 2, so the slot is i / 2, drawn at X 80
                // plus slot times icon width. The equipped slot uses the highlighted texture; on
                // non-portal levels the portal slot (i == 2) uses it too, tinted gray.
                for (int i = 0; i < maximumWeapon * 2; i += 2)
                {
                    if ((int)currentWeapon == i / 2)
                        aTexture.Draw(HUDTex[i + 1], 80 + i / 2 * HUDTex[i].Width, 50, Color.White, OriginStates.LeftCorner, 0, 1, 1);
                    else
                    {
                        if (!portalLevel && i == 2)
                        {
                            aTexture.Draw(HUDTex[i + 1], 80 + i / 2 * HUDTex[i].Width, 50, Color.Gray, OriginStates.LeftCorner, 0, 1, 1);
                        }
                        else
                        {
                            aTexture.Draw(HUDTex[i], 80 + i / 2 * HUDTex[i].Width, 50, Color.White, OriginStates.LeftCorner, 0, 1, 1);
                        }
                    }
                }
            }


            thinkingBubble.Draw();
        }

        /// <summary>
        /// Draw the player.
        /// </summary>
        public void Draw(float timeDelta)
        {
            if(currentAnimation == portAnimation)
            {
                ADebug.AddString("port animation active");
            }
            // The timer counts down from 0.05 after a cast; the beam is drawn while pulling or
            // while the timer is still at or above 0.
            if(drawMagnetForOneFrame)
            {
                drawMagnetTimer -= timeDelta;
                if(drawMagnetTimer < 0)
                {
                    drawMagnetForOneFrame = false;
                }
            }
            
            if(currentState == States.UsingMagnet || drawMagnetTimer >= 0)
                magnetElectric.Draw();
            // Bullets inside a portal are skipped here and drawn by DrawBulletsInPortal; portal
            // bullets are always drawn here.
            for (int i = 0; i < maximumBullets; i++)
            {
                portalBullets[i].Draw();
                
                if (!mergerBullets[i].InPortal)
                    mergerBullets[i].Draw();
                if (!magnetiseBullets[i].InPortal)
                    magnetiseBullets[i].Draw();
            }
            // The clip is drawn first, then the rope and the arm; their layer values decide what
            // ends up on top.
            currentAnimation.Draw();
            rope.Draw();
            arm.Draw();
        }

        /// <summary>
        /// Draw the bullets that are inside a portal.
        /// </summary>
        public void DrawBulletsInPortal()
        {
            // Counterpart of the skips in Draw: only merge and magnetise bullets currently in a
            // portal.
            for (int i = 0; i < maximumBullets; i++)
            {
                if (mergerBullets[i].InPortal)
                    mergerBullets[i].Draw();
                if (magnetiseBullets[i].InPortal)
                    magnetiseBullets[i].Draw();
            }
        }
        /// <summary>
        /// Draws body, rope and arm at layer 0 for this one call and then restores the layers;
        /// arm.position stays where UpdateArm put it.
        /// </summary>
        public void DrawInPortal1()
        {
            float current = this.currentAnimation.Layer;
            float ropeLayer = rope.layer;
            float armLayer = arm.layer;
            rope.layer = 0;

            this.currentAnimation.Layer = 0;
            this.arm.layer = 0;
            Vector2 offset = Position + TwoPoleMagnetElectric.MagnetOffset;
            arm.position = offset;
            this.UpdateArm();
            currentAnimation.Draw();
            rope.Draw();
            arm.Draw();
            arm.layer = armLayer;
            rope.layer = ropeLayer;
            currentAnimation.Layer = current;
        }

        /// <summary>
        /// Gets the position of an object based on some parameters.
        /// </summary>
        /// <param name="gameObject">My game object.</param>
        /// <returns></returns>
        public Vector2 GetObjectPosition(GameObject gameObject)
        {
            // The weapon decides extra reach and sideways shift: magnet 35; merge 70 with -10;
            // portal 60, or 40 flipped, with -25; magnetise 80, or 85 with -5 when flipped.
            float extraDistance = 0;
            int extraDirection = 0;
            if (currentWeapon == Weapons.Magnet)
            {
                if (arm.spriteEffects == SpriteEffects.None)
                {
                    extraDistance = 35;
                }
                else
                {
                    extraDistance = 35;
                }
            }
            else if (currentWeapon == Weapons.Merging)
            {
                if (arm.spriteEffects == SpriteEffects.None)
                {
                    extraDistance = 70;
                    extraDirection = -10;
                }
                else
                {
                    extraDistance = 70;
                    extraDirection = -10;
                }
            }
            else if (currentWeapon == Weapons.Portal)
            {
                if (arm.spriteEffects == SpriteEffects.None)
                {
                    extraDistance = 60;
                    extraDirection = -25;
                }
                else
                {
                    extraDistance = 40;
                    extraDirection = -25;
                }
            }
            else
            {
                if (arm.spriteEffects == SpriteEffects.None)
                {
                    extraDistance = 80;
                }
                else
                {
                    extraDistance = 85;
                    extraDirection = -5;
                }
            }
            // Swapping the components and negating X of the arm direction gives a vector at right
            // angles to it; extraDirection scales that sideways shift, mirrored when flipped.
            Vector2 perpendicularVector = RotationClass.RotToVector(arm.rotation + 1.3f);
            Vector2 temp = perpendicularVector;
            perpendicularVector.X = temp.Y;
            perpendicularVector.Y = temp.X;
            perpendicularVector.Normalize();
            perpendicularVector.X = perpendicularVector.X * -1;
            Vector2 objectsPosition = Vector2.Zero;

            // Reach from the pivot along the arm is 110 for cubes and compounds, 80 for sticks,
            // 160 for triangles and 95 for weapon objects, each plus extraDistance; only cubes and
            // compounds take the sideways shift. A cube on the merge weapon facing right sits 180
            // px along rotation + 1.3, shifted 10 px sideways. Compound pieces add their stored
            // offset; any other type gets Vector2.Zero.
            if (gameObject.IsCompoundObject)
            {
                if (arm.spriteEffects == SpriteEffects.None)
                {
                    objectsPosition = (arm.position + RotationClass.RotToVector(arm.rotation + 1.3f)
                                    * (110 + extraDistance)) + perpendicularVector * extraDirection + gameObject.OffsetPosWithPlayer;
                }
                else
                { 
                    objectsPosition = (arm.position + RotationClass.RotToVector(arm.rotation + 1.8f) 
                                    * (110 + extraDistance)) + -perpendicularVector * extraDirection + gameObject.OffsetPosWithPlayer;
                }
            }
            // Cube.
            else if (gameObject is Cube)
            {
                if (arm.spriteEffects == SpriteEffects.None)
                {
                    objectsPosition = (arm.position + RotationClass.RotToVector(arm.rotation + 1.3f) * (110 + extraDistance)) + perpendicularVector * extraDirection;
                }
                else
                    objectsPosition = (arm.position + RotationClass.RotToVector(arm.rotation + 1.8f) * (110 + extraDistance)) + -perpendicularVector * extraDirection;
            }
            // Stick.
            else if (gameObject is Stick)
            {
                Vector2 startingPoint;
                if (arm.spriteEffects == SpriteEffects.None)
                {
                    startingPoint = arm.position + RotationClass.RotToVector(arm.rotation + 1.3f) * (80 + extraDistance);
                }
                else
                    startingPoint = arm.position + RotationClass.RotToVector(arm.rotation + 1.8f) * (80 + extraDistance);

                objectsPosition = startingPoint;
            }
            // Triangle.
            else if (gameObject is Triangle)
            {
                Vector2 startingPoint;
                if (arm.spriteEffects == SpriteEffects.None)
                {
                    startingPoint = arm.position + RotationClass.RotToVector(arm.rotation + 1.3f) * (160 + extraDistance);
                }
                else
                    startingPoint = arm.position + RotationClass.RotToVector(arm.rotation + 1.8f) * (160 + extraDistance);

                objectsPosition = startingPoint;
            }
            // Weapon.
            else if (gameObject is WeaponObject)
            {
                Vector2 startingPoint;
                if (arm.spriteEffects == SpriteEffects.None)
                {
                    startingPoint = arm.position + RotationClass.RotToVector(arm.rotation + 1.3f) * (95 + extraDistance);
                }
                else
                    startingPoint = arm.position + RotationClass.RotToVector(arm.rotation + 1.8f) * (95 + extraDistance);

                objectsPosition = startingPoint;
            }
            return objectsPosition;
        }

        /// <summary>
        /// Draw the player if the player in the portal.
        /// </summary>
        public void DrawInPortal2()
        {

            // Entering portal.
            Portal enteringPortal = portals[portalBodyIndexGoingToEnter];
            // Draws a copy of the player at the exit portal while walking through. It measures the
            // same X gap as UpdateEnteringPortal, places characterTexture at the matching exit
            // point and flips when both portals face the same way. It draws the clip, rope, arm
            // and held objects at layer 0, then puts position, facing, clip position, rope, arm
            // and layers back.
            Portal portal2 = portals[(portalBodyIndexGoingToEnter + 1) % 2];
            Vector2 pPos = DrateDex.ConvertUnits.ToDisplayUnits(enteringPortal.PhysicsBody.Position) + new Vector2(30 * -enteringPortal.Normal.X, 0);
            float distance;
            Vector2 saveLast = characterTexture.position;
            if (portals[portalBodyIndexGoingToEnter].PortalDirection == PortalDirection.Right)
            {
                distance = Vector2.Distance(new Vector2(pPos.X, 0), new Vector2(Position.X + this.characterTexture.Width, 0));
            }
            else
            {
                distance = Vector2.Distance(new Vector2(pPos.X, 0), new Vector2(Position.X, 0));
            }

            if (portal2.PortalDirection == PortalDirection.Right)
            {
                characterTexture.position = DrateDex.ConvertUnits.ToDisplayUnits(portal2.PhysicsBody.Position) +
                    new Vector2(distance * -portal2.Normal.X, -TwoPoleMagnetElectric.MagnetOffset.Y);
            }
            else
            {
                characterTexture.position = DrateDex.ConvertUnits.ToDisplayUnits(portal2.PhysicsBody.Position) +
                    new Vector2(-characterTexture.Width * -portal2.Normal.X + distance * -portal2.Normal.X, -TwoPoleMagnetElectric.MagnetOffset.Y);
            }
            float layer = characterTexture.layer;
            float animationLayer = currentAnimation.Layer;
            float ropeLayer = rope.layer;
            float armLayer = arm.layer;
            rope.layer = 0;

            this.currentAnimation.Layer = 0;
            this.arm.layer = 0;

            if (portal2.PortalDirection == portals[portalBodyIndexGoingToEnter].PortalDirection)
            {
                if (currentAnimation.spriteEffect == SpriteEffects.FlipHorizontally)
                {
                    currentAnimation.spriteEffect = SpriteEffects.None;
                    arm.spriteEffects = SpriteEffects.None;
                }
                else
                {
                    currentAnimation.spriteEffect = SpriteEffects.FlipHorizontally;
                    arm.spriteEffects = SpriteEffects.FlipHorizontally;
                }
            }
            // The clip is moved to the copy's position just for this draw.
            currentAnimation.Position = characterTexture.position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(-65, -100);
            currentAnimation.Draw();

            // I just save them in case they get changed. then we can draw objects based on those positions
            // so if you changed your position and you have objects with you 
            // they wont rotate along with you or move after you while you dont move.
             Vector2 savedArmPosition = arm.position, savedRopePosition = rope.position; 

            // UpdateArm now places the rope and arm at the copy; the values saved above are
            // restored after drawing.
            this.UpdateArm();
            rope.Draw();
            arm.Draw();            
            
            // Draw objects with me.
            characterTexture.layer = layer;
            // Each held object is drawn at its arm slot with a single rotation, the arm angle less
            // 0.3 facing right or plus 0.3 flipped, matching UpdateObjectsPosition.
            Vector2 wantedPosition = ObjectsPosition;
            float rotation;
            if (arm.spriteEffects == SpriteEffects.None)
            {
                rotation = arm.rotation - 0.3f;
            }
            else
            {
                rotation = arm.rotation + 0.3f;
            }

            for (int i  = 0; i < gameObjectsWithMe.Count; i++)
            {
                wantedPosition = GetObjectPosition(gameObjectsWithMe[i]);
                aTexture.Draw(gameObjectsWithMe[i].Texture, wantedPosition.X, wantedPosition.Y, 
                                                    gameObjectsWithMe[i].Texture.Width, gameObjectsWithMe[i].Texture.Height, Color.White, 
                                                    gameObjectsWithMe[i].Origin, rotation, 0);
            }

            // Restores the real position and undoes the temporary flip, so the next Update sees
            // the player as it was.
            characterTexture.position = saveLast;
            if (portal2.PortalDirection == portals[portalBodyIndexGoingToEnter].PortalDirection)
            {
                if (currentAnimation.spriteEffect == SpriteEffects.FlipHorizontally)
                {
                    currentAnimation.spriteEffect = SpriteEffects.None;
                    arm.spriteEffects = SpriteEffects.None;
                }
                else
                {
                    currentAnimation.spriteEffect = SpriteEffects.FlipHorizontally;
                    arm.spriteEffects = SpriteEffects.FlipHorizontally;
                }
            }
            currentAnimation.Position = characterTexture.position + TwoPoleMagnetElectric.MagnetOffset + new Vector2(-65, -100);


            rope.position = savedRopePosition;
            arm.position = savedArmPosition;

            arm.layer = armLayer;
            rope.layer = ropeLayer;

            currentAnimation.Layer = animationLayer;
        }
    }
}
