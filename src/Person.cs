/*
 * Drives one character in a Unity scene, either from player input or as an AI. It handles
 * movement, sight and hearing, a small inventory, and a belly system in which predators swallow
 * prey and items, digest them over time and sometimes bring them back up. Update reads input or
 * runs the Idle, Patrol and Chase handlers. LateUpdate turns the head, moves held items and the
 * camera, and calls BellyCheck to run the digestion timers. Multi-frame sequences (Ingest,
 * Struggle, BellyGurgle, Digestion, Effect, BlendShapeLerp) run as coroutines started from those
 * paths, and they share the nested Body.Belly state, which other Person instances also read and
 * change directly. CharacterStart, called with initial true from OnEnable, must run first, because
 * it caches the components, colliders and blend shape indices that nearly every other method uses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class Person : MonoBehaviour
{
    [System.Serializable]
    public struct Speed
    {
        public const float BACKMULTIPLIER = 0.8f;

        [Tooltip("The default speed")] public float @base;
        [HideInInspector] public float value;
        public float runMultiplier;
        public float crouchMultiplier;
        public float turnMultiplier;

        /// <summary>
        /// The bool parameter lets `new(true)` pick this constructor and fill in the defaults. A
        /// plain `new Speed()` on a struct would leave every field at zero instead.
        /// </summary>
        public Speed(bool condition = true)
        {
            // With these defaults a walk is 3 units per second, a run 3 × 1.8 = 5.4, and a crouch
            // 3 × 0.6 = 1.8, before belly and energy adjustments in SpeedCheck.
            this.@base = 3f;
            this.value = this.@base;
            this.runMultiplier = 1.8f;
            this.crouchMultiplier = 0.6f;
            this.turnMultiplier = 1f;
        }
    }
    /// <summary>
    /// Clip pools. Playback code picks a clip with Random.Range(0, Length), so any array that gets
    /// played must hold at least one clip, or indexing element 0 throws.
    /// </summary>
    [System.Serializable]
    public class Audios
    {
        public AudioClip[] footsteps;
        public AudioClip[] otherSteps;
        public AudioClip[] preyFound;
        public AudioClip[] bellyHungers;
        public AudioClip[] bellyGurgles;
        public AudioClip[] bellyProcesses;
        public AudioClip[] bellyDigest;
        public AudioClip[] struggles;
        public AudioClip[] eats;
        public AudioClip[] burps;
        public AudioClip[] vomits;
        public AudioClip[] reactions;

        public AudioClip[] point;
    }
    /// <summary>
    /// Turns a raw per-frame axis value into edge and latch flags. pressed is true only on the
    /// first frame the value rises above zero, held stays true while it stays above zero, and
    /// toggle flips on each new press.
    /// </summary>
    public struct InputsExtra
    {
        public bool pressed, held, toggle;
        /// <summary>
        /// Example: values 1, 1, 0, 1 on four frames give pressed true, false, false, true and held
        /// true, true, false, true. toggle flips on frames one and four, ending back at its
        /// starting value.
        /// </summary>
        public void SetValue(float value)
        {
            if (value > 0)
            {
                if (!this.held)
                {
                    this.pressed = true;
                    this.toggle = !this.toggle;
                }
                else
                {
                    this.pressed = false;
                }
                this.held = true;
            }
            else
            {
                this.pressed = false;
                this.held = false;
            }
        }
        /// <summary>
        /// Clears the latched toggle as well as the momentary flags. StateChange uses this to
        /// cancel a running toggle, such as run, when the player's state changes.
        /// </summary>
        public void SetFalse()
        {
            this.pressed = false;
            this.held = false;
            this.toggle = false;
        }
        /// <summary>
        /// Same constructor trick as Speed: the bool parameter only makes `new(true)` call this
        /// constructor.
        /// </summary>
        public InputsExtra(bool condition = true)
        {
            this.pressed = false;
            this.held = false;
            this.toggle = false;
        }
    }
    public enum PersonName { Unknown, Person, Bella, Tulpy, Satie, Ligeska }
    /// <summary>
    /// Update dispatches on this value. Trapped and Dead make IsActiveInPlay false, which removes
    /// the character from sight scans, head turning and grab targets.
    /// </summary>
    public enum State { Idle, Patrol, Chase, Trapped, Dead }
    public PersonName personName;
    public Sprite image;
    public string summary;
    /// <summary>
    /// The flags combine. PredatorApex is predator without prey, and a character can be both
    /// predator and prey. CharacterStart forces the flags for apex predators and for the Person
    /// name.
    /// </summary>
    public bool player, prey = true, predator;
    public Speed speed = new(true);
    /// <summary>
    /// Base interval for EffectCheck's periodic effect. Zero turns the effect off, and EffectCheck
    /// itself zeroes it for any non-apex character with the Ligeska name.
    /// </summary>
    public float effectTimerSet;
    public Body body;
    public Audios audios;

    #region Components
    /// <summary>
    /// Index 0 is the body mesh taken from the first child. Index 1 is the uniform mesh when one
    /// exists. Every blendShape_ array below is parallel to this one.
    /// </summary>
    private SkinnedMeshRenderer[] meshRenderer = new SkinnedMeshRenderer[2];
    /// <summary>
    /// Slot 0 is the root source used for footsteps and struggle sounds, slot 1 is the head source
    /// used for voice, and slot 2 is the belly source used for gurgles, hunger and digestion
    /// sounds.
    /// </summary>
    [HideInInspector] public AudioSource[] audioSource = new AudioSource[3];
    private Animator animator;
    private NavMeshAgent navMeshAgent;
    private NavMeshObstacle navMeshObstacle;
    /// <summary>
    /// Slot 0 holds the belly sphere collider. CharacterStart replaces the array with two entries
    /// when the body mesh carries its own sphere collider, stored in slot 1. PickUp turns these on
    /// and off together with the main capsule.
    /// </summary>
    [HideInInspector] public SphereCollider[] colliderOther = new SphereCollider[1];
    private CapsuleCollider collider;
    /// <summary>
    /// The interactable item the player's view currently rests on. Interact sets it and clears it
    /// each frame.
    /// </summary>
    public Item itemInRange;
    #endregion

    /// <summary>
    /// Recently used patrol paths, with index 0 the current one. Patrol reads pathsLinked from
    /// index 0, so the list must be non-empty when the path branch runs. Chase, Trapped and the end
    /// of an alert clear it.
    /// </summary>
    [HideInInspector] public List<PatrolPath> patrolPathsDestination = new List<PatrolPath>();
    /// <summary>
    /// The single other character this one is tracking, and in what relation. Chase, Alert, Ingest,
    /// Effect and, for the player, Interact all read and overwrite it.
    /// </summary>
    [HideInInspector] public PersonOther personData = new PersonOther();

    #region Booleans
    [HideInInspector] public bool digested;
    public State state;
    /// <summary>
    /// True while this character sits inside another's belly. It switches LateUpdate to the orbit
    /// camera around the predator and pauses Update's automatic game-over count when dead.
    /// </summary>
    [HideInInspector] public bool predatorTrappedMe;
    [HideInInspector] public bool grabbed;
    private bool crouchActive;
    /// <summary>
    /// Blocks input and AI decisions. Inputs, Idle and StateChange set and clear it around
    /// idleTimer, so a forced idle from StateChange ends when idleTimer reaches zero.
    /// </summary>
    private bool controlsDisable;
    /// <summary>
    /// A one-frame request, set by Interact while rubbing the belly. The player branch of Update
    /// consumes it by zeroing movement and pitch input.
    /// </summary>
    private bool movementDisable;
    private bool grounded;
    private bool panic;
    private bool inEffect;
    #endregion
    #region Variables
    #region Timers
    /// <summary>
    /// Seconds of idling still to go. Patrol and Chase hand back to Idle while it is above zero,
    /// and StateChange with a positive forceIdle sets it together with controlsDisable.
    /// </summary>
    private float idleTimer;
    private float eyeBlinkTimer = 8f;
    private float effectCallTimer;
    private float idlePoseTimer = 16f;
    private float idleChanceTimer;
    private float sightTimer;
    private float struggleTimer;
    private float grabTimer;
    /// <summary>
    /// alertTimer counts down an investigation of a heard sound, and -1 marks an investigation that
    /// just ended. alertResistTimer then blocks new alerts for 2–16 s. alertReachTimer counts the
    /// seconds spent within 4 units of the spot being investigated.
    /// </summary>
    private float alertTimer, alertResistTimer, alertReachTimer;
    private float lookTimer;
    private float interactTimer;
    private float panicTimer;
    /// <summary>
    /// The force timer starts at 32, so a new patroller picks a fresh path after that long even if
    /// it never reaches its current destination.
    /// </summary>
    private float patrolScanTimer, patrolForceScanTimer = PATROLDESTINATIONTIMER;
    private float footTimer;
    private float effectTimer;
    private float otherSoundTimer;
    #endregion
    #region Coordinates
    /// <summary>
    /// Values 0 and 1 select inventory slots. Value 2 selects the eat or rub action, which Interact
    /// offers only to predators, since the toggle wraps earlier for non-predators.
    /// </summary>
    [HideInInspector] public int inventorySelection;
    /// <summary>
    /// Slot 0 takes keys and slot 1 takes other items, and both follow the hands in LateUpdate.
    /// Slot 2 holds an item an AI has spotted and is walking toward; it is never attached to a
    /// hand.
    /// </summary>
    public Item[] inventory = new Item[3];
    /// <summary>
    /// height[0] is the standing capsule height and height[1] is 60% of it for crouching.
    /// heightCenter holds the matching centers, so the capsule shrinks from the top while the feet
    /// stay put.
    /// </summary>
    private float[] height = new float[2];
    private Vector3[] heightCenter = new Vector3[2];
    /// <summary>
    /// inputRotate.x is yaw and inputRotate.y is pitch, both in degrees. For AI, Look blends
    /// inputRotate toward inputRotateLerpAI each frame, and LateUpdate applies the result to the
    /// head.
    /// </summary>
    private Vector2 inputMove, inputRotate, inputRotateLerpAI;
    private Vector3 movement;
    private Vector3 positionPrevious;
    private Vector3 positionDestination;
    /// <summary>
    /// Vector3.zero means "no remembered target" throughout Patrol, Chase and Look.
    /// </summary>
    private Vector3 positionTargetLast;
    private Vector3 groundPlane;
    #endregion
    #region Extras
    /// <summary>
    /// Half-angle of the view cone in degrees, measured from head forward with Vector3.Angle. Look
    /// also uses it as the pitch limit.
    /// </summary>
    private const float SIGHTANGLE = 75f;
    /// <summary>
    /// Used both as a 32-second timer length and, in SightCheck and Ingest, as a 32-unit distance.
    /// </summary>
    private const float PATROLDESTINATIONTIMER = 32f;
    /// <summary>
    /// Hops still to take along paths flagged pathOther before Patrol goes back to room paths.
    /// </summary>
    private int pathOtherCount;
    #endregion
    #region Inputs
    private InputsExtra crouch, interact, toggle, menu, run;
    #endregion
    #endregion

    #region Property Units
    /// <summary>
    /// The collider height in world units, scaled by the average local scale. Example: capsule
    /// height 1.8 with Scale 1.4 gives 2.52.
    /// </summary>
    public float HeightCurrent { get { return this.collider.height * this.Scale; } }
    public float RadiusCurrent { get { return this.collider.radius * this.Scale; } }
    /// <summary>
    /// Reach for grabbing and interacting. Example: height 1.8 and radius 0.3 at scale 1 give 1.8 +
    /// 0.15 = 1.95 units.
    /// </summary>
    private float GrabDistance { get { return this.HeightCurrent + this.RadiusCurrent * 0.5f; } }
    /// <summary>
    /// Per-frame velocity taken from the change in position in AnimationStart, so it also covers
    /// NavMeshAgent and kinematic movement.
    /// </summary>
    public Vector3 VelocityVector3 { get; private set; }
    public float Velocity { get; private set; }
    public float VelocityMovement { get; private set; }
    public Vector3 HeadPosition { get { return new(this.transform.position.x, this.body.headTransform.position.y, this.transform.position.z); } }
    public Vector3 ViewPosition { get { return new(this.transform.position.x, this.body.view.position.y, this.transform.position.z); } }
    /// <summary>
    /// Point halfway up the scaled collider, straight above the transform origin. Ingest and
    /// IngestCoroutine aim rays from here, and the trapped camera orbits it.
    /// </summary>
    public Vector3 MidPosition { get { return new(this.transform.position.x, this.transform.position.y + this.HeightCurrent * 0.5f, this.transform.position.z); } }
    public Vector3 PositionGroundedLast { get; private set; }

    /// <summary>
    /// Average of the three local scale axes, computed once in CharacterStart after any apex
    /// growth.
    /// </summary>
    public float Scale { get; private set; }
    /// <summary>
    /// Each read draws a new random blink interval of 0.8 to 8 seconds.
    /// </summary>
    private float EyeBlinkTimerSet { get { return Random.Range(0.8f, 8); } }
    public bool IsCrouchActive { get { return this.crouchActive; } }
    public bool IsRunning { get { return this.run.toggle; } }
    /// <summary>
    /// Counts only the two hand slots. The spotted-item slot 2 is ignored.
    /// </summary>
    public bool HasItem { get { return this.inventory[0] != null || this.inventory[1] != null; } }
    /// <summary>
    /// Reads the animator bool, so it only works after CharacterStart has cached the animator.
    /// </summary>
    public bool VibrateActive
    {
        get
        {
            return this.animator.GetBool(this.animator_Vibrate);
        }
    }
    /// <summary>
    /// The integer overload of Random.Range excludes its upper bound, so this yields 0, 1 or 2
    /// extra pathOther hops.
    /// </summary>
    private int PathOtherAmountSet { get { return Random.Range(0, 3); } }
    private float AlertTimerResistSet { get { return Random.Range(2f, 16f); } }
    /// <summary>
    /// The integer overload gives a whole number from 8 to 32 seconds.
    /// </summary>
    private float IdleChanceTimerSet { get { return Random.Range(8, 33); } }
    public bool PredatorApex { get { return this.predator && !this.prey; } }
    /// <summary>
    /// Scales sound distances: 3.2 for apex predators, 2 for other predators and 1 for everyone
    /// else. Example: a belly gurgle at 8 units reaches 25.6 units for an apex predator.
    /// </summary>
    private float SoundPredatorMultiplier
    {
        get
        {
            if (this.PredatorApex)
            {
                return 3.2f;
            }
            if (!this.PredatorApex && this.predator)
            {
                return 2f;
            }
            return 1f;
        }
    }
    #endregion

    #region Hashes
    //animator
    private readonly int animator_Idle = Animator.StringToHash("Idle");
    /// <summary>
    /// Parameter hashes are computed once per instance, so the per-frame Animator calls skip string
    /// lookups.
    /// </summary>
    private readonly int animator_IdleWait = Animator.StringToHash("IdleWait");
    private readonly int animator_Speed = Animator.StringToHash("Speed");
    private readonly int animator_SpeedMultiplier = Animator.StringToHash("SpeedMultiplier");
    private readonly int animator_Crouch = Animator.StringToHash("Crouch");
    private readonly int animator_CrouchForce = Animator.StringToHash("CrouchForce");
    private readonly int animator_MovementZ = Animator.StringToHash("MovementZ");
    private readonly int animator_MovementX = Animator.StringToHash("MovementX");
    private readonly int animator_Eat = Animator.StringToHash("Eat");
    private readonly int animator_Fullness = Animator.StringToHash("Fullness");
    private readonly int animator_BellyAction = Animator.StringToHash("BellyAction");
    private readonly int animator_Regurgitate = Animator.StringToHash("Regurgitate");
    private readonly int animator_StruggleTop = Animator.StringToHash("StruggleTop");
    private readonly int animator_StruggleBottom = Animator.StringToHash("StruggleBottom");
    private readonly int animator_Vibrate = Animator.StringToHash("Vibrate");
    private readonly int animator_FoundYouAsPred = Animator.StringToHash("FoundYou");
    private readonly int animator_Point = Animator.StringToHash("Point");
    private readonly int animator_EffectTrigger = Animator.StringToHash("EffectTrigger");
    private readonly int animator_Effect = Animator.StringToHash("Effect");
    private readonly int animator_Next = Animator.StringToHash("Next");
    private readonly int animator_ItemHeld = Animator.StringToHash("ItemHeld");
    #endregion

    #region Shape Keys
    /// <summary>
    /// Each pair holds the shape's index on meshRenderer[0] and meshRenderer[1], filled by
    /// GetBlendShapes. -1 means that mesh has no such shape, and BlendShapeLerpCoroutine does
    /// nothing when entry 0 is -1.
    /// </summary>
    private int[] blendShape_EyesClosed = new int[2] { -1, -1 };
    private int[] blendShape_Talk = new int[2] { -1, -1 };
    private int[] blendShape_Pleased = new int[2] { -1, -1 };
    private int[] blendShape_Unpleased = new int[2] { -1, -1 };
    private int[] blendShape_Amused = new int[2] { -1, -1 };
    private int[] blendShape_Surprised = new int[2] { -1, -1 };
    private int[] blendShape_TongueUp = new int[2] { -1, -1 };
    private int[] blendShape_TongueOut = new int[2] { -1, -1 };
    private int[] blendShape_Burp = new int[2] { -1, -1 };
    private int[] blendShape_MouthOpen = new int[2] { -1, -1 };
    private int[] blendShape_MouthFull = new int[2] { -1, -1 };
    private int[] blendShape_Bulge = new int[2] { -1, -1 };
    private int[] blendShape_BulgeLower = new int[2] { -1, -1 };
    private int[] blendShape_Full = new int[2] { -1, -1 };
    private int[] blendShape_Imprint = new int[2] { -1, -1 };
    private int[] blendShape_StruggleUp = new int[2] { -1, -1 };
    private int[] blendShape_StruggleDown = new int[2] { -1, -1 };
    private int[] blendShape_StruggleRight = new int[2] { -1, -1 };
    private int[] blendShape_StruggleLeft = new int[2] { -1, -1 };
    private int[] blendShape_StruggleBack = new int[2] { -1, -1 };
    private int[] blendShape_BumpUp = new int[2] { -1, -1 };
    private int[] blendShape_BumpDown = new int[2] { -1, -1 };
    private int[] blendShape_BumpRight = new int[2] { -1, -1 };
    private int[] blendShape_BumpLeft = new int[2] { -1, -1 };
    private int[] blendShape_ImprintsDigestion = new int[2] { -1, -1 };
    private int[] blendShape_ImprintsDigestionMore = new int[2] { -1, -1 };
    private int[] blendShape_FullLower = new int[2] { -1, -1 };
    private int[] blendShape_Good_Fat = new int[2] { -1, -1 };
    private int[] blendShape_Fat = new int[2] { -1, -1 };
    private int[] blendShape_ThighsSqueezed = new int[2] { -1, -1 };
    private int[] blendShape_OtherSqueezed = new int[2] { -1, -1 };
    #endregion

    /// <summary>
    /// Per-character body settings edited in the Inspector. Person code and other characters' code
    /// both read and change them at runtime.
    /// </summary>
    [System.Serializable]
    public class Body
    {
        /// <summary>
        /// Applied once in CharacterStart, and only to apex predators. Example: scale 0.4 turns a
        /// local scale of 1 into 1.4 on every axis, body capacity 100 becomes 180, and belly
        /// capacity 20 becomes 2000.
        /// </summary>
        [System.Serializable]
        public class PredatorData
        {
            public string description;
            public float scale = 0.4f;
            public float capacityMultiplier = 1.8f;
            public float capacityBellyMultiplier = 100f;
            public float speedAdd = -0.2f;
            public float speedRunAdd = 0.8f;
        }
        public PredatorData predatorData;
        [System.Serializable]
        public class Belly
        {
            #region Constants
            /// <summary>
            /// Minimum digestion length in seconds. Process adds the weights of the contents on top
            /// of it to get digestTimerMax.
            /// </summary>
            public const float DIGESTION_TIME_MINIMUM = 32f;
            public const float DIGESTION_TIME_SPEED = 8f;
            public const float DIGEST_PREY_MULTIPLIER = 0.2f;
            public const float DIGEST_ITEM_MULTIPLIER = 0.4f;
            public const float PUSH_TIME = 0.2f;
            public const float RECOVER_TIME = 0.4f;
            public const float ENERGY_TIME = 32f;
            public const float HUNGER_NOISE_TIME = 16f;
            public const float CHECK_TIME = 32f;
            public const float FULL_TIME = 480f;
            #endregion
            /// <summary>
            /// True while any of the Ingest, BellyGurgle or Digestion coroutines is running. Most
            /// belly, sight, alert and struggle entry points refuse to start while it is set, so
            /// only one belly sequence runs at a time.
            /// </summary>
            public bool Action
            {
                get
                {
                    return (this.ingest || this.gurgle || this.digest);
                }
            }
            [Tooltip("Max food amount that can be contained")]
            public int capacity = 20;
            /// <summary>
            /// Total space in use, rebuilt from contains by CapacityCheck. It is never adjusted
            /// incrementally, so CapacityCheck must run after contains changes.
            /// </summary>
            [HideInInspector] public int capacityCurrent;
            [Tooltip("What percentage of food can be contained before the belly grows")][Range(0.01f, 0.8f)]
            public float capacityBulgePercentage = 0.04f;
            /// <summary>
            /// Fill beyond the bulge threshold mapped to 0–1 by CapacityCheck. It is the target
            /// weight, divided by 100, for the Full blend shape.
            /// </summary>
            [HideInInspector] public float capacityBulgeAmount;
            [Tooltip("How big can the belly be until crouch is disabled")][Range(0, 1f)]
            public float capacityBulgeMaxForCrouch = 0.4f;

            /// <summary>
            /// The cast comes before the division, so 10 of 20 gives 0.5 rather than integer 0.
            /// </summary>
            public float CapacityPercentage
            {
                get
                {
                    return (float)capacityCurrent / capacity;
                }
            }
            /// <summary>
            /// True while hungerTimer is under 16 × 4.8 = 76.8 seconds. Interact checks it before
            /// letting the player eat someone.
            /// </summary>
            public bool CanEat
            {
                get
                {
                    return this.hungerTimer < HUNGER_NOISE_TIME * 4.8f;
                }
            }

            [Tooltip("Percentage of speed lost when belly bulge is at max")][Range(0, 0.9f)]
            public float speedFullLoss = 0.8f;

            /// <summary>
            /// -1 means nothing is being processed. Otherwise it is digestion progress from 0 to 1,
            /// set by Process(…, true) as 1 - digestTimer / digestTimerMax.
            /// </summary>
            [HideInInspector] public float process = -1f;
            [HideInInspector] public float checkTimer = 8f;
            [HideInInspector] public float energyTimer = ENERGY_TIME;
            [Tooltip("How much can the pred's belly tolerate when prey struggles; affects gurgle time")][Range(0, 0.9f)] public float strength;
            [HideInInspector] public int regurgitateChance;
            /// <summary>
            /// Rises by 2 for each food item and falls by 1 for imageIndex 3. In BellyCheck it
            /// speeds up how fast struggling builds gurgleActiveTimer.
            /// </summary>
            [HideInInspector] public int problem;
            [HideInInspector] public int foodAmount, preyAmount;
            [HideInInspector] public int struggleActiveCount;
            /// <summary>
            /// digestTimer counts down from digestTimerMax to the point where digestion begins.
            /// gurgleTimer counts down to the next gurgle, which may cause a regurgitation.
            /// gurgleActiveTimer grows while prey struggle.
            /// </summary>
            [HideInInspector] public float digestTimer, digestTimerMax, gurgleTimer, gurgleActiveTimer;
            [HideInInspector] public float reactTimer;
            [HideInInspector] public float soundTimer;
            /// <summary>
            /// hungerTimer drains only while nothing is processing, and hungry becomes true when it
            /// reaches zero. energyGain is a speed bonus from digestion that SpeedCheck wears down.
            /// </summary>
            [HideInInspector] public float hungerTimer, hungerNoiseTimer, energyGain;
            [Tooltip("All the gameObjects trapped in this belly")]
            public List<GameObject> contains = new List<GameObject>();

            #region Gameobjects
            public Transform transform;
            [HideInInspector] public ParticleSystem digestEffect;
            [HideInInspector] public MagicaCloth2.MagicaCloth physics;
            #endregion

            #region Sounds
            /// <summary>
            /// The integer overload gives whole seconds from 2 to 7 between the ambient gurgles in
            /// BellyCheck.
            /// </summary>
            public float SoundGurgleTimeSet
            {
                get
                {
                    return Random.Range(2, 8);
                }
            }
            #endregion

            #region BlendShapes

            /// <summary>
            /// The particle system's own start size and speed, read in CharacterStart.
            /// AnimationStart lerps from these toward the Max settings as the belly fills.
            /// </summary>
            [HideInInspector] public float digestEffectSpeed;
            [HideInInspector] public float digestEffectSize;
            [Tooltip("Digest effect settings for when belly is full")]
            public float digestEffectSpeedMax = DIGESTION_TIME_SPEED;
            [Tooltip("Digest effect settings for when belly is full")]
            public float digestEffectSizeMax = DIGESTION_TIME_SPEED;
            [Tooltip("BlendShape Settings")]
            public float bellyRadiusMax = 0.005f
                ;

            /// <summary>
            /// Ten blend-shape pairs filled by GetBlendShapes. Struggle picks one by index 0–9,
            /// with bases 0, 3, 6 and 8 for its four directions.
            /// </summary>
            [HideInInspector] public int[][] struggles;

            #endregion
            #region Booleans -- All False
            [HideInInspector] public bool ingest, hungry;
            [HideInInspector] public bool gurgle, gurgleActive;
            [HideInInspector] public bool problemGreen, problemCrazy;
            [HideInInspector] public bool digest;
            [HideInInspector] public bool regurgitate;
            /// <summary>
            /// belly_B is true only while TimerDown mode 2 runs. During that time HasSpaceForPrey
            /// and Ingest skip their Ligeska-specific branch. rub is a per-frame request that
            /// AnimationStart consumes.
            /// </summary>
            [HideInInspector] public bool belly_B, react, rub;
            #endregion
            /// <summary>
            /// Compares the prey's total size from CapacityBodyCheck (body, inventory and own
            /// belly) with capacity. Normally the current contents are added on top. With the Tulpy
            /// name, any existing prey pushes the amount past capacity. With the Ligeska name, more
            /// than 40% prey and belly_B false, only the prey's own size counts, because Ingest
            /// digests first on that path. Example: capacity 200, 120 in use, prey 100 gives 220,
            /// which is false.
            /// </summary>
            public bool HasSpaceForPrey(Person predator, Person prey)
            {
                int amount = prey.CapacityBodyCheck();
                if (!(predator.personName == PersonName.Ligeska && this.preyAmount > (this.capacity * 0.4f) && !this.belly_B))
                {
                    if (predator.personName == PersonName.Tulpy && this.preyAmount > 0)
                    {
                        amount = this.capacity + 1;
                    }
                    else
                    {
                        amount += this.capacityCurrent;
                    }
                }
                return amount <= this.capacity;
            }
            /// <summary>
            /// Example: an item of 5 with 18 of 20 in use gives 23 &gt; 20, so there is no room.
            /// </summary>
            public bool HasSpaceForItem(Item item)
            {
                return item.capacity + this.capacityCurrent <= this.capacity;
            }
            /// <summary>
            /// Recomputes digestTimerMax from the contents: prey body capacities count in full up
            /// to 200, items count at 10% up to 32, and 32 seconds are added. The existing
            /// digestTimer is scaled by the new-to-old maximum ratio, keeping its fraction, then
            /// moved toward the new maximum by the meal size over capacity, clamped 0.2–0.4.
            /// Example: max 100, timer 50, new max 150 gives 75, and a fill of 0.2 gives 75 + 75 ×
            /// 0.2 = 90. BellyCheck calls it with 0 and update true just to refresh process.
            /// </summary>
            public void Process(int newFoodCapacity, bool update = false)
            {
                if (newFoodCapacity > 0)
                {
                    float weightPrey = 0f, weightItems = 0f;
                    for (int i = 0; i < this.contains.Count; i++)
                    {
                        Item item;
                        Person person;
                        if (this.contains[i].TryGetComponent<Person>(out person))
                        {
                            weightPrey += person.body.capacity;
                            continue;
                        }
                        else if (this.contains[i].TryGetComponent<Item>(out item))
                        {
                            weightItems += item.capacity;
                            continue;
                        }
                    }
                    weightPrey *= 1f; if (weightPrey > 200f) weightPrey = 200f;
                    weightItems *= 0.1f; if (weightItems > 32f) weightItems = 32f;
                    float f_old = this.digestTimerMax > 0 ? this.digestTimerMax : -1;
                    this.digestTimerMax = weightPrey + weightItems + DIGESTION_TIME_MINIMUM;
                    f_old = this.digestTimerMax / f_old;
                    float fillPercentage = Mathf.Clamp((float)newFoodCapacity / this.capacity, 0.2f, 0.4f);
                    if (f_old != -1)
                    {
                        this.digestTimer *= f_old;
                    }
                    this.digestTimer += (this.digestTimerMax - this.digestTimer) * fillPercentage;
                    if (this.digestTimer > this.digestTimerMax)
                    {
                        this.digestTimer = this.digestTimerMax;
                    }
                }
                if (update)
                {
                    // Example: 90 of 150 seconds left gives process 1 - 0.6 = 0.4.
                    this.process = ((this.digestTimer / this.digestTimerMax) - 1f) * -1f;
                }
            }

            /// <summary>
            /// Rebuilds every derived count from contains. Living prey add their body capacity to
            /// capacityCurrent and preyAmount, digested prey add only their bone item's capacity,
            /// food adds to foodAmount and problem, books count 40% and paper 1 toward foodAmount,
            /// and every item adds its full capacity to capacityCurrent. The caller passes the
            /// owning Person, which is used to clear Vibrate whenever problemCrazy is false.
            /// </summary>
            public void CapacityCheck(Person predator = null)
            {
                this.capacityCurrent = this.foodAmount = this.preyAmount = this.problem = 0;
                this.problemGreen = this.problemCrazy = false;
                for (int i = 0; i < this.contains.Count; i++)
                {
                    Person person;
                    Item item;
                    if (this.contains[i].TryGetComponent<Person>(out person))
                    {
                        if (!person.digested)
                        {
                            this.capacityCurrent += person.body.capacity;
                            this.preyAmount += person.body.capacity;
                            continue;
                        }
                        else
                        {
                            this.capacityCurrent += person.body.bone.capacity;
                            continue;
                        }
                    }
                    else if (this.contains[i].TryGetComponent<Item>(out item))
                    {
                        if (item.itemtype == Item.ItemType.Food)
                        {
                            this.foodAmount += item.capacity;
                            this.problem += 2;
                            // problemGreen later raises the regurgitate chance and speeds gurgles
                            // in BellyCheck. problemCrazy makes BellyCheck start the Vibrate
                            // animation.
                            switch (item.imageIndex)
                            {
                                case 0:
                                    this.problemGreen = true; break;
                                case 1:
                                    this.problemGreen = true; break;
                                case 2:
                                    this.problemCrazy = true; break;
                                case 3:
                                    this.problem -= 1; break;
                            }
                        }
                        else if (item.itemtype == Item.ItemType.Book)
                        {
                            this.foodAmount += Mathf.RoundToInt(item.capacity * 0.4f);
                        }
                        else if (item.itemtype == Item.ItemType.Paper)
                        {
                            this.foodAmount += 1;
                        }
                        this.capacityCurrent += item.capacity;
                    }
                }
                // Example: capacity 200 and bulge percentage 0.04 give a threshold of 8, so 100 in
                // use maps to (100 - 8) / (200 - 8) ≈ 0.48, and anything at or below 8 maps to 0.
                float f_p = this.capacity * this.capacityBulgePercentage;
                this.capacityBulgeAmount = Mathf.Clamp01((this.capacityCurrent - f_p) / (this.capacity - f_p));
                if (!this.problemCrazy)
                {
                    predator.animator.SetBool(predator.animator_Vibrate, false);
                }
                // Once nothing edible or alive is left, and no Digestion coroutine is running, an
                // unfinished process is closed here.
                if (this.foodAmount <= 0 && this.preyAmount <= 0 && this.process != -1f && !this.digest)
                {
                    this.ProcessingComplete();
                }
            }
            /// <summary>
            /// 64 ± 80% gives a uniform draw from 12.8 to 115.2. BellyCheck drains it at a rate
            /// that changes with struggles and progress, so this is not a fixed number of seconds.
            /// </summary>
            public float GurgleTimeSet()
            {
                float f_loss = 64f;
                float spread = f_loss * 0.8f;
                return Random.Range(f_loss - spread, f_loss + spread);
            }
            /// <summary>
            /// Fuller bellies get shorter intervals. Example: 10 of 20 in use gives 32 - 16 = 16,
            /// spread ±80% to 3.2–28.8, then clamped to 8–28.8. An empty belly spreads 32 to
            /// 6.4–57.6 and clamps to 8–57.6.
            /// </summary>
            public float CheckTimeSet()
            {
                float f_loss = CHECK_TIME - CHECK_TIME * ((float)this.capacityCurrent / this.capacity);
                float spread = f_loss * 0.8f;
                f_loss = Random.Range(f_loss - spread, f_loss + spread);
                return Mathf.Clamp(f_loss, 8f, CHECK_TIME * 2);
            }
            /// <summary>
            /// First rolls whether anything comes back up. The chance is capacityCurrent / (2 ×
            /// capacity) as a percentage, clamped 16–40, raised by 160% with problemGreen, cut by
            /// 40 past half digestion, and compared with a roll of 0–200. Example: 100 of 200 gives
            /// 25, problemGreen makes 25 + 40 = 65, so 66 of the 201 outcomes continue. It returns
            /// null on a failed roll or when nothing is eligible.
            /// </summary>
            public Component Regurgitate()
            {
                Component component = null;
                int decisionRandom = Random.Range(0, 201);
                this.regurgitateChance = Mathf.RoundToInt((float)this.capacityCurrent / (this.capacity * 2) * 100);
                this.regurgitateChance = Mathf.Clamp(this.regurgitateChance, 16, 40);
                if (this.problemGreen)
                {
                    this.regurgitateChance += Mathf.RoundToInt(this.regurgitateChance * 1.6f);
                }
                if (this.process > 0.5)
                {
                    this.regurgitateChance -= 40;
                }
                if (this.regurgitateChance < decisionRandom)
                {
                    return component;
                }
                else
                {
                    // Candidates are living prey and every item except food with imageIndex 2.
                    // foodAmount here sums the capacity of all items, including the excluded ones.
                    int preyAmount = 0, foodAmount = 0;
                    List<Person> people = new List<Person>();
                    List<Item> items = new List<Item>();
                    for (int i = 0; i < this.contains.Count; i++)
                    {
                        Item item;
                        Person person;
                        if (this.contains[i].TryGetComponent<Person>(out person))
                        {
                            if (!person.digested)
                            {
                                preyAmount += person.body.capacity;
                                people.Add(person);
                            }
                            continue;
                        }
                        else if (this.contains[i].TryGetComponent<Item>(out item))
                        {
                            foodAmount += item.capacity;
                            if (item.itemtype != Item.ItemType.Food || item.imageIndex != 2)
                            {
                                items.Add(item);
                            }
                            continue;
                        }
                    }
                    bool decideFoodOrPrey = false;
                    if (items.Count > 0 && people.Count > 0)
                    {
                        // Item chance is item capacity over prey plus belly capacity, as a
                        // percentage. Example: 10 of items, 100 of prey and capacity 200 give
                        // round(3.2) = 3, times 4 with problemGreen, compared with a roll of
                        // 0–100.
                        int itemChance = Mathf.RoundToInt((float)foodAmount / (preyAmount + this.capacity) * 100);
                        if (this.problemGreen)
                        {
                            itemChance *= 4;
                        }
                        decisionRandom = Random.Range(0, 101);
                        if (itemChance > decisionRandom)
                        {
                            decideFoodOrPrey = true;
                        }
                    }
                    else if (people.Count > 0)
                    {
                        decideFoodOrPrey = false;
                    }
                    else if (items.Count > 0)
                    {
                        decideFoodOrPrey = true;
                    }
                    else
                    {
                        return component;
                    }
                    if (!decideFoodOrPrey)
                    {
                        return people[Random.Range(0, people.Count)];
                    }
                    else
                    {
                        return items[Random.Range(0, items.Count)];
                    }
                }
            }
            /// <summary>
            /// A prey is marked digested and killed with a 1.6 s forced idle. Books and paper are
            /// removed from contains and deactivated, and returning true tells Digestion's loop to
            /// step back one index. Uneaten food gets blend shape 0 at 100 and keeps 40% of its
            /// capacity and mass, and it is retyped Null so a second pass skips it. Other item
            /// types are left as they are.
            /// </summary>
            public bool Digest(GameObject gameObject)
            {
                bool regurgitate = false;
                Item item;
                Person person;
                if (gameObject.TryGetComponent<Person>(out person))
                {
                    person.digested = true;
                    person.StateChange(State.Dead, 1.6f);
                }
                else if (gameObject.TryGetComponent<Item>(out item))
                {
                    switch (item.itemtype)
                    {
                        case Item.ItemType.Book:
                            this.contains.Remove(item.gameObject);
                            item.gameObject.SetActive(false);
                            regurgitate = true;
                            break;
                        case Item.ItemType.Paper:
                            this.contains.Remove(item.gameObject);
                            item.gameObject.SetActive(false);
                            regurgitate = true;
                            break;
                        case Item.ItemType.Food:
                            SkinnedMeshRenderer smr = (SkinnedMeshRenderer)item.meshRenderer;
                            if (smr.GetBlendShapeWeight(0) == 0f)
                            {
                                smr.SetBlendShapeWeight(0, 100);
                                item.capacity = Mathf.RoundToInt(item.capacity * 0.4f);
                                item.Mass *= 0.4f;
                                item.interactable = false;
                                item.itemtype = Item.ItemType.Null;
                            }
                            break;
                    }
                }
                return regurgitate;
            }
            /// <summary>
            /// Returns the belly to "nothing processing". contains, the capacity counts and
            /// hungerTimer are left unchanged, so callers recount or adjust hunger themselves.
            /// </summary>
            public void ProcessingComplete()
            {
                this.process = -1f;
                this.problem = 0;
                this.problemCrazy = this.problemGreen = false;
                this.digestTimerMax = 0;
                this.digestTimer = 0;
                this.gurgleActiveTimer = 0;
                this.gurgleActive = false;
            }
        }
        public Belly belly;
        [Tooltip("The amount of space this character takes up")]
        public int capacity = 100;
        public Transform headTransform;
        public Transform view;
        /// <summary>
        /// How many transforms, starting at headTransform and going up through its parents,
        /// LateUpdate rotates. The look angle is split evenly among them.
        /// </summary>
        [HideInInspector] public int headPartsConnected = 2;


        [Tooltip("Index starting from right to left")]
        public Transform[] handTransform = new Transform[2];

        /// <summary>
        /// Chooses which uniform child stays active. For the Person name, any nonzero value instead
        /// sets the "F" blend shape and the "Gal" object name in CharacterStart.
        /// </summary>
        public int uniformIndex;
        public Transform[] uniform = new Transform[1];

        public MagicaCloth2.MagicaCloth[] physics = new MagicaCloth2.MagicaCloth[0];

        [Tooltip("This gameobject should be a child of this gameobject")]
        public Item bone;

        [Tooltip("sound")]
        public float moveSoundMultiplier = 1f;

        [Tooltip("If eaten, how often to struggle")][Range(0, 1f)]
        public float struggleRate = 0.5f;

        [Tooltip("When person of interest is out of line of sight how long will their location be known")]
        public float sightLingerMultiplier = 0.8f;
    }
    #region Property
    public bool IsActiveInPlay
    {
        get
        {
            switch (this.state)
            {
                case State.Trapped:
                    return false;
                case State.Dead:
                    return false;
            }
            return true;
        }
    }
    #endregion
    /// <summary>
    /// Whom a character is tracking, and in what relation. sight is the seconds of known position
    /// left, and relationTime is the seconds since SetPerson, advanced in Update.
    /// </summary>
    public class PersonOther
    {
        public enum Relation { Null, Predator, Prey, Influencer, Effected }
        public Relation relation;
        public Person person;
        public float sight;
        public float relationTime;
        /// <summary>
        /// One entry for each predator currently tracking this character as prey. IsSpotted uses
        /// only the count.
        /// </summary>
        public List<float> spottedBy = new List<float>();

        public bool PreyFound
        {
            get
            {
                return this.person != null && this.relation == Relation.Prey;
            }
        }
        public bool IsSpotted { get { return this.spottedBy.Count > 0; } }
        public bool IsPredFour
        {
            get
            {
                return this.person != null && this.person.personName == PersonName.Ligeska;
            }
        }
        /// <summary>
        /// If the old relation was Prey, one entry is removed from the old target's spottedBy
        /// first, so the count matches the predators tracking it. A new target gets 0.4 s of sight
        /// and, for Prey, adds its own entry. Null clears the relation and sight. Assigning
        /// personData.person directly, as several methods do, skips this bookkeeping.
        /// </summary>
        public void SetPerson(Person person, Relation relation = Relation.Null)
        {
            if (this.person != null && this.relation == Relation.Prey)
            {
                if (this.person.personData.spottedBy.Count > 0)
                {
                    this.person.personData.spottedBy.RemoveAt(0);
                }
            }
            if (person != null)
            {
                this.sight = 0.4f;
                this.relation = relation;
                if (relation == Relation.Prey)
                {
                    person.personData.spottedBy.Add(60);
                }
            }
            else
            {
                this.sight = 0f;
                this.relation = Relation.Null;
            }
            this.relationTime = 0;
            this.person = person;
        }
    }
    #region Property - mid
    /// <summary>
    /// Runs the full setup, including the initial-only branch, whenever the component is enabled.
    /// </summary>
    private void OnEnable()
    {
        this.CharacterStart(true);
    }
    /// <summary>
    /// Adds a new AudioSource to the belly object and stores it in slot 2. This happens only when
    /// the belly transform is assigned.
    /// </summary>
    public void AddSource()
    {
        if (this.body.belly.transform)
        {
            this.audioSource[2] = this.body.belly.transform.gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
        }
    }
    #endregion
    /// <summary>
    /// With initial true it does the one-time setup: apex growth, component caching, audio filters,
    /// belly and particle defaults, starting hunger, uniform and blend shapes, crouch heights,
    /// NavMesh sizes, bone size, and registration in the scene's prey or predator list. Every call
    /// then sets up physics and navigation for player or AI, enters Idle through StateChange, and
    /// refreshes the UI.
    /// </summary>
    public void CharacterStart(bool initial = false)
    {
        if (initial)
        {
            #region Predator
            if (this.PredatorApex)
            {
                // Example: a local scale of 1 on each axis becomes 1.4, so Scale, the
                // collider-based sizes and the Rigidbody mass all grow with it.
                this.transform.localScale = new Vector3(
                    this.transform.localScale.x + this.body.predatorData.scale,
                    this.transform.localScale.y + this.body.predatorData.scale,
                    this.transform.localScale.z + this.body.predatorData.scale);

                this.body.capacity = Mathf.RoundToInt(this.body.capacity * this.body.predatorData.capacityMultiplier);
                this.body.belly.capacity = Mathf.RoundToInt(this.body.belly.capacity * this.body.predatorData.capacityBellyMultiplier);
                this.speed.@base += this.body.predatorData.speedAdd;
                this.speed.runMultiplier += this.body.predatorData.speedRunAdd;
                this.predator = true;
                this.prey = false;
            }
            #endregion
            this.Scale = (this.transform.localScale.x + this.transform.localScale.y + this.transform.localScale.z) / 3;

            if (this.personName == PersonName.Tulpy)
                this.Scale = (this.transform.localScale.x + this.transform.localScale.y + this.transform.localScale.z) / 3;

            this.inventorySelection = 0;
            this.collider = this.GetComponent<CapsuleCollider>();
            this.animator = this.GetComponent<Animator>();
            this.meshRenderer[0] = this.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>();
            this.audioSource[0] = this.GetComponent<AudioSource>();
            this.audioSource[1] = this.body.headTransform.GetComponent<AudioSource>();
            // Each voice source gets a 15000 Hz low-pass and a 200 Hz high-pass filter. The
            // filters Update changes while trapped belong to the camera's listener object, not
            // these.
            this.GetComponent<AudioSource>().gameObject.AddComponent(typeof(AudioLowPassFilter));
            this.GetComponent<AudioSource>().gameObject.AddComponent(typeof(AudioHighPassFilter));
            this.body.headTransform.GetComponent<AudioSource>().gameObject.AddComponent(typeof(AudioLowPassFilter));
            this.body.headTransform.GetComponent<AudioSource>().gameObject.AddComponent(typeof(AudioHighPassFilter));
            this.GetComponent<AudioSource>().gameObject.GetComponent<AudioLowPassFilter>().cutoffFrequency = 15000f;
            this.GetComponent<AudioSource>().gameObject.GetComponent<AudioHighPassFilter>().cutoffFrequency = 200f;
            this.body.headTransform.GetComponent<AudioSource>().gameObject.GetComponent<AudioLowPassFilter>().cutoffFrequency = 15000f;
            this.body.headTransform.GetComponent<AudioSource>().gameObject.GetComponent<AudioHighPassFilter>().cutoffFrequency = 200f;
            this.navMeshAgent = this.GetComponent<NavMeshAgent>();
            this.navMeshObstacle = this.GetComponent<NavMeshObstacle>();
            // A sphere collider on the body mesh is kept in colliderOther[1], so PickUp can
            // disable it along with the rest.
            if (this.meshRenderer[0].transform.TryGetComponent<SphereCollider>(out var sphere))
            {
                this.colliderOther = new SphereCollider[2];
                this.colliderOther[1] = sphere;
            }
            if (this.body.belly.transform)
            {
                this.audioSource[2] = this.body.belly.transform.GetComponent<AudioSource>();
                this.body.belly.transform.GetComponent<AudioSource>().gameObject.AddComponent(typeof(AudioLowPassFilter));
                this.body.belly.transform.GetComponent<AudioSource>().gameObject.AddComponent(typeof(AudioHighPassFilter));
                this.body.belly.transform.GetComponent<AudioSource>().gameObject.GetComponent<AudioLowPassFilter>().cutoffFrequency = 15000f;
                this.body.belly.transform.GetComponent<AudioSource>().gameObject.GetComponent<AudioHighPassFilter>().cutoffFrequency = 200f;
                this.colliderOther[0] = this.body.belly.transform.GetComponent<SphereCollider>();
                this.body.belly.physics = this.body.belly.transform.GetComponent<MagicaCloth2.MagicaCloth>();
                this.body.belly.physics.enabled = false;
                this.body.belly.digestEffect = this.body.belly.transform.GetComponentInChildren<ParticleSystem>();
                // The particle system's configured start values become the lower ends of the lerp
                // in AnimationStart. Max settings left at zero default to them, which keeps the
                // effect constant as the belly fills.
                this.body.belly.digestEffectSize = this.body.belly.digestEffect.main.startSize.constant;
                this.body.belly.digestEffectSpeed = this.body.belly.digestEffect.main.startSpeed.constant;
                if (this.body.belly.digestEffectSizeMax == 0f)
                {
                    this.body.belly.digestEffectSizeMax = this.body.belly.digestEffectSize;
                }
                if (this.body.belly.digestEffectSpeedMax == 0f)
                {
                    this.body.belly.digestEffectSpeedMax = this.body.belly.digestEffectSpeed;
                }
                // Starting hunger is 200 s, shortened by random amounts for some names, for
                // example 200 - 80…-71 = 120–129 s for Bella. Apex predators get 240 s, or 8 s
                // when GameManager.hard is set, so they hunt almost at once.
                this.body.belly.hungerTimer = 200;
                if (!this.player && this.personName == PersonName.Satie && !this.PredatorApex)
                {
                    this.body.belly.hungerTimer += Random.Range(-160, -80);
                }
                if (this.personName == PersonName.Tulpy && !this.PredatorApex)
                {
                    this.body.belly.hungerTimer += Random.Range(-120, 0);
                }
                if (this.personName == PersonName.Ligeska && !this.PredatorApex)
                {
                    this.body.belly.hungerTimer += Random.Range(-80, 0);
                }
                if (this.personName == PersonName.Bella && !this.PredatorApex)
                {
                    this.body.belly.hungerTimer += Random.Range(-80, -70);
                }
                if (this.PredatorApex)
                {
                    this.body.belly.hungerTimer = 240f;
                }
                if (GameManager.hard && this.PredatorApex)
                {
                    this.body.belly.hungerTimer = 8f;
                }
            }

            // The Person name always ends up as prey. uniform[0] supplies meshRenderer[1], and a
            // nonzero uniformIndex sets the "F" shape on both meshes and renames the object.
            if (this.personName == PersonName.Person)
            {
                if (this.body.uniform[0] != null)
                {
                    this.meshRenderer[1] = this.body.uniform[0].GetComponent<SkinnedMeshRenderer>();
                }
                if (this.body.uniformIndex != 0)
                {
                    for (int i = 0; i < this.meshRenderer.Length; i++)
                    {
                        if (this.meshRenderer[i] != null)
                        {
                            this.meshRenderer[i].SetBlendShapeWeight(
                                this.meshRenderer[i].sharedMesh.GetBlendShapeIndex("F"), 100
                                );
                        }
                    }
                    this.name = "Gal";
                }
                else
                {
                    this.name = "Guy";
                }
                this.predator = false;
                this.prey = true;
            }
            else if (this.body.uniform.Length != 0)
            {
                // An out-of-range uniformIndex falls back to 0. Only the chosen uniform stays
                // active, and index 0 also sets Thighs_Squeezed to full when the body mesh has it.
                if (this.body.uniformIndex >= this.body.uniform.Length) this.body.uniformIndex = 0;
                this.meshRenderer[1] = this.body.uniform[this.body.uniformIndex].GetComponent<SkinnedMeshRenderer>();
                for (int i = 0; i < this.body.uniform.Length; i++)
                {
                    bool active = i == this.body.uniformIndex;
                    this.body.uniform[i].gameObject.SetActive(active);
                }
                int thighsSqueezed = -1;
                if (this.body.uniformIndex == 0)
                {
                    thighsSqueezed = this.meshRenderer[0].sharedMesh.GetBlendShapeIndex("Thighs_Squeezed");
                    if (thighsSqueezed != -1)
                        this.meshRenderer[0].SetBlendShapeWeight(
                        thighsSqueezed, 100
                        );
                }
            }
            // Mass grows with Scale, so apex predators are heavier in the physics simulation.
            this.GetComponent<Rigidbody>().mass *= this.Scale;
            // Example: a standing height of 1.8 gives a crouch height of 1.08 with its center at
            // 0.54, keeping the capsule's bottom on the ground.
            this.height[0] = this.collider.height;
            this.height[1] = this.collider.height * 0.6f;
            this.heightCenter[0] = new Vector3(this.collider.center.x, this.collider.height * 0.5f, this.collider.center.z);
            this.heightCenter[1] = new Vector3(this.collider.center.x, this.height[1] * 0.5f, this.collider.center.z);
            // The agent and the obstacle copy the collider's size, so navigation and avoidance
            // match the physics shape.
            this.navMeshAgent.height = this.collider.height;
            this.navMeshAgent.radius = this.collider.radius;
            this.navMeshObstacle.shape = NavMeshObstacleShape.Capsule;
            this.navMeshObstacle.height = this.navMeshAgent.height;
            this.navMeshObstacle.radius = this.navMeshAgent.radius;
            this.navMeshObstacle.center = this.collider.center;
            // The bone item gets 16% of the body's capacity and a scale of capacity / 100 clamped
            // to 0.4–2. Example: an apex body of 180 gives a bone of 29 and a scale of 1.8.
            if (this.body.bone != null)
            {
                this.body.bone.capacity = Mathf.RoundToInt(this.body.capacity * 0.16f);
                float sizeBone = (this.body.capacity / 100f);
                sizeBone = Mathf.Clamp(sizeBone, 0.4f, 2f);
                this.body.bone.transform.localScale = new Vector3(sizeBone, sizeBone, sizeBone);
            }
            this.idleChanceTimer = this.IdleChanceTimerSet;
            // Index lookups for the body mesh and then the uniform mesh. The index-0 call also
            // builds the belly struggle table.
            this.GetBlendShapes();
            this.GetBlendShapes(1);
            // Cloth physics is turned off at the lowest quality setting.
            if (GameManager.quality < 1)
            {
                for (int f = 0; f < this.body.physics.Length; f++)
                {
                    this.body.physics[f].enabled = false;
                }
            }
            this.body.headPartsConnected = 2;

            // Prey is checked first, so a character flagged as both prey and predator is
            // registered and tagged only as prey.
            if (this.prey)
            {
                this.tag = "Prey";
                GameManager.instance.sceneData.preys.Add(this);
            }
            else if (this.predator)
            {
                this.tag = "Predator";
                GameManager.instance.sceneData.predators.Add(this);
            }
        }
        // The collider is cached only in the initial branch, so a non-initial call made before the
        // first initial one stops here.
        if (this.collider == null) return;
        this.idleTimer = 1.0f;
        if (this.player)
        {
            // The player moves through a non-kinematic Rigidbody and carries a NavMeshObstacle, so
            // AI agents route around it.
            this.navMeshAgent.enabled = false;
            this.navMeshObstacle.enabled = true;
            this.GetComponent<Rigidbody>().isKinematic = false;
            this.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
            this.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Continuous;
            this.inputRotate.x = this.transform.eulerAngles.y;
            GameManager.instance.personUserInterface = this;
        }
        else
        {
            // AI bodies are kinematic and moved by the NavMeshAgent. They start with 4–8 s of idle
            // (plus 32 s for apex), and alerts stay blocked until 32 s after that idle ends.
            this.navMeshAgent.enabled = true;
            this.navMeshObstacle.enabled = false;
            this.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.None;
            this.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Discrete;
            this.GetComponent<Rigidbody>().isKinematic = true;
            this.idleTimer += Random.Range(3f, 7f);
            if (this.PredatorApex)
            {
                this.idleTimer += PATROLDESTINATIONTIMER;
            }
            this.alertResistTimer = this.idleTimer + PATROLDESTINATIONTIMER;
        }
        this.StateChange();
        GameManager.instance.InventoryUpdateUI(this);
        GameManager.instance.ChangeUI(this);
    }
    /// <summary>
    /// The player branch runs input, death, trapped or free movement. The AI branch, skipped while
    /// paused, runs the state handler and the alert timers. Foot, relation and effect timers run
    /// for both, and the animation helpers run only while the animator is enabled, which PickUp
    /// switches off while the character is inside a belly.
    /// </summary>
    private void Update()
    {
        if (this.player)
        {
            this.Inputs();
            // A dead player adds to gameAutoEnd each frame until it reaches 4 s, unless still
            // inside a predator. Pressing menu or interact, or reaching the limit, calls
            // GameStatus.
            if (this.state == State.Dead)
            {
                if (!this.controlsDisable)
                {
                    Camera.main.GetComponent<AudioListener>().gameObject.GetComponent<AudioLowPassFilter>().cutoffFrequency = 15000f;
                    if (GameManager.instance.gameAutoEnd < 4f && !this.menu.pressed && !this.interact.pressed)
                    {
                        if (!this.predatorTrappedMe)
                        {
                            GameManager.instance.gameAutoEnd += Time.deltaTime;
                        }
                    }
                    else
                    {
                        GameManager.instance.GameStatus(0, false);
                    }
                }
                return;
            }
            // A trapped player can only look ±45° and struggle. Holding interact or pushing any
            // movement key starts a struggle at most every 0.6 s.
            if (this.state == State.Trapped)
            {
                this.inputRotate.x = Mathf.Clamp(this.inputRotate.x, -45f, 45f);
                bool disable = true;
                if (this.struggleTimer > 0)
                {
                    this.struggleTimer -= Time.deltaTime;
                }
                else
                {
                    if (this.interact.held || this.inputMove != Vector2.zero)
                    {
                        this.struggleTimer = 0.6f;
                        this.personData.person.StruggleCoroutine(this, -1);
                    }
                    else if (!this.controlsDisable && !this.personData.person.body.belly.Action && !this.personData.person.VibrateActive)
                    {
                        disable = false;
                    }
                }
                GameManager.instance.InformationTextUpdateUI(this, -2, disable);
                GameManager.instance.StomachUpdateUI(this, true);
                float process = this.personData.person.body.belly.process;
                // The listener's low-pass cutoff falls as digestion advances. Example: process 0.5
                // gives 15000 - 7750 = 7250 Hz, and anything past about 0.955 sits at the 201 Hz
                // floor.
                float cutoffValue = 15000 - 15500 * process;
                if (cutoffValue < 201)
                {
                    cutoffValue = 201;
                }
                Camera.main.GetComponent<AudioListener>().gameObject.GetComponent<AudioLowPassFilter>().cutoffFrequency = cutoffValue;
                Camera.main.GetComponent<AudioListener>().gameObject.GetComponent<AudioHighPassFilter>().cutoffFrequency = 200f;
            }
            else
            {
                // SpeedCheck runs first, so speed.value is current before it scales the movement.
                this.SpeedCheck();
                if (this.movementDisable)
                {
                    this.inputMove = Vector2.zero;
                    this.inputRotate.y = 0;
                    this.inputRotate.x = this.transform.eulerAngles.y;
                    this.movementDisable = false;
                }
                this.movement = this.transform.forward * this.inputMove.y + this.transform.right * this.inputMove.x;
                this.movement *= this.speed.value;
                // Yaw from input becomes the body rotation directly, and pitch goes only to the
                // head in LateUpdate.
                this.GetComponent<Rigidbody>().MoveRotation(
                    this.transform.rotation = Quaternion.Euler(0f, this.inputRotate.x, 0f)
                );
                this.inputRotate.y = Mathf.Clamp(this.inputRotate.y, -75f, 45f);
                // GroundCheck must come before the velocity write, because it projects movement
                // onto the ground plane.
                this.GroundCheck();
                if (this.grounded)
                {
                    // On the ground, velocity is replaced by the slope-projected movement, so the
                    // player keeps no sliding momentum. In the air, an extra downward acceleration
                    // of a tenth of mass times gravity is added.
                    this.GetComponent<Rigidbody>().velocity = new Vector3(
                        this.GetComponent<Rigidbody>().velocity.x,
                        0f,
                        this.GetComponent<Rigidbody>().velocity.z
                    );
                    this.GetComponent<Rigidbody>().velocity = this.movement;
                }
                else
                {
                    this.GetComponent<Rigidbody>().AddForce(new Vector3(0f,
                        ((this.GetComponent<Rigidbody>().mass * Physics.gravity.y) * 0.1f),
                        0f), ForceMode.Acceleration);
                }
                this.Crouch();
                this.Interact();
                Camera.main.GetComponent<AudioListener>().gameObject.GetComponent<AudioLowPassFilter>().cutoffFrequency = 15000f;
            }
        }
        else if (!GameManager.instance.pause)
        {
            // Dead AI characters do nothing further in this method, including the shared timers
            // below.
            if (this.state == State.Dead)
            {
                return;
            }
            // Trapped AI prey struggle on their own schedule, which depends on struggleRate.
            if (this.state == State.Trapped)
            {
                if (this.struggleTimer > 0)
                {
                    this.struggleTimer -= Time.deltaTime;
                }
                else
                {
                    if (this.body.struggleRate != 0)
                    {
                        this.personData.person.StruggleCoroutine(this);
                        float baseMin = 0.6f;
                        float outerMax = baseMin * 4;
                        outerMax -= outerMax * this.body.struggleRate;
                        this.struggleTimer = Random.Range(baseMin, baseMin + outerMax);
                    }
                }
            }
            else if (this.state == State.Chase)
            {
                this.Chase();
            }
            else if (this.state == State.Idle)
            {
                this.Idle();
            }
            else if (this.state == State.Patrol)
            {
                this.Patrol();
            }
            // While alertResistTimer runs, alertTimer is left alone. When it runs out, all three
            // alert timers return to 0, which lets Alert start a new investigation.
            if (this.alertResistTimer > 0)
            {
                this.alertResistTimer -= Time.deltaTime;
                if (this.alertResistTimer <= 0)
                {
                    this.alertResistTimer = this.alertTimer = this.alertReachTimer = 0;
                }
            }
            else if (this.alertTimer > 0)
            {
                // When an investigation times out, resistance starts, alertTimer is marked -1, a
                // non-prey target is forgotten, the path history is cleared, and the AI drops to
                // Idle.
                this.alertTimer -= Time.deltaTime;
                if (this.alertTimer <= 0)
                {
                    this.alertResistTimer = this.AlertTimerResistSet;
                    this.alertTimer = -1;
                    if (!this.personData.PreyFound)
                    {
                        this.personData.person = null;
                    }
                    this.patrolPathsDestination.Clear();
                    this.StateChange();
                }
            }
        }
        // Throttles NewEventMove to at most one footstep sound every 0.2 s.
        if (this.footTimer > 0)
        {
            this.footTimer -= Time.deltaTime;
            if (this.footTimer < 0)
            {
                this.footTimer = 0f;
            }
        }
        if (this.personData.person != null)
        {
            this.personData.relationTime += Time.deltaTime;
        }
        this.EffectCheck();
        if (this.animator.enabled)
        {
            this.Additionals();
            this.AnimationStart();
        }
    }
    private void LateUpdate()
    {
        // Runs after animation, so these rotations add to the animated head pose instead of being
        // overwritten by it.
        if (this.IsActiveInPlay)
        {
            // The player's yaw already turns the body, so only pitch goes to the head. AI heads
            // take both.
            float adjustForOtherPerson = 1f;
            if (this.player)
            {
                adjustForOtherPerson = 0f;
            }
            // Example: a yaw of 40° with two head parts turns each transform 20°.
            float headX = inputRotate.y / this.body.headPartsConnected;
            float headY = inputRotate.x / this.body.headPartsConnected;
            Transform parent = this.body.headTransform;
            for (int i = 0; i < this.body.headPartsConnected; i++)
            {
                if (i > 0)
                {
                    parent = parent.parent;
                }
                parent.eulerAngles = new Vector3(
                                  parent.eulerAngles.x + headX,
                                  parent.eulerAngles.y + (headY * adjustForOtherPerson),
                                  parent.eulerAngles.z);
            }

            this.BellyCheck();

            // Only slots 0 and 1 follow the hands. The spotted item in slot 2 stays where it is.
            for (int i = 0; i < this.inventory.Length - 1; i++)
            {
                if (this.inventory[i] != null)
                {
                    this.inventory[i].transform.position = this.body.handTransform[i].position;
                    this.inventory[i].transform.rotation = this.body.handTransform[i].rotation;
                }
            }
        }
        if (this.player)
        {
            // Inside a predator, the camera orbits its middle at 80% of its height (at least 0.4
            // units), turned by the player's yaw, and is pulled in front of any obstacle hit
            // between them.
            if (this.predatorTrappedMe)
            {
                float cameraMaxDistance = this.personData.person.HeightCurrent * 0.8f;
                if (cameraMaxDistance < 0.4f)
                {
                    cameraMaxDistance = 0.4f;
                }
                Vector3 midpointPerson = this.personData.person.MidPosition;
                GameManager.instance.sceneData.camera.transform.position = midpointPerson + (this.personData.person.transform.forward * cameraMaxDistance);
                GameManager.instance.sceneData.camera.transform.rotation = Quaternion.LookRotation(midpointPerson - GameManager.instance.sceneData.camera.transform.position);
                GameManager.instance.sceneData.camera.transform.RotateAround(midpointPerson, Vector3.up, this.inputRotate.x);
                Vector3 direction = GameManager.instance.sceneData.camera.transform.position - midpointPerson;
                if (Physics.Raycast(midpointPerson, direction, out RaycastHit hit, cameraMaxDistance, 329))
                {
                    cameraMaxDistance = (midpointPerson - hit.point).magnitude * 0.99f;
                    // The belly collider's radius is scaled by 100 here, as in PickUp's eject
                    // distance.
                    float colliderExtra = this.personData.person.colliderOther[0] != null ? this.personData.person.colliderOther[0].radius * 100 : 0;
                    // When the obstacle is closer than the predator's radius plus that extra plus
                    // 0.4, the camera moves above the head, 0.4 over the predator's top, tilted
                    // 45° down and set back by one radius.
                    if (cameraMaxDistance < this.personData.person.RadiusCurrent + (colliderExtra + 0.4f))
                    {
                        cameraMaxDistance = -this.personData.person.RadiusCurrent;
                        midpointPerson = new Vector3(
                            this.personData.person.transform.position.x,
                            this.personData.person.transform.position.y + this.personData.person.HeightCurrent + 0.4f,
                            this.personData.person.transform.position.z);
                        GameManager.instance.sceneData.camera.transform.rotation = Quaternion.Euler(45f, this.personData.person.transform.eulerAngles.y, 0);
                        GameManager.instance.sceneData.camera.transform.position = midpointPerson + (this.personData.person.transform.forward * cameraMaxDistance);
                    }
                    else
                    {
                        GameManager.instance.sceneData.camera.transform.position = hit.point - direction * 0.2f;
                    }

                }
            }
            else if (this.state == State.Dead)
            {
                // A dead player's camera sits above the bone item, up to the bone's scale in
                // units, looking straight down. An upward ray stops it at any ceiling.
                float radiusMaxDistance = 1f * this.body.bone.transform.localScale.x;
                Vector3 position = this.body.bone.transform.position,
                        destination = new Vector3(position.x, position.y + radiusMaxDistance, position.z);
                if (Physics.Raycast(position, destination - position, out RaycastHit hit, radiusMaxDistance, 73))
                {
                    destination = hit.point;
                }
                GameManager.instance.sceneData.camera.transform.position = destination;
                GameManager.instance.sceneData.camera.transform.rotation = Quaternion.LookRotation(Vector3.down);
            }
            else
            {
                GameManager.instance.sceneData.camera.transform.position = this.body.view.position;
                GameManager.instance.sceneData.camera.transform.rotation = this.body.view.rotation;
            }
        }
    }
    private void Inputs()
    {
        // Menu is read even during a forced idle, so pausing always works.
        this.menu.SetValue(Input.GetAxisRaw("Menu"));
        if (this.menu.pressed)
        {
            GameManager.instance.Pause();
        }
        // The first frame of an idle period disables controls and calls StateChange once. Controls
        // come back when idleTimer reaches zero.
        if (this.idleTimer > 0 || this.controlsDisable)
        {
            this.idleTimer -= Time.deltaTime;
            if (!this.controlsDisable)
            {
                this.controlsDisable = true;
                this.StateChange();
            }
            if (this.idleTimer <= 0f)
            {
                this.controlsDisable = false;
            }
        }
        if (!GameManager.instance.pause && !this.controlsDisable)
        {
            this.inputMove.x = Input.GetAxis("MoveX") + GameManager.joystick[0].Horizontal;
            this.inputMove.y = Input.GetAxis("MoveZ") + GameManager.joystick[0].Vertical;
            // Normalizing also turns any small stick input into full length, so analog movement is
            // either off or full.
            this.inputMove = this.inputMove.normalized; //Prevents diving movement keyboards.
            // Yaw and pitch change in degrees per second scaled by sensitivity. Mouse Y is
            // inverted so moving the mouse up looks up.
            this.inputRotate.x += (Input.GetAxis("Mouse X") + GameManager.joystick[1].Horizontal) * GameManager.sensitivityLook * Time.deltaTime;
            this.inputRotate.y += ((0 - Input.GetAxis("Mouse Y")) + GameManager.joystick[1].Vertical) * GameManager.sensitivityLook * Time.deltaTime;
            if (this.inputRotate.x > 360)
            {
                this.inputRotate.x -= 360;
            }
            else if (this.inputRotate.x < -360)
            {
                this.inputRotate.x -= -360;
            }
            // Each button merges its keyboard axis with the matching on-screen input before edge
            // detection.
            this.crouch.SetValue(Input.GetAxisRaw("Crouch") + GameManager.instance.inputActions[0]);
            this.interact.SetValue(Input.GetAxisRaw("Interact") + GameManager.instance.inputActions[2]);
            this.toggle.SetValue(Input.GetAxisRaw("Toggle"));
            this.run.SetValue(Input.GetAxisRaw("Run") + GameManager.instance.inputActions[1]);
            // Running needs forward input of at least 0.4, so backing off or strafing cancels the
            // run toggle.
            if (this.run.toggle && this.inputMove.y < 0.4f)
            {
                this.run.toggle = false;
            }
            GameManager.instance.TouchButtonExtrasUI(this, -1);
        }
    }
    /// <summary>
    /// The crouch toggle shrinks the capsule and obstacle to crouch height. A belly whose Full
    /// weight ÷ 100 reaches capacityBulgeMaxForCrouch (0.4 means weight 40) cancels the toggle.
    /// Standing back up waits until an upward sphere cast through standing height finds nothing, so
    /// the player never stands into a ceiling.
    /// </summary>
    private void Crouch()
    {
        if (this.crouch.toggle)
        {
            if (this.body.belly.transform != null && this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Full[0]) * 0.01f >= this.body.belly.capacityBulgeMaxForCrouch)
            {
                this.crouch.toggle = false;
            }
            else if (!this.crouchActive && (this.body.belly.transform == null || this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Full[0]) < 40f))
            {
                this.collider.height = this.height[1];
                this.collider.center = this.heightCenter[1];

                this.navMeshObstacle.height = this.collider.height;
                this.navMeshObstacle.center = this.collider.center;

                this.crouchActive = true;
            }
        }
        else if (this.crouchActive && !Physics.SphereCast(
            this.transform.position + (Vector3.up * this.RadiusCurrent),
                 this.RadiusCurrent,
                  Vector3.up,
                  out RaycastHit hit,
                   this.height[0] - this.RadiusCurrent,
                   9))
        {
            // Reached only when the toggle is off and the space above is clear.
            this.crouchActive = false;
            this.collider.height = this.height[0];
            this.collider.center = this.heightCenter[0];
            this.navMeshObstacle.height = this.collider.height;
            this.navMeshObstacle.center = this.collider.center;
        }
    }
    /// <summary>
    /// Every transition clears look and move input and sets the new state. A positive forceIdle
    /// disables controls for that many seconds and halts an enabled agent. A negative one
    /// re-enables controls immediately, and 0 leaves them alone. For AI it also ends an active
    /// alert when not entering Patrol, configures the NavMeshAgent for the new state, and resets
    /// its path, so each state handler sets its own destination afterwards.
    /// </summary>
    private void StateChange(State state = State.Idle, float forceIdle = 0f)
    {
        this.inputRotate.y = 0f;
        this.inputRotateLerpAI = this.inputMove = Vector2.zero;
        this.movement = Vector3.zero;
        this.state = state;
        if (forceIdle > 0)
        {
            this.controlsDisable = true;
            this.idleTimer = forceIdle;
            if (this.navMeshAgent.enabled)
            {
                this.patrolPathsDestination.Clear();
                this.navMeshAgent.isStopped = true;
                this.navMeshAgent.speed = 0;
            }
        }
        else if (forceIdle < 0)
        {
            this.controlsDisable = false;
            this.idleTimer = 0f;
        }
        // The scene is told whenever an apex predator dies.
        if (this.PredatorApex && this.state == State.Dead)
        {
            GameManager.instance.sceneData.CheckPredatorStatus();
        }
        if (this.body.belly.transform != null)
        {
            this.body.belly.rub = false;
        }
        if (this.player)
        {
            this.interact.SetFalse();
            this.run.SetFalse();
            this.toggle.SetFalse();
            // A trapped player's yaw restarts at 0, inside the ±45° range Update allows.
            if (this.state == State.Trapped)
            {
                this.inputRotate.x = 0;
            }
            GameManager.instance.ChangeUI(this);
        }
        else
        {
            this.inputRotate.x = 0;
            // Leaving for any state but Patrol turns a running investigation into its ended form:
            // -1 plus a new 2–16 s resistance.
            if (this.alertTimer >= 0.1f && state != State.Patrol)
            {
                this.alertTimer = -1;
                this.alertResistTimer = this.AlertTimerResistSet;
            }

            if (this.state == State.Idle)
            {
                this.navMeshAgent.enabled = true;
                this.navMeshAgent.isStopped = true;
                this.positionTargetLast = Vector3.zero;
            }
            else if (this.state == State.Patrol)
            {
                this.navMeshAgent.enabled = true;
                this.navMeshAgent.isStopped = false;
                // An empty path history is reseeded from the closest path, and the force timer is
                // zeroed so Patrol chooses a new path on its first frame.
                if (this.patrolPathsDestination.Count == 0)
                {
                    PatrolPath.FindClosest(this);
                    this.patrolForceScanTimer = 0;
                }
                this.idleTimer = 0f;
            }
            else if (this.state == State.Chase)
            {
                this.navMeshAgent.enabled = true;
                this.navMeshAgent.isStopped = false;
                this.patrolPathsDestination.Clear();
                this.positionTargetLast = Vector3.zero;
                this.idleTimer = 0f;
            }
            else if (this.state == State.Trapped)
            {
                this.navMeshAgent.enabled = false;
                this.patrolPathsDestination.Clear();
                this.positionTargetLast = Vector3.zero;
            }
            else if (this.state == State.Dead)
            {
                this.navMeshAgent.enabled = false;
            }
            if (this.navMeshAgent.enabled)
            {
                this.navMeshAgent.ResetPath();
            }
        }
    }
    /// <summary>
    /// Idle lasts while idleTimer is above zero without panic, or while controls are disabled.
    /// Otherwise the AI moves to Patrol. When idling freely it chases a found prey, scans sight,
    /// eats a held item when hungerTimer is under 64, rubs a gurgling belly, and glances around
    /// when no belly animation is playing.
    /// </summary>
    private void Idle()
    {
        // && binds tighter than ||, so a disabled character stays here even with idleTimer at zero
        // or while panicking.
        if (this.idleTimer > 0 && !this.panic || this.controlsDisable)
        {
            this.idleTimer -= Time.deltaTime;
            if (!this.controlsDisable && !this.inEffect)
            {
                if (this.personData.PreyFound)
                {
                    this.StateChange(State.Chase);
                    return;
                }
                this.SightCheck();
                if (this.body.belly.transform != null)
                {
                    if (this.inventory[1] != null && this.body.belly.hungerTimer < 64f)
                    {
                        this.IngestCoroutine(true);
                    }
                    else if (this.body.belly.process != -1 && this.body.belly.capacityBulgeAmount > 0.05f && this.body.belly.gurgleActive && !this.body.belly.problemCrazy)
                    {
                        // Rubbing needs a still head. Any look offset is cleared by re-entering
                        // Idle through StateChange.
                        if (this.inputRotate != Vector2.zero)
                        {
                            this.StateChange();
                        }
                        this.body.belly.rub = true;
                    }
                    else
                    {
                        this.body.belly.rub = false;
                    }
                }
                // Idle glancing waits while a belly animation (BellyAction not 0) is playing.
                if (this.animator.GetFloat(this.animator_BellyAction) == 0f)
                {
                    this.Look();
                }
            }
            else
            {
                // While controls are disabled, Idle only counts down and re-enables them once
                // idleTimer runs out.
                if (this.idleTimer <= 0)
                {
                    this.controlsDisable = false;
                    this.idleTimer = 0f;
                }
            }
        }
        else
        {
            this.controlsDisable = false;
            this.StateChange(State.Patrol);
        }
    }
    /// <summary>
    /// Branches in priority order: a found prey goes to Chase, pending idle goes to Idle,
    /// unprocessed belly contents send the AI to a fixed spot, panic runs away, an alert
    /// investigates, prey characters wander, and everyone else follows linked patrol paths.
    /// </summary>
    private void Patrol()
    {
        if (this.personData.PreyFound)
        {
            this.StateChange(State.Chase);
            return;
        }

        if (this.idleTimer > 0 || this.controlsDisable)
        {
            this.StateChange();
            return;
        }

        this.SpeedCheck();
        this.SightCheck();

        // With contents that are not yet processing, the AI walks to a fixed world position and
        // hungerTimer is held at 200. Within two radii of it, the AI picks a random stored
        // position, resets checkTimer, starts BellyGurgle mode 2, which ejects items and digested
        // characters, and idles for 5 s.
        if (this.body.belly.contains.Count > 0 && this.body.belly.process == -1f)
        {
            this.navMeshAgent.SetDestination(new Vector3(16.35f, 0.000988245f, -36.58f));
            this.positionDestination = new Vector3(16.35f, 0.000988245f, -36.58f);
            bool setOnce = false;
            this.body.belly.hungerTimer = 200f;
            this.Look();
            if (Vector3.Distance(this.transform.position, this.positionDestination) < this.RadiusCurrent * 2f && !setOnce)
            {
                this.positionDestination = GameManager.instance.sceneData.positionsStored[Random.Range(0, GameManager.instance.sceneData.positionsStored.Count)];
                this.body.belly.checkTimer = this.body.belly.CheckTimeSet();
                this.BellyGurgleCoroutine(2);
                this.idleTimer = 5;
                setOnce = true;
            }
            if (this.navMeshAgent.destination != this.positionDestination)
            {
                this.navMeshAgent.SetDestination(this.positionDestination);
            }
        }
        else if (this.panic)
        {
            // Panic flees to the destination chosen by Panic. Arriving within one radius, or the
            // 32 s panicTimer running out, ends the panic with 4 s of idle.
            if (this.navMeshAgent.destination != this.positionDestination)
            {
                this.navMeshAgent.SetDestination(this.positionDestination);
            }
            if (Vector3.Distance(this.transform.position, this.positionDestination) < this.RadiusCurrent)
            {
                this.panicTimer = 0f;
                this.panic = false;
                this.idleTimer = 4f;
            }
            if (this.panicTimer > 0f)
            {
                this.panicTimer -= Time.deltaTime;
                this.panic = true;
            }
            else
            {
                this.panic = false;
                this.idleTimer = 4f;
            }
        }
        else if (this.alertTimer > 0 && this.positionTargetLast != Vector3.zero)
        {
            // When investigating a spotted item, the target follows the item. Otherwise the reach
            // timer counts seconds spent within 4 units and resets when farther away.
            if (this.inventory[2] != null)
            {
                this.positionTargetLast = this.inventory[2].transform.position;
            }
            else if (Vector3.Distance(this.transform.position, this.positionTargetLast) < 4f)
            {
                this.alertReachTimer += Time.deltaTime;
            }
            else
            {
                this.alertReachTimer = 0f;
            }
            this.navMeshAgent.SetDestination(this.positionTargetLast);
            this.Look(1);
            // The investigation continues unless the AI is within one radius, has spent 5 s near
            // the spot, or the spotted item has stopped being interactable.
            if (!(Vector3.Distance(this.transform.position, this.positionTargetLast) < this.RadiusCurrent)
                && !(this.alertReachTimer >= 5)
                &&
                !(this.inventory[2] != null && !this.inventory[2].interactable))
            {
                return;
            }
            else
            {
                // An interactable spotted item is picked up into slot 1, and a 3 s grab cooldown
                // starts. Slot 2 is cleared either way.
                if (this.inventory[2] != null)
                {
                    if (this.inventory[2].interactable)
                    {
                        this.inventory[2].Pickup(this, 1);
                        this.inventory[1] = this.inventory[2];
                        this.StartCoroutine(this.TimerDown(1, 3));
                    }
                    this.inventory[2] = null;
                }
                // alertTimer 0.1 makes the following StateChange to Idle end the alert properly:
                // it sets -1 and a new resistance period.
                this.alertTimer = 0.1f;
                this.alertReachTimer = 0;
                this.positionTargetLast = Vector3.zero;
                this.idleTimer = 1f;
                this.StateChange();
            }
        }
        else if (this.prey)
        {
            // Prey wander between random stored positions. They pick a new one on arrival within
            // two radii, or every 90 s if they never arrive.
            this.Look();
            if (Vector3.Distance(this.transform.position, this.positionDestination) < this.RadiusCurrent * 2 || this.patrolScanTimer <= 0)
            {
                this.positionDestination = GameManager.instance.sceneData.positionsStored[Random.Range(0, GameManager.instance.sceneData.positionsStored.Count)];
                this.patrolScanTimer = 90f;
            }
            // SpeedCheck reassigns the agent speed every frame, so this 80% cut does not compound.
            this.navMeshAgent.speed *= 0.8f;
            if (this.navMeshAgent.destination != this.positionDestination)
            {
                this.navMeshAgent.SetDestination(this.positionDestination);
            }
            if (this.idleChanceTimer > 0f)
            {
                this.idleChanceTimer -= Time.deltaTime;
            }
            else
            {
                // When idleChanceTimer runs out, a coin flip may start 1–9 s of idling. The next
                // check comes after 30% of 8–32 s, that is 2.4–9.6 s.
                bool decision = Random.Range(0, 2) == 0;
                this.idleChanceTimer = this.IdleChanceTimerSet * 0.3f;
                if (decision)
                {
                    this.idleTimer = Random.Range(1, 10);
                }
            }
            if (this.patrolScanTimer > 0)
            {
                this.patrolScanTimer -= Time.deltaTime;
            }
        }
        else
        {
            // A new path is chosen when patrolScanTimer has run out, or at once when the force
            // timer has. Without a forced pick, the AI keeps waiting (checking again every 0.1 s)
            // until it is within one radius of its destination.
            if (this.patrolScanTimer <= 0 || (this.patrolForceScanTimer <= 0))
            {
                this.patrolScanTimer = 0.1f;
                if (!(Vector3.Distance(this.transform.position, this.positionDestination) < this.RadiusCurrent) && this.patrolForceScanTimer > 0)
                {
                    return;
                }
                bool side = false;
                if (this.pathOtherCount == 0)
                {
                    int r = Random.Range(0, 4);
                    // side is true only when r is 0 out of 0–3, so a fresh run of pathOther hops
                    // starts 25% of the time.
                    side = 0 >= r;
                }
                // Candidates are the current path's links that lie in unlocked rooms and are not
                // in the recent history, split by their pathOther flag.
                List<PatrolPath> roomPaths = new List<PatrolPath>();
                List<PatrolPath> otherPaths = new List<PatrolPath>();
                for (int i = 0; i < this.patrolPathsDestination[0].pathsLinked.Length; i++)
                {
                    PatrolPath path = this.patrolPathsDestination[0].pathsLinked[i];
                    if (!GameManager.instance.sceneData.roomsLocked[path.room].locked && !this.patrolPathsDestination.Contains(path))
                    {
                        if (!path.pathOther)
                        {
                            roomPaths.Add(path);
                        }
                        else
                        {
                            otherPaths.Add(path);
                        }
                    }
                }
                int range = -1;
                // During a pathOther run, the AI keeps taking other paths, spending one hop each
                // time. When no other path is available, range stays -1.
                if (this.pathOtherCount > 0)
                {
                    side = true;
                    if (otherPaths.Count > 0)
                    {
                        range = Random.Range(0, otherPaths.Count);
                    }
                    this.pathOtherCount--;
                }
                else
                {
                    if (side)
                    {
                        if (otherPaths.Count > 0)
                        {
                            range = Random.Range(0, otherPaths.Count);
                            this.pathOtherCount = this.PathOtherAmountSet;
                        }
                        else
                        {
                            side = false;
                        }
                    }
                }
                // Room paths are used when side is false. If neither list gave a choice, a random
                // path from the history is used.
                if (!side && roomPaths.Count > 0)
                {
                    range = Random.Range(0, roomPaths.Count);
                }
                PatrolPath patrolPath;
                if (range != -1)
                {
                    patrolPath = side ? otherPaths[range] : roomPaths[range];
                }
                else
                {
                    range = Random.Range(0, this.patrolPathsDestination.Count);
                    patrolPath = this.patrolPathsDestination[range];
                }
                // The chosen path goes to the front of the history through InsertCheck, and the
                // force timer restarts at 32 s.
                this.positionDestination = PatrolPath.PathPositionRandom(patrolPath);
                PatrolPath.InsertCheck(0, patrolPath, this);
                this.navMeshAgent.SetDestination(this.positionDestination);
                this.patrolForceScanTimer = PATROLDESTINATIONTIMER;
            }
            else
            {
                // Between picks, both timers count down and the agent destination is reasserted if
                // something else changed it.
                this.patrolScanTimer -= Time.deltaTime;
                this.patrolForceScanTimer -= Time.deltaTime;
                if (this.navMeshAgent.destination != this.positionDestination)
                {
                    this.navMeshAgent.SetDestination(this.positionDestination);
                }
                this.Look();
                if (this.idleChanceTimer > 0f)
                {
                    this.idleChanceTimer -= Time.deltaTime;
                }
                else
                {
                    // Path patrollers idle less often than wandering prey: a 1-in-5 chance of 1–16
                    // s at each 8–32 s check.
                    bool decision = Random.Range(0, 5) == 0;
                    this.idleChanceTimer = this.IdleChanceTimerSet;
                    if (decision)
                    {
                        this.idleTimer = Random.Range(1, 17);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Forgets the target and any alert and idles 1–3 s. Because idleTimer is now above zero, Chase
    /// or Patrol hand over to Idle on the next frame.
    /// </summary>
    void StopChase()
    {
        this.alertTimer = 0;
        this.positionTargetLast = Vector3.zero;
        this.personData.SetPerson(null);
        this.idleTimer = Random.Range(1f, 3f);
    }

    /// <summary>
    /// Chase follows the target while sight time remains and tries to grab it within GrabDistance.
    /// When sight runs out, or the target is trapped or dead, it goes to the last seen position
    /// with a 16 s alert and stops within 1 unit or when that alert expires.
    /// </summary>
    private void Chase()
    {
        if (this.idleTimer > 0 || this.controlsDisable)
        {
            this.StateChange();
            return;
        }
        // A panicking character, which happens to characters that are both predator and prey,
        // gives up the chase.
        if (!this.personData.PreyFound || this.panic)
        {
            this.StateChange(State.Patrol);
            return;
        }
        this.SpeedCheck();
        this.Look(1);
        this.SightCheck();
        // Non-apex chasers give up after 16 s of tracking the same target.
        if (!this.PredatorApex && this.personData.relationTime > 16)
        {
            this.StopChase();
            return;
        }
        Vector3 direction = this.personData.person.HeadPosition - this.HeadPosition;
        // Sight is refreshed only when the first object the ray hits is the target itself, so
        // anything nearer in the mask blocks it.
        if (Physics.Raycast(this.HeadPosition, direction, out RaycastHit hit, 100, 73))
        {
            if (hit.transform.gameObject == this.personData.person.gameObject)
            {
                this.personData.sight = this.body.sightLingerMultiplier;
            }
        }
        if (this.personData.sight > 0)
        {
            this.personData.sight -= Time.deltaTime;
            this.navMeshAgent.SetDestination(this.personData.person.transform.position);
            this.alertTimer = 0;
            // A grab is attempted only when the grab cooldown is fully zero, and IngestCoroutine
            // applies its own checks.
            if (Vector3.Distance(this.personData.person.transform.position, this.transform.position) < this.GrabDistance && this.grabTimer == 0)
            {
                this.IngestCoroutine();
            }
            else
            {
                if (this.personData.sight <= 0 || !this.personData.person.IsActiveInPlay)
                {
                    this.personData.sight = 0;
                    this.positionTargetLast = this.personData.person.transform.position;
                    this.alertTimer = 16f;
                }
            }
        }
        else if (this.positionTargetLast != Vector3.zero)
        {
            this.navMeshAgent.SetDestination(this.positionTargetLast);
            if (Vector3.Distance(this.transform.position, this.positionTargetLast) < 1f || this.alertTimer <= 0f) this.StopChase();
        }
    }

    /// <summary>
    /// Called when this AI hears personHeard. Nothing happens for the player, for inactive or busy
    /// characters, while resisting alerts, while panicking or while vibrating.
    /// </summary>
    public void Alert(Person personHeard, Transform soundLocation = null)
    {
        if (!this.player)
        {
            if (this.IsActiveInPlay)
            {
                if (!this.body.belly.Action && !this.controlsDisable && !(this.alertResistTimer > 0) && !this.panic && !this.animator.GetBool(this.animator_Vibrate))
                {
                    // Reacts to the player if apex, or if a non-apex predator with hungerTimer
                    // under 120 and nothing processing. Any hungry predator reacts to anyone.
                    if (personHeard.player && this.PredatorApex || (personHeard.player && !this.PredatorApex && this.predator && this.body.belly.hungerTimer < 120f && this.body.belly.process == -1f) || (this.predator && this.body.belly.hungry))
                    {
                        if (this.body.belly.HasSpaceForPrey(this, personHeard))
                        {
                            // An untracked prey heard within 4 units, while sightTimer is under 4,
                            // becomes the target at once. Ligeska-named non-apex characters that
                            // already hold something do so only one time in 64.
                            if (this.personData.person == null && personHeard.prey && Vector3.Distance(personHeard.transform.position, this.transform.position) <= 4f && this.sightTimer < 4)
                            {
                                if (this.personName == PersonName.Ligeska && !this.PredatorApex && this.body.belly.contains.Count > 0)
                                {
                                    if (Random.Range(0, 64) == 0)
                                    {
                                        this.personData.SetPerson(personHeard, Person.PersonOther.Relation.Prey);
                                    }
                                }
                                else
                                {
                                    this.personData.SetPerson(personHeard, Person.PersonOther.Relation.Prey);
                                }

                            }
                            else
                            {
                                // Hearing a chased target after losing sight restores a quarter of
                                // the linger time, 0.2 s with the default 0.8, without starting an
                                // investigation.
                                if (this.state == State.Chase && this.personData.person != null && this.personData.sight <= 0)
                                {
                                    this.personData.sight = this.body.sightLingerMultiplier / 4f;
                                    return;
                                }
                                // With no alert running, the AI starts a 32 s investigation in
                                // Patrol toward the sound. Later sounds from the same person only
                                // move the target. soundLocation must be non-null on this path.
                                if (this.alertTimer == 0)
                                {
                                    this.StateChange(State.Patrol);
                                    this.alertTimer = PATROLDESTINATIONTIMER;
                                    this.personData.person = personHeard;
                                    this.positionTargetLast = soundLocation.position;
                                }
                                else
                                {
                                    if (this.personData.person == personHeard)
                                    {
                                        this.positionTargetLast = soundLocation.position;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    private void SpeedCheck()
    {
        // Reads as (AI and Idle) or controls disabled or an effect timer running, because && binds
        // before ||.
        if (!this.player && this.state == State.Idle || this.controlsDisable || this.effectCallTimer > 0)
        {
            this.speed.value = 0f;
            this.navMeshAgent.speed = 0f;
            // During an effect reaction facing a tracked Ligeska character, the body turns toward
            // it at 180° per second.
            if (this.effectCallTimer > 0 && this.personData.IsPredFour)
            {
                this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, Quaternion.LookRotation(
                        this.personData.person.transform.position - this.transform.position, Vector3.up), 180 * Time.deltaTime);
            }
        }

        else
        {
            this.speed.value = this.speed.@base;
            float multiplier = 1f;
            float turnTemp = 0f;
            if (!this.player)
            {
                // AI runs when a predator chases, when panicking, or while any alert is active,
                // and gets 8 extra turn acceleration.
                if ((this.state == State.Chase && !this.prey) || (this.state == State.Chase && this.predator) || this.panic || (GameManager.hard && (this.alertTimer > 0)) || this.alertTimer > 0)
                {
                    this.run.toggle = true;
                    this.inputMove.y = 2;
                    multiplier = this.speed.runMultiplier;
                    turnTemp = 8f;
                }
                else if (this.state == State.Patrol)
                {
                    this.inputMove.y = 1f;
                    this.run.toggle = false;
                }
                else if (this.state == State.Chase && this.prey)
                {
                    // A chasing character that is both prey and predator already matched the run
                    // branch, so only pure prey walk here at 1.2×.
                    this.inputMove.y = 1f;
                    this.run.toggle = false;
                    multiplier = 1.2f;
                }
                else
                {
                    this.inputMove.y = 0f;
                    this.run.toggle = false;
                }
            }
            else
            {
                if (this.crouchActive)
                {
                    multiplier = this.speed.crouchMultiplier;
                }
                else
                {
                    if (this.run.toggle && this.inputMove.y >= 0.4f)
                    {
                        multiplier = this.speed.runMultiplier;
                    }
                }
                // Backward input of -0.4 or less costs a further 20% on top of the crouch or walk
                // multiplier.
                if (this.inputMove.y <= -0.4f)
                {
                    multiplier *= 0.8f;
                }
            }
            this.speed.value *= multiplier;
            if (this.body.belly.transform)
            {
                // Example: Full weight 50 × 0.01 × 0.8 loss gives 0.4. With energyGain 0.1 and no
                // hunger, the result is -0.3: the animator multiplier becomes 0.85, and a 5.4 run
                // loses 0.3 × 5.4 = 1.62, giving 3.78.
                float bulgeAmount = this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Full[0]) * 0.01f * this.body.belly.speedFullLoss;
                float hungerAdd = 0;
                // Hunger slows prey by 0.16 and speeds predators by 0.16, because hungerAdd is
                // subtracted.
                if (this.body.belly.hungry)
                {
                    if (this.prey)
                    {
                        hungerAdd = 0.16f;
                    }
                    else if (this.predator)
                    {
                        hungerAdd = -0.16f;
                    }
                }
                float multiplierTemp = this.body.belly.energyGain - (bulgeAmount + hungerAdd);
                this.animator.SetFloat(this.animator_SpeedMultiplier, Mathf.Clamp((multiplierTemp * 0.5f) + 1, 0.75f, 1.5f));

                multiplierTemp = Mathf.Clamp(multiplierTemp, -0.8f, 0.8f) * this.speed.value;
                this.speed.value += multiplierTemp;
            }

            if (this.speed.value < 1f) this.speed.value = 1f;
            this.navMeshAgent.speed = this.speed.value;
            this.navMeshAgent.acceleration = this.speed.value;
            // Acceleration is speed × (1 + turnMultiplier + turnTemp) and angular speed is
            // acceleration × 90. Example: 3.78 × (1 + 1 + 8) = 37.8 acceleration and 3402 °/s.
            this.navMeshAgent.acceleration += this.navMeshAgent.acceleration * (this.speed.turnMultiplier + turnTemp);
            this.navMeshAgent.angularSpeed = this.navMeshAgent.acceleration * 90f;
        }
        // Digestion's energy bonus drops by 0.04 every 32–44.8 s until it reaches 0, whichever
        // branch ran above.
        if (this.body.belly.energyGain > 0f)
        {
            if (this.body.belly.energyTimer > 0f)
            {
                this.body.belly.energyTimer -= Time.deltaTime;
            }
            else
            {
                float baseTime = PATROLDESTINATIONTIMER;
                float baseTimeSmall = baseTime * 0.4f;
                this.body.belly.energyTimer = Random.Range(baseTime, baseTime + baseTimeSmall);
                this.body.belly.energyGain -= 0.04f;
                if (this.body.belly.energyGain < 0f)
                {
                    this.body.belly.energyGain = 0f;
                }
            }
        }
    }
    private void GroundCheck()
    {
        // A slightly thinner sphere is cast down from mid-height over 0.51 × height minus the
        // radius. Example: with height 1.8 and radius 0.3, the sphere's bottom ends 0.015 below
        // the feet, so only ground right under the capsule counts.
        float radius = this.RadiusCurrent * 0.99f;
        this.grounded = Physics.SphereCast(
            this.MidPosition,
            radius,
            Vector3.down,
            out RaycastHit hit,
            (this.HeightCurrent * 0.51f) - this.RadiusCurrent,
            137
            );
        if (this.grounded)
        {
            this.groundPlane = hit.normal;
            // Projecting onto the hit normal keeps grounded movement along slopes instead of into
            // them.
            this.movement = Vector3.ProjectOnPlane(this.movement, this.groundPlane);
        }
        else
        {
            this.groundPlane = Vector3.up;
        }
    }
    /// <summary>
    /// The timer counts only while AnimationStart calls it (idle, controls enabled, no belly
    /// action) and is not reset in between. Each 16 s accumulated this way fires IdleWait once.
    /// </summary>
    private void IdleLongCheck()
    {
        this.idlePoseTimer -= Time.deltaTime;
        if (this.idlePoseTimer <= 0f)
        {
            this.idlePoseTimer = 16f;
            this.animator.SetTrigger(this.animator_IdleWait);
        }
    }
    /// <summary>
    /// Skipped during belly actions, while disabled, while panicking, while vibrating or during an
    /// effect. sightTimer spaces the scans. Hunting predators scan registered prey. Others look for
    /// food or runners and, as Influencer targets, point the player out.
    /// </summary>
    private void SightCheck()
    {
        if (this.body.belly.Action || this.controlsDisable || this.panic || this.animator.GetBool(this.animator_Vibrate) || this.inEffect) return;
        //Person
        if (this.sightTimer > 0f)
        {
            this.sightTimer -= Time.deltaTime;
        }
        else
        {
            // Apex predators always hunt. Other predators hunt only when hungerTimer is under 120.
            if (this.PredatorApex || !this.PredatorApex && this.predator && this.body.belly.hungerTimer < 120f)
            {
                //Find Targets
                List<Person> peopleSees = new List<Person>();
                float scanDelay = 2.4f;
                for (int i = 0; i < GameManager.instance.sceneData.preys.Count; i++)
                {
                    Person person = GameManager.instance.sceneData.preys[i];
                    // Non-player prey are considered only when this predator is hungry or hard
                    // mode is on, so otherwise only the player is hunted.
                    if (person.gameObject == this.gameObject || !person.IsActiveInPlay)
                        continue;
                    if (!person.player &&
                        !this.body.belly.hungry &&
                        !GameManager.hard)
                        continue;
                    Vector3 direction = person.HeadPosition - this.HeadPosition;
                    float distance = direction.magnitude;
                    // Targets beyond 96 units are ignored. Any candidate within 32 units shortens
                    // the next scan from 2.4 s to 0.8 s.
                    if (distance > 96)
                        continue;

                    if (distance < PATROLDESTINATIONTIMER)
                    {
                        scanDelay = 0.8f;
                    }
                    if (Physics.Raycast(this.HeadPosition, direction, distance, 9))
                    {
                        continue;
                    }

                    // The current prey is kept even outside the 75° cone, so a target that circles
                    // behind is not lost by angle.
                    if (Vector3.Angle(this.body.headTransform.forward, direction) > SIGHTANGLE && !(this.personData.PreyFound && this.personData.person.gameObject == person.gameObject))
                    {
                        continue;
                    }
                    if (!this.body.belly.HasSpaceForPrey(this, person))
                    {
                        continue;
                    }
                    if (this.personName == PersonName.Ligeska && !this.PredatorApex && this.body.belly.contains.Count > 0)
                    {
                        if (Random.Range(0, 16) == 0)
                        {
                            peopleSees.Add(person);
                        }
                    }
                    else
                    {
                        peopleSees.Add(person);
                    }
                }

                //Preys only
                if (peopleSees.Count > 1)
                {
                    // Moves any closer candidate to the front, so index 0 ends as the nearest.
                    // Example: distances 10, 5, 7 become 5, 10, 7, and 7 loses to 5.
                    Vector3 direction = peopleSees[0].HeadPosition - this.HeadPosition;
                    float distanceLowest = direction.magnitude;
                    for (int i = 1; i < peopleSees.Count; i++)
                    {
                        direction = peopleSees[i].HeadPosition - this.HeadPosition;
                        float distance = direction.magnitude;
                        if (distance < distanceLowest)
                        {
                            distanceLowest = distance;
                            Person p = peopleSees[i];
                            peopleSees.RemoveAt(i);
                            peopleSees.Insert(0, p);
                        }
                    }
                }

                if (peopleSees.Count > 0)
                {
                    // Only a new target, or a changed relation, resets the alert and triggers the
                    // reactions, so repeated scans of the same prey do nothing.
                    if (this.personData.person != peopleSees[0] || this.personData.relation != Person.PersonOther.Relation.Prey)
                    {
                        this.personData.SetPerson(peopleSees[0], Person.PersonOther.Relation.Prey);
                        this.alertTimer = 0f;
                        this.positionTargetLast = Vector3.zero;
                        // Non-player, non-panicking, non-predator prey start Effect 88, which
                        // keeps them fleeing for as long as anyone tracks them.
                        if (!this.personData.person.player && !this.personData.person.panic && !this.personData.person.predator)
                        {
                            this.personData.person.EffectCoroutine(88, this);
                        }
                        if (this.state != State.Chase)
                        {
                            //effect
                            this.EffectCoroutine(0);
                        }
                    }
                }
                this.sightTimer = scanDelay;
            }
            else
            {
                if (this.state == State.Chase || this.alertTimer != 0)
                    return;
                // Non-hunters do not scan while chasing or investigating, and scan every 2.8–3.6 s
                // otherwise.
                float scanDelay = Random.Range(2.8f, 3.6f);

                // Characters that are both predator and prey, with hungerTimer under 56 and
                // nothing processing, look for food and sometimes for prey.
                if (this.predator && this.prey && this.body.belly.hungerTimer < 56 && this.body.belly.process == -1f)
                {
                    int colliderArrayLength = 8;
                    Item itemToEat = null;
                    Person prey = null;
                    bool lookForRunner = false;

                    // At zero hunger, one scan in eight also looks for prey, and the buffer grows
                    // from 8 to 12 colliders.
                    if (this.body.belly.hungerTimer <= 0 && Random.Range(0, 8) == 0)
                    {
                        lookForRunner = true;
                        colliderArrayLength += 4;
                    }

                    Collider[] collidersAround = new Collider[colliderArrayLength];
                    // OverlapSphereNonAlloc fills at most the array's length, so only the first 8
                    // or 12 colliders within 16 units are examined.
                    int collidersCount = Physics.OverlapSphereNonAlloc(this.transform.position, 16f, collidersAround, 192);

                    for (int i = 0; i < collidersCount; i++)
                    {
                        if (collidersAround[i].gameObject == this.gameObject) continue;
                        Vector3 direction = collidersAround[i].transform.position - this.HeadPosition;
                        float distance = direction.magnitude;

                        if (Vector3.Angle(this.body.headTransform.forward, direction) > SIGHTANGLE)
                        {
                            continue;
                        }

                        // The object examined is the first one the ray hits in the mask, which may
                        // be nearer than the overlapped collider.
                        if (!Physics.Raycast(this.HeadPosition, direction, out RaycastHit hit, distance, 201))
                        {
                            continue;
                        }

                        if (itemToEat == null && hit.transform.CompareTag("Item"))
                        {
                            itemToEat = hit.transform.GetComponent<Item>();
                            if (itemToEat.itemtype != Item.ItemType.Food || !itemToEat.interactable || !this.body.belly.HasSpaceForItem(itemToEat))
                            {
                                itemToEat = null;
                            }
                        }
                        else if (lookForRunner && prey == null && hit.transform.CompareTag("Prey"))
                        {
                            // A prey that is active and fits becomes the target at once, and the
                            // next scan waits 16 s.
                            prey = hit.transform.GetComponent<Person>();
                            if (prey.IsActiveInPlay && this.body.belly.HasSpaceForPrey(this, prey))
                            {
                                this.personData.SetPerson(prey, Person.PersonOther.Relation.Prey);
                                this.sightTimer = 16f;
                                return;
                            }
                            else
                            {
                                prey = null;
                            }
                        }
                    }
                    // Spotted food goes into slot 2 with a 16 s alert, and Patrol's alert branch
                    // walks to it and picks it up.
                    if (itemToEat != null)
                    {
                        this.inventory[2] = itemToEat;
                        this.positionTargetLast = itemToEat.transform.position;
                        this.alertTimer = 16f;
                    }
                }

                if (this.personData.person != null && this.personData.relation == Person.PersonOther.Relation.Influencer)
                {
                    // An Influencer relation expires after 240 s. Until then this character looks
                    // for a visible player that the influencer has room for.
                    if (this.personData.relationTime >= 240)
                    {
                        this.personData.SetPerson(null);
                    }
                    else
                    {
                        Person other = null;
                        for (int i = 0; i < GameManager.instance.sceneData.preys.Count; i++)
                        {
                            Person person = GameManager.instance.sceneData.preys[i];
                            if (person.player && person.gameObject != this.gameObject && person.IsActiveInPlay)
                            {
                                if (!this.personData.person.body.belly.HasSpaceForPrey(this.personData.person, person))
                                {
                                    continue;
                                }
                                Vector3 direction = person.HeadPosition - this.HeadPosition;
                                float distance = direction.magnitude;
                                if (!Physics.Raycast(this.HeadPosition, direction, distance, 9) && Vector3.Angle(this.body.headTransform.forward, direction) <= SIGHTANGLE)
                                {
                                    other = person;
                                    break;
                                }
                            }
                        }
                        // It alerts the influencer to that player and points at them, using Effect
                        // -4 and the point sound.
                        if (other != null)
                        {
                            this.personData.person.Alert(other, other.transform);
                            this.EffectCoroutine(-4, other);
                            GameManager.AudioManager(this.audios.point[0], this.audioSource[0], 1f, 8f, this, 1f, 0f);
                        }
                    }
                }

                this.sightTimer = scanDelay;
            }
        }
    }
    /// <summary>
    /// Type 0 is idle glancing at slow speed. Type 1 aims at the target's view point, or the last
    /// target position, at five times the speed. Both finish by lerping inputRotate toward
    /// inputRotateLerpAI.
    /// </summary>
    private void Look(byte type = 0)
    {
        float speed = 2;
        switch (type)
        {
            case 0:
                // While lookTimer is positive, a new random target (yaw −75 to 75°, pitch 0 to
                // 30°) is chosen whenever the head has nearly caught up with the old one.
                if (this.lookTimer > 0)
                {
                    this.lookTimer -= Time.deltaTime;
                    if (Mathf.Abs(Mathf.Abs(this.inputRotate.x - this.inputRotateLerpAI.x) - Mathf.Abs(this.inputRotate.y - this.inputRotateLerpAI.y)) < 4f)
                    {
                        this.inputRotateLerpAI.x = Random.Range(-75, 76);
                        this.inputRotateLerpAI.y = Random.Range(0, 31);
                    }
                }
                else if (this.lookTimer < -3)
                {
                    // A lookTimer below -3 counts up while the head faces forward. Example: -6
                    // gives 3 s of forward gaze before a new period starts.
                    this.lookTimer += Time.deltaTime;
                    this.inputRotateLerpAI = Vector2.zero;
                }
                else
                {
                    // A new period lasts 3–15 s. One time in three it becomes a rest of -1.8 to
                    // -9, which rests only when it lands below -3.
                    this.lookTimer = Random.Range(3f, 15f);
                    if (Random.Range(0, 3) <= 0)
                    {
                        this.lookTimer *= -0.6f;
                    }
                }
                break;
            case 1:
                Vector3 viewFocus = this.positionTargetLast;
                if (this.personData.person != null && this.personData.sight > 0)
                {
                    viewFocus = this.personData.person.body.view.position;
                }
                else if (this.positionTargetLast == Vector3.zero)
                {
                    return;
                }
                speed = 10;

                Vector2 inputTemp = Vector2.zero;
                Vector3 horizontal = new(viewFocus.x - this.body.view.position.x, 0, viewFocus.z - this.body.view.position.z),
                    vertical = horizontal.magnitude * this.body.view.forward + (viewFocus.y - this.body.view.position.y) * Vector3.up;

                // Yaw is measured from body forward on the horizontal plane, and pitch from view
                // forward around the view's right axis.
                inputTemp.x = Vector3.SignedAngle(this.transform.forward, horizontal, Vector3.up);
                inputTemp.y = Vector3.SignedAngle(this.body.view.forward, vertical, this.body.view.right);
                // Angles beyond 135° yaw or 75° pitch become 0, so a target behind the character
                // makes it look straight ahead rather than strain.
                ZeroIfBeyond(ref inputTemp.x, 135);
                ZeroIfBeyond(ref inputTemp.y, SIGHTANGLE);
                this.inputRotateLerpAI = inputTemp;
                if (this.personData.person == null && this.positionTargetLast == Vector3.zero)
                {
                    this.inputRotateLerpAI = Vector2.zero;
                }
                break;
            default:
                break;
        }
        // The factor is deltaTime × speed. Example: at 60 fps, speed 2 closes about 3.3% of the
        // gap each frame.
        this.inputRotate = Vector2.Lerp(this.inputRotate, this.inputRotateLerpAI, Time.deltaTime * speed);
    }
    /// <summary>
    /// Handles player interaction. It finds the item or person in view, then picks up items, opens
    /// doors, takes items from AI, eats, drops, eats held food or rubs, depending on
    /// inventorySelection. The toggle cycles the selection. Any action starts a 0.2 s cooldown.
    /// </summary>
    private void Interact()
    {
        if (GameManager.textPointer != 0)
        {
            GameManager.instance.InformationTextUpdateUI(this, 0, false);
        }
        bool setOnce = false;
        if (this.interactTimer <= 0)
        {
            // While controls are disabled, only an ongoing rub keeps the targeting running.
            if (!this.controlsDisable || this.body.belly.rub)
            {
                float radius = 1f;
                // Items are sought first with a 1-unit sphere cast starting just behind the eye,
                // then with a thin ray on another mask. A confirming ray toward the hit point must
                // reach the same object, so items behind walls are skipped.
                bool holdingSomethingInRange = Physics.SphereCast(
                   this.body.view.position + (-this.body.view.forward * (radius * 1.01f)), radius, this.body.view.forward,
                   out RaycastHit holdingSomethingHit, this.GrabDistance, 128);
                if (!holdingSomethingInRange)
                {
                    holdingSomethingInRange = Physics.Raycast(this.body.view.position, this.body.view.forward, out holdingSomethingHit, this.GrabDistance, 8);
                }
                if (holdingSomethingInRange)
                {
                    Vector3 directToItem = holdingSomethingHit.point - this.body.view.position;
                    if (Physics.Raycast(this.body.view.position, directToItem, out RaycastHit holdingSomethingHit2, directToItem.magnitude * 1.01f, 393))
                    {
                        holdingSomethingInRange = holdingSomethingHit.transform.gameObject == holdingSomethingHit2.transform.gameObject;
                        if (holdingSomethingInRange)
                        {
                            if (this.itemInRange == null || this.itemInRange.gameObject != holdingSomethingHit.transform.gameObject)
                            {
                                this.itemInRange = holdingSomethingHit.transform.GetComponent<Item>();
                            }
                        }
                    }
                }
                if (!holdingSomethingInRange)
                {
                    if (this.itemInRange != null)
                    {
                        this.itemInRange = null;
                    }
                    // With no item in view, a ray picks a Person within reach, and looking away
                    // clears the target.
                    if (Physics.Raycast(this.body.view.position, this.body.view.forward, out RaycastHit hit, this.GrabDistance, 329))
                    {
                        if (this.personData.person == null || this.personData.person.gameObject != hit.transform.gameObject)
                        {
                            this.personData.person = hit.transform.GetComponent<Person>();
                        }
                    }
                    else
                    {
                        if (this.personData.person != null)
                        {
                            this.personData.person = null;
                        }
                    }
                }
                if (this.itemInRange && this.itemInRange.interactable)
                {
                    GameManager.instance.InformationTextUpdateUI(this, 1, false);
                    if (this.interact.pressed)
                    {
                        if (this.itemInRange.CompareTag("Item"))
                        {
                            // Keys go to slot 0 and everything else to slot 1, and whatever
                            // already sits in that slot is dropped first.
                            int dropInventory = this.itemInRange.itemtype == Item.ItemType.Key ? 0 : 1;
                            if (this.inventory[dropInventory] != null)
                            {
                                this.inventory[dropInventory].Pickup(this, -1);
                            }
                            setOnce = true;
                            this.itemInRange.Pickup(this, 1);
                        }
                        else if (this.itemInRange.CompareTag("Door"))
                        {
                            bool key = false;
                            // A door counts as unlocked when the selected slot holds an item with
                            // the door's itemIndex.
                            if (this.inventory[this.inventorySelection] != null && this.itemInRange.itemIndex == this.inventory[this.inventorySelection].itemIndex)
                            {
                                key = true;
                            }
                            setOnce = true;
                            this.itemInRange.OpenDoorCoroutine(this.inventory[this.inventorySelection], false, this, key);
                        }
                    }
                }
                else
                {
                    if (this.personData.person)
                    {
                        if (this.interact.pressed)
                        {
                            switch (this.inventorySelection)
                            {
                                case 0:
                                    if (!this.personData.person.player && this.personData.person.inventory[this.inventorySelection] != null)
                                    {
                                        setOnce = true;
                                        this.personData.person.inventory[this.inventorySelection].Pickup(this, 1);
                                    }
                                    break;
                                case 1:
                                    if (!this.personData.person.player && this.personData.person.inventory[this.inventorySelection] != null)
                                    {
                                        setOnce = true;
                                        this.personData.person.inventory[this.inventorySelection].Pickup(this, 1);
                                    }
                                    break;
                                case 2:
                                    // Slot 2 eats the target only for a predator that nobody is
                                    // tracking as prey, that CanEat, and that has room.
                                    if (this.predator)
                                    {
                                        if (!this.personData.IsSpotted)
                                        {
                                            if (this.body.belly.CanEat && this.body.belly.HasSpaceForPrey(this, this.personData.person) && this.predator)
                                            {
                                                setOnce = true;
                                                this.IngestCoroutine();
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    else if (!this.personData.IsSpotted)
                    {
                        // With nothing in view, interact drops the selected item. The eat and rub
                        // options below are offered only to predators with a belly, since only
                        // they can select slot 2.
                        if (this.interact.pressed && this.inventorySelection != 2)
                        {
                            if (this.inventory[this.inventorySelection] != null)
                            {
                                setOnce = true;
                                this.inventory[this.inventorySelection].Pickup(this, -1);
                            }
                        }
                        else if (this.body.belly.transform != null)
                        {
                            if (this.inventorySelection == 2)
                            {
                                // Slot 1 is checked before slot 0, so a held item wins over a
                                // key-slot item. It returns the first food that fits, or -1.
                                int hasFood()
                                {
                                    int slot = -1;
                                    for (int i = 1; i > -1; i--)
                                    {
                                        if (this.inventory[i] != null && this.inventory[i].itemtype == Item.ItemType.Food && this.body.belly.HasSpaceForItem(this.inventory[i]))
                                        {
                                            slot = i;
                                            break;
                                        }
                                    }
                                    return slot;
                                }
                                // Eating from hand requires fewer than two objects in the belly
                                // and hungerTimer under 480.
                                if (hasFood() != -1 && this.body.belly.contains.Count < 2 && this.body.belly.hungerTimer < 480f)
                                {
                                    GameManager.instance.InformationTextUpdateUI(this, 2, false);
                                    if (this.interact.pressed)
                                    {
                                        // Food in slot 0 is moved to slot 1, because Ingest
                                        // swallows only slot 1.
                                        if (hasFood() == 0)
                                        {
                                            this.inventory[1] = this.inventory[0];
                                            this.inventory[0] = null;
                                        }
                                        setOnce = true;
                                        this.IngestCoroutine(true);
                                    }
                                }
                                else if (this.interact.held)
                                {
                                    // Holding interact while digesting, with no problemCrazy and
                                    // no belly action, drops the items and rubs. movementDisable
                                    // freezes input for that frame.
                                    if (this.body.belly.process != -1f && !this.body.belly.problemCrazy && !this.body.belly.Action)
                                    {
                                        GameManager.instance.InformationTextUpdateUI(this, 3, false);
                                        if (this.interact.held)
                                        {
                                            this.DropItems();
                                            this.body.belly.rub = true;
                                            this.movementDisable = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        if (this.toggle.pressed && !this.body.belly.rub)
        {
            this.inventorySelection++;
            // Reads as (non-predator and selection ≥ 2) or selection ≥ 3, so non-predators cycle
            // 0–1 and predators 0–2. The Tulpy name skips slot 1.
            if (!this.predator && this.inventorySelection >= this.inventory.Length - 1 || this.inventorySelection >= this.inventory.Length)
            {
                this.inventorySelection = 0;
            }
            else
            {
                if (this.personName == PersonName.Tulpy)
                {
                    if (this.inventorySelection == 1)
                    {
                        this.inventorySelection++;
                    }
                }
            }
            GameManager.instance.InventoryUpdateUI(this);
        }
        if (setOnce)
        {
            // A zero or negative timer makes TimerDown mode 3 use its 0.2 s default.
            this.StartCoroutine(this.TimerDown(3, -1));
        }
    }
    /// <summary>
    /// Ignored while disabled or during a belly action. Otherwise it sets 32 s of panic toward the
    /// position sceneData.PositionStoreFurthest returns for that predator, and Patrol's panic
    /// branch carries it out.
    /// </summary>
    private void Panic(Person predator)
    {
        if(!this.controlsDisable && !this.body.belly.Action)
        {
            this.panicTimer = PATROLDESTINATIONTIMER;
            this.panic = true;
            this.positionDestination = GameManager.instance.sceneData.PositionStoreFurthest(predator);
        }
    }
    /// <summary>
    /// Runs each LateUpdate for characters with a belly. It pins contents in place, and while
    /// processing it counts digestTimer down, plays gurgles and drains gurgleTimer. An empty
    /// gurgleTimer starts BellyGurgle mode 1, and an empty digestTimer starts mode 0, which leads
    /// to Digestion. Hunger is handled afterwards.
    /// </summary>
    private void BellyCheck()
    {
        if (this.body.belly.transform == null) return;

        for (int i = 0; i < this.body.belly.contains.Count; i++)
        {
            this.body.belly.contains[i].transform.position = this.body.belly.digestEffect.transform.position;
        }
        GameManager.instance.StomachUpdateUI(this, false);
        // Timers pause during any belly action and while this character is itself trapped.
        if (this.body.belly.Action || this.state == State.Trapped) return;
        if (this.body.belly.process != -1f)
        {
            if (this.body.belly.digestTimer > 0)
            {
                this.body.belly.digestTimer -= Time.deltaTime;
                // Gurgle sounds and gurgle drain stop in the last second before digestion.
                if (this.body.belly.digestTimer > 1f)
                {
                    this.body.belly.soundTimer -= Time.deltaTime;
                    if (this.body.belly.soundTimer <= 0)
                    {
                        this.body.belly.soundTimer = this.body.belly.SoundGurgleTimeSet;
                        AudioClip clip = this.audios.bellyGurgles[Random.Range(0, this.audios.bellyGurgles.Length)];
                        GameManager.AudioManager(clip, this.audioSource[2], 0.1f, 8f * this.SoundPredatorMultiplier, this, 1f, 0f);
                    }
                    // The gurgle drain rate starts at 0.4. Problems add to it, progress lowers it,
                    // struggle pressure adds 0.4, 0.8 or 1.6, and rubbing cuts it by 20%.
                    if (this.body.belly.gurgleTimer > 0)
                    {
                        //Time Check
                        float decrease = 0.4f;
                        // problemCrazy below 80% remaining, or ongoing vibration, adds fill × 8
                        // clamped to 2–4 (a fill of 0.3 gives 2.4) and keeps Vibrate on.
                        if ((this.body.belly.problemCrazy && (this.body.belly.digestTimer / this.body.belly.digestTimerMax) < 0.8f) || (this.animator.GetBool(this.animator_Vibrate)))
                        {
                            float vibrateDecrease = ((float)this.body.belly.capacityCurrent / this.body.belly.capacity) * 8;
                            if (vibrateDecrease < 2)
                            {
                                vibrateDecrease = 2;
                            }
                            else if (vibrateDecrease > 4)
                            {
                                vibrateDecrease = 4;
                            }
                            decrease += vibrateDecrease;
                            this.animator.SetBool(this.animator_Vibrate, true);
                        }

                        if (this.body.belly.problemGreen && (this.body.belly.digestTimer / this.body.belly.digestTimerMax) < 0.8f)
                        {
                            decrease += 1f;
                        }

                        //Weight check
                        decrease += 2f - (8 * this.body.belly.process);

                        // Together with the 2 - 8 × process term, progress past half pulls the
                        // rate well below zero. Example: process 0.6 gives 0.4 - 2.8 - 4 = -6.4,
                        // so gurgleTimer grows and late gurgles are pushed back.
                        if (this.body.belly.process > 0.5f)
                        {
                            decrease -= 4;
                        }

                        // gurgleActiveTimer grows while struggles are active, by 1 + 0.4 × problem
                        // up to 2.2 times real time, and shrinks otherwise. Rubbing drains an
                        // extra 0.4 per second.
                        if (this.body.belly.gurgleActiveTimer > 0 && !this.animator.GetBool(this.animator_Vibrate))
                        {
                            this.body.belly.gurgleActive = true;
                            if (this.body.belly.rub)
                            {
                                this.body.belly.gurgleActiveTimer -= Time.deltaTime * 0.4f;
                            }
                            if (this.body.belly.struggleActiveCount > 0)
                            {
                                float struggleMultiplier = 1f;
                                if (this.body.belly.problem > 0)
                                {
                                    struggleMultiplier += this.body.belly.problem * 0.4f;
                                    if (struggleMultiplier > 2.2f)
                                    {
                                        struggleMultiplier = 2.2f;
                                    }
                                }
                                this.body.belly.gurgleActiveTimer += Time.deltaTime * struggleMultiplier;
                            }
                            else
                            {
                                this.body.belly.gurgleActiveTimer -= Time.deltaTime;
                                if (this.body.belly.gurgleActiveTimer < 0)
                                {
                                    this.body.belly.gurgleActiveTimer = 0;
                                }
                            }
                            // The timer is capped at 64. Above 48 it adds 1.6 to the rate, and
                            // above 20 or 8 it adds 0.8 or 0.4.
                            if (this.body.belly.gurgleActiveTimer > 48f)
                            {
                                decrease += 1.6f;
                                if (this.body.belly.gurgleActiveTimer > 64f)
                                {
                                    this.body.belly.gurgleActiveTimer = 64f;
                                }
                            }
                            if (this.body.belly.gurgleActiveTimer > 20)
                            {
                                decrease += 0.8f;
                            }
                            else if (this.body.belly.gurgleActiveTimer > 8)
                            {
                                decrease += 0.4f;
                            }
                        }
                        else
                        {
                            this.body.belly.gurgleActive = false;
                        }

                        if (this.body.belly.rub)
                        {
                            decrease *= 0.8f;
                        }
                        this.body.belly.gurgleTimer -= Time.deltaTime * decrease;
                    }
                    else
                    {
                        // A drained gurgleTimer starts a new 12.8–115.2 period and a gurgle that
                        // may regurgitate.
                        this.body.belly.gurgleTimer = this.body.belly.GurgleTimeSet();
                        this.BellyGurgleCoroutine(1);
                    }
                }
            }
            else
            {
                this.BellyGurgleCoroutine(0);
            }
            // Refreshes process from the timers every frame while processing.
            this.body.belly.Process(0, true);

            // Digestion ambience grows louder and reaches farther as process rises.
            if (!this.audioSource[2].isPlaying)
            {
                GameManager.AudioManager(this.audios.bellyProcesses[Random.Range(0, this.audios.bellyProcesses.Length)],
                    this.audioSource[2], this.body.belly.process * 0.04f, this.body.belly.process * 12f, this, 1f, 0f);
            }
        }
        else if (this.body.belly.contains.Count > 0 && this.body.belly.checkTimer > 0)
        {
            this.body.belly.checkTimer -= Time.deltaTime;
        }
        // Example: hungerTimer 100 gives 20 / 10000 = 0.002, clamped up to 0.05. Near zero hunger
        // the value rises to the 0.3 cap.
        float hungerScaled = this.body.belly.hungerTimer * 100;
        float hungerVolume = 20f / hungerScaled;
        hungerVolume = Mathf.Clamp(hungerVolume, 0.05f, 0.3f);
        // A one-time warning as hungerTimer passes through the second between 145 and 144, played
        // only if the belly source is silent.
        if (!this.PredatorApex && this.body.belly.hungerTimer <= 145 && this.body.belly.hungerTimer > 144 && !this.body.belly.hungry && !this.audioSource[2].isPlaying && !GameManager.instance.pause)
        {
            GameManager.AudioManager(this.audios.bellyHungers[Random.Range(0, this.audios.bellyHungers.Length)],
                            this.audioSource[2], 0.01f, 24f * this.SoundPredatorMultiplier, this, 0.8f, 0f);
        }
        // Below 40 s for apex characters, or 140 s for others, a random growl plays with a
        // 1-in-3200 chance each frame, about once every 53 s at 60 fps.
        if ((this.PredatorApex && this.body.belly.hungerTimer < 40f) || (!this.PredatorApex && this.body.belly.hungerTimer < 140f))
        {
            if (!this.body.belly.hungry && !this.audioSource[2].isPlaying && !GameManager.instance.pause && this.body.belly.process == -1 && Random.Range(0, 3200) == 0)
            {
                GameManager.AudioManager(this.audios.bellyHungers[Random.Range(0, this.audios.bellyHungers.Length)],
                    this.audioSource[2], hungerVolume, 16f * this.SoundPredatorMultiplier, this, 1f, 0f);
            }
        }
        // Hunger drains only while nothing is processing. Returning here means the hungry growls
        // below start only when it reaches zero.
        if (this.body.belly.hungerTimer > 0)
        {
            if (this.body.belly.process == -1f)
            {
                this.body.belly.hungerTimer -= Time.deltaTime;
                this.body.belly.hungry = false;
            }
            return;
        }
        else
        {
            if (!this.body.belly.hungry)
            {
                this.body.belly.hungerTimer = 0;
                this.body.belly.hungerNoiseTimer = 0;
                this.body.belly.hungry = true;
            }
        }
        // Once hungry, growls repeat every 3.2–28.8 s until Ingest resets hunger.
        if (this.body.belly.hungerNoiseTimer > 0)
        {
            this.body.belly.hungerNoiseTimer -= Time.deltaTime;
        }
        else
        {
            float spread = Body.Belly.HUNGER_NOISE_TIME * 0.8f;
            this.body.belly.hungerNoiseTimer = Random.Range(
                Body.Belly.HUNGER_NOISE_TIME - spread,
                Body.Belly.HUNGER_NOISE_TIME + spread);
            GameManager.AudioManager(this.audios.bellyHungers[Random.Range(0, this.audios.bellyHungers.Length)],
                this.audioSource[2], 0.1f, 24f * this.SoundPredatorMultiplier, this, 1f, 0f);
        }
    }
    /// <summary>
    /// Changes this character when another acts on it. Mode 1 grabs it, 2 swallows it, -1 releases
    /// it, and -2 ejects it in front of the predator. Modes -1 and -2 need a non-null predator.
    /// </summary>
    public void PickUp(Person predator, int intValue = 1)
    {
        switch (intValue)
        {
            // A grabbed character, unless digested, is Trapped with 5 s of forced idle. Its
            // colliders and obstacle are turned off, its body becomes kinematic, and its yaw is
            // set to the predator's negated yaw.
            case 1:
                if (!this.digested)
                {
                    this.StateChange(State.Trapped, 5f);
                }
                this.collider.enabled = false;
                for (int i = 0; i < this.colliderOther.Length; i++)
                {
                    if (this.colliderOther[i] != null)
                    {
                        this.colliderOther[i].enabled = false;
                    }
                }
                this.navMeshObstacle.enabled = false;
                this.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Discrete;
                this.GetComponent<Rigidbody>().isKinematic = true;

                if (predator)
                {
                    this.transform.eulerAngles = new Vector3(this.transform.eulerAngles.x, -predator.transform.eulerAngles.y, this.transform.eulerAngles.z);
                }
                break;
            // Swallowing adds recounting this character's own belly, which callers empty first,
            // and updating its bulge. It also hides every child object and freezes controls for 8
            // s.
            case 2:
                this.PickUp(predator, 1);
                if (this.body.belly.transform != null)
                {
                    this.body.belly.CapacityCheck(this);
                    this.BlendShapeLerpCoroutine(this.blendShape_Full, 0.1f, this.body.belly.capacityBulgeAmount);
                }

                if (predator)
                {
                    this.personData.SetPerson(predator, Person.PersonOther.Relation.Predator);
                }
                this.animator.enabled = false;
                this.predatorTrappedMe = true;
                for (int i = 0; i < this.transform.childCount; i++)
                {
                    this.transform.GetChild(i).gameObject.SetActive(false);
                }
                this.controlsDisable = true;
                this.idleTimer = 8f;

                break;
            // Release restores the colliders and returns to Idle with 0.8 s of forced idle. Only
            // players and digested bodies get a physics-driven body back. The yaw then copies the
            // predator's.
            case -1:
                if (!this.digested)
                {
                    if (this.player)
                    {
                        this.navMeshObstacle.enabled = true;
                    }
                    this.collider.enabled = true;
                    for (int i = 0; i < this.colliderOther.Length; i++)
                    {
                        if (this.colliderOther[i] != null)
                        {
                            this.colliderOther[i].enabled = true;
                        }
                    }
                    this.personData.SetPerson(null);
                    this.StateChange(State.Idle, 0.8f);
                }
                if (this.player || this.digested)
                {
                    this.GetComponent<Rigidbody>().isKinematic = false;
                    this.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Continuous;
                }
                this.transform.eulerAngles = new Vector3(this.transform.eulerAngles.x, predator.transform.eulerAngles.y, this.transform.eulerAngles.z);
                break;
            case -2:
                this.predatorTrappedMe = false;
                float push = 3f;
                if (!this.digested)
                {
                    // Living characters show every child except ones tagged Bone. Digested ones
                    // activate the bone and up to three of its ancestors, stopping at this object.
                    for (int i = 0; i < this.transform.childCount; i++)
                    {
                        if (!this.transform.GetChild(i).CompareTag("Bone"))
                        {
                            this.transform.GetChild(i).gameObject.SetActive(true);
                        }
                    }
                    push = 4f;

                    this.animator.enabled = true;
                    this.animator.SetTrigger(this.animator_CrouchForce);
                    if (!this.player)
                    {
                        this.controlsDisable = false;
                        this.Panic(predator);
                    }
                }
                else
                {
                    GameObject loop = this.body.bone.gameObject;
                    for (int i = 4; i > 0; i--)
                    {
                        if (loop == this.gameObject)
                        {
                            break;
                        }
                        loop.SetActive(true);
                        loop = loop.transform.parent.gameObject;
                    }
                }
                // The eject distance is both radii plus the predator's belly collider radius
                // scaled by 100.
                float distance = this.RadiusCurrent + predator.RadiusCurrent + (predator.colliderOther[0].radius * 100f);

                Vector3 backForward = new Vector3(predator.body.headTransform.forward.x, 0f, predator.body.headTransform.forward.z).normalized,
                    destination = backForward * distance;

                Vector3 spawn = predator.HeadPosition + destination,
                    forceDirection = (predator.body.headTransform.forward * push);
                // If the way forward from the head is blocked, the body spawns behind the
                // predator's middle and the push points backward with strength 1 instead of
                // forward with 4 (or 3 for digested bodies).
                if (Physics.Raycast(predator.HeadPosition, destination, distance, 265))
                {
                    spawn = predator.MidPosition + (-predator.transform.forward * distance);
                    forceDirection = -predator.transform.forward;
                }

                this.transform.position = spawn;
                if (this.player)
                {
                    this.inputRotate.x = predator.transform.eulerAngles.y;
                }
                this.PickUp(predator, -1);
                if (this.digested)
                {
                    this.GetComponent<Rigidbody>().useGravity = true;
                }
                this.GetComponent<Rigidbody>().AddForce(forceDirection, ForceMode.VelocityChange);
                break;
        }
        GameManager.instance.ChangeUI(this);
        GameManager.instance.InventoryUpdateUI(this);
    }
    /// <summary>
    /// Only the two hand slots are dropped, and the spotted slot 2 is untouched.
    /// </summary>
    public void DropItems()
    {
        for (int i = 0; i < 2; i++)
        {
            if (this.inventory[i] != null)
            {
                this.inventory[i].Pickup(this, -1);
            }
        }
    }
    /// <summary>
    /// Total size this character would take up when swallowed. Example: body 100 + key 1 + food 5 +
    /// 20 already in its belly = 126.
    /// </summary>
    public int CapacityBodyCheck()
    {
        int capacity = this.body.capacity;
        for (int i = 0; i < this.inventory.Length; i++)
        {
            if (this.inventory[i] != null)
            {
                capacity += this.inventory[i].capacity;
            }
        }
        if (this.body.belly != null)
        {
            capacity += this.body.belly.capacityCurrent;
        }
        return capacity;
    }
    /// <summary>
    /// Mode 1 runs grabTimer, which blocks IngestCoroutine and Chase's grab. Mode 2 holds belly_B
    /// true for timer seconds. Mode 3 runs interactTimer, at least 0.2 s. Overlapping calls of one
    /// mode share the same field, so the latest value set wins.
    /// </summary>
    private IEnumerator TimerDown(byte mode, float timer)
    {
        switch (mode)
        {
            case 1:
                this.grabTimer = timer;
                while (this.grabTimer > 0)
                {
                    this.grabTimer -= Time.deltaTime;
                    if (this.grabTimer < 0)
                    {
                        this.grabTimer = 0;
                    }
                    yield return null;
                }
                break;
            case 2:
                this.body.belly.belly_B = true;
                while (timer > 0)
                {
                    timer -= Time.deltaTime;
                    yield return null;
                }
                this.body.belly.belly_B = false;
                break;
            case 3:
                if (timer <= 0)
                {
                    this.interactTimer = 0.2f;
                }
                else
                {
                    this.interactTimer = timer;
                }
                while (this.interactTimer > 0)
                {
                    this.interactTimer -= Time.deltaTime;
                    if (this.interactTimer < 0)
                    {
                        this.interactTimer = 0f;
                    }
                    yield return null;
                }
                break;
        }
        yield return null;
    }
    /// <summary>
    /// Only the Ligeska name uses this. effectTimer starts at 0, so the first eligible frame fires.
    /// An apex character then re-arms for effectTimerSet to 2.4 times that, and pairs itself with
    /// the first visible nearby non-player, non-apex character. A non-apex character turns the
    /// effect off.
    /// </summary>
    public void EffectCheck()
    {
        if (this.effectTimerSet > 0 && !(this.controlsDisable || this.body.belly.Action || this.inEffect))
        {
            this.effectTimer -= Time.deltaTime;
            if (this.effectTimer < 0 && this.personName == PersonName.Ligeska)
            {
                if (this.PredatorApex)
                {
                    this.effectTimer = Random.Range(this.effectTimerSet, this.effectTimerSet * 2.4f);
                    // Skipped while chasing, or when the player character exists but is trapped or
                    // dead.
                    if (this.state != State.Chase && !(GameManager.instance.personUserInterface != null && !GameManager.instance.personUserInterface.IsActiveInPlay))
                    {
                        Collider[] collidersAround = new Collider[4];
                        // Up to four colliders within 12 units of the head are examined. Each one
                        // found with this mask is expected to carry a Person.
                        int collidersCount = Physics.OverlapSphereNonAlloc(this.HeadPosition, 12f, collidersAround, 64);
                        for (int i = 0; i < collidersCount; i++)
                        {
                            if (collidersAround[i].gameObject == this.gameObject) continue;
                            Person person = collidersAround[i].GetComponent<Person>();
                            if (person.IsActiveInPlay && !person.player && person.personData.relation != Person.PersonOther.Relation.Influencer && !person.PredatorApex)
                            {
                                Vector3 direction = person.HeadPosition - this.HeadPosition;
                                float distance = direction.magnitude;
                                if (!Physics.Raycast(this.HeadPosition, direction, distance, 265))
                                {
                                    if (Vector3.Angle(this.body.headTransform.forward, direction) <= SIGHTANGLE)
                                    {
                                        // The pairing is mutual. This character tracks the other
                                        // as Effected, the other tracks this one as Influencer,
                                        // and both run Effect 4.
                                        this.personData.SetPerson(person, Person.PersonOther.Relation.Effected);
                                        this.EffectCoroutine(4, this.personData.person);
                                        this.personData.person.personData.SetPerson(this, Person.PersonOther.Relation.Influencer);
                                        this.personData.person.EffectCoroutine(4, this);
                                        this.animator.SetTrigger(this.animator_EffectTrigger);
                                        this.animator.SetBool(this.animator_Effect, true);
                                        break;
                                    }
                                }

                            }
                        }
                    }
                }
                else
                {
                    this.effectTimerSet = 0f;
                }

            }
        }
    }
    public void EffectCoroutine(int type, Person person = null)
    {
        this.StartCoroutine(this.Effect(type, person));
    }
    /// <summary>
    /// Type 4 pairs two characters for 4.8 s. Type 0 is the reaction to finding prey, type -4
    /// points at someone, and type 88 keeps a prey panicking while it is tracked.
    /// </summary>
    public IEnumerator Effect(int type, Person person)
    {
        switch (type)
        {
            // The idle added here holds the AI in Idle. The loop ends early if the target vanishes
            // or becomes inactive, or if a chase with disabled controls starts.
            case 4:
                this.StateChange();
                this.inEffect = true;
                float idleTimeTemp = 4.8f;
                if (this.idleTimer > 0f)
                {
                    this.idleTimer += idleTimeTemp;
                }
                else
                {
                    this.idleTimer = idleTimeTemp;
                }
                while (idleTimeTemp > 0 && this.personData.person != null && person.IsActiveInPlay)
                {
                    idleTimeTemp -= Time.deltaTime;
                    if (this.state == State.Chase && controlsDisable)
                    {
                        break;
                    }

                    // Non-Ligeska characters walk to within 2.4 units of the partner, then stop
                    // and turn toward it at 80° per second.
                    if (this.personName != PersonName.Ligeska && Vector3.Distance(this.transform.position, this.personData.person.transform.position) > 2.4f)
                    {
                        this.navMeshAgent.isStopped = false;
                        this.navMeshAgent.speed = this.speed.@base;
                        this.inputMove.y = 1f;
                        this.run.toggle = false;
                        this.navMeshAgent.SetDestination(this.personData.person.transform.position);
                    }
                    else
                    {
                        this.inputMove.y = 0f;
                        this.run.toggle = false;
                        this.navMeshAgent.isStopped = true;
                        this.navMeshAgent.velocity = new Vector3(0, this.navMeshAgent.velocity.y, 0);
                        this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, Quaternion.LookRotation(
                            this.personData.person.transform.position - this.transform.position, Vector3.up), 80 * Time.deltaTime);

                    }
                    // A little sight time is kept alive so Look(1) aims at the partner, not the
                    // last target position.
                    this.personData.sight = 0.2f;
                    this.Look(1);
                    yield return null;
                }
                // Only the Effected side drops the relation. The Influencer side keeps it for
                // SightCheck's pointing branch and its 240 s expiry.
                if (this.personData.relation == Person.PersonOther.Relation.Effected)
                {
                    this.personData.SetPerson(null);
                }
                this.inEffect = false;
                this.animator.SetBool(this.animator_Effect, false);
                break;
            case 0://got'em
                // While effectCallTimer runs, SpeedCheck holds the character still, so the
                // prey-found reaction stops the predator for 0.8 s while it faces the target.
                this.effectCallTimer = 0.8f;
                this.animator.SetTrigger(this.animator_FoundYouAsPred);
                this.BlendShapeLerpCoroutine(this.blendShape_Pleased, 0.08f, 0.4f, 0.4f, 0.2f);
                this.BlendShapeLerpCoroutine(this.blendShape_Talk, 0.08f, 0.4f, 0.4f, 0.2f);
                GameManager.AudioManager(this.audios.preyFound[0], this.audioSource[1], 0.02f, 48f, this, 1f, 0f);
                this.navMeshAgent.velocity = new Vector3(0, this.navMeshAgent.velocity.y, 0);

                while (this.effectCallTimer > 0)
                {
                    this.effectCallTimer -= Time.deltaTime;
                    if (this.effectCallTimer < 0)
                    {
                        this.effectCallTimer = 0;
                    }
                    if (this.personData.person != null)
                    {
                        this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, Quaternion.LookRotation(
                            this.personData.person.transform.position - this.transform.position, Vector3.up), 80 * Time.deltaTime);
                    }
                    this.Look(1);
                    yield return null;
                }

                break;
            case -4:
                this.effectCallTimer = 0.8f;
                this.animator.SetTrigger(this.animator_Point);
                // The pointed-at person replaces the tracked one only during the 0.8 s point. The
                // old target is restored if nothing else changed it in the meantime.
                Person personPrevious = this.personData.person;
                this.personData.person = person;
                while (this.effectCallTimer > 0)
                {
                    this.effectCallTimer -= Time.deltaTime;
                    if (this.effectCallTimer < 0)
                    {
                        this.effectCallTimer = 0;
                    }
                    this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, Quaternion.LookRotation(
                        person.transform.position - this.transform.position, Vector3.up), 160 * Time.deltaTime);
                    this.Look(1);
                    yield return null;
                }
                if (this.personData.person == person)
                {
                    this.personData.person = personPrevious;
                }
                // Sight scans are delayed a further 4 s after pointing.
                this.sightTimer += 4f;
                break;
            case 88:
                if (!this.panic)
                {
                    // Re-triggers Panic each frame it ends, for as long as any predator still
                    // tracks this character as prey.
                    while (this.personData.IsSpotted)
                    {
                        if (!this.panic)
                        {
                            this.Panic(predator: person);
                        }
                        yield return null;
                    }
                }
                break;
        }
        yield return null;
    }
    /// <summary>
    /// Idle face and sound details, skipped while controls are disabled.
    /// </summary>
    private void Additionals()
    {
        if (this.controlsDisable)
            return;
        if (this.IsActiveInPlay)
        {
            if (this.blendShape_EyesClosed[0] != -1)
            {
                this.eyeBlinkTimer -= Time.deltaTime;
                if (this.eyeBlinkTimer <= 0)
                {
                    this.eyeBlinkTimer = this.EyeBlinkTimerSet;
                    // A blink closes the eyes over 0.05 s and opens them again over 0.05 s, since
                    // value2 defaults to 0.
                    this.BlendShapeLerpCoroutine(this.blendShape_EyesClosed, 0.05f, 1f, timeLerp2: 0.05f);
                }
            }
        }
        if (this.personName == PersonName.Ligeska)
        {
            this.otherSoundTimer -= Time.deltaTime;
            if (this.otherSoundTimer <= 0)
            {
                this.otherSoundTimer = Random.Range(3f, 12f);
                // Ligeska-named characters flick the tongue and play an extra sound every 3–12 s.
                this.BlendShapeLerpCoroutine(this.blendShape_TongueOut, 0.2f, 1f, 0f, 0.2f);
                GameManager.AudioManager(this.audios.otherSteps[Random.Range(0, this.audios.otherSteps.Length)],
                        this.audioSource[0], 0.08f, 16f * this.SoundPredatorMultiplier, this, 1f, 0f);
            }
        }
    }

    /// <summary>
    /// Looks up each named shape on the chosen mesh and stores -1 where it is missing. The belly
    /// struggle table stores references to these same arrays, so the later call for index 1 also
    /// fills the table's second entries.
    /// </summary>
    void GetBlendShapes(int index = 0)
    {
        if (index <= this.meshRenderer.Length)
        {
            if (this.meshRenderer[index] != null)
            {
                this.blendShape_EyesClosed[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Eyes_Closed");
                this.blendShape_Talk[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Talk");
                this.blendShape_Amused[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Amused");
                this.blendShape_Pleased[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Pleased");
                this.blendShape_Unpleased[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Unpleased");
                this.blendShape_MouthOpen[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Mouth_Open");
                this.blendShape_Burp[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Burp");
                this.blendShape_MouthFull[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Mouth_Full");
                this.blendShape_TongueOut[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Tongue_Out");
                this.blendShape_TongueUp[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Tongue_Up");
                this.blendShape_Bulge[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Bulge");
                this.blendShape_BulgeLower[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Bulge_Lower");
                this.blendShape_Full[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Full");
                this.blendShape_Imprint[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Imprint");
                this.blendShape_StruggleUp[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Struggle_Up");
                this.blendShape_StruggleDown[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Struggle_Down");
                this.blendShape_StruggleRight[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Struggle_Right");
                this.blendShape_StruggleLeft[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Struggle_Left");
                this.blendShape_StruggleBack[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Struggle_Back");
                this.blendShape_BumpUp[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Bump_Up");
                this.blendShape_BumpDown[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Bump_Down");
                this.blendShape_BumpRight[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Bump_Right");
                this.blendShape_BumpLeft[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Bump_Left");
                this.blendShape_ImprintsDigestion[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Imprints_Digestion");
                this.blendShape_ImprintsDigestionMore[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Imprints_Digestion+");
                this.blendShape_FullLower[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Full_Lower");
                this.blendShape_Good_Fat[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Good_Fat");
                this.blendShape_Fat[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Fat");
                this.blendShape_OtherSqueezed[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Other_Squeezed");
                this.blendShape_ThighsSqueezed[index] = this.meshRenderer[index].sharedMesh.GetBlendShapeIndex("Thighs_Squeezed");
                if (this.body.belly.transform && index == 0)
                {
                    // Struggle uses bases 0, 3, 6 and 8 (up, down, right, left), steps one entry
                    // to the next shape in the group, and jumps to 2 (Imprint) or 5 (Back) for
                    // rare picks.
                    this.body.belly.struggles = new int[10][];
                    this.body.belly.struggles[0] = this.blendShape_BumpUp;
                    this.body.belly.struggles[1] = this.blendShape_StruggleUp;
                    this.body.belly.struggles[2] = this.blendShape_Imprint;
                    this.body.belly.struggles[3] = this.blendShape_BumpDown;
                    this.body.belly.struggles[4] = this.blendShape_StruggleDown;
                    this.body.belly.struggles[5] = this.blendShape_StruggleBack;
                    this.body.belly.struggles[6] = this.blendShape_BumpRight;
                    this.body.belly.struggles[7] = this.blendShape_StruggleRight;
                    this.body.belly.struggles[8] = this.blendShape_BumpLeft;
                    this.body.belly.struggles[9] = this.blendShape_StruggleLeft;
                }
            }
        }
    }

    /// <summary>
    /// Animation event for footsteps, throttled to one every 0.2 s. Type 1 is louder and farther,
    /// -1 quieter, and 2 plays the other-steps pool very faintly.
    /// </summary>
    public void NewEventMove(int type)
    {
        if (this.footTimer > 0)
        {
            return;
        }
        this.footTimer = 0.2f;
        float vol = 0.01f * (this.body.moveSoundMultiplier * 2f);
        float distance = 16 * this.body.moveSoundMultiplier;
        float spatialBlend = 1;
        AudioClip clip = null;
        switch (type)
        {
            case 1:
                distance *= 2;
                vol *= 4;
                break;
            case -1:
                distance *= 0.25f;
                vol *= 0.25f;
                break;
            case 2:
                distance *= 0.0016f;
                vol *= 0.0004f;
                break;
        }
        if (type != 2)
        {
            clip = this.audios.footsteps[Random.Range(0, this.audios.footsteps.Length)];
        }
        else
        {
            clip = this.audios.otherSteps[Random.Range(0, this.audios.otherSteps.Length)];
        }

        // Examples with a multiplier of 1: a player step has volume 0.002, distance 16 and blend
        // 1.12. A non-apex AI predator step has 0.003, 32 and 0.92. An apex step has 0.08, 32 and
        // 0.92, with distance capped at 80.
        if (!this.PredatorApex)
        {
            spatialBlend += 0.12f;
            if (!this.player)
            {
                vol *= 0.05f;
                if (this.predator)
                {
                    spatialBlend -= 0.2f;
                    vol *= 3;
                    distance *= 2;
                    if (distance > 80)
                    {
                        distance = 80;
                    }
                }
            }
            if (this.player)
            {
                vol *= 0.1f;
            }
        }
        else
        {
            distance *= 2;
            vol *= 4;
            spatialBlend -= 0.08f;
            if (distance > 80)
            {
                distance = 80;
            }
        }

        GameManager.AudioManager(clip, this.audioSource[0], vol, distance, this, spatialBlend, 0f);
    }
    /// <summary>
    /// Animation event hook. -2 sets regurgitate, which BellyGurgle waits for before ejecting. 3
    /// fires Next, and 0 ends idle at once.
    /// </summary>
    public void NewEventNext(int intValue)
    {
        switch (intValue)
        {
            case -2:
                if (this.body.belly.transform != null)
                {
                    this.body.belly.regurgitate = true;
                }
                break;
            case 3:
                this.animator.SetTrigger(this.animator_Next);
                break;
            case 0:
                this.idleTimer = 0;
                break;
        }
    }
    /// <summary>
    /// Feeds the animator each frame. It computes velocity from the position change, drives idle,
    /// speed, direction and crouch parameters, and for bellied characters drives fullness, the
    /// BellyAction state and the digest particles.
    /// </summary>
    private void AnimationStart()
    {
        this.VelocityVector3 = (this.transform.position - this.positionPrevious) / Time.deltaTime;
        this.Velocity = this.VelocityVector3.magnitude;
        this.VelocityMovement = new Vector3(this.VelocityVector3.x, 0, this.VelocityVector3.z).magnitude;
        this.positionPrevious = this.transform.position;

        if (this.grounded)
        {
            this.PositionGroundedLast = this.transform.position;
        }
        float velocityMoving = this.VelocityMovement;
        if (this.player)
        {
            // The player animates from input, with anything under 0.1 treated as still, rather
            // than from measured velocity, which physics can make noisy.
            velocityMoving = this.inputMove.magnitude;
            velocityMoving = velocityMoving > 0.1f ? velocityMoving : 0f;
            float itemType = 0f;
            if (this.inventory[this.inventorySelection] != null)
            {
                // ItemHeld is 1 for a key-slot item and -1 for a hand-slot item, blended over 0.1
                // s.
                switch (this.inventorySelection)
                {
                    case 0:
                        itemType = 1f; break;
                    case 1:
                        itemType = -1f; break;
                }
            }
            this.animator.SetFloat(this.animator_ItemHeld, itemType, 0.1f, Time.deltaTime);
        }
        else
        {
            // Idle AI show the idle pose even if the agent drifts, except during an effect walk.
            if (this.state == State.Idle && !this.inEffect)
            {
                velocityMoving = 0f;
            }
        }
        this.animator.SetBool(this.animator_Idle, velocityMoving == 0f);
        if (this.animator.GetBool(this.animator_Idle) && !this.controlsDisable && this.animator.GetFloat(this.animator_BellyAction) == 0f)
            this.IdleLongCheck();
        this.animator.SetFloat(this.animator_Speed, velocityMoving, 0f, Time.deltaTime);

        float movementZ = this.inputMove.y;
        float dampTime = this.inputMove.y != 0f ? 0.1f : 0;
        // Running drives MovementZ to 2, the value SpeedCheck also sets as AI run input.
        if (this.run.toggle) movementZ = 2f;
        this.animator.SetFloat(this.animator_MovementZ, movementZ, dampTime, Time.deltaTime);

        dampTime = this.inputMove.x != 0 ? 0.1f : 0;
        this.animator.SetFloat(this.animator_MovementX, this.inputMove.x, dampTime, Time.deltaTime);
        this.animator.SetBool(this.animator_Crouch, this.crouchActive);

        if (!this.body.belly.transform)
            return;

        this.animator.SetFloat(
            this.animator_Fullness,
            this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Full[0]) * 0.01f);

        //BellyAction
        float bellyAction = 0f;
        // A gurgle with controls disabled ramps reactTimer to 1 s before showing action 2.
        // Afterwards, reactTimer counts back down while action 2 continues.
        if (this.body.belly.gurgle && this.controlsDisable)
        {
            this.body.belly.reactTimer += Time.deltaTime;
            if (this.body.belly.reactTimer > 1)
            {
                this.body.belly.reactTimer = 1;
                bellyAction = 2;
            }
        }
        else if (this.body.belly.reactTimer > 0)
        {
            this.body.belly.reactTimer -= Time.deltaTime;
            bellyAction = 2;
            if (this.body.belly.reactTimer < 0)
            {
                this.body.belly.reactTimer = 0;
            }
        }
        else if (this.body.belly.rub)
        {
            // A rub shows action 1 for one frame and is cleared here, so callers must request it
            // every frame.
            bellyAction = 1;
            this.body.belly.rub = false;
        }
        this.animator.SetFloat(this.animator_BellyAction, bellyAction);

        //effect
        if (this.body.belly.digestEffect && this.body.belly.digest)
        {
            // Digest particles grow in size and speed with Full weight, from the base values
            // toward the Max settings.
            float value = this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Full[0]) * 0.01f;
            ParticleSystem.MainModule particleMain = this.body.belly.digestEffect.main;
            particleMain.startSize = Mathf.Lerp(this.body.belly.digestEffectSize, this.body.belly.digestEffectSizeMax, value);
            particleMain.startSpeed = Mathf.Lerp(this.body.belly.digestEffectSpeed, this.body.belly.digestEffectSpeedMax, value);

        }
    }
    /// <summary>
    /// Does nothing when the shape is missing on the body mesh.
    /// </summary>
    private void BlendShapeLerpCoroutine(int[] index, float timeLerp, float value = 1,
        float timeWait = 0f, float timeLerp2 = 0f, float value2 = 0)
    {
        if (index[0] != -1)
        {
            this.StartCoroutine(this.BlendShapeLerp(index, timeLerp, value, timeWait, timeLerp2, value2));
        }
    }
    /// <summary>
    /// Lerps the shape from its current body-mesh weight to value × 100 over timeLerp, waits
    /// timeWait, then, if timeLerp2 &gt; 0, lerps to value2. Both meshes get the same weight.
    /// Example: (0.05, 1, 0, 0.05) goes 0→100 and back to 0 in 0.1 s.
    /// </summary>
    private IEnumerator BlendShapeLerp(int[] index, float timeLerp, float value = 1,
        float timeWait = 0f, float timeLerp2 = 0f, float value2 = 0)
    {
        byte repeat = 0;
        while (repeat < 2)
        {
            if (repeat == 1)
            {
                timeLerp = timeLerp2;
                value = value2;
            }
            float time = 0f;
            bool complete = false;
            if (timeLerp > 0)
            {
                float valueCurrent = (this.meshRenderer[0].GetBlendShapeWeight(index[0]));
                while (!complete)
                {
                    time += Time.deltaTime;
                    if (time >= timeLerp)
                    {
                        time = timeLerp;
                        complete = true;
                    }
                    float[] weights = new float[]{
                     (timeLerp - time) / timeLerp,
                     (time) / timeLerp
                    };
                    // weights[0] falls and weights[1] rises linearly, so at half time a shape
                    // going from 20 toward value 1 sits at 60.
                    float smrValue = (valueCurrent * weights[0]) + (value * 100 * weights[1]);
                    for (int i = 0; i < this.meshRenderer.Length; i++)
                    {
                        if (this.meshRenderer[i] != null && index[i] != -1)
                        {
                            this.meshRenderer[i].SetBlendShapeWeight(index[i], smrValue);
                        }
                    }
                    yield return null;
                }
            }
            if (timeWait > 0)
            {
                yield return new WaitForSeconds(timeWait);
            }
            // A second phase exists only when timeLerp2 > 0, so one-phase calls end after the
            // first pass.
            repeat = (byte)(timeLerp2 > 0 ? repeat + 1 : 2);
        }
        yield return null;
    }
    internal static void ZeroIfBeyond(ref float angle, float angleMax)
    {
        if (angle > angleMax || angle < -angleMax)
        {
            angle = 0;
        }
    }
    private void SoundBurp()
    {
        GameManager.AudioManager(this.audios.burps[Random.Range(0, this.audios.burps.Length)],
                        this.audioSource[1], 0.1f, 40f * this.SoundPredatorMultiplier, this, 1f, 0f);
    }
    private void BlendShapePresetsCoroutine(int condition, float time = 0f, float amount = 0f, int value = 0)
    {
        this.StartCoroutine(this.BlendShapePresets(condition, time, amount, value));
    }
    /// <summary>
    /// Condition 2 plays the gulp sequence after Ingest. Condition -2 plays the release or burp
    /// sequence, where amount -1 means only a burp with no fullness change. time is split into
    /// equal steps by the local helper.
    /// </summary>
    private IEnumerator BlendShapePresets(int condition, float time, float amount, int value)
    {
        // Plays one eat clip per remaining gulp and counts down. The last gulp uses the final clip
        // in eats, earlier ones a random other clip.
        void SoundEat(bool vomit = false)
        {
            if (value != 0)
            {
                AudioClip clip = !vomit
                ? value <= 1 ? this.audios.eats[^1] : this.audios.eats[Random.Range(0, this.audios.eats.Length - 1)]
                : value <= 1 ? this.audios.eats[this.audios.vomits.Length - 1] : this.audios.vomits[Random.Range(0, this.audios.vomits.Length - 1)];

                GameManager.AudioManager(clip, this.audioSource[1], 0.2f, PATROLDESTINATIONTIMER * this.SoundPredatorMultiplier, this, 1f, 0f);
                value--;
            }
        }
        // Sizes the belly sphere collider at bellyRadiusMax × amount and lifts its center to 80%
        // of that. Example: 0.005 and 0.5 give radius 0.0025 and center height 0.002. Zero becomes
        // a tiny 0.0001 radius at the base.
        void ColliderCheck(float amount)
        {
            if (this.colliderOther != null)
            {
                float centerHeight = this.body.belly.bellyRadiusMax * amount * 0.8f;
                if (amount == 0)
                {
                    amount = 0.0001f;
                    centerHeight = 0;
                }
                this.colliderOther[0].radius = this.body.belly.bellyRadiusMax * amount;
                this.colliderOther[0].center = new Vector3(this.colliderOther[0].center.x, centerHeight, this.colliderOther[0].center.z);
            }
        }
        void blendShapeLerpCalculations(out float bulgeAmount, out float timeLerpTemp)
        {
            // The bulge is twice the change in Full weight. Growth is capped at 1 and shrinking is
            // made positive. Example: 0.2 → 0.45 gives 0.5, and a time of 3 with three steps
            // (BulgeLower present) gives 1 s per step.
            bulgeAmount = (amount - (this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Full[0]) * 0.01f)) * 2f;
            if (bulgeAmount > 1f)
            {
                bulgeAmount = 1f;
            }
            else if (bulgeAmount < 0f)
            {
                bulgeAmount = -bulgeAmount;
            }
            int steps = 2;
            if (this.blendShape_BulgeLower[0] != -1)
            {
                steps += 1;
            }
            timeLerpTemp = time * (1f / steps);
        }
        switch (condition)
        {
            case -2:
                blendShapeLerpCalculations(out float bulgeAmount, out float timeLerp);
                // The burp-only call skips the fullness change, using the whole time and a full
                // mouth shape.
                if (amount == -1)
                {
                    timeLerp = time;
                    bulgeAmount = 1f;
                }
                else
                {
                    // Release shrinks the collider and Full first, then plays the bulges in upward
                    // order, 40% of a step apart.
                    ColliderCheck(amount);
                    this.BlendShapeLerpCoroutine(this.blendShape_Full, timeLerp, amount);
                    yield return new WaitForSeconds(timeLerp * 0.4f);
                    if (this.blendShape_BulgeLower[0] != -1)
                    {
                        this.BlendShapeLerpCoroutine(this.blendShape_BulgeLower, timeLerp, bulgeAmount, timeLerp2: timeLerp);
                        yield return new WaitForSeconds(timeLerp * 0.4f);
                    }
                    this.BlendShapeLerpCoroutine(this.blendShape_Bulge, timeLerp, bulgeAmount, timeLerp2: timeLerp);
                    yield return new WaitForSeconds(timeLerp * 0.4f);
                }
                this.BlendShapeLerpCoroutine(this.blendShape_MouthFull, timeLerp, bulgeAmount, timeLerp2: timeLerp * 2 + 0.4f);
                this.BlendShapeLerpCoroutine(this.blendShape_Burp, timeLerp, 1f, timeWait: timeLerp + 1f, timeLerp2: 1f);
                break;
            // Gulps travel from mouth to belly. Example: 3 gulps with BulgeLower present play four
            // sounds, the last using the final clip; without it they play three.
            case 2:
                blendShapeLerpCalculations(out bulgeAmount, out timeLerp);
                SoundEat();
                this.BlendShapeLerpCoroutine(this.blendShape_MouthOpen, timeLerp, bulgeAmount, timeLerp2: timeLerp);
                yield return new WaitForSeconds(timeLerp * 0.4f);
                SoundEat();
                this.BlendShapeLerpCoroutine(this.blendShape_Bulge, timeLerp, bulgeAmount, timeLerp2: timeLerp);
                yield return new WaitForSeconds(timeLerp * 0.4f);
                if (this.blendShape_BulgeLower[0] != -1)
                {
                    value += 1;
                    SoundEat();
                    this.BlendShapeLerpCoroutine(this.blendShape_BulgeLower, timeLerp, bulgeAmount, timeLerp2: timeLerp);
                    yield return new WaitForSeconds(timeLerp * 0.4f);
                }
                SoundEat();
                // The Full shape and collider move to the new bulge last, after the gulp has gone
                // down.
                this.BlendShapeLerpCoroutine(this.blendShape_Full, timeLerp, amount);
                this.BlendShapeLerpCoroutine(this.blendShape_Pleased, 0.4f, 1f, 1.6f, 0.8f);
                ColliderCheck(amount);
                break;
        }
        yield return null;
    }
    /// <summary>
    /// Refuses during belly actions or the grab cooldown. Every attempt that passes starts a 1 s
    /// cooldown, even one that finds nobody. For a person it picks a random valid target within
    /// reach, sets it as prey, then starts Ingest.
    /// </summary>
    private void IngestCoroutine(bool item = false)
    {
        if (this.body.belly.Action || this.grabTimer > 0)
        {
            return;
        }
        this.StartCoroutine(this.TimerDown(1, 1f));
        if (item)
        {
            if (this.inventory[1] == null)
            {
                return;
            }
        }
        else
        {
            // The buffer holds one collider per registered character, so everyone within reach
            // fits.
            Collider[] colliders = new Collider[GameManager.instance.sceneData.preys.Count + GameManager.instance.sceneData.predators.Count];
            List<Person> peopleValid = new List<Person>();
            int collidersCount = Physics.OverlapSphereNonAlloc(this.MidPosition, this.GrabDistance, colliders, 64);
            for (int i = 0; i < collidersCount; i++)
            {
                if (colliders[i].gameObject == this.gameObject) continue;
                Person person = colliders[i].GetComponent<Person>();
                if (person.PredatorApex)
                {
                    // Apex targets are skipped when this eater is being tracked, when they are
                    // resisting alerts or disabled, and, for non-apex eaters, three times in four.
                    if (this.personData.IsSpotted || person.alertResistTimer > 0.8f || person.controlsDisable || (!this.PredatorApex && Random.Range(0, 4) != 0)) continue;
                }
                if (!this.body.belly.HasSpaceForPrey(this, person))
                {
                    continue;
                }
                Vector3 direction = person.MidPosition - this.MidPosition;
                float distance = direction.magnitude;
                // Targets must be within 90° of forward and hit first by a ray from the middle.
                if (Vector3.Angle(direction, this.transform.forward) > 90f || !Physics.Raycast(this.MidPosition, direction, out RaycastHit hit, distance, 73) || hit.transform.gameObject != person.gameObject)
                {
                    continue;
                }
                peopleValid.Add(person);
            }
            if (peopleValid.Count == 0)
            {
                return;
            }
            int chooseIndex = Random.Range(0, peopleValid.Count);
            // A Bella-named AI takes food from a target holding it in slot 1 and eats that
            // instead. Any key in the target's slot 0 goes straight into the belly. Sight and
            // alerts pause for 8 s.
            if (this.personName == PersonName.Bella && !this.player && peopleValid[chooseIndex].inventory[1] != null && peopleValid[chooseIndex].inventory[1].itemtype == Item.ItemType.Food)
            {
                Item itemFood = peopleValid[chooseIndex].inventory[1];
                if (peopleValid[chooseIndex].inventory[0] != null)
                {
                    Item itemKey = peopleValid[chooseIndex].inventory[0];
                    this.body.belly.contains.Add(itemKey.gameObject);
                    peopleValid[chooseIndex].inventory[0] = null;
                    itemKey.Pickup(this, 2);
                }
                itemFood.Pickup(this, 1);
                this.personData.SetPerson(null);
                item = true;
                this.sightTimer = 8f;
                this.alertResistTimer = 8f;
            }
            else
            {
                // SetPerson(null) runs first so the old target's spottedBy count drops before the
                // new one is added.
                if (this.personData.person == null || this.personData.person.gameObject != peopleValid[chooseIndex].gameObject)
                {
                    if (this.personData.person != null)
                    {
                        this.personData.SetPerson(null);
                    }
                    this.personData.SetPerson(peopleValid[chooseIndex], Person.PersonOther.Relation.Prey);
                }
            }
        }
        this.StartCoroutine(this.Ingest(item));
    }
    private IEnumerator Ingest(bool item)
    {
        // ingest stays true until the end of the sequence, keeping Action set so nothing else
        // starts.
        this.body.belly.ingest = true;
        this.animator.SetTrigger(this.animator_Eat);
        int gulps = 2;
        int mealCapacity = 0;
        float idleTime = 1.6f;
        if (!item)
        {
            idleTime = 4f;
            gulps = 3;
            // A Ligeska-named eater already over 40% prey runs a 0.1 s digestion first, fills the
            // lower belly shape, and holds belly_B for 32 s, so the new prey fits under
            // HasSpaceForPrey's special rule.
            if (this.personName == PersonName.Ligeska && this.body.belly.preyAmount > (this.body.belly.capacity * 0.4f) && !this.body.belly.belly_B)
            {
                Person personTarget = this.personData.person;
                this.DigestionCoroutine(0.1f);
                float lowerFullness = Mathf.Clamp01(this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Full[0]) * 0.01f * 2);
                this.BlendShapeLerpCoroutine(this.blendShape_FullLower, 1.6f, lowerFullness, 24, 8);
                this.StartCoroutine(this.TimerDown(2, PATROLDESTINATIONTIMER));
                while (this.body.belly.digest)
                {
                    yield return null;
                }
                if (this.personData.person == null)
                {
                    this.personData.person = personTarget;
                }
            }

            // Own items are dropped so only the target's things go in.
            this.DropItems();
            this.body.belly.contains.Add(this.personData.person.gameObject);
            mealCapacity += this.personData.person.body.capacity;
            // Anything inside the target's belly moves into this one, swallowed through PickUp or
            // Pickup mode 2. The target's belly is then emptied and recounted.
            if (this.personData.person.body.belly.transform != null)
            {
                for (int i = 0; i < this.personData.person.body.belly.contains.Count; i++)
                {
                    if (this.personData.person.body.belly.contains[i].TryGetComponent<Person>(out Person person))
                    {
                        mealCapacity += person.body.capacity;
                        person.PickUp(this, 2);
                    }
                    else if (this.personData.person.body.belly.contains[i].TryGetComponent<Item>(out Item item2))
                    {
                        mealCapacity += item2.capacity;
                        item2.Pickup(this, 2);
                    }
                    this.body.belly.contains.Add(this.personData.person.body.belly.contains[i]);
                }
                this.personData.person.body.belly.contains.Clear();
                this.personData.person.body.belly.CapacityCheck(this.personData.person);
            }
            for (int i = 0; i < this.personData.person.inventory.Length; i++)
            {
                if (this.personData.person.inventory[i] != null)
                {
                    this.body.belly.contains.Add(this.personData.person.inventory[i].gameObject);
                    mealCapacity += this.personData.person.inventory[i].capacity;
                    this.personData.person.inventory[i].Pickup(this, 2);
                    this.personData.person.inventory[i] = null;
                }
            }
            // The target's belly is emptied before this call, so its CapacityCheck inside PickUp
            // counts nothing.
            this.personData.person.PickUp(this, 2);
            // Characters within 32 units panic if they can see the eater (head within 75°) or are
            // within 8 units, and the path is clear. Non-apex eaters do not frighten other
            // predators or characters already trapped, dead, disabled or panicking.
            Collider[] collidersAround = new Collider[GameManager.instance.sceneData.preys.Count + GameManager.instance.sceneData.predators.Count];
            int collidersCount = Physics.OverlapSphereNonAlloc(this.MidPosition, PATROLDESTINATIONTIMER, collidersAround, 64);
            for (int i = 0; i < collidersCount; i++)
            {
                if (collidersAround[i].gameObject == this.gameObject || collidersAround[i].gameObject == this.personData.person.gameObject) continue;
                Person person = collidersAround[i].GetComponent<Person>();
                if (!person.PredatorApex)
                {
                    if (!this.PredatorApex)
                    {
                        if (this.predator && person.predator)
                        {
                            continue;
                        }
                        if (person.state == State.Trapped || person.state == State.Dead || person.controlsDisable || person.panic)
                        {
                            continue;
                        }
                    }
                    Vector3 direction = person.HeadPosition - this.MidPosition;
                    if (Vector3.Angle(person.body.headTransform.forward, this.MidPosition - person.HeadPosition) < SIGHTANGLE || direction.magnitude < 8)
                    {
                        if (!Physics.Raycast(this.MidPosition, direction, direction.magnitude, 9))
                        {
                            person.Panic(this);
                        }
                    }
                }
            }
            this.personData.SetPerson(null);
        }
        else if (this.inventory[1] != null)
        {
            this.body.belly.contains.Add(this.inventory[1].gameObject);
            mealCapacity += this.inventory[1].capacity;
            this.inventory[1].Pickup(this, 2);
            this.inventory[1] = null;
        }
        else
        {
            yield return null;
            yield break;
        }
        // Forced idle is 4 s after eating a person and 1.6 s after an item.
        this.StateChange(State.Idle, idleTime);
        this.body.belly.CapacityCheck(this);
        this.body.belly.Process(mealCapacity);
        // For a first meal, digestion starts at 0 with a full timer. Later meals keep their
        // progress through Process.
        if (this.body.belly.process == -1f)
        {
            this.body.belly.process = 0f;
            this.body.belly.digestTimer = this.body.belly.digestTimerMax;
            this.body.belly.gurgleTimer = this.body.belly.GurgleTimeSet();
        }
        this.body.belly.checkTimer = this.body.belly.CheckTimeSet();
        // A hungry eater is given 8 s before hunger counts again.
        if (this.body.belly.hungry)
        {
            this.body.belly.hungerTimer = 8f;
            this.body.belly.hungry = false;
        }
        this.BlendShapePresetsCoroutine(2, 3f, this.body.belly.capacityBulgeAmount, gulps);
        this.BlendShapeLerpCoroutine(this.blendShape_Amused, 0.8f, 1f, 5, 5);
        GameManager.instance.InventoryUpdateUI(this);
        // Waits until 0.4 s of the forced idle remain, then plays the closing animation and tongue
        // and releases ingest 0.4 s later.
        while (this.idleTimer > 0.4f)
        {
            yield return null;
        }
        this.animator.SetTrigger(this.animator_Next);
        this.BlendShapeLerpCoroutine(this.blendShape_TongueUp, 0.4f, 1f, timeLerp2: 0.4f);
        yield return new WaitForSeconds(0.4f);
        this.body.belly.ingest = false;
        yield return null;
    }
    /// <summary>
    /// Ignored in the last 0.8 s of digestion, when a gurgle is due, during a belly action, with no
    /// bulge, or while vibrating. A direction of -1 picks one of the four at random.
    /// </summary>
    public void StruggleCoroutine(Person prey, int direction = -1)
    {
        if (this.body.belly.digestTimer <= 0.8f || this.body.belly.gurgleTimer <= 0 || this.body.belly.Action || this.body.belly.capacityBulgeAmount == 0 || this.animator.GetBool(this.animator_Vibrate))
        {
            return;
        }
        this.StartCoroutine(this.Struggle(prey, direction));
    }
    /// <summary>
    /// Each struggle counts as active for 0.6 s, which raises gurgleActiveTimer in BellyCheck, and
    /// also takes a one-time chunk off gurgleTimer, bringing the next possibly regurgitating gurgle
    /// closer.
    /// </summary>
    private IEnumerator Struggle(Person prey, int direction)
    {
        this.body.belly.struggleActiveCount++;
        if (this.body.belly.gurgleActiveTimer == 0)
        {
            this.body.belly.gurgleActiveTimer = 0.8f;
        }
        // Example: a prey of 100 in a belly of 200 gives 100 / 160 = 0.625. Strength 0.2 makes
        // 0.5, a player makes 0.7, and the ±80% spread gives 0.14–1.26.
        float timeSet = prey.body.capacity / (this.body.belly.capacity * 0.8f);
        if (timeSet < 0.2f)
            timeSet = 0.2f;

        float timeDecrease = timeSet;


        timeDecrease -= this.body.belly.strength * timeDecrease;
        if (prey.player)
            timeDecrease *= 1.4f;

        float timeVariation = timeDecrease * 0.8f;
        timeDecrease = Random.Range(timeDecrease - timeVariation, timeDecrease + timeVariation);

        if (direction == -1)
        {
            direction = Random.Range(0, 4);
        }

        // A large prey (over a quarter of belly capacity) shows a neighbouring shape on rolls of
        // 91–98 with 1.6× the drain. On 99–100 it shows an imprint, or a top or bottom animation
        // (10 or 11), and half the time the eater drops its items.
        int chanceShow = Random.Range(0, 101);
        int chanceConditionalDirection = 0;
        switch (direction)
        {
            case 0:
                chanceConditionalDirection = 0; break;
            case 1:
                chanceConditionalDirection = 3; break;
            case 3:
                chanceConditionalDirection = 6; break;
            case 2:
                chanceConditionalDirection = 8; break;
        }

        if (chanceShow > 90 && prey.body.capacity > (this.body.belly.capacity / 4))
        {
            if (chanceShow > 90 && chanceShow <= 98)
            {
                chanceConditionalDirection += 1;
                if (direction == 1)
                {
                    chanceConditionalDirection += Random.Range(0, 2);
                }
                timeDecrease *= 1.6f;
            }
            else if (chanceShow > 98 && chanceShow <= 100)
            {
                switch (direction)
                {
                    case 0:
                        chanceConditionalDirection = Random.Range(0, 2) == 0 ? chanceConditionalDirection + 2 : 10; break;
                    case 1:
                        chanceConditionalDirection = 11; break;
                    default:
                        chanceConditionalDirection += 1; break;
                }
                if (Random.Range(0, 2) == 0)
                {
                    this.DropItems();
                }
            }
        }

        // Missing shapes are skipped by stepping through the table, wrapping after 9, for up to
        // nine tries.
        if (chanceConditionalDirection <= 9)
        {
            int safe = 9;
            while (this.body.belly.struggles[chanceConditionalDirection][0] == -1 && safe > 0)
            {
                safe--;
                chanceConditionalDirection += 1;
                if (chanceConditionalDirection > 9)
                {
                    chanceConditionalDirection = 0;
                }
            }
        }

        // Example: Full weight 50 and process 0.35 give a peak of 0.8 - 0.1 = 0.7, and a lerp time
        // of 0.175 clamped up to 0.2.
        float reduce = (this.body.belly.process * 0.5f) / 1.75f;
        float bulgePeak = this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Full[0]) * 0.01f * 1.6f - reduce;
        float lerpValue = (this.body.belly.process * 1f) / 2f;
        lerpValue = Mathf.Clamp(lerpValue, 0.2f, 0.4f);
        if (this.personName == PersonName.Tulpy)
        {
            bulgePeak *= 1f;
        }
        bulgePeak = Mathf.Clamp(bulgePeak, 0.01f, 1f);

        // A shape that is still animating (weight above 0) is not restarted. Indices 10 and 11
        // fire animator triggers instead.
        if (chanceConditionalDirection <= 9 && this.meshRenderer[0].GetBlendShapeWeight(this.body.belly.struggles[chanceConditionalDirection][0]) == 0)
        {
            this.BlendShapeLerpCoroutine(this.body.belly.struggles[chanceConditionalDirection],
                lerpValue, bulgePeak, timeLerp2: 0.4f);
        }
        else
        {
            switch (chanceConditionalDirection)
            {
                case 10:
                    this.animator.SetTrigger(this.animator_StruggleTop);
                    break;
                case 11:
                    this.animator.SetTrigger(this.animator_StruggleBottom);
                    break;
            }
        }


        // One time in 81 the eater reacts with an unpleased face before process 0.55. The matching
        // pleased reaction below covers later digestion.
        if (Random.Range(0, 81) == 0)
        {
            if (this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Unpleased[0]) == 0)
            {
                if (this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Talk[0]) == 0)
                {
                    if (this.body.belly.process < 0.55f)
                    {
                        this.BlendShapeLerpCoroutine(this.blendShape_Unpleased,
                            0.1f, 1, 1.2f, 0.4f);
                        this.BlendShapeLerpCoroutine(this.blendShape_Talk,
                            0.1f, 0.4f, 0, 0.4f);
                        GameManager.AudioManager(this.audios.reactions[Random.Range(0, this.audios.reactions.Length)],
                            this.audioSource[1], 1f, 12f, this, 1f, 0f);
                    }
                }
            }
        }

        if (Random.Range(0, 81) == 0)
        {
            if (this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Pleased[0]) == 0)
            {
                if (this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Talk[0]) == 0)
                {
                    if (this.body.belly.process >= 0.55f)
                    {
                        this.BlendShapeLerpCoroutine(this.blendShape_Pleased, 0.6f, 0.4f, 0.4f, 0.2f);
                        this.BlendShapeLerpCoroutine(this.blendShape_Talk, 0.08f, 0.4f, 0.4f, 0.2f);
                        GameManager.AudioManager(this.audios.preyFound[0], this.audioSource[1], 0.05f, 12f,
                            this, 1f, 0f);
                    }
                }
            }
        }

        // Struggle sounds play for the imprint direction or one time in 16. Example: process 0.25
        // gives volume 5 / 25 = 0.2, distance 12.8 and blend 0.9.
        if (chanceConditionalDirection == 2 || Random.Range(0, 16) == 0)
        {
            float processScaled = this.body.belly.process * 100;
            float soundVolume = 5 / processScaled;
            if (soundVolume < 0.01f) soundVolume = 0.01f;
            if (soundVolume > 0.4f) soundVolume = 0.4f;

            float soundBlend = 1 - (4 * (this.body.belly.process / 10));
            if (soundBlend < 0.6f) soundBlend = 0.6f;
            if (soundBlend > 1) soundBlend = 1;
            GameManager.AudioManager(prey.audios.struggles[Random.Range(0, prey.audios.struggles.Length)],
                prey.audioSource[0], soundVolume, soundVolume * 64, this, soundBlend, 0f);
        }

        if (this.body.belly.gurgleTimer > 0)
        {
            this.body.belly.gurgleTimer -= timeDecrease;
            if (this.body.belly.gurgleTimer <= 0)
            {
                this.body.belly.gurgleTimer = 0;
            }
        }
        yield return new WaitForSeconds(0.6f);
        this.body.belly.struggleActiveCount--;
        yield return null;
    }
    public void BellyGurgleCoroutine(int intValue = 0)
    {
        StartCoroutine(this.BellyGurgle(intValue));
    }
    /// <summary>
    /// Sets gurgle, shakes the Full shape by ±0.04 (±0.16 for Ligeska) every 0.05 s for 1.6–2.4 s
    /// with sounds, then acts by mode. Mode 0 starts digestion, mode 1 may regurgitate, and mode 2
    /// ejects leftovers.
    /// </summary>
    private IEnumerator BellyGurgle(int intValue)
    {
        this.body.belly.gurgle = true;
        float timer = 0;
        float timeSet = Random.Range(1.6f, 2.4f);
        float lerpTimer = 0;
        float lerpTime = 0.05f;
        float timerBellySound = 0;
        float fullness = this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Full[0]) * 0.01f;
        // Example: a fullness of 0.3 oscillates between 0.26 and 0.3. A nearly empty belly bulges
        // up instead of in.
        float fullnessLerp = fullness > 0.04f ? fullness - 0.04f : fullness + 0.04f;
        if (this.personName == PersonName.Ligeska)
        {
            fullnessLerp = fullness > 0.16f ? fullness - 0.16f : fullness + 0.16f;
        }
        bool complete = false;
        // Mode 1 first drops items, lengthens the shake by 1.5, shows displeasure, and forces idle
        // for its length plus 1 s.
        if (intValue == 1)
        {
            this.DropItems();
            timeSet *= 1.5f;
            this.BlendShapeLerpCoroutine(this.blendShape_Unpleased, 1f, 1f, timeSet, 3f);
            this.StateChange(State.Idle, timeSet + 1);
        }
        while (!complete)
        {
            timer += Time.deltaTime;
            lerpTimer += Time.deltaTime;
            timerBellySound -= Time.deltaTime;
            if (timerBellySound <= 0)
            {
                AudioClip clip = this.audios.bellyGurgles[Random.Range(0, this.audios.bellyGurgles.Length)];
                timerBellySound = Random.Range(clip.length * 0.8f, clip.length + 0.4f);
                GameManager.AudioManager(clip, audioSource[2], 0.1f, 12f * this.SoundPredatorMultiplier, this, 1f, 0f);
            }
            if (lerpTimer >= lerpTime)
            {
                lerpTimer = 0;
                this.BlendShapeLerpCoroutine(this.blendShape_Full,
                    lerpTime * 0.8f, fullnessLerp, timeLerp2: lerpTime * 0.8f, value2: fullness);
            }

            if (timer >= timeSet)
            {
                complete = true;
            }
            yield return null;
        }
        switch (intValue)
        {
            case 0:
                this.DigestionCoroutine();
                break;
            case 1:
                // On success it plays the regurgitate animation with 16 s of idle and waits up to
                // 10 s for the animation event flag. It then removes and recounts the escapee,
                // shrinks the belly and ejects it.
                Component escapedFromBelly = this.body.belly.Regurgitate();
                if (escapedFromBelly != null)
                {
                    this.animator.SetTrigger(this.animator_Regurgitate);
                    this.StateChange(State.Idle, 16f);
                    this.BlendShapeLerpCoroutine(this.blendShape_EyesClosed, 3, 1, 7, 5);
                    this.BlendShapeLerpCoroutine(this.blendShape_Unpleased, 1, 1, 8, 3);
                    this.body.belly.regurgitate = false;
                    int capacityEscaped = 0;
                    float timeAnimation = 10f;
                    while (timeAnimation > 0)
                    {
                        timeAnimation -= Time.deltaTime;
                        if (this.body.belly.regurgitate)
                        {
                            this.body.belly.regurgitate = false;
                            GameManager.AudioManager(this.audios.vomits[Random.Range(0, this.audios.vomits.Length)],
                                            this.audioSource[1], 0.1f, 24f * this.SoundPredatorMultiplier, this, 1f, 0f);
                            this.body.belly.contains.Remove(escapedFromBelly.gameObject);
                            this.body.belly.CapacityCheck(this);
                            this.BlendShapePresetsCoroutine(-2, 0.16f, this.body.belly.capacityBulgeAmount);
                            yield return new WaitForSeconds(0.16f);
                            if (escapedFromBelly is Person)
                            {
                                Person person2 = (Person)escapedFromBelly;
                                person2.PickUp(this, -2);
                                capacityEscaped = person2.body.capacity;
                            }
                            else if (escapedFromBelly is Item)
                            {
                                Item item2 = (Item)escapedFromBelly;
                                item2.Pickup(this, -2);
                                capacityEscaped = item2.capacity;
                            }
                            break;
                        }
                        yield return null;
                    }
                    // The escaped size is fed to Process so digestTimerMax is rebuilt for what
                    // remains.
                    if (this.body.belly.process != -1)
                    {
                        this.body.belly.Process(capacityEscaped, true);
                    }

                    this.body.belly.gurgleActiveTimer = 0;
                    // Waits out the forced idle minus 4 s. Example: an event 2 s in leaves about
                    // 14 s of idle, so about 10 s.
                    yield return new WaitForSeconds(this.idleTimer - 4);
                    this.animator.SetTrigger(this.animator_Next);
                    this.body.belly.reactTimer = 0;
                }
                else
                {
                    // Without regurgitation, it just burps and cuts struggle pressure to 40%.
                    this.BlendShapePresetsCoroutine(-2, 0.08f, -1f, 0);
                    this.SoundBurp();
                    this.body.belly.gurgleActiveTimer *= 0.4f;
                }
                break;
            case 2:
                // Only items and digested bodies are ejectable, never living prey. One is chosen,
                // and a second follows 0.16 s later one time in four.
                List<GameObject> ejectable = new List<GameObject>();
                for (int i = 0; i < this.body.belly.contains.Count; i++)
                {
                    if (!this.body.belly.contains[i].TryGetComponent<Person>(out Person person2) || person2.digested)
                    {
                        ejectable.Add(this.body.belly.contains[i].gameObject);
                    }
                }
                int choice = Random.Range(0, ejectable.Count);
                GameObject[] ejected = new GameObject[2] { ejectable[choice], null };
                ejectable.RemoveAt(choice);
                if (ejectable.Count > 0 && Random.Range(0, 4) == 0)
                {
                    choice = Random.Range(0, ejectable.Count);
                    ejected[1] = ejectable[choice];
                }
                int index = 0;
                while (index < ejected.Length && ejected[index] != null)
                {
                    if (index > 0)
                    {
                        yield return new WaitForSeconds(0.16f);
                    }
                    if (ejected[index].TryGetComponent<Person>(out Person person))
                    {
                        person.PickUp(this, -2);
                    }
                    else if (ejected[index].TryGetComponent<Item>(out Item item))
                    {
                        item.Pickup(this, -2);
                    }
                    this.body.belly.contains.Remove(ejected[index]);
                    index += 1;
                }
                this.body.belly.CapacityCheck(this);
                this.BlendShapePresetsCoroutine(-2, 0.04f, this.body.belly.capacityBulgeAmount);
                // Ejecting leftovers resets hunger to 200 s.
                this.body.belly.hungerTimer = 200f;
                this.SoundBurp();
                break;
        }
        this.body.belly.gurgleActiveTimer = 0f;
        this.body.belly.gurgle = false;
        yield return null;
    }
    public void DigestionCoroutine(float time = -1f)
    {
        StartCoroutine(this.Digestion(time));
    }
    /// <summary>
    /// Marks digest, starts effects, converts the contents through Belly.Digest, and shrinks the
    /// belly over timerMax while adding imprint and fat shapes. Afterwards it grants energy and
    /// hunger time and closes processing.
    /// </summary>
    private IEnumerator Digestion(float time)
    {
        this.body.belly.digest = true;
        this.body.belly.digestEffect.Play();
        if (GameManager.quality > 0)
        {
            this.body.belly.physics.enabled = true;
        }
        this.body.belly.CapacityCheck(this);
        this.body.belly.gurgleActive = false;
        this.BlendShapeLerpCoroutine(this.blendShape_Pleased, 0.2f, 1f, 0.4f, 0.4f);
        // Fat amounts are read before Digest marks the prey digested. The recount that follows
        // counts only their bones, which shrinks capacityBulgeAmount.
        float fatFromPrey = this.body.belly.preyAmount;
        float fatFromFood = this.body.belly.foodAmount;
        if (this.personName == PersonName.Tulpy)
        {
            fatFromFood /= 10f;
            fatFromPrey /= 1f;
        }
        // Example: body 100 eating prey 100 gives a good-fat gain of 60, capped at 40, and a fat
        // gain of 10, added to the current weights later.
        float goodFatIncrease = ((fatFromFood / 4f) + (fatFromPrey)) / this.body.capacity * 0.6f * 100f;
        float fatIncrease = ((fatFromFood) + (fatFromPrey / 4f)) / this.body.capacity * 0.4f * 100f;
        float goodFat = this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Good_Fat[0]);
        float fat = this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Fat[0]);
        if (goodFatIncrease > 40)
        {
            goodFatIncrease = 40;
        }
        if (fatIncrease > 16)
        {
            fatIncrease = 16;
        }
        if (this.personData.relation == Person.PersonOther.Relation.Prey)
        {
            this.personData.SetPerson(null);
        }
        // Example: a half-full belly gives (0.5 × 8 + 8) × 5 = 60 s. A positive time argument,
        // such as Ingest's 0.1, replaces it.
        float timerMax = (((float)this.body.belly.capacityCurrent / this.body.belly.capacity) * (Body.Belly.DIGESTION_TIME_SPEED * 1f) + 8f) * 5;
        // Digest returns true after removing a book or paper, so stepping back keeps the next
        // element from being skipped.
        for (int i = 0; i < this.body.belly.contains.Count; i++)
        {
            if (this.body.belly.Digest(this.body.belly.contains[i]))
            {
                i--;
            }
        }
        this.body.belly.CapacityCheck(this);
        if (time > 0)
        {
            timerMax = time;
        }
        float bellyFullAmount = this.meshRenderer[0].GetBlendShapeWeight(this.blendShape_Full[0]);
        this.BlendShapeLerpCoroutine(this.blendShape_Full, timerMax, this.body.belly.capacityBulgeAmount);
        this.BlendShapeLerpCoroutine(this.blendShape_Amused, 1, 1, timerMax + 5, 1);
        float timer = timerMax;
        bool imprintsSet = false, fatSet = false;
        while (timer > 0)
        {
            // Being eaten or dying stops digestion early, but the completion steps below still
            // run.
            if (this.state == State.Dead || this.state == State.Trapped)
            {
                break;
            }

            // Both branches share the 90% mark, so the imprints start on one frame and the fat
            // shapes on the next.
            if (!imprintsSet && timer <= (timerMax * 0.9f))
            {
                imprintsSet = true;
                float preyProportion = fatFromPrey / this.body.belly.capacity;
                if (bellyFullAmount >= 10 && preyProportion > 0.1f)
                {
                    this.BlendShapeLerpCoroutine(this.blendShape_ImprintsDigestion, timer * 0.4f, 1, timeLerp2: timer * 0.4f);
                    if (bellyFullAmount >= 30 && preyProportion > 0.3f)
                    {
                        this.BlendShapeLerpCoroutine(this.blendShape_ImprintsDigestionMore, timer * 0.4f, 1, timeLerp2: timer * 0.4f);
                    }
                }
            }
            else if (!fatSet && timer <= (timerMax * 0.9f))
            {
                fatSet = true;
                float goodFats = goodFat + goodFatIncrease;
                if (goodFats > 100)
                {
                    goodFats = 100;
                }
                float fats = fat + fatIncrease;
                if (fats > 100)
                {
                    fats = 100;
                }
                this.BlendShapeLerpCoroutine(this.blendShape_Good_Fat, (timerMax * 0.9f), goodFats * 0.01f);
                this.BlendShapeLerpCoroutine(this.blendShape_Fat, (timerMax * 0.9f), fats * 0.01f);
            }
            if (!this.audioSource[2].isPlaying)
            {
                float timerTemp = timer / timerMax;
                GameManager.AudioManager(this.audios.bellyDigest[Random.Range(0, this.audios.bellyDigest.Length)],
                this.audioSource[2], 0.02f * timerTemp, 12f * this.SoundPredatorMultiplier * timerTemp, this, 1f, 0f);
            }
            timer -= Time.deltaTime;
            yield return null;
        }
        this.audioSource[2].Stop();
        // Energy gain is (food / 2 + prey) / body capacity × 0.5, capped at 0.24. Apex predators
        // get it only in hard mode.
        if (!this.PredatorApex || GameManager.hard)
        {
            this.body.belly.energyGain += ((fatFromFood / 2f) + (fatFromPrey)) / this.body.capacity * 0.5f;
            if (this.body.belly.energyGain > 0.24f)
            {
                this.body.belly.energyGain = 0.24f;
            }
        }
        if (this.PredatorApex && fatFromPrey != 0)
        {
            this.body.belly.hungerTimer += 64f;
        }
        // Digestion buys 200 s of hunger, 264 s for an apex predator that ate prey.
        this.body.belly.hungerTimer += 200f;
        this.body.belly.ProcessingComplete();
        this.body.belly.physics.enabled = false;
        this.body.belly.digestEffect.Stop();
        this.body.belly.digest = false;
        yield return null;
    }
}
