/*
 * Moves an AI entity along NavMeshAgent paths while the agent itself only plans. The class turns
 * the owner and writes speed and turn values to the Animator so root motion carries it, or in
 * cheap-movement mode places the transform along a copied corner list. Update is the per-frame
 * entry: it handles joypad control and door waits, then UpdateNavigation deals with door, ladder
 * and zip-line links, resolves pending path results, and steers, stops or detects arrival.
 * SetDestination starts a request and QueueNav queues one behind the current path, while Stop,
 * ForceStop and Warp end them. Progress is kept in the shared m_NavStatus, which moves through
 * NONE, CALCING, SUCCESS, STOPPING, WAIT and FAILED, and a direct mode bypasses the nav mesh to
 * head straight for the destination.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class StateLocomotion : INavAgent
{
    
    /// <summary>
    /// When set, Update hands the frame to JoypadInput and returns before any navigation runs, and
    /// SetEmergencyStop does nothing, so stick input replaces path following.
    /// </summary>
    public bool m_Joypad;

    /// <summary>
    /// Found on the owner or its children, or for flying drones on a separate GameObject made by
    /// EnableNavAgent. It is set up only to plan paths; this class moves the transform and feeds it
    /// back to the agent's nextPosition each frame in Update.
    /// </summary>
    public NavMeshAgent m_NavAgent;

    /// <summary>
    /// Exit point of the door or link being crossed. UseOffMeshLinkForDesiredDirection stores it
    /// and completes the link early, then UseCachedCornerForDirection keeps steering to it while
    /// m_UsedCachedCorner is true.
    /// </summary>
    Vector3 m_CachedCornerForOffMeshLink;
    bool m_UsedCachedCorner = false;

    /// <summary>
    /// When this target's own locomotion reports SUCCESS, GetStoppingDistance returns zero, so the
    /// entity does not stop short of a target that is still moving.
    /// </summary>
    protected AIEntity m_NavMovingTarget;
    /// <summary>
    /// The Q fields hold a request made by QueueNav while another path is in use. HandlePendingNav
    /// copies start, state and destination into the live fields once the queued path comes back
    /// complete with two or more corners; with fewer corners, or on a partial or failed result,
    /// only the destination is copied.
    /// </summary>
    protected Vector3 m_NavStartPos;
    protected Vector3 m_NavStartPosQ;
    protected Vector3 m_NavDestination;
    protected Vector3 m_NavDestinationQ;
    State m_NavFromState;
    State m_NavFromStateQ;
    /// <summary>
    /// True from QueueNav until HandlePendingNav sees the agent's asynchronous path finished. While
    /// set, UpdateNavigation steers with m_LastSteer, and a stop that would end navigation switches
    /// to CALCING instead of NONE so the queued result can be picked up.
    /// </summary>
    protected bool m_NavQueued = false;

    /// <summary>
    /// Unit direction of the final path segment and its horizontal perpendicular, set from the last
    /// two corners, or toward the target in direct mode. CheckNavFinished uses the direction to see
    /// when the entity has passed the destination. Example: a last segment from (0,0,0) to (0,0,4)
    /// gives direction (0,0,1) and perpendicular (1,0,0), which points to the right of travel.
    /// </summary>
    protected Vector3 m_NavFinalPerp;
    protected Vector3 m_NavFinalDir;

    protected int m_NavPathLengthPrev;
    protected List<Vector3> m_NavPath = new List<Vector3>(); //copy of nav mesh path it is faster, also has off mesh links for doors
    /// <summary>
    /// Fractional position along m_NavPath. The whole part is the index of the corner where the
    /// current segment starts, and the fraction is how far along that segment. For example, 2.25 is
    /// a quarter of the way from corner 2 to corner 3.
    /// </summary>
    protected float m_NavPathAlong = 0;

    /// <summary>
    /// SetDestination moves this to CALCING and then to SUCCESS or NONE. Stop moves SUCCESS or WAIT
    /// to STOPPING, and arrival checks end STOPPING in NONE or CALCING. Doors set WAIT, and partial
    /// asynchronous results set FAILED. Movement code runs only in SUCCESS and STOPPING.
    /// </summary>
    protected NavStatus m_NavStatus = NavStatus.NONE;
    /// <summary>
    /// Time the current path was requested. Under 0.2 s of elapsed time RemainingDistance returns a
    /// straight-line estimate and GetStoppingDistance uses the sneak distance; the stuck timers in
    /// CheckNavFinished only start after 1.5 s.
    /// </summary>
    protected float m_TimeStart;
    protected float m_TimeStartQ;
    /// <summary>
    /// Snapshot of ms_ActiveNavs taken when a request starts or finishes; it only appears in log
    /// text.
    /// </summary>
    protected int m_ActiveNavsWas = 0;

    /// <summary>
    /// Per-entity and global counts of navigation requests. SetDestination and QueueNav raise
    /// ms_ActiveNavs, and the finishing code in NavCalcFinish and HandlePendingNav lowers it; both
    /// counts are only written into logs.
    /// </summary>
    protected int m_ActiveNavCount = 1;
    static protected int ms_ActiveNavs = 0;

    protected MoveType m_MoveTypeInternal = MoveType.WALK;
    /// <summary>
    /// Last normalized steering direction. While a nav is queued the agent's path is being
    /// replaced, so UpdateNavigation steers with this value instead of a fresh desired direction.
    /// </summary>
    protected Vector3 m_LastSteer;

    protected bool m_PartialNav = false;
    /// <summary>
    /// Set when SetDestination is handed a ready-made path. It lets ProcessReachedDoor open doors,
    /// and lets the WAIT handling in Update continue, even when Door.EntityCanOpenDoor refuses the
    /// entity. SetDestination and FinishOffMeshLink clear it.
    /// </summary>
    protected bool m_ForceFollowPath = false;
    /// <summary>
    /// Delay before resuming after a closed door. ProcessReachedDoor sets it to 0.5 s, and Update
    /// counts it down only while the door reports open, so the entity restarts half a second after
    /// the door opens.
    /// </summary>
    float m_WaitTimer;
    Door m_WaitDoor;
    bool m_WasOnDoor;
    /// <summary>
    /// Remembers that SetMoveSpeedDir turned root motion off because the desired speed fell to
    /// almost nothing, so root motion is turned back on once, on the first frame speed returns,
    /// rather than on every frame.
    /// </summary>
    bool m_ShortStop;

    /// <summary>
    /// Seconds of slow movement since the last bump check. When it passes m_StuckTimerMax,
    /// CheckNavFinished calls CheckBumpedSomeone and clears it.
    /// </summary>
    float m_StuckTimer;
    /// <summary>
    /// Seconds of slow movement counted toward a re-plan. Past one second, CheckNavFinished
    /// re-plans if the last plan is over 3 s old, and resets this timer whether or not it
    /// re-planned.
    /// </summary>
    float m_StuckTimerSevere;
    // How long the agent has been slow, for IsStuck; unlike m_StuckTimerSevere, the renav check
    // does not reset it.
    float m_StuckTime;
    /// <summary>
    /// Bump-check threshold set per entity type in the constructor: 0.2 s for civilians, 0.001 s
    /// for agents and 0.1 s for everyone else.
    /// </summary>
    float m_StuckTimerMax;
    /// <summary>
    /// Seconds the entity's speed has stayed under 0.01. While STOPPING, more than 0.2 s of this
    /// ends the navigation.
    /// </summary>
    float m_StopTimer;
    /// <summary>
    /// Raised by SetEmergencyStop or by releasing the joypad stick. While STOPPING,
    /// CheckNavFinished ends navigation at once and clears it; SetDestination also clears it.
    /// </summary>
    bool m_EmergencyStop;
    Vector3 m_PrevPos;

    // Component Cache
    protected Transform transform;						// Transform reference
    protected Animator m_Animator;						// Animator reference
    protected Energy m_Energy;
	// The direction the agent is facing last frame. This may differ from the forward direction of the transform of the object the agent is attached to e.g. it might be floating in the air.
    protected float m_PreviousDirection;
    protected LinkedList<DebugNav> m_DebugPath = new LinkedList<DebugNav>();
    protected LinkedList<Vector3> m_DebugNavPath = new LinkedList<Vector3>();

    /// <summary>
    /// Direct-movement mode, set by SetDestination. The entity heads straight for m_NavDestination
    /// with root motion and no path is planned; PerformDirectMovement replaces path following until
    /// arrival, or until the status is NONE, clears the mode.
    /// </summary>
    public bool m_ignoreNavMesh;
    protected AIEntity m_AIEntity;
    protected Transform m_Owner;
    protected bool m_Enabled;
    bool m_CreatedNavAgent;
    /// <summary>
    /// Debug-only record of the last 60 owner positions and their times, used in Update to show the
    /// average speed over that window.
    /// </summary>
    LinkedList<Vector3> m_PastPos = new LinkedList<Vector3>();
    LinkedList<float> m_PastPosTime = new LinkedList<float>();
    Vector3 m_TotalDesiredDirection;
    int m_CountPrevDir;
    bool m_DisabedCollison;
    Vector3 smoothDeltaPosition;

    /// <summary>
    /// Sets the agent up as a planner only, and chooses per-type stuck thresholds and walkable
    /// areas. Both agent lookups and the area changes depend on a NavMeshAgent on the owner or its
    /// children; without one, the area calls do nothing.
    /// </summary>
    public StateLocomotion(AIEntity _owner)
    {
        m_Owner = _owner.transform;
        m_AIEntity = _owner;
        m_Enabled = true;
        m_NavAgent = m_Owner.GetComponent<NavMeshAgent>();
        if (m_NavAgent == null)
        {
            m_NavAgent = m_Owner.GetComponentInChildren<NavMeshAgent>();
        }
        if (m_NavAgent != null)
        {
            // The agent must not move, rotate, cross links, re-plan or avoid obstacles by itself.
            // This class moves the transform and handles doors, ladders and zip lines on links,
            // and Update keeps the agent's nextPosition in step with the transform.
            m_NavAgent.updatePosition = false;
            m_NavAgent.updateRotation = false;
            m_NavAgent.autoTraverseOffMeshLink = false;
            m_NavAgent.autoRepath = false;
            m_NavAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
        }
        transform = m_Owner;
        m_Animator = m_Owner.GetComponent<Animator>();
        m_Energy = m_Owner.GetComponent<Energy>();
        if (m_Animator == null)
        {
            m_Animator = m_Owner.GetComponentInChildren<Animator>();
        }
        // A random start from 0 to 3 staggers the every-fourth-tick floor checks between entities,
        // so they do not all run on the same frame.
        m_UpdateTick = UnityEngine.Random.Range(0, 4);

        if (_owner is CivilianAI)
        {
            m_StuckTimerMax = 0.2f;
        }
        else if (_owner is AgentAI)
        {
            m_StuckTimerMax = 0.001f;
        }
        else
        {
            m_StuckTimerMax = 0.1f;
        }

        // All four type-specific area bits are cleared first and then granted by type. Flying
        // drones get JustFlying and JustFlyingAndMech, giant mechs get JustMech and
        // JustFlyingAndMech, and agents get JustAgents. An entity of none of these types can walk
        // only the remaining areas in its mask.
        RemoveWalkableLayer(NavMeshLayers.JustAgents);
        RemoveWalkableLayer(NavMeshLayers.JustMech);
        RemoveWalkableLayer(NavMeshLayers.JustFlying);
        RemoveWalkableLayer(NavMeshLayers.JustFlyingAndMech);
        if (_owner is FlyingDroneAI)
        {
            AddWalkableLayer(NavMeshLayers.JustFlying);
            AddWalkableLayer(NavMeshLayers.JustFlyingAndMech);
        }
        if (_owner is GiantMechAI)
        {
            AddWalkableLayer(NavMeshLayers.JustMech);
            AddWalkableLayer(NavMeshLayers.JustFlyingAndMech);
        }
        if (_owner is AgentAI)
        {
            AddWalkableLayer(NavMeshLayers.JustAgents);
        }
    }

    public Vector3 GetVelocity()
    {
        return m_NavAgent.velocity;
    }
    /// <summary>
    /// For a flying drone this is the transform of the separate agent object made by
    /// EnableNavAgent, not the owner's transform.
    /// </summary>
    public Transform GetTransform()
    {
        return m_NavAgent.transform;
    }
    /// <summary>
    /// Sets the animator's emergency-stop trigger, and the flag that makes CheckNavFinished end a
    /// STOPPING navigation the next time it runs. Ignored under joypad control.
    /// </summary>
    public void SetEmergencyStop()
    {
        if (m_Joypad)
        {
            return;
        }
        if(m_AIEntity != null)
        {
            m_AIEntity.SetAnimTrigger(AIEntity.m_APEmergencyStop);
        }
        m_EmergencyStop = true;
    }
    public virtual void SetMaxAlt(float Height)
    {

    }
    /// <summary>
    /// True once the entity has moved slower than 70 percent of its move type's minimum speed for
    /// over a second during nav-mesh movement; direct movement never counts as stuck.
    /// </summary>
    public bool IsStuck()
    {
        return m_StuckTime > 1.0f && !m_ignoreNavMesh;
    }
    public Vector3 GetDestination()
    {
        return m_NavDestination;
    }
    protected float m_PhysicalRotationCumlative = 0;
    protected float m_Lean;
    protected float m_LastMoveSpeed = -1;

    protected NavStoppingDelegate m_NavStoppingDelegate;

    protected float m_FakeStoppingSpeed = -1;
    protected int m_UpdateTick = 0;
    protected bool m_NoFloor = false;
    protected float m_CheapStopRemaining;
    protected int m_NextLinkOccupied;

    /// <summary>
    /// Setting a new value logs the change with a stack trace when debugging is on, and pushes
    /// GetSpeedForMoveType into the agent's speed. Setting the same value again does nothing.
    /// </summary>
    public MoveType m_MoveType
    {
        get
            {
            return m_MoveTypeInternal;
            }
        set
            {
            if(m_MoveTypeInternal != value)
                {

                if (DebugOptions.ms_DebugEnabled && m_AIEntity != null)
                {
                    m_AIEntity.Log(" Change MoveType from " + m_MoveTypeInternal + " to " + value + " " + Utils.GetStackTrace(6));
                }
                m_MoveTypeInternal = value;
                float speed = GetSpeedForMoveType();
                m_NavAgent.speed = speed;
                }
            }
    }

    /// <summary>
    /// Planning speed for the NavMeshAgent in units per second; types not listed fall back to 3.5.
    /// These differ from the animator values in GetMoveSpeed and from the cheap-movement speeds in
    /// PerformCheapMovement.
    /// </summary>
    public float GetSpeedForMoveType()
    {
        float speed = 3.5f;
        switch (m_MoveTypeInternal)
        {
            case MoveType.WALK:
                speed = 1.35f;
                break;
            case MoveType.RUN:
                speed = 3.4f;
                break;
            case MoveType.SPRINT:
                speed = 7.1f;
                break;
            case MoveType.SHOLDER_CHARGE:
                speed = 7.0f;
                break;
            case MoveType.NINJA_CHARGE:
                speed = 7.0f;
                break;
        }
        return speed;
    }
    /// <summary>
    /// Re-acquires and re-enables the agent with the planning-only settings. A flying drone's agent
    /// lives on its own GameObject at a floor position found below the owner. The first call
    /// creates that object with fixed size and speed settings, and later calls just move and warp
    /// it there.
    /// </summary>
    public void EnableNavAgent()
        {
        if(this is StateLocomotionFlyingDrone)
            {
            Vector3 floorPos = m_Owner.transform.position;
            AIEntity.GetFloorPosRayCast(ref floorPos, 2.0f, 6.0f);
            if(m_CreatedNavAgent && m_NavAgent != null)
                {
                m_NavAgent.transform.position = floorPos;
                m_NavAgent.Warp(floorPos);
                }
            else
                {
                GameObject go = new GameObject(m_Owner.name + " navAgent");

                go.transform.position = floorPos;
                m_NavAgent = go.AddComponent<NavMeshAgent>();
                m_NavAgent.height = 1.0f;
                m_NavAgent.radius = 0.3f;
                m_NavAgent.speed = 3.0f;
                m_NavAgent.angularSpeed = 50.0f;
                m_NavAgent.acceleration = 4.0f;
                m_NavAgent.stoppingDistance = 1;
                m_NavAgent.autoBraking = true;
                m_NavAgent.transform.position = floorPos;
                m_CreatedNavAgent = true;
                m_NavAgent.Warp(floorPos);
                }
            }
        else
            {
            m_NavAgent = m_Owner.GetComponent<NavMeshAgent>();
            }
        if (m_NavAgent == null)
            {
            m_NavAgent = m_Owner.GetComponentInChildren<NavMeshAgent>();
            }

        if (m_NavAgent != null)
            {
            m_NavAgent.enabled = true;

            m_NavAgent.updatePosition = false;
            m_NavAgent.updateRotation = false;
            m_NavAgent.autoTraverseOffMeshLink = false;
            m_NavAgent.autoRepath = false;
            m_NavAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;

            // Drone agents sit on that floor object with no base offset, and the owner's
            // Rigidbody, if it has one, is made kinematic.
            if(this is StateLocomotionFlyingDrone)
                {
                m_NavAgent.baseOffset = 0.0f;
                if (m_Owner.GetComponent<Rigidbody>() != null)
                    {
                    m_Owner.GetComponent<Rigidbody>().isKinematic = true;
                    }
                }
            }

        }

    /// <summary>
    /// Adds area bits with OR; for example, mask 0101 plus bit 0010 gives 0111. Does nothing
    /// without an agent.
    /// </summary>
    public void AddWalkableLayer(NavMeshLayers _layer)
        {
        if (m_NavAgent != null)
            {
            m_NavAgent.areaMask |= (int)_layer;
            }
        }
    /// <summary>
    /// Clears area bits with AND NOT; for example, mask 0111 minus bit 0010 gives 0101. Does
    /// nothing without an agent.
    /// </summary>
    public void RemoveWalkableLayer(NavMeshLayers _layer)
        {
        if (m_NavAgent != null)
            {
            m_NavAgent.areaMask &= ~(int)_layer;
            }
        }
    /// <summary>
    /// With the flag false, Update returns early each frame after only the invalid-link re-plan
    /// check, so navigation freezes where it is. Each call is logged with a stack trace.
    /// </summary>
    public void SetEnabled(bool _flag)
        {

        m_AIEntity.Log(" Set Nav Enabled " + _flag + " stack: " + Utils.GetStackTrace(3));
        m_Enabled = _flag;
        }

	public void Log(string _str, int _lvl=0,bool _stackTrace=false)
		{
        if(!DebugOptions.ms_DebugNavEnabled)
            {
            return;
            }
        m_AIEntity.Log(_str,_lvl);
		}

    /// <summary>
    /// Acts only when nav debugging is on. It appends a newline and padding, shows the text on the
    /// persistent debug page over this entity, and logs it as an error with the owner as context.
    /// </summary>
    public void LogError(string _str, int _lvl = 0)
    {
        if (!DebugOptions.ms_DebugNavEnabled)
        {
            return;
        }
        _str += "\n                     ";
        DEBUG_text.SetText(DebugPage.Persistent, transform, _str, false, _lvl);

        Debug.LogError(m_Owner.name + " " + _str, m_Owner.gameObject);
    }

    /// <summary>
    /// Acts only when debugging is on; the text shows when forced or when the entity is selected.
    /// </summary>
    public void SetDebugText(string _str,bool _force=false)
	{
        if(!DebugOptions.ms_DebugEnabled)
            {
            return;
            }
        DEBUG_text.SetText(DebugPage.Locomotion,transform, _str, _force || m_AIEntity.CurrentlySelected());
	}


	/// <summary>
	/// Returns the corner after the segment that _along lies on, clamped to the last corner; the
	/// list must not be empty. Example: with four corners, 1.7 gives corner 2 and 3.0 gives corner
	/// 3. It does not change _along.
	/// </summary>
	protected Vector3 GetNextWayPointListVector3(ref float _along,List<Vector3> _array)
		{
		int idx = (int)Mathf.Floor(_along);

		if( (idx+1) >= _array.Count)
			{
			return _array[_array.Count-1];
			}

		return _array[idx + 1];
		}

    public Vector3 m_SideStartedOnPos;
    Transform m_OffMeshLinkParent;
    float m_TimeLastRenav;

	/// <summary>
	/// Moves _along forward by dist world units along the polyline and returns the new point in
	/// pos, crossing as many segments as needed. It returns false, with pos left at zero, when
	/// _along already sits on the last corner or the walk runs past it; PerformCheapMovement treats
	/// that as the end of the path.
	/// </summary>
	protected bool StepAlongListVector3(ref float _along,List<Vector3> _array, float dist,out Vector3 pos)
		{
		pos = Vector3.zero;
		int idx = (int)Mathf.Floor(_along);
		float remainder = _along-idx;

		if( (idx+1) >= _array.Count)
			{
            if (DebugOptions.ms_DebugNavEnabled)
            {
                Log("StepAlongListVector3: index+1 >array count " + idx + "_array.Count " + _array.Count);
            }
			return false;
			}

		// Each pass turns the remaining distance into a fraction of the current segment. On
		// overshoot, only the rest of that segment is used up and the walk moves on to the next
		// one. Example: corners (0,0,0), (2,0,0), (6,0,0) with _along 0.5 and dist 2. Segment 0
		// uses 1 unit, leaving 1 unit for segment 1, which is 4 long, so _along becomes 1.25 and
		// pos is (3,0,0).
		while(dist > 0)
			{
			Vector3 delta = _array[idx+1]-_array[idx];
			float deltalen = delta.magnitude;

			float speed = dist/deltalen;
			remainder+=speed;

			if(remainder>1)
				{
				remainder-=speed;
				dist-=(1.0f-remainder)*deltalen;
				remainder=0;

				idx++;
				if( (idx+1) >= _array.Count)
					{
                    if (DebugOptions.ms_DebugNavEnabled)
                    {
                        Log("StepAlongListVector3: finished step along len: " + deltalen + " dist: " + dist + " speed: " + speed);
                    }
                    
                    return false;
					}
				_along = idx;
				}
			else
				{
				dist=0.0f;
				_along = (_along + speed);
				pos = Vector3.Lerp(_array[idx],_array[idx+1],remainder);
				return true;
				}
			}

		pos = Vector3.Lerp(_array[idx],_array[idx+1],remainder);
		return true;
		}

	
	// Update the way that the agent is facing.
	public void SetDirectionAndTurnForDest(Vector3 _dest)
		{
		// Turns the owner toward _dest at a capped rate and writes a signed turn amount to the
		// animator. The amount is the flat angle divided by pi, positive when the target is to the
		// right: a target 90 degrees to the right gives 0.5, and one straight behind gives 1.
		// Nothing happens when _dest is within 0.01 of the owner horizontally.
		bool applyTurn = true;

		// Get the transform direction to it's forward vector.
		Vector3 worldDeltaPosition = transform.forward;
		// Get the delta position to the destination.
		Vector3 localDeltaPosition = _dest-transform.position;

        worldDeltaPosition.y = 0;
        localDeltaPosition.y = 0;

        if (localDeltaPosition.magnitude < 0.01f)
            {
            return;
            }
        worldDeltaPosition.Normalize();
        localDeltaPosition.Normalize();

        // Calculate the cross product with the forward vector of transform and the transormed locdalDleta position vector.
        Vector3 cross = Vector3.Cross(worldDeltaPosition,localDeltaPosition);
        float angle = Mathf.Clamp(Vector3.Dot(worldDeltaPosition,localDeltaPosition),-1, 1);

        float direction = 0.0f;
		float m_Angle = Mathf.Acos(angle);

		if(m_Angle > 0.01f)
			{
			direction = m_Angle / Mathf.PI;
            if(cross.y < 0)
                {
                direction = -direction;
                }
			}

        // Update the parameter only if the angle is above a threshold and there is not a turn animation playing.
        AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(0);
        AnimatorStateInfo infoNext = m_Animator.GetNextAnimatorStateInfo(0);
        // While a turn-tagged state plays, the physical turn waits until a transition into a
        // non-turn state has begun, and the animator direction is zeroed until then. When only the
        // next state is a turn, the physical turn is also held off.
        if (info.IsTag("turn"))
			{
			applyTurn = false;

            if (infoNext.fullPathHash != 0 && !infoNext.IsTag("turn"))
                {
                applyTurn = true;
                }
            else
                {
                direction = 0.0f;
                }
            }
        else if (infoNext.IsTag("turn"))
            {
            applyTurn = false;
            }

		// The parameter is written only when the value changes, so the same animator write is not
		// repeated every frame.
		if(m_PreviousDirection != direction)
			{
            //set turn for animation, but used here
            m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, direction);
			m_PreviousDirection = direction;
			}

        if (applyTurn)
			{
			// Per-frame cap in radians, from the entity's degrees per second. Example: 180 degrees
			// per second at 60 fps allows about 0.052 radians a frame; in walk or sprint states
			// the factor of 200 raises that to about 10.5, so the turn finishes in one frame.
			float maxTurnPerSecond = m_AIEntity.m_MaxTurnPerSecond/180*Mathf.PI*Time.deltaTime;
            if(info.IsTag("walk") || info.IsTag("sprint")) //hack hard code magic number for automated aiming,why so big?
                {
                maxTurnPerSecond *= 200;
                }
			if(m_Angle > maxTurnPerSecond )
				{
				m_Angle=maxTurnPerSecond;
				}
				
			if(m_Angle < -maxTurnPerSecond)
				{
				m_Angle=-maxTurnPerSecond;
				}

            // Acos gives an unsigned angle, so the side comes from the cross product before
            // rotating about world up. The total is added in degrees to
            // m_PhysicalRotationCumlative, which is reset when a new path result arrives.
            if (cross.y < 0)
				{
                m_Angle=-m_Angle;
				}

            Quaternion rotation = Quaternion.AngleAxis(m_Angle*(180/Mathf.PI),Vector3.up);
			{
				transform.rotation = transform.rotation*rotation;
                if (DebugOptions.ms_DebugEnabled)
                    {
                    DEBUG_text.SetText(DebugPage.Locomotion, transform, "SetDirectionAndTurnForDest:Fixed Rotate " + m_Angle, true);
                    }
                m_PhysicalRotationCumlative += (m_Angle * (180 / Mathf.PI));
                if (DebugOptions.ms_DebugNavEnabled)
                    {
					Log("SetDirectionAndTurnForDest radians:" + m_Angle);
					}
				}
			}
		}

    //after nav did clean up, but its fast to do it our self and we need off mesh links
    //separate each door link so we can follow them seperately
    public void CopyAndFixNavPath()
        {
        // Rebuilds m_NavPath from the agent's corners for cheap movement. It needs SUCCESS or
        // STOPPING; otherwise it returns with the list cleared and m_NavPathAlong unchanged. That
        // is why NavCalcFinish and HandlePendingNav set SUCCESS before calling it.
        int Count = m_NavAgent.path.corners.Length;
        {
            m_NavPath.Clear();

            //if we are computing it, the path is sometimes not ready
            if (m_NavStatus != NavStatus.SUCCESS && m_NavStatus != NavStatus.STOPPING)
            {
                if (DebugOptions.ms_DebugNavEnabled)
                    {
                    Log("CopyAndFixNavPath:  m_NavStatus != NavStatus.SUCCESS " + m_NavStatus);
                    }
                return;
            }


                if (m_NavAgent.path.corners.Length > 0)
                    {
                    Vector3[] corners = m_NavAgent.path.corners;

                    Vector3 lastPt = corners[0];
                    Vector3 actualLastPt = lastPt;
                
                    m_NavPath.Add(lastPt);

                    // When the next corner is under 2 units away, or in direct mode, the entity
                    // snaps to face that corner instead of turning on the spot. Height is ignored
                    // when the vertical gap is under 4. Corners closer than 0.1 are skipped, so
                    // the entity does not face a point at its feet.
                    if(corners.Length > 1)
                        {
                        Vector3 delta = corners[1]-transform.position;
                        if(Mathf.Abs(delta.y)<4.0f)
                            {
                            delta.y=0;
                            }
                        float distToFirstWayPoint = delta.magnitude;

                        //don't turn on the spot when close nav, just go straight to next nav point
                        if(distToFirstWayPoint < 2.0f || m_ignoreNavMesh)
                            {
                            if (distToFirstWayPoint > 0.1f)
                                {
                                m_AIEntity.FacePositionInstant(corners[1]);
                                }
                            }
                        }
                    if (DebugOptions.ms_DebugNavEnabled)
                        {
                        Log(" path corners 0:" + lastPt);
                        }
                    // A corner within 0.01 of the previous raw corner is dropped. The comparison
                    // is made against the previous corner even when that corner was itself
                    // dropped: corners A, A+0.005x and A+0.012x keep only A.
                    for (int i=1;i<Count;i++)
                        {
                        Vector3 thisPoint = corners[i];
                        actualLastPt = thisPoint;
                        if (DebugOptions.ms_DebugNavEnabled)
                            {
                            Log(" path corners "+ i+": "+lastPt);
                            }
                        if ((thisPoint-lastPt).magnitude>=0.01f)
                            {
                            m_NavPath.Add(thisPoint);
                            }

                        lastPt = thisPoint;
                        }

                    //path is closer than final position, last visible node, or off the nav mesh
                    Vector3 delta2 = actualLastPt - m_NavDestination;
                    delta2.y=0;
                    // The requested destination is appended when it lies more than 0.1 from the
                    // path's end horizontally, so cheap movement walks the last stretch in a
                    // straight line. Debug lines are drawn when the gap exceeds 5.
                    if(delta2.magnitude>0.1f)
                        {
                        if (DebugOptions.ms_DebugNavEnabled)
                            {
                            Log(" path ends different " + delta2 + ": " + delta2.magnitude);
                            }
                        m_NavPath.Add(m_NavDestination);
                        if (DebugOptions.ms_DebugEnabled)
                            {
                            if (delta2.magnitude > 5.0f)
                                {
                                VelleZo.DrawLineP(actualLastPt + Vector3.up, m_NavDestination, Color.magenta, DebugLineType.Locomotion, 10.0f);
                                VelleZo.DrawLineP(m_Owner.position + Vector3.up, actualLastPt, Color.yellow, DebugLineType.Locomotion, 10.0f);

                                }
                            }
                        }

                    }
                else
                    {
                    if (DebugOptions.ms_DebugNavEnabled)
                        {
                        Log(" Zero Length Nav Path ");
                        }
                    }
                }
            // Cheap movement restarts from the first copied corner.
            m_NavPathAlong = 0;
        }


    void DrawCopiedPath()
    {
        //can draw in editor from pause
        if (m_NavPath.Count > 0)
        {
            Vector3 lastpoint = m_NavPath[0];
            foreach (Vector3 node in m_NavPath)
            {
                VelleZo.DrawLineP(lastpoint, node, Color.red, DebugLineType.Locomotion, 50.0f);
                lastpoint = node;
            }
        }
    }

    /// <summary>
    /// Moves the transform along m_NavPath without root motion, then snaps it to the ground. Door
    /// links are processed first, and nothing else runs unless the status is STOPPING or SUCCESS.
    /// In SUCCESS the chosen speed is also sent to the animator. The charge move types fall back to
    /// the 1.3 walking value.
    /// </summary>
    protected virtual void PerformCheapMovement()
    {
        DirectMovementCompleteOffMeshLinkIfDoor();

        if (m_NavStatus != NavStatus.STOPPING && m_NavStatus != NavStatus.SUCCESS)
        {
            return;
        }

        float speed = 1.3f;
        switch (m_MoveTypeInternal)
        {
            case MoveType.WALK:
                speed = 1.3f;
                break;
            case MoveType.RUN:
                speed = 3.2f;
                break;
            case MoveType.SPRINT:
                speed = 5f;
                break;

                //don't support charge here
        }

        // Stop set m_CheapStopRemaining from GetStoppingDistance, normally 0.3 under cheap
        // movement, and it is drained at the move speed. Example: running at 3.2 with 1/60 s
        // frames removes about 0.053 per frame, so the status becomes NONE about six frames later.
        if (m_NavStatus == NavStatus.STOPPING)
        {
            if (DebugOptions.ms_DebugEnabled)
                {
                Log("Cheap movement stopping remaining: " + m_CheapStopRemaining);
                }
            m_CheapStopRemaining -= speed * Time.deltaTime;
            if (m_CheapStopRemaining < 0)
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log(" Finished cheap movement");
                    if(m_NavQueued)
                        {
                        LogError(" nav stop while cheap movement and nav queued ");
                        }
				}
				if(m_ignoreNavMesh)
					{
					LogError(" set nav status to None while performing direct movement ");
					}
                m_NavStatus = NavStatus.NONE;
				m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, 0);
				return;
            }
        }

        float prev = m_NavPathAlong;
        Vector3 genPos;
        // Running off the end either hands over to a queued request by going back to CALCING, or
        // ends navigation with speed 0. In both cases the entity is then placed on the last copied
        // corner; with no corners at all it returns without moving.
        if (!StepAlongListVector3(ref m_NavPathAlong, m_NavPath, speed * Time.deltaTime, out genPos))
        {
            if (m_NavQueued)
            {
                if (DebugOptions.ms_DebugNavEnabled)
                {
                    Log(transform.name + "back to calc due to queued nav, stopped finished stepping along cheap path m_NavStatus = NavStatus.NONE");
                }
                m_NavStatus = NavStatus.CALCING;
            }
            else
            {
                m_NavStatus = NavStatus.NONE;
				m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, 0);
				if(m_ignoreNavMesh)
					{
					LogError(" set nav status to None while performing direct movement ");
					}
				SetMoveSpeed(0);
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log(transform.name + " stopped finished stepping along cheap path m_NavStatus = NavStatus.NONE " + transform.position + " dest: " + m_NavDestination);
                }

                Vector3 finalPos = transform.position;

                if (m_NavPath.Count > 0)
                {
                    finalPos = m_NavPath[m_NavPath.Count - 1];
                }

                if (DebugOptions.ms_DebugEnabled)
                {

                    Vector3 errorFrom = m_NavDestination-finalPos;

                    if(errorFrom.magnitude>1.0f)
                        {
                        if (m_NavPath.Count > 0)
                        {
                            Log(" nav path final " + m_NavPath[m_NavPath.Count - 1] + " dest " + m_NavDestination);
                        }

                        LogError(transform.name + "Not quite at final position, stopped finished stepping along cheap path m_NavStatus = NavStatus.NONE " + transform.position + " dest: " + m_NavDestination +
                            " final pos " + finalPos + " count " + m_NavPath.Count + " along before " + prev + " along Now " + m_NavPathAlong);
                        DrawCopiedPath();
                        }
                    }
                }
            if (m_NavPath.Count > 0)
            {
                genPos = m_NavPath[m_NavPath.Count - 1]; //else just theleport to last thing we saw on the path
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log("finished nav use last point " + genPos+ " cp "+transform.position+ " dest "+ m_NavDestination);
                }
            }
            else
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log("finished nav but there was no path nodes");
                }
                return;
            }

        }
        else if(m_NavStatus == NavStatus.SUCCESS)
        {//we're still doing something useful, turn on animations
            SetMoveSpeed(speed);
        }


        // A thin sphere is cast down from 3 units above the new point, over 8 units of ground-mask
        // geometry, so floor anywhere from 3 above to 5 below is found and sets the height. The
        // point is then raised by 0.1.
        Vector3 rayPos = (genPos + (Vector3.up * 3.0f));
        Ray ray = new Ray(rayPos, -Vector3.up);
        RaycastHit hit;
        if (Physics.SphereCast(ray, 0.05f, out hit, 8f, AIWorld.m_GroundMask))
        {
            genPos.y = hit.point.y;
        }
		else
			{
			DrawCopiedPath();
			LogError(m_Owner.name+"(CheapMovement) nav path appears to be greater than 5 meters from the floor State: "+GetStateName(m_NavFromState));
			}
        if (this is StateLocomotionFlyingDrone)
        {
            Debug.LogError("not for flying drones");
        }

        transform.position = genPos + Vector3.up * 0.1f;

    }

    /// <summary>
    /// Heads straight for m_NavDestination with animation root motion while m_ignoreNavMesh is set;
    /// a status of NONE turns the mode off. Within the stopping distance, normally 0.3 here, it
    /// calls Stop. Once CheckNavFinished reports the end, the mode is cleared; until then the
    /// entity turns toward the target through SetRotationAndLean.
    /// </summary>
    protected virtual void PerformDirectMovement()
    {
        if (m_NavStatus == NavStatus.NONE)
        {
            m_ignoreNavMesh = false;
            return;
        }
        // Animator speed value for the move type, not units per second.
        float speed = GetMoveSpeed();

        Vector3 deltaToNextWaypoint = m_NavDestination - transform.position;
        VelleZo.DrawLine(m_NavDestination, transform.position, Color.blue, DebugLineType.Locomotion);

        float remaining = deltaToNextWaypoint.magnitude;
        if (remaining > GetStoppingDistance() && m_NavStatus != NavStatus.STOPPING)
        {
            SetMoveSpeed(speed);
        }
        else if (remaining <= GetStoppingDistance() && m_NavStatus != NavStatus.STOPPING)
        {
            if (DebugOptions.ms_DebugNavEnabled)
            {
                Log("stop direct movement ");
            }
            Stop();
        }
        if (DebugOptions.ms_DebugNavEnabled)
        {
            Log(" direct movement remaining " + remaining + " nav status " + m_NavStatus + " delta " + deltaToNextWaypoint + " len " + deltaToNextWaypoint.magnitude);
        }
        Vector3 deltaToNextWaypointNorm = deltaToNextWaypoint;
        deltaToNextWaypointNorm.Normalize();
        AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(0);

        // In direct mode CheckNavFinished ends a STOPPING navigation at once, so a Stop reached
        // above is usually followed by the finish in the same call.
        if (CheckNavFinished(deltaToNextWaypointNorm))
        {
            if (DebugOptions.ms_DebugNavEnabled)
            {
                Log(" Direct Movement Finished");
            }
			m_ignoreNavMesh = false;
        }
        else
        {
            if (DebugOptions.ms_DebugNavEnabled)
            {
                Log(" Direct Movement deltaN "+deltaToNextWaypointNorm+" delta "+deltaToNextWaypoint+" speed "+speed);
            }

            SetRotationAndLean(deltaToNextWaypointNorm, deltaToNextWaypoint, info, remaining);
        }

    }
    /// <summary>
    /// Turns the owner toward _steerDir at a rate capped by the entity's turn speed, raised near
    /// doors, links and waypoints. Animator turn states, cheap movement and cover decide whether
    /// turning happens at all. _deltaToNextWaypoint only supplies the distance used for the
    /// near-waypoint boost.
    /// </summary>
    protected virtual void SetRotationAndLean(Vector3 _steerDir, Vector3 _deltaToNextWaypoint, AnimatorStateInfo _info,float _remainingDistance)
        {
        float nextWay = _deltaToNextWaypoint.magnitude;
        // DistToNextDoorAndOffMeshLinkFix also handles occupied links, so this call on each
        // steering frame is what advances its blocked-frame counter.
        float distToDoor = 999f;

        //do we actually have a door or anything wonky coming up
        distToDoor = DistToNextDoorAndOffMeshLinkFix();

        Vector3 forward = transform.forward;
        Vector3 steer = _steerDir;
        forward.y = 0;
        steer.y = 0;

        forward.Normalize();
        steer.Normalize();
        if (DebugOptions.ms_DebugEnabled)
            {
            VelleZo.DrawLine(transform.position + (Vector3.up*1.0f), transform.position + (Vector3.up * 1.0f) + (transform.forward * 3), Color.magenta, DebugLineType.Locomotion);
            }
        AnimatorStateInfo infoNext = m_Animator.GetNextAnimatorStateInfo(0);
        if (DebugOptions.ms_DebugEnabled)
        {
            if (DEBUG_text.ms_CurrentPageIndex == 2)
            {
                SetDebugText("SetRotationAndLean: State " + m_AIEntity.GetHashName(_info.fullPathHash) +
                        " time " + _info.normalizedTime
                        + " State Next " + m_AIEntity.GetHashName(infoNext.fullPathHash));
            }
        }
        bool applyTurnEnabled = true;

        bool applyLeanEnabled = true;
        if (DebugOptions.ms_DebugEnabled)
        {
            if (DEBUG_text.ms_CurrentPageIndex == 2)
            {
                AnimatorClipInfo[] aClip = m_Animator.GetCurrentAnimatorClipInfo(0);
                foreach (AnimatorClipInfo f in aClip)
                {
                    SetDebugText("clip " + f.clip.name + " weight " + f.weight);
                }
            }
        }
        // A playing turn state, or a zero steer, stops both turn and lean. Lean comes back once a
        // non-turn state is queued next; otherwise the animator direction is zeroed. A turn state
        // queued next also stops both.
        if (_info.IsTag("turn") || _steerDir.magnitude < 0.01f)
            {
            applyTurnEnabled = false;

            applyLeanEnabled = false;

            if (infoNext.fullPathHash != 0 && !infoNext.IsTag("turn"))
                {
                applyLeanEnabled = true;
                }
            else
                {
                m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, 0);
                }
            }
        else if (infoNext.IsTag("turn"))
            {
            if (DebugOptions.ms_DebugEnabled)
                {
                if (DEBUG_text.ms_CurrentPageIndex == 2)
                    {
                    SetDebugText("Next State is turn " + infoNext.fullPathHash + " time " + infoNext.normalizedTime);
                    }
                }
            applyTurnEnabled = false;
            applyLeanEnabled = false;
            }

        bool doFuddle = false;
        // Cheap movement, or cover state 5 on entities that support cover, forces lean on and
        // later lifts the turn cap to 2000 radians, so the whole turn is done by code in one step.
        if (m_AIEntity.m_CheapMovement || ((m_AIEntity.m_EditorFlags & EntityEditorFlags.NoCoverSupport)==0
            && m_Animator.GetInteger(AIEntity.m_APcoverState) == 5))
            {
            applyLeanEnabled = true;
                doFuddle = true;
                applyTurnEnabled = false;
            }

        Vector3 cross = Vector3.Cross(forward, steer);
        float angle = Mathf.Clamp(Vector3.Dot(forward, steer), -1, 1);

        float direction = 0.0f;
        float m_Angle = Mathf.Acos(angle);

        if (Mathf.Abs(m_Angle) > 0.01f)
            {
            direction = m_Angle / Mathf.PI;
            if (cross.y < 0)
                {
                direction = -direction;
                }
            }
        if (DebugOptions.ms_DebugEnabled)
            {

            if (DEBUG_text.ms_CurrentPageIndex == 2)
                {
                SetDebugText("Direction: " + Math.Round(direction, 2)
                    + " nextWay " + Math.Round(nextWay, 2)
                    + " lean " + Math.Round(m_Lean, 2) + " Lean Enabled " + applyTurnEnabled);
                }
            }
        // The dot is exactly 1 only when the entity already faces the steer direction, and then no
        // rotation is applied.
        if (angle < 1.0)
            {
            float maxTurnPerSecond = m_AIEntity.m_MaxTurnPerSecond / 180 * Mathf.PI * Time.deltaTime;
            //if we are allowed to turn by our anim,(just the turn counter vraible), we can turn a bit sharper

            maxTurnPerSecond *= 2;
            // The base cap is doubled, then set to 2000 radians, which is effectively unlimited,
            // near a door or link under 1 unit away, while steering to a stored link exit, or in
            // the forced case above. Within 4 units of the next waypoint it is multiplied by 4
            // minus that distance. Example: 360 degrees per second at 60 fps gives 0.105, doubled
            // to 0.209, and tripled to about 0.63 radians a frame at 1 unit from the waypoint.
            if (doFuddle || m_UsedCachedCorner || (distToDoor < 1.0f ))
                {
                maxTurnPerSecond = 2000;
                }
            if(nextWay < 4)
                {
                float mod = 4 - nextWay;
                maxTurnPerSecond *= mod;
                // Under 0.5 units from the waypoint and less than 90 degrees off, the cap becomes
                // 999 radians.
                if(nextWay < 0.5f)
                    {
                    if(Mathf.Abs(m_Angle)<Mathf.PI/2.0f)
                        {
                        //due to dumb anims, if we are pointing has drone can leak through things
                        maxTurnPerSecond = 999;
                        }
                    }
                }

            if (m_Angle > maxTurnPerSecond)
                {
                m_Angle = maxTurnPerSecond;
                }

            if (m_Angle < -maxTurnPerSecond)
                {
                m_Angle = -maxTurnPerSecond;
                }

            if (cross.y < 0)
                {
                m_Angle = -m_Angle;
                }

            // The && is evaluated first. Rotation happens when lean is allowed and more than 3
            // times deltaTime of distance remains (0.05 at 60 fps), or whenever a stored link exit
            // is being followed.
            if(applyLeanEnabled && _remainingDistance > 3 * Time.deltaTime  || m_UsedCachedCorner)
                {
                Quaternion rot = Quaternion.AngleAxis(m_Angle * (180 / Mathf.PI), Vector3.up);
                if (DebugOptions.ms_DebugEnabled)
                    {
                    Log(" phyical rotate (lean) (deg) " + (m_Angle *(180 / Mathf.PI)));
                    }
                transform.rotation = transform.rotation * rot;
                m_PhysicalRotationCumlative += (m_Angle * (180 / Mathf.PI));
                if (DebugOptions.ms_DebugEnabled && DebugOptions.ms_DebugNavEnabled && m_NavStatus == NavStatus.STOPPING)
                    {
                    Log("Stopping: SetRotationAndLean Perform a physics Rotate Delta angle " + m_Angle + " lean " + m_Lean + " steer dir " + _steerDir);
                    }
                if (DebugOptions.ms_DebugEnabled && DEBUG_text.ms_CurrentPageIndex == 2)
                    {
                    SetDebugText("SetRotationAndLean Perform a physics Rotate Delta angle " + m_Angle + " lean " + m_Lean+" steer dir "+_steerDir);
                    }
                }
            else
                {
                if (DebugOptions.ms_DebugEnabled && DEBUG_text.ms_CurrentPageIndex == 2)
                    {
                    SetDebugText("SetRotationAndLean applyTurnEnabled=FALSE    angle " + m_Angle + " steer dir " + _steerDir);
                    }
                }
            }
        else
            {
            if (DebugOptions.ms_DebugEnabled && DEBUG_text.ms_CurrentPageIndex == 2)
                {
                SetDebugText("NO LEAN or ROTATION (turn in progress, or straight) "+ _steerDir.x + " " + _steerDir.z);
                }
            }
        
        }
    /// <summary>
    /// Returns the distance, height included, to the nearer end of the agent's next off-mesh link,
    /// or 999 when there is none.
    /// </summary>
    protected float DistToNextDoorAndOffMeshLinkFix()
        {
        float distToDoor = 999f;
        if (m_NavAgent.nextOffMeshLinkData.valid)
            {
            float deltaLen = (m_NavAgent.nextOffMeshLinkData.endPos - transform.position).magnitude;
            float startLen = (m_NavAgent.nextOffMeshLinkData.startPos - transform.position).magnitude;
            distToDoor = Mathf.Min(deltaLen, startLen);
            OffMeshLink otherLink = m_NavAgent.nextOffMeshLinkData.offMeshLink;

            //occupital off mesh link management
            if (distToDoor < 1.5f && m_NavAgent.nextOffMeshLinkData.offMeshLink.occupied)
                {
                // Counts consecutive calls made within 1.5 of an occupied link. On the third, a
                // one-way copy of the link with the same ends, tag, parent and position is created
                // and the original is deactivated. On the fourth, the same destination is
                // re-planned so the copy can be used, and SetDestination resets the count. Any
                // call that is not blocked also resets it.
                m_NextLinkOccupied++;
                if(m_NextLinkOccupied == 3)
                    {
                    GameObject go = new GameObject("OMLcreatedFor" + m_AIEntity.name);
                    go.transform.tag = m_NavAgent.nextOffMeshLinkData.offMeshLink.transform.tag;
                    go.transform.parent = m_NavAgent.nextOffMeshLinkData.offMeshLink.transform.parent;
                    go.transform.position = m_NavAgent.nextOffMeshLinkData.offMeshLink.transform.position;

                    OffMeshLink otherLink2 = go.AddComponent<OffMeshLink>();
                    otherLink2.startTransform = m_NavAgent.nextOffMeshLinkData.offMeshLink.startTransform;
                    otherLink2.endTransform = m_NavAgent.nextOffMeshLinkData.offMeshLink.endTransform;
                    otherLink2.activated = true;
                    otherLink2.biDirectional = false;
                    otherLink2.UpdatePositions();

                    otherLink.activated = false;
                    otherLink.UpdatePositions();
                    }
                else if (m_NextLinkOccupied == 4)
                    {
                    SetDestination(m_NavDestination, false, false, null);
                    }

                }
            else
                {
                m_NextLinkOccupied = 0;
                }

            }
        return distToDoor;
        }
    /// <summary>
    /// Debug drawing of the recorded movement history in blue and the last planned corners in cyan,
    /// each drawn 1 unit above its points.
    /// </summary>
    public void DebugShowMoveHistory()
    {
        if (m_DebugPath.Count > 0)
        {
            Vector3 lastpoint = m_DebugPath.First.Value.pos;
            foreach (DebugNav node in m_DebugPath)
            {
                VelleZo.DrawLine(lastpoint + new Vector3(0, 1, 0), node.pos + new Vector3(0, 1, 0), Color.blue, DebugLineType.Locomotion);

                lastpoint = node.pos;
            }

        }
        if (m_DebugNavPath.Count > 1)
        {
            Vector3 lastpoint = m_DebugNavPath.First.Value;
            foreach (Vector3 node in m_DebugNavPath)
            {
                VelleZo.DrawLine(lastpoint + new Vector3(0, 1, 0), node + new Vector3(0, 1, 0), Color.cyan, DebugLineType.Locomotion);

                lastpoint = node;
            }

        }
    }
    /// <summary>
    /// Values written to the animator speed parameter for each move type, with zero for any other
    /// type. Unlike GetSpeedForMoveType, these are not agent speeds.
    /// </summary>
    private float GetMoveSpeed()
    {
        float speed = 0.0f;
        switch (m_MoveTypeInternal)
        {
            case MoveType.WALK:
                speed = 0.5f;
                break;
            case MoveType.RUN:
                speed = 1.5f;
                break;
            case MoveType.SPRINT:
                speed = 2.5f;
                break;
            case MoveType.SHOLDER_CHARGE:
                speed = 3.5f;
                break;
            case MoveType.NINJA_CHARGE:
                speed = 4.5f;
                break;
        }
        return speed;
    }

    /// <summary>
    /// Turns the desired direction into an animator speed, and changes nothing while STOPPING. The
    /// result is all or nothing: any desired speed above 0.00005 becomes the full GetMoveSpeed
    /// value. Example: a desired velocity of 0.0003 turns root motion off, since it is below
    /// 0.0005, yet still sets the walk speed of 0.5.
    /// </summary>
    protected void SetMoveSpeedDir(Vector3 dir)
    {
		if(m_NavStatus == NavStatus.STOPPING)
			{

            if(m_LastMoveSpeed!=0)
                {
                LogError(" stopping but prev speed was not zero State: "+GetStateName(m_NavFromState));
                }

            //don't change speed once we are asking to stop or we'll do wonky  small movements
            return;
			}

        // Energy is drained only while the sprint animation is actually playing. When DrainEnergy
        // fails, the entity is switched to running, through SetRun when an entity exists.
        if (m_MoveTypeInternal == MoveType.SPRINT && m_Energy != null)
        {

            AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(0);
            if (info.IsTag("sprint") && !m_Energy.DrainEnergy(m_AIEntity.GetSprintEnergyDrainAmount()))
            {
                if (m_AIEntity)
                {
                    m_AIEntity.SetRun();
                }
                else
                {
                    m_MoveTypeInternal = MoveType.RUN;
                }
            }
        }


        // Direct mode uses the length of the given direction; nav-mesh mode uses the agent's
        // desired velocity.
        float directSpeed = 0.0f;
        if (m_ignoreNavMesh)
        {
            directSpeed = dir.magnitude;
        }
        else
        {
            directSpeed = m_NavAgent.desiredVelocity.magnitude;
        }

        if (directSpeed < 0.0005f)
        {
            SetRootMotion(false);
            m_ShortStop = true;
        }
        else if (m_ShortStop)
        {
            SetRootMotion(true);
            m_ShortStop = false;
        }
        if (directSpeed > 0.5f)
        {
            directSpeed = 0.5f;
        }
        if (directSpeed > 0.00005f)
        {
            directSpeed = GetMoveSpeed();
        }
		if(m_NavStatus == NavStatus.NONE || m_NavStatus == NavStatus.CALCING)
			{
			LogError("SetMoveSpeedDir while navstatus == " + m_NavStatus);
			}
        SetMoveSpeed(directSpeed);
        if (DEBUG_text.ms_CurrentPageIndex == 2)
        {
            SetDebugText("desired " + dir.x + " " + dir.z + " sp: " + directSpeed);
        }
    }

    /// <summary>
    /// Writes the animator speed only when it changes. A drop from a positive speed to zero fires
    /// the stopping delegates with the state that started navigation, and in cover state 5 also
    /// posts ACTION_NAVIGATION_ARRIVED; _sendMessages set to false suppresses both. The -1 start
    /// value means the first call always writes, but a first call with zero fires nothing.
    /// </summary>
    public void SetMoveSpeed(float _speed, bool _sendMessages = true)
    {
        if (m_LastMoveSpeed == _speed)
        {
            return;
        }

        if (DebugOptions.ms_DebugNavEnabled)
        {
            Log(" SetMoveSpeed "+_speed+" State: "+GetStateName(m_NavFromState) + " prev " + m_LastMoveSpeed + Utils.GetStackTrace(5));
        }
        if (_speed == 0 && m_LastMoveSpeed > 0)
        {
            if (_sendMessages)
            {
                if (m_NavStoppingDelegate != null)
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log(" Calling stopping DELEGATE for state " + GetStateName(m_NavFromState));
                    }

                    m_NavStoppingDelegate(this.m_NavFromState);
                }
            }
            if (_sendMessages && (m_AIEntity.m_EditorFlags & EntityEditorFlags.NoCoverSupport) == 0 && m_Animator.GetInteger(AIEntity.m_APcoverState) == 5)
            {
                m_AIEntity.m_Stack.HandleMessage(Message.CreateMessageCause(EventMessageType.ACTION_NAVIGATION_ARRIVED, transform, null, 0, 1f, Message.AllGroups, false), true);
            }
		}

        if (DEBUG_text.ms_CurrentPageIndex == 2)
        {
            SetDebugText("Set Move speed" + _speed + " from " + m_LastMoveSpeed + " State: " + GetStateName(m_NavFromState));
        }


        if (m_Animator != null)
        {
            if (DebugOptions.ms_DebugEnabled)
                {
                Log("write to animtor Speed="+ _speed);
                }
            m_AIEntity.SetAnimValueFloat(AIEntity.m_APSpeed, _speed);
        }

        m_LastMoveSpeed = _speed;

    }

    void DrawNavPathP(Color _col,float _time)
    {
        //can draw in editor from pause
        if (m_NavAgent.path.corners.GetLength(0) > 0)
        {
            Vector3 lastpoint = transform.position;
            foreach (Vector3 node in m_NavAgent.path.corners)
            {
                VelleZo.DrawLineP(lastpoint+ new Vector3(0, 1, 0), node + new Vector3(0, 1, 0), _col, DebugLineType.Locomotion, _time);
                lastpoint = node;
            }
        }
    }

    protected void DebugNavigation(bool _force)
    {
        //can draw in editor from pause
        if (VelleZo.ms_DebugLevel == 9 || _force)
            {

            if (m_NavStatus == NavStatus.SUCCESS || m_NavStatus == NavStatus.STOPPING)
            {
                if (m_NavAgent.path.corners.GetLength(0) > 0)
                {
                    Vector3 lastpoint = transform.position;
                    int i = 0;
                    foreach (Vector3 node in m_NavAgent.path.corners)
                    {
                        if ((i & 1) == 1)
                        {
                            VelleZo.DrawLine(lastpoint + new Vector3(0, 1, 0), node + new Vector3(0, 1, 0), Color.yellow, DebugLineType.Locomotion);
                        }
                        else
                        {
                            VelleZo.DrawLine(lastpoint + new Vector3(0, 1, 0), node + new Vector3(0, 1, 0), Color.red, DebugLineType.Locomotion);
                        }
                        lastpoint = node;
                        i++;
                    }
                }
            }

            DebugShowMoveHistory();
            }

    }
	/// <summary>
	/// Skipped when the animation owns root motion. Disabling takes effect only for move types
	/// below SHOLDER_CHARGE in the enum; other types keep their current setting. On the nav mesh,
	/// enabling is refused under cheap movement because that mode places the transform itself. Only
	/// an Animator on the owner itself is changed.
	/// </summary>
	protected virtual void SetRootMotion(bool _enable)
    {
        if(m_AIEntity.m_RootMotionOverridenByAnim)
            {
            return;
            }

        if (_enable||(int)m_MoveTypeInternal < (int)MoveType.SHOLDER_CHARGE)
        {
            if (m_Owner.GetComponent<Animator>() != null)
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log("StateLoco: Set Root Motion " + _enable + Utils.GetStackTrace(3));
                }
                
                if (!m_ignoreNavMesh)
                {
                    if (_enable && m_AIEntity.m_CheapMovement)
                    {
                        return;
                    }
                }
                m_Owner.GetComponent<Animator>().applyRootMotion = _enable;
            }
        }
    }
    /// <summary>
    /// Debug history: each call stores the position, facing and next corner, keeping the latest
    /// 500. The planned-corner list is trimmed to 20 here.
    /// </summary>
    protected void RecordPath()
    {
        DebugNav path = new DebugNav();
        path.pos = transform.position;
        path.dir = transform.forward;
        if (m_NavAgent != null && m_NavAgent.path.corners.Length > 1)
        {
            path.dest = m_NavAgent.path.corners[1];
        }
        else
        {
            path.dest = transform.position;
        }
        m_DebugPath.AddLast(path);
        if (m_DebugPath.Count > 500)
        {
            m_DebugPath.RemoveFirst();
        }

        if (m_DebugNavPath.Count > 20)
        {
            m_DebugNavPath.RemoveFirst();
        }
    }

    /// <summary>
    /// Runs on every steering frame. It updates the stop and stuck timers, re-plans after a long
    /// stall, and returns true when a STOPPING navigation is over, either because the entity has
    /// settled or because it has passed the destination. Outside STOPPING it only checks for bumps
    /// when stuck, and returns false.
    /// </summary>
    protected bool CheckNavFinished(Vector3 _dir)
        {

        float currentSpeed = m_AIEntity.m_CurrentSpeed;
        // Expected minimum speed: 1 for walking, 3 for running and 6 for move types after RUN in
        // the enum. Stuck counting starts below 70 percent of it, for example under 2.1 while
        // running.
        float minMoveSpeed = 1.0f;
        if (m_MoveTypeInternal == MoveType.RUN)
            {
            minMoveSpeed = 3.0f;
            }
        else if (m_MoveTypeInternal > MoveType.RUN)
            {
            minMoveSpeed = 6.0f;
            }
            
            
        //distance based on speed
        float elapsed = Time.timeSinceLevelLoad - m_TimeStart;
        if (currentSpeed < 0.01f)
            {
            m_StopTimer += Time.deltaTime;
            }
        else
            {
            m_StopTimer = 0;
            }
        if (!m_ignoreNavMesh && currentSpeed < minMoveSpeed*0.7f && elapsed > 1.5f) //don't declare stuck on startup(who knows how accurate your speed is?) or teleports (go onto wrong layer in direct movement) make sure stuck timer is cleared in warps
            {
            m_StuckTimer += Time.deltaTime;
            m_StuckTimerSevere += Time.deltaTime;
            m_StuckTime += Time.deltaTime;
            }
        else
            {
            m_StuckTimer = 0;
            m_StuckTimerSevere = 0;
            m_StuckTime = 0;
            }

        // After more than a second of slow movement, the same destination is re-planned if the
        // last plan is over 3 s old and the status is SUCCESS. The severe timer restarts either
        // way.
        if (m_StuckTimerSevere > 1.0f && !m_ignoreNavMesh)
            {
            if (DebugOptions.ms_DebugEnabled)
                {
                m_AIEntity.Log(" stuck a long time try renav m_StuckTimerSevere " + m_StuckTimerSevere+" renav time "+ (Time.timeSinceLevelLoad- m_TimeLastRenav));
                }
            if((Time.timeSinceLevelLoad- m_TimeLastRenav) > 3)
                {
                if(m_NavStatus== NavStatus.SUCCESS)
                    {
                    SetDestination(m_NavDestination, false, false, m_NavFromState);
                    }
                }
            m_StuckTimerSevere = 0;
            }   

        if (DebugOptions.ms_DebugEnabled)
            {
            SetDebugText(" current speed " + currentSpeed);
            }

        if (m_NavStatus == NavStatus.STOPPING)
            {
            if (DEBUG_text.ms_CurrentPageIndex == 2)
                {
                SetDebugText("Stopping: current speed " + currentSpeed);
                }
            // A STOPPING navigation ends once speed has been near zero for 0.2 s. It ends at once
            // in cheap or direct mode, with no steer direction, or after an emergency stop. A
            // queued request then goes back to CALCING for HandlePendingNav; otherwise the status
            // becomes NONE, with the direction zeroed and root motion off.
            if (m_StopTimer > 0.2f || m_AIEntity.m_CheapMovement || m_ignoreNavMesh || _dir.magnitude < 0.01f || m_EmergencyStop)
                {
                m_EmergencyStop = false;
                if (m_NavQueued)
                    {
                    if (DebugOptions.ms_DebugEnabled)
                        {
                        Log(transform.name + "ReCalc due to queue, stopped m_NavStatus = NavStatus.NONE cs " + currentSpeed + " cp " + transform.position + " nd " + m_NavDestination+ " State: " + GetStateName(m_NavFromState));
                        }
                    m_NavStatus = NavStatus.CALCING;
                    }
                else
                    {
                    if (DebugOptions.ms_DebugEnabled)
                        {
                        Log(transform.name + " stopped m_NavStatus = NavStatus.NONE cs " + currentSpeed + " cp " + transform.position + " nd " + m_NavDestination + " State: " + GetStateName(m_NavFromState));
                        if (m_NavQueued)
                            {
                            LogError(" nav stop while calcing and nav queued CheckNavFinished");
                            }
                        }
                    m_NavStatus = NavStatus.NONE;
                    m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, 0);
                    SetRootMotion(false);
                    }
                return true;
                }

            //couldn't slow in time to coinside wit nav statis
            Vector3 delta = m_NavDestination - transform.position;
            // The vector to the destination is compared with the final segment direction, and a
            // negative dot means the destination is now behind. Example: with final direction
            // (0,0,1), the destination at z 10 and the entity at z 10.2, the dot is -0.2 and
            // navigation ends.
            delta.y = 0;
            Vector3 cross = Vector3.Cross(delta, m_NavFinalPerp);
            float dot = Vector3.Dot(delta, m_NavFinalDir);
            float crossFinish = AIEntity.GetDistToRay(m_NavDestination, m_NavFinalPerp, transform.position);

            if (DEBUG_text.ms_CurrentPageIndex == 2)
                {
                SetDebugText("dot " + dot + " cross finish " + cross.y + " dist to finish line " + crossFinish);
                }
            if (dot < 0.0f)
                {

                if (DebugOptions.ms_DebugEnabled)
                    {
                    Log(transform.name + " dot " + dot + " cross finish " + cross.y + " dist to finish line " + crossFinish + " remain" + RemainingDistance()
                        + " nd " + m_NavDestination);
                    }
                if (m_NavQueued)
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log(transform.name + "recalc due to queue stopped m_NavStatus = NavStatus.CALCING" + currentSpeed + " cp " + transform.position + " nd " + m_NavDestination);
                    }
                    m_NavStatus = NavStatus.CALCING;
                }
                else
                {
                    if (DebugOptions.ms_DebugEnabled)
                        {
                        Log(transform.name + " stopped m_NavStatus = NavStatus.NONE" + currentSpeed + " cp " + transform.position + " nd " + m_NavDestination + " State: " + GetStateName(m_NavFromState));
						if(m_NavQueued)
							{
							LogError(" nav stop while calcing and nav queued CheckNavFinished");
							}
						}
					if(m_ignoreNavMesh)
						{
						LogError(" set nav status to None while performing direct movement ");
						}
					m_NavStatus = NavStatus.NONE;
                    m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, 0);
                    SetMoveSpeed(0);
                    SetRootMotion(false);
                    }

                return true;
                }

            }
        else if (m_StuckTimer > m_StuckTimerMax || m_AIEntity is BipedMechAI)
            {
            // While not stopping, a stuck entity, or any biped mech on every call, checks for
            // someone it bumped ahead. This happens on the nav mesh only, and the bump timer
            // restarts.
            if (!m_ignoreNavMesh)
                {
                m_AIEntity.CheckBumpedSomeone(transform.forward, false);
                m_StuckTimer = 0;
                }
            }


        if (DebugOptions.ms_DebugEnabled)
            {
            AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(0);
            SetDebugText("nodes " + m_NavAgent.path.corners.Length + " speed " + currentSpeed
                        + " is Run " + info.IsTag("run")
                        + " is Walk " + info.IsTag("walk")
                        + " is Sprint " + info.IsTag("sprint")
                        + " is Turn " + info.IsTag("turn")
                        + " stop Dist " + GetStoppingDistance());
            }

        return false;
        }

    /// <summary>
    /// Speed from an enabled CharacterController, otherwise the entity's reported speed; used only
    /// in debug text.
    /// </summary>
    private float GetCurrentSpeed()
        {
        float currentSpeed = 0;

        CharacterController cc = transform.GetComponent<CharacterController>();
        if (cc != null && cc.enabled)
            {
            currentSpeed = cc.velocity.magnitude;
            }
        else
            {
            currentSpeed = m_AIEntity.m_CurrentSpeed;
            }

        return currentSpeed;
        }

    /// <summary>
    /// Finishes a synchronous plan made in SetDestination. It lowers the global count, clears the
    /// rotation total, records the final segment direction when there are at least two corners,
    /// sets SUCCESS and copies the path. SUCCESS must be set before CopyAndFixNavPath, which
    /// refuses other states.
    /// </summary>
    protected void NavCalcFinish()
    {
        float elapsed = Time.timeSinceLevelLoad - m_TimeStart;
        ms_ActiveNavs--;
        m_ActiveNavCount++;
        if (DebugOptions.ms_DebugEnabled)
        {
            Log(m_Owner.name + " nav took " + elapsed + " path len " + m_NavAgent.path.corners.Length + " active navs was" + m_ActiveNavsWas + " State: " + GetStateName(m_NavFromState));
            VelleZo.DrawLineP(m_Owner.position, m_NavDestination, Color.yellow, DebugLineType.Locomotion, 1.0f);
        }

        m_PhysicalRotationCumlative = 0;

        int Count = m_NavAgent.path.corners.Length;
        if (Count > 1)
        {
            //for debugging
            m_DebugNavPath.Clear();
            foreach (Vector3 corner in m_NavAgent.path.corners)
            {
                m_DebugNavPath.AddLast(corner);
            }

            m_NavFinalDir = m_NavAgent.path.corners[m_NavAgent.path.corners.Length - 1] - m_NavAgent.path.corners[m_NavAgent.path.corners.Length - 2];

            m_NavFinalPerp = new Vector3(m_NavFinalDir.z, 0, -m_NavFinalDir.x);
            m_NavFinalPerp.Normalize();
            m_NavFinalDir.Normalize();

            m_NavStatus = NavStatus.SUCCESS;
        }
        else
        {
            m_NavStatus = NavStatus.SUCCESS; //happens quite a lot
        }
        CopyAndFixNavPath();
    }

    /// <summary>
    /// Polls asynchronous results once per frame. A queued request is resolved first once the agent
    /// has finished computing: complete results replace the live destination and go to SUCCESS,
    /// partial ones go to FAILED, others go to NONE, and the queue is cleared. A CALCING request is
    /// then resolved the same way. Returns true only when a complete path was adopted in this call.
    /// </summary>
    protected bool HandlePendingNav()
    {
		bool bOk = false;
        if (m_NavQueued)
            {
            //nav fished calcing early
            if (!m_NavAgent.pathPending)
                {
                float elapsed = Time.timeSinceLevelLoad - m_TimeStartQ;
                ms_ActiveNavs--;
                m_ActiveNavCount--;
                if (m_NavAgent.pathStatus == NavMeshPathStatus.PathComplete)
                    {
                    if (DebugOptions.ms_DebugEnabled)
                        {
                        Log(m_Owner.name + "Queued nav took " + elapsed + " path len " + m_NavAgent.path.corners.Length + " active navs was" + m_ActiveNavsWas + " State: " + GetStateName(m_NavFromStateQ));
                        VelleZo.DrawLineP(m_Owner.position, m_NavDestinationQ, Color.cyan, DebugLineType.Locomotion, 1.0f);
                        }
                    m_PhysicalRotationCumlative = 0;

                    if (m_NavAgent.path.corners.GetLength(0) > 1)
                        {
                        //for debugging
                        m_DebugNavPath.Clear();
                        foreach (Vector3 corner in m_NavAgent.path.corners)
                            {
                            m_DebugNavPath.AddLast(corner);
                            }

                        //copy here because if nav was queued we haven't changed it yet
                        m_NavStartPos = m_NavStartPosQ;
                        // Only here do the queued start, state and destination replace the live
                        // ones, because the current path stayed in use until this result arrived.
                        m_NavFromState = m_NavFromStateQ;
                        m_NavDestination = m_NavDestinationQ;

                        m_NavFinalDir = m_NavAgent.path.corners[m_NavAgent.path.corners.Length - 1] - m_NavAgent.path.corners[m_NavAgent.path.corners.Length - 2];
                        m_NavFinalPerp = new Vector3(m_NavFinalDir.z, 0, -m_NavFinalDir.x);
                        

                        m_NavFinalPerp.Normalize();
                        m_NavFinalDir.Normalize();

                        m_NavStatus = NavStatus.SUCCESS;
                        }
                    else
                        {

                        // With fewer than two corners no final direction can be computed, so only
                        // the destination is taken over and the earlier final direction stays in
                        // place.
                        VelleZo.DrawLineP(transform.position, m_NavDestinationQ, Color.magenta, DebugLineType.Locomotion, 5.0f);
                        m_NavDestination = m_NavDestinationQ;
                        m_NavStatus = NavStatus.SUCCESS;
                        }
                    CopyAndFixNavPath();
					bOk = true;
                    }
                else
                    {
                    if(m_NavAgent.pathStatus == NavMeshPathStatus.PathPartial)
                        {
                        LogError(m_Owner.name + "partial Queued nav took " + elapsed + " path len " + m_NavAgent.path.corners.Length + " active navs was" + m_ActiveNavsWas + " destQ "+m_NavDestinationQ + " State: " + GetStateName(m_NavFromStateQ)); 
                        VelleZo.DrawLineP(transform.position, m_NavDestinationQ, Color.magenta, DebugLineType.Locomotion, 25.0f);
                        VelleZo.DrawLineP(transform.position, m_NavStartPosQ, Color.red, DebugLineType.Locomotion, 25.0f);
                        DrawNavPathP(Color.magenta, 25.0f);

                        m_NavDestination = m_NavDestinationQ;
                        m_NavStatus = NavStatus.FAILED;
                        }
                    else
                        {
                        LogError(m_Owner.name + "failed Queued nav took " + elapsed + " path len " + m_NavAgent.path.corners.Length + " active navs was" + m_ActiveNavsWas +" destQ "+ m_NavDestinationQ + " State: " + GetStateName(m_NavFromStateQ));
                        VelleZo.DrawLineP(transform.position, m_NavDestinationQ, Color.magenta, DebugLineType.Locomotion, 25.0f);
                        VelleZo.DrawLineP(transform.position, m_NavStartPosQ, Color.red, DebugLineType.Locomotion, 25.0f);

                        //for debug
                        m_NavDestination = m_NavDestinationQ;
						if(m_ignoreNavMesh)
							{
							LogError(" set nav status to None while performing direct movement ");
							}
						m_NavStatus = NavStatus.NONE;
                        m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, 0);
                        }
                    }

                m_NavQueued = false;
                }
            }
        if (m_NavStatus == NavStatus.CALCING)
            {
            //async nav finished
            if (!m_NavAgent.pathPending)
                {
                // The same resolution for a request left in CALCING, for example after Resume, or
                // after a stop that handed over to a queued request.
                float elapsed = Time.timeSinceLevelLoad - m_TimeStart;
                ms_ActiveNavs--;
                m_ActiveNavCount++;
                if (m_NavAgent.pathStatus == NavMeshPathStatus.PathComplete)
                    {
                    if (DebugOptions.ms_DebugEnabled)
                        {
                        Log(m_Owner.name + " nav took " + elapsed + " path len " + m_NavAgent.path.corners.Length + " active navs was" + m_ActiveNavsWas + " State: " + GetStateName(m_NavFromState));
                        VelleZo.DrawLineP(m_Owner.position, m_NavDestination, Color.yellow, DebugLineType.Locomotion, 1.0f);
                        }
                    m_PhysicalRotationCumlative = 0;

                    int Count = m_NavAgent.path.corners.Length;
                    if (Count > 1)
                        {
                        //for debugging
                        m_DebugNavPath.Clear();
                        foreach (Vector3 corner in m_NavAgent.path.corners)
                            {
                            m_DebugNavPath.AddLast(corner);
                            }

                        m_NavFinalDir = m_NavAgent.path.corners[m_NavAgent.path.corners.Length - 1] - m_NavAgent.path.corners[m_NavAgent.path.corners.Length - 2];
                        m_NavFinalPerp = new Vector3(m_NavFinalDir.z, 0, -m_NavFinalDir.x);
                        m_NavFinalPerp.Normalize();
                        m_NavFinalDir.Normalize();

                        m_NavStatus = NavStatus.SUCCESS;
                        }
                    else
                        {
                        m_NavStatus = NavStatus.SUCCESS;
                        }
                    CopyAndFixNavPath();
					bOk = true;
					}
                else
                    {
                    if(m_NavAgent.pathStatus == NavMeshPathStatus.PathPartial)
                        {
                        Vector3 end = Vector3.zero;
                        if(m_NavAgent.path.corners.Length>0)
                            {
                            end = m_NavAgent.path.corners[m_NavAgent.path.corners.Length-1];
                            }
                        if (DebugOptions.ms_DebugEnabled)
                            {
                            LogError(m_Owner.name + "partial nav took " + elapsed + " path len " + m_NavAgent.path.corners.Length + " active navs was" + m_ActiveNavsWas + " dest " + m_NavDestination + " State: " + GetStateName(m_NavFromState)+"partial end pos is "+ end + " cp "+transform.position);
                            VelleZo.DrawLineP(transform.position, m_NavDestination, Color.magenta, DebugLineType.Locomotion, 25.0f);
                            VelleZo.DrawLineP(transform.position, m_NavStartPos, Color.red, DebugLineType.Locomotion, 25.0f);
                            DrawNavPathP(Color.magenta, 25.0f);
                            }
                        m_NavStatus = NavStatus.FAILED;
                        }
                    else
                        {
                        if (DebugOptions.ms_DebugEnabled)
                            {
                            LogError(m_Owner.name + "failed  nav took " + elapsed + " path len " + m_NavAgent.path.corners.Length + " active navs was" + m_ActiveNavsWas + " dest " + m_NavDestination + " State: " + GetStateName(m_NavFromState));
                            Log(transform.name+ " stopped m_NavStatus = NavStatus.NONE");
                            VelleZo.DrawLineP(transform.position, m_NavDestination, Color.magenta, DebugLineType.Locomotion, 25.0f);
                            VelleZo.DrawLineP(transform.position, m_NavStartPos, Color.red, DebugLineType.Locomotion, 25.0f);
                            }
						if(m_ignoreNavMesh)
							{
							LogError(" set nav status to None while performing direct movement ");
							}
                        m_NavStatus = NavStatus.NONE;
                        m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, 0);
                        }
                    }
                }
            }
		return bOk;
        }

    public bool IsIgnoringNavMesh()
    {
        return m_ignoreNavMesh;
    }


    /// <summary>
    /// True while the agent is on a link, or while it is steering toward a stored link exit after
    /// the link was completed early.
    /// </summary>
    public bool isUsingOffNavMeshLink()
    {
        if (m_NavAgent == null)
        {
            return false;
        }
        return m_NavAgent.isOnOffMeshLink || m_UsedCachedCorner;
    }
	/// <summary>
	/// The same door test as CheckForUpcomingDoors, for given link data. Within the stopping
	/// distance of either end of a Door, Gas or Link link, measured flat, ProcessReachedDoor runs;
	/// true means the door blocked the entity.
	/// </summary>
	bool CheckDistToOffMeshLink(ref OffMeshLinkData offLink)
		{
		if(offLink.offMeshLink!=null)
			{
			if (offLink.offMeshLink.tag == "Door" || offLink.offMeshLink.tag == "Gas" || offLink.offMeshLink.tag == "Link")
				{
					Vector3 deltaDoorLen = m_Owner.position - offLink.startPos;
					Vector3 deltaDoorLen2 = m_Owner.position - offLink.endPos;
					deltaDoorLen.y = 0;
					deltaDoorLen2.y = 0;
					float distToDoor = deltaDoorLen.magnitude;

					float len2 = deltaDoorLen2.magnitude;
					if (len2 < distToDoor)
						{
						distToDoor = len2;
						}

					if (DebugOptions.ms_DebugNavEnabled)
					{
						if (DEBUG_text.ms_CurrentPageIndex == 2)
							{
							SetDebugText("Distance to Door off mesh link " + distToDoor);
							}
						Log(" dist to door " + distToDoor + " or " + len2 + " is on off mesh link " + m_NavAgent.isOnOffMeshLink);
					}
					if (distToDoor < GetStoppingDistance())
						{
						if (!ProcessReachedDoor(offLink.offMeshLink," nextOffMeshLinkData within a meter "))
							{
							return true;
							}
						}
				}
			}
		return false;
		}

    /// <summary>
    /// Handles door-like links, tagged Door, Gas or Link, before steering. The next such link
    /// counts as reached when either end is within the stopping distance or within 0.3, whichever
    /// is larger, measured flat. Failing that, a door-like link the agent is already on is
    /// processed. Returns true when the door blocks travel, so UpdateNavigation skips the rest of
    /// the frame.
    /// </summary>
    protected bool CheckForUpcomingDoors()
    {
        if (m_NavAgent.nextOffMeshLinkData.offMeshLink != null &&
            (m_NavAgent.nextOffMeshLinkData.offMeshLink.tag == "Door" ||
            m_NavAgent.nextOffMeshLinkData.offMeshLink.tag == "Gas" ||
            m_NavAgent.nextOffMeshLinkData.offMeshLink.tag == "Link"))
            {
            Vector3 deltaDoorLen = m_Owner.position - m_NavAgent.nextOffMeshLinkData.startPos;
            Vector3 deltaDoorLen2 = m_Owner.position - m_NavAgent.nextOffMeshLinkData.endPos;
            deltaDoorLen.y = 0;
            deltaDoorLen2.y = 0;
            float distToDoor = deltaDoorLen.magnitude;

            float len2 = deltaDoorLen2.magnitude;
            if (len2 < distToDoor)
                {
                distToDoor = len2;
                }

            if (DebugOptions.ms_DebugNavEnabled)
                {
                if (DEBUG_text.ms_CurrentPageIndex == 2)
                    {
                    SetDebugText("Distance to Door off mesh link " + distToDoor);
                    }
                Log(" dist to door " + distToDoor + " or " + len2 + " is on off mesh link " + m_NavAgent.isOnOffMeshLink);
                }
            if (distToDoor < GetStoppingDistance() || distToDoor < 0.3f)
                {
                if (!ProcessReachedDoor(m_NavAgent.nextOffMeshLinkData.offMeshLink, " nextOffMeshLinkData within a meter "))
                    {
                    return true;
                    }

                }
            }
        else if (m_NavAgent.isOnOffMeshLink)
            {
            if (m_NavAgent.currentOffMeshLinkData.offMeshLink != null)
                {
                if (m_NavAgent.currentOffMeshLinkData.offMeshLink.tag == "Door" ||
                    m_NavAgent.currentOffMeshLinkData.offMeshLink.tag == "Gas" ||
                    m_NavAgent.currentOffMeshLinkData.offMeshLink.tag == "Link")
                    {
                    if (!ProcessReachedDoor(m_NavAgent.currentOffMeshLinkData.offMeshLink, " nextOffMeshLinkData within a meter "))
                            {
                            return true;
                            }
				}
                }
            }
		return false;
		}

	/// <summary>
	/// Handles ladder links by handing the climb to a basic-interact state. Navigation stops
	/// without firing the stopping delegates, and the door at the chosen ladder end is checked. The
	/// interact is then pushed with the state that started navigation, and the link is completed.
	/// Returns true only when the door blocks.
	/// </summary>
	protected bool CheckForWonkaDoors()
    {
        if (m_NavAgent.currentOffMeshLinkData.offMeshLink != null)
        {
            if (m_NavAgent.currentOffMeshLinkData.offMeshLink.tag == "Ladder")
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log(" found ladder use basic interact to use it");
                }
                SetMoveSpeed(0, false);
                SetRootMotion(false);
                m_NavStatus = NavStatus.NONE;
                m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, 0);

                // If the link's start lies within 1 of the ladder's start transform, the start
                // transform's interactable is used; otherwise the end transform's.
                if ((m_NavAgent.currentOffMeshLinkData.startPos - m_NavAgent.currentOffMeshLinkData.offMeshLink.startTransform.position).magnitude < 1.0f)
                {
                    if (!ProcessWonkaDoor(m_NavAgent.currentOffMeshLinkData.offMeshLink.startTransform))
                    {
                        return true;
                    }
                    m_AIEntity.PushStateBasicInteract(m_NavAgent.currentOffMeshLinkData.offMeshLink.startTransform.GetComponent<BasicInteractable>(), false, false, MoveType.RUN, null, m_NavFromState, false);
                    // The civilian counter raised here is mirrored in m_AddedBasicInteractHack, so
                    // FinishOffMeshLink can subtract exactly what was added.
                    if (m_AIEntity is CivilianAI)
                    {
                        m_AddedBasicInteractHack++;
                        (m_AIEntity as CivilianAI).m_BasicInteractHack++;
                    }
                }
                else
                {
                    if (!ProcessWonkaDoor(m_NavAgent.currentOffMeshLinkData.offMeshLink.endTransform))
                    {
                        return true;
                    }
                    m_AIEntity.PushStateBasicInteract(m_NavAgent.currentOffMeshLinkData.offMeshLink.endTransform.GetComponent<BasicInteractable>(), false, false, MoveType.RUN, null, m_NavFromState, false);
                }
                m_NavAgent.CompleteOffMeshLink();
            }
        }
		return false;
        }
    /// <summary>
    /// Pushes a basic-interact state for the zip line's BasicInteractable with no originating
    /// state. Returns false when the object has no such component.
    /// </summary>
    protected bool RideZipLine(Transform zipLine)
    {
        BasicInteractable ladderData = zipLine.GetComponent<BasicInteractable>();
        if (ladderData != null)
        {
            m_AIEntity.PushStateBasicInteract(ladderData, false, false, MoveType.RUN, null, null, false);
            return true;
        }
        else
        {
            return false;
        }

    }

    /// <summary>
    /// Per-frame navigation step in a fixed order: door links, then zip lines and ladders on the
    /// current link, then direct movement if it is on, then pending path results. Only SUCCESS and
    /// STOPPING go on to move the entity, either by cheap movement or by steering toward the
    /// agent's steering target and stopping within the stopping distance.
    /// </summary>
    protected virtual void UpdateNavigation()
    {

        if (m_NavStatus == NavStatus.SUCCESS)
            {
            if (CheckForUpcomingDoors())
                {
                return;
                }
            }

        if (m_NavAgent.isOnOffMeshLink)
        {
            if (m_NavAgent.currentOffMeshLinkData.offMeshLink != null)
            {
                HandleZipLines();
                if (CheckForWonkaDoors())
                {
                    return;
                }
            }
        }

        TickNavAgent();
		// Direct mode skips pending path results and all path steering, and root motion is enabled
		// on every frame it runs.
		if(m_ignoreNavMesh)
			{
			SetRootMotion(true);
			PerformDirectMovement();
			return;
			}
		else
			{
			HandlePendingNav();
			}

        if (DebugOptions.ms_DebugEnabled)
        {
            RecordPath();

            if (DEBUG_text.ms_CurrentPageIndex == 2)
            {
                SetDebugText(" nav status " + m_NavStatus);
            }
        }

        // Other statuses, such as NONE, CALCING, WAIT and FAILED, do not move the entity; only
        // debug text is produced.
        if (m_NavStatus != NavStatus.SUCCESS && m_NavStatus != NavStatus.STOPPING)
        {
            if(DEBUG_text.ms_CurrentPageIndex==2)
                {
                SetDebugText(" Nav Done ");
                }
			
			Vector3 delta = transform.position-m_NavDestination;
			float distToDest = delta.magnitude;
			float speed = 0;
            CharacterController cc = transform.GetComponent<CharacterController>();
            if (cc != null)
                {
                speed = cc.velocity.magnitude;
                }
            else
                {
                speed = m_AIEntity.m_CurrentSpeed;
                }
			if (DEBUG_text.ms_CurrentPageIndex == 2)
				{
				AnimatorClipInfo[] aClip = m_Animator.GetCurrentAnimatorClipInfo(0);
				SetDebugText("dist to destination " + distToDest+" current speed "+speed);
				foreach (AnimatorClipInfo f in aClip)
				{
					SetDebugText("Stopped? clip " + f.clip.name + " weight " + f.weight);
				}
				}

			return;
        }

        {
            if (m_Animator != null)
            {
                if (m_NavStatus == NavStatus.SUCCESS || m_NavStatus == NavStatus.STOPPING)
                {
                    if (m_AIEntity.m_CheapMovement)
                    {
						PerformCheapMovement();
					}
                    else
                    {
                        Vector3 toNextWayPoint = Vector3.zero;
                        //debug 
                        if (DEBUG_text.ms_CurrentPageIndex == 2)
                        {
                            VelleZo.DrawLine(transform.position + Vector3.up, m_NavAgent.nextPosition + Vector3.up, Color.yellow, DebugLineType.Locomotion);
                        }

                        // GetDesiredDirection also sets the animator speed through SetMoveSpeedDir
                        // and may consume door links, so it runs before the finish check.
                        Vector3 navDesire = GetDesiredDirection();
                        navDesire.y = 0;

                        if (DEBUG_text.ms_CurrentPageIndex == 2)
                        {
                            if(m_DebugPath.Count > 0)
                            {
                                m_DebugPath.Last.Value.dirDesire = navDesire;
                            }
                        }

                        if (DEBUG_text.ms_CurrentPageIndex == 2)
                        {
                            Vector3 delta = toNextWayPoint;
                            Vector3 delta2 = navDesire;
                            delta.Normalize();
                            delta2.Normalize();
                            float error = Vector3.Dot(delta2, delta);

                            VelleZo.DrawLine(transform.position + Vector3.up, transform.position + Vector3.up + delta2, Color.yellow, DebugLineType.Locomotion);
                            SetDebugText(" toNextWay " + toNextWayPoint + " navDesire " + navDesire + " error " + error);
                        }

                        if (m_NavQueued)
                        {
                            navDesire = m_LastSteer;
                        }
                        //normalize dir
                        navDesire.Normalize();

                        m_LastSteer = navDesire;

                        AnimatorStateInfo info = m_Animator.GetCurrentAnimatorStateInfo(0);

                        // When CheckNavFinished ends navigation this frame, the rest is skipped,
                        // so no steering or Stop follows the finish.
                        if (CheckNavFinished(navDesire))
                        {
                            return;
                        }

                        float remainingDistance = RemainingDistance();
                        //movement
                        if (remainingDistance > GetStoppingDistance() && m_NavStatus != NavStatus.STOPPING)
                        {
                            //generate steer
                            toNextWayPoint = m_NavAgent.steeringTarget - (transform.position);

                            SetRotationAndLean(navDesire, toNextWayPoint, info, remainingDistance);
                            if (m_AIEntity.m_CheapMovement)
                                {
                                m_FakeStoppingSpeed = m_LastMoveSpeed;
                                Vector3 newPos = transform.position + transform.forward * (0.5f + m_LastMoveSpeed) * Time.deltaTime;

                                if ((m_UpdateTick++ & 3) == 0)
                                    {//4 ticks per 60 fps == 15 fps test for a floor move on
                                    if (!AIEntity.GetFloorPos(ref newPos))
                                        {
                                        m_NoFloor = true;
                                        }
                                    }

                                transform.position = newPos + Vector3.up * 0.1f;
                                if (this is StateLocomotionFlyingDrone)
                                    {
                                    Debug.LogError("not for flying drones");
                                    }
                                }
                        }
                        else //do we actally need to be moving
                        {
                            if (DebugOptions.ms_DebugEnabled)
                            {
                                if (m_LastMoveSpeed > 0)
                                    {
                                    Log(transform.name + "Stop() arrived dest " + m_NavDestination + " remain " + RemainingDistance()
                                    + " stopping dist " + GetStoppingDistance() + " ns " + m_NavStatus
                                    + " cp " + m_Owner.position + "m_NavQueued " + m_NavQueued);
                                    }
                            }

                            m_FakeStoppingSpeed = m_LastMoveSpeed;

                            //really if we go too far our rotation gets dumb, how far do we want to let it slide for?
                            if (DebugOptions.ms_DebugEnabled)
                            {
                                Log(" stopping steer direction " + navDesire.x + "," + navDesire.y + "," + navDesire.z);
                            }
                            // toNextWayPoint is still zero on this branch, so SetRotationAndLean
                            // sees a waypoint distance of 0 and allows the 999-radian cap when
                            // within 90 degrees. Stop then moves SUCCESS to STOPPING.
                            SetRotationAndLean(navDesire, toNextWayPoint, info, remainingDistance);

                            if (m_NavStatus != NavStatus.STOPPING)
                            {
                                Stop(true);
                            }

                            if (DEBUG_text.ms_CurrentPageIndex == 2)
                            {
                                SetDebugText("NO Movement requested status " + m_NavStatus + " dir " + navDesire.x + " " + navDesire.z);
                            }
                        }
                    }
                }
				else
					{
					if(m_NavAgent.pathStatus == NavMeshPathStatus.PathPartial)
						{
						Log("how are we path partial?");
						m_NavStatus = NavStatus.NONE;
                        m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, 0);
                        }
                    if (DebugOptions.ms_DebugEnabled && DEBUG_text.ms_CurrentPageIndex == 2)
                        {
                        VelleZo.ScreenLog("ai", "NO Movement requested  SPEED 0.0f");
                        SetDebugText("navPath not complete  " + m_NavStatus);
                        }
                    }
            }
        }
    }

    /// <summary>
    /// Hands a ZipWire link to a zip-line state unless one is already on the stack. If there is no
    /// interactable to ride, navigation stops without delegates and a zip-wire state is pushed
    /// directly with the link's zipwire component.
    /// </summary>
    private void HandleZipLines()
        {
        OffMeshLinkData data = m_NavAgent.currentOffMeshLinkData;

        if (data.offMeshLink.transform.tag == "ZipWire" && m_AIEntity.m_Stack.Find(typeof(StateZipwire), false) == null)
            {
            if (m_ignoreNavMesh)
                {
                LogError(" set nav status to None while performing direct movement ");
                }
            if (!RideZipLine(m_NavAgent.currentOffMeshLinkData.offMeshLink.transform))
                {
                Debug.LogWarning("Failed to ride zip wire via interactable, forcing PushStateZipWire");
                m_NavStatus = NavStatus.NONE;
                m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, 0);
                SetMoveSpeed(0, false);
                SetRootMotion(false);
                m_AIEntity.PushStateZipWire(m_NavAgent.currentOffMeshLinkData.offMeshLink.GetComponent<zipwire>(), false, false, false);
                }
            }
    }
	/// <summary>
	/// The Door component on the transform or, failing that, on its parent.
	/// </summary>
	Door GetDoor(Transform t)
	{
		Door door = t.GetComponent<Door>();

		if(door == null && t.parent != null)
			{
			door = t.parent.GetComponent<Door>();
			}

		return door;
	}


	/// <summary>
	/// Decides whether the entity can pass the door behind a link. A closed, live door puts
	/// navigation in WAIT for 0.5 s at speed 0, after asking for power if the door is not working.
	/// The door is then opened if the entity may open it or the path is forced. A door that stays
	/// closed stops the entity, posts ACTION_BLOCKED_BY_LOCKED_DOOR and returns false; otherwise a
	/// close is scheduled for 4 s later and true is returned. With no Door it just returns true.
	/// </summary>
	bool ProcessReachedDoor(OffMeshLink _data,string _debug)
	{
		string debug = _debug;

        m_WaitDoor = GetDoor(_data.transform);

		if(m_WaitDoor != null && !m_WaitDoor.IsOpen && m_WaitDoor.IsAlive)
			{
                if (DebugOptions.ms_DebugEnabled)
                {
                    debug += "Door isnt open so wait";
                }
				// Power is requested only by entities that are not controllable, and the message
				// is freed after it is handled.
				if(!m_WaitDoor.IsWorking() && !m_AIEntity.m_IsControllable)
					{
					// Need power
					Message msg = Message.CreateMessageCause(EventMessageType.ACTION_DOOR_NEEDS_POWER, m_Owner.transform, m_WaitDoor.transform, 0.0f, ActionPriority.MsgMax, 0, false);
					m_AIEntity.HandleMessage(msg);
					msg.free();
					}

				m_NavStatus = NavStatus.WAIT;
				m_WaitTimer = 0.5f;
				SetMoveSpeed(0, false);
				}
            else
			{
                if (DebugOptions.ms_DebugEnabled)
                {
                    debug += "Door is open";
                }
            }

        bool openedDoor = false;
		if(m_WaitDoor != null)
			{
            if (m_ForceFollowPath || m_WaitDoor.EntityCanOpenDoor(m_AIEntity))
				{
                if (!m_WaitDoor.IsOpen)
                    {
                    m_WaitDoor.Open(false, m_AIEntity);
                    if (DebugOptions.ms_DebugEnabled)
					    {
					    debug += " Open Door ";
					    }
                    openedDoor = true;
				    }
                }
            }

		// Stop sees WAIT, and because speed was just set to zero it ends navigation as NONE unless
		// a request is queued.
		if (!openedDoor && m_WaitDoor!=null && !m_WaitDoor.IsOpen && m_WaitDoor.IsAlive)
			{
			if (DebugOptions.ms_DebugEnabled)
				{
				debug+=" we cant open door and its not open, what now?"+transform.gameObject;
				}
			Stop();
			m_AIEntity.m_Stack.HandleMessage(Message.CreateMessageCause(EventMessageType.ACTION_BLOCKED_BY_LOCKED_DOOR, transform, null, 0, 1f, Message.AllGroups, false), true);
			if (DebugOptions.ms_DebugEnabled)
				{
				Log(debug);
				}
			return false; //stop checking doors until we can do something
			}

		if (m_WaitDoor != null && !m_WaitDoor.IsManualClose())
			{
			m_WaitDoor.CloseDoorAfter(4f);
			}

		m_WasOnDoor = true;
			
		if (DebugOptions.ms_DebugEnabled)
			{
			debug += " set was on door ";
			}
		if (DebugOptions.ms_DebugEnabled)
			{
			Log(debug);
			}
		return true;
	}

	/// <summary>
	/// Door check for a ladder end. Returns true when no Door is found or the entity may open it;
	/// otherwise the entity stops, a locked-door message is posted and false is returned.
	/// </summary>
	bool ProcessWonkaDoor(Transform _door)
	{
        Door door = GetDoor(_door);

        if (door == null)
        {
            Debug.LogError(" failed to find Door Component on wonka door " + _door);
            return true;
        }
        if (!door.EntityCanOpenDoor(m_AIEntity))
        {
            Log(" we cant open door and its not open, what now?" + transform.gameObject);
            Stop();
            m_AIEntity.m_Stack.HandleMessage(Message.CreateMessageCause(EventMessageType.ACTION_BLOCKED_BY_LOCKED_DOOR, transform, null, 0, 1f, Message.AllGroups, false), true);
            return false; //stop checking doors until we can do something
        }
		return true;
	}

	public bool NavQueued()
        {
        return m_NavQueued;
        }

    /// <summary>
    /// Stopping distance, chosen by the first matching rule: 0 when chasing a moving target whose
    /// own nav succeeded; 0.3 in direct mode; the sneak distance in cover state 5 or in the first
    /// 0.2 s of a request; 0.3 under cheap movement; then a value per move type, with 0.1 for types
    /// not listed.
    /// </summary>
    public float GetStoppingDistance()
    {
        if (m_NavMovingTarget != null && m_NavMovingTarget.m_Locomotion.GetNavStatus() == NavStatus.SUCCESS)
        {
            return 0f;
        }
        if (m_ignoreNavMesh)
        {
            //really we are going for a distian point, (dodgove or direct to rocket)
            //mabybe we need a way to ask what distance we pass?
            return 0.3f;
        }
        if ((m_AIEntity.m_EditorFlags & EntityEditorFlags.NoCoverSupport) == 0 && m_Animator.GetInteger(AIEntity.m_APcoverState) == 5)
        {
            return m_AIEntity.m_StoppingDistanceSneak;
        }

        float elapsedNav = Time.timeSinceLevelLoad - m_TimeStart;
        if (elapsedNav < 0.2f) //wait a little to move to prevent the innitinert finish sending the agent back to the last place its seen, its not important to stop nice since we've appoached or saw no path
        {
            return m_AIEntity.m_StoppingDistanceSneak;
        }

        if (m_AIEntity.m_CheapMovement)
        {
            return 0.3f;
        }
        switch (m_MoveTypeInternal)
        {
            case MoveType.WALK:
                return 0.2f;
            case MoveType.RUN:
                return m_AIEntity.m_StoppingDistanceRun; 
            case MoveType.SPRINT:
                return m_AIEntity.m_StoppingDistanceSprint; 
            case MoveType.SHOLDER_CHARGE:
                return 0.5f;
            case MoveType.NINJA_CHARGE:
                return 0.5f;
        }

        return 0.1f;
    }

    Vector3 m_PrevSpeed;
    /// <summary>
    /// Per-frame entry; always returns true. Joypad control bypasses everything else. A link with
    /// invalid data or no component triggers a re-plan to the same destination, before the enabled
    /// and paused checks. The agent's nextPosition is then pinned to the transform, a door wait is
    /// advanced, and UpdateNavigation runs.
    /// </summary>
    public virtual bool Update()
        {
        if (m_Joypad)
            {
            JoypadInput();
            return true;
            }

        // This re-plan passes a null state, so m_NavFromState becomes null and Stop calls that
        // name a state are no longer filtered.
        if( (m_NavStatus == NavStatus.SUCCESS || m_NavStatus == NavStatus.STOPPING) && m_NavAgent.isOnOffMeshLink)
			{
			OffMeshLinkData data = m_NavAgent.currentOffMeshLinkData;
			if(!data.valid || m_NavAgent.currentOffMeshLinkData.offMeshLink == null)
				{
				SetDestination(m_NavDestination, false, false, null);
				}
			}

        Vector3 prev = transform.position;
        if (!m_Enabled)
        {
            return true;
        }
        if (Time.timeScale == 0)
        {
           return true;
        }

        // With updatePosition off, the agent's simulated position is reset to the real one each
        // frame, so its steering target and remaining distance follow the entity. Drones are
        // skipped because their agent is a separate object on the floor.
        if (!m_NavAgent.updatePosition && !(this is StateLocomotionFlyingDrone))
        {
            m_NavAgent.nextPosition = transform.position;
        }
        if (DebugOptions.ms_DebugEnabled)
        {
            m_PastPos.AddLast(m_Owner.position);
            m_PastPosTime.AddLast(Time.timeSinceLevelLoad);

            if (m_PastPos.Count > 60)
            {
                m_PastPos.RemoveFirst();
                m_PastPosTime.RemoveFirst();
            }
            Vector3 delta = m_Owner.position - m_PastPos.First.Value;
            float dt = Time.timeSinceLevelLoad - m_PastPosTime.First.Value;
            float speed = delta.magnitude / dt;


            VelleZo.ScreenLog("MoveSpeed", m_Owner.name + " move type " + m_MoveType + " speed: " + speed + " delta " + delta + " time " + dt);
            if (DEBUG_text.ms_CurrentPageIndex == 2)
                {
                SetDebugText("NavStatus " + GetNavStatus() + " last speed " + m_LastMoveSpeed + " ignore navMesh " + m_ignoreNavMesh + " moveType " + m_MoveType + " path status " + m_NavAgent.pathStatus + " current speed " + GetCurrentSpeed());
                SetDebugText("NavFrom State " + m_NavFromState + " was on door" + m_WasOnDoor + " wait door " + m_WaitDoor + " m_NavStatus " + m_NavStatus);
                }
            }
        // A door wait advances only while the entity may open the door, or the path is forced, and
        // the door is open. Each such frame re-schedules the 4 s close and counts down
        // m_WaitTimer, and SUCCESS resumes with root motion when the timer runs out.
        if (m_NavStatus == NavStatus.WAIT)
		{
			if (m_WaitDoor != null)
				{
				Log(" Waiting for door, check if its open yet");
				if (DEBUG_text.ms_CurrentPageIndex == 2)
					{
					SetDebugText("Nav Update Waiting for door " + m_WaitDoor.name);
					}
                if (m_WaitDoor.EntityCanOpenDoor(m_AIEntity) || m_ForceFollowPath)
                    {
                    if (m_WaitDoor.IsOpen)
                        {
                        if (DebugOptions.ms_DebugEnabled)
                            {
                            Log(" door open");
                            }
                        m_WaitDoor.CloseDoorAfter(4f);
                        m_WaitTimer -= Time.deltaTime;
                        if (m_WaitTimer < 0)
                            {
                            m_NavStatus = NavStatus.SUCCESS;
                            SetRootMotion(true);
                            }
                        }
                    }
                }
            }

        if (m_NavAgent != null)
        {
            UpdateNavigation();
        }


        if (m_NoFloor)
            {
            VelleZo.DrawLine(transform.position, transform.position+(Vector3.up*20),Color.red,DebugLineType.Locomotion);
            }

		m_PrevPos = prev;

        return true;
    }

    /// <summary>
    /// Reads both sticks, but only the left one drives movement. Releasing the stick after moving
    /// fires the emergency-stop trigger once and sets speed 0.
    /// </summary>
    private void JoypadInput()
        {

        float horzl = Input.GetAxis("Horizontal");
        float vertl = Input.GetAxis("Vertical");
        float horzr = Input.GetAxis("Horizontal2");
        float vertr = Input.GetAxis("Vertical2");

        Vector3 right = new Vector3(horzr, 0, vertr);
        Vector3 left = new Vector3(horzl, 0, vertl);
        VelleZo.ScreenLog("Joypad", " joypad  left " + left + " right " + right);

        if (left.magnitude > 0.3f)
            {
            // Past the 0.3 dead zone, the animator speed is three times the tilt, capped at 2.5: a
            // tilt of 0.5 gives 1.5, and full tilt gives 2.5.
            float length = left.magnitude;
            length*=3;
            if (length > 2.5f)
                {
                length = 2.5f;
                }
            left.Normalize();
            // The stick direction is turned by the main camera's yaw and flattened, so pushing up
            // moves away from the camera.
            left = Quaternion.Euler(0, sCamera.main.transform.eulerAngles.y, 0) * left;
            left.y = 0;
            left.Normalize();
            m_AIEntity.SetForceFaceDir(left, 600);
            m_PrevSpeed = left;
            m_AIEntity.SetAnimValueFloat(AIEntity.m_APSpeed, length);

            if(m_AIEntity.m_Stack.Find(typeof(StateReload),true)!=null)
                {
                //not reloading any more, cancel it
                m_AIEntity.ClearAim();
                }
            }
        else
            {
            if(m_PrevSpeed.magnitude > 0)
                {
                if (m_AIEntity != null)
                    {
                    m_AIEntity.SetAnimTrigger(AIEntity.m_APEmergencyStop);
                    }
                m_EmergencyStop = true;
                }
            m_AIEntity.SetAnimValueFloat(AIEntity.m_APSpeed, 0.0f);
            m_PrevSpeed = Vector3.zero;

            if (m_AIEntity.m_Stack.Find(typeof(StateReload), true) != null)
                {
                //not reloading any more, cancel it
                m_AIEntity.ClearAim();
                }
            else
                { 
                m_AIEntity.ClearAim();
                }

            }



        }



    public void SetNavMovingTarget(AIEntity _ent)
    {
        m_NavMovingTarget = _ent;


    }
    /// <summary>
    /// Returns false only for a partial path status.
    /// </summary>
    public bool NavValid()
    {
        if (m_NavAgent.pathStatus == NavMeshPathStatus.PathPartial)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Ends navigation at once with no STOPPING phase. Any link is finished, speed goes to zero
    /// (firing the stopping delegates if the entity was moving), and the status becomes NONE.
    /// </summary>
    public void ForceStop()
    {
        FinishOffMeshLink();
		SetMoveSpeed(0);
		if(m_ignoreNavMesh)
			{
			LogError(" set nav status to None while performing direct movement ");
			}
		m_NavStatus = NavStatus.NONE;
        m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, 0);

    }

    /// <summary>
    /// Requests a stop. With _networking on an active server, the stop is also sent out by RPC.
    /// SUCCESS or WAIT becomes STOPPING so movement can wind down, or goes straight to NONE when
    /// the entity never moved and nothing is queued. CALCING becomes NONE, and other states are
    /// left alone.
    /// </summary>
    public void Stop(bool _val = true,State _stoppingState = null,bool _networking = false)
    {
        if (m_NavAgent == null)
        {
            return;
        }
        if(_networking)
        {
            if (m_AIEntity != null && UnityEngine.Networking.NetworkServer.active)
                {
                m_AIEntity.CallRpcLocomotionStop();
                }
        }

        // Applies only when both states are known; a stop naming a state other than the one that
        // started navigation is dropped.
        if (_stoppingState != null && m_NavFromState != null)
        {
            if (_stoppingState != m_NavFromState)
            {
                return;
            }
        }
        if(m_AIEntity == null)
            {
            VelleZo.LogErrorSQL(" NavAgent stop called  but null m_AIEntity ");
            return;
            }
        if (m_NavAgent.isOnOffMeshLink)
        {
            Log(" its probably a bug if you stop while on an off mesh link");
        }
        //must be after completeOffMeshLink otherwise it reset to none
        FinishOffMeshLink();

        //now we're stoppping but there's a pending nav so need to deal with that
        if (m_NavStatus == NavStatus.SUCCESS || m_NavStatus == NavStatus.WAIT)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(transform.name + "STOP NAV remaining"+RemainingDistance()+" State: " + GetStateName(m_NavFromState));
            }
            // An entity that never moved has nothing to wind down, so the status goes straight to
            // NONE without touching speed or delegates.
            if (m_LastMoveSpeed == 0 && m_NavQueued == false)
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log(transform.name + " stopped m_NavStatus = NavStatus.NONE (because we never got moving) State: "+ GetStateName(m_NavFromState));
                }
				if(m_ignoreNavMesh)
					{
					LogError(" set nav status to None while performing direct movement ");
					}
				m_NavStatus = NavStatus.NONE;
                m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, 0);
                return;
            }

            SetMoveSpeed(0);

            // Cheap movement uses this distance as the budget it still walks before
            // PerformCheapMovement completes the stop.
            if (m_AIEntity.m_CheapMovement)
            {
                m_CheapStopRemaining = GetStoppingDistance();
            }

            m_NavStatus = NavStatus.STOPPING;
        }
        else if (m_NavStatus == NavStatus.CALCING)
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(transform.name + " stopped m_NavStatus = NavStatus.NONE State: " + GetStateName(m_NavFromState));
            }
            SetMoveSpeed(0);
            if (DebugOptions.ms_DebugEnabled && m_NavQueued)
            {
                LogError(" nav stop while calcing and nav queued ");
            }
			if(m_ignoreNavMesh)
				{
				LogError(" set nav status to None while performing direct movement ");
				}
			m_NavStatus = NavStatus.NONE;
            m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, 0);
        }
        else
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(transform.name + " Stop didnt do anything because m_NavStatus= " + m_NavStatus + " State: " + GetStateName(m_NavFromState));
            }
        }

        SetMoveSpeed(0);
    }
    /// <summary>
    /// Puts the status back to CALCING and resumes the agent, so HandlePendingNav treats the
    /// agent's current path as a fresh result once it is no longer pending.
    /// </summary>
    public void Resume()
    {
        m_NavStatus = NavStatus.CALCING;
        m_NavAgent.Resume();
    }

    string GetStateName(State _state)
    {
        if(_state == null)
        {
            return "null";
        }

        return _state.GetName();
    }
    /// <summary>
    /// Only for a successful nav-mesh request: the agent is moved onto the owner, and the same
    /// destination and state are planned again.
    /// </summary>
    public void ReNav()
    {
        if (m_NavStatus == NavStatus.SUCCESS && !m_ignoreNavMesh)
        {
            m_NavAgent.Warp(m_Owner.position);
            SetDestination(m_NavDestination,false,false,m_NavFromState);
        }
    }

    /// <summary>
    /// Starts a new request after dropping link and door state. Direct mode takes effect at once as
    /// SUCCESS, with no path. Otherwise the destination may first be snapped to the nav mesh. A
    /// supplied path is used as given; without one, a path is computed synchronously. Complete and
    /// partial results reach SUCCESS through NavCalcFinish, and failures set NONE.
    /// </summary>
    public virtual void SetDestination(Vector3 _dest, bool _useNearestPointOnNavMesh, bool _ignoreNavMesh, State _fromState, NavMeshPath _path = null)
    {
        if (DebugOptions.ms_DebugNetEnabled)
            {
            m_AIEntity.NetLog(m_AIEntity.name + " nav set dest " + _dest + " _fromState" + (_fromState != null ? _fromState.GetName() : "null") + " " + Utils.GetStackTrace(4));
            }
        // Counters and flags tied to the previous request are reset first. Setting m_TimeLastRenav
        // here also keeps the stuck re-plan in CheckNavFinished from firing again within 3 s.
        m_TimeLastRenav = Time.timeSinceLevelLoad;
        m_NextLinkOccupied = 0;
        m_EmergencyStop = false;
        m_StuckTimer = 0;
        if(m_AIEntity == null)
        {
            VelleZo.LogErrorSQL("WTF: Exception avoided: NULL entity in SetDestination "+Utils.GetStackTrace(5));
            return;
        }

		// Allows us to change the move type and nav target without waiting for the unity hack to make the new path
		m_AIEntity.SetCharacterCollisions(true);
		
		m_ForceFollowPath = false;



		FinishOffMeshLink();

        m_ignoreNavMesh = _ignoreNavMesh;
		if (m_ignoreNavMesh)
        {
            if (DebugOptions.ms_DebugNavEnabled && m_NavStatus != NavStatus.NONE)//allow this if going to point in a set time
            {
                LogError(" SetDestination called with ignore NavMesh, while nav in progress inProgress from "+GetStateName(m_NavFromState) + " this state " + GetStateName(_fromState));
            }
            SetRootMotion(true);

            // Direct mode records the straight heading for the finish test and returns; the queue
            // is cleared and no path is computed.
            m_NavFinalDir = _dest - transform.position;
            if (DebugOptions.ms_DebugNavEnabled)
            {
                if (m_NavFinalDir.magnitude > 10.0f)
                {
                    LogError(" SetDestination called with ignore NavMesh, to a point >10 meters away  this state " + GetStateName(_fromState) + " pos " + transform.position+" dest "+ _dest);
                }
            }

            m_NavFinalDir.Normalize();
            m_NavFinalPerp = new Vector3(m_NavFinalDir.z, 0, -m_NavFinalDir.x);
            m_NavFinalPerp.Normalize();

            m_NavStatus = NavStatus.SUCCESS;
            m_NavQueued = false;

            m_NavDestination = _dest;
            m_NavFromState = _fromState;
            m_NavStartPos = m_Owner.position;

            return;
            }
        else
            {
            SetRootMotion(true);
            Vector3 originalPos = _dest;
            if (_useNearestPointOnNavMesh)
                {
                //Cheat the nav a little to make sure exact at chest level doesn't mess it up
                NavMeshHit hit;
                // 10 is the search radius, and _dest is replaced only when a point is found.
                if (NavMesh.SamplePosition(_dest, out hit, 10.0f, 65535))
                    {
                    _dest = hit.position;
                    }
                }
            VelleZo.DrawLineP(transform.position + Vector3.up, _dest + Vector3.up, Color.cyan, DebugLineType.Locomotion, 0.5f);
            m_NavDestination = _dest;
            m_NavStartPos = m_Owner.position;
            m_NavStatus = NavStatus.CALCING;
            m_NavFromState = _fromState;
            m_TimeStart = Time.timeSinceLevelLoad;
            m_AIEntity.m_TimeLastNav = Time.timeSinceLevelLoad;
            NavMeshPath path = new NavMeshPath();
            Stopwatch sw = new Stopwatch();
            sw.Start();
            
            if (_path != null)
                {
                m_NavAgent.path = _path;
                NavCalcFinish();
                // Marking the path as forced lets doors on it be opened and waited on, even when
                // the entity is not normally allowed through.
                m_ForceFollowPath = true;
                }
            else if (m_NavAgent.CalculatePath(_dest, path))
            {
                m_NavAgent.path = path;
                if (path.status == NavMeshPathStatus.PathPartial)
                {
                    if (DebugOptions.ms_DebugNavEnabled)
                    {

						float amount = (path.corners[path.corners.Length - 1] - _dest).magnitude;

						LogError("Partial Nav Took " + sw.Elapsed + " path status: " + path.status + " trying last nav pont we got within "+ amount);
					    VelleZo.DrawLineP(m_Owner.position+Vector3.up, _dest+Vector3.up, Color.green, DebugLineType.Locomotion, 30.0f);
                    }

                    // A partial path is accepted. Its last corner becomes the destination, so the
                    // arrival tests and the path copy aim at the reachable end rather than the
                    // requested point.
                    m_PartialNav = true;

					//hack for the fact we now allow partial, maybe need better pathing so we get a real complete path
					m_NavDestination = path.corners[path.corners.Length - 1];

                    NavCalcFinish();
                }
                else
                {
                    m_PartialNav = false;
                    NavCalcFinish();
                }
            }
            else
            {
                if (DebugOptions.ms_DebugNavEnabled)
                {
                    VelleZo.DrawLineP(m_Owner.position + Vector3.up, _dest + Vector3.up, Color.magenta, DebugLineType.Locomotion, 30.0f);
					if(m_ignoreNavMesh)
						{
						LogError(" set nav status to None while performing direct movement ");
						}
					LogError(" nav fail "+_dest);
                }

                // CalculatePath returned false, so the request ends immediately.
                m_NavStatus = NavStatus.NONE;
                m_AIEntity.SetAnimValueFloat(AIEntity.m_APDirection, 0);

            }
            sw.Stop();
            Manager.ptr.m_TimeInNav += sw.Elapsed.Seconds;

            if(DebugOptions.ms_DebugEnabled)
                {
                Log(" Nav Took "+ sw.Elapsed+" path status: " + path.status + "start: " + transform.position + " dest: " + m_NavDestination+ " corners "+ path.corners.Length);
                }

            ms_ActiveNavs++;
            m_ActiveNavCount++;
            m_ActiveNavsWas = ms_ActiveNavs;

            if (DebugOptions.ms_DebugEnabled)
            {
                Log(m_Owner.name + " Set Destination " + _dest + " requested: " + originalPos+ "my navcount "+ m_ActiveNavCount + " everyone active "+ ms_ActiveNavs + " State: " + GetStateName(m_NavFromState));
            }
        }
    }
	/// <summary>
	/// Clears all link and door progress. It takes back what this class added to a civilian's
	/// interact counter, completes a link the agent is still on, and forgets the stored exit, the
	/// door being waited on and the forced-path flag.
	/// </summary>
	protected void FinishOffMeshLink()
		{
		if(m_AIEntity is CivilianAI)
			{
			((m_AIEntity as CivilianAI).m_BasicInteractHack)-=m_AddedBasicInteractHack;
			m_AddedBasicInteractHack = 0;
			}
		if (m_NavAgent.isOnOffMeshLink)
			{
			m_NavAgent.CompleteOffMeshLink();
			}
		m_UsedCachedCorner = false;
		m_WasOnDoor = false;
		m_WaitDoor = null;

		m_ForceFollowPath = false;
		}

    /// <summary>
    /// Sets the status to NONE and warps only the agent, not the owner's transform. A queued
    /// request is logged as an error but stays queued.
    /// </summary>
    public virtual void Warp(Vector3 _dest)
    {
        if(m_NavQueued)
        {
            LogError(" nav stop while calcing and nav queued ");
        }


        if (DebugOptions.ms_DebugEnabled)
        {
            Log("Stop Nav Warp to  " + _dest+" "+Utils.GetStackTrace(5));
        }

        //maybe we should make it not only warp the nav but its source field we want to turn on the afterburners so its for real co-oridinates instead of yaw/forward?
        m_NavStatus = NavStatus.NONE;
        if (m_NavAgent != null)
        {
            m_NavAgent.Warp(_dest);
        }
    }

    /// <summary>
    /// Distance left to the destination. Partial nav-mesh paths use the agent's value. A flat
    /// straight line is used while queued, in the first 0.2 s of a request, or in direct mode.
    /// Otherwise the agent's value is used (a flat straight line for drones), raised to the flat
    /// distance to the agent's path end if that is larger. Example: the agent reports 0.4 but the
    /// path end is 0.6 away horizontally, so 0.6 is returned.
    /// </summary>
    public float RemainingDistance()
    {

        if (m_NavAgent.pathStatus == NavMeshPathStatus.PathPartial && !m_ignoreNavMesh)
        {
            return m_NavAgent.remainingDistance;
        }
        
        //if we just called navigate to, and we're still calcing or in the queue, fake it
        float elapsedNav = Time.timeSinceLevelLoad - m_TimeStart;
        if (m_NavQueued || elapsedNav < 0.2f)
        {
            //ignore height difference
            Vector3 deltaD = m_NavDestination-m_Owner.transform.position;
            deltaD.y = 0;

            if (DebugOptions.ms_DebugEnabled)
            {
                Log(" we only just naved or nav queued so use fake remaining distance time:" + elapsedNav+ " queued "+ m_NavQueued+" remaining "+ deltaD.magnitude+" unity remaining "+ m_NavAgent.remainingDistance);
            }
            return deltaD.magnitude;
        }

        if (m_ignoreNavMesh)
            {

            //ignore height difference
            Vector3 deltaD = m_NavDestination - transform.transform.position;
            deltaD.y = 0;
            return deltaD.magnitude;
            }

        float reaminingTemp = m_NavAgent.remainingDistance;

        if (this is StateLocomotionFlyingDrone)
        {
            //pain in the ass horizontal nav agent so just fake up the remaining distance ourselves

            Vector3 deltaD = m_NavDestination - (transform).transform.position;
            deltaD.y = 0;
            float flatDistToNavPosition = deltaD.magnitude;
            {
                //flying ignore height difference?
                if (DebugOptions.ms_DebugNavEnabled)
                {
                    Log(" reamining dist " + reaminingTemp + " actual " + deltaD + " realDist "+ flatDistToNavPosition);
                }
                reaminingTemp = flatDistToNavPosition;
            }
        }
        else
        {

            if (DebugOptions.ms_DebugNavEnabled)
            {
                //ignore height difference
                Vector3 deltaD = m_NavDestination - (transform).transform.position;
                deltaD.y = 0;
                float flatDistToNavPosition = deltaD.magnitude;

                Log(" reamining dist " + reaminingTemp + " actual " + deltaD + " realDist " + flatDistToNavPosition + " speed " + GetCurrentSpeed()+" stopTimer "+ m_StopTimer+ " corners: "+ m_NavAgent.path.corners.Length);


            }
        }

        Vector3 deltaD2 = m_NavAgent.pathEndPosition - transform.transform.position;
        deltaD2.y = 0;
        float realDist = deltaD2.magnitude;
        if (realDist > reaminingTemp)
            {
            return realDist;
            }

        return reaminingTemp;
    }

    public NavStatus GetNavStatus()
    {
        return m_NavStatus;
    }

    public NavMeshPathStatus PathStatus()
    {
        return m_NavAgent.pathStatus;
    }

    /// <summary>
    /// Does nothing; UpdateNavigation calls it every frame.
    /// </summary>
    public void TickNavAgent()
    {
    }
    /// <summary>
    /// Used by cheap movement. A door-like link the agent is on goes through ProcessReachedDoor,
    /// and the stored exit is dropped. It does not complete the link itself.
    /// </summary>
    protected void DirectMovementCompleteOffMeshLinkIfDoor()
    {
        if (m_NavAgent.isOnOffMeshLink)
        {
            if (m_NavAgent.currentOffMeshLinkData.offMeshLink != null)
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log(" Complete off mesh link " + Utils.fullname(m_NavAgent.currentOffMeshLinkData.offMeshLink.transform));
                }
                if (m_NavAgent.currentOffMeshLinkData.offMeshLink.tag == "Door" ||
                    m_NavAgent.currentOffMeshLinkData.offMeshLink.tag == "Gas" ||
                    m_NavAgent.currentOffMeshLinkData.offMeshLink.tag == "Link")
                {
                    //so door animation starts, just skip it
                    ProcessReachedDoor(m_NavAgent.currentOffMeshLinkData.offMeshLink,"desired direction found door");
                }
                m_UsedCachedCorner = false;
            }
        }
    }

    /// <summary>
    /// Steering direction for this frame, left unnormalized when taken from the agent. A stored
    /// link exit comes first, then a link the agent is on (which also completes that link), then
    /// the agent's steering target. A null agent or transform falls back to the owner's forward.
    /// </summary>
    public Vector3 GetDesiredDirection()
	{
		if(DebugOptions.ms_DebugEnabled)
			{
			VelleZo.DrawLine(m_SideStartedOnPos,m_SideStartedOnPos + Vector3.up * 10.0f,Color.red, DebugLineType.Door);
			}
        if (m_NavAgent == null)
        {
            VelleZo.LogErrorSQL(" GetDesiredDirection has null navagent " + m_Owner);
            return m_Owner.forward;
        }
        if (transform == null)
        {
            VelleZo.LogErrorSQL(" GetDesiredDirection has null transform " + m_Owner);
            return m_Owner.forward;
        }
        
		Vector3 dir;
        if (m_UsedCachedCorner)
        {
            dir = UseCachedCornerForDirection();
        }
        else
        {
            if (m_NavAgent.isOnOffMeshLink)
            {
                if (m_NavAgent.currentOffMeshLinkData.offMeshLink != null)
                {
                    dir = UseOffMeshLinkForDesiredDirection();
                }
                else
                {
                    dir = m_NavAgent.steeringTarget - transform.position;
                    //only dam way to get exact, is anyone using clost points here?
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        VelleZo.DrawSphere(m_NavAgent.steeringTarget, 0.3f, Color.red, DebugLineType.Chat);
                    }
                }
            }
            else
            {
                dir = m_NavAgent.steeringTarget - transform.position;
                //only dam way to get exact, is anyone using clost points here?
                if (DebugOptions.ms_DebugEnabled)
                {
                    VelleZo.DrawSphere(m_NavAgent.steeringTarget, 0.3f, Color.red, DebugLineType.Chat);
                }
            }

        }

        //not all states call this before calling SetRotationAndLean and not all paths to set speed go through here :( sprinting will cause compelte humanity to be lost
        if (m_NavStatus != NavStatus.NONE)
        {
            SetMoveSpeedDir(dir);
        }
        return dir;
    }

    /// <summary>
    /// Runs on the first frame on a link. It processes a door-like link, stores the link exit and
    /// the side of the door the entity started on, faces the exit at once and completes the link;
    /// UseCachedCornerForDirection then keeps steering to the stored exit. Returns the flat unit
    /// direction to the agent's steering target.
    /// </summary>
    private Vector3 UseOffMeshLinkForDesiredDirection()
    {
        Vector3 dir = m_NavAgent.steeringTarget - transform.position;
        dir.y = 0;
        float len = dir.magnitude;
        // This distance becomes the baseline for the no-door exit test in
        // UseCachedCornerForDirection.
        m_LastDistToCached = len;
        if (len != 0)
        {
            dir.Normalize();
        }
        else
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(m_AIEntity.name + "zero length delta " + dir);
            }
        }
        if (DebugOptions.ms_DebugEnabled)
            {
            Log("Complete off mesh link for door via desiredDirection, start using cached position link " + Utils.fullname(m_NavAgent.currentOffMeshLinkData.offMeshLink.transform));
            }
        // The tag is read before door processing, because the link is checked for null afterwards
        // and the tag is needed again below.
        string tagCopy = m_NavAgent.currentOffMeshLinkData.offMeshLink.tag;
        //if it wasn't for ninja powers we could just keep using the link
        if (tagCopy == "Door" || tagCopy == "Gas" || tagCopy == "Link")
        {
            ProcessReachedDoor(m_NavAgent.currentOffMeshLinkData.offMeshLink,"desired direction found door");
        }
        if(m_NavAgent.currentOffMeshLinkData.offMeshLink == null)
            {
            m_NavAgent.CompleteOffMeshLink();
            return dir;
            }


        //need to now wait till we pass the door before stopping, so we can do it like halo
        //use the actual walk position for this
        if(tagCopy == "Link")
        {
            // Plain links have no door, so no side test is set up and the exit is left by distance
            // instead.
            m_OffMeshLinkParent = null;
        }
        else
        {
            m_OffMeshLinkParent = m_NavAgent.currentOffMeshLinkData.offMeshLink.transform.parent;
        }
        m_CachedCornerForOffMeshLink = m_NavAgent.currentOffMeshLinkData.endPos;
        m_UsedCachedCorner = true;
        m_AIEntity.FaceDirectionInstant(dir);

        // The side is the sign of the y part of the cross product between the door-to-start
        // direction and the door's forward; UseCachedCornerForDirection compares the live sign
        // against it.
        if (m_OffMeshLinkParent != null)
        {
            Vector3 deltaD = m_NavAgent.currentOffMeshLinkData.startPos - m_OffMeshLinkParent.position;
            deltaD.Normalize();
            Vector3 cross11 = Vector3.Cross(deltaD, m_OffMeshLinkParent.transform.forward);
            m_SideOfDoorStartedOn = cross11.y;
            m_SideStartedOnPos = m_NavAgent.currentOffMeshLinkData.startPos;
            if (DebugOptions.ms_DebugEnabled)
                {
                Log(" start cache door side " + m_SideStartedOnPos + " m_SideOfDoorStartedOn " + m_SideOfDoorStartedOn);
                }
            }
        else
            {
            if (DebugOptions.ms_DebugEnabled)
                {
                Log(" start cache door side has no parent");
                }
            }
        m_NavAgent.CompleteOffMeshLink();
        return dir;
    }

    /// <summary>
    /// Sign recording which side of the door the entity started on. Its sign decides which crossing
    /// ends the exit steering in UseCachedCornerForDirection.
    /// </summary>
    float m_SideOfDoorStartedOn;
    /// <summary>
    /// Flat distance to the stored link exit, used by the no-door exit test.
    /// </summary>
    float m_LastDistToCached;
	/// <summary>
	/// How much this class has added to a civilian's basic-interact counter, so FinishOffMeshLink
	/// can take it back.
	/// </summary>
	int m_AddedBasicInteractHack;

	/// <summary>
	/// Steers toward the stored link exit and decides when to stop. With a door, a start on the
	/// negative side ends as soon as the entity is on the positive side, while a start on the
	/// positive side ends only on the negative side and within 0.5 of the exit; a start of exactly
	/// 0 never ends here. Without a door, it ends within 0.4 of the exit or when farther away than
	/// the stored distance.
	/// </summary>
	private Vector3 UseCachedCornerForDirection()
    {


        Vector3 dir = m_CachedCornerForOffMeshLink - transform.position; //m_NavAgent.steeringTarget doesn't work past current corner

        dir.y = 0;
        float len = dir.magnitude;
        if (len != 0)
        {
            if (DebugOptions.ms_DebugEnabled)
                {
                Log(" dist to Cached Corner " + len + " delta " + dir);
                }
            dir.Normalize();
        }
        else
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(m_AIEntity.name + "zero length delta " + dir);
            }
        }

        if (m_OffMeshLinkParent != null)
        {
            Vector3 deltaD = transform.position - m_OffMeshLinkParent.position;
            deltaD.Normalize();
            Vector3 cross = Vector3.Cross(deltaD, m_OffMeshLinkParent.transform.forward);

            if (DebugOptions.ms_DebugEnabled)
            {
                VelleZo.DrawLine(m_OffMeshLinkParent.position, m_OffMeshLinkParent.position + m_OffMeshLinkParent.transform.forward * 4, Color.red, DebugLineType.Door);
                VelleZo.DrawLine(transform.position, m_OffMeshLinkParent.position, Color.yellow, DebugLineType.Door);
                VelleZo.DrawLine(transform.position, m_CachedCornerForOffMeshLink, Color.green, DebugLineType.Door);
                VelleZo.DrawLine(m_SideStartedOnPos, m_OffMeshLinkParent.position, Color.cyan, DebugLineType.Door);
            }

            if ((m_SideOfDoorStartedOn < 0.0f && cross.y > 0) || 
                (m_SideOfDoorStartedOn > 0.0f && cross.y < 0 && len < 0.5f) )
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    Log(" stop using cached door exit pos " + len + " m_SideOfDoorStartedOn " + m_SideOfDoorStartedOn+" side now "+cross.y);
                }

                m_UsedCachedCorner = false;
                m_NavAgent.CompleteOffMeshLink();
            }

            m_LastDistToCached = len;

            if (DebugOptions.ms_DebugEnabled)
            {
                VelleZo.DrawSphere(m_CachedCornerForOffMeshLink, 0.3f, Color.green, DebugLineType.Chat);
                VelleZo.DrawLineP(m_CachedCornerForOffMeshLink, transform.position, Color.yellow, DebugLineType.Chat,5.0f);
                VelleZo.DrawLineP(transform.position + m_OffMeshLinkParent.transform.forward, transform.position, Color.cyan, DebugLineType.Chat, 5.0f);
			}

        }
		else
			{
			// m_LastDistToCached is refreshed only in the door branch, so here it still holds the
			// distance from when the link was first reached. Example: starting 3 away, the test
			// fires below 0.4 or beyond 3.
			if (len < 0.4f || len > m_LastDistToCached)
				{
				if (DebugOptions.ms_DebugEnabled)
				{
					Log(" stop using cached link exit pos " + len + " m_LastDistToCached " + m_LastDistToCached);
				}
				m_UsedCachedCorner = false;
				m_NavAgent.CompleteOffMeshLink();
				}
			}
        return dir;
    }

    /// <summary>
    /// Starts an asynchronous plan through the agent's SetDestination while the live path is still
    /// followed; HandlePendingNav adopts the result later. Calling again before it finishes
    /// replaces the queued target, and the global count is raised only once per queue.
    /// </summary>
    protected void QueueNav(Vector3 _dest, bool _useNearestPointOnNavMesh, State _fromState )
    {
        NavMeshHit hit;
        if (_useNearestPointOnNavMesh && NavMesh.SamplePosition(_dest, out hit, 10.0f, 65535))
        {
            _dest = hit.position;
        }

        //if nav isn't done, queue the move so we don't get a half finished nav when we lose the nav points
        //move on get back when we done move while calcing nav or when current nav finishs

        m_NavDestinationQ = _dest;
        m_NavStartPosQ = m_Owner.position;
        m_NavFromStateQ = _fromState;

        if (!m_NavQueued)
        {
            ms_ActiveNavs++;
            m_ActiveNavCount++;
        }

        m_ActiveNavsWas = ms_ActiveNavs;

        m_NavQueued = true;
        m_TimeStartQ = Time.timeSinceLevelLoad;
        m_AIEntity.m_TimeLastNav = Time.timeSinceLevelLoad;
        {
            m_NavAgent.SetDestination(_dest);
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(transform.name+ "Queue nav: Set Destination " + _dest + "my navcount " + m_ActiveNavCount + " everyone active " + ms_ActiveNavs);
            }
        }
    }
    /// <summary>
    /// SetMoveSpeed invokes these delegates when speed drops from positive to zero with messages
    /// enabled, passing the state that started navigation.
    /// </summary>
    public void AddStoppingDelegate(NavStoppingDelegate nsd)
    {
        m_NavStoppingDelegate += nsd;
    }
    public void RemoveStoppingDelegate(NavStoppingDelegate nsd)
    {
        m_NavStoppingDelegate -= nsd;
    }



}
