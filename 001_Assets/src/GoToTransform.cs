/*
 * A movement state that walks a nav agent to a target transform, optionally at an offset in the
 * target's local space. It re-plans the route whenever the target has moved far enough. On the
 * server, the constructor and RecreateState send an RPC so that clients build a matching state.
 * Each SetDestination then sends the new destination, which those clients apply through
 * SetDestFromNetwork. Update returns false once the agent has stopped and the owner is within
 * stopping distance plus range of the offset point. A stop or locked-door message, the target
 * going into stealth, or the target's removal ends the state through ForceStop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

public class GoToTransform : State, IRemoveListener
{
	/// <summary>
	/// The RPC is sent only when the server is active and _networkSendToClients is true; a null
	/// target is sent as NID 0. The random fail value is drawn before the call so that server and
	/// client share the same number.
	/// </summary>
	public GoToTransform(Transform _owner, INavAgent _agent, Transform _target, float _range, float _renavDiff, Vector3 _offset, MoveType moveType = MoveType.NONE, bool _PauseWhenTargetTurns = false, bool _networkSendToClients = true, float _runIfDistanceGreaterThan = 0.0f) : base(_owner, false, 0.0f)
	{
		if (NetworkServer.active && _networkSendToClients)
		{
			m_AIEntity.m_RandomFailValue = Random.value;
			m_AIEntity.CallRpcIDGoToTransform(m_NID,(_target!=null)?_target.GetComponent<UID>().GetNID():0 , _range, _renavDiff, _offset, moveType, _PauseWhenTargetTurns, m_AIEntity.m_RandomFailValue, m_Owner.position, m_Owner.eulerAngles.y, GetOwnerEnergy(), _runIfDistanceGreaterThan);
			m_Networked = true;
		}

		// A second GoToPoint or GoToTransform on the stack is only logged, together with a stack
		// dump, and construction goes on.
		if ((m_AIEntity.m_Stack.Find(typeof(GoToPoint)) != null) || (m_AIEntity.m_Stack.Find(typeof(GoToTransform)) != null))
		{
			m_AIEntity.m_Stack.DumpState();
			LogError("GoToTransform allready has a goto point \n");
		}


		m_RunifDIstanceGreaterThan = _runIfDistanceGreaterThan;
		m_Layer = StateLayer.MOVEMENT;
		m_Target = _target;
		// A null target leaves m_TargetAIE null so the null check below reaches the ForceStop path.
		m_TargetAIE = (_target != null) ? _target.GetComponent<AIEntity>() : null;
		m_Offset = _offset;
		// ms_Layers is static, so the mask is built on the first construction only, with zero
		// meaning not yet built.
		if (ms_Layers == 0)
		{
			ms_Layers = (1 << LayerMaskSafe.NameToLayer("Cover")) |
				(1 << LayerMaskSafe.NameToLayer("Default")) |
				(1 << LayerMaskSafe.NameToLayer("Scenery")) |
				(1 << LayerMaskSafe.NameToLayer("SceneryYawEnabled")) |
				(1 << LayerMaskSafe.NameToLayer("Ground")) |
				(1 << LayerMaskSafe.NameToLayer("GroundScenery"));
		}

		m_PauseWhenTargetTurns = _PauseWhenTargetTurns;
		// A blend time of 1 means no offset blend is running; ChangeOffset acts only while it is
		// below 1.
		m_BlendTime = 1.0f;
		m_TargetWasAt = (m_Target != null) ? m_Target.transform.TransformPoint(m_Offset) : Vector3.zero;

		m_NavMeshAgent = _agent;
		// The agent stays stopped until OnPush issues the first destination.
		m_NavMeshAgent.Stop(true);
		m_DestRange = _range;
		m_MoveType = moveType;
		m_RenavError = _renavDiff;

		// Returning here skips RegisterARemoveReceiver, which matches DoPop skipping the
		// unregister when m_TargetAIE is null.
		if (m_Target == null)
		{
			Debug.LogError(" gotoTransform target null ");
			ForceStop(false);
			return;
		}

		if (m_TargetAIE != null)
		{
			m_TargetAIE.RegisterARemoveReceiver(this);
		}

		// Cameras, flying drones and turrets are treated as off the floor, so CalcNavDest drops a
		// point in front of them to the ground instead of using their position.
		m_TargetOnFloor = true;
		if (m_Target.GetComponent<CctvCamera>() != null)
		{
			m_TargetOnFloor = false;
		}
		if (m_Target.GetComponent<FlyingDroneAI>() != null)
		{
			m_TargetOnFloor = false;
		}
		if (m_Target.GetComponent<TurretAI>() != null)
		{
			m_TargetOnFloor = false;
		}

		if (DebugOptions.ms_DebugNavEnabled)
		{
			Log(" Create GotoTransform  " + m_Target.name + " state: " + GetName() + " range " + _range + " moveType " + moveType + Utils.GetStackTrace(4));
		}
	}

	/// <summary>
	/// Ends the state only when the removed sender is the target's own AIEntity.
	/// </summary>
	public void OnRemove(ISendRemoveMessages _mh)
	{
		if (_mh == m_Target.GetComponent<AIEntity>())
		{
			ForceStop(false);
		}
	}

	/// <summary>
	/// Resends the constructor's RPC from the stored fields, but only for states that were
	/// networked when they were created.
	/// </summary>
	public override void RecreateState()
	{
		if (NetworkServer.active && m_Networked)
		{

			m_AIEntity.CallRpcIDGoToTransform(m_NID, (m_Target!=null) ? m_Target.GetComponent<UID>().GetNID() : 0, m_DestRange, m_RenavError, m_Offset, m_MoveType, m_PauseWhenTargetTurns, m_AIEntity.m_RandomFailValue, m_Owner.position, m_Owner.eulerAngles.y, GetOwnerEnergy(), m_RunifDIstanceGreaterThan);
		}
	}
	/// <summary>
	/// The blend advances by deltaTime * 0.1, so a full move from m_OffsetWas to m_NextOffset takes
	/// about 10 seconds; at 60 fps that is roughly 600 frames, and it is clamped at 1.
	/// </summary>
	void ChangeOffset()
	{
		if (m_BlendTime < 1.0f && m_Target != null)
		{
			VelleZo.DrawLine(m_Target.transform.TransformPoint(m_OffsetWas), m_Target.transform.TransformPoint(m_NextOffset), Color.green, DebugLineType.StateGotoTransform);


			m_BlendTime += Time.deltaTime * 0.1f;

			if (m_BlendTime > 1.0f)
			{
				m_BlendTime = 1.0f;
			}


			m_Offset = Vector3.Lerp(m_OffsetWas, m_NextOffset, m_BlendTime);
		}
	}

	/// <summary>
	/// Always returns false. ACTION_CHANGE_OFFSET starts a blend from the current offset, which
	/// ChangeOffset then advances on each Update.
	/// </summary>
	public override bool HandleMessage(Message _msg)
	{
		switch (_msg.m_Type)
		{
			case EventMessageType.ACTION_STOP:
				m_NavMeshAgent.Stop(true);
				ForceStop(false);
				return false;
			case EventMessageType.ACTION_NAVIGATION_ARRIVED:
				return false;
			case EventMessageType.ACTION_BLOCKED_BY_LOCKED_DOOR:
			case EventMessageType.ACTION_DOOR_NEEDS_POWER:
				if (DebugOptions.ms_DebugEnabled)
				{
					Log(m_Owner.name + "goto transform HandleMessage ACTION_BLOCKED_BY_LOCKED_DOOR");
				}
				ForceStop(false);
				return false;

			case EventMessageType.ACTION_CHANGE_COVER:
				break;
			case EventMessageType.ACTION_CHANGE_COVER_SPRINT:
				break;
			case EventMessageType.ACTION_CHANGE_OFFSET:
				m_NextOffset = _msg.m_Pos;
				m_OffsetWas = m_Offset;
				m_BlendTime = 0.0001f;
				break;
			case EventMessageType.STEALTH_ON:
				// A stealth message from any source other than the target is ignored.
				if (_msg.m_Source == m_Target)
				{
					ForceStop(false);
				}
				break;
		}
		return false;
	}

	public override void OnReplaced(State _state)
	{
		if (DebugOptions.ms_DebugNavEnabled)
		{
			Log("GoToTransform replaced");
		}
	}

	/// <summary>
	/// m_TargetAIE is null for targets without an AIEntity, so the agent then gets no moving
	/// target.
	/// </summary>
	public override void OnPush()
	{
		SetMoveType();
		SetDestination(true);

		m_NavMeshAgent.SetNavMovingTarget(m_TargetAIE);
	}

	/// <summary>
	/// Cancels any pending DelayedSetDest so that it can't set a destination after the state has
	/// left the stack.
	/// </summary>
	protected override void DoPop()
	{
		if (m_DelayedCoRoutine != null)
		{
			m_AIEntity.StopCoroutine(m_DelayedCoRoutine);
		}

		if (m_TargetAIE != null)
		{
			m_TargetAIE.UnregisterARemoveReceiver(this);
		}

		m_NavMeshAgent.SetNavMovingTarget(null);
		m_NavMeshAgent.Stop(true);
	}

	/// <summary>
	/// Reissues the last m_Dest without recomputing it; Update re-plans later if the target has
	/// moved.
	/// </summary>
	public override void OnChildComplete(State _state)
	{
		SetMoveType();
		m_NavMeshAgent.SetDestination(m_Dest, true, false, this);
		m_ForcedStopOnTargetFacing = false;
	}

	public override bool OnResume(State _state)
	{
		SetMoveType();
		m_NavMeshAgent.SetDestination(m_Dest, true, false, this);
		m_ForcedStopOnTargetFacing = false;
		return true;
	}

	/// <summary>
	/// Uses the AIEntity's LookForward when there is one, and falls back to the transform's forward
	/// otherwise.
	/// </summary>
	Vector3 TargetForward{
		get
		{
			
			
			if (!m_TargetAIE) return m_Target.transform.forward;
			return m_TargetAIE.LookForward;
		}
	}

	/// <summary>
	/// For targets off the floor, the raycast starts at the target offset by TargetForward. If it
	/// reports failure, the point is still returned after the error is logged.
	/// </summary>
	Vector3 CalcNavDest()
	{
		
	
		if (m_TargetOnFloor)
		{
			return m_Target.transform.position;
		}
		Vector3 pos = m_Target.transform.position + TargetForward;
		
		if(AIEntity.GetFloorPosRayCast(ref pos, 1, 10.0f))
			return pos;

		LogError("Goto Transform failed to find floor under target");
		return pos;
	}
	/// <summary>
	/// Runs at most once per second and otherwise returns the cached m_Dest, so a SetDestination
	/// inside that window resends the old destination.
	/// </summary>
	Vector3 CheckOffsetCollision()
	{
		if (Time.timeSinceLevelLoad - m_TimeLastOffsetCheck < 1.0f)
		{
			return m_Dest;
		}

		m_TimeLastOffsetCheck = Time.timeSinceLevelLoad;
		if (m_Offset.sqrMagnitude == 0)
		{
			return CalcNavDest();
		}


		// Both the offset point and the target position are dropped to the floor before the
		// NavMesh ray is cast between them.
		Vector3 pos = m_Target.transform.TransformPoint(m_Offset);
		Vector3 tpos = m_Target.transform.position;
		if (!AIEntity.GetFloorPosRayCast(ref pos, 1, 6.0f))
		{
			VelleZo.DrawSphereP(pos,0.1f,Color.red, DebugLineType.Locomotion,50);
			Debug.LogError(Utils.fullname(m_Owner) + " failed to find the floor when goto target " + Utils.fullname(m_Target), m_Owner.gameObject);

		}

		if(!AIEntity.GetFloorPosRayCast(ref tpos, 1, 6.0f))
		{
			VelleZo.DrawSphereP(tpos, 0.1f, Color.red, DebugLineType.Locomotion, 50);
			Debug.LogError(Utils.fullname(m_Owner) + " failed to find the floor when goto target " + Utils.fullname(m_Target), m_Owner.gameObject);

		}




		Vector3 offsetDir = pos - tpos;
		offsetDir.Normalize();

		NavMeshHit hit;

		// A hit means the navmesh edge lies between the target and the offset point. The
		// destination is then pulled back 0.5 toward the target from the hit, and lowered by 0.5.
		// For example, with the offset point 2 units away and a hit at 1.2, the destination sits
		// 0.7 from the target.
		if (NavMesh.Raycast(tpos, pos, out hit, 16777215))
		{
			Vector3 offsetDest = hit.position - (offsetDir * 0.5f);
			pos = offsetDest - (Vector3.up * 0.5f);
			// This ends any running blend, so the offset stays at its partly blended value.
			m_BlendTime = 1.0f;
		}
		return pos;
	}

	public override string ExtraDebugInfo()
	{
		if (m_Target == null || m_Target.transform == null)
		{
			return " Target null";
		}
		Vector3 target = m_Target.transform.TransformPoint(m_Offset);

		float distFromTarget = (target - m_Owner.position).magnitude;
		Vector3 DistToNav = m_Owner.position - (m_Dest);
		float DistToNavMeshDest = DistToNav.magnitude;
		return "Stack::GoToTransform dist " + distFromTarget + "  range " + m_DestRange + " dist to Nav" + DistToNavMeshDest + " remainDist " + m_NavMeshAgent.RemainingDistance() + "stopped for follow face " + m_ForcedStopOnTargetFacing;
	}
	/// <summary>
	/// Returns true to stay on the stack and false to finish.
	/// </summary>
	public override bool Update()
	{
		// Once set, SetDestFromNetwork applies destinations at once instead of deferring them.
		m_RanAGameTurn = true;
		if (!NetworkServer.active && m_SpawnedFromNetwork)
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				VelleZo.DrawLine(m_Owner.position, m_Dest, Color.red, DebugLineType.StateGotoTransform);
				VelleZo.DrawLine(m_Owner.position, m_Dest, Color.green, DebugLineType.Locomotion);
			}



			// Run/walk hysteresis. With a threshold of 10, a remaining distance of 12 runs, 4
			// walks, and 7 keeps the current move type.
			if (m_RunifDIstanceGreaterThan > 0)
			{
				float dist = m_NavMeshAgent.RemainingDistance();

				if (dist > m_RunifDIstanceGreaterThan)
				{ m_AIEntity.SetMoveType(MoveType.RUN); }
				else if (dist < m_RunifDIstanceGreaterThan * 0.5f)
				{
					m_AIEntity.SetMoveType(MoveType.WALK);
				}
			}

			return true;
		}

		// Nothing is updated while a child state runs.
		if (HasChildren())
		{
			return true;
		}
		ChangeOffset();
		if (DebugOptions.ms_DebugNavEnabled)
		{
			VelleZo.DrawLine(m_Owner.position, m_Dest, Color.green, DebugLineType.Locomotion);
		}

		if (m_Target == null)
		{
			return false;
		}

		if (DebugOptions.ms_DebugEnabled)
		{
			VelleZo.DrawLine(m_Owner.position, m_Dest, Color.red, DebugLineType.StateGotoTransform);

		}




		Vector3 target = m_Target.transform.TransformPoint(m_Offset);
		Vector3 DistToTarget = target - m_Owner.position;
		// Only the horizontal distance counts toward arrival.
		DistToTarget.y = 0;

		float distFromTarget = DistToTarget.magnitude;
		Vector3 DistToNav = m_Owner.position - (m_Dest);
		float DistToNavMeshDest = DistToNav.magnitude;
		// m_TargetWasAt is the target position at the last SetDestination, so this is how far the
		// target has moved since then.
		Vector3 distToLastNavMeshDest = (m_TargetWasAt - m_Target.transform.position);
		float distToLastNavMeshDestMag = distToLastNavMeshDest.magnitude;
		float remainingDist = m_NavMeshAgent.RemainingDistance();
		float timeSinceNavOver;
		// If the agent has finished but the owner is still out of range of the target, it re-plans
		// at most once per second instead of exiting.
		if ((m_NavMeshAgent.GetNavStatus() == NavStatus.NAV_COMPLETE) || (m_NavMeshAgent.GetNavStatus() == NavStatus.SUCCESS) || (m_NavMeshAgent.GetNavStatus() == NavStatus.STOPPING))
		{
			if (remainingDist < m_NavMeshAgent.GetStoppingDistance() + m_DestRange)
			{
				if (distFromTarget < m_NavMeshAgent.GetStoppingDistance() + m_DestRange)
				{
					Log(" exit Goto Transfom because in range");
					return false;
				}
				timeSinceNavOver = Time.timeSinceLevelLoad - m_TimelastRenav;
				if (timeSinceNavOver < 1.0f)
				{
					Log(" we used to exit here, instead issue renav suspicious frequency " + timeSinceNavOver);
					return true;
				}
				else
				{
					m_TimelastRenav = Time.timeSinceLevelLoad;
					SetDestination(false);
				}
			}
		}

		// The tolerance grows with the path length. With 10 remaining and a renav error of 3, it
		// is 3 + 3 = 6, clamped to the range 0–40.
		float m_RenavErrorForDist = Mathf.Clamp(remainingDist * 0.3f + m_RenavError, 0, 40.0f);
		if (m_RenavErrorForDist < 1.1f)
		{
			remainingDist = 0;
		}
		if (m_RunifDIstanceGreaterThan > 0)
		{
			if (remainingDist > m_RunifDIstanceGreaterThan)
			{ m_AIEntity.SetMoveType(MoveType.RUN); }
			else if (remainingDist < m_RunifDIstanceGreaterThan * 0.5f)
			{
				m_AIEntity.SetMoveType(MoveType.WALK);
			}
		}

		// A finished navigation that is still farther than the range re-plans at once.
		if ((m_NavMeshAgent.GetNavStatus() == NavStatus.NAV_COMPLETE) && (remainingDist > m_DestRange))
		{
			SetDestination(false);
			return true;
		}

		// With the numbers above, the target must have moved more than 6 + 3 = 9 units.
		// Alternatively, the owner must be within 0.1 of m_Dest. Re-planning also waits for
		// m_RenavTime since the entity's last nav, no queued nav, and the target being off any
		// off-mesh link.
		if (distToLastNavMeshDestMag > m_RenavErrorForDist + remainingDist * 0.3f || DistToNavMeshDest < 0.1f)
		{
			if (Time.timeSinceLevelLoad - m_AIEntity.m_TimeLastNav > m_RenavTime)
			{
				if (!m_NavMeshAgent.NavQueued())
				{
					if ((m_NavMeshAgent.GetNavStatus() == NavStatus.SUCCESS) || (m_NavMeshAgent.GetNavStatus() == NavStatus.NAV_COMPLETE))
					{


						if (m_TargetAIE == null || !m_TargetAIE.m_Locomotion.isUsingOffNavMeshLink())
						{

							if (DebugOptions.ms_DebugNavEnabled)
							{
								Log("Goto Transform renav distTargetMoved" + distToLastNavMeshDestMag + " > m_RenavErrorForDist " + m_RenavErrorForDist + " distToLastNav " + DistToNavMeshDest);
							}

							SetDestination(false);

						}
					}
				}
			}
		}

		return true;
	}


	/// <summary>
	/// Waits frame by frame until Update has run once, so the network destination isn't applied
	/// before the state's first turn.
	/// </summary>
	IEnumerator DelayedSetDest(Vector3 _dest)
	{
		while (m_RanAGameTurn == false)
		{
			yield return new WaitForEndOfFrame();
		}
		m_Dest = _dest;
		m_NavMeshAgent.SetDestination(m_Dest, true, false, this);
	}
	/// <summary>
	/// Entry point for client states to take the server's destination.
	/// </summary>
	public void SetDestFromNetwork(Vector3 _dest)
	{
		if (m_RanAGameTurn == false)
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				Log(" delayed set dest " + _dest);
			}
			m_DelayedCoRoutine = m_AIEntity.StartCoroutine(DelayedSetDest(_dest));
		}
		else
		{
			m_Dest = _dest;
			m_NavMeshAgent.SetDestination(m_Dest, true, false, this);
		}
	}

	/// <summary>
	/// Does nothing on network-spawned clients, which get their destinations only from the server.
	/// </summary>
	void SetDestination(bool _executeIfNotServer)
	{
		if (!NetworkServer.active && m_SpawnedFromNetwork)
		{
			return;
		}
		m_ForcedStopOnTargetFacing = false;
		// The raw target position is stored, not the offset point, because Update compares it with
		// the raw position.
		m_TargetWasAt = m_Target.transform.position;
		m_Dest = CheckOffsetCollision();

		// Logs when the destination lies within 1 unit of the world origin.
		if (m_Dest.magnitude < 1.0f)
		{
			Debug.LogError("goto origin");
		}
		m_NavMeshAgent.SetDestination(m_Dest, true, false, this);

		if (NetworkServer.active && m_Networked)
		{


			m_AIEntity.CallRpcIDUpdateGotoTransform(m_NID, m_Dest, m_Owner.position, m_Owner.eulerAngles.y);
		}
	}

	/// <summary>
	/// MoveType.NONE leaves the entity's current move type unchanged.
	/// </summary>
	void SetMoveType()
	{
		if (m_MoveType != MoveType.NONE)
		{
			m_AIEntity.SetMoveType(m_MoveType);
		}
	}

	INavAgent m_NavMeshAgent;
	Vector3 m_Dest;
	Vector3 m_TargetWasAt;
	public Transform m_Target;
	public AIEntity m_TargetAIE;
	float m_DestRange;
	MoveType m_MoveType;
	public Vector3 m_Offset;
	Vector3 m_OffsetWas;
	Vector3 m_NextOffset;
	float m_BlendTime = 0;
	float m_AlternativeOffset;
	float m_RenavError = 3;
	static int ms_Layers = 0;
	bool m_PauseWhenTargetTurns;
	/// <summary>
	/// Starts at -100 so that the first CheckOffsetCollision is never throttled.
	/// </summary>
	float m_TimeLastOffsetCheck = -100;
	public bool m_TargetOnFloor;
	public bool m_ForcedStopOnTargetFacing;
	public float m_RunifDIstanceGreaterThan;
	float m_TimelastRenav;
	/// <summary>
	/// Seconds that must pass since the entity's last nav before a target-moved re-plan.
	/// </summary>
	public float m_RenavTime = 3;
	bool m_RanAGameTurn;
	Coroutine m_DelayedCoRoutine;
	
	
}
