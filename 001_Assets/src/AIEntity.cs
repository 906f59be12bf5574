/*
 * Declares the fields of one part of a networked AI character class: tuning values, cached
 * component references, timers, cover and command queues, animator parameter hashes and the
 * variables that the server replicates to clients. It holds only state, so every other part of the
 * partial class reads and writes these same fields. Members tagged SyncVar are copied from server
 * to clients by Unity's networking layer, and those with a hook name a method that runs when the
 * value arrives. Fields marked HideInInspector or NonSerialized are run-time state that is kept
 * out of the inspector or out of Unity serialization.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using UnityEngine.Assertions;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;
using Object = UnityEngine.Object;
using Vectrosity;

public partial class AIEntity : NetworkBehaviour, IVisibility, Abilities.IAbilitiesToAllowQuery, IStunable,  IPickupHandler, IDespawnInstadOfTeleport, UID.IInputActionQuery, IEffectCanHazSome, Talkable.IGetBribeAmount, ISendRemoveMessages, IMessageHandler, IRespawnable, ILoadSave, ValueListener, IEntityUi, ITrackerIconQuery, ITrackerQuery, UIEntityInfo.IInfoProvider
{
    /// <summary>
    /// Six consecutive indices from 0 to 5, all distinct; any new index added beside them must not
    /// reuse one of these values.
    /// </summary>
    private const int HasBeenScannedIdx = (int)0;
    private const int IsInvulnerableIdx = (int)1;
    private const int WarningActiveIdx = (int)2;
    private const int JammedIdx = (int)3;
    private const int PuchasedInfoIdx = (int)4;
    private const int InvisibleForWonkaIdx = (int)5;
    public float m_ThreatBase = 30f;
    public float m_ThreatWantedMultiplier;
    /// <summary>
    /// Both operands are cast to float so the division is done in floating point; with integers 1 /
    /// 150 would be 0. At this rate a reduction of 1 takes 150 seconds, so going from m_WantedMax
    /// (4) to 0 would take 600 seconds.
    /// </summary>
    private const float m_WantedReductionPerSec = (float)1 / (float)150;
    /// <summary>
    /// The out-of-danger rate is fifteen times faster than the normal one: a reduction of 1 takes
    /// 10 seconds, and 4 down to 0 takes 40 seconds.
    /// </summary>
    private const float m_WantedReductionPerSecOutOfDanger = (float)1 / (float)10;
    protected const int m_WantedMax = 4;
    /// <summary>
    /// Window in seconds, used to decide whether the entity still counts as being in combat.
    /// </summary>
    private const float m_TimeToBeConsideredInCombat = 15;

    /// <summary>
    /// Static, so one flag is shared by all AIEntity instances rather than kept per entity.
    /// </summary>
    private static bool ms_DidStaticInit;

    public Stats m_Stats;
    public float m_ThreatProgressionMultiplier = 1f;
    public float m_ChanceToBeDrunk;
    public float m_RandomFailValue;
    /// <summary>
    /// Replicated copy of a random fail value; as a SyncVar it is written on the server and copied
    /// to clients.
    /// </summary>
    [SyncVar]
    public float m_RandomFailValueNet;
    public float m_SprintEnergyDrainPerSec = 30f;
    [HideInInspector]
    public float m_TooCloseToWaypointToTurn2 = 2f;
    public float m_MaxTurnPerSecond = 90f;
    public float m_StoppingDistanceRun = 1.69f;
    public float m_StoppingDistanceWalk = 0.5f;
    public float m_StoppingDistanceSprint = 1.69f;
    public float m_StoppingDistanceSneak = 0.1f;
    private float m_CoverAngle = 75f;
    /// <summary>
    /// Not initialised here, so it holds 0 until code assigns it; the name pairs it with
    /// m_CoverAngle (75 degrees).
    /// </summary>
    private float m_CoverAngleCos;
    [HideInInspector]
    public FaceDirection m_FaceDirectionComponent;
    [HideInInspector]
    public UID m_UID;
    [HideInInspector]
    public AIWorld m_AIWorld;
    [HideInInspector]
    public Weapons m_Weapons;
    [HideInInspector]
    public Abilities m_Abilities;
    [HideInInspector]
    public Wardrobe m_Wardrobe;
    [HideInInspector]
    public Identity m_Identity;
    public CharacterController m_CharacterController; // This gets tweaked a bit at run-time depending on state.
    protected Items m_Items;
    [HideInInspector]
    public Health m_Health;
    protected OffScreenEntityTrackerUi m_OffScreenEntityTrackerUi;
    public Energy m_Energy;
    public Modifiers m_Modifiers;
    private Effects m_Effects;
    protected UIEntityInterface m_UIEntityInterface;
    [HideInInspector]
    public FakeCiv m_FakeCiv;
    protected Skills m_Skills;
    [HideInInspector]
    public Selectable m_Selectable;
    [HideInInspector]
    public Animator m_Animator;
    [HideInInspector]
    public SholderTorch m_ShoulderTorch;
    [HideInInspector]
    public AIAbilities m_AIAbilities;
    [HideInInspector]
    public CarAI m_InCar;
    [HideInInspector]
    public float m_TimeLastNav;
    public float m_ReviveSpeed = 1f;
    [HideInInspector]
    protected SceneText m_SceneText;
    public Vector3 m_StartPos; // position when AI spawned

    [SyncVar]
    public float m_SpeedAdjust = 0.5f; // this is used to modify speed of anims so they all anti-skate at different move speeds e.g. 0.5-1.5
    private int m_CountCharacterCollisions = 0;
    private int m_SelectedTurn;

    /// <summary>
    /// The Range attribute limits the inspector slider to -1 through 5; it does not clamp values
    /// that are set from code.
    /// </summary>
    [Range(-1f, 5f)]
    public int m_HijackLevelRequired = 1;

    [HideInInspector]
    public Transform m_AimTarget;
    [HideInInspector]
    public Vector3 m_AimPos;
    [HideInInspector]
    public bool m_AimEnabled; // using aim param in anim controller or not
    [HideInInspector]
    public float m_AimBlend = 0; // how much aim (1) or freeaim (0)
    [HideInInspector]
    public float m_AimYaw = 0;
    private float m_AimPitch = 0;
    [HideInInspector]
    public float m_OverrideAimYaw;
    [HideInInspector]
    public float m_OverrideAimYawTime;
    [HideInInspector]
    public float m_WeaponOutTime;
    [HideInInspector]
    public float m_DisableGunIkTimer;
    [HideInInspector]
    public float m_CurrentSpeed = 0;    // used by anim to lerp between walk/run speeds
    [HideInInspector]
    public bool m_CheapMovement = false;
    [HideInInspector]
    public INavAgent m_Locomotion;
    private Vector3 m_PrevPos;
    public Vector3 m_PrevPosMoveAI; // used by cover ai to restrict movement distance in svr frame
    [HideInInspector]
    public bool m_RootMotionOverridenByAnim = false;
    [HideInInspector]
    private float m_GunMsgTimer = 0; // gun messages ignored until this time
    [HideInInspector]
    public float m_TimeOfLastSecureMessage;
    [HideInInspector]
    public float m_TimeLastShotMessage;
    [HideInInspector]
    public float m_TimeLastShotMessage2;
    [HideInInspector]
    public float m_TimePutWeaponAway;
    [HideInInspector]
    public float m_NextOneShot;
    [HideInInspector]
    public float m_CurrentTaskImportance;
    [HideInInspector]
    public int m_AttackersCount;
    public BasicInteractable m_QueueInteract;
    [HideInInspector]
    public JobAddOn m_Job;
    [NonSerialized]
    [HideInInspector]
    public CoverNode m_CoverNode; // the cover node that this agent is heading towards or occupying
    [NonSerialized]
    public LinkedList<Pair<float, CoverNode>> m_RecentCover;
    [NonSerialized]
    [HideInInspector]
    public List<CoverNode> m_CoverPath; // the estimated cover path based upon threat = distance.

    /// <summary>
    /// Static and read-only with the value -1, and of the same long type as m_HijackerSnuid.
    /// </summary>
    public static readonly long LocalControllerSnuid = -1;
    /// <summary>
    /// Whenever the server changes this value, the hook OnHijackerChanged runs on clients.
    /// </summary>
    [SyncVar(hook = "OnHijackerChanged")]
    protected long m_HijackerSnuid;

    [SyncVar(hook = "OnSyncedMoveType")]
    protected byte m_SyncedMoveType = 1;

    public float m_BattleScore = 1;
    protected int m_RandomSeed;

    [SyncVar(hook = "OnInitialRandomSeedChanged")]
    protected int m_InitialRandomSeed;

    private AIEntity m_Arrester;
    public float m_ArrestTimer;
    public ArrestGroup m_ArrestGroup;

    [HideInInspector]
    public Vector3 m_LastLevelZeroPosition;
    // Stores a list of renderers that have been disabled/enabled by the call to
    // EnableVisuals().
    private List<MeshRenderer> m_DisabledRenderer;
    private List<SkinnedMeshRenderer> m_DisabledSkinnedRenderer;

    public bool m_DebugMe;
    public bool m_CleanUp;
    /// <summary>
    /// distance (in meters?) at which a lob explosion will kill an entity
    /// </summary>
    public float m_ExplosionKills = 0.0f; // if 0 explosions not allowed to kill

    /// <summary>
    /// Both IDs start at -1 and keep that value until a broadcast ID is stored in them.
    /// </summary>
    private int m_BroadcastIDAddAbility = -1;
    private int m_BroadcastIDRemoveAbility = -1;

    protected DirtyFlags m_DirtyFlags;
    private Cloneable m_Cloneable;

    /// <summary>
    /// Allocated at declaration, so this list is never null before any code runs.
    /// </summary>
    private List<IRemoveListener> m_Notify = new List<IRemoveListener>();
    [SyncVar(hook = "OnSyncedFlagsChanged")]
    protected byte m_SyncedFlags;
    [SyncVar]
    protected short m_BribeAmount;

    /// <summary>
    /// Interval in seconds between trespass checks; m_TresspassingCheckTimer is the matching
    /// running timer and starts at 0.
    /// </summary>
    protected float m_TimeToWaitBetweenTresspassingChecks = 3.0f;
    private Cloth m_Cloth;

    [HideInInspector]
    public GroupID m_CompoundAreaOwner = GroupID.Unknown;

    [SyncVar]
    private bool m_IsTrespassingInSecureArea;

    protected bool m_Selected;
    public ushort m_ActiveScans;
    [HideInInspector]
    public bool m_IgnoreInput;
    [EnumFlags]
    public EntityEditorFlags m_EditorFlags;
    [HideInInspector]
    public EntityFlags m_Flags;
    [HideInInspector]
    public StateStack m_Stack;
    [HideInInspector]
    public Battle m_Battle;
    [HideInInspector]
    private float m_WantedTotal;
    [HideInInspector]
    public float m_Danger;
    public float m_BattleTime;
    [HideInInspector]
    public float m_BaseSuspicious;
    [HideInInspector]
    public float m_LastTalkTime;
    public bool m_IAmAMiniMech;
    [HideInInspector]
    public bool m_IAmAGiantMech;
    [HideInInspector]
    public Vector3 m_ShuntVect;
    [HideInInspector]
    public float m_ShuntDist;

    List<ISuspicionSource> m_ISuspicionSources = new List<ISuspicionSource>();

    private float m_TresspassingCheckTimer = 0;
    [HideInInspector]
    public District m_SpawnDistrict;

    [SyncVar]
    protected short m_NameID;
    /// <summary>
    /// Readonly because a UNet sync list has to be created at declaration and must not be replaced
    /// by a new instance later.
    /// </summary>
    private readonly SyncListInt m_SyncedAbilities = new SyncListInt();   // server owned sync list
    private readonly List<int> m_RemoteClientAbilities = new List<int>(); // client owned list which represents synced object on server

    [HideInInspector]
    public Queue<CommandData> m_CommandQueue = new Queue<CommandData>();
    private Vector3 m_PreviousCommandPos = Vector3.zero;
    private Vector3 m_PreviousCommandPosUnQueued = Vector3.zero;
    /// <summary>
    /// Replicated list of vectors; m_QueuedCommandDisplayIcons is the local list of transforms
    /// beside it.
    /// </summary>
    private SyncListVector m_QueuedCommandDisplay = new SyncListVector();
    private List<Transform> m_QueuedCommandDisplayIcons = new List<Transform>();

    protected System.Action m_WantedLevelChanged;
    protected System.Action m_WarningActiveChanged;
    [HideInInspector]
    public float m_FloatSpawnDelay;

    public float m_SpawnTime = 0;
    private SaveStateAIEntity m_DeferredStateSaved;

    /// <summary>
    /// Counter that starts at 0, kept together with the saved state that is held back in
    /// m_DeferredStateSaved.
    /// </summary>
    private int m_DelaySavedState = 0;
    private float m_WantedCooldownFreezeTimer;
    private string m_LastLog;
    private int m_LastlogCount = 0;

    /// <summary>
    /// Static, so every entity shares this one list; whoever uses it must clear it and finish with
    /// it before another entity uses it.
    /// </summary>
    private static List<BlendAnimValue> toDelete = new List<BlendAnimValue>();
    /// <summary>
    /// The dictionary and the list that follows both hold BlendAnimValue entries, giving lookup by
    /// int key as well as ordered iteration.
    /// </summary>
    private Dictionary<int, BlendAnimValue> m_AnimBlendValues = new Dictionary<int, BlendAnimValue>();
    private List<BlendAnimValue> m_AnimBlendValuesList = new List<BlendAnimValue>();
    /// <summary>
    /// Two separate lists of delayed animator variables, each entry pairing a hashed name with an
    /// int value.
    /// </summary>
    private List<KeyValuePair<HashString, int>> m_DelayedAnimVars1 = new List<KeyValuePair<HashString, int>>();
    private List<KeyValuePair<HashString, int>> m_DelayedAnimVars2 = new List<KeyValuePair<HashString, int>>();
    [HideInInspector]
    public int m_DebugImportance = 1;
    private float m_PrevSuspicion;
    /// <summary>
    /// Both the ping interval and its timer start at 1 second.
    /// </summary>
    private float m_SuspicionPingTime = 1f;
    private float m_SuspicionPingTimer = 1f;
    [HideInInspector]
    public System.Collections.Generic.List<AIEntityEvent>[] m_Events = new System.Collections.Generic.List<AIEntityEvent>[21];
    /// <summary>
    /// Pending removals are stored as pairs of notification and event rather than being removed at
    /// once; m_InvokingEvents marks when events are being invoked.
    /// </summary>
    protected List<KeyValuePair<AIEventNotification, AIEntityEvent>> m_PendingEventRemovals = new List<KeyValuePair<AIEventNotification, AIEntityEvent>>();
    private uint m_ResistingArrestUid = 0;
    protected bool m_HasStarted = false; // this AI has been initialized and made it to Start().

    /// <summary>
    /// Static values shared by all entities; ms_NextTeleportDump starts at 10 seconds.
    /// </summary>
    public static float ms_PauseForNewConnection = 0;
    public static float ms_NextTeleportDump = 10.0f;
    private bool m_IsInDanger;
    private uint m_JammedID;
    private bool m_JammedModifiersAdded = false;
    [HideInInspector]
    public int m_VisFlags;
    private bool m_InvokingEvents;
    /// <summary>
    /// Static count that is shared across all instances and starts at 0.
    /// </summary>
    private static int m_TotalSpawned = 0;

    [HideInInspector]
    [SyncVar]
    public int m_EnemyDataID = 0;

    [HideInInspector]
    [SyncVar]
    public int m_SpawnCount = 0;

    /// <summary>
    /// There are five 20 cm steps in one metre; scaling by 5, rounding and dividing by 5 snaps 1.37
    /// to 1.4.
    /// </summary>
    public const float Nearest20cm = 5f;
    /// <summary>
    /// Approximate view radius of 50, kept as a constant.
    /// </summary>
    private const float ApproxViewRadius = 50f;
    private NetworkIdentity m_NetworkIdentity;
    [HideInInspector]
    public List<uint> m_PatrolAreaIDs = new List<uint>();
    [HideInInspector]
    public int m_SquadID = -1;
    public SECTR_AudioCue m_StepSfx;
    protected VIP m_Vip;
    bool m_DidCleanup;
    public bool m_DEBUG_SitStill;
    private bool m_DirtyAbilities;

    VectorLine m_Last;
    protected LineRenderer m_LineRenderer;

    protected float m_DespawnDelay = 0.1f;

    private static int ms_SearchID;

    /// <summary>
    /// Each HashString is built once from its string and shared by all instances. The string, not
    /// the field name, is what gets hashed, so it must match the animator controller parameter
    /// exactly as written here.
    /// </summary>
    public static HashString m_APSpeed = "Speed";
    public static HashString m_APGrenadeThrow = "GrenadeThrow";
    public static HashString m_APHealth = "Health";
    public static HashString m_APDead = "Dead";
    public static HashString m_APDowned = "Downed";
    public static HashString m_APisDowned = "isDowned";
    public static HashString m_APweaponStateChanged = "weaponStateChanged";
    public static HashString m_APDirection = "Direction";
    public static HashString m_APnextWaypoint = "nextWaypoint";
    public static HashString m_APweaponState = "weaponState";
    public static HashString m_APlastWeaponState = "lastWeaponState";
    public static HashString m_APcoverState = "coverState";
    public static HashString m_APstepOut = "stepOut";
    public static HashString m_APRevive = "Revive";
    public static HashString m_AProot = "root";
    public static HashString m_APShoot = "shoot";
    public static HashString m_APAim = "Aim";
    public static HashString m_APAimV = "AimV";
    public static HashString m_APKnockback = "Knockback";
    public static HashString m_APKnockforward = "Knockforward";
    public static HashString m_APFlinch = "Flinch";
    public static HashString m_APRandom = "Random";
    public static HashString m_APPDAInteract = "PDAInteract";
    public static HashString m_APCrouch = "Crouch";
    public static HashString m_APSubmit = "Submit";
    public static HashString m_APHalt = "Halt";
    public static HashString m_APInCombat = "InCombat";
    public static HashString m_APReload = "Reload";
    public static HashString m_APReloadSpeed = "reloadSpeed";
    public static HashString m_APMeleeAnim = "meleeAnim";
    public static HashString m_APMeleeTrigger = "meleeTrigger";
    public static HashString m_APChargeAnim = "chargeAnim";
    public static HashString m_APChargeTrigger = "chargeTrigger";
    public static HashString m_APSpeedAdjust = "speedAdjust";
    public static HashString m_APJump = "Jump";
    public static HashString m_APAttack = "Attack";
    public static HashString m_APMechDestroy = "mechDestroy";
    public static HashString m_APMechPounce = "mechPounce";
    public static HashString m_APKnockoff = "Knockoff";
    public static HashString m_APCharge = "charge";
    public static HashString m_APexitZipline = "exitZipline";
    public static HashString m_APZipLineFall = "ZipFall";
    public static HashString m_APZipLineSplat = "ZipSplat";
    public static HashString m_APZipLineStart = "ZipStart";
    public static HashString m_APCivilian = "civilian";
    public static HashString m_APQueued = "queued";
    public static HashString m_APArrested = "arrested";
    public static HashString m_APShunt = "shunt";
    public static HashString m_APShuntDirection = "shuntDir";
    public static HashString m_APShunter = "shunter";
    public static HashString m_APMelee = "melee";
    public static HashString m_APMeleeReactForward = "meleeReactForward";
    public static HashString m_APMeleeReactBackward = "meleeReactBackward";
    public static HashString m_APGuard = "guard";
    public static HashString m_APStunned = "stunned";
    public static HashString m_APStunnedTrigger = "stunnedTrigger";
    public static HashString m_APPatrolWait = "PatrolWait";
    public static HashString m_APCarDoorOpenL = "CarDoorOpenL";
    public static HashString m_APCarDoorOpenR = "CarDoorOpenR";
    public static HashString m_APCarDoorCloseL = "CarDoorCloseL";
    public static HashString m_APCarDoorCloseR = "CarDoorCloseR";
    public static HashString m_APEnterCarL = "EnterCarL";
    public static HashString m_APEnterCarR = "EnterCarR";
    public static HashString m_APExitCarL = "ExitCarL";
    public static HashString m_APExitCarR = "ExitCarR";
    public static HashString m_APCowerEnter = "CowerEnter";
    public static HashString m_APCowerExit = "CowerExit";
    public static HashString m_APSuspectEnter = "SuspectEnter";
    public static HashString m_APSuspectSearch = "SuspectSearch";
    public static HashString m_APSuspectExit = "SuspectExit";
    public static HashString m_APTalk = "Talk";
    /// <summary>
    /// The hashed string here differs from the field name, and it must stay exactly as the
    /// controller spells it.
    /// </summary>
    public static HashString m_APSuppressed = "Supressed";
    public static HashString m_APDeploy = "Deploy";
    public static HashString m_APSniperSetupCoolDownModifier = "SniperSetupCoolDownModifier";
    public static HashString m_APValrafenL_Gun = "valrafenLeftHandFiring";
    public static HashString m_APValrafenR_Gun = "valrafenRightHandFiring";
    public static HashString m_APValrafenChest_Gun = "valrafenChestFiring";
    public static HashString m_APValrafenHead_Gun = "valrafenHeadFiring";
    public static HashString m_APWake = "Wake";
    public static HashString m_APSleep = "Sleep";
    public static HashString m_APEmergencyStop = "EmergencyStop";
    /// <summary>
    /// The field names and the hashed strings differ for these two; the strings are what identify
    /// the controller entries.
    /// </summary>
    public static HashString m_APValrafenDramaticOpenChest = "TransitionMinigunChest";
    public static HashString m_APValrafenDramaticOpenHead = "TransitionMinigunHead";
    public static HashString m_APDropPodExit = "dropPodExit";

    /// <summary>
    /// Holds 54 animator state paths, each written as "Layer.State"; in "Idle_to_Run/Sprint" the
    /// slash is part of the layer name and is not a separator.
    /// </summary>
    private string[] m_StateNames = new string[]
    {
        "Blend Tree.Sprint_01",
        "Sprint_State.Sprint BlendTree",
        "Sprint_State.T_Run_Idle",
        "Sprint_State.T_Run_90_L",
        "Sprint_State.T_Run_135_L",
        "Sprint_State.T_Run_180_L",
        "Sprint_State.T_Run_90_R",
        "Sprint_State.T_Run_135_R",
        "Sprint_State.T_Run_180_R",
        "OneHand.Idle_01",
        "Walk_State.Walk_01",
        "Walk_State.T_Idle_Walk_90_L",
        "Walk_State.T_Idle_Walk_135_L",
        "Walk_State.T_Idle_Walk_180_L",
        "Walk_State.T_Idle_Walk_90_R",
        "Walk_State.T_Idle_Walk_135_R",
        "Walk_State.T_Idle_Walk_180_R",
        "Idle_to_Run/Sprint.T_Idle_Run",
        "Idle_to_Run/Sprint.T_Idle_Run_45_L_BlendTree",
        "Idle_to_Run/Sprint.T_Idle_Run_90_L_BlendTree",
        "Idle_to_Run/Sprint.T_Idle_Run_135_L_BlendTree",
        "Idle_to_Run/Sprint.T_Run_180_L_BlendTree",
        "Idle_to_Run/Sprint.T_Idle_Run_45_R_BlendTree",
        "Idle_to_Run/Sprint.T_Idle_Run_90_R_BlendTree",
        "Idle_to_Run/Sprint.T_Idle_Run_135_R_BlendTree",
        "Idle_to_Run/Sprint.T_Run_180_R_BlendTree",
        "Run_State.T_Run_45_L",
        "Run_State.T_Run_90_L",
        "Run_State.T_Run_135_L",
        "Run_State.T_Run_180_L",
        "Run_State.T_Run_45_R",
        "Run_State.T_Run_90_R",
        "Run_State.T_Run_135_R",
        "Run_State.T_Run_180_R",
        "Run_State.T_Run_Idle",
        "Run_State.Run_BlendTree",
        "Cover_State.Cover_Step_L",
        "Cover_State.T_Cover_Step_In_L",
        "Cover_State.T_Cover_Step_Out_L",
        "Cover_State.Idle_Cover_L",
        "Cover_State.Idle_Cover_Low_L",
        "Cover_State.T_Cover_Low_Step_In_L",
        "Cover_State.T_Cover_Low_Step_Out_L",
        "Cover_State.Cover_Step_Low_L",
        "Cover_State.Cover_Step_R",
        "Cover_State.T_Cover_Step_In_R",
        "Cover_State.T_Cover_Step_Out_R",
        "Cover_State.Idle_Cover_R",
        "Cover_State.Idle_Cover_Low_R",
        "Cover_State.T_Cover_Low_Step_In_R",
        "Cover_State.T_Cover_Low_Step_Out_R",
        "Cover_State.Cover_Step_Low_R",
        "Cover_State.Run_Low_Cover",
        "Cover_State.Walk_Low_Cover"
    };

    protected float m_EyeOffsetHeightFromFloor = 1.8f; // was 1.6f but the dinguses look way too small when they look at flashlight.
    protected float m_EyeOffsetHeightFromFloorForShoot = 1.8f; // was 1.6f but the dinguses look way too small when they look at flashlight.
    /// <summary>
    /// Replicated list of ability states, allocated at declaration.
    /// </summary>
    protected SyncListAbilityStates m_AbilityStates = new SyncListAbilityStates();
    /// <summary>
    /// Network-created states keyed by int, held locally on each instance.
    /// </summary>
    private Dictionary<int, State> m_RecentCreatedNetworkStates = new Dictionary<int, State>();

    [SyncVar(hook = "OnCurrentWeaponTypeChanged")]
    private WeaponType m_CurrentWeaponTypeSynced = WeaponType.Max;


    private bool m_ReceivedLiveUpdate;
    [SyncVar(hook = "OnHealthSyncChanged")]
    private byte m_HealthSync;

    [SyncVar]
    private byte m_ReviveAmount;
    [SyncVar]
    private float m_MaxHealth;
    [SyncVar(hook = "OnHealthStateChanged")]
    private byte m_HealthState;
    [SyncVar(hook = "WantedTotalSyncHook")]
    byte m_WantedTotalSynced;
    private Coroutine m_LerpCoroutine;

    /// <summary>
    /// Distance thresholds for movement sync: 1 for sending, 2 on the client, and 20 before a
    /// correction is made.
    /// </summary>
    private float m_MovementSendThreshold = 1f;
    private float m_ClientThreshold = 2f;
    private float m_Error;
    private float m_CorrectionErrorThreshold = 20f;

    /// <summary>
    /// Both times start at -1, which is below any elapsed game time, until a position is recorded.
    /// </summary>
    private float m_LastValidPositionTime = -1.0f;
    private float m_LastServerPositionRecievedTime = -1.0f;
    private NetworkPosition m_NetworkPosition;
    private int m_SyncFlags;
    /// <summary>
    /// Sync periods in seconds: 0.3 gives about 3.3 position updates a second and 0.5 gives 2
    /// rotation updates a second.
    /// </summary>
    private float m_ServerSyncPosPeriod = 0.3f;
    private float m_ServerSyncRotPeriod = 0.5f;
    /// <summary>
    /// Handles to the running sync coroutines, kept so they can be stopped later; both are null
    /// until started.
    /// </summary>
    private Coroutine m_ServerSyncPosRoutine;
    private Coroutine m_ServerSyncRotRoutine;
}
