/*
 * Central AI registry and message scheduler for the scene. AddAI puts an entity into its group's
 * linked list, into one layer of a 100 by 100 cell spatial grid and into the ID dictionaries;
 * RemoveAI undoes all of these and neutralises pending messages that mention the entity. Each
 * Update, ProcessMessages turns queued messages into time-stamped deliveries, chosen by squad, by
 * specific target, or by radius, group mask and line of sight. ProcessDelayedMessages then hands
 * each one over once the internal clock passes its due time. Update also refreshes the focus
 * points that drive vehicle relocation and the fog hiding done by the UpdateCull coroutine.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using System.Collections;
using UnityEngine.Networking;

/// <summary>
/// MonoBehaviour with a static instance: Get returns whichever AIWorld last ran Awake.
/// </summary>
public class AIWorld : MonoBehaviour
{
    /// <summary>
    /// Stored as half the cone angle in radians: 2π × 144/360/2 = 2π × 0.2 ≈ 1.257, the value
    /// passed to HasLOS throughout this class.
    /// </summary>
    public const float m_StandardEnemyFOVRad = (2f * Mathf.PI) * (144.0f / 360.0f / 2f); // FOV of 144
    /// <summary>
    /// Same half-angle form: 2π × 108/360/2 = 2π × 0.15 ≈ 0.942 radians.
    /// </summary>
    public const float m_TurretFOVRad = (2f * Mathf.PI) * (108.0f / 360.0f / 2f); //  FOV of 108
    public Material m_FallBackMaterial;
    public Transform m_AmmoBox;
    /// <summary>
    /// calcArrayPos divides world X by this and then adds it, so each grid cell spans 50 world
    /// units and cell 50 begins at world X 0.
    /// </summary>
    const float m_ScaleX = 50;
    /// <summary>
    /// Same scale on Z, so with the 100 rows of m_Height the grid covers world Z from -2500 to
    /// 2500; positions further out clamp into the edge row.
    /// </summary>
    const float m_ScaleZ = 50;
    /// <summary>
    /// Number of grid columns; calcArrayPos clamps X cells to 0..99, so positions beyond the
    /// covered band land in the border column.
    /// </summary>
    const float m_Width = 100;
    const float m_Height = 100;
    /// <summary>
    /// Size of m_Groups and m_GroupsDeleted and the third dimension of m_Spatial; a GroupID cast to
    /// int must stay below this or indexing throws.
    /// </summary>
    const int m_MaxGroupCount = 22;
    /// <summary>
    /// Number of pooled result lists that the single-group FindGroup rotates through.
    /// </summary>
    const int MAX_LIST_IN_USE = 10;

    public static int m_VehicleMask = 0; // note this are set in start
    public static int m_ShootMask = 0; // note this are set in start
    /// <summary>
    /// Like m_ShootMask but without the character, shield, vehicle and cover-proxy layers, and with
    /// LOSBlockerOnly added.
    /// </summary>
    public static int m_ShootMaskNoPeople = 0;
    public static int m_GroundMask = 0;
    public static int m_SceneryMask = 0;
    public static int m_CharacterOnly = 0;
    public static int m_CharacterAndCars = 0;
    /// <summary>
    /// Holds a layer index rather than a bit mask; Awake stores LayerMask.NameToLayer("Debug")
    /// here.
    /// </summary>
    public static int m_DebugLayer = 0;

    public static int m_AttackableGroupIDMask = 393228;
    public static int m_DamageableGroupIDMask = 407614;

    private static AIWorld m_Instance;
    /// <summary>
    /// Internal clock for message scheduling, advanced in Update. Delayed-message due times are
    /// compared against it rather than against Unity's time.
    /// </summary>
    private float m_Time;
    [HideInInspector]
    public int m_ParkedCount;

    public float m_ZipWireOffset = -2f;

    /// <summary>
    /// Static mirror of m_StandardEnemyVisionRange, copied every Update so code without an AIWorld
    /// reference can read it; it stays zero until the first Update.
    /// </summary>
    public static float ms_StandardEnemyVisionRange;
    /// <summary>
    /// Overwritten from m_StandardEnemyHearingRange on every Update, so this initializer only holds
    /// until the first frame.
    /// </summary>
    public static float ms_StandardEnemyHearingRange = 40;
    /// <summary>
    /// A hearing range beyond any distance on the map (4000 units a side); a thousand times it is
    /// an importance that outweighs any task.
    /// </summary>
    public static float ms_InfinityHearingRange = 10000f;
    /// <summary>
    /// Updated each frame by Update in reverse index order; EraseBeforeLoad cleans up every group
    /// and empties the list.
    /// </summary>
    public List<ArrestGroup> m_ArrestGroups = new List<ArrestGroup>();

    /// <summary>
    /// Focus points, rebuilt every frame by CalculateBubbleMids and never left empty, because the
    /// world origin is added when no fog mid is found. The bubble radii below are measured from
    /// these points.
    /// </summary>
    [HideInInspector]
    public List<Vector3> m_Mids = new List<Vector3>();
    /// <summary>
    /// Outer and inner bubble radii for people; m_BubbleInner is the radius passed to
    /// TileMap.FindTeleport when civilians are placed.
    /// </summary>
    public float m_BubbleOuter = 65;
    public float m_BubbleInner = 55;
    /// <summary>
    /// UpdateBubbleForCars relocates any moving car that is farther than this from every focus
    /// point.
    /// </summary>
    public float m_BubbleOuterCars = 200;
    /// <summary>
    /// Base radius for placing vehicles. New cars are tried at this value plus 30; relocated cars
    /// are tried at this plus 30, or plus 200 when placement may be anywhere.
    /// </summary>
    public float m_BubbleInnerCars = 100;
    public float m_BubbleInvisible = 20;

    public float m_SquadSpawnDistance = 100;

    public float m_StandardEnemyVisionRange = 20;
    public float m_StandardEnemyHearingRange = 40;
    public float m_ScaleSuspicion = 70;

    public float m_FlankRadius = 4;
    public bool m_LookForFlanking;
    public float m_FlankingMaxRetreatDistance;

    public string m_DebugName;

    public float m_ProbabilityOfATalkInteraction = 0.2f;
    public float m_ProbabilityOfACorpTalkInteraction = 0.2f;
    public float m_SearchRadiusForChat = 10;

    public float m_TalkDistance = 1;
    public float m_TalkMaxTime = 5;

    public float m_InterogateMaxTime = 12;

    /// <summary>
    /// Start sets this from the quality level: 10, 20, 30 and 30 for levels 0 to 3. Any other level
    /// keeps the inspector value.
    /// </summary>
    public int m_civsToSpawnCount = 100;
    /// <summary>
    /// Cap on the vehicles that Update spawns; Start clamps it to 35, and ResetCarCount sets it to
    /// 10.
    /// </summary>
    public int m_CarsToSpawn = 10;

    public System.Collections.Generic.List<int> m_CorpInterogateCivs;
    public System.Collections.Generic.List<int> m_CivsInterogated;
    public System.Collections.Generic.List<int> m_CivsChat;

    public Transform m_MapIconAgentOP;
    public Transform m_MapIconEnemyOP;
    public Transform m_MapIconCivOP;
    public Transform m_MapIconVipOP;
    public Transform m_MapIconCar;
    public DMMapIcon m_MapIconCCTV;
    public DMMapIcon m_MapIconATM;
    public DMMapIcon m_MapIconATMHacked;
    public DMMapIcon m_MapIconBeacon;
    public DMMapIcon m_MapIconBeaconLocation;
    public DMMapIcon m_MapIconRespawnBeacon;
    public DMMapIcon m_JammerIcon;
    public DMMapIcon m_JammerIconInactive;
    public DMMapIcon m_MapIconDisabled;
    public DMMapIcon m_MapIconDestroyed;
    public DMMapIcon m_MapIconHacked;

    /// <summary>
    /// Messages waiting for the next ProcessMessages pass. Each was IncRef'd when added and is
    /// DecRef'd once dispatched, after which the list is cleared.
    /// </summary>
    private List<Message> m_Messages = new List<Message>();
    /// <summary>
    /// Broadcast recipients. AddAI registers every entity that has an AIEntity, and RemoveAI
    /// unregisters it.
    /// </summary>
    private List<IMessageHandler> m_Receivers = new List<IMessageHandler>();
    /// <summary>
    /// Per-receiver deliveries, each carrying an absolute due time on the m_Time clock.
    /// </summary>
    private List<DelayedMessage> m_DelayedMessages = new List<DelayedMessage>();
    /// <summary>
    /// Scratch list reused by ProcessDelayedMessages so that entries can be removed after the
    /// foreach over m_DelayedMessages has finished.
    /// </summary>
    private List<DelayedMessage> removeMe = new List<DelayedMessage>();
    /// <summary>
    /// Spatial grid indexed [cell X, cell Z, group]. SpatialPut creates cell lists lazily, so a
    /// null entry means nothing of that group has ever been put in that cell.
    /// </summary>
    private List<UID>[, ,] m_Spatial = new List<UID>[100, 100, m_MaxGroupCount];
    /// <summary>
    /// Cell each entity was last put in, keyed by UID.GetID(). Moves and removals use it to reach
    /// the entity's list without searching the grid.
    /// </summary>
    private Dictionary<uint, AIGridRef> m_GridRefLookup = new Dictionary<uint, AIGridRef>();
    /// <summary>
    /// Every registered entity per group, in registration order. A slot stays null until the first
    /// AddAI for that group.
    /// </summary>
    private LinkedList<UID>[] m_Groups = new LinkedList<UID>[m_MaxGroupCount];
    /// <summary>
    /// Entities removed from each group. UpdateCull clears a group's list when it starts scanning
    /// that group, then skips any entries added while it yields.
    /// </summary>
    private List<UID>[] m_GroupsDeleted = new List<UID>[m_MaxGroupCount];
    /// <summary>
    /// Civilians removed by RemoveAI, recorded in addition to the per-group deleted list.
    /// </summary>
    private List<UID> m_GroupsCivsDeleted = new List<UID>();

    /// <summary>
    /// Objects paired with a Time.timeSinceLevelLoad deadline; Update destroys each object once its
    /// deadline has passed.
    /// </summary>
    private List<KeyValuePair<GameObject, float>> m_LineDraws = new List<KeyValuePair<GameObject, float>>();

    public CivilianAI[] m_CivTemplate;
    /// <summary>
    /// Weighted civilian choices. Each entry's m_Red_Ind_Grid_CBD holds one weight per district
    /// slot, and GetRandomCivTemplate reads the slot for the current district.
    /// </summary>
    public CivilianSpawn[] m_CivTemplateWeighted;

    public CarAI[] m_CarTemplate;
    /// <summary>
    /// Count of vehicles that Update has spawned; spawning continues until it reaches
    /// m_CarsToSpawn.
    /// </summary>
    public int m_CarsSpawned = 0;

    public AgentAI m_SoldierPrefab;
    public AgentAI m_SupportPrefab;
    public AgentAI m_AssassinPrefab;
    public AgentAI m_HackerPrefab;
    /// <summary>
    /// Filled by InitAgentPrefabs during Awake from the four agent prefab fields above.
    /// </summary>
    public Dictionary<AgentAI.AgentClass, AgentAI> m_AgentPrefabs;

    public Material m_LineMaterial;

    public float m_AIEntitySlopeDegrees = 80;

    public float m_RememberLastSeenPositionTime = 40;
    public List<string> m_RoadNames;
    public List<GorePart> m_Gore;

    public Transform m_CoverDebug;

    public List<Material> m_MaterialsForceKeep;

    protected List<AIEntity> m_HijackedEntities = new List<AIEntity>();
    /// <summary>
    /// Static shortcut that goes through Get(), so it throws a NullReferenceException if no AIWorld
    /// has run Awake yet.
    /// </summary>
    public static Dictionary<AgentAI.AgentClass, AgentAI> AgentPrefabs { get { return Get().m_AgentPrefabs; } }
    /// <summary>
    /// Number of RenderBubble components found in Start, or 1 when Start had to add one itself.
    /// </summary>
    [HideInInspector]
    public int m_RBCount = 0;

    /// <summary>
    /// Guards the one-time load-or-spawn branch at the start of Update.
    /// </summary>
    private bool m_SpawnDone = false;
    /// <summary>
    /// Sum of m_BaseSpawnWeight over the non-null civilian templates, computed in Awake and used by
    /// GetRandomCivIndexToSpawn.
    /// </summary>
    private int m_BaseSpawnWeightTotal = 0;

    public bool m_Loading = false;
    public bool m_LoadingDisableAddUID = false;

    /// <summary>
    /// Entity lookup by UID.GetID(), filled by AddUID.
    /// </summary>
    Dictionary<uint, UID> m_IDtoUIDDictionary;
    /// <summary>
    /// Lookup by m_StaticUniqueID. Only non-zero static IDs are entered.
    /// </summary>
    Dictionary<uint, UID> m_SUIDtoUIDDictionary;
    /// <summary>
    /// Lookup by network instance id, filled by AddNUID.
    /// </summary>
    Dictionary<uint, UID> m_NIDtoUIDDictionary;
    public bool m_LoadFromSave;
    /// <summary>
    /// Running counter appended to the names of spawned civilians.
    /// </summary>
    private int m_SpawnCivCount;

    /// <summary>
    /// Called by OnAiEntityUpdate with each entity that reports an update, whenever a handler is
    /// subscribed.
    /// </summary>
    protected System.Action<AIEntity> m_AiEntityUpdate;

    /// <summary>
    /// Client focus positions. CalculateBubbleMids refreshes them on the server, and
    /// GetNearestClientVisibleDist reads them.
    /// </summary>
    [HideInInspector]
    public List<Vector3> m_ClientFocus = new List<Vector3>();

    /// <summary>
    /// Coroutines started by DoOutroRoutine; StopOutroRoutine stops them and clears the list.
    /// </summary>
    protected List<Coroutine> m_OutroRoutines = new List<Coroutine>(); 

    /// <summary>
    /// Current grenade-dodge probability. GrenadeThrown raises it, it is capped at
    /// m_GrenadeMaxDodgeProbability, and Update decays it back toward its starting value.
    /// </summary>
    private float m_ProbabilityGrenadeDodge = 0.1f;
    /// <summary>
    /// Floor for the decay, copied from the starting probability in Awake.
    /// </summary>
    private float m_MinProbabilityGrenadeDodge = 0.1f;
    public float m_GrenadeDodgeProbChangePerThrow = 0.2f;
    /// <summary>
    /// Seconds needed for the probability to fall by 1.0. Update subtracts deltaTime divided by
    /// this each frame, so at 100 a rise of 0.2 takes 20 seconds to decay.
    /// </summary>
    public float m_GrenadeDodgeProbTimeToDecay = 100f;
    public float m_GrenadeMaxDodgeProbability = 0.9f;

    /// <summary>
    /// Filter used by the grid queries: an entity is kept only when this returns true.
    /// </summary>
    public delegate bool CheckValid(UID _uid);

    /// <summary>
    /// Group masks (bits of 1 &lt;&lt; GroupID) for FindMask.
    /// </summary>
    public static class Filters
    {
        /// <summary>
        /// Bit for the civilian group. FindMask and the mask overload of FindGroup test bit 1
        /// &lt;&lt; group for each group.
        /// </summary>
        public const int Civillian = 1 << (int)GroupID.Civs;
    }
    public float ProbabilityGrenadeDodge { get { return m_ProbabilityGrenadeDodge; } }

    public System.Action<AIEntity> AiEntityUpdate
    {
        get { return m_AiEntityUpdate; }
        set { m_AiEntityUpdate = value; }
    }

    /// <summary>
    /// The lookup dictionaries are created in the constructor, so they already exist before Awake
    /// runs.
    /// </summary>
    public AIWorld()
    {
        m_IDtoUIDDictionary = new Dictionary<uint, UID>();
        m_SUIDtoUIDDictionary = new Dictionary<uint, UID>();
        m_NIDtoUIDDictionary = new Dictionary<uint, UID>();
    }

    public CivilianAI[] CivTemplates { get { return m_CivTemplate; } }

    /// <summary>
    /// Number of registered entities in the group, or 0 when the group has never had a member.
    /// </summary>
    public int GetGroupCount(GroupID _group)
    {
        if (m_Groups[(int)_group] != null)
            return m_Groups[(int)_group].Count;

        return 0;
    }
    /// <summary>
    /// Same count, but entities carrying a TurretAI component are skipped; the whole group is
    /// walked on every call.
    /// </summary>
    public int GetGroupCountNoTurret(GroupID _group)
    {
        if (m_Groups[(int)_group] != null)
        {
            int count = 0;

            foreach (UID u in m_Groups[(int)_group])
            {
                if (u.GetComponent<TurretAI>() == null)
                {
                    count++;
                }
            }
            return count;
        }

        return 0;
    }

    /// <summary>
    /// Returns the instance stored in Awake; null before any AIWorld has awoken.
    /// </summary>
    public static AIWorld Get()
    {
        return m_Instance;
    }

    /// <summary>
    /// Queues the message for the next ProcessMessages pass with no extra delay. The IncRef here is
    /// balanced by the DecRef after dispatch.
    /// </summary>
    public void AddMessage(Message _msg)
    {
        _msg.IncRef();
        m_Messages.Add(_msg);
        _msg.m_ExtraDelay = 0;
    }

    /// <summary>
    /// Schedules a message _delay seconds ahead. Without a specific target, it joins the broadcast
    /// queue with _delay as extra delay, which ProcessMessages adds on top of travel and reaction
    /// time. With a target, it bypasses ProcessMessages and goes straight into the delayed list,
    /// due at m_Time + _delay. No reaction time is added, and no task-importance check happens
    /// until delivery.
    /// </summary>
    public void AddDelayedMessage(float _delay, Message _msg)
    {
        if (_msg.m_ToSquad != 0)
            Debug.LogError(" unexpected message to squad " + _msg.m_Type);

        // A DEFERRED_CLEANUP message immediately takes its source out of the groups, the grid, the
        // handler list and the ID lookup; ProcessDelayedMessages destroys the GameObject when the
        // message comes due.
        if (_msg.m_Type == EventMessageType.DEFERRED_CLEANUP)
        {
            UID uid = _msg.m_Source.GetComponent<UID>();
            RemoveAI(uid, uid.m_Group);
        }

        if (_msg.m_SpecificTarget == null)
        {
            _msg.IncRef();
            m_Messages.Add(_msg);
            _msg.m_ExtraDelay = _delay;
        }
        else
        {
            _msg.IncRef();
            AIEntity debug = _msg.m_SpecificTarget as AIEntity;
            if (DebugOptions.ms_DebugEnabled && debug != null)
            {
                debug.Log(" queued delayed message " + _msg.m_Type + " delay " + _delay);
            }
            m_DelayedMessages.Add(DelayedMessage.Create(_msg, _delay + m_Time, _msg.m_SpecificTarget));
        }
    }

    public bool CheckHandler(IMessageHandler _handler)
    {
        if (m_Receivers.Contains(_handler))
            return true;
        return false;

    }

    /// <summary>
    /// AddAI calls this for each entity with an AIEntity. Broadcast messages in ProcessMessages are
    /// offered to every handler in this list.
    /// </summary>
    public void AddMessageHandler(IMessageHandler _handler, ulong _types)
    {
        if (m_Receivers.Contains(_handler))
            Debug.LogError(" Double add handler" + _handler);

        m_Receivers.Add(_handler);
    }

    /// <summary>
    /// RemoveAI calls this; an error is logged if the handler was not registered.
    /// </summary>
    public void RemoveMessageHandler(IMessageHandler _handler)
    {
        if (!m_Receivers.Contains(_handler))
            Debug.LogError(" Double Remove handler" + _handler);

        m_Receivers.Remove(_handler);
    }

    /// <summary>
    /// Orders delayed messages by absolute due time, earliest first, in the shape of a Comparison.
    /// </summary>
    public int compare(DelayedMessage c1, DelayedMessage c2)
    {
        return c1.m_Delay.CompareTo(c2.m_Delay);
    }

    /// <summary>
    /// Used on a pure client's first frame instead of spawning: every CarAI already in the scene
    /// that is not parked gets SetParked.
    /// </summary>
    private void FlagExistingCarsAsParked()
    {
        CarAI[] cars = FindObjectsOfType<CarAI>();

        foreach (CarAI car in cars)
        {
            if (!car.m_Parked)
            {
                car.SetParked();
            }
        }
    }

    /// <summary>
    /// Only refreshes the focus points; no civilians or cars are created here.
    /// </summary>
    private void SpawnCivsAndCars()
    {
        CalculateBubbleMids();
    }

    /// <summary>
    /// Runs DoSpawn on each SpawnAgent component found in the scene, then on each
    /// SpawnPrefabAtStart.
    /// </summary>
    public void SpawnAgents()
    {
        SpawnAgent[] spaps = FindObjectsOfType<SpawnAgent>();
        foreach (SpawnAgent s in spaps)
        {
            s.DoSpawn();
        }

        SpawnPrefabAtStart[] spops = FindObjectsOfType<SpawnPrefabAtStart>();
        foreach (SpawnPrefabAtStart s in spops)
        {
            s.DoSpawn();
        }
    }

    /// <summary>
    /// For each requested class, an agent that already exists is teleported to the beacon.
    /// Otherwise the class prefab from AgentPrefabs is spawned at the beacon's best teleport point.
    /// A class missing from AgentPrefabs throws KeyNotFoundException.
    /// </summary>
    public void SpawnAgentsAt(AgentAI.AgentClass[] agentsToSpawn, RelayBeacon relayBeacon)
    {
        foreach (AgentAI.AgentClass agentClass in agentsToSpawn)
        {
            var existingAgent = AgentAI.GetAgent(agentClass);

            if (existingAgent)
            {
                relayBeacon.TeleportEntityHere(existingAgent);
            }
            else
            {
                GameObject prefab = AIWorld.AgentPrefabs[agentClass].gameObject;
                Transform pos = relayBeacon.GetBestTeleportPointTransform(prefab.transform);
                AgentAI.Spawn(prefab, pos.position, pos.rotation);
            }
        }
    }


    /// <summary>
    /// Looks for a point on a circle around one of the focus points. With _anyPointInRadius, it
    /// returns at once a point 5 to _radius from the first mid, with no tile or overlap test.
    /// Otherwise the point lies exactly _radius from a mid and is rejected if its tile is secure,
    /// if it is outside the current district, or if it is within _radius - 5 of any other mid. When
    /// every round fails, _out is Vector3.zero and the result is false.
    /// </summary>
    private bool GetRandomPointOutsideBubble(float _radius, bool _anyPointInRadius, out Vector3 _out, int _tries)
    {
        do
        {
            foreach (Vector3 p in m_Mids)
            {
                float a = Random.Range(0, 2 * Mathf.PI);
                bool inMesh = false;
                float rad = _radius;

                if (_anyPointInRadius)
                {
                    rad = Random.Range(5, _radius);
                }
                // Unit vector in the XZ plane for angle a; below it is scaled by rad and offset by
                // the mid.
                Vector3 pos = new Vector3(Mathf.Cos(a), 0, -Mathf.Sin(a));

                pos = pos * rad + p;

                if (_anyPointInRadius)
                {
                    _out = pos;
                    return true;
                }

                if (TileMap.Get() && TileMap.Get().IsTileSecure(pos))
                {
                    continue;
                }
                if (TileMap.Get() && TileMap.Get().GetDistrict(pos) != ProgressionManager.Get().CurrentDistrict)
                {
                    continue;
                }

                foreach (Vector3 p1 in m_Mids)
                {
                    // Skips the mid the point was generated around, since only overlap with the
                    // other bubbles matters.
                    if (p1 == p)  continue;

                    Vector3 delta = pos - p1;
                    delta.y = 0;
                    // Example: _radius 130 rejects any point closer than 125 to another mid,
                    // measured flat because y is zeroed.
                    if (delta.magnitude < _radius - 5.0f)
                    {
                        inMesh = true;
                        break;
                    }
                }

                if (!inMesh)
                {
                    _out = pos;
                    return true;
                }
            }

            // _tries counts full passes over m_Mids; with 5 passes and 2 mids, up to 10 candidates
            // are tested.
            _tries--;
        }
        while (_tries > 0);

        _out = new Vector3();
        return false;
    }

    /// <summary>
    /// Weighted pick by district. The current district minus one, clamped to 0..3, selects which
    /// weight in each entry's m_Red_Ind_Grid_CBD applies; entries with too short an array add no
    /// weight. A random value in [0, total] is walked against the running sum. For example, weights
    /// 2, 3, 5 and a roll of 0.45 give 4.5, which the sum passes at 5 on the second entry. The
    /// base-weight fallback is reached when the weighted list is empty.
    /// </summary>
    public AIEntity GetRandomCivTemplate()
    {
        int district = (int)Manager.GetProgressionManager().CurrentDistrict;
        district--;
        district = Mathf.Clamp(district, 0, 3);
        float weightTotal = 0;
        int i;
        for (i = 0; i < m_CivTemplateWeighted.Length; i++)
        {
            if (m_CivTemplateWeighted[i].m_Red_Ind_Grid_CBD.Length > district)
                weightTotal += m_CivTemplateWeighted[i].m_Red_Ind_Grid_CBD[district];
        }

        float weightRandom = Random.value * weightTotal;
        weightTotal = 0;
        for (int j = 0; j < m_CivTemplateWeighted.Length; j++)
        {
            if (m_CivTemplateWeighted[j].m_Red_Ind_Grid_CBD.Length > district)
                weightTotal += m_CivTemplateWeighted[j].m_Red_Ind_Grid_CBD[district];

            if (weightTotal >= weightRandom)
            {
                return m_CivTemplateWeighted[j].m_Civ;
            }
        }

        return m_CivTemplate[GetRandomCivIndexToSpawn()];
    }

    /// <summary>
    /// Finds an instance's template index by getting a component of the template array's element
    /// type from it and looking that component up in m_CivTemplate. Returns -1 with a warning when
    /// the object has no such component.
    /// </summary>
    public int GetCivPrefabIndex(GameObject go)
    {
        var arrayType = m_CivTemplate.GetType().GetElementType();
        var civAiTypeComponent = go.GetComponent(arrayType);

        if (civAiTypeComponent == null)
        {
            Debug.LogWarning(string.Format("{0} has no component {1}", go, arrayType));
            return -1;
        }

        return m_CivTemplate.IndexOf(civAiTypeComponent);
    }

    /// <summary>
    /// Returns null for any index at or past the end of m_CivTemplate.
    /// </summary>
    public GameObject GetCivPrefab(int index)
    {
        return index >= m_CivTemplate.Count() ? null : m_CivTemplate[index].gameObject;
    }

    /// <summary>
    /// Does nothing under the debug no-civs option. Otherwise it asks TileMap for a teleport spot
    /// around the focus points at radius m_BubbleInner. If one is found, a civilian from
    /// GetRandomCivTemplate is taken from the TrashMan pool, given a numbered name, notified
    /// through every IRespawnable on it, and set to patrol.
    /// </summary>
    private void SpawnCivilianAtBubbleInner(bool _spawnInBubble)
    {
        if (DebugOptions.Get() != null && DebugOptions.Get().m_NoCivs)
        {
            return;
        }

        Vector3 bestnear;
        bool found;
        Vector3 pos = TileMap.Get().FindTeleport(m_Mids, m_BubbleInner, out found, _spawnInBubble, out bestnear);
        if (found)
        {
            GameObject go = TrashMan.spawn(GetRandomCivTemplate().gameObject, pos);
            CivilianAI ent = go.GetComponent<CivilianAI>();
            ent.transform.name = ent.transform.name + " " + m_SpawnCivCount++;

            IRespawnable[] irespawnables = ent.gameObject.GetInterfaces<IRespawnable>();
            foreach (IRespawnable irespawnable in irespawnables)
                irespawnable.Respawned(false);

            ent.SetPatroling();
        }
    }

    /// <summary>
    /// Relocates an existing moving car onto the road network. It picks a point around a focus
    /// point (radius m_BubbleInnerCars + 30, or + 200 with _anywhere) and snaps it to the nearest
    /// traffic edge within 100. Spots within 15 of either edge end, or within 10 of another
    /// vehicle, are rejected. The result is whatever the car's own Teleport returns.
    /// </summary>
    private bool TryAndGetCarTelelportPos(CarAI _car, bool _anywhere)
    {
        Vector3 bestnear;

        if (GetRandomPointOutsideBubble(m_BubbleInnerCars + (_anywhere ? 200 : 30), _anywhere, out bestnear, 5))
        {
            float bestnextAlong;
            TrafficNode bestnext = null;
            TrafficEdge n = TrafficNode.FindNearestTrafficEdge(bestnear, out bestnextAlong, 100, false, false);
            if (n == null)
                return false;

            TrafficNode node = n.m_StartNode;
            bestnext = n.m_EndNode;

            if (node != null)
            {
                Vector3 pos;
                // bestnextAlong is the fraction along the edge from start node to end node, so 0.5
                // lands at the edge's midpoint.
                pos = Vector3.Lerp(node.transform.position, bestnext.transform.position, bestnextAlong);
                if ((pos - bestnext.transform.position).magnitude <= 15)
                    return false;

                if ((pos - node.transform.position).magnitude <= 15)
                    return false;

                List<UID> others = FindGroup(GroupID.Vehicle, pos, 10);

                if (others.Count == 0 && _car.Teleport(pos, node, bestnext, bestnextAlong))
                {
                    return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Server-only spawn of a new moving car, using the same road snapping and spacing checks as
    /// TryAndGetCarTelelportPos. The template is chosen round-robin by the current vehicle count;
    /// for example, 7 vehicles and 3 templates pick template 1. The car is flagged unparked and
    /// marked m_CarSpawned around its network spawn.
    /// </summary>
    private bool SpawnVehicleAtBubbleInner(bool _spawnInBubble, float _radius)
    {
        if (DebugOptions.Get() != null && DebugOptions.Get().m_NoCars)
        {
            return false;
        }

        // Server network only code
        if (!NetworkServer.active)
            return false;


        Vector3 bestnear;

        if (GetRandomPointOutsideBubble(_radius + 30, _spawnInBubble, out bestnear, 5))
        {
            float bestnextAlong;
            TrafficNode bestnext = null;
            TrafficEdge n = TrafficNode.FindNearestTrafficEdge(bestnear, out bestnextAlong, 100, false, false);
            if (n == null)
                return false;

            TrafficNode node = n.m_StartNode;
            bestnext = n.m_EndNode;

            if (node != null)
            {
                Vector3 pos;
                pos = Vector3.Lerp(node.transform.position, bestnext.transform.position, bestnextAlong);
                if ((pos - bestnext.transform.position).magnitude <= 15)
                    return false;

                if ((pos - node.transform.position).magnitude <= 15)
                    return false;

                int indx = GetGroupCount(GroupID.Vehicle);
                List<UID> others = FindGroup(GroupID.Vehicle, pos, 10);

                if (others.Count == 0)
                {
                    CarAI c1 = (CarAI)Instantiate(m_CarTemplate[(indx % m_CarTemplate.Length)], pos, Quaternion.identity);
                    c1.Networkm_Parked = false;
                    SrNetworkManager.Spawn(c1.gameObject);

                    c1.transform.name = c1.transform.name + " " + indx;
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        c1.Log(" aiworld spawn " + pos + "  best " + node + " bestNext " + bestnext + " bestALong " + bestnextAlong);
                    }
                    c1.m_CarSpawned = true;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Weighted pick over m_BaseSpawnWeight, using the total computed in Awake. Each weight is
    /// subtracted in turn from a roll between 0 and the total, and the first index that drives it
    /// to zero or below wins. With weights 4 and 6, a roll of 5 becomes 1 after the first weight
    /// and -5 after the second, so index 1 is chosen. If no index is found, a warning is logged and
    /// a uniform random index is returned.
    /// </summary>
    public int GetRandomCivIndexToSpawn()
    {
        int index = Mathf.FloorToInt(Random.value * m_BaseSpawnWeightTotal);
        for (int i = 0; i < m_CivTemplate.Length; i++)
        {
            index -= m_CivTemplate[i].m_BaseSpawnWeight;
            if (index <= 0)
            {
                return i;
            }
        }
        Debug.LogWarning("Civ spawn index not found properly");
        return Random.Range(0, m_CivTemplate.Length);
    }

    /// <summary>
    /// Restores the vehicle spawn cap to 10; m_CarsSpawned is not reset here.
    /// </summary>
    public void ResetCarCount()
    {
        m_CarsToSpawn = 10;

    }

    /// <summary>
    /// Registers vehicle prefabs for network spawning, allocates the FindGroup result pool and
    /// scales the civilian budget by quality level. It also makes sure a RenderBubble exists,
    /// builds the static layer masks and starts the UpdateCull coroutine. Awake has already set the
    /// instance before this runs.
    /// </summary>
    void Start()
    {
        foreach (var vehicle in m_CarTemplate)
        {
            if (vehicle != null) {
                SrNetworkManager.RegisterPrefab(vehicle.gameObject);   
            }
        }

        // The pool must be filled before the first FindGroup call, which would otherwise receive a
        // null list from m_FindGroupReturnList.
        for (int i = 0; i < MAX_LIST_IN_USE; ++i)
        {
            m_FindGroupReturnList[i] = new List<UID>();
        }

        if (QualitySettings.GetQualityLevel() == 0)
        {
            m_civsToSpawnCount = 10;
        }
        if (QualitySettings.GetQualityLevel() == 1)
        {
            m_civsToSpawnCount = 20;
        }
        if (QualitySettings.GetQualityLevel() == 2)
        {
            m_civsToSpawnCount = 30;
        }
        if (QualitySettings.GetQualityLevel() == 3)
        {
            m_civsToSpawnCount = 30;
        }

        if (m_CarsToSpawn > 35)
        {
            m_CarsToSpawn = 35;
        }

        ResetCarCount();

        // When the scene has no RenderBubble, one is added to this object; otherwise the first one
        // found is enabled and the total count is recorded.
        RenderBubble[] rb = FindObjectsOfType<RenderBubble>();
        if (rb.Length == 0)
        {
            gameObject.AddComponent<RenderBubble>();
            m_RBCount = 1;
        }
        else
        {
            m_RBCount = rb.Length;
            rb[0].enabled = true;
        }

        // Each layer name is turned into a layer index, shifted into its bit, and OR-ed into one
        // mask. LayerMaskSafe.NameToLayer is used for every layer here.
        m_ShootMask = 1 << LayerMaskSafe.NameToLayer("GroundScenery") |
            1 << LayerMaskSafe.NameToLayer("DynamicObjects") |
            1 << LayerMaskSafe.NameToLayer("CharacterInCover") |
            1 << LayerMaskSafe.NameToLayer("Characters") |
            1 << LayerMaskSafe.NameToLayer("Cover") |
            1 << LayerMaskSafe.NameToLayer("Default") |
            1 << LayerMaskSafe.NameToLayer("Scenery") |
            1 << LayerMaskSafe.NameToLayer("SceneryYawEnabled") |
            1 << LayerMaskSafe.NameToLayer("Ground") |
            1 << LayerMaskSafe.NameToLayer("Shield") |
            1 << LayerMaskSafe.NameToLayer("Vehicles") |
            1 << LayerMaskSafe.NameToLayer("PopOutOfCoverProxy")
            ;

        m_ShootMaskNoPeople = 1 << LayerMaskSafe.NameToLayer("GroundScenery") |
            1 << LayerMaskSafe.NameToLayer("DynamicObjects") |
            1 << LayerMaskSafe.NameToLayer("Cover") |
            1 << LayerMaskSafe.NameToLayer("Default") |
            1 << LayerMaskSafe.NameToLayer("Scenery") |
            1 << LayerMaskSafe.NameToLayer("SceneryYawEnabled") |
            1 << LayerMaskSafe.NameToLayer("Ground") |
            1 << LayerMaskSafe.NameToLayer("LOSBlockerOnly");

        m_GroundMask = 1 << LayerMaskSafe.NameToLayer("GroundScenery") |
            1 << LayerMaskSafe.NameToLayer("Ground");

        m_SceneryMask = 1 << LayerMaskSafe.NameToLayer("Scenery") |
            1 << LayerMaskSafe.NameToLayer("SceneryYawEnabled");

        m_VehicleMask = 1 << LayerMaskSafe.NameToLayer("Vehicles");

        m_CharacterOnly = 1 << LayerMaskSafe.NameToLayer("CharacterInCover") |
            1 << LayerMaskSafe.NameToLayer("Characters");

        // Union of the character layers and the vehicle layer, built from the two masks above, so
        // it must come after them.
        m_CharacterAndCars = m_CharacterOnly | m_VehicleMask;

        GameObject[] replayables = GameObject.FindGameObjectsWithTag("Agent");
        if (replayables.Length > 0)
            SetFocus(replayables[0].transform.position);

        // Starts the endless fog-culling loop, which waits one second before its first pass.
        StartCoroutine(UpdateCull());
    }

    /// <summary>
    /// Delivers the due entries in m_DelayedMessages. Entries whose receiver was nulled by
    /// RemoveAI, or reports WasRemoved, are dropped. An entry is due once its time is below m_Time.
    /// A due DEFERRED_CLEANUP destroys the source object; types ordered after DEFERRED_CLEANUP are
    /// delivered unconditionally, and earlier types only when the receiver can replace its current
    /// task at that importance. Removals are applied after the loop, and each one releases a
    /// message reference and frees the entry.
    /// </summary>
    private void ProcessDelayedMessages()
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            VelleZo.ScreenLog("ai", " Delayed Messages " + m_DelayedMessages.Count);
        }

        removeMe.Clear();

        foreach (DelayedMessage d in m_DelayedMessages)
        {
            if (d.m_Receiver == null || d.m_Receiver.WasRemoved())
            {
                removeMe.Add(d);
                continue;
            }

            if (d.m_Delay < m_Time)
            {
                removeMe.Add(d);
                if (d.m_Message.m_Type == EventMessageType.DEFERRED_CLEANUP)
                {
                    Debug.Log(" DEFERRED_CLEANUP message " + transform.name);
                    Manager.Destroy(d.m_Message.m_Source.gameObject);
                }
                else if (d.m_Message.m_Type > EventMessageType.DEFERRED_CLEANUP || d.m_Receiver.CanReplaceTask(d.m_Message.m_Importance, false))
                {
                    if (d.m_Message.m_SpecificTarget != null && d.m_Receiver != d.m_Message.m_SpecificTarget)
                        Debug.LogError("Message sent to specific receiver " + d.m_Message.m_SpecificTarget + "but someone else getting it " + d.m_Receiver);
                    d.m_Receiver.HandleMessage(d.m_Message);
                }
                else
                {
                    AIEntity e = d.m_Receiver as AIEntity;
                    if (e != null)
                    {
                        e.Log(" Ignore delayed message because cant replace task " + d.m_Message.m_Type + " pri " + d.m_Message.m_Importance + " ent task pri " + e.m_CurrentTaskImportance);
                    }
                }
            }

        }

        foreach (DelayedMessage m in removeMe)
        {
            m.m_Message.DecRef();
            m_DelayedMessages.Remove(m);
            m.Free();
        }
    }

    /// <summary>
    /// Dispatches every queued message, then clears the queue and runs ProcessDelayedMessages. Each
    /// message becomes one DelayedMessage per chosen receiver, due at reaction time + m_Time +
    /// extra delay, with travel time added for broadcasts. Messages marked IGNORE_THIS_MESSAGE by
    /// RemoveAI are skipped but still DecRef'd.
    /// </summary>
    private void ProcessMessages()
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            VelleZo.ScreenLog("ai", " Total m_DelayedMessages messages " + m_DelayedMessages.Count);
            VelleZo.ScreenLog("ai", " Total Message.DebugInfo " + Message.DebugInfo());
            VelleZo.ScreenLog("ai", " Total DelayedMessage.DebugInfo " + DelayedMessage.DebugInfo());
        }
        foreach (Message m in m_Messages)
        {
            if (m.m_Ref <= 0)
            {
                Debug.LogError(" message being processed with 0 ref count index: " + m.m_Type + " type " + m.m_Type);
            }

            if (m.m_Type == EventMessageType.IGNORE_THIS_MESSAGE)
            {
                continue;
            }

            // Squad messages go to every squad member except the sender, provided that member can
            // take on a task of that importance.
            if (m.m_ToSquad != 0)
            {
                List<UID> members = SquadManager.Get().GetSquadMembers(m.m_ToSquad);
                foreach (UID id in members)
                {
                    if (id.transform == m.m_Source)
                        continue;

                    AIEntity aid = id.GetComponent<AIEntity>();
                    if (aid is CivilianAI)
                    {
                        Debug.LogError(aid.name + " how did a civilian get a squad message tosquad: " + m.m_ToSquad + " ent " + aid.m_SquadID);
                    }

                    IMessageHandler h = id.GetComponent<AIEntity>();

                    if (h.CanReplaceTask(m.m_Importance, true))
                    {
                        if (h.WasRemoved())
                            Debug.LogError("Message dest was removed " + h);

                        if (m.m_Cause != null && m.m_Cause.GetComponent<AIEntity>() != null)
                        {
                            if (m.m_Cause.GetComponent<AIEntity>().WasRemoved() || m.m_Source.GetComponent<AIEntity>() != null)
                            {
                                if (m.m_Source.GetComponent<AIEntity>().WasRemoved())
                                {
                                    Debug.LogError(" dest source/cause was removed " + m);
                                }
                            }
                        }
                        m_DelayedMessages.Add(DelayedMessage.Create(m, h.GetNSReactionTime() + m_Time + m.m_ExtraDelay, h));
                    }
                }
            }
            else if (m.m_SpecificTarget != null)
            {
                // A targeted message is scheduled if the target can replace its current task;
                // otherwise it is passed to WitnessMessage so the target can still take note of
                // it.
                if (m.m_SpecificTarget.CanReplaceTask(m.m_Importance, false))
                {
                    if (m.m_SpecificTarget.WasRemoved())
                        Debug.LogError("SpecificTarget message dest was removed " + m.m_SpecificTarget + " message type "+ m.m_Type);

                    if (m.m_Cause != null && m.m_Source != null && m.m_Cause.GetComponent<AIEntity>() != null)
                    {
                        if (m.m_Cause.GetComponent<AIEntity>().WasRemoved() || m.m_Source.GetComponent<AIEntity>() != null)
                        {
                            if (m.m_Source.GetComponent<AIEntity>().WasRemoved())
                            {
                                Debug.LogError(" dest source/cause was removed " + m);
                            }
                        }
                    }

                    m_DelayedMessages.Add(DelayedMessage.Create(m, m.m_SpecificTarget.GetNSReactionTime() + m_Time + m.m_ExtraDelay, m.m_SpecificTarget));
                }
                else
                {
                    WitnessMessage(m, m.m_SpecificTarget, m.m_SpecificTarget as AIEntity, 7.777f);
                }
            }
            else
            {
                // Broadcast: each registered handler whose group mask matches, and which is not
                // the cause itself, is tested for radius, deafness and line of sight.
                foreach (IMessageHandler h in m_Receivers)
                {
                    AIEntity debugAISrcTarget = null;
                    if (h.ValidGroupMask(m.m_GroupMask) && h.GetTransform() != m.m_Cause)
                    {
                        if (DebugOptions.ms_DebugEnabled)
                        {
                            if (debugAISrcTarget != null)
                            {
                                if (m.m_Type == EventMessageType.SQUAD_MEMBER_ENTERS_COMBAT)
                                {
                                    Debug.Log("SQUAD_MEMBER_ENTERS_COMBAT should only be sent to squad");
                                }
                                if (m.m_Type == EventMessageType.RESIST_ARREST)
                                {
                                    Debug.Log("resist arrest");
                                }
                            }
                        }
                        Vector3 pos = h.GetPosition();
                        float dist = (m.m_Pos - pos).magnitude;

                        if (h.CanReplaceTask(m.m_Importance, true))
                        {
                            if (dist < m.m_Radius)
                            {
                                bool deafTaskFail = false;

                                // A deaf handler cannot act on a heard SHOT_FIRED or
                                // NOISE_DANGER_LOUD, so for that handler these messages get
                                // through only by passing the line-of-sight test that follows.
                                if (h.IsDeaf())
                                {
                                    if (m.m_Type == EventMessageType.SHOT_FIRED ||
                                            m.m_Type == EventMessageType.NOISE_DANGER_LOUD)
                                    {
                                        deafTaskFail = true;
                                    }
                                }
                                if (m.m_Source == null)
                                {
                                    Debug.LogError(" process message with null source " + m.m_Type + " m.cause " + m.m_Cause);
                                }
                                else if ((!m.m_PerformLOS && !deafTaskFail) || (dist < m_StandardEnemyVisionRange && h.HasLOS(m.m_Source, m_StandardEnemyVisionRange, m_StandardEnemyFOVRad, false, false, false, true)))
                                {
                                    // Heard messages (those needing no LOS) are dropped when
                                    // either the listener or the message position is inside a
                                    // silent volume, unless the listener can actually see the
                                    // source.
                                    if (!m.m_PerformLOS)
                                    {
                                        if (Projectile.InSilentVolume(h.GetPosition()) || Projectile.InSilentVolume(m.m_Pos))
                                        {
                                            // case where agent is in the silent volume but can see the source in this case just process the message
                                            if (!h.HasLOS(m.m_Source, m_StandardEnemyVisionRange, m_StandardEnemyFOVRad, false, false, false, true))
                                            {
                                                // cant see the shot, also the task was a shot fired cause I heard it, but it was fired inside the silent volume, so dont process it    
                                                if (DebugOptions.ms_DebugEnabled && debugAISrcTarget != null)
                                                {
                                                    debugAISrcTarget.Log(" ignore message " + m.m_Type + " because we are in silence zone or soure is ");
                                                }
                                                continue;
                                            }
                                            else
                                            {
                                                if (DebugOptions.ms_DebugEnabled && debugAISrcTarget != null)
                                                {
                                                    debugAISrcTarget.Log(" Dont ignore message " + m.m_Type + " because we are in silence zone or soure is (because we have LOS)");
                                                }
                                            }
                                        }
                                    }

                                    if (!m.m_PerformLOS)
                                    {
                                        if (DebugOptions.ms_DebugEnabled && debugAISrcTarget != null)
                                        {
                                            debugAISrcTarget.Log(" Process message " + m.m_Type + " because PerformLOS=false " +
                                            "  Cimportance: " + debugAISrcTarget.m_CurrentTaskImportance + "   dist " + dist + " >= " + m.m_Radius + " from " + m.m_Cause);
                                        }
                                    }

                                    // Travel time is distance divided by the message speed. For
                                    // example, 30 units at speed 10 gives 3 seconds; reaction
                                    // time, the current clock and any extra delay are then added
                                    // to form the due time.
                                    dist /= m.GetSpeed();
                                    dist += h.GetNSReactionTime() + m_Time + m.m_ExtraDelay;

                                    // Removed participants are only logged when debugging is
                                    // enabled; the message is still scheduled, and
                                    // ProcessDelayedMessages drops it later if the receiver
                                    // reports WasRemoved.
                                    if (h.WasRemoved() || (m.m_Cause != null && m.m_Cause.GetComponent<AIEntity>() != null && m.m_Cause.GetComponent<AIEntity>().WasRemoved() || m.m_Source.GetComponent<AIEntity>() != null && m.m_Source.GetComponent<AIEntity>().WasRemoved()))
                                    {
                                        AIEntity cause = null;
                                        AIEntity src = null;
                                        if (m.m_Cause != null)
                                        {
                                            cause = m.m_Cause.GetComponent<AIEntity>();
                                        }
                                        if (m.m_Source != null)
                                        {
                                            src = m.m_Source.GetComponent<AIEntity>();
                                        }
                                        if (DebugOptions.ms_DebugEnabled)
                                        {
                                            Debug.LogError(" dest or cause or source was removed " + h + " m type " + m.m_Type + " cause " + cause + " src " + src);

                                            Debug.LogError(" " + h.WasRemoved() + "cause Entity was removed " + (m.m_Cause.GetComponent<AIEntity>() != null && m.m_Cause.GetComponent<AIEntity>().WasRemoved()) + " source was revmoved " + (m.m_Source.GetComponent<AIEntity>() != null && m.m_Source.GetComponent<AIEntity>().WasRemoved()));
                                        }
                                    }
                                    m_DelayedMessages.Add(DelayedMessage.Create(m, dist, h));
                                }
                                else
                                {
                                    if (debugAISrcTarget != null && DebugOptions.ms_DebugEnabled)
                                    {
                                        debugAISrcTarget.Log(" ignore message " + m.m_Type + " because Faioled LOS " +
                                        "  Cimportance: " + debugAISrcTarget.m_CurrentTaskImportance + "  because dist " + dist + " >= " + m.m_Radius + " from " + m.m_Cause);
                                    }
                                }
                            }
                            else
                            {
                                if (debugAISrcTarget != null && DebugOptions.ms_DebugEnabled)
                                {
                                    debugAISrcTarget.Log(" ignore message " + m.m_Type + " because we are too far away " +
                                    "  Cimportance: " + debugAISrcTarget.m_CurrentTaskImportance + "  because dist " + dist + " >= " + m.m_Radius + " from " + m.m_Cause);
                                }
                            }
                        }
                        else
                        {
                            // witness the task but we are doing something more important
                            if (dist < m.m_Radius)
                            {
                                // A handler that is busy but in range still witnesses the event
                                // when no LOS is required, when the source is gone, or when it can
                                // see the source within vision range.
                                if (!m.m_PerformLOS || !m.m_Source || (dist < m_StandardEnemyVisionRange && h.HasLOS(m.m_Source, m_StandardEnemyVisionRange, m_StandardEnemyFOVRad, false, false, false, true)))
                                {
                                    if (debugAISrcTarget != null && DebugOptions.ms_DebugEnabled)
                                    {
                                        debugAISrcTarget.Log(" ignore message " + m.m_Type + " because we are doing something more important " +
                                          debugAISrcTarget.m_CurrentTaskImportance + " but add witness because dist " + dist + " < " + m.m_Radius + " from " + m.m_Cause);
                                    }

                                    WitnessMessage(m, h, debugAISrcTarget, dist);
                                }
                                else
                                {
                                    if (debugAISrcTarget != null && DebugOptions.ms_DebugEnabled)
                                    {
                                        debugAISrcTarget.Log(" ignore message (dont even witness) " + m.m_Type + " because we failed LOS and doing something more important " +
                                          debugAISrcTarget.m_CurrentTaskImportance + " but didnt add witness because LOS failed dist " + dist + " < " + m.m_Radius + " from " + m.m_Cause);
                                    }
                                }
                            }
                            else
                            {
                                if (debugAISrcTarget != null && DebugOptions.ms_DebugEnabled)
                                {
                                    debugAISrcTarget.Log(" ignore message " + m.m_Type + " because we are doing something more important " +
                                        debugAISrcTarget.m_CurrentTaskImportance + " NO witness because dist " + dist + " >= " + m.m_Radius + " from " + m.m_Cause);
                                }
                            }
                        }
                    }
                }
            }

            // Releases the reference taken in AddMessage or AddDelayedMessage, whether or not any
            // receiver was found.
            m.DecRef();
        }

        m_Messages.Clear();


        // Runs after the clear, so any message queued by a handler while delayed messages are
        // being delivered waits in m_Messages until the next frame.
        ProcessDelayedMessages();
    }

    // this is to update peoples sight cache in case they saw the shooter the other time they witnessed a shot
    private void WitnessMessage(Message m, IMessageHandler mh, AIEntity ent, float dist)
    {
        // If the handler does not consume the witness itself, an AIEntity gets one extra HasLOS
        // call against the source. This happens only when its faction has not recorded the cause
        // (or the shooter, for BEEN_SHOT) in the last 3 seconds. Causes from the entity's own
        // group are ignored.
        if (!mh.WitnessMessage(m))
        {
            if (mh is AIEntity)
            {
                AIEntity aimh = mh as AIEntity;

                Transform t = m.m_Cause;
                if (m.m_Type == EventMessageType.BEEN_SHOT)
                {
                    t = m.m_Source;
                }
                AIEntity tAIE = null;

                if (t != null)
                {
                    tAIE = t.GetComponent<AIEntity>();
                }

                if (tAIE != null)
                {
                    if (aimh.m_Group != tAIE.m_Group)
                    {
                        LastSeenInfo lsi = FactionManager.GetFaction(aimh.m_Group).GetLastSeenInfoForID(tAIE.m_UID.GetID());
                        if (lsi == null || Time.timeSinceLevelLoad - lsi.m_LastSeenTime > 3)
                        {
                            mh.HasLOS(m.m_Source, m_StandardEnemyVisionRange, m_StandardEnemyFOVRad, false, false, false, false);
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Empties both message queues, then cleans up and removes every arrest group; called from the
    /// first reset pass.
    /// </summary>
    private void EraseBeforeLoad()
    {
        m_Messages.Clear();
        m_DelayedMessages.Clear();

        foreach (ArrestGroup ag in m_ArrestGroups)
        {
            ag.CleanUp();
        }
        m_ArrestGroups.Clear();
    }

    public bool HasUID(uint _now)
    {
        return m_IDtoUIDDictionary.ContainsKey(_now);
    }

    /// <summary>
    /// Removing a key that is not present is logged only when debugging is enabled, and is
    /// otherwise ignored.
    /// </summary>
    public void RemoveUID(uint _now, UID _uid)
    {
        if (!m_IDtoUIDDictionary.ContainsKey(_now))
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Debug.LogError("Trying to remove entity that doesnt exist" + _uid + " with key " + _now + ". Key doesnt exists.");
            }
            return;
        }

        m_IDtoUIDDictionary.Remove(_now);
    }

    /// <summary>
    /// Registers the entity by runtime ID, refusing duplicates with an error, and also by its
    /// static unique ID when that ID is non-zero. The same UID appearing twice under its static ID
    /// only draws a warning in debug. A different UID already holding that static ID is logged as
    /// an error, and the earlier entry is kept. In either case the runtime-ID entry added above
    /// remains.
    /// </summary>
    public void AddUID(uint _now, UID _uid)
    {
        if (m_IDtoUIDDictionary.ContainsKey(_now))
        {
            Debug.LogError("Trying to add entity " + _uid + " with key " + _now + ". Key already exists.");
            return;
        }
        m_IDtoUIDDictionary.Add(_now, _uid);

        if (_uid.m_StaticUniqueID != 0)
        {
            if (m_SUIDtoUIDDictionary.ContainsKey(_uid.m_StaticUniqueID))
            {
                if (m_SUIDtoUIDDictionary[_uid.m_StaticUniqueID] == _uid)
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Debug.LogWarning("We added ourselves twice to SUID dictionary " + _uid + " with SUID key " + _uid.m_StaticUniqueID + ". Key already exists. from " + m_SUIDtoUIDDictionary[_uid.m_StaticUniqueID], _uid.gameObject);
                    }
                    return;
                }
                Debug.LogError("Trying to add entity " + _uid + " with SUID key " + _uid.m_StaticUniqueID + ". Key already exists. from " + m_SUIDtoUIDDictionary[_uid.m_StaticUniqueID], _uid.gameObject);
                return;
            }
            m_SUIDtoUIDDictionary.Add(_uid.m_StaticUniqueID, _uid);
        }
    }

    /// <summary>
    /// Copies the NetworkIdentity's netId onto the UID the first time only; later calls find
    /// m_NetID already set and do nothing. If the netId is already in the dictionary, the first UID
    /// registered under it is kept.
    /// </summary>
    public void AddNUID(UID _uid)
    {
        NetworkIdentity net = _uid.GetComponent<NetworkIdentity>();
        if (net != null && _uid.m_NetID == NetworkInstanceId.Invalid)
        {
            _uid.m_NetID = net.netId;

            if (m_NIDtoUIDDictionary.ContainsKey(_uid.m_NetID.Value))
            {
                if (DebugOptions.ms_DebugNetEnabled)
                {
                    Debug.LogError(_uid.transform + "DUPLICATE register NID " + net.netId.Value);
                }
            }
            else
            {
                m_NIDtoUIDDictionary.Add(_uid.m_NetID.Value, _uid);
            }
        }
        else if (net == null)
        {
            Debug.LogError("UID has no NetworkId " + _uid);
        }
    }

    /// <summary>
    /// Removes the entry by the stored netId; m_NetID itself is left unchanged on the UID.
    /// </summary>
    public void RemoveNUID(UID _uid)
    {
        if (_uid.m_NetID != NetworkInstanceId.Invalid && m_NIDtoUIDDictionary.ContainsKey(_uid.m_NetID.Value))
        {
            m_NIDtoUIDDictionary.Remove(_uid.m_NetID.Value);
        }
    }

    /// <summary>
    /// Unregisters an entity from everything AddAI set up: faction last-seen data, its group list,
    /// the spatial grid, the broadcast handlers and the ID dictionary. Removal is also recorded in
    /// the deleted lists that UpdateCull checks. Pending delayed messages to, from or caused by the
    /// entity get a null receiver so ProcessDelayedMessages discards them. Queued messages
    /// involving it become IGNORE_THIS_MESSAGE.
    /// </summary>
    public void RemoveAI(UID _ent, GroupID _groupID)
    {

        FactionManager.Get().RemovePerpFromLastSeen(_ent.GetID());

        if (m_Groups[(int)_groupID] != null)
        {
            m_Groups[(int)_groupID].Remove(_ent);
            m_GroupsDeleted[(int)_groupID].Add(_ent);

            if (_groupID == GroupID.Civs)
            {
                m_GroupsCivsDeleted.Add(_ent);
            }
        }

        Vector3 pos = _ent.transform.position;

        if (_ent.GetComponent<AIEntity>() != null)
        {
            pos = _ent.GetComponent<AIEntity>().m_PrevPosMoveAI;
        }

        RemoveFromSpatialGrid(_ent);

        AIEntity aie = _ent.GetComponent<AIEntity>();

        if (aie != null)
        {
            RemoveMessageHandler(aie);

            foreach (DelayedMessage m in m_DelayedMessages)
            {
                if (m.m_Receiver == aie || m.m_Message.m_Cause == aie.transform || m.m_Message.m_Source == aie.transform)
                {
                    VelleZo.Log("Despawn found a delayed message " + m.m_Message.m_Type);
                    m.m_Receiver = null;
                }
            }

            foreach (Message m in m_Messages)
            {
                if (m.m_SpecificTarget == aie || m.m_Cause == aie.transform || m.m_Source == aie.transform)
                {
                    VelleZo.Log("Despawn found a message " + m.m_Type);
                    m.m_Type = EventMessageType.IGNORE_THIS_MESSAGE;
                }
            }

            m_HijackedEntities.Remove(aie);
        }

        RemoveUID(_ent.GetID(), _ent);
    }

    /// <summary>
    /// Scans every cell of every group layer (220,000 slots), which is why AddAI calls it only
    /// under the paranoid debug option.
    /// </summary>
    public bool ExistsInSpatialGrid(UID _entUid)
    {
        return m_Spatial.Cast<List<UID>>().Any(_uids => _uids != null && _uids.Contains(_entUid));
    }

    /// <summary>
    /// Maps a world position to grid cell indices in x and z, with y set to 0: divide by 50, add
    /// 50, clamp to 0..99 and floor. For example, x = -1200 gives -24 + 50 = 26, so cell 26; x =
    /// 5000 gives 150, which is clamped to 99.
    /// </summary>
    public Vector3 calcArrayPos(Vector3 _pos)
    {
        Vector3 _A;
        _A.y = 0;
        _A.x = _pos.x / m_ScaleX + m_ScaleX;
        _A.z = _pos.z / m_ScaleZ + m_ScaleZ;

        _A.x = Mathf.Floor(Mathf.Clamp(_A.x, 0, m_Width - 1));
        _A.z = Mathf.Floor(Mathf.Clamp(_A.z, 0, m_Height - 1));

        return _A;
    }

    /// <summary>
    /// Registers an entity. Creates the group's lists on first use and appends the entity to the
    /// group; a turret already present is reported instead of being added again. Then puts it in
    /// the spatial grid, registers its AIEntity as a message handler and, when asked, enters its ID
    /// in the lookup dictionary. A caller passing false must register the ID some other way for
    /// GetUID to find it.
    /// </summary>
    public void AddAI(UID _ent, bool _addUIDToDictionary)
    {
        int gr = (int)_ent.m_Group;

        if (DebugOptions.ms_DebugEnabledParanoid )  
        {
            if(ExistsInSpatialGrid(_ent))
            {
                Debug.LogErrorFormat("{0} already exists in spatial grid", _ent.name);
            }
        }

        if (m_Groups[gr] == null)
        {
            m_Groups[gr] = new LinkedList<UID>();
            m_GroupsDeleted[gr] = new List<UID>();
        }

        if ( _ent.GetComponent<TurretAI>() != null && m_Groups[gr].Contains(_ent))
        {
            UnityEngine.Debug.LogError(" _ent  allready exists in group " + _ent.transform.name);
        }
        else
        {
            m_Groups[gr].AddLast( _ent );
        }

        SpatialPut(_ent);

        AIEntity aie = _ent.GetComponent<AIEntity>();

        if (aie != null)
        {
            AddMessageHandler(aie, (ulong)0);
        }

        UID uid = _ent.transform.GetComponent<UID>();
        if (uid != null)
        {
            if ( _addUIDToDictionary)
            {
                uint id = _ent.GetID();
                AddUID( id, _ent );
            }
        }
    }

    private AIGridRef CalcSpatialGridRef(UID _ent)
    {
        return CalcSpatialGridRef(_ent, _ent.transform.position, null);
    }

    private AIGridRef CalcSpatialGridRef(UID _ent, AIGridRef _existingGridRef)
    {
        return CalcSpatialGridRef(_ent, _ent.transform.position, _existingGridRef);
    }

    /// <summary>
    /// Returns the existing reference unchanged when the position still falls in the same cell and
    /// group, which lets MoveAITo detect a move that needs no work; otherwise a new reference is
    /// built.
    /// </summary>
    private AIGridRef CalcSpatialGridRef(UID _ent, Vector3 _newPosition, AIGridRef _existingGridRef)
    {
        Vector3 arrayPos = calcArrayPos(_newPosition);

        // Short circuit if we are in the same grid
        if (_existingGridRef != null && _existingGridRef.Match((int)arrayPos.x, (int)arrayPos.z, (int)_ent.m_Group))
        {
            return _existingGridRef;
        }

        return new AIGridRef((int)arrayPos.x, (int)arrayPos.z, (int)_ent.m_Group);
    }

    /// <summary>
    /// Returns the shared AIGridRef.None sentinel for unknown entities; callers test for it by
    /// reference.
    /// </summary>
    private AIGridRef LookupGridRef(UID _ent)
    {
        AIGridRef aiGridRef;
        if (m_GridRefLookup.TryGetValue(_ent.GetID(), out aiGridRef))
        {
            return aiGridRef;
        }

        return AIGridRef.None;
    }

    private void SpatialPut(UID _ent)
    {
        SpatialPut(_ent, CalcSpatialGridRef(_ent));
    }

    /// <summary>
    /// Creates the cell list on first use, appends the entity and records the cell so later moves
    /// and removals can find it.
    /// </summary>
    private void SpatialPut(UID _ent, AIGridRef _aiGridRef)
    {
        List<UID> l = m_Spatial[_aiGridRef.X, _aiGridRef.Z, _aiGridRef.Group];
        if (l == null)
            m_Spatial[_aiGridRef.X, _aiGridRef.Z, _aiGridRef.Group] = l = new List<UID>();
        l.Add(_ent);

        m_GridRefLookup[_ent.GetID()] = _aiGridRef;
    }

    /// <summary>
    /// Looks the entity up by runtime ID. A miss or a mismatched registration is logged as an
    /// error, and a miss returns null.
    /// </summary>
    public UID GetUID(uint _id)
    {
        UID uid = null;

        m_IDtoUIDDictionary.TryGetValue(_id, out uid);

        if (uid != null)
        {
            if (uid.GetID() != _id)
            {
                VelleZo.LogError(" object registered with wrong uid" + uid.name, uid.gameObject);
            }
        }
        else
        {
            VelleZo.LogError(" failed to find UID " + _id);
        }

        return uid;
    }
    /// <summary>
    /// Same lookup as GetUID but returns the entity's GraphNode; an unknown ID returns null without
    /// logging.
    /// </summary>
    public GraphNode GetGraphNode(uint _id)
    {
        UID uid = null;

        m_IDtoUIDDictionary.TryGetValue(_id, out uid);

        if (uid != null)
        {
            if (uid.GetID() != _id)
            {
                VelleZo.LogError(" object registered with wrong uid" + uid.name, uid.gameObject);
            }

            GraphNode gn = uid.GetComponent<GraphNode>();
            return gn;
        }

        return null;
    }

    /// <summary>
    /// Splits the packed long with UID.NidOrSid and, depending on the flag it returns, looks the id
    /// up either by static ID or by network ID.
    /// </summary>
    public UID GetSNID(long _id)
    {
        bool isSID;
        uint id = UID.NidOrSid(_id, out isSID);

        if (!isSID)
            return GetSUID(id);
        else
            return GetNID(id);
    }

    /// <summary>
    /// Returns null when no UID is registered under the id; otherwise returns whatever
    /// GetComponent&lt;T&gt; gives.
    /// </summary>
    public T FindFromSnid<T>(long snid) where T : Component
    {
        UID uid = GetSNID(snid);
        if (uid)
            return uid.GetComponent<T>();

        return null;
    }

    public T FindFromNid<T>(uint _nid) where T : Component
    {
        UID uid = GetNID(_nid);
        if (uid)
            return uid.GetComponent<T>();

        return null;
    }

    // !!! this should not be called in client code unless it has a valid NID
    public UID GetNID(uint _id)
    {
        UID uid = null;

        m_NIDtoUIDDictionary.TryGetValue(_id, out uid);

        if (uid != null)
        {
            if (uid.m_NetID.Value != _id)
            {
                Debug.LogError(" object registered with wrong nid" + uid.name, uid.gameObject);
            }
        }
        else
        {
            Debug.LogError(" failed to find NID " + _id);
        }

        return uid;
    }

    public UID GetSUID(uint _id)
    {
        UID uid = null;

        m_SUIDtoUIDDictionary.TryGetValue(_id, out uid);

        if (uid != null)
        {
            if (uid.m_StaticUniqueID != _id)
            {
                VelleZo.LogError(" object registered with wrong sid" + uid.name + " has sid:" + uid.m_StaticUniqueID + " was registered with sid:" + _id, uid.gameObject);
            }
        }
        else
        {
            VelleZo.LogError(" failed to find SUID " + _id);
        }

        return uid;
    }

    /// <summary>
    /// Skips the grid update when the entity has not moved at all. Any movement goes through
    /// MoveAI, which itself returns early if the cell has not changed.
    /// </summary>
    public void MoveAIFrom(UID _ent, Vector3 _previousPosition)
    {
        if (_previousPosition != _ent.transform.position)
        {
            MoveAI(_ent);
        }
    }

    /// <summary>
    /// Variant for a position not yet applied to the transform: the cell is computed from
    /// _newPosition rather than from the transform.
    /// </summary>
    public void MoveAITo(UID _ent, Vector3 _previousPosition, Vector3 _newPosition)
    {
        if (_previousPosition != _newPosition)
        {
            AIGridRef existingGridRef = LookupGridRef(_ent);
            AIGridRef newGridRef = CalcSpatialGridRef(_ent, _newPosition, existingGridRef);
            MoveAITo(_ent, newGridRef, existingGridRef);
        }
    }

    public void MoveAI(UID _ent)
    {
        AIGridRef existingGridRef = LookupGridRef(_ent);
        AIGridRef newGridRef = CalcSpatialGridRef(_ent, existingGridRef);
        MoveAITo(_ent, newGridRef, existingGridRef);
    }

    /// <summary>
    /// An entity that was never put in the grid is reported and left out, and a move within the
    /// same cell does nothing. Otherwise the entity is taken out of the old cell list and put into
    /// the new one, which also updates the lookup.
    /// </summary>
    protected void MoveAITo(UID _ent, AIGridRef _newRef, AIGridRef _existingGridRef)
    {
        if (object.ReferenceEquals(_existingGridRef, AIGridRef.None))
        {
            Debug.LogErrorFormat("{0} doesn't exist in spatial grid", _ent.name);
            return;
        }

        // Same Grid
        if (_newRef.Equals(_existingGridRef))
        {
            return;
        }

        SpatialRemove(_ent, _existingGridRef);
        SpatialPut(_ent, _newRef);
    }

    /// <summary>
    /// Logs when the entity has no recorded cell or is missing from that cell's list; its lookup
    /// entry is dropped in every case.
    /// </summary>
    private void RemoveFromSpatialGrid(UID _ent)
    {
        AIGridRef existingGridRef = LookupGridRef(_ent);
        if (object.ReferenceEquals(existingGridRef, AIGridRef.None))
        {
            Debug.LogErrorFormat("No grid ref found for {0}", _ent.name);
        }
        else if(false == SpatialRemove(_ent, existingGridRef))
        {
            Debug.LogErrorFormat("Failed to remove {0} from spatial grid", _ent.name);
        }

        m_GridRefLookup.Remove(_ent.GetID());
    }

    private bool SpatialRemove(UID _ent, AIGridRef _gridRef)
    {
        if (m_Spatial[_gridRef.X, _gridRef.Z, _gridRef.Group] == null || false == m_Spatial[_gridRef.X, _gridRef.Z, _gridRef.Group].Remove(_ent))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Total number of entries across all cell lists, returned as a string for debug output.
    /// </summary>
    private string SpatialCount()
    {
        return m_Spatial.Cast<List<UID>>().Where(_list => _list != null).Sum(_list => _list.Count).ToString();
    }

    /// <summary>
    /// May return null for a group that has never had a member.
    /// </summary>
    public LinkedList<UID> GetGroup(GroupID _groupID)
    {
        return m_Groups[(int)_groupID];
    }

    /// <summary>
    /// Linear scan of the whole group with a squared-distance test, unlike the grid-based
    /// FindGroup; a new list is built on every call.
    /// </summary>
    public List<UID> GetGroup(GroupID _groupID, Vector3 point, float radius)
    {
        List<UID> retVal = new List<UID>();

        radius *= radius;

        foreach (UID u in m_Groups[(int)_groupID])
        {
            if ((u.transform.position - point).sqrMagnitude < radius)
            {
                retVal.Add(u);
            }
        }

        return retVal;
    }

    /// <summary>
    /// Shrinks the search radius to each closer hit, so the last entity kept is the nearest one
    /// within the radius; null if there is none.
    /// </summary>
    public UID GetClosestGroup(GroupID _groupID, Vector3 point, float radius)
    {
        UID retVal = null;

        radius *= radius;
        foreach (UID u in m_Groups[(int)_groupID])
        {
            Vector3 a = u.transform.position - point;

            if (a.sqrMagnitude < radius)
            {
                radius = (u.transform.position - point).sqrMagnitude;
                retVal = u;
            }
        }

        return retVal;
    }

    /// <summary>
    /// Runs the single-group FindGroup for each GroupID whose bit is set and copies the results
    /// into a new list, so the returned list is not one of the pooled ones.
    /// </summary>
    public List<UID> FindGroup(int _groupIDMask, Vector3 _pos, float _radius, CheckValid _checkValidDelegate = null)
    {
        List<UID> _return = new List<UID>();

        foreach (GroupID g in System.Enum.GetValues(typeof(GroupID)))
        {
            if ((_groupIDMask & 1 << (int)g) > 0)
            {
                _return.AddRange(FindGroup(g, _pos, _radius, _checkValidDelegate));
            }
        }

        return _return;
    }

    /// <summary>
    /// Round-robin pool used by the single-group FindGroup; ListInUseIndex points at the next list
    /// to be reused.
    /// </summary>
    private List<UID>[] m_FindGroupReturnList = new List<UID>[MAX_LIST_IN_USE];
    private int ListInUseIndex;


    /// <summary>
    /// Returns a pooled list that is cleared and reused by the tenth call after this one, so a
    /// caller must copy any results it keeps across further queries. Only cells overlapping the
    /// square around _pos are visited. A candidate is kept when its distance is under _radius, it
    /// is not m_IgnoreMe, and the delegate accepts it; each hit gets m_WhereTargetCameFrom set to
    /// FindGroup.
    /// </summary>
    public List<UID> FindGroup(GroupID _groupID, Vector3 _pos, float _radius, CheckValid _checkValidDelegate = null, bool _debug = false)
    {
        List<UID> _return = m_FindGroupReturnList[ListInUseIndex];
        _return.Clear();
        ListInUseIndex++;

        if (ListInUseIndex >= MAX_LIST_IN_USE)
        {
            ListInUseIndex = 0;
        }

        // Corners of the square bounding the search circle; converted to cells, they bound the
        // loops. For example, _pos x 0 with radius 60 spans x -60..60, which is cells 48..51.
        Vector3 a = _pos - new Vector3(_radius, 0, _radius);
        Vector3 b = _pos + new Vector3(_radius, 0, _radius);

        a = calcArrayPos(a);
        b = calcArrayPos(b);

        for (int i = (int)a.x; i <= (int)b.x; i++)
        {
            for (int j = (int)a.z; j <= (int)b.z; j++)
            {
                if (m_Spatial[i, j, (int)_groupID] != null)
                {
                    List<UID> list = m_Spatial[i, j, (int)_groupID];

                    for (int k = 0; k < list.Count; k++)
                    {
                        UID p = list[k];
                        if (p == null)
                        {
                            VelleZo.LogErrorSQL(" null found in FindGroup " + _groupID, null);
                            continue;
                        }
                        // Distance here is measured in 3D, so height differences count, unlike in
                        // FindNearestGroup2D.
                        float dist = (_pos - p.transform.position).magnitude;
                        if (p.m_IgnoreMe == false && dist < _radius)
                        {
                            if (_checkValidDelegate == null || _checkValidDelegate(p))
                            {
                                p.m_WhereTargetCameFrom = WhereTargetCameFrom.FindGroup;
                                _return.Add(p);
                            }
                        }
                    }
                }
            }
        }

        return _return;
    }

    /// <summary>
    /// Like FindGroup, but distance is measured in the XZ plane only, and the single closest
    /// accepted entity is kept while the limit shrinks; null when nothing lies within _radius.
    /// </summary>
    public UID FindNearestGroup2D(GroupID _groupID, Vector3 _pos, float _radius, CheckValid _checkValidDelegate = null, bool _debug = false)
    {
        Vector3 a = _pos - new Vector3(_radius, 0, _radius);
        Vector3 b = _pos + new Vector3(_radius, 0, _radius);

        a = calcArrayPos(a);
        b = calcArrayPos(b);

        float dist = _radius;
        UID _return = null;
        for (int i = (int)a.x; i <= (int)b.x; i++)
        {
            for (int j = (int)a.z; j <= (int)b.z; j++)
            {
                if (m_Spatial[i, j, (int)_groupID] != null)
                {
                    List<UID> list = m_Spatial[i, j, (int)_groupID];

                    for (int k = 0; k < list.Count; k++)
                    {
                        UID p = list[k];
                        if (p == null)
                        {
                            VelleZo.LogErrorSQL(" null found in FindNearestGroup2D " + _groupID, null);
                            continue;
                        }
                        Vector3 p1 = _pos - p.transform.position;
                        p1.y = 0;

                        float d = p1.magnitude;
                        if (p.m_IgnoreMe == false && d < dist)
                        {
                            if (_checkValidDelegate == null || _checkValidDelegate(p))
                            {
                                _return = p;
                                dist = d;
                            }
                        }
                    }
                }
            }
        }

        return _return;
    }

    /// <summary>
    /// Looks only in the cell containing _pos and returns a member whose position equals _pos under
    /// Vector3 equality; if none matches, an error is logged.
    /// </summary>
    public UID FindGroupMemberAt(GroupID _groupID, Vector3 _pos)
    {
        Vector3 a = calcArrayPos(_pos);

        int i = (int)a.x;
        int j = (int)a.z;

        if (m_Spatial[i, j, (int)_groupID] != null)
        {
            List<UID> list = m_Spatial[i, j, (int)_groupID];

            if (list != null)
            {
                foreach (UID p in list)
                {
                    if (p.m_IgnoreMe == false && _pos == p.transform.position)
                    {
                        return p;
                    }
                }
            }
        }

        Debug.LogError(_groupID + " no uid at " + _pos);
        return null;
    }


    /// <summary>
    /// Builds the group bit mask from the array with Utils.Set and delegates to the mask overload.
    /// </summary>
    public List<UID> FindMask(GroupID[] _groups, Vector3 _pos, float _radius, CheckValid _checkValidDelegate = null, bool _ignoreIgnore = false)
    {
        int mask = 0;

        foreach (GroupID g in _groups)
        {
            Utils.Set((int)g, ref mask);
        }

        return FindMask(mask, _pos, _radius, _checkValidDelegate, _ignoreIgnore);
    }

    /// <summary>
    /// Grid search across several groups into one list. Each set bit i is cleared as it is handled,
    /// so the loop stops once no bits remain, and bits at or above m_MaxGroupCount are never
    /// visited. _ignoreIgnore also returns entities flagged m_IgnoreMe. Cell lists containing
    /// destroyed UIDs are logged and purged after they are scanned.
    /// </summary>
    public List<UID> FindMask(int _mask, Vector3 _pos, float _radius, CheckValid _checkValidDelegate = null, bool _ignoreIgnore = false)
    {
        float rad = _radius * _radius;
        List<UID> _all = new List<UID>();

        Vector3 a = _pos - new Vector3(_radius, 0, _radius);
        Vector3 b = _pos + new Vector3(_radius, 0, _radius);

        a = calcArrayPos(a);
        b = calcArrayPos(b);

        for (int i = 0; i < m_MaxGroupCount && _mask != 0; i++)
        {
            if ((_mask & (1 << i)) != 0)
            {
                // The (i & 31) keeps the shift inside an int; i never exceeds 21 here.
                _mask &= ~(1 << (i & 31));

                for (int k = (int)a.x; k <= (int)b.x; k++)
                {
                    for (int n = (int)a.z; n <= (int)b.z; n++)
                    {
                        List<UID> list = m_Spatial[k, n, i];
                        if (list != null)
                        {
                            bool debug = false;
                            foreach (UID p in list)
                            {
                                if (p == null)
                                {
                                    Debug.LogError(" deleted object in world layer" + i);
                                    debug = true;
                                    continue;
                                }
                                float dist = (_pos - p.transform.position).sqrMagnitude;
                                if (dist < rad)
                                {
                                    if (p.m_IgnoreMe == false || _ignoreIgnore)
                                    {
                                        if (_checkValidDelegate == null || _checkValidDelegate(p))
                                        {
                                            _all.Add(p);
                                        }
                                    }
                                }
                            }

                            if (debug)
                            {
                                Debug.LogFormat("Removing null uid entries from spatial grid at location {0},{1}", k, n);
                                list.RemoveAll(_uid => _uid == null);
                            }
                        }
                    }
                }
            }
        }
        return _all;
    }

    /// <summary>
    /// True when fewer civilians than 20 × requiredPop lie within 20 units. For example, with
    /// requiredPop 0.25, at least 5 civilians must be there for it to return false.
    /// </summary>
    public bool IsUnderPopulated(Vector3 _pos, float requiredPop)
    {
        float bubbleSize = 20f;

        List<UID> civs = FindGroup(GroupID.Civs, _pos, bubbleSize);

        if (civs.Count < bubbleSize * requiredPop)
            return true;

        if (DebugOptions.ms_DebugEnabled)
        {
            if (VelleZo.ms_DebugLevel == (int)DebugLineType.NONE)
                foreach (UID u in civs)
                {
                    VelleZo.DrawLineP(u.transform.position, _pos, Color.yellow, DebugLineType.TeleportBubble,0.3f);
                }
        }
        return false;
    }

    /// <summary>
    /// Moves an entity to a TileMap teleport spot around the given focus points, raised by 0.08. An
    /// AIEntity has its commands cleared, and it is teleported and set patrolling only if it cannot
    /// find an interaction point near the best spot. Other objects simply have their transform
    /// moved. Returns false when TileMap finds no spot.
    /// </summary>
    private bool TeleportToBubble(UID x, List<Vector3> _bubbleMids)
    {
        Vector3 pos;
        Vector3 bestnear;
        bool found;
        pos = TileMap.Get().FindTeleport(_bubbleMids, m_BubbleInner, out found, false, out bestnear);
        if (found)
        {
            AIEntity a = x.GetComponent<AIEntity>();
            pos.y = pos.y + 0.08f;
            if (a)
            {
                a.ClearCommands(false);
                if (!a.m_Stats.FindInteractionPoint(a, bestnear, 0x7fffffff, 1.0f, 0.1f, true, _bubbleMids))
                {
                    a.Teleport(pos);
                    a.SetPatroling();
                }
            }
            else
            {
                x.transform.position = pos;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Smallest straight-line distance from _pos to any client focus point; float.MaxValue when
    /// there are none.
    /// </summary>
    public float GetNearestClientVisibleDist(Vector3 _pos)
    {
        float m_dist = float.MaxValue;

        for (int i = 0; i < m_ClientFocus.Count; ++i)
        {
            Vector3 distance = m_ClientFocus[i] - _pos;
            m_dist = Mathf.Min(m_dist, distance.magnitude);
        }

        return m_dist;
    }

    /// <summary>
    /// On the server, the client focus list is refreshed first. m_Mids is then rebuilt under a lock
    /// on this object and gets the origin when the input control supplies no points, so anything
    /// iterating m_Mids always has at least one centre.
    /// </summary>
    private void CalculateBubbleMids()
    {
        if (NetworkServer.active)
        {
            // Get all client positions for the agents/players on this client - for the local map this is stored in CPPInputControl
            if (Manager.GetInputControl().m_Client != null)
            {
                // Get client positions for all clients relative to the fog of war, but we don't include the players local one.
                Manager.GetInputControl().m_Client.UpdateClientFocusPosArray(ref m_ClientFocus);

                if (DebugOptions.ms_DebugEnabled)
                {
                    foreach (Vector3 clientFocusPoint in m_ClientFocus)
                    {
                        VelleZo.ScreenLog("ClientPos", " pos " + clientFocusPoint);
                        VelleZo.DrawCircle(clientFocusPoint, 10, Color.cyan, DebugLineType.Camera);
                    }
                }
            }
        }

        AIWorld i = this;
        lock (i)
        {
            m_Mids.Clear();

            // local client code - CPPInputControl
            Manager.GetInputControl().CalcFogMids(m_Mids);

            if (m_Mids.Count == 0)
            {
                m_Mids.Add(Vector3.zero);
            }
        }
    }

    /// <summary>
    /// Compares squared XZ distances and takes one square root at the end. With mids (0,0,0) and
    /// (30,0,40) and _pos (30,5,0), the squared distances are 900 and 1600, so the result is 30.
    /// </summary>
    public float DistToFocus2D(Vector3 _pos)
    {
        float dist = float.MaxValue;
        for ( int i = 0; i < m_Mids.Count; ++i )
        {
            float xd = _pos.x - m_Mids[i].x;
            float zd = _pos.z - m_Mids[i].z;
            float curdist = xd * xd + zd * zd;

            if (curdist < dist)
                dist = curdist;
        }

        return Mathf.Sqrt( dist );
    }

    /// <summary>
    /// Runs on the server or offline only. Every moving car that is not parked, force-parked or
    /// U-turning and is at least m_BubbleOuterCars from every focus point is relocated with
    /// TryAndGetCarTelelportPos. A failed attempt is tried again on a later frame, because this
    /// check runs every Update.
    /// </summary>
    void UpdateBubbleForCars()
    {
        if (NetworkClient.active && !NetworkServer.active)
            return;

        foreach (Vector3 p in m_Mids)
        {
            VelleZo.DrawCircle(p, m_BubbleOuterCars, Color.red, DebugLineType.TeleportBubble);
            VelleZo.DrawCircle(p, m_BubbleInnerCars, Color.green, DebugLineType.TeleportBubble);
        }

        if (m_Groups[(int)GroupID.Vehicle] != null)
        {
            for (LinkedListNode<UID> car = m_Groups[(int)GroupID.Vehicle].First; car != null; car = car.Next)
            {
                UID u = car.Value;

                CarAI carai = u.GetComponent<CarAI>();
                if (carai == null || carai.m_Parked || carai.m_ForcePark || carai.m_UTurning)
                    continue;

                bool outomesh = false;

                for (int j = 0; j < m_Mids.Count; j++)
                {
                    Vector3 p = m_Mids[j];
                    Vector3 p1 = u.transform.position - p;

                    float dist = p1.magnitude;
                    if (dist < m_BubbleOuterCars)
                    {
                        outomesh = true;
                        break;
                    }
                }

                if (!outomesh)
                {
                    Vector3 pos = u.transform.position;

                    if (TryAndGetCarTelelportPos(u.GetComponent<CarAI>(), false))
                    {
                        VelleZo.DrawCircle(pos, 4, Color.red, DebugLineType.TeleportBubble);
                        VelleZo.DrawCircle(u.transform.position, 4, Color.red, DebugLineType.TeleportBubble);
                    }
                    else
                    {
                        VelleZo.DrawCircle(pos, 4, Color.red, DebugLineType.TeleportBubble);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Bubble radii used by UpdateCull, which sets both to 47 after its first wait.
    /// </summary>
    public static float m_PeopleRadius = 50;
    public static float m_CarRadius = 50;
    /// <summary>
    /// Group indices scanned by UpdateCull, in this order. The tenth entry is culled with
    /// m_CarRadius and all the others with m_PeopleRadius.
    /// </summary>
    static int[] m_cullFactions = { 13, 2, 3, 4, 17, 7, 18, 21, 19, 20, 5 };
    /// <summary>
    /// Endless coroutine that shows or hides members of the listed groups depending on whether they
    /// are within the cull radius of any focus point. Each group is copied to an array first, so
    /// members added or removed while the coroutine yields do not disturb the scan. It yields after
    /// every 21 members checked, and once after each full pass.
    /// </summary>
    private IEnumerator UpdateCull()
    {
        yield return new WaitForSeconds(1);

        m_PeopleRadius = 47;
        m_CarRadius = 47;

        int checkedCount = 0;

        while (true)
        {
            int cullFaction = 0;
            while (cullFaction < m_cullFactions.Length)
            {
                int g = m_cullFactions[cullFaction];

                if (m_Groups[g] != null)
                {
                    float radius = m_PeopleRadius;

                    if (cullFaction == 9)
                    {
                        radius = m_CarRadius;
                    }

                    if (m_Groups[g] != null)
                    {
                        UID[] list = new UID[m_Groups[g].Count];
                        m_Groups[g].CopyTo(list, 0);

                        // Cleared at the start of each group's scan, so during the scan it holds
                        // only removals that happened while the coroutine was yielding.
                        m_GroupsDeleted[g].Clear();
                        foreach (UID x in list)
                        {
                            if (x == null)
                                continue;
                            // Jammers are never culled.
                            if (x.GetComponent<Jammer>() != null)
                                continue;

                            bool deleted = false;
                            foreach (UID d in m_GroupsDeleted[g])
                            {
                                if (d == x)
                                {
                                    deleted = true;
                                    break;
                                }
                            }
                            if (deleted)
                                continue;


                            bool isInBubble = false;
                            foreach (Vector3 pos in m_Mids)
                            {
                                Vector3 delta = x.transform.position - pos;
                                float dist = delta.magnitude;

                                if (dist < radius)
                                {
                                    isInBubble = true;
                                }
                            }

                            // IRenderBubble implementers handle their own visibility, and
                            // AIEntities use the Fog render-disable flag. Other objects have their
                            // enabled renderers and lights switched off and tagged DisabledForFog.
                            // Only parts carrying that tag are switched back on, so renderers
                            // disabled for other reasons stay off.
                            if (x is IRenderBubble)
                            {
                                (x as IRenderBubble).ChangeFogState(isInBubble);
                            }
                            else
                            {
                                AIEntity aie = x.GetComponent<AIEntity>();
                                if (isInBubble)
                                {
                                    if (aie != null)
                                    {
                                        aie.SetRenderEnable(RenderDisable.Fog);
                                    }
                                    else
                                    {
                                        SkinnedMeshRenderer[] smrlist = x.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                                        foreach (SkinnedMeshRenderer smr in smrlist)
                                        {
                                            if (!smr.enabled)
                                            {
                                                try
                                                {
                                                    if (smr.transform.tag == "DisabledForFog")
                                                    {
                                                        smr.enabled = true;
                                                        smr.transform.tag = "Untagged";

                                                        AIEntity ai = smr.transform.GetComponentInParent<AIEntity>();
                                                        if ( ai == null )
                                                        {
                                                            Debug.LogError( "Cull:failed to find aientity for " + smr.name );
                                                            continue;
                                                        }
                                                        ai.ChangeFogVisibility( true );
                                                    }
                                                }
                                                catch( System.Exception )
                                                {
                                                    Debug.LogError( " tag exception on object " + smr.name, smr.gameObject);
                                                }
                                            }
                                        }
                                        LeaveFogEnableMR<MeshRenderer>(x);
                                        LeaveFogEnableBehaviour<Light>(x);
                                    }
                                }
                                else if (!DebugOptions.Get().m_NoFogOfWarBubble)
                                {
                                    // Hiding is skipped entirely under the debug no-fog-bubble
                                    // option, while showing still runs.
                                    if (aie != null)
                                    {
                                        aie.SetRenderDisable(RenderDisable.Fog);
                                    }
                                    else
                                    {
                                        SkinnedMeshRenderer[] smrlist = x.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                                        foreach (SkinnedMeshRenderer smr in smrlist)
                                        {
                                            if (smr.enabled)
                                            {
                                                smr.transform.tag = "DisabledForFog";
                                                smr.enabled = isInBubble;

                                                AIEntity ai = smr.transform.GetComponentInParent<AIEntity>();
                                                if ( ai == null )
                                                {
                                                    Debug.LogError( "failed to find aientity for " + smr.name );
                                                }
                                                else
                                                {
                                                    ai.ChangeFogVisibility( false );
                                                }
                                            }
                                        }
                                        EnterFogForMR<MeshRenderer>(x, "DisabledForFog");
                                        EnterFogForBehaviour<Light>(x);
                                    }
                                }
                            }
                            checkedCount++;
                            if (checkedCount > 20)
                            {
                                yield return null;
                                checkedCount = 0;
                            }
                        }
                    }
                }
                cullFaction++;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Disables every enabled renderer of type T under the object, inactive children included,
    /// tagging each one first unless tag is empty. LeaveFogEnableMR re-enables only renderers
    /// carrying DisabledForFog.
    /// </summary>
    public static void EnterFogForMR<T>(UID x, string tag) where T : Renderer
    {
        T[] mrlist = x.GetComponentsInChildren<T>(true);

        foreach (T mr in mrlist)
        {
            if (mr.enabled)
            {
                if (tag != string.Empty)
                    mr.transform.tag = tag;
                mr.enabled = false;
            }
        }
    }

    /// <summary>
    /// Behaviour counterpart of EnterFogForMR; it always applies the DisabledForFog tag.
    /// </summary>
    private static void EnterFogForBehaviour<T>(UID x) where T : Behaviour
    {
        T[] mrlist = x.GetComponentsInChildren<T>(true);

        foreach (T mr in mrlist)
        {
            if (mr.enabled)
            {
                mr.transform.tag = "DisabledForFog";
                mr.enabled = false;
            }
        }
    }

    /// <summary>
    /// Re-enables disabled renderers tagged DisabledForFog and resets their tag to Untagged. A tag
    /// access error is logged for that object without stopping the loop.
    /// </summary>
    private static void LeaveFogEnableMR<T>(UID x) where T : Renderer
    {
        T[] mrlist = x.GetComponentsInChildren<T>(true);

        foreach (T mr in mrlist)
        {
            if (!mr.enabled)
            {
                try
                {
                    if (mr.transform.tag == "DisabledForFog")
                    {
                        mr.enabled = true;
                        mr.transform.tag = "Untagged";
                    }
                }
                catch( System.Exception )
                {
                    Debug.LogError( " tag exception on object " + mr.name, mr.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Behaviour counterpart of LeaveFogEnableMR, with the same tag test and error handling.
    /// </summary>
    private static void LeaveFogEnableBehaviour<T>(UID x) where T : Behaviour
    {
        T[] mrlist = x.GetComponentsInChildren<T>(true);

        foreach (T mr in mrlist)
        {
            if (!mr.enabled)
            {
                try
                {
                    if (mr.transform.tag == "DisabledForFog")
                    {
                        mr.enabled = true;
                        mr.transform.tag = "Untagged";
                    }
                }
                catch( System.Exception )
                {
                    Debug.LogError( " tag exception on object " + mr.name, mr.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Per-frame order: refresh focus points, decay grenade dodge, expire timed objects, update
    /// arrest groups and publish the static ranges. On the first frame it then loads or spawns; on
    /// later frames it spawns at most one car. Finally it advances the message clock, processes
    /// messages while the game is active and relocates far-away cars.
    /// </summary>
    void Update()
    {
        CalculateBubbleMids();
        {
            if (m_ProbabilityGrenadeDodge > m_MinProbabilityGrenadeDodge)
            {
                // Falls by 1/m_GrenadeDodgeProbTimeToDecay per second while above the floor.
                m_ProbabilityGrenadeDodge -= Time.deltaTime * (1 / m_GrenadeDodgeProbTimeToDecay);
            }
        }

        // Iterates backwards so that RemoveAt does not shift entries still waiting to be visited.
        for ( int i = m_LineDraws.Count - 1; i >= 0; i-- )
        {
            KeyValuePair< GameObject, float > kvp = m_LineDraws[ i ];

            float time = kvp.Value;
            if ( Time.timeSinceLevelLoad > time )
            {
                Manager.Destroy( m_LineDraws[ i ].Key );
                m_LineDraws.RemoveAt( i );
            }
        }

        // Reverse order keeps the loop valid if entries are removed during the updates.
        for (int i = m_ArrestGroups.Count - 1; i >= 0; --i)
        {
            m_ArrestGroups[i].Update();
        }

        ms_StandardEnemyVisionRange = m_StandardEnemyVisionRange;
        ms_StandardEnemyHearingRange = m_StandardEnemyHearingRange;

        // One-time first-frame branch: a save load; otherwise a spawn pass on the server or
        // offline; otherwise, on a pure client, marking existing cars as parked.
        if( !m_SpawnDone)
        {
            if(m_LoadFromSave)
            {
                SaveGame.Load(SaveGame.LegacySlot);
            }
            else if (NetworkServer.active || !NetworkClient.active)
            {
                SpawnCivsAndCars();
            }
            else
            {
                FlagExistingCarsAsParked();
            }

            m_SpawnDone = true;
        }
        else if(NetworkServer.active && Manager.ptr.GameInProgress && m_CarsSpawned < m_CarsToSpawn)
        {
            // One attempt per frame; a failure leaves m_CarsSpawned unchanged, so the next frame
            // tries again.
            if( SpawnVehicleAtBubbleInner(false, m_BubbleInnerCars) )
            {
                m_CarsSpawned++;
            }
        }

        // Keeps the message clock moving while deltaTime is zero, so delayed messages still come
        // due.
        if ( Time.deltaTime == 0 )
        {
            m_Time += 0.0333f;
        }
        else
        {
            m_Time += Time.deltaTime;
        }

        if (Manager.GameActive)
        {
            ProcessMessages();
        }

        UpdateBubbleForCars();
    }

    public void OnAiEntityUpdate(AIEntity aiEntity)
    {
        if (AiEntityUpdate != null)
        {
            AiEntityUpdate(aiEntity);
        }
    }

    /// <summary>
    /// Sets the instance, registers the ammo box prefab for network spawning and builds the agent
    /// prefab map. It also records the starting dodge probability as its floor, totals the civilian
    /// spawn weights and subscribes OnReset to SaveGame resets.
    /// </summary>
    public void Awake()
    {
        SaveGame.OnReset += OnReset;

        SrNetworkManager.RegisterPrefab(m_AmmoBox.gameObject);
        InitAgentPrefabs();
        m_MinProbabilityGrenadeDodge = m_ProbabilityGrenadeDodge;

        m_DebugLayer = LayerMask.NameToLayer("Debug");
        m_Instance = this;
        for (int i = 0; i < m_CivTemplate.Length; i++)
        {
            if (m_CivTemplate[i] != null)
                m_BaseSpawnWeightTotal += m_CivTemplate[i].m_BaseSpawnWeight;
        }
    }

    /// <summary>
    /// Stops each non-null coroutine in the list, then empties the list.
    /// </summary>
    void StopRoutines(ref List<Coroutine> _routines)
    {
        foreach(var coroutine in _routines.Where(_coroutine => _coroutine != null))
        {
            StopCoroutine(coroutine);   
        }

        _routines.Clear();
    }

    /// <summary>
    /// Only the first reset pass acts: outro coroutines are stopped, and message and arrest state
    /// is cleared.
    /// </summary>
    void OnReset(int _pass, bool _lastPass)
    {
        if (_pass == 0)
        {
            StopOutroRoutine();
            EraseBeforeLoad();
        }
    }

    private void InitAgentPrefabs()
    {
        m_AgentPrefabs = new Dictionary<AgentAI.AgentClass, AgentAI>() {
            { AgentAI.AgentClass.Soldier, m_SoldierPrefab },
            { AgentAI.AgentClass.Support, m_SupportPrefab },
            { AgentAI.AgentClass.Assassin, m_AssassinPrefab },
            { AgentAI.AgentClass.Hacker, m_HackerPrefab} };
    }

    public void SetFocus(Vector3 _focus)
    {
    }

    /// <summary>
    /// Sends Cleanup to the object's components right away, then schedules DEFERRED_CLEANUP 2
    /// seconds out. AddDelayedMessage unregisters the entity immediately, and the GameObject is
    /// destroyed when that message comes due in ProcessDelayedMessages.
    /// </summary>
    public void DeferredDestroy(UID uid)
    {
        uid.SendMessage("Cleanup", SendMessageOptions.DontRequireReceiver);
        AddDelayedMessage(2f, Message.CreateMessageTo(EventMessageType.DEFERRED_CLEANUP, uid.transform, uid.transform.position, null, 1f, 1f));
    }

    public void DrawGameLine(Vector3 _start, Vector3 _end, float _width, Color _col, float _time, Material _mat = null)
    {
    }

    /// <summary>
    /// Tracks the entity only if its UID is flagged as hijacked, and never adds it twice.
    /// </summary>
    public void OnEntityHijacked(AIEntity aiEntity)
    {
        if (aiEntity.m_UID.m_IsHijacked)
        {
            m_HijackedEntities.AddUnique(aiEntity);
        }
    }

    public void OnEntityUnhijacked(AIEntity aiEntity)
    {
        m_HijackedEntities.Remove(aiEntity);
    }

    public List<AIEntity> GetHijackedEntities()
    {
        return m_HijackedEntities;
    }

    /// <summary>
    /// Lazy filter, evaluated against the list as it stands when enumerated.
    /// </summary>
    public IEnumerable<AIEntity> GetLocalControlledHijackedEntities()
    {
        return m_HijackedEntities.Where(ai => ai.IsLocallyControlled());
    }

    /// <summary>
    /// Server-only area damage. Each entity in the masked groups within radius that has an
    /// IDamageReciever takes damage, EMP and knockback, scaled by d = 1 - (distance/radius)^2; the
    /// owner is excluded unless _damageSelf is set. For example, radius 10 and distance 5 give 1 -
    /// 0.25 = 0.75, and at the edge d is 0. Knockback points away from the blast centre.
    /// </summary>
    public static void ShockWaveDamage(Vector3 pos, Transform owner, float damage, float suppression, float knockback, float emp, float radius, int _victimMask, bool _damageSelf, WeaponAmmoType ammoType = WeaponAmmoType.explosive)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        List<UID> list = Manager.GetAIWorld().FindMask(_victimMask, pos, radius);

        for (int i = 0; i < list.Count; i++)
        {
            IDamageReciever id_damage_reciever =  list[i].gameObject.GetInterface<IDamageReciever>();
            if (id_damage_reciever != null)
            {
                if (_damageSelf || (list[i].transform != owner))
                {
                    Vector3 p = list[i].transform.position - pos;
                    float d = 1.0f - Mathf.Clamp01(Mathf.Pow(p.magnitude / radius, 2.0f));
                    Vector3 knockback_force = p.normalized * knockback * d;
                    id_damage_reciever.Do_damage(new Damage_data( ammoType, damage * d, emp * d, owner, suppression, suppression, knockback_force, owner.GetComponent<UID>(), null, radius), false);
                }
            }
        }
    }

    /// <summary>
    /// Raises the dodge probability by m_GrenadeDodgeProbChangePerThrow, capped at
    /// m_GrenadeMaxDodgeProbability. With the defaults, 0.1 rises to 0.3, 0.5, 0.7, 0.9 and then
    /// stays at 0.9.
    /// </summary>
    internal void GrenadeThrown()
    {
        m_ProbabilityGrenadeDodge += m_GrenadeDodgeProbChangePerThrow;
        m_ProbabilityGrenadeDodge = Mathf.Min(m_ProbabilityGrenadeDodge, m_GrenadeMaxDodgeProbability);
    }

    public void StopOutroRoutine()
    {
        StopRoutines(ref m_OutroRoutines);
    }

    /// <summary>
    /// Starts one NPC routine plus one routine per agent class, keeping the handles so
    /// StopOutroRoutine can end them.
    /// </summary>
    public void DoOutroRoutine()
    {
        m_OutroRoutines.Add(StartCoroutine(NpcEndGameRoutine()));
        foreach (AgentAI.AgentClass _agentClass in AgentAI.AgentClasses)
        {
            m_OutroRoutines.Add(StartCoroutine(AgentEndGameRoutine(_agentClass)));
        } 
    }

    /// <summary>
    /// Every second, if an agent of this class exists, it picks one of the two nearest living,
    /// active targets within 1000 units from the listed groups and orders a shot. It then waits
    /// while the target lives, the agent is conscious, and a random 5 to 15 second timeout has not
    /// run out.
    /// </summary>
    private IEnumerator AgentEndGameRoutine(AgentAI.AgentClass _agentClass)
    {
        GroupID[] targetedGroups = { GroupID.Corporate, GroupID.Eternals, GroupID.Gangs, GroupID.Police, GroupID.Russian };
        WaitForSeconds routinePeriod = new WaitForSeconds(1);

        while (true)
        {
            AgentAI agentAi = AgentAI.GetAgent(_agentClass);

            if (agentAi)
            {
                UID target = GetRandomTarget(agentAi, targetedGroups, 1000, 2);

                if (target != null)
                {
                    Debug.LogFormat("{0} shooting at {1}", agentAi.name, target.name);
                    Manager.GetInputControl().SendShootCommand(target, agentAi.m_UID);

                    Utils.Timeout timeout = new Utils.Timeout(Random.Range(5f, 15f), false);
                    // using TimeOut as a quick fix to break a static situation with an agent trying to shoot at a missing target
                    while (SrUtils.IsLivingEntity(target) && SrUtils.IsConciousAgent(agentAi) && !timeout.TimedOut)
                    {
                        yield return routinePeriod;
                    }
                }
            }

            yield return routinePeriod;
        }
    }

    /// <summary>
    /// Takes the agents' average position and summed threat once at the start. Every 10 seconds
    /// after that, it sums the threat of enemy-faction entities within 40 units of that point. When
    /// the enemies outweigh the agents, the compound area at this object's position, if there is
    /// one, is asked for reinforcements using the threat difference.
    /// </summary>
    public IEnumerator NpcEndGameRoutine()
    {
        WaitForSeconds wait = new WaitForSeconds(10);
        List<AgentAI> agents = AgentAI.GetAgents();
       
        Vector3 midPoint = Vector3.zero;
        float agentThreat = 0;

        for (int i = 0; i < agents.Count; i++)
        {
            midPoint += agents[i].transform.position;
            agentThreat += agents[i].GetThreat();
        }
        midPoint /= agents.Count;
       
        int enemyMask = FactionManager.Get().GetEnemiesMask(GroupID.Resistance);
        float enemyThreat = 0;
        while (true )
        {
            List<UID> uids = FindGroup(enemyMask, midPoint, 40, IsAIEntity);
            enemyThreat = 0;
            for ( int i = 0; i < uids.Count; ++i )
            {
                if ( uids[ i ] != null && uids[ i ].GetComponent<AIEntity>() != null )
                {
                    enemyThreat += uids[ i ].GetComponent<AIEntity>().GetThreat();
                }
            } 
 

            if (agentThreat < enemyThreat)
            {
                CompoundArea cmpnd = TileMap.Get().GetCompoundArea(transform.position);
                if (cmpnd != null)
                {
                    cmpnd.RequestReinforcements(agentThreat - enemyThreat, midPoint, ProgressionManager.progression, false, GroupID.None);
                }
            }

            yield return wait; 
        }
    }

    bool IsAIEntity(UID u)
    {
        return u.GetComponent<UID>() != null;
    }

    /// <summary>
    /// Debug helper: spawns a weighted random civilian from the pool at the ground point under the
    /// mouse, then network-spawns it.
    /// </summary>
    public void DebugSpawnRandomCivAtMouse()
    {
        Vector3 pos;
        if (Manager.GetInputControl().GetGroundPointUnderMouse(out pos))
        {
            CivilianAI ent = TrashMan.spawn(Get().GetRandomCivTemplate().gameObject, pos).GetComponent<CivilianAI>();
            SrNetworkManager.Spawn(ent.gameObject);
        }
    }

    /// <summary>
    /// True when every hijacked entity reports GoodToSave, and also when there are no hijacked
    /// entities.
    /// </summary>
    public bool HijackedEntitiesGoodToSave()
    {
        List<AIEntity> hacked = Manager.GetAIWorld().GetHijackedEntities();
        foreach (AIEntity ai in hacked)
        {
            if (!ai.GoodToSave())
            {
                return false;
            }
        }

        return true;
    }


    /// <summary>
    /// Searches for a random target source agent can attack in this world.
    /// </summary>
    /// <param name="_agentAi">The agent trying to shoot at something</param>
    /// <param name="_targetedGroups">All possible group the source agent can see and target as enemies of</param>
    /// <param name="_randomTop">Only takes the nearest valid targets</param>
    /// <returns>An attackable target targets or null</returns>
    public UID GetRandomTarget(AgentAI _agentAi, GroupID[] _targetedGroups, float _maxRange, int _randomTop)
    {
        // Candidates come from the grid search over the target groups, restricted to entities that
        // are not dead and are active in the hierarchy.
        List<UID> aroundCandidates = FindMask(_targetedGroups, _agentAi.GetPosition(), _maxRange, _uid => !_uid.m_Dead && _uid.gameObject.activeInHierarchy);
       
        if (aroundCandidates.Any())
        {
            // Sorted nearest first and cut down to _randomTop entries; with _randomTop 2 and five
            // candidates, one of the two nearest is returned.
            aroundCandidates.Sort((_uid1, _uid2) => Utils.DistanceCompare(_agentAi.GetPosition(), _uid1.transform.position, _uid2.transform.position));
            if (aroundCandidates.Count > _randomTop)
            {
                aroundCandidates.RemoveRange(_randomTop, aroundCandidates.Count - _randomTop);
            }

            return aroundCandidates.RandomElement();
        }

        return null;
    }
}
