/*
 * Moves a networked traffic car along a graph of traffic nodes through a TrafficNodeFollower, and
 * plays its parking, unparking and U-turn manoeuvres as timed lerps between two stored poses. Each
 * frame Update picks a wanted speed from cars ahead, look-ahead colliders, doors, junction queues
 * and parking requests, eases the real speed toward it, then advances the follower and places the
 * transform at the follower's pose plus a small bob. The server owns junction decisions: it fills
 * a synced list of random ints, queues cars at junction nodes, and sends RPCs with node ids, the
 * random-int index and speed so clients can replay the same route. Clients mostly follow those
 * RPCs and use junction permissions they stored earlier once they reach the matching node.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System;

/// <summary>
/// The car's mode is a set of flags rather than one state value: m_Parked (synced), m_Parking,
/// m_UnParking, m_UTurning and m_UnUTurning. On top of these sits the junction WaitingState. Most
/// branches in Update test several of these flags together, so a change to one flag has to be
/// checked against every place that reads the others.
/// </summary>
public class CarAI : AIEntity, IMessageHandler
{
    /// <summary>
    /// Also serves as the general epsilon for near-zero vectors in GetNodeLerp and CalcParkingPos.
    /// It is also the starting value of m_EnterVehicleTimer, which lets that timer pass the "&gt;
    /// 0" test in Update.
    /// </summary>
    public const float MoveSpeedThreshold = 0.001f;
    /// <summary>
    /// Instance of the looping engine cue. UpdateAudio restarts it after a retry delay when it is
    /// not active, and Erase stops it.
    /// </summary>
    SECTR_AudioCueInstance m_CueInstance;
    public SECTR_AudioCue m_Cue;

    /// <summary>
    /// Holds previous and current node, the fraction m_T along that edge, the pre-picked exit
    /// m_CacheNext and the turn curve. It is rebuilt on every teleport and destroyed in Erase.
    /// SetDestination, Advance and most junction code read it without a null check.
    /// </summary>
    public TrafficNodeFollower m_FollowerA;

    public float m_TiltMultiplier = 50.0f;
    /// <summary>
    /// Added to the ground height from GetNodeLerp while driving and to the start pose of a parking
    /// lerp. A sideways park then lowers the target by 0.7 of this height.
    /// </summary>
    public float m_HoverHeight = 1.0f;
    /// <summary>
    /// Caps m_Speed every frame. Multiplied by the follower's m_SpeedMult, it is the default
    /// m_WantSpeed once m_StopTime runs out. Clients also jump straight to it when a junction wait
    /// ends.
    /// </summary>
    public float m_CruiseSpeed = 20.0f;
    public float m_Acceleration = 20.0f;
    /// <summary>
    /// Update overwrites this with 100 whenever a car or collider ahead forces a slowdown, and with
    /// 50 while waiting at a junction. Nothing shown restores it, so the inspector value only
    /// applies until the first such event.
    /// </summary>
    public float m_Deceleration = 50.0f;
    public float m_WindStrength = 100.0f;
    /// <summary>
    /// Written on the server through the Networkm_Parked property so the dirty bit gets set.
    /// Clients receive it in OnDeserialize. When it is true with no manoeuvre pending, Update
    /// returns early.
    /// </summary>
    [SyncVar]
    public bool m_Parked;// sync
    /// <summary>
    /// Set by Death. Once set, RemoveOccupant ejects passengers at once instead of asking the car
    /// to park first.
    /// </summary>
    public bool m_Destroyed;
    /// <summary>
    /// A fraction along the current edge. Advance starts a U-turn once m_T plus the braking
    /// distance reaches it. float.MaxValue disables the check, and SetDestination and
    /// TeleportImplementation reset it to that.
    /// </summary>
    private float m_UTurnAfter = float.MaxValue;
    /// <summary>
    /// Target speed, rebuilt each frame: obstacles, doors, waits and parking lower it, and it
    /// returns to cruise speed once m_StopTime has run out.
    /// </summary>
    float m_WantSpeed;
    [HideInInspector]
    public float m_Speed;
    float m_Volume;
    float m_Pitch;
    float m_TrafficJamTime;

    /// <summary>
    /// Non-car colliders reported by the look-ahead trigger through HandleLookAheadCollision.
    /// Update turns the nearest one into a speed limit and drops entries that were destroyed or
    /// disabled.
    /// </summary>
    List<Collider> m_InCollision = new List<Collider>();
    public List<AIEntity> m_Occupants = new List<AIEntity>();
    /// <summary>
    /// Passengers who asked to get out while the car was moving, with the position they want.
    /// RemoveOccupant fills it and raises m_ForcePark.
    /// </summary>
    public List<Pair<AIEntity, Vector3>> m_WantOut = new List<Pair<AIEntity, Vector3>>();

    /// <summary>
    /// While positive, the slowdown chosen this frame is kept. It counts down by the update's
    /// deltaSpeed, and once it reaches zero m_WantSpeed returns to cruise.
    /// </summary>
    float m_StopTime;
    /// <summary>
    /// Position before the last driving step. The KILLED handler uses the difference as the
    /// direction and size of the push.
    /// </summary>
    Vector3 m_LastPos;

    float m_SmoothAngle;

    /// <summary>
    /// Ground layer mask shared by all cars. The first Start fills it in, and GetNodeLerp raycasts
    /// against it.
    /// </summary>
    private static int ms_Layers = 0;


    /// <summary>
    /// Set by BecomeInvisible and cleared by BecomeVisible. While set, GetNodeLerp skips smoothing
    /// and ground snapping, and UpdateAudio leaves early.
    /// </summary>
    bool m_CheapMode = true;

    [HideInInspector]
    public bool m_CarSpawned = false;

    /// <summary>
    /// Parking node the car holds. While held, its m_ParkingInUse flag is set, and unparking clears
    /// the flag.
    /// </summary>
    TrafficNode m_ParkingNode;

    /// <summary>
    /// Moves NONE → WAIT in CheckShouldWait, WAIT → GO once the junction lets the car through, and
    /// GO → NONE after the car has passed the node.
    /// </summary>
    public WaitingState m_WaitingState;
    float m_WaitingTime;
    float m_WaitingTimeTotal;
    /// <summary>
    /// Junction node the car is queued at, or stopped before. Only the server adds the car to that
    /// node's waiting list, so on clients the field can be set without any queue entry.
    /// </summary>
    public TrafficNode m_WaitingNode;

    public bool m_RequriesTeleportToCurrent;

    /// <summary>
    /// Asks the car to stop and park. It is raised by RemoveOccupant and by an emptied path, and
    /// cleared once the parking lerp begins.
    /// </summary>
    public bool m_ForcePark;
    /// <summary>
    /// Parks or holds where the car stands: CalcParkingPos then uses the current pose as the lerp
    /// target, and the manoeuvre in Update completes at once.
    /// </summary>
    public bool m_ParkInStreet;
    /// <summary>
    /// Set when the car reaches a destination that lies mid-street. It holds m_WantSpeed at zero
    /// until a new destination clears it.
    /// </summary>
    public bool m_PauseInStreet;

    public bool m_UTurnASAP;

    /// <summary>
    /// Grows only while a Resistance occupant is aboard and m_ForcePark is set. Past 0.5 s the car
    /// parks in the street even if IsGoodParkingSpace fails.
    /// </summary>
    float m_ForceParkTimer;

    /// <summary>
    /// Route from TrafficNode.Navigate. Entry 0 should be the follower's current node, and Advance
    /// removes the head each time the follower reports true. It is null when there is no route.
    /// </summary>
    List<TrafficNode> m_Path = null;

    /// <summary>
    /// Fraction along the route's last edge where the destination lies. It is zero when a parking
    /// node is the target.
    /// </summary>
    float m_PathAlong;

    int m_Tick = 0;
    int m_WindTick = 0;
    /// <summary>
    /// Random start phase between 0 and 100, so cars spawned together do not bob in step.
    /// </summary>
    float m_BobTimer = 0;


    /// <summary>
    /// Base pose of the car. Each frame ends by writing this base plus the bob offset to the
    /// transform, so every branch that moves the car must also update these fields or the car jumps
    /// back.
    /// </summary>
    Vector3 m_LastStaticPos;
    Quaternion m_LastStaticRot;
    /// <summary>
    /// Rate at which m_BobTimer advances: a magnitude in [0.8, 1.2) with a random sign, set in
    /// Start.
    /// </summary>
    float m_LocalAnimTimer;
    /// <summary>
    /// Blend from 0 to 1 that fades the bob out. While the car is parked it also slides
    /// m_LastStaticPos by m_DeltaMove over about half a second. See StartEnterVehicle.
    /// </summary>
    float m_EnterVehicleTimer;
    Vector3 m_DeltaMove;

    float m_RetryReplayAudioTimer;
    private NavMeshObstacle[] m_NMOS = null;
    /// <summary>
    /// Makes the next GetNodeLerp copy the target direction and floor normal instead of smoothing
    /// toward them, so the pose does not swing after a jump. GetNodeLerp clears it again.
    /// </summary>
    bool m_Teleported = false;
    string m_DebugString;

    /// <summary>
    /// Delays in seconds before the door-close animation and sound fire. RequestCloseDoor sets
    /// them.
    /// </summary>
    float m_LeftCloseTimer;
    float m_RightCloseTimer;
    bool m_Parking;
    public bool m_UTurning;
    public bool m_UnUTurning;
    bool m_UnParking;
    /// <summary>
    /// Lerp parameter from 0 to 1 for the parking, unparking and U-turn poses. It advances 0.7 per
    /// second while the road is clear, so an uninterrupted manoeuvre lasts about 1.43 s.
    /// </summary>
    float m_ParkingTimer;
    Vector3 m_LerpFrom;
    Vector3 m_LerpDest;
    Quaternion m_LerpFromQ;
    Quaternion m_LerpDestQ;
    /// <summary>
    /// Parking space at the end of the current route. Advance promotes it to m_ParkingNode when the
    /// follower's current node reaches it.
    /// </summary>
    TrafficNode m_ParkingNodeNext;
    /// <summary>
    /// Door the car opened on its way in. It is kept shut-pending until the car is more than 4
    /// units past it.
    /// </summary>
    Door m_CloseDoor;
    /// <summary>
    /// While greater than zero, SetDestination ignores every request.
    /// </summary>
    public int m_DoorsInUse;

    static CarAI()
    {
        // Links each RPC hash and the sync-list hash to its static Invoke handler. The hashes must
        // be the same ones the Call methods write, or clients cannot route the messages.
        NetworkBehaviour.RegisterRpcDelegate(typeof(CarAI), kRpcRpcGoThroughJunction, InvokeRpcRpcGoThroughJunction);
        NetworkBehaviour.RegisterRpcDelegate(typeof(CarAI), kRpcRpcUpdateTurningCar, InvokeRpcRpcUpdateTurningCar);
        NetworkBehaviour.RegisterRpcDelegate(typeof(CarAI), kRpcRpcTeleportCar, InvokeRpcRpcTeleportCar);
        NetworkBehaviour.RegisterSyncListDelegate(typeof(CarAI), kListm_RandomInts, InvokeSyncListm_RandomInts);
        NetworkCRC.RegisterBehaviour("CarAI", 0);
    }

    /// <summary>
    /// Reports zero for any speed whose size is below 0.001. The last Lerp step in Update can leave
    /// such a remainder, for example 0.0005, which then moves the car by nothing.
    /// </summary>
    public float MoveSpeed
    {
        get
        {
            if (Mathf.Abs(m_Speed) < MoveSpeedThreshold)
            {
                return 0.0f;
            }
            return m_Speed;
        }
    }

    public override bool IsDeaf()
    {
        // A car ignores every sound event.
        return true;
    }

    void Awake()
    {
        // The interactable components are removed before base.Awake runs, so the base setup never
        // sees them.
        HACKRemoveHackableAndBasicInteractable();

        base.Awake();

        // Base position and rotation sync is switched off. Clients instead rebuild the car's place
        // from node ids sent in RpcTeleportCar and move it along the graph themselves.
        const bool value = false;
        SyncPosition = value;
        SyncRotation = value;

        // Binds the synced int list to this behaviour under its hash, so list updates reach the
        // right object.
        m_RandomInts.InitializeBehaviour(this, kListm_RandomInts);

    }
    public int m_RandomIntsIndex;

    void Start()
    {
        if (UnityEngine.Random.value > .5f)
        {
            m_TeleportDebug = true;
        }
        // True on a server or in offline play, where no client is active either. Only there are
        // the ten branch values rolled. Pure clients receive them through the synced list.
        if (NetworkServer.active || !NetworkClient.active)
        {

            for (int i = 0; i < 10; i++)
            {
                // Random.Range with int bounds excludes the upper bound, so each value lies
                // between 0 and 9.
                m_RandomInts.Add(UnityEngine.Random.Range(0, 10));
            }
        }
        if (ms_Layers == 0)
        {
            ms_Layers = 1 << LayerMaskSafe.NameToLayer("Ground");
        }

        m_Group = GroupID.Vehicle;
        // Clears the HideFromMinimap bit so the car can appear on the minimap.
        m_AIAbilities = m_AIAbilities & ~AIAbilities.HideFromMinimap;
        CommonSetup();

        m_WantSpeed = m_CruiseSpeed;
        m_Speed = 0;

        m_BobTimer = UnityEngine.Random.value * 100;



        // --------- Find path
        {
            float along;
            // Finds the road edge nearest to the spawn point, within 100 units, along with the
            // fraction along it. If none is found the follower stays null, and Update stops at its
            // null check.
            TrafficEdge edge = TrafficNode.FindNearestTrafficEdge(transform.position, out along, 100.0f, false, m_Parked);

            if (edge != null)
            {
                if (m_FollowerA == null)
                {
                    m_FollowerA = new TrafficNodeFollower(edge.m_StartNode, edge.m_EndNode, along, this, null);
                    // A junction permission that arrived before Start ran is applied here, if the
                    // follower's first node is the junction it names.
                    if (m_NetWaitTN != null && m_FollowerA != null && m_FollowerA.m_CurrentNode == m_NetWaitTN)
                    {
                        m_FollowerA.m_CacheNext = m_NetWaitNextTN;
                    }
                }
            }
            else
            {

                UnityEngine.Debug.LogError(Utils.fullname(transform) + " failed to find a traffic node ", this.gameObject);
            }
        }


        if (m_Parked)
        {
            // A parked car looks for a parking node within 4 units and snaps onto it.
            m_ParkingNode = FindNearestTrafficNode(transform.position, 4.0f, true);
            if (m_ParkingNode != null)
            {
                m_ParkingNode.m_ParkingInUse = true;

                transform.position = m_ParkingNode.transform.position;
                transform.rotation = m_ParkingNode.transform.rotation;
                m_LastStaticPos = transform.position;

                // Searches out of the parking bay for the first node that is not a parking dead
                // end. Entries 1 and 2 of the result become previous and current node at m_T 0, so
                // the follower starts on a road edge. A result with fewer than three nodes is only
                // logged.
                List<TrafficNode> path = TrafficNode.Search(m_ParkingNode, searchForNotParked, 100.0f, null);
                if (path != null && path.Count > 2)
                {
                    m_FollowerA.m_CurrentNode = path[2];
                    m_FollowerA.m_PrevNode = path[1];
                    m_FollowerA.m_T = 0.0f;
                }
                else
                {
                    Debug.LogError("failed search for non parking spot for car " + name, this.gameObject);
                    TrafficNode.Search(m_ParkingNode, searchForNotParked, 100.0f, null);
                }
            }
        }
        m_LastStaticPos = transform.position;
        m_LastStaticRot = transform.rotation;
        // The bob rate gets a size between 0.8 and 1.2 and a 50/50 sign.
        m_LocalAnimTimer = UnityEngine.Random.value * 0.4f + 0.8f;
        if (UnityEngine.Random.value > .5f)
        {
            m_LocalAnimTimer = -m_LocalAnimTimer;
        }
        m_Animator = GetComponentInChildren<Animator>();
        if (m_Animator == null)
        {
            Debug.LogError(" car has no animator" + transform.name, transform.gameObject);
        }
        else
        {
            // The animator stops evaluating while off screen.
            m_Animator.cullingMode = AnimatorCullingMode.CullCompletely;
        }

        m_NMOS = GetComponentsInChildren<NavMeshObstacle>(true);

        foreach (NavMeshObstacle nm in m_NMOS)
        {
            // Each nav obstacle is limited to 2.7 units of width.
            if (nm.transform.localScale.x > 2.7f)
            {
                var vec = nm.transform.localScale;
                vec.x = 2.7f;
                nm.transform.localScale = vec;
            }
            // Only the obstacle named NavCutout carves, and only while the car is parked. All
            // other obstacles are turned off.
            if (nm.name == "NavCutout")
            {
                nm.enabled = m_Parked;
                nm.carveOnlyStationary = true;
                nm.shape = NavMeshObstacleShape.Box;
                nm.carvingMoveThreshold = .5f;
                nm.carving = m_Parked;
            }
            else
            {
                nm.enabled = false;
                nm.carving = false;
            }
        }
        {
            // Minimap icon, parented to the car at local origin so it moves with it.
            GameObject blip = (GameObject)UnityEngine.Object.Instantiate(AIWorld.Get().m_MapIconCar.gameObject, transform.position, Quaternion.identity);
            blip.transform.parent = transform;
            blip.transform.localPosition = Vector3.zero;

            SetTaskImportance(ActionPriority.IgnoreAllElse);
            // Visibility goes on the animator's object when that has a MeshRenderer, otherwise on
            // the first child MeshRenderer. It presumably calls BecomeVisible and BecomeInvisible,
            // which switch m_CheapMode.
            if (m_Animator != null && m_Animator.GetComponent<MeshRenderer>() != null)
            {
                m_Animator.gameObject.AddComponent<Visibility>();
            }
            else
            {
                MeshRenderer mr = GetComponentInChildren<MeshRenderer>();
                if (mr != null)
                {
                    mr.gameObject.AddComponent<Visibility>();
                }
            }
        }
    }
    /// <summary>
    /// Coroutine that logs the follower's state every half second until the transform is gone.
    /// </summary>
    IEnumerator DebugMe()
    {
        while (true)
        {

            yield return new WaitForSeconds(.5f);
            if (transform == null)
            {
                break;
            }
            if (m_FollowerA == null)
            {
                Log(" wtf null follower", 0);
                Debug.LogError(name + " null Follower ");
            }
            else
            {
                Log(" pos " + transform.position + " dir " + transform.forward + " prev " + m_FollowerA.m_PrevNode + " next " + m_FollowerA.m_CurrentNode + " turn " + m_FollowerA.m_Turning + " along " + m_FollowerA.m_T + " speed " + m_Speed + " uturn " + m_UTurning + " park/uturn timer " + m_ParkingTimer, 0);

            }
        }
    }

    void HACKRemoveHackableAndBasicInteractable()
    {
        Radical.RemoveComponent(gameObject, typeof(BasicInteractable));
        Radical.RemoveComponent(gameObject, typeof(Hackable));
    }


    bool m_LastNavCutterState = false;
    public bool m_TeleportDebug;

    /// <summary>
    /// Enables or disables carving on the NavCutout obstacle and disables every other obstacle. The
    /// state is stored in m_LastNavCutterState so Update can switch carving off once, the first
    /// time the car speeds up.
    /// </summary>
    public void SetNavCutterState(bool _state, bool _onlyWhenStationary = true)
    {
        if (m_NMOS != null)
        {
            foreach (NavMeshObstacle nm in m_NMOS)
            {
                if (nm.name == "NavCutout")
                {
                    nm.shape = NavMeshObstacleShape.Box;
                    nm.carvingMoveThreshold = 2f;
                    nm.carvingTimeToStationary = 0f;
                    nm.carving = _state;
                    nm.enabled = _state;
                }
                else
                {
                    nm.carving = false;
                    nm.enabled = false;
                }
            }
        }
        m_LastNavCutterState = _state;
    }
    /// <summary>
    /// Parks the car on the server at the nearest parking node within 10 units. It turns its lights
    /// off, sets the synced parked flag and carves the nav mesh. It then puts the follower on the
    /// first road edge out of the bay, creating the follower if there is none.
    /// </summary>
    public void SetParked()
    {
        var lts = GetComponentsInChildren<Light>(true);
        foreach (Light light in lts)
        {
            if (light.enabled)
            {
                light.enabled = false;
            }
        }
        // Goes through the property so the dirty bit reaches clients. Writing m_Parked directly
        // would leave clients out of date.
        Networkm_Parked = true; // <--- only called on server
        SetNavCutterState(true);

        m_ParkingNode = FindNearestTrafficNode(transform.position, 10.0f, true);
        if (m_ParkingNode != null)
        {
            m_ParkingNode.m_ParkingInUse = true;

            transform.position = m_ParkingNode.transform.position;
            transform.rotation = m_ParkingNode.transform.rotation;
            m_LastStaticPos = transform.position;
            m_LastStaticRot = transform.rotation;
            List<TrafficNode> path = TrafficNode.Search(m_ParkingNode, searchForNotParked, 100.0f, null);
            if (path != null && path.Count > 2)
            {
                if (m_FollowerA == null)
                {
                    m_FollowerA = new TrafficNodeFollower(path[1], path[2], 0, this, null);
                }
                else
                {
                    m_FollowerA.m_CurrentNode = path[2];
                    m_FollowerA.m_PrevNode = path[1];
                    m_FollowerA.m_T = 0.0f;
                }
            }
            else
            {
                Debug.LogError("failed search for non parking spot for car " + name + " start parking node " + Utils.fullname(m_ParkingNode.transform), this.gameObject);
                TrafficNode.Search(m_ParkingNode, searchForNotParked, 100.0f, null);
            }
        }
        else
        {
            Debug.LogError(transform.name + "Failed to find parking node pos: " + transform.position);
        }
    }
    /// <summary>
    /// Sweeps five sphere casts of radius 0.5 and length 3.5 to the car's left. They start 1 unit
    /// up and 2 left, and are spaced at 2, 1, 0, -1 and -2 units along the car's forward axis. Any
    /// scenery or vehicle hit makes the spot unusable, and the debug lines show each cast red or
    /// green.
    /// </summary>
    bool IsGoodParkingSpace()
    {
        Vector3 start = transform.position + Vector3.up;
        Vector3 fwd = transform.forward;
        Vector3 left = -transform.right;
        start = start + left * 2.0f;
        // The cast direction is flattened after the start offset is applied. A tilted car still
        // offsets its start along its own left, but sweeps horizontally.
        left.y = 0;
        left.Normalize();
        Ray ray = new Ray(start, left);

        RaycastHit hitInfo;
        const float dist = 3.5f;

        for (float along = 2; along > -2.5f; along--)
        {
            ray.origin = start + fwd * along;
            if (Physics.SphereCast(ray, .5f, out hitInfo, dist, AIWorld.m_SceneryMask | AIWorld.m_VehicleMask))
            {
                VelleZo.DrawLineP(ray.origin, ray.origin + left * dist, Color.red, DebugLineType.Vehicles, 3);
                return false;
            }
            else
            {
                VelleZo.DrawLineP(ray.origin, ray.origin + left * dist, Color.green, DebugLineType.Vehicles, 3);
            }

        }
        return true;
    }
    /// <summary>
    /// Projects the point onto the segment and clamps the parameter to [0, 1]. It returns the
    /// parameter and the clamped point. Example: segment (0,0,0)-(10,0,0) and point (4,3,0) give
    /// 40/100 = 0.4 and the point (4,0,0).
    /// </summary>
    public static float NearestPointToLine(Vector3 _linePt1, Vector3 _linePt2, Vector3 _ptToCheck, out Vector3 _outVector)
    {
        Vector3 pt2pt1 = _linePt2 - _linePt1;
        float top = (pt2pt1.x * (_ptToCheck.x - _linePt1.x) + pt2pt1.y * (_ptToCheck.y - _linePt1.y) + pt2pt1.z * (_ptToCheck.z - _linePt1.z));
        top /= pt2pt1.sqrMagnitude;

        float along = Mathf.Clamp(top, 0.0f, 1.0f);

        _outVector = (1.0f - along) * _linePt1 + (along) * _linePt2;
        return along;
    }

    /// <summary>
    /// Same clamped projection, returning only the distance. Example: segment (0,0,0)-(10,0,0) and
    /// point (15,2,0) clamp to parameter 1, giving the point (10,0,0) and a distance of √29 ≈ 5.39.
    /// </summary>
    public static float DistToLine(Vector3 _linePt1, Vector3 _linePt2, Vector3 _ptToCheck)
    {
        Vector3 pt2pt1 = _linePt2 - _linePt1;
        float top = (pt2pt1.x * (_ptToCheck.x - _linePt1.x) + pt2pt1.y * (_ptToCheck.y - _linePt1.y) + pt2pt1.z * (_ptToCheck.z - _linePt1.z));
        top /= pt2pt1.sqrMagnitude;

        float along = Mathf.Clamp(top, 0.0f, 1.0f);

        Vector3 point = (1.0f - along) * _linePt1 + (along) * _linePt2;

        return (point - _ptToCheck).magnitude;
    }

    /// <summary>
    /// Projects in the XZ plane only, then interpolates along the full 3D segment and measures the
    /// horizontal distance. Example: segment (0,0,0)-(10,5,0) and point (5,9,3) give along 0.5 and
    /// the point (5,2.5,0). The distance ignores height and comes out as 3.
    /// </summary>
    public static float DistToLineXZ(Vector3 _linePt1, Vector3 _linePt2, Vector3 _ptToCheck, out float along)
    {
        Vector3 pt2pt1 = _linePt2 - _linePt1;
        pt2pt1.y = 0;
        float top = (pt2pt1.x * (_ptToCheck.x - _linePt1.x) + pt2pt1.z * (_ptToCheck.z - _linePt1.z));
        top /= pt2pt1.sqrMagnitude;

        along = Mathf.Clamp(top, 0.0f, 1.0f);

        Vector3 point = Vector3.Lerp(_linePt1, _linePt2, along);

        Vector3 delta = (point - _ptToCheck);
        delta.y = 0;
        return delta.magnitude;
    }


    /// <summary>
    /// Sums straight-line distances between consecutive node positions. A null list returns
    /// float.MaxValue, so a missing route never looks shorter than a real one.
    /// </summary>
    public float CalcPathLength(List<TrafficNode> _list, float alongStart, float alongEnd)
    {
        float lenght = 0;

        if (_list == null)
        {
            return float.MaxValue;
        }

        Vector3 pos = _list[0].transform.position;
        for (int i = 1; i < _list.Count; i++)
        {
            lenght += (pos - _list[i].transform.position).magnitude;
            pos = _list[i].transform.position;
        }

        return lenght;
    }

    /// <summary>
    /// Routes the car to a world position. It finds the road edge within 30 units of the target,
    /// aiming at a free parking space when that edge belongs to a parking dead end, and asks
    /// Navigate for a node path from the current edge. From the result it decides whether to U-turn
    /// now, U-turn later or reverse a U-turn in progress, and whether to leave a parking spot
    /// first. It also records a parking space at the end of the route.
    /// </summary>
    public void SetDestination(Vector3 _dest)
    {
        if(m_DoorsInUse > 0)
        {
            return;
        }

        TrafficEdge dest;
        float along;

        bool directSpotPark = false;

        // Drops the pre-picked exit, any planned U-turn and any blockage laid for a U-turn, all of
        // which belonged to the previous route.
        m_FollowerA.m_CacheNext = null;
        dest = TrafficNode.FindNearestTrafficEdge(_dest, out along, 30.0f, false, false);
        m_UTurnAfter = float.MaxValue;
        m_UTurnASAP = false;
        m_FollowerA.RemoveTemporaryBlockage();

        // If the target edge touches a parking dead end, the destination becomes a parking space:
        // the edge's own end node if free, otherwise a free space found by searching.
        if (dest != null && (dest.m_EndNode.m_ParkingDeadEnd || dest.m_StartNode.m_ParkingDeadEnd))
        {
            if (dest.m_EndNode.m_ParkingSpace && !dest.m_EndNode.m_ParkingInUse)
            {
                directSpotPark = true;
            }
            else
            {
                // Searches from the edge's end node for a free parking space, passing only through
                // dead-end nodes. The last node of the result is the spot.
                List<TrafficNode> cap = TrafficNode.Search(dest.m_EndNode, searchForParkingSpace, 100.0f, searchIsValidCapPark);

                if (cap != null && cap.Count > 0)
                {
                    TrafficNode capSpot = cap[cap.Count - 1];
                    TrafficEdge firstEdgeOut = capSpot.GetFirstEdgeOut();
                    // Takes the node beyond the spot, then finds that node's edge leading back
                    // into the spot. That edge becomes the destination, so the route ends by
                    // driving into the bay.
                    TrafficNode capNext = firstEdgeOut.m_EndNode;

                    if (!capSpot.m_ParkingSpace)
                    {
                        Debug.LogError("found a parking spot thats not a parking spot " + capSpot, capSpot.gameObject);
                    }
                    else
                    {
                        for (int i = 0; i < capNext.m_Edges.Length; i++)
                        {
                            TrafficEdge edge = capNext.m_Edges[i];
                            if (edge.m_EndNode == capSpot)
                            {
                                dest = edge;
                                directSpotPark = true;
                                break;
                            }
                        }
                    }
                }
            }
        }
        if (dest == null)
        {
            return;
        }

        m_PauseInStreet = false;

        // The edge the car is on now, from previous to current node. Without it Navigate has no
        // start and the request is dropped.
        TrafficEdge source = m_FollowerA.m_PrevNode.GetEdgeTo(m_FollowerA.m_CurrentNode);
        if (source == null)
        {
            Debug.LogError("failed to find current traffic edge ");
            return;
        }
        float along2;
        dest.GetDist(transform.position, out along2);

        // Returns a list of nodes, or null if no route was found, in which case the car keeps its
        // old state except for what was reset above.
        m_Path = TrafficNode.Navigate(source, along2, dest, along);


        if (m_Path != null)
        {
            m_PathAlong = along;
            if (m_Path[0] != m_FollowerA.m_CurrentNode)
            {
                Debug.LogError(" start path is not next node " + m_Path[0] + " != " + m_FollowerA.m_CurrentNode);
            }
            // The route's second node is where the car came from, so the route turns back. Parked
            // cars are excluded, because unparking handles their direction.
            if (m_Path.Count > 1 && m_Path[1] == m_FollowerA.m_PrevNode && m_ParkingNode == null)
            {
                if (m_Path.Count == 2)
                {
                    // The destination lies on the current edge, behind the car. The U-turn is put
                    // off until the car reaches the mirrored fraction, measured in its own
                    // direction. Example: a destination at 0.3 on the reversed edge means a U-turn
                    // at 0.7, less braking distance.
                    m_UTurnAfter = 1.0f - m_PathAlong;
                }
                else
                {
                    // A longer route that starts backwards: the node ahead is dropped and Update
                    // starts the U-turn on its next frame.
                    m_Path.RemoveAt(0);
                    m_UTurnASAP = true;
                }
            }
            
            // A U-turn is already under way. If the new route wants one anyway, the turn in
            // progress serves. If the turn was being undone it is flipped back. Otherwise the turn
            // is undone by swapping the lerp ends, and m_UnUTurning tells Update not to flip the
            // follower at the end.
            if (m_UTurning)
            {
                if (m_UTurnASAP)
                {
                    if (m_UnUTurning)
                    {
                        FlipLerpStartAndEnd();
                        m_UnUTurning = false;
                    }
                    m_UTurnASAP = false;
                }
                else if (!m_UnUTurning)
                {
                    m_UnUTurning = true;
                    FlipLerpStartAndEnd();
                }
            }
            else
            {
                m_UnUTurning = false;
            }

            // A parked or parking car first has to pull out. Carving stops, the parking node is
            // freed, and the unparking lerp is set up from the current pose.
            if (m_Parked || m_Parking)
            {

                SetNavCutterState(false);
                m_UnParking = true;
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log("Start UnParking", 0);
                }
                if (m_ParkingNode != null && m_Path[0] == m_FollowerA.m_CurrentNode)
                {
                    // The car is sitting in a bay. The follower moves one node along the route so
                    // the unparking lerp aims at the road node, not the bay's exit node.
                    if (m_FollowerA.m_PrevNode.m_ParkingSpace)
                    {
                        m_Path.RemoveAt(0);
                        m_FollowerA.m_PrevNode = m_FollowerA.m_CurrentNode;
                        m_FollowerA.m_CurrentNode = m_Path[0];
                        m_FollowerA.m_T = 0.0f;
                    }
                }
                CalcUnParkingPos();
                m_ParkingTimer = 0.0f;
                m_Parking = false;
                if (m_ParkingNode != null)
                {
                    m_ParkingNode.m_ParkingInUse = false;
                }

                m_ParkingNode = null;
                m_ParkingNodeNext = null;
            }

            // A parking space at either end of the target edge becomes the end of the route.
            // m_PathAlong is zeroed, so Advance's mid-street stop rule does not apply.
            if (dest.m_EndNode.m_ParkingSpace)
            {
                m_ParkingNodeNext = dest.m_EndNode;
            }
            else if (dest.m_StartNode.m_ParkingSpace)
            {
                m_ParkingNodeNext = dest.m_StartNode;
            }
            if (m_ParkingNodeNext != null)
            {
                m_PathAlong = 0;
            }
        }
    }

    /// <summary>
    /// Reverses a manoeuvre in place by swapping its start and end and mirroring the timer, so the
    /// pose stays put. Example: timer 0.3 becomes 0.7, and a lerp from B to A at 0.7 gives the same
    /// point as a lerp from A to B at 0.3.
    /// </summary>
    void FlipLerpStartAndEnd()
    {
        Vector3 tempV = m_LerpDest;
        m_LerpDest = m_LerpFrom;
        m_LerpFrom = tempV;

        Quaternion temp = m_LerpDestQ;
        m_LerpDestQ = m_LerpFromQ;
        m_LerpFromQ = temp;
        m_ParkingTimer = 1.0f - m_ParkingTimer;

        if (DebugOptions.ms_DebugEnabled)
        {
            Log(" FlipLerpStartAndEnd " + m_LerpFrom + " to " + m_LerpDest + 
                "rot from " + m_LerpFromQ * Vector3.forward + " rot to " + m_LerpDestQ * Vector3.forward, 0);
        }

    }

    /// <summary>
    /// Adds the selectable of each controllable occupant. Others are skipped.
    /// </summary>
    internal void AddOccupantsToList(List<Selectable> stuffToSelect)
    {
        for (int i = 0; i < m_Occupants.Count; i++)
        {
            if (m_Occupants[i].m_IsControllable)
            {
                stuffToSelect.Add(m_Occupants[i].m_Selectable);
            }
        }
    }
    public bool AnyOccupantControllable()
    {
        for (int i = 0; i < m_Occupants.Count; i++)
        {
            if (m_Occupants[i].m_IsControllable)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Ignores duplicates. Parenting the passenger to the car makes it ride along. ChangeCarUse
    /// tells the passenger which car it is in.
    /// </summary>
    public void AddOccupant(AIEntity _passenger)
    {
        if (!m_Occupants.Contains(_passenger))
        {
            m_Occupants.Add(_passenger);
            _passenger.transform.parent = transform;
            _passenger.ChangeCarUse(true, this);
        }
    }
    public bool HasOccupant(AIEntity _passenger)
    {
        return m_Occupants.Contains(_passenger);
    }

    /// <summary>
    /// A passenger only gets out at once when the car is parked or destroyed. Otherwise the request
    /// is queued and the car is told to park.
    /// </summary>
    public void RemoveOccupant(AIEntity _passenger, Vector3 _pos)
    {
        if (m_Parked || m_Destroyed)
        {
            m_Occupants.Remove(_passenger);
            _passenger.transform.parent = null;
            _passenger.ChangeCarUse(false, this);
        }
        else
        {
            m_WantOut.Add(new Pair<AIEntity, Vector3>(_passenger, _pos));
            m_ForcePark = true;
        }
    }

    /// <summary>
    /// Queries the traffic manager's spatial index and keeps the closest node strictly inside the
    /// radius. With _parking set it considers only parking spaces. It returns null when nothing
    /// qualifies.
    /// </summary>
    public static TrafficNode FindNearestTrafficNode(Vector3 _pos, float _radius, bool _parking)
    {
        var nodes = TrafficManager.Get().m_Spatial.Find(_pos, 0, _radius, null);
        TrafficNode nearest = null;
        float mag = _radius;
        foreach (var node in nodes)
        {
            if (_parking && node.m_ParkingSpace == false)
            {
                continue;
            }
            float temp = (node.transform.position - _pos).magnitude;
            if (temp < mag)
            {
                mag = temp;
                nearest = node;
            }
        }
        return nearest;
    }

    // A car drives itself along the roads (Update): it keeps no base state.
    protected override void AddBaseState()
    {
    }

    public override void Teleport(Vector3 _pos, bool _clearStack = false, bool _networked = true)
    {
        // Jumps without any network message: leaves the junction queue, then rebuilds the follower
        // on the nearest node pair within 30 units. If no node is found the old follower stays,
        // now out of step with the position.
        m_Teleported = true;
        transform.position = _pos;
        if (DebugOptions.ms_DebugEnabled)
        {
            Log("teleport to " + _pos);
        }
        if (m_WaitingNode != null)
        {
            if (!m_WaitingNode.RemoveWaiting(this))
            {
                Debug.LogError("we removed waiting but we werent in the waiting list ");
            }
            m_WaitingState = WaitingState.NONE;
            m_WaitingNode = null;
        }
        float along;
        TrafficNode bestNext;
        TrafficNode best = TrafficNode.FindNearestTrafficNode(transform.position, out bestNext, out along, 30.0f, true, this);

        if (best != null)
        {
            m_FollowerA.Destroy();
            m_FollowerA = new TrafficNodeFollower(best, bestNext, along, this, null);
        }
        else
        {
            Debug.LogError(transform.name + " failed to find a traffic node ");
        }
    }

    /// <summary>
    /// A pure client does not simulate the car until the first RpcTeleportCar hands it the server's
    /// node state. That handler clears the flag.
    /// </summary>
    public override void OnStartClient()
    {
        if (!NetworkServer.active)
        {
            m_NoUpdate = true;
        }
    }

    /// <summary>
    /// Server-side teleport to a known node pair. It applies the teleport locally, then sends the
    /// same state to clients, with -1 standing for no cached exit.
    /// </summary>
    public bool Teleport(Vector3 _pos, TrafficNode best, TrafficNode bestNext, float bestAlong)
    {
        bool value = TeleportImplementation(_pos, best, bestNext, bestAlong, null, WaitingState.NONE, null, m_Speed);
        if (DebugOptions.ms_DebugNetEnabled)
        {
            Log(name + "Server: car teleport to " + _pos + " ret " + value + " best " + best + " bestNext " + bestNext + " along " + bestAlong);
        }

        if (value)
        {
            int cachedSUID = -1;
            if (m_FollowerA.m_CacheNext)
            {
                cachedSUID = m_FollowerA.m_CacheNext.m_SUID;
            }

            CallRpcTeleportCar(_pos, best.m_SUID, bestNext.m_SUID, bestAlong, m_RandomIntsIndex, cachedSUID, WaitingState.NONE, -1, m_Speed, false, false);
        }
        return value;
    }
    /// <summary>
    /// Tells clients a car may pass a junction. The server and a host skip it because they already
    /// acted. Clients keep two slots: the previous permission moves to the Prev fields before the
    /// new one is stored. A car that has not yet reached the first junction then keeps both
    /// permissions.
    /// </summary>
    [ClientRpc]
    public void RpcGoThroughJunction(int _suid, int _suidNext, int _randomIndex)
    {
        if (NetworkServer.active)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log("send RpcGoThroughJunction  id:" + _suid + " cachenext " + _suidNext + " m_RandomIntsIndex " + this.m_RandomIntsIndex + " from net " + _randomIndex);
            }

            return;
        }
        m_NetWaitRIndexPrev = m_NetWaitRIndex;
        m_NetWaitTNPrev = m_NetWaitTN;
        m_NetWaitNextTNPrev = m_NetWaitNextTN;

        m_NetWaitRIndex = _randomIndex;
        m_NetWaitTN = TrafficNode.GetFromSUID(_suid);
        m_NetWaitNextTN = null;
        if (_suidNext >= 0)
        {
            m_NetWaitNextTN = TrafficNode.GetFromSUID(_suidNext);
        }

        // When the car is already heading into the named junction, its exit is set now instead of
        // when it stops.
        if (m_FollowerA != null && m_FollowerA.m_CurrentNode == m_NetWaitTN)
        {
            m_FollowerA.m_CacheNext = m_NetWaitNextTN;
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(" set cachedNext to(m_NetWaitTN) " + m_FollowerA.m_CacheNext + " cn " + m_FollowerA.m_CurrentNode);
            }
        }

    }
    /// <summary>
    /// Coroutine that, after 0.1 s, sends the car's full node state to clients. It adds the turn
    /// curve when the follower is mid-turn. CallRpcTeleportCar only sends from the server.
    /// </summary>
    public IEnumerator LiveUpdateCar()
    {
        yield return new WaitForSeconds(0.1f);
        if (m_FollowerA != null)
        {
            int prevID = m_FollowerA.m_PrevNode.m_SUID;
            int nextID = m_FollowerA.m_CurrentNode.m_SUID;

            int cacheID = -1;
            int waitID = -1;
            float along = m_FollowerA.m_T;
            if (m_FollowerA.m_CacheNext != null)
            {
                cacheID = m_FollowerA.m_CacheNext.m_SUID;
            }
            if (m_WaitingNode != null)
            {
                waitID = m_WaitingNode.m_SUID;
            }
            CallRpcTeleportCar(transform.position, prevID, nextID, along, m_RandomIntsIndex, cacheID, m_WaitingState, waitID, m_Speed, false, false);

            if (m_FollowerA.m_Turning)
            {
                CallRpcUpdateTurningCar(m_FollowerA.m_Cubic, m_FollowerA.m_Control1, m_FollowerA.m_Control2, m_FollowerA.m_Control3, m_FollowerA.m_Control4);
            }
        }
    }
    /// <summary>
    /// Copies the server's turn curve into the client's follower. If the follower does not exist
    /// yet, the copy waits two end-of-frame yields, which gives Start time to build it.
    /// </summary>
    [ClientRpc]
    public void RpcUpdateTurningCar(bool _cubic, Vector3 _c1, Vector3 _c2, Vector3 _c3, Vector3 _c4)
    {
        if (NetworkServer.active)
        {
            return;
        }
        if (m_FollowerA == null)
        {
            StartCoroutine(UpdateTurningCarImplementationDelayed(_cubic, _c1, _c2, _c3, _c4));
        }
        else
        {
            UpdateTurningCarImplementation(_cubic, _c1, _c2, _c3, _c4);
        }
    }

    public IEnumerator UpdateTurningCarImplementationDelayed(bool _cubic, Vector3 _c1, Vector3 _c2, Vector3 _c3, Vector3 _c4)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        UpdateTurningCarImplementation(_cubic, _c1, _c2, _c3, _c4);
    }
    public void UpdateTurningCarImplementation(bool _cubic, Vector3 _c1, Vector3 _c2, Vector3 _c3, Vector3 _c4)
    {
        m_FollowerA.m_Cubic = _cubic;
        m_FollowerA.m_Control1 = _c1;
        m_FollowerA.m_Control2 = _c2;
        m_FollowerA.m_Control3 = _c3;
        m_FollowerA.m_Control4 = _c4;
        m_FollowerA.m_Turning = true;
    }
    bool m_NoUpdate;

    /// <summary>
    /// Client side of a teleport. The server or a host skips it. With _checkDist set, moves under 5
    /// units are ignored. Each node id is looked up in the SUID table, and any failed lookup drops
    /// the whole update. Ids of -1 for cache and wait mean none.
    /// </summary>
    [ClientRpc]
    public void RpcTeleportCar(Vector3 _pos, int bestID, int bestNextID, float bestAlong, int _randomIndex, int _cachedID, WaitingState _state, int _waitID, float _speed, bool _checkDist, bool _isMid)
    {
        if (NetworkServer.active)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(name + "Server: RpcTeleportCar-SKIP to " + _pos + " best " + bestID + " bestNext " + bestNextID + " ri was " + _randomIndex + " cached " + _cachedID + " _waitState " + _state + " waitNode " + _waitID + " speed " + _speed + " isMid " + _isMid);
            }
            return;
        }

        if (_checkDist)
        {
            Vector3 delta = _pos - transform.position;
            float len = delta.magnitude;
            if (len < 5f)
            {
                // early out , not moved far at all

                return;
            }
            else
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log(name + "Emergency fixup RpcTeleportCar to " + _pos + " best " + bestID + " bestNext " + bestNextID + " ri was " + _randomIndex + " cached " + _cachedID + " _waitState " + _state + " waitNode " + _waitID + " speed " + _speed);
                }
            }
        }


        TrafficNode ourBest;
        if (!TrafficNode.ms_SUIDToTrafficNode.TryGetValue(bestID, out ourBest))
        {
            UnityEngine.Debug.LogError(name + " EMERGENCY SUID lookup failed   bestID:" + bestID + " _pos " + _pos);
            Log(name + " EMERGENCY SUID lookup failed   bestID:" + bestID + " _pos " + _pos);
            return;
        }
        TrafficNode ourBestNext;
        if (!TrafficNode.ms_SUIDToTrafficNode.TryGetValue(bestNextID, out ourBestNext))
        {
            UnityEngine.Debug.LogError(name + " EMERGENCY SUID lookup failed   bestNextID:" + bestNextID + " _pos " + _pos);
            Log(name + " EMERGENCY SUID lookup failed   bestNextID:" + bestNextID + " _pos " + _pos);

            return;
        }
        TrafficNode ourCachedNext = null;
        TrafficNode ourWaitNode = null;

        // Ids travel as packed uint32 and are cast back to int, so -1 arrives as -1 and skips this
        // lookup.
        if (_cachedID >= 0)
        {
            if (!TrafficNode.ms_SUIDToTrafficNode.TryGetValue(_cachedID, out ourCachedNext))
            {
                UnityEngine.Debug.LogError(name + " EMERGENCY SUID lookup failed   _cachedID:" + _cachedID + " _pos " + _pos );
                Log(name + " EMERGENCY SUID lookup failed   _cachedID:" + _cachedID + " _pos " + _pos);
                return;
            }
        }
        if (_waitID >= 0)
        {
            if (!TrafficNode.ms_SUIDToTrafficNode.TryGetValue(_waitID, out ourWaitNode))
            {
                UnityEngine.Debug.LogError(name + " EMERGENCY SUID lookup failed   _waitID:" + _waitID + " _pos " + _pos);
                Log(name + " EMERGENCY SUID lookup failed   _waitID:" + _waitID + " _pos " + _pos);
                return;
            }
        }
        m_RandomIntsIndex = _randomIndex; // used to determine branch at next node

        if (ourBest != null && ourBestNext != null)
        {
            // No follower yet means Start has not run. Updating stays off and the teleport waits
            // two frames, after which the delayed coroutine turns updating back on.
            if (m_FollowerA == null)
            {
                m_NoUpdate = true;
                StartCoroutine(TeleportImplementationDelayed(_pos, ourBest, ourBestNext, bestAlong, ourCachedNext, _state, ourWaitNode, _speed));
            }
            else
            {
                TeleportImplementation(_pos, ourBest, ourBestNext, bestAlong, ourCachedNext, _state, ourWaitNode, _speed);
                m_NoUpdate = false;
            }
        }
        else
        {
            Debug.LogError(name + " Cant Find Teleport Nodes  " + bestID + " " + bestNextID + " best " + ourBest + " next " + ourBestNext);
        }
    }
    public IEnumerator TeleportImplementationDelayed(Vector3 _pos, TrafficNode best, TrafficNode bestNext, float bestAlong, TrafficNode _cachedNext, WaitingState _waitState, TrafficNode _waitNode, float _speed)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        TeleportImplementation(_pos, best, bestNext, bestAlong, _cachedNext, _waitState, _waitNode, _speed);
        m_NoUpdate = false;
    }
    /// <summary>
    /// Puts the car onto the given node pair with the wait state and speed the sender had. It
    /// rebuilds the follower and reapplies the cached exit, then clears all manoeuvre and U-turn
    /// flags. It returns true in every case.
    /// </summary>
    public bool TeleportImplementation(Vector3 _pos, TrafficNode best, TrafficNode bestNext, float bestAlong, TrafficNode _cachedNext, WaitingState _waitState, TrafficNode _waitNode, float _speed)
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            m_DebugString = "Teleport: to: " + _pos + " from " + transform.position;
            Log("Maybe Teleport _pos " + _pos + " best " + best + " bestNext " + bestNext + " best ALong " + bestAlong);
        }
        m_Teleported = true;
        transform.position = _pos;
        if (DebugOptions.ms_DebugEnabled)
        {
            Log("DID teleport to " + _pos + " best " + best + " bestNext " + bestNext + " along " + bestAlong + " wait State " + _waitState);
        }
        if (m_WaitingNode != null)
        {
            // Only the server holds queue entries, so only the server removes one. Clients just
            // overwrite the fields below.
            if (NetworkServer.active)
            {
                if (!m_WaitingNode.RemoveWaiting(this))
                {
                    Debug.LogError("we removed waiting but we werent in the waiting list ");
                }
            }
        }
        m_WaitingState = _waitState;
        m_WaitingNode = _waitNode;

        m_Speed = _speed;
        if (best != null)
        {
            if (m_FollowerA != null)
            {
                m_FollowerA.Destroy();
            }
            else
            {
                Debug.LogError(Utils.fullname(transform) + " Car has a null FollowA " + m_Parked);
            }
            m_FollowerA = new TrafficNodeFollower(best, bestNext, bestAlong, this, _cachedNext);
            m_FollowerA.m_DebugTime = 2;

            Vector3 pos = m_FollowerA.GetPos();
        }
        else
        {
            VelleZo.LogErrorSQL(name + " teleport but best node is null " + best, null);
        }
        if (m_FollowerA != null)
        {

            if (_cachedNext != null)
            {
                m_FollowerA.m_CacheNext = _cachedNext; // don't trust the follower A initializer to be correct
            }
            // The new follower's stopping distance is recomputed after the cached exit is set,
            // since junction stops compare against it.
            m_FollowerA.RecalcStoppingDistance();
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(" set cachedNext to(teleport info) " + m_FollowerA.m_CacheNext + " cn " + m_FollowerA.m_CurrentNode);
            }
        }

        m_UTurnAfter = float.MaxValue;
        m_UTurnASAP = false;
        m_UTurning = false;
        m_UnParking = false;
        m_Parking = false;
        m_ParkInStreet = false;

        return true;
    }
    /// <summary>
    /// A despawned entity is treated like one leaving the look-ahead trigger, so it no longer slows
    /// the car.
    /// </summary>
    public void DespawnedEvent(AIEntity _target, AIEventNotification _event)
    {
        Collider collider = _target.GetComponent<Collider>();
        HandleLookAheadCollision(collider, false);
    }

    /// <summary>
    /// Keeps m_InCollision in step with the look-ahead trigger. Other cars are not added, because
    /// Update finds them through the follower's CarWithin. Entering objects that are AIEntities get
    /// a despawn callback, and leaving ones lose it, so the list does not keep entities that have
    /// vanished.
    /// </summary>
    public void HandleLookAheadCollision(Collider other, bool _enter)
    {
        if (other == null)
        {
            return;
        }
        if (_enter)
        {
            if (!m_InCollision.Contains(other))
            {
                CarAI car = other.GetComponent<CarAI>();
                if(car == null)
                {  
                    AIEntity ai = other.GetComponent<AIEntity>();
                    if (ai)
                    {
                        ai.RegisterEventCallback(AIEventNotification.Despawn, DespawnedEvent);
                    }
                    m_InCollision.Add(other);
                }
            }
        }
        else
        {
            if (m_InCollision.Contains(other))
            {
                m_InCollision.Remove(other);
                AIEntity ai = other.GetComponent<AIEntity>();
                if (ai)
                {
                    ai.UnRegisterEventCallback(AIEventNotification.Despawn, DespawnedEvent);
                }
            }
        }
    }

    /// <summary>
    /// On KILLED, a kinematic car becomes a physics body. It is pushed along its last frame's
    /// motion at 1500 times that displacement, plus an upward force of 100 at a point 1 unit down
    /// and 3 units behind the motion, which tips it over. Example: moving 0.3 units gives a push of
    /// 450. It returns true for every message.
    /// </summary>
    public override bool HandleMessage(Message _msg)
    {
        EventMessageType type = _msg.m_Type;
        switch (type)
        {
            case EventMessageType.KILLED:
                {
                    if (GetComponent<Rigidbody>() != null && GetComponent<Rigidbody>().isKinematic)
                    {
                        GetComponent<Rigidbody>().isKinematic = false;
                        Vector3 force = (transform.position - m_LastPos);
                        force *= 1500.0f;
                        GetComponent<Rigidbody>().AddForce(force);

                        force.Normalize();
                        Vector3 point = transform.position - Vector3.up - force * 3;
                        force = Vector3.up * 100.0f;

                        GetComponent<Rigidbody>().AddForceAtPosition(force, point);
                    }
                }
                break;
            default:
                break;
        }

        return true;
    }

    /// <summary>
    /// Computes the pose the follower asks for. In cheap mode it returns the raw position and a
    /// flat heading, and only records the floor normal. Otherwise it smooths the heading, snaps
    /// height to ground found by a ray from 30 up down to 30 below, tilts by the floor normal, and
    /// banks during turns. _otherSide gives the mirrored pose on the far lane, which CalcUTurnPos
    /// uses as the U-turn target.
    /// </summary>
    void GetNodeLerp(out Vector3 pos, out Quaternion quat, bool _otherSide = false)
    {
        if (m_CheapMode == true)
        {
            Vector3 dir = m_FollowerA.GetDir();
            m_SmoothDir = dir;
            pos = m_FollowerA.GetPos(_otherSide);
            RaycastHit hitInfo;
            Ray ray = new Ray(pos + Vector3.up * 30, Vector3.down);
            if (Physics.Raycast(ray, out hitInfo, 60.0f, ms_Layers))
            {
                m_FloorUpLerp = hitInfo.normal;
            }
            if (_otherSide)
            {
                dir = -dir;
            }

            quat = Quaternion.LookRotation(dir, Vector3.up);
            return;
        }

        Vector3 dirTarget = m_FollowerA.GetDir();
        // SmoothDamp with the frame time as smoothing time and a maximum speed of 8.5 per second.
        // Without it the heading would jump at each node.
        m_SmoothDir = Vector3.SmoothDamp(m_SmoothDir, dirTarget, ref m_SmoothDirVel, Time.deltaTime, 8.5f);
        if (m_SmoothDir.magnitude < MoveSpeedThreshold)
        {
            m_SmoothDir = transform.forward;
        }
        else
        {
            m_SmoothDir.Normalize();
        }
        if (m_Teleported)
        {
            m_SmoothDir = dirTarget;
        }
        Vector3 tempDir = m_SmoothDir;
        if (_otherSide)
        {
            tempDir = -tempDir;
        }
        pos = m_FollowerA.GetPos(_otherSide);


        // Nodes flagged to use their own height skip the ground ray, and the follower's height is
        // kept.
        if (m_FollowerA.m_CurrentNode.m_CarHeightFromNodes == false)
        {
            RaycastHit hitInfo;
            Ray ray = new Ray(pos + Vector3.up * 30, Vector3.down);
            if (Physics.Raycast(ray, out hitInfo, 60.0f, ms_Layers))
            {
                m_FloorUpLerp = Vector3.SmoothDamp(m_FloorUpLerp, hitInfo.normal, ref m_FloorUpLerpVel, Time.deltaTime, 8.5f);
                if (m_Teleported)
                {
                    m_FloorUpLerp = hitInfo.normal;
                }
                if (m_FloorUpLerp.magnitude < MoveSpeedThreshold)
                {
                    m_FloorUpLerp = transform.up;
                }
                else
                {
                    m_FloorUpLerp.Normalize();
                }
                pos.y = hitInfo.point.y;
            }
        }
        m_Teleported = false;
        if (DebugOptions.ms_DebugEnabled)
        {
            VelleZo.DrawLineP(transform.position, transform.position + tempDir * 5.0f, Color.yellow, DebugLineType.VehicleNav, 20);
            VelleZo.DrawLineP(transform.position, transform.position + dirTarget * 5.0f, Color.cyan, DebugLineType.VehicleNav, 20);
            VelleZo.DrawLineP(transform.position, transform.position + m_FloorUpLerp * 5.0f, Color.magenta, DebugLineType.VehicleNav, 20);
        }
        Quaternion roll = Quaternion.identity;
        // Cosine of the ground slope, clamped to [0, 1]. Below 0.9999 the slope exceeds about 0.81
        // degrees and the heading is tilted.
        float floorAngle = Mathf.Clamp(Vector3.Dot(Vector3.up, m_FloorUpLerp), 0.0f, 1.0f);
        if (floorAngle < 0.9999f)
        {
            // Radians to degrees, using a literal value of pi.
            floorAngle = Mathf.Acos(floorAngle) / 3.1415927f * 180;
            Vector3 axisOfRotation = Vector3.Cross(Vector3.up, m_FloorUpLerp);
            // Near-flat normals give a tiny cross product. The car's right axis then serves as the
            // tilt axis.
            if (axisOfRotation.magnitude < MoveSpeedThreshold)
            {
                axisOfRotation = transform.right;
            }
            else
            {
                axisOfRotation.Normalize();
            }
            roll = Quaternion.AngleAxis(floorAngle, axisOfRotation);
            quat = roll * Quaternion.LookRotation(tempDir, Vector3.up);
        }
        else
        {
            if (tempDir.magnitude < MoveSpeedThreshold)
            {
                tempDir = transform.forward;
            }
            quat = Quaternion.LookRotation(tempDir, Vector3.up);
        }
        Vector3 lookDir = quat * Vector3.forward;
        if (m_FollowerA.m_Turning)
        {
            // Bank profile over the turn parameter m_BT. It stays at full bank up to 2/3 of the
            // turn, then falls in a straight line to zero at 1. Example: m_BT 0.8 gives 1.4, then
            // 2 - 1.4 = 0.6, and with m_TurnSize 0.5 the roll is 0.6 × 40 × 0.5 = 12°, negative
            // for right turns.
            float bt = m_FollowerA.m_BT * 3.0f;
            bt--;
            if (bt < 0)
            {
                bt = 0;
            }
            if (bt > 1)
            {
                bt = 2 - bt;
            }
            else
            {
                bt = 1;
            }
            if (m_FollowerA.m_RightTurn)
            {
                bt = -bt;
            }
            tempDir = lookDir;
            Quaternion temp = Quaternion.AngleAxis(bt * 40 * m_FollowerA.m_TurnSize, lookDir);
            quat = temp * quat;
        }
    }
    /// <summary>
    /// Moves the follower by a distance, offering the route's next node as the preferred exit. When
    /// the follower reports true, the route's head node is dropped. The server sends a position
    /// update each time the car crosses the middle of an edge. At the end, the car either U-turns,
    /// stops mid-street or starts parking, depending on how close it is to the route's end.
    /// </summary>
    void Advance(float dist)
    {
        TrafficNode bestNext = null;
        if (m_Path != null && m_Path.Count > 1)
        {
            bestNext = m_Path[1];
        }
        float oldT = m_FollowerA.m_T;
        if (m_FollowerA.Advance(dist, bestNext))
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                if (m_FollowerA != null)
                {
                    Log("Advance ret true curr: " + m_FollowerA.m_CurrentNode + " prev " + m_FollowerA.m_PrevNode + " waiting? " + m_WaitingNode + " wait state " + m_WaitingState);
                }
            }
            if (m_Path != null)
            {
                m_Path.RemoveAt(0);
                // A route that runs out like this makes the car park where it can.
                if (m_Path.Count == 0)
                {
                    Debug.LogError(" how did we run out of m_Path");
                    m_ForcePark = true;
                    m_Path = null;
                }
                else if (m_Path.Count == 2 && m_Path[1] == m_FollowerA.m_PrevNode)
                {
                    m_UTurnAfter = 1 - m_PathAlong;
                }
            }
        }
			
		// Sending a position anywhere between .5 and 1.0 will result in the car skipping over
		// a node if it is going very slowly, so we send it every .5 and mark it as _isMid
		// in CarAI.RpcTeleportCar
        if (NetworkServer.active && oldT < .5f && m_FollowerA.m_T > 0.5f && !m_FollowerA.m_Turning)
        {
            // send position corrections every node
            int prevID = m_FollowerA.m_PrevNode.m_SUID;
            int nextID = m_FollowerA.m_CurrentNode.m_SUID;
            int cacheID = -1;
            int waitID = -1;
            float along = m_FollowerA.m_T;
            if (m_FollowerA.m_CacheNext != null)
            {
                cacheID = m_FollowerA.m_CacheNext.m_SUID;
            }
            if (m_WaitingNode != null)
            {
                waitID = m_WaitingNode.m_SUID;
            }
            // Ids of -1 tell the client there is no cached exit or no wait node.
            CallRpcTeleportCar(transform.position, prevID, nextID, along, m_RandomIntsIndex, cacheID, m_WaitingState, waitID, m_Speed, false, true);
        }

        if (m_Path != null && m_Occupants.Count > 0)
        {
            if (m_Occupants.Count > 0)
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    if (m_FollowerA != null)
                    {
                        m_Occupants[0].SetDebugText(" " + m_Path.Count + " t " + m_FollowerA.m_T + " >= " + m_PathAlong, false);
                    }
                }
            }
        }

        // Braking distance v²/(2a) from t = v/a and d = vt - ½at², converted to an edge fraction
        // with m_LenRecip. Example: v 20 and a 50 give t 0.4 and d 8 - 4 = 4 units. On a 40-unit
        // edge that is 0.1, so the end action triggers when m_T + 0.1 reaches its target.
        float distTillStop = (m_Speed / m_Deceleration);
        float dist2 = m_Speed * distTillStop - 0.5f*m_Deceleration * distTillStop* distTillStop;
        dist2 = dist2 * m_FollowerA.m_LenRecip;
        if (m_ParkingNodeNext == null && m_Path != null && m_Path.Count == 2 && m_FollowerA.m_Turning == false && m_FollowerA.m_T + dist2 >= m_UTurnAfter && !Manager.GetNetworkManager().IsMultiplayerActive() )
        {
            // UTurn is too messy to implement in multiplayer
			StartUTurn(true);
            m_Path.RemoveAt(0);
        }
        else if (m_ParkingNodeNext == null && m_Path != null && m_Path.Count == 1 && m_FollowerA.m_Turning == false && m_FollowerA.m_T + dist2 >= m_PathAlong)
        {
            // The destination lies mid-edge. The car brakes there and holds until a new
            // destination arrives.
            m_PauseInStreet = true;
            m_Path = null;
        }
        else if (m_ParkingNodeNext != null && m_Path != null && m_Path.Count == 1 && m_FollowerA.m_CurrentNode == m_ParkingNodeNext)
        {
            // The route's parking space has become the current node. The car claims the space and
            // starts the parking lerp toward the node's pose.
            m_Path = null;
            m_ParkingNode = m_ParkingNodeNext;
            CalcParkingPos();
            m_ParkingNode.m_ParkingInUse = true;
            m_ForcePark = false;
            m_Parking = true;
            m_ParkingTimer = 0.0f;
            m_ParkingNodeNext = null;
        }
    }

    /// <summary>
    /// Engine sound. While moving, volume rises by 1 per second up to 1. While stopped, it falls to
    /// 0. An inactive cue is restarted after a random 1-2 s delay. Pitch follows speed at up to the
    /// blend speed per second, clamped to [0, speed]. Example: speed 20, pitch 5, blend 10, dt
    /// 0.016 gives pitch 5.16, and the cue pitch is 1 + 5.16 × the multiplier.
    /// </summary>
    void UpdateAudio()
    {
        if (m_Cue == null)
        {
            return;
        }
        if (m_CheapMode == true)
        {
            if (!m_CueInstance.Active)
            {
                m_CueInstance.Stop();
            }
            return;
        }
        if (m_Speed > 0.0f)
        {
            m_Volume += Time.deltaTime;
            if (m_Volume > 1)
            {
                m_Volume = 1;
            }
            if (!m_CueInstance.Active)
            {
                m_RetryReplayAudioTimer -= Time.deltaTime;
                if (m_RetryReplayAudioTimer < 0)
                {
                    m_CueInstance = SECTR_AudioSystem.Play(m_Cue, transform, Vector3.zero, true);
                    m_RetryReplayAudioTimer = 1 + UnityEngine.Random.value;
                }
            }
            if (m_CueInstance.Active)
            {
                float delta = m_Speed - m_Pitch;
                float deltaSpeed = AudioManager.Get().m_VehiclePitchBlendSpeed;
                if (delta < -deltaSpeed)
                {
                    delta = -deltaSpeed;
                }
                if (delta > deltaSpeed)
                {
                    delta = deltaSpeed;
                }
                delta *= Time.deltaTime;
                m_Pitch += delta;
                m_Pitch = Mathf.Clamp(m_Pitch, 0.0f, m_Speed);
                m_CueInstance.Pitch = 1.0f + (m_Pitch) * AudioManager.Get().m_VehicleSpeedToPitchMult;

            }
        }
        else
        {
            m_Volume -= Time.deltaTime;
            if (m_Volume < 0)
            {
                m_Volume = 0;
            }
        }
        m_CueInstance.Volume = m_Volume;
    }

    /// <summary>
    /// During unparking or a U-turn, other cars measure against where this car is heading, not
    /// where it stands.
    /// </summary>
    public Vector3 CarPosForCollisionCheck()
    {
        if (m_UnParking || m_UTurning)
        {
            return m_LerpDest;
        }
        return transform.position;
    }

    /// <summary>
    /// Returns true when this car may be left out of _car's checks. A car waiting at the node _car
    /// is passing through is never left out. A car unparking, or U-turning onto the edge _car is
    /// on, is left out within 5 units, or at any range if _car is also unparking. A car parked off
    /// the street is left out.
    /// </summary>
    public bool IgnoreMeWhenDriving(CarAI _car)
    {
        bool closeEnoughToIgnore = false;
        if (m_WaitingState == WaitingState.WAIT && _car.m_WaitingState == WaitingState.GO && m_WaitingNode == _car.m_WaitingNode)
        {
            return false;
        }
        if (m_UTurning && m_FollowerA.m_EdgeTemp == _car.m_FollowerA.m_Edge && !_car.m_UTurning)
        {
            closeEnoughToIgnore = true;
        }
        if (m_UnParking)
        {
            closeEnoughToIgnore = true;
        }
        if (closeEnoughToIgnore)
        {
            Vector3 delta = _car.CarPosForCollisionCheck() - CarPosForCollisionCheck();
            float dist = delta.magnitude;
            if (dist <= 5.0f)
            {
                return true;
            }
            if (_car.m_UnParking)
            {
                return true;
            }
        }
        if (m_Parked && !m_ParkInStreet && !m_UnParking)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Records the offset to _wantPos and starts the enter blend at 0.001, so Update's "&gt; 0"
    /// check picks it up. While parked, Update then slides the base pose along the offset as the
    /// timer climbs 2 per second to 1, which takes about half a second.
    /// </summary>
    public void StartEnterVehicle(Vector3 _wantPos)
    {
        Vector3 delta = _wantPos - transform.position;
        m_DeltaMove = delta;
        m_EnterVehicleTimer = MoveSpeedThreshold;
        m_LastStaticPos = transform.position;
        m_LastStaticRot = transform.rotation;
    }

    /// <summary>
    /// Ends the enter blend. An empty car that was holding in the street drops its route and starts
    /// unparking.
    /// </summary>
    public void FinishEnterVehicle()
    {
        m_EnterVehicleTimer = 0;
        if (m_Occupants.Count == 0 && m_ParkInStreet)
        {
            SetNavCutterState(false);
            if (DebugOptions.ms_DebugEnabled)
            {
                Debug.Log(transform.name + " car start unparking because empty and parked in street");
            }
            m_UnParking = true;
            if (m_Path != null)
            {
                m_Path.Clear();
            }
            m_Path = null;
        }
    }

    /// <summary>
    /// Starts a 0.5 s delay, after which Update fires the matching door-close trigger and sound
    /// once.
    /// </summary>
    public void RequestCloseDoor(bool _left)
    {
        if (_left)
        {
            m_LeftCloseTimer = 0.5f;
        }
        else
        {
            m_RightCloseTimer = 0.5f;
        }
    }

    /// <summary>
    /// Returns the junction node (more than two connections) the car must stop at, if any. It
    /// checks the node ahead against the stopping distance. If that node is no junction, it checks
    /// the cached exit when that exit is a junction closer than the stopping distance. Example:
    /// stopping distance 10 and a gap of 6 mean stopping at the cached junction once within 4 of
    /// the node ahead.
    /// </summary>
    bool StopAtJunction(out TrafficNode stopNode)
    {
        stopNode = null;
        if (m_FollowerA == null)
        {
            VelleZo.LogErrorSQL("StopAtJunction: car has null m_FollowerA ", null);
            VelleZo.LogErrorSQL("StopAtJunction: car has null m_FollowerA " + name, null);
            return false;
        }
        // Unity's overloaded equality makes this true for a destroyed component.
        if (this == null || transform == null)
        {
            VelleZo.LogErrorSQL("StopAtJunction: car has null transform " + transform, null);
            return false;
        }
        if (m_FollowerA.m_CurrentNode.JunctionCount() > 2)
        {
            float junctionDist = m_FollowerA.DistFromNextNode();
            if (junctionDist < m_FollowerA.m_StoppingDistance)
            {
                if (DebugOptions.ms_DebugNetEnabled && m_FollowerA != null)
                {
                    Log(name + " stop at current node " + m_FollowerA.m_CurrentNode + " junct dist " + junctionDist + " pos " + transform.position, 0);
                }
                stopNode = m_FollowerA.m_CurrentNode;
                return true;
            }
        }
        else if (m_FollowerA.m_CacheNext && m_FollowerA.m_CacheNext.JunctionCount() > 2)
        {
            Vector3 gap = m_FollowerA.m_CacheNext.transform.position - m_FollowerA.m_CurrentNode.transform.position;
            float gapLength = gap.magnitude;
            if (gapLength < m_FollowerA.m_StoppingDistance)
            {
                float remaining = m_FollowerA.m_StoppingDistance - gapLength;
                if (m_FollowerA.DistFromNextNode() < remaining)
                {
                    if (DebugOptions.ms_DebugEnabled && m_FollowerA != null)
                    {
                        Log(" stop at m_CacheNext node " + m_FollowerA.m_CacheNext + " dist " + m_FollowerA.DistFromNextNode() + " current node " + m_FollowerA.m_CurrentNode, 0);
                    }
                    stopNode = m_FollowerA.m_CacheNext;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Called each frame while not waiting. A door on the node ahead is opened first, and only one
    /// door is handled at a time. Otherwise, at a junction the car enters WAIT. On the server it
    /// joins the node's queue and goes at once if it is first and the junction is clear, sending
    /// the exit to clients. On a client it goes at once if it holds a matching permission, taking
    /// over the server's random index.
    /// </summary>
    void CheckShouldWait()
    {
        TrafficNode stopNode = null;
        if (m_FollowerA == null)
        {
            VelleZo.LogErrorSQL("CheckShouldWait: car has null m_FollowerA ", null);
            VelleZo.LogErrorSQL("CheckShouldWait: car has null m_FollowerA " + name, null);
            return;
        }
        if (this == null || transform == null)
        {
            VelleZo.LogErrorSQL("CheckShouldWait: car has null transform " + transform, null);
            return;
        }
        // RealDistToNextNode above minus the stopping distance opens the door while the car
        // approaches, and stops doing so once the car is that far past the node.
        if (m_CloseDoor == null && m_FollowerA.m_CurrentNode.m_Door != null && m_FollowerA.RealDistToNextNode(transform) > -m_FollowerA.m_StoppingDistance)
        {
            m_FollowerA.m_CurrentNode.m_Door.Open(false, null);
            m_CloseDoor = m_FollowerA.m_CurrentNode.m_Door;
            // The door is asked to close half a second later. Update keeps renewing that request
            // while the car is near.
            m_CloseDoor.CloseDoorAfter(0.5f);
            if (DebugOptions.ms_DebugEnabled)
            {
                Vector3 diff = transform.position - m_CloseDoor.transform.position;
                float dot = Vector3.Dot(diff, transform.forward);
                if (dot > 4)
                {
                    Debug.LogError("we are openenig a door we want to close " + name, gameObject);
                }
            }
        }
        else if (StopAtJunction(out stopNode))
        {
            m_WaitingNode = stopNode;
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(name + " Stop at junction so add waiting " + m_WaitingNode, 0);
            }
            // Clients never queue. They wait for RpcGoThroughJunction instead.
            if (NetworkServer.active)
            {
                m_WaitingNode.AddWaiting(this);
            }
            m_WaitingState = WaitingState.WAIT;
            m_WaitingTime = 0;
            m_WaitingTimeTotal = 0;
            if (NetworkServer.active && m_WaitingNode.PeekWaiting() == this && m_FollowerA.JunctionClear(this))
            {
                if (m_FollowerA.m_CacheNext != null)
                {
                    CallRpcGoThroughJunction(m_WaitingNode.m_SUID, m_FollowerA.m_CacheNext.m_SUID, m_RandomIntsIndex);
                }
                else
                {
                    string error = "RpcGoThroughJunction: m_FollowerA.m_CacheNextis null server active? " + NetworkServer.active + " cn: " + m_FollowerA.m_CurrentNode + " pn: " + m_FollowerA.m_PrevNode;
                    LogError(error, 0);
                    VelleZo.LogErrorSQL(error, m_FollowerA.m_CurrentNode.gameObject);
                }
                m_WaitingState = WaitingState.GO;
            }
            else if (!NetworkServer.active && (m_NetWaitTN == m_WaitingNode || m_NetWaitTNPrev == m_WaitingNode))
            {
                if (m_NetWaitTN == m_WaitingNode)
                {
                    // The server's random index replaces the client's, so the next GetNextRand
                    // picks the same branch as on the server.
                    m_RandomIntsIndex = m_NetWaitRIndex;
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log(name + "saj CONSUME net wait at  " + m_WaitingNode + " m_NetWaitTN:" + m_NetWaitTN + " m_NetWaitNextTN: " + m_NetWaitNextTN +
                            " m_NetWaitTNPrev: " + m_NetWaitTNPrev + " m_NetWaitNextTNPrev: " + m_NetWaitNextTNPrev, 0);
                    }
                    m_NetWaitTN = null;
                    m_NetWaitNextTN = null;
                }
                else if (m_NetWaitTNPrev == m_WaitingNode)
                {
                    m_RandomIntsIndex = m_NetWaitRIndexPrev;
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log(name + "saj CONSUME prev net wait at " + m_WaitingNode + " m_NetWaitTN:" + m_NetWaitTN + " m_NetWaitNextTN: " + m_NetWaitNextTN +
                            " m_NetWaitTNPrev: " + m_NetWaitTNPrev + " m_NetWaitNextTNPrev: " + m_NetWaitNextTNPrev, 0);
                    }
                    m_NetWaitTNPrev = null;
                    m_NetWaitNextTNPrev = null;
                }
                // Clients start the junction at cruise speed, as their speed was not ramped by the
                // server's waiting logic.
                m_Speed = m_CruiseSpeed;
                m_WaitingState = WaitingState.GO;
            }
            else
            {
                SECTR_AudioSystem.Play(AudioManager.Get().m_CarStop, transform, Vector3.zero);
            }
        }
    }

    /// <summary>
    /// Releases follower, queue entry and callbacks, then gives back the spawn slot of a car that
    /// was driving.
    /// </summary>
    void OnDestroy()
    {
        Erase();
        if (!m_Parked && m_CarSpawned)
        {
            AIWorld.Get().m_CarsSpawned--;
            if (AIWorld.Get().m_CarsSpawned < 0)
            {
                AIWorld.Get().m_CarsSpawned = 0;
            }
        }
    }

    /// <summary>
    /// Sets up a U-turn from the current pose to the mirrored pose on the far lane. Callers that
    /// have already laid the blockage pass false.
    /// </summary>
    void StartUTurn(bool _insertBlockage)
    {
        m_ParkInStreet = false;
        CalcUTurnPos();
        m_ForcePark = false;
        m_Parking = false;
        m_UTurning = true;
        m_ParkingTimer = 0.0f;
        m_ForceParkTimer = 0;
        if (_insertBlockage)
        {
            m_FollowerA.InsertTemporaryBlockageOnOtherSideOfTheRoad();
        }
        if (DebugOptions.ms_DebugEnabled)
        {
            Log("Start UTurning", 0);
        }
    }

    /// <summary>
    /// Search target that stops at the first node outside a parking dead end, which is the way out
    /// to the road.
    /// </summary>
    public static bool searchForNotParked(TrafficNode _node)
    {
        return !_node.m_ParkingDeadEnd;
    }
    /// <summary>
    /// Search target: a parking space that nobody holds.
    /// </summary>
    public static bool searchForParkingSpace(TrafficNode _node)
    {
        return _node.m_ParkingSpace && _node.m_ParkingInUse == false;
    }

    /// <summary>
    /// Limits the parking search to dead-end nodes, so it stays inside the parking area.
    /// </summary>
    bool searchIsValidCapPark(TrafficNode _node)
    {
        return _node.m_ParkingDeadEnd;
    }

    /// <summary>
    /// Ten values from 0 to 9, rolled on the server and synced to clients. Together with
    /// m_RandomIntsIndex they form a branch sequence shared by server and clients.
    /// </summary>
    public SyncListInt m_RandomInts = new SyncListInt();

    /// <summary>
    /// Reads the list cyclically, then advances the index. Example: index 13 with 10 entries reads
    /// entry 3 and leaves the index at 14.
    /// </summary>
    public int GetNextRand()
    {
        int val = m_RandomInts[m_RandomIntsIndex % m_RandomInts.Count];
        if (DebugOptions.ms_DebugNetEnabled)
        {
            Log(name + " choose random int index " + m_RandomIntsIndex + " is " + m_RandomInts[m_RandomIntsIndex % m_RandomInts.Count]);
        }

        m_RandomIntsIndex++;

        return val;
    }

    /// <summary>
    /// Client-side junction permission from the latest RpcGoThroughJunction: the node, its exit and
    /// the random index to adopt.
    /// </summary>
    TrafficNode m_NetWaitTN = null;
    TrafficNode m_NetWaitNextTN = null;
    int m_NetWaitRIndex;
    float m_NetWaitTime = 0;


    /// <summary>
    /// The permission before the latest one, kept so it can still be used if the car reaches that
    /// junction after a newer message has arrived.
    /// </summary>
    TrafficNode m_NetWaitTNPrev = null;
    TrafficNode m_NetWaitNextTNPrev = null;
    float m_NetWaitPrevTime;
    int m_NetWaitRIndexPrev = 0;


    Vector3 m_SmoothDir;
    Vector3 m_SmoothDirVel;
    Vector3 m_FloorUpLerpVel;
    Vector3 m_FloorUpLerp = Vector3.up;

    /// <summary>
    /// Scratch list shared by every car. Update fills and clears it within one call.
    /// </summary>
    static List<Collider> ms_RemoveMe = new List<Collider>();

    /// <summary>
    /// One frame of driving, in order: manoeuvre lerps, door timers, the enter blend, then speed
    /// limits from the car ahead, look-ahead colliders, doors and junction waits. After that come
    /// parking requests, speed integration, the driving step along the follower, and the bob
    /// applied to the base pose. Each stage can lower m_WantSpeed, so the lowest limit set before
    /// integration wins.
    /// </summary>
    void Update()
    {
        if (DebugOptions.ms_DebugEnabled && m_FollowerA != null)
        {
            SetDebugText("netID " + m_UID.m_NetID.Value + " rI " + m_RandomIntsIndex + " speed: " + m_Speed +
                " m_T " + m_FollowerA.m_T + " m_BT " + m_FollowerA.m_BT + " turn " + m_FollowerA.m_Turning +
                " nextT " + m_FollowerA.m_NextTurn + " m_Parking: " + m_Parking + " UnParking " + m_UnParking +
                " ParkInStreet " + m_ParkInStreet + " UTurning " + m_UTurning + " park timer " + m_ParkingTimer +
                " Wait State " + m_WaitingState + " InCol.Count " + m_InCollision.Count, true);
        }
        // Client not yet synced by the first RpcTeleportCar.
        if (m_NoUpdate)
        {
            return;
        }
        // A parked car with no pending manoeuvre does nothing, not even bob.
        if (m_Parked == true && m_UnParking == false && m_UTurnASAP == false && m_UTurning == false)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                if (m_FollowerA != null)
                {
                    SetDebugText(name + " NoUpdate " + m_DebugString + " m_T " + m_FollowerA.m_T +
                        " m_BT " + m_FollowerA.m_BT + " turn " + m_FollowerA.m_Turning +
                        " nextT " + m_FollowerA.m_NextTurn + " m_Parking: " + m_Parking +
                        " m_UnParking " + m_UnParking + " m_ParkInStreet " + m_ParkInStreet +
                        " m_UTurning " + m_UTurning + " park timer " + m_ParkingTimer, true);
                }
            }
            return;
        }
        if (DebugOptions.ms_DebugEnabled)
        {
            if (m_FollowerA != null)
            {
                if (m_FollowerA.m_PrevNode != null)
                {
                    VelleZo.DrawArrow(transform.position, m_FollowerA.m_CurrentNode.transform.position);
                    VelleZo.DrawArrow(transform.position, m_FollowerA.m_PrevNode.transform.position, Color.blue);

                    if (m_FollowerA.m_Turning)
                    {
                        VelleZo.DrawLine(transform.position, transform.position + Vector3.up * 20);
                    }
                }
            }
        }
        if (DebugOptions.ms_DebugEnabled)
        {
            if (m_FollowerA != null)
            {
                if (m_Path != null && m_Path.Count > 0)
                {
                    string bug = "Nav Path: ";
                    foreach (TrafficNode node in m_Path)
                    {
                        bug += node.name;
                    }
                    SetDebugText(bug);
                }
            }
        }
        // Manoeuvre mode: the car does not drive. It waits for a gap in traffic, then moves the
        // timer and lerps the pose. m_Teleported makes the first driving frame afterwards snap its
        // heading.
        if (m_Parking || m_UnParking || m_UTurning)
        {
            m_Teleported = true;
            if (DebugOptions.ms_DebugEnabled)
            {
                Log("SET m_WantSpeed=0 stop m_Parking " + m_Parking + " m_UnParking " + m_UnParking + " m_UTurning " + m_UTurning);
            }
            m_WantSpeed = 0;
            m_Speed = 0;

            float dist = 5.0f;
            CarAI car;
            bool waitingForTraffic = false;
            // After 0.2 s of a U-turn the car checks the far lane within 5 units ahead and behind,
            // and pauses if a car is there.
            if (m_UTurning && m_ParkingTimer > 0.2f)
            {
                if (m_FollowerA.CarWithinOSR(ref dist, out car) || m_FollowerA.CarWithinBehindOSR(ref dist, out car)) // other side
                {
                    Log(transform.name +  "waiting to pull into traffic from uturn",0);
                    waitingForTraffic = true;
                }
            }
            // Parking and unparking check the car's own lane after 0.3 s instead.
            if (!waitingForTraffic && m_UTurning == false && m_ParkingTimer > 0.3f)
            {
                if (m_FollowerA.CarWithin(ref dist, out car) || m_FollowerA.CarWithinBehind(ref dist))
                {
                    Log(transform.name + "waiting to pull into traffic from parked", 0);
                    waitingForTraffic = true;
                }
            }
            if (!waitingForTraffic)
            {
                m_ParkingTimer += Time.deltaTime * 0.7f;
            }
            Vector3 pos = transform.position;


            pos = Vector3.Lerp(m_LerpFrom, m_LerpDest, m_ParkingTimer);
            transform.rotation = Quaternion.Slerp(m_LerpFromQ, m_LerpDestQ, m_ParkingTimer);
            Log(" turning " + m_ParkingTimer + " forward " + transform.forward + " pos " + pos);
            VelleZo.DrawArrow(m_LerpDest, m_LerpDestQ, 5, Color.red, DebugLineType.Vehicles);
            VelleZo.DrawArrow(m_LerpFrom, m_LerpFromQ, 5, Color.green, DebugLineType.Vehicles);
            // The AI world position update runs before the new position is written.
            UpdateAIWorldPosition();
            transform.position = pos;
            m_LastStaticPos = transform.position;
            m_LastStaticRot = transform.rotation;
            // Street parking ends at once, since its lerp target equals its start.
            if (m_ParkingTimer > 1.0f || m_ParkInStreet == true)
            {
                if (m_UTurning)
                {
                    m_UTurning = false;
                    m_Teleported = true;
                    // End of a U-turn: the blockage is removed and the follower turns round. A
                    // U-turn that was undone leaves the follower facing its old way. A route that
                    // now points back re-arms a later U-turn.
                    m_FollowerA.RemoveTemporaryBlockage();
                    if (!m_UnUTurning)
                    {
                        m_FollowerA.Flip();
                    }
                    m_UnUTurning = false;
                    if (m_Path != null && m_Path.Count == 2 && m_Path[1] == m_FollowerA.m_PrevNode)
                    {
                        m_UTurnAfter = 1 - m_PathAlong;
                    }
                }
                else if (m_UnParking)
                {
                    m_PauseInStreet = false;
                    m_ParkInStreet = false;
                    m_UnParking = false;
                    Networkm_Parked = false;
                    if (m_ParkingNode != null)
                    {
                        m_ParkingNode.m_ParkingInUse = false;
                    }
                    m_ParkingNode = null;
                }
                else if (m_Parking)
                {
                    if (m_Path != null)
                    {
                        m_Path.Clear();
                    }
                    m_Path = null;
                    m_Parking = false;
                    Networkm_Parked = true;

                    m_PauseInStreet = false;
                    SetNavCutterState(true);
                    if (m_ParkingNode != null)
                    {
                        m_FollowerA.m_CurrentNode = m_ParkingNode.GetFirstNext();
                        m_FollowerA.m_PrevNode = m_ParkingNode;
                        m_FollowerA.m_T = 0.0f;
                        m_FollowerA.m_Turning = false;
                        m_ParkingNode.m_ParkingInUse = true;
                    }
                }
            }
        }
        else if (m_UTurnASAP)
        {
            m_UTurnASAP = false;
            StartUTurn(true);
        }
        if (m_LeftCloseTimer > 0.0f)
        {
            m_LeftCloseTimer -= Time.deltaTime;
            if (m_LeftCloseTimer < 0.0f)
            {
                SetAnimTrigger(m_APCarDoorCloseL, false);
                SECTR_AudioSystem.Play(AudioManager.Get().m_CarDoorClose, transform, Vector3.zero);
            }
        }
        if (m_RightCloseTimer > 0.0f)
        {
            m_RightCloseTimer -= Time.deltaTime;
            if (m_RightCloseTimer < 0.0f)
            {
                SetAnimTrigger(m_APCarDoorCloseR, false);
                SECTR_AudioSystem.Play(AudioManager.Get().m_CarDoorClose, transform, Vector3.zero);
            }
        }
        // When not parked, the enter blend falls to 0 at 2 per second. When parked, it rises to 1
        // and slides the base pose by m_DeltaMove. On the frame that crosses 1, the step is
        // shortened by the overshoot and the timer clamps to 1.
        if (m_EnterVehicleTimer > 0)
        {
            if (!m_Parked)
            {
                m_EnterVehicleTimer -= Time.deltaTime * 2;
                if (m_EnterVehicleTimer < 0)
                {
                    m_EnterVehicleTimer = 0;
                }
            }
            else
            {
                if (m_EnterVehicleTimer < 1)
                {
                    m_EnterVehicleTimer += Time.deltaTime * 2;
                    if (m_EnterVehicleTimer > 1)
                    {
                        m_LastStaticPos += m_DeltaMove * (Time.deltaTime - (m_EnterVehicleTimer - 1)) * 2;
                        m_EnterVehicleTimer = 1;
                    }
                    else
                    {
                        m_LastStaticPos += m_DeltaMove * Time.deltaTime * 2;
                    }
                }
            }
        }
        // In cheap movement the rest of the update runs only on every fourth frame, using four
        // times the frame time so average speed is kept.
        float deltaSpeed = Time.deltaTime;
        if (m_CheapMovement)
        {
            m_Tick++;
            if (m_Tick < 4)
            {
                return;
            }
            m_Tick = 0;
            deltaSpeed *= 4f;
        }
        if (m_FollowerA == null)
        {
            SetDebugText(" wtf no FollowerA", false);
            return;
        }
        {
            // CarWithin searches up to 28 units ahead and shrinks distance to the gap it finds.
            // The gap less 8 becomes the wanted speed when under 20. Example: a car 18 ahead gives
            // 10, held for 0.5 s at deceleration 100.
            float distance = 28;
            CarAI car;
            if (!m_UTurning && m_FollowerA.CarWithin(ref distance, out car))
            {
                distance -= 8;
                if (DebugOptions.ms_DebugEnabled)
                {
                    SetDebugText("slowdown because CarWithin " + distance, true);
                }
                if (distance < 20)
                {
                    if (distance < 0)
                    {
                        distance = 0;
                    }
                    if (m_WaitingState == WaitingState.GO || m_WaitingState == WaitingState.WAIT)
                    {
                        if (distance < 10.0f)
                        {
                            // The car ahead waits at the same junction, heading within about 45
                            // degrees of this car (dot > 0.707). This car drops out of the queue
                            // and follows behind it.
                            if (car.m_WaitingNode == m_WaitingNode && car.m_WaitingState == WaitingState.WAIT)
                            {
                                float forwardDot = Vector3.Dot(transform.forward, car.transform.forward);
                                if (forwardDot > 0.707f)
                                {
                                    if (NetworkServer.active)
                                    {
                                        m_WaitingNode.RemoveWaiting(this);
                                    }
                                    if (DebugOptions.ms_DebugEnabled)
                                    {
                                        Log(name + " Emergency fixup because the car ahead of us is waiting release waiting node " + m_WaitingNode);
                                    }
                                    m_WaitingState = WaitingState.NONE;
                                    m_WaitingNode = null;
                                }
                            }
                        }
                    }
                    if (DebugOptions.ms_DebugEnabled && distance < 3.0f)
                    {
                        if (m_StopTime <= 0)
                        {
                            Log(" Set Low m_WantSpeed < " + distance + " because  distToNextCar " + distance + " nextCar " + car +
                                " nextCar cn " + car.m_FollowerA.m_CurrentNode);
                        }
                    }
                    m_WantSpeed = distance;
                    m_StopTime = 0.5f;
                    m_Deceleration = 100;
                    // Jammed for more than 10 s with no route, no junction wait and no parking, in
                    // single player: the car tries a U-turn. The attempt fails if a car within 8
                    // units on the far lane is U-turning, waiting or slower than 5, or if either
                    // node is one-way. The jam timer restarts after every attempt.
                    if (m_WantSpeed < 1.0f && m_UTurning == false)
                    {
                        if (m_Path == null || m_Path.Count == 0)
                        {
                            if (m_WaitingNode == null)
                            {
                                m_TrafficJamTime += Time.deltaTime;
                                if (m_TrafficJamTime > 10.0f)
                                {
                                    if (m_FollowerA.m_Turning == false)
                                    {
                                        if (m_WaitingState == WaitingState.NONE)
                                        {
                                            if (m_Parked == false)
                                            {
                                                if (m_Parking == false)
                                                {
                                                    if (m_ForcePark == false)
                                                    {
                                                        if (!Manager.GetNetworkManager().IsMultiplayerActive())
                                                        {
															// UTurns are too messy to implement in multiplayer
                                                            bool valid = true;

                                                            m_FollowerA.InsertTemporaryBlockageOnOtherSideOfTheRoad();
                                                            {
                                                                float distanceOSR = 8;
                                                                CarAI carOSR;
                                                                if (m_FollowerA.CarWithinOSR(ref distanceOSR, out carOSR) ||
                                                                    m_FollowerA.CarWithinBehindOSR(ref distanceOSR, out carOSR))
                                                                {
                                                                    if (carOSR != null)
                                                                    {
                                                                        if (carOSR.m_UTurning || carOSR.m_WaitingState != WaitingState.NONE || carOSR.m_Speed < 5)
                                                                        {
                                                                            valid = false;
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                            if (m_FollowerA.m_PrevNode.m_OneWay || m_FollowerA.m_CurrentNode.m_OneWay)
                                                            {
                                                                valid = false;
                                                            }
                                                            if (valid)
                                                            {
                                                                StartUTurn(false);
                                                            }
                                                            else
                                                            {
                                                                m_FollowerA.RemoveTemporaryBlockage();
                                                            }
                                                            m_TrafficJamTime = 0.0f;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                m_TrafficJamTime = 0.0f;
            }
        }

        // Distance to the nearest bounds of a live look-ahead collider, less 4, becomes the wanted
        // speed when under 20, and is zeroed below 0.3. Example: nearest bounds at 6 give speed 2.
        // Disabled or destroyed colliders are collected for removal, and dead entities are
        // skipped.
        if (m_InCollision.Count > 0)
        {

            float minDist = 99999;

            for (int i = 0; i < m_InCollision.Count; i++)
            {

                // check for disabled colliders
                Collider entity = m_InCollision[i];

                if (entity == null || entity.enabled == false || entity.gameObject.activeSelf == false)
                {
                    ms_RemoveMe.Add(entity);
                }
                else
                {
                    AIEntity aie = entity.GetComponent<AIEntity>();
                    if(aie != null)
                    {
                        if (aie.m_Dead)
                        {
                            continue;
                        }
                    }

                    Vector3 pos = entity.ClosestPointOnBounds(transform.position);
                    float dist = (pos - transform.position).magnitude;
                    if (dist < minDist)
                    {
                        minDist = dist;
                    }
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        VelleZo.DrawLine(transform.position, pos, Color.white);
                    }
                }
            }

            minDist -= 4;
            if (minDist < 20)
            {
                if (minDist < 0.3f)
                {
                    minDist = 0;
                }
                m_WantSpeed = minDist;

                if (DebugOptions.ms_DebugEnabled)
                {
                    if (minDist < 3.0f)
                    {
                        Log(" Set Low m_WantSpeed  " + minDist + " because  dist collision count");

                    }
                }
                m_StopTime = 0.5f;
                m_Deceleration = 100;
            }
        }
        // Removal happens after the loop so the list is not changed while it is being walked.
        for (int i = 0; i < ms_RemoveMe.Count; i++)
        {
            m_InCollision.Remove(ms_RemoveMe[i]);
        }
        ms_RemoveMe.Clear();

        if (DebugOptions.ms_DebugEnabled)
        {
            var nodeLin = Vector3.Lerp(m_FollowerA.m_PrevNode.transform.position, m_FollowerA.m_CurrentNode.transform.position, m_FollowerA.m_T);
            VelleZo.DrawArrow(transform.position, nodeLin + Vector3.up * 5.0f, Color.cyan);
        }

        if (DebugOptions.ms_DebugEnabled)
        {
            if (m_FollowerA != null)
            {
                if (m_FollowerA.m_EdgeTemp != null)
                {
                    VelleZo.DrawLine(transform.position, transform.position + Vector3.up * 10.0f, Color.cyan, DebugLineType.VehiclesLL);
                }
                if (m_FollowerA.m_EdgePosTemp != null)
                {
                    if (m_FollowerA.m_EdgePosTemp.Next != null)
                    {
                        VelleZo.DrawArrow(transform.position, m_FollowerA.m_EdgePosTemp.Next.Value.transform.position, Color.cyan, DebugLineType.VehiclesLL);
                    }
                    if (m_FollowerA.m_EdgePosTemp.Previous != null)
                    {
                        VelleZo.DrawArrow(transform.position, m_FollowerA.m_EdgePosTemp.Previous.Value.transform.position, Color.magenta, DebugLineType.VehiclesLL);
                    }
                }

                if (m_FollowerA.m_EdgePos != null)
                {
                    if (m_FollowerA.m_EdgePos.Next != null)
                    {
                        VelleZo.DrawArrow(transform.position, m_FollowerA.m_EdgePos.Next.Value.transform.position, Color.red, DebugLineType.VehiclesLL);
                    }
                    if (m_FollowerA.m_EdgePos.Previous != null)
                    {
                        VelleZo.DrawArrow(transform.position, m_FollowerA.m_EdgePos.Previous.Value.transform.position, Color.blue, DebugLineType.VehiclesLL);
                    }
                }
            }
        }

        if (DebugOptions.ms_DebugEnabled && m_FollowerA != null)
        {
            int index = 0;
            var node = m_FollowerA.m_EdgePos;
            while (node != null)
            {
                index++;
                node = node.Previous;
            }

            bool wasUTurn = false;
            if (m_FollowerA.m_EdgePos != null && m_FollowerA.m_Edge != null)
            {
                SetDebugText(transform.name + " on road: " + m_FollowerA.m_Edge.m_CarsOnRoad.Count + " t " + m_FollowerA.m_T + " index " + index + " next " + m_FollowerA.GetNextCar(m_FollowerA.m_EdgePos, m_FollowerA.m_Edge, out wasUTurn));
            }
            if (m_FollowerA.m_EdgePos != null && m_FollowerA.m_Edge != null)
            {
                SetDebugText("edge startnode " + m_FollowerA.m_Edge.m_StartNode + " edge endnode " + m_FollowerA.m_Edge.m_EndNode + " out was uturn " + wasUTurn);
            }
            if (m_FollowerA.m_EdgePos != null && m_FollowerA.m_Edge != null)
            {
                SetDebugText("waiting state " + m_WaitingState + " dist to next node " + m_FollowerA.DistFromNextNode() + " stopping dist " + m_FollowerA.m_StoppingDistance + " want speed " + m_WantSpeed + " m_WaitingNode " + m_WaitingNode);
            }
            if (m_WaitingNode != null)
            {
                foreach (CarAI ai in m_WaitingNode.m_Waiting)
                {
                    SetDebugText("waiting at node " + m_WaitingNode + " " + ai + " pos" + ai.transform.position + " state " + ai.m_WaitingState + " m_WaitingNode " + ai.m_WaitingNode);
                }

            }
            SetDebugText("m_CurrentNode " + m_FollowerA.m_CurrentNode + " m_CachedNext " + m_FollowerA.m_CacheNext + " m_WaitingNode " + m_WaitingNode);
        }

        // While the car is near its door, the door's close request is renewed. Once the car is
        // more than 4 units past, the door is released. Before that, the car holds still until the
        // door is fully open.
        if (m_CloseDoor != null)
        {
            Vector3 diff = transform.position - m_CloseDoor.transform.position;
            float dot = Vector3.Dot(diff, transform.forward);
            m_CloseDoor.CloseDoorAfter(0.5f);
            if (dot > 4)
            {
                m_CloseDoor = null;
            }
            else if (m_CloseDoor.IsFullyOpen() == false)
            {
                m_WantSpeed = 0;
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log("set m_WantSpeed  " + m_WantSpeed + " m_CloseDoor " + m_CloseDoor + " dist " + dot);
                }
            }
        }

        // A waiting node without WAIT or GO is logged, then the stop checks run.
        if (m_WaitingState == WaitingState.NONE)
        {
            if (DebugOptions.ms_DebugEnabled && m_FollowerA != null)
            {
                SetDebugText("m_WaitingState=NONE dist " + m_FollowerA.DistFromNextNode());
            }
            if (m_WaitingNode != null)
            {
                Debug.LogError(transform.name + " car not in wait state but has waitingnode " + m_WaitingNode + " waiting contains this? " + m_WaitingNode.m_Waiting.Contains(this));
            }
            CheckShouldWait();
        }

        // Waiting holds the car at zero at deceleration 50. Clients leave the wait as soon as they
        // hold a permission for this node. On the server, the car at the head of the queue checks
        // every 0.1 s: if blocked, it moves to the back of the queue; if clear, it makes sure an
        // exit is chosen, tells clients and switches to GO.
        if (m_WaitingState == WaitingState.WAIT)
        {
            m_WaitingTime += Time.deltaTime;
            m_WaitingTimeTotal += Time.deltaTime;
            m_WantSpeed = 0;
            m_StopTime = 0.5f;
            m_Deceleration = 50;

            if (NetworkServer.active == false)
            {
                if (m_NetWaitTN == m_WaitingNode || m_NetWaitTNPrev == m_WaitingNode)
                {

                    if (m_NetWaitTN == m_WaitingNode)
                    {
                        // sanity check

                        if (m_FollowerA.m_CacheNext != m_NetWaitNextTN)
                        {
                            LogError("1 non matching exit node after wait " + m_FollowerA.m_CacheNext + " " + m_NetWaitNextTN, 0);
                        }

                        m_RandomIntsIndex = m_NetWaitRIndex;
                        if (DebugOptions.ms_DebugEnabled)
                        {
                            Log(name + "State=Wait CONSUME net wait at  " + m_WaitingNode + " m_NetWaitTN:" + m_NetWaitTN + " m_NetWaitNextTN: " + m_NetWaitNextTN +
                        " m_NetWaitTNPrev: " + m_NetWaitTNPrev + " m_NetWaitNextTNPrev: " + m_NetWaitNextTNPrev);
                        }
                        m_NetWaitTN = null;
                        m_NetWaitNextTN = null;
                    }
                    else if (m_NetWaitTNPrev == m_WaitingNode)
                    {
                        // sanity check

                        if (m_FollowerA.m_CacheNext != m_NetWaitNextTN)
                        {
                            LogError("2 non matching exit node after wait " + m_FollowerA.m_CacheNext + " " + m_NetWaitNextTN, 0);
                        }

                        m_RandomIntsIndex = m_NetWaitRIndexPrev;
                        if (DebugOptions.ms_DebugEnabled)
                        {
                            Log(name + "State=Wait CONSUME prev net wait at  " + m_WaitingNode + " m_NetWaitTN:" + m_NetWaitTN + " m_NetWaitNextTN: " + m_NetWaitNextTN +
                        " m_NetWaitTNPrev: " + m_NetWaitTNPrev + " m_NetWaitNextTNPrev: " + m_NetWaitNextTNPrev);
                        }
                        m_NetWaitTNPrev = null;
                        m_NetWaitNextTNPrev = null;
                    }

                    m_WaitingTime = 0;
                    m_WaitingTimeTotal = 0;
                    m_WaitingState = WaitingState.GO;
                    m_StopTime = 0;
                    m_Speed = m_CruiseSpeed;

                }


                if (DebugOptions.ms_DebugEnabled)
                {
                    VelleZo.DrawCircle(transform.position, 5, Color.red, DebugLineType.VehiclesLL);
                }

            }
            else if (m_WaitingNode.PeekWaiting() == this)
            {
                if (m_WaitingTime > 0.1f)
                {
                    m_WaitingTime = 0;
                    if (m_InCollision.Count > 0 || m_FollowerA.JunctionClear(this) == false)
                    {
                        if (DebugOptions.ms_DebugEnabled)
                        {
                            Log("m_InCollision or junction not clear set stop speed wait at junction " + m_Speed + " m_WaitingTime " + m_WaitingTime);
                        }
                        bool forcePassLane;
                        if (m_Path == null)
                        {
                            forcePassLane = (m_WaitingTimeTotal > 2.0f);
                        }
                        else
                        {
                            forcePassLane = false;
                        }
                        if (DebugOptions.ms_DebugEnabled)
                        {
                            Log("we are blocked let someone else go at " + m_WaitingNode);
                        }
                        // Popping then re-adding moves the blocked car to the back, so the next
                        // queued car gets its turn.
                        m_WaitingNode.PopWaiting();
                        m_WaitingNode.AddWaiting(this);
                    }
                    else
                    {
                        SECTR_AudioSystem.Play(AudioManager.Get().m_CarStart, transform, Vector3.zero);
                        if (m_FollowerA.m_CacheNext == null)
                        {
                            if (NetworkServer.active) //<-- we desynchronize ourselves if we do this on the cient 0 player
                            {
                                TrafficNode pathChoice = null;
                                if (m_Path != null && m_Path.Count > 1)
                                {
                                    pathChoice = m_Path[1];
                                }
                                LogError(name + "  cachedNext should not be null cn:" + m_FollowerA.m_CurrentNode + " prev:" + m_FollowerA.m_PrevNode);
                                m_FollowerA.PrePickNextNode(pathChoice);
                            }


                        }
                        if (NetworkServer.active)
                        {
                            if (m_FollowerA.m_CacheNext != null)
                            {
                                CallRpcGoThroughJunction(m_WaitingNode.m_SUID, m_FollowerA.m_CacheNext.m_SUID, m_RandomIntsIndex);
                            }
                        }
                        m_WaitingState = WaitingState.GO;
                        if (DebugOptions.ms_DebugEnabled)
                        {
                            Log(" set GO from wait state at " + m_WaitingNode + " set want speed " + m_CruiseSpeed + " current speed " + m_Speed);
                        }
                        m_WantSpeed = m_CruiseSpeed;
                        // this should help with cars crashing through each other
                        m_StopTime = 0;
                    }
                }
            }

        }

        // GO ends once the waiting node is behind the car and the car is mostly through it or more
        // than 5 units past. The server then pops the queue head, and logs and removes the car if
        // it was not the head. A car whose route no longer touches the node releases it without
        // passing.
        if (m_WaitingState == WaitingState.GO)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                VelleZo.DrawLine(transform.position + Vector3.right * 0.1f, transform.position + Vector3.up * 20, Color.green);
            }
            if ((m_FollowerA.m_PrevNode == m_WaitingNode && m_FollowerA.MostlyThroughJunction()) ||
                (m_FollowerA.DistFromPrevNode() > 5 && m_FollowerA.m_PrevNode == m_WaitingNode))
            {
                if (NetworkServer.active)
                {
                    var peek = m_WaitingNode.PeekWaiting();
                    if (peek != this)
                    {
                        VelleZo.DrawSphereP(transform.position, 3, Color.yellow, 0, 5);
                        UnityEngine.Debug.LogError(transform.name + " we should have the first traffic node ", transform.gameObject);
                        if (!m_WaitingNode.RemoveWaiting(this))
                        {
                            UnityEngine.Debug.LogError(transform.name + " we should have been in the traffic node somewhere", transform.gameObject);
                        }
                        else
                        {
                            UnityEngine.Debug.LogError(transform.name + " remove waiting " + m_WaitingNode);
                        }
                    }
                    else
                    {
                        if (DebugOptions.ms_DebugEnabled)
                        {
                            Log(" we are in go state and passed the junction so PopWaiting from: " + m_WaitingNode);
                        }
                        m_WaitingNode.PopWaiting();
                    }

                }
                m_WaitingState = WaitingState.NONE;
                m_WaitingNode = null;
            }
            else if (m_FollowerA.m_PrevNode != m_WaitingNode && m_FollowerA.m_CurrentNode != m_WaitingNode && m_FollowerA.m_CacheNext != m_WaitingNode)
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log(name + " Emergency fixup release waiting node " + m_WaitingNode);
                }
                if (NetworkServer.active)
                {
                    m_WaitingNode.PopWaiting();
                }

                m_WaitingState = WaitingState.NONE;
                m_WaitingNode = null;
            }

        }

        // The mid-street hold overrides every earlier speed choice this frame.
        if (m_PauseInStreet)
        {
            m_WantSpeed = 0;
        }


        UpdateAudio();

        if (VelleZo.ms_DebugLevel == 20)
        {
            string bugs = "";
            if (m_Path != null && m_Path.Count > 0)
            {
                TrafficNode last = m_Path[0];
                foreach (TrafficNode node in m_Path)
                {
                    if (node == null)
                    {
                        Debug.LogError(" null in path");
                        continue;
                    }
                    bugs += " \\ " + node.transform.name;
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        VelleZo.DrawLine(node.transform.position + Vector3.up * 3, last.transform.position + Vector3.up * 3, Color.green);
                    }
                    last = node;
                }
                if (m_Path.Count >= 2)
                {
                    var lin = Vector3.Lerp(m_Path[m_Path.Count - 2].transform.position, m_Path[m_Path.Count - 1].transform.position, m_PathAlong);
                    VelleZo.DrawSphere(lin + Vector3.up * 3, 2, Color.green);
                }
            }

            if (DebugOptions.ms_DebugEnabled)
            {
                if (m_FollowerA != null)
                {
                    DEBUG_text.SetText(transform, bugs);
                    DEBUG_text.SetText(transform, "prev " + m_FollowerA.m_PrevNode + " next node " + m_FollowerA.m_CurrentNode + " along " + m_FollowerA.m_T + " Pathalong " + m_PathAlong);
                    DEBUG_text.SetText(transform, "junc count " + m_FollowerA.m_CurrentNode.JunctionCount() + " dist from next " + m_FollowerA.DistFromNextNode() + " stopping dist " + m_FollowerA.m_StoppingDistance);
                }
            }
        }
        // The timer only grows with Resistance occupants aboard. Without them, force parking waits
        // for IsGoodParkingSpace.
        if (m_ForcePark)
        {
            if (HasPlayerOccupants())// since force park exists to unload stuff
            {
                m_ForceParkTimer += Time.deltaTime;
            }
        }
        // Parked, manoeuvring, or force parking with a usable spot: the car brakes, unless
        // mid-turn, where stopping is put off until the turn ends.
        if (m_Parked || (m_ForcePark && (m_ForceParkTimer > 0.5f || IsGoodParkingSpace()) || m_Parking || m_UnParking || m_UTurning))
        {
            if (m_FollowerA.m_Turning == false)
            {
                m_WantSpeed = 0;
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log("parked or similar set m_WantSpeed  " + m_WantSpeed + " m_Parked " + m_Parked + " m_ForcePark " + m_ForcePark);
                }
                if (m_ForcePark && m_ForceParkTimer > 0.5f)
                {
                    m_ParkInStreet = true;
                }
            }
        }

        // Speed moves toward the target by acceleration or deceleration per update without
        // overshooting, is capped at cruise, then pulled another 1% toward the target. Example:
        // speed 10, target 20, acceleration 20, dt 0.02 give 10.4, then 10.496. The first speed-up
        // switches carving off.
        if (m_WantSpeed > m_Speed)
        {
            m_Speed += m_Acceleration * deltaSpeed;
            if (m_Speed > m_WantSpeed)
            {
                m_Speed = m_WantSpeed;
            }
            if (m_LastNavCutterState)
            {
                SetNavCutterState(false);
            }
        }
        if (m_WantSpeed < m_Speed)
        {
            m_Speed -= m_Deceleration * deltaSpeed;
            if (m_Speed < m_WantSpeed)
            {
                m_Speed = m_WantSpeed;
            }
        }
        if (m_Speed > m_CruiseSpeed)
        {
            m_Speed = m_CruiseSpeed;
        }
        m_Speed = Mathf.Lerp(m_Speed, m_WantSpeed, 0.01f); // maybe prevents accelerating wildly because time.deltatime is too big        
        if (DebugOptions.ms_DebugEnabled)
        {
            if (m_FollowerA != null)
            {
                SetDebugText("cruiseSpeed " + m_CruiseSpeed + " speed mult " + m_FollowerA.m_SpeedMult + " wantSpeed " + m_WantSpeed);
            }
        }
        if (m_Speed <= 0.0f)
        {
            m_Speed = 0;
            // Once fully stopped, a force-park request starts the parking lerp: sideways 5 units
            // to the left, or in place when parking in the street.
            if (m_ForcePark && m_Parked == false)
            {
                if (m_FollowerA.m_Turning == false)
                {
                    if (m_ForceParkTimer > 0.5f || IsGoodParkingSpace())
                    {
                        if (m_ForcePark && m_ForceParkTimer > 0.5f)
                        {
                            m_ParkInStreet = true;
                        }
                        CalcParkingPos();
                        m_ForcePark = false;// <--we were parked in street we can ignore this now
                        m_Parking = true;
                        m_ParkingTimer = 0.0f;
                        m_ForceParkTimer = 0;
                    }
                }
            }
        }
        if (m_StopTime > 0)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                VelleZo.DrawCircle(transform.position, 4 + m_StopTime, Color.green);
            }
            m_StopTime -= deltaSpeed;
        }
        else
        {
            // With no fresh slowdown holding m_StopTime, the target returns to cruise scaled by
            // the follower's speed multiplier.
            m_WantSpeed = m_CruiseSpeed * m_FollowerA.m_SpeedMult;
        }


        m_BobTimer += Time.deltaTime * m_LocalAnimTimer;

        // A car whose rigidbody is no longer kinematic, as after KILLED, is left to physics.
        if (GetComponent<Rigidbody>() == null || GetComponent<Rigidbody>().isKinematic == true)
        {
            if (m_Speed > 0.0f && m_Parking == false && m_UTurning == false)
            {
                Advance(MoveSpeed * deltaSpeed);
                if (m_Parking == false)
                {
                    Vector3 pos;
                    Quaternion rot;
                    GetNodeLerp(out pos, out rot);
                    pos.y += m_HoverHeight;

                    m_LastPos = transform.position;
                    try
                    {
                        // Moves the car's entry in the AI world from its last reported position.
                        // Exceptions are logged so the frame still completes.
                        m_AIWorld.MoveAITo(m_UID, m_PrevPosMoveAI, pos);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(name + " move car exception ols pos " + m_PrevPosMoveAI + " new pos " + pos + " ex " + e, this.gameObject);
                    }
                    
                    m_PrevPosMoveAI = pos;
                    transform.position = pos;
                    transform.rotation = rot;
                }
                m_LastStaticPos = transform.position;
                m_LastStaticRot = transform.rotation;
            }
        }

        // The bob is applied to the base pose and shrinks as the enter blend reaches 1, keeping
        // the car still while someone climbs in.
        transform.position = m_LastStaticPos + CalcBobbingPositionOffset() * (1 - m_EnterVehicleTimer);
        transform.rotation = m_LastStaticRot * CalcBobbingRotationOffset();
    }

    private bool HasPlayerOccupants()
    {
        if (m_Occupants != null && m_Occupants.Count > 0)
        {
            for (int i = 0; i < m_Occupants.Count; i++)
            {
                // Only Resistance occupants count for the force-park timer.
                if (m_Occupants[i].m_Group == GroupID.Resistance)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Starts a parking lerp from the current driving pose. With no parking node, the target is
    /// either the current pose, for street parking, or 5 units to the left of the travel direction
    /// and 0.7 hover heights lower, keeping the heading. Example: travel direction (0,0,1) gives
    /// the side vector (-1,0,0). With a parking node, the target is the node's pose.
    /// </summary>
    void CalcParkingPos()
    {
        GetNodeLerp(out m_LerpFrom, out m_LerpFromQ);
        m_LerpFrom.y += m_HoverHeight;

        if (m_ParkingNode == null)
        {
            if (m_ParkInStreet == true)
            {
                m_LerpDest = m_LerpFrom;
            }
            else
            {
                Vector3 to = m_FollowerA.m_CurrentNode.transform.position - m_FollowerA.m_PrevNode.transform.position;
                if (to.magnitude < MoveSpeedThreshold)
                {
                    to = transform.forward;
                }
                to.Normalize();
                Vector3 turn90 = new Vector3(-to.z, 0, to.x);
                m_LerpDest = m_LerpFrom + (turn90 * 5.0f);
                m_LerpDest -= Vector3.up * m_HoverHeight * 0.7f;
            }
            m_LerpDestQ = m_LerpFromQ;

            if (DebugOptions.ms_DebugEnabled)
            {
                Log("calc parking at node " + m_ParkingNode + " rot " + m_LerpDestQ +
                    " rot fwd " + m_LerpDestQ * Vector3.forward);
            }
        }
        else
        {
            m_LerpDest = m_ParkingNode.transform.position;
            m_LerpDestQ = m_ParkingNode.transform.rotation;

            if (DebugOptions.ms_DebugEnabled)
            {

                Log("calc parking at node NULL rot " + m_LerpDestQ +
                    " rot fwd " + m_LerpDestQ * Vector3.forward);
            }
        }
    }

    /// <summary>
    /// U-turn lerp from the current lane pose to the mirrored pose on the far lane, facing back.
    /// </summary>
    void CalcUTurnPos()
    {
        GetNodeLerp(out m_LerpFrom, out m_LerpFromQ);
        GetNodeLerp(out m_LerpDest, out m_LerpDestQ, true);
        if (DebugOptions.ms_DebugEnabled)
        {
            Log(" Start Turning lerp from " + m_LerpFrom + " to " + m_LerpDest +
                "rot from " + m_LerpFromQ * Vector3.forward + " rot to " + m_LerpDestQ * Vector3.forward);
        }
    }

    /// <summary>
    /// Unparking lerp from the present pose to the node leading out of the bay, or, without a bay,
    /// to the follower's road pose at hover height.
    /// </summary>
    void CalcUnParkingPos()
    {
        if (m_ParkingNode != null)
        {
            TrafficNode node = m_ParkingNode.GetFirstNext();
            m_LerpDest = node.transform.position;
            m_LerpDestQ = node.transform.rotation;
        }
        else
        {
            GetNodeLerp(out m_LerpDest, out m_LerpDestQ);
            m_LerpDest.y += m_HoverHeight;
        }
        m_LerpFrom = transform.position;
        m_LerpFromQ = transform.rotation;
        if (DebugOptions.ms_DebugEnabled)
        {
            Log("calc CalcUnParkingPos at node NULL rot " + m_LerpDestQ +
                " rot fwd " + m_LerpDestQ * Vector3.forward);
        }
    }

    /// <summary>
    /// Vertical bob: cosine of the bob timer, scaled by speed and amplitude values from
    /// DebugOptions.
    /// </summary>
    Vector3 CalcBobbingPositionOffset()
    {
        return Vector3.up * Mathf.Cos(m_BobTimer * DebugOptions.Get().m_CarBobSpeed) * DebugOptions.Get().m_CarBobAmplitude;
    }

    /// <summary>
    /// Pitch and roll wobble from two more cosines. Both fade as the enter blend reaches 1.
    /// </summary>
    Quaternion CalcBobbingRotationOffset()
    {
        float pitch = Mathf.Cos(m_BobTimer * DebugOptions.Get().m_CarPitchSpeed) * DebugOptions.Get().m_CarPitchAmplitude;
        float yaw = Mathf.Cos(m_BobTimer * DebugOptions.Get().m_CarYawSpeed) * DebugOptions.Get().m_CarYawAmplitude;
        return Quaternion.Euler(pitch * (1 - m_EnterVehicleTimer), 0, yaw * (1 - m_EnterVehicleTimer));
    }

    public override void Death(float val)
    {
        // Set before occupants are told, so any RemoveOccupant they call ejects them at once. The
        // reverse loop then still works if they leave the list.
        m_Destroyed = true;

        if (m_Occupants != null && m_Occupants.Count > 0)
        {
            for (int i = m_Occupants.Count - 1; i >= 0; i--)
            {
                if (m_Occupants[i].m_IsControllable)
                {
                    if (!m_Occupants[i].m_Stack.HandleMessage(Message.CreateMessageCause(EventMessageType.ACTION_YOUR_CAR_EXPLODED, transform, transform, 0, 1.0f), true))
                    {
                        Debug.Log(m_Occupants[i] + " car occupant ignored it blowing up");
                    }
                }
            }
        }
        // The object is despawned three seconds later, leaving the KILLED physics time to play.
        TrashMan.despawnAfterDelay(gameObject, 3.0f);
    }

    /// <summary>
    /// Visibility switches cheap mode, which turns off smoothing, ground following and audio.
    /// </summary>
    protected override void BecomeInvisible()
    {
        m_CheapMode = true;
    }

    protected override void BecomeVisible()
    {
        m_CheapMode = false;
    }

    /// <summary>
    /// Cars cannot be hijacked.
    /// </summary>
    public override bool ValidHijackTarget()
    {
        return false;
    }

    /// <summary>
    /// The save record carries no car data. FromSave rebuilds the state from the car's position.
    /// </summary>
    [Serializable]
    public class SaveStateCarAIEntity : SaveComponentBase
    {

        public SaveStateCarAIEntity()
        {
        }

        public SaveStateCarAIEntity(AIEntity parent)
        {
        }


    }

    //------------- unet things ------

    public override void FromSave(SaveComponentBase _saved)
    {
        // Restore ignores the saved record. It rebuilds the follower on the nearest edge within
        // 100 units and parks the car there. With no edge nearby, nothing changes.
        float along;
        TrafficEdge edge = TrafficNode.FindNearestTrafficEdge(transform.position, out along, 100.0f, false, false);

        if (edge != null)
        {
            UnityEngine.Debug.LogError(transform.name + " car saved found node edge " + edge.m_StartNode + " end " + edge.m_EndNode + " along " + along);
            m_FollowerA = new TrafficNodeFollower(edge.m_StartNode, edge.m_EndNode, along, this, null);
            SetParked();
        }
    }
    public override SaveComponentBase CreateSave()
    {
        SaveStateCarAIEntity mss = new SaveStateCarAIEntity(this);
        return mss;
    }

    #region UNET
    void UNetVersion()
    {
    }
    /// <summary>
    /// Disabling releases the follower, queue entry and callbacks the same way destruction does.
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        Erase();
    }
    /// <summary>
    /// Leaves the junction queue and releases the follower, occupant lists, engine sound and
    /// despawn callbacks. Each step checks its own state, so a second call after OnDisable and
    /// OnDestroy does nothing further.
    /// </summary>
    public override void Erase()
    {
        if (m_FollowerA != null)
        {
            m_FollowerA.Destroy();
        }

        m_FollowerA = null;
        if (m_Occupants != null)
        {
            m_Occupants.Clear();
        }
        if (m_WantOut != null)
        {
            m_WantOut.Clear();
        }
        if (m_WaitingNode != null)
        {
            m_WaitingNode.RemoveWaiting(this);
        }
        m_WaitingNode = null;

        if (m_CueInstance.Active)
        {
            m_CueInstance.Stop(true);
        }

        for (int i = 0; i < m_InCollision.Count; i++)
        {
            Collider entity = m_InCollision[i];
            if (entity)
            {
                AIEntity aie = entity.GetComponent<AIEntity>();
                if (aie)
                {
                    aie.UnRegisterEventCallback(AIEventNotification.Despawn, DespawnedEvent);
                }
            }
        }
        m_InCollision.Clear();
    }

    /// <summary>
    /// The setter marks dirty bit 1 &lt;&lt; 20, the same bit OnSerialize tests for m_Parked, so
    /// the change is sent on the next sync.
    /// </summary>
    public bool Networkm_Parked
    {
        get
        {
            return m_Parked;
        }
        [param: System.Runtime.InteropServices.In]
        set
        {
            SetSyncVar(value, ref m_Parked, 1U << 20);
        }
    }

    /// <summary>
    /// Client-side entry for list updates. A call with no active client is logged and dropped.
    /// </summary>
    protected static void InvokeSyncListm_RandomInts(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("SyncList m_RandomInts called on server.");
            return;
        }
        ((CarAI)obj).m_RandomInts.HandleMsg(reader);
    }

    /// <summary>
    /// Reads the three packed ints in the order CallRpcGoThroughJunction wrote them and casts them
    /// back to int, so -1 survives the trip.
    /// </summary>
    protected static void InvokeRpcRpcGoThroughJunction(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcGoThroughJunction called on server.");
            return;
        }
        ((CarAI)obj).RpcGoThroughJunction((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    protected static void InvokeRpcRpcUpdateTurningCar(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcUpdateTurningCar called on server.");
            return;
        }

        ((CarAI)obj).RpcUpdateTurningCar(reader.ReadBoolean(), reader.ReadVector3(), reader.ReadVector3(), reader.ReadVector3(), reader.ReadVector3());
    }

    /// <summary>
    /// Reads the teleport fields in exactly the order CallRpcTeleportCar writes them. Reordering
    /// either side corrupts every field after the change.
    /// </summary>
    protected static void InvokeRpcRpcTeleportCar(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcTeleportCar called on server.");
            return;
        }
        ((CarAI)obj).RpcTeleportCar(reader.ReadVector3(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadSingle(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), (WaitingState)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), reader.ReadSingle(), reader.ReadBoolean(), reader.ReadBoolean());
    }
    /// <summary>
    /// Runs on the server only. It writes the message header, the RPC hash and the object's netId,
    /// then the arguments in the order the matching Invoke reads them.
    /// </summary>
    public void CallRpcGoThroughJunction(int _suid, int _suidNext, int _randomIndex)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcGoThroughJunction called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((ushort)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcGoThroughJunction);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)_suid);
        networkWriter.WritePackedUInt32((uint)_suidNext);
        networkWriter.WritePackedUInt32((uint)_randomIndex);
        SendRPCInternal(networkWriter, 0, "RpcGoThroughJunction");
    }

    /// <summary>
    /// Sends the follower's curve type and four control points so clients bend through the turn the
    /// same way.
    /// </summary>
    public void CallRpcUpdateTurningCar(bool _cubic, Vector3 _c1, Vector3 _c2, Vector3 _c3, Vector3 _c4)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcUpdateTurningCar called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((ushort)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcUpdateTurningCar);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(_cubic);
        networkWriter.Write(_c1);
        networkWriter.Write(_c2);
        networkWriter.Write(_c3);
        networkWriter.Write(_c4);
        SendRPCInternal(networkWriter, 0, "RpcUpdateTurningCar");
    }

    /// <summary>
    /// Full car state for clients: position, node ids, fraction, random index, cached exit, wait
    /// state and node, speed and two flags. Negative ids go out as packed uint32.
    /// </summary>
    public void CallRpcTeleportCar(Vector3 _pos, int bestID, int bestNextID, float bestAlong, int _randomIndex, int _cachedID, WaitingState _state, int _waitID, float _speed, bool _checkDist, bool _isMid)
    {
        if (!NetworkServer.active)
        {
            UnityEngine.Debug.LogError("RPC Function RpcTeleportCar called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((ushort)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcTeleportCar);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(_pos);
        networkWriter.WritePackedUInt32((uint)bestID);
        networkWriter.WritePackedUInt32((uint)bestNextID);
        networkWriter.Write(bestAlong);
        networkWriter.WritePackedUInt32((uint)_randomIndex);
        networkWriter.WritePackedUInt32((uint)_cachedID);
        networkWriter.Write((int)_state);
        networkWriter.WritePackedUInt32((uint)_waitID);
        networkWriter.Write(_speed);
        networkWriter.Write(_checkDist);
        networkWriter.Write(_isMid);
        SendRPCInternal(networkWriter, 0, "RpcTeleportCar");
    }

    /// <summary>
    /// With forceAll set, both synced fields are written unmasked. Otherwise the dirty mask is
    /// written, followed by m_Parked if bit 1 &lt;&lt; 20 is set and the random-int list if bit 1
    /// &lt;&lt; 21 is set. The mask is written even when nothing changed, so OnDeserialize can
    /// always read it.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool wroteSyncVar = false;
        bool baseWriter = base.OnSerialize(writer, forceAll);
        if (forceAll)
        {
            writer.Write(m_Parked);
            SyncListInt.WriteInstance(writer, m_RandomInts);
            return true;
        }
        if ((base.syncVarDirtyBits & 1048576U) != 0U)
        {
            if (!wroteSyncVar)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                wroteSyncVar = true;
            }
            writer.Write(m_Parked);
        }

        if ((base.syncVarDirtyBits & 2097152U) != 0U)
        {
            if (!wroteSyncVar)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                wroteSyncVar = true;
            }
            SyncListInt.WriteInstance(writer, m_RandomInts);
        }

        if (!wroteSyncVar)
        {
            writer.WritePackedUInt32(base.syncVarDirtyBits);
        }
        return wroteSyncVar || baseWriter;
    }

    /// <summary>
    /// Mirrors OnSerialize: the initial state reads both fields, later updates read the mask and
    /// then only the fields whose bits are set.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
        if (initialState)
        {
            m_Parked = reader.ReadBoolean();
            SyncListInt.ReadReference(reader, m_RandomInts);
            return;
        }
        int num = (int)reader.ReadPackedUInt32();
        if ((num & 1048576) != 0)
        {
            m_Parked = reader.ReadBoolean();
        }
        if ((num & 2097152) != 0)
        {
            SyncListInt.ReadReference(reader, m_RandomInts);
        }
    }

    /// <summary>
    /// Hash ids that sender and receiver use to match messages to handlers. They must stay the same
    /// on every peer.
    /// </summary>
    static int kListm_RandomInts = 984836375;
    static int kRpcRpcGoThroughJunction = -674584225;
    static int kRpcRpcUpdateTurningCar = -1908489974;
    static int kRpcRpcTeleportCar = 49013079;

    enum State
    {
        GOTO_POINT,
        WANDER
    }
    #endregion
}
