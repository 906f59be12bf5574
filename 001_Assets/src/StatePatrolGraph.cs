/*
 * Drives an AI entity's patrol along a graph of GraphNode waypoints as a State that owns child
 * states: each leg is a GoToPoint child to a random point in the current node, and OnChildComplete
 * decides the next leg, investigation, guard post or chat when a child finishes. The next node
 * comes either from GraphNode.NextNode in PickNewGraphNode or from a deferred NavListManager
 * search whose callback only stores its result, which Update or OnResume later applies. m_Prev,
 * m_Goto and m_Next form a sliding window over the route, while m_LastGoto and m_InvestigateGoto
 * record which child is which. On a server the state is announced to clients by RPC, and on a pure
 * client most methods return early, so only the server or offline play moves the entity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Implements ILoadSaveState through CreateSave; the nested SaveStatePatrolGraph rebuilds an
/// instance through the normal constructor.
/// </summary>
public class StatePatrolGraph : State, ILoadSaveState
{
	/// <summary>
	/// _dest is the first node to walk to and _prev the node treated as just left, which later goes
	/// to NextNode as the previous node.
	/// </summary>
	public StatePatrolGraph(Transform _owner, GraphNode _dest, GraphNode _prev = null, bool _canInvestigate = true, bool _civ = false, bool _StartInWaitState = false) : base(_owner, false, 0f)
	{
		// Only the server announces the new state, sending node IDs with 0 for a null node, and
		// marks it networked so RecreateState can resend it. The wait flag is sent as false here
		// even when _StartInWaitState is set.
		if (NetworkServer.active && this.m_AIEntity != null)
		{
			this.m_AIEntity.CallRpcIDStatePatrolGraph(this.m_NID, (_dest != null) ? _dest.m_UID.GetID() : 0U, (_prev != null) ? _prev.m_UID.GetID() : 0U, _canInvestigate, _civ, false);
			this.m_Networked = true;
		}
		this.m_Owner = _owner;
		this.m_CanInvestigate = _canInvestigate;
		this.m_Goto = _dest;
		this.m_Prev = _prev;
		this.m_Civilian = _civ;
		// Outside pure-client mode, if the owner already stands inside the destination's radius,
		// e.g. 2 units from a node of radius 3, the node counts as reached and PickNewGraphNode
		// advances straight to the next one.
		if (this.m_Goto != null && !(NetworkClient.active && !NetworkServer.active) && (this.m_Goto.transform.position - this.m_Owner.position).magnitude < this.m_Goto.m_Radius)
		{
			this.PickNewGraphNode();
		}
		// Another StatePatrolGraph already on the entity's stack is only reported: the stack is
		// dumped, an error logged, and construction continues.
		if (this.m_AIEntity.m_Stack.Find(typeof(StatePatrolGraph), false) != null)
		{
			this.m_AIEntity.m_Stack.DumpState();
			UnityEngine.Debug.LogError(this.m_Owner.name + " spg added twice");
		}
		// Setting the flag makes Update's follower-wait branch run from the next tick, and the
		// patrol-wait animation value is set at once.
		if (_StartInWaitState)
		{
			this.m_WaitForFollowers = true;
			this.m_AIEntity.SetAnimValue(AIEntity.m_APPatrolWait, true, false);
		}
		// A pure client stops here; everything below chooses movement.
		if (NetworkClient.active && !NetworkServer.active)
		{
			return;
		}
		// With no destination the entity either resumes the route stored in m_FakeCiv or starts a
		// deferred search for a nearby node.
		if (this.m_Goto == null)
		{
			if (this.m_AIEntity.m_FakeCiv != null)
			{
				this.m_AIEntity.SetWalk();
				// These are the same four values DoPop writes back to m_FakeCiv, so the patrol
				// continues the leg it had.
				this.m_Prev = this.m_AIEntity.m_FakeCiv.m_Prev;
				this.m_Goto = this.m_AIEntity.m_FakeCiv.m_Next;
				this.m_LastPos = this.m_AIEntity.m_FakeCiv.m_PrevPos;
				this.m_NextPos = this.m_AIEntity.m_FakeCiv.m_NextPos;
				this.m_Next = null;
				// On a server with a positive m_FloatSpawnDelay the first goto is left to Update,
				// which counts the delay down and then adds the same walk to m_FakeCiv.m_NextPos.
				if (!NetworkServer.active || this.m_AIEntity.m_FloatSpawnDelay <= 0f)
				{
					Vector3 nextPos = this.m_AIEntity.m_FakeCiv.m_NextPos;
					// A destination within 0.1 of the world origin is logged as an error but the
					// goto is still created; the same check precedes most GoToPoint creations in
					// this class.
					if (nextPos.magnitude < 0.1f)
					{
						this.Log(" Nav to 0  dest (from fakeciv nextpos) " + nextPos);
						VelleZo.LogErrorSQL(this.GetName() + " Nav to 0  dest (from fakeciv nextpos) " + nextPos + " " + this.m_AIEntity, null);
					}
					this.m_LastGoto = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, nextPos, 1f, MoveType.WALK, false, true);
					this.AddChild(this.m_LastGoto, true);
				}
				this.SetTaskImportance(0.1f);
			}
			else
			{
				// The radius is raised to 250 for this one search and restored after, so
				// GetPatrolableGraphNodes widens in steps of 50, 100, 150, 200 and 250 instead of
				// the single step at the default 50.
				float searchRadius = this.m_SearchRadius;
				this.m_SearchRadius = 250f;
				this.FindDefferedNearbyGraphNodeToUse();
				this.m_SearchRadius = searchRadius;
			}
		}
	}

	public SaveStatesBase CreateSave()
	{
		return new StatePatrolGraph.SaveStatePatrolGraph(this);
	}

	/// <summary>
	/// The follower offset set is created on the first follower; Update only checks follower
	/// distance once m_Follow exists.
	/// </summary>
	public void AddFollower(AIEntity _ent, Vector3 _offset)
	{
		if (this.m_Follow == null)
		{
			this.m_Follow = new FollowOffsets(this.m_Owner, true);
		}
		this.m_Follow.AddOffset(_offset, _ent);
	}

	/// <summary>
	/// Returns false when no follower was ever added, otherwise what FollowOffsets.RemoveFollower
	/// reports.
	/// </summary>
	public bool RemoveFollower(AIEntity _ent)
	{
		return this.m_Follow != null && this.m_Follow.RemoveFollower(_ent);
	}

	/// <summary>
	/// Resends the creation RPC, now with the current nodes and wait flag, only if a server
	/// announced this state when it was built.
	/// </summary>
	public override void RecreateState()
	{
		if (NetworkServer.active && this.m_Networked)
		{
			this.m_AIEntity.CallRpcIDStatePatrolGraph(this.m_NID, (this.m_Goto != null) ? this.m_Goto.m_UID.GetID() : 0U, (this.m_Prev != null) ? this.m_Prev.m_UID.GetID() : 0U, this.m_CanInvestigate, this.m_Civilian, this.m_WaitForFollowers);
			this.m_Networked = true;
		}
	}

	/// <summary>
	/// Starts an asynchronous nearest-node search: NavListManager later calls
	/// CallBackBestGraphNodeFound with the best UID as scored by EvalGraphNodes. m_DeferNavItem
	/// stays non-null while the search is pending, which IsInvestigating and Update read. Nothing
	/// is queued when no candidate passes the filter.
	/// </summary>
	private void FindDefferedNearbyGraphNodeToUse()
	{
		List<UID> patrolableGraphNodes = this.GetPatrolableGraphNodes();
		if (patrolableGraphNodes.Count > 0)
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log(" AddDefferredNav uid count " + patrolableGraphNodes.Count);
			}
			this.m_DeferNavItem = NavListManager.Get().AddDefferredNavUID(this.m_Owner.transform.position, patrolableGraphNodes, new EvalUIDWithPath(this.EvalGraphNodes), new BestFound(this.CallBackBestGraphNodeFound), Color.red, false);
		}
	}

	/// <summary>
	/// Widens the search ring by 50 until some node passes DelegateFilterGraphNodes or the radius
	/// exceeds m_SearchRadius. With the default 50 the loop runs once at 50; with 120 it tries 50
	/// and 100 and stops before 150. An empty result is logged and still returned.
	/// </summary>
	private List<UID> GetPatrolableGraphNodes()
	{
		List<UID> list = null;
		float searchRadius;
		for (searchRadius = Mathf.Min(50f, this.m_SearchRadius); (list == null || list.Count == 0) && searchRadius <= this.m_SearchRadius; searchRadius += 50f)
		{
			list = AIWorld.Get().FindGroup(GroupID.GraphNodes, this.m_Owner.position, searchRadius, new AIWorld.CheckValid(this.DelegateFilterGraphNodes), false);
		}
		if (list == null || list.Count == 0)
		{
			base.LogError(" there are no graph nodes to consider " + this.GetName());
		}
		return list;
	}

	/// <summary>
	/// A node is patrolable only if it exists and its secure ID check accepts the entity's
	/// m_PatrolAreaIDs.
	/// </summary>
	private bool IsPatrolableGraphNode(GraphNode gn)
	{
		return gn != null && gn.SecureIDIsValid(this.m_AIEntity.m_PatrolAreaIDs);
	}

	/// <summary>
	/// A pending graph-node search counts as investigating too, alongside queued investigations,
	/// investigate runs and pending investigation-point searches.
	/// </summary>
	public bool IsInvestigating()
	{
		return this.m_InvestigateQueued || this.m_InvestigateGoto != null || this.m_DeferInvestigateItem != null || this.m_DeferNavItem != null;
	}

	/// <summary>
	/// Forces an investigation of _pos. Any stored deferred node result is dropped so it cannot
	/// redirect the entity when Update next runs.
	/// </summary>
	public void Investigate(Vector3 _pos, GraphNode _SpawnNode = null)
	{
		this.m_AIEntity.SetDefaultStateOfWeapon();
		if (DebugOptions.ms_DebugEnabled)
		{
			this.Log(this.m_Owner.name + "force investigate pos " + _pos);
			Debug.Log(this.m_Owner.name + "force investigate pos " + _pos, this.m_Owner.gameObject);
		}
		this.m_InvestigatePos = _pos;
		this.m_GotoStoredFromDefferredSearch = null;
		this.m_HasStoredGraphNodeResult = false;
		// If a target investigation or a patrol walk is running it is stopped and the
		// investigation queued; OnChildComplete sees m_InvestigateQueued when that child ends and
		// then runs to m_InvestigatePos with the queued move type.
		if (this.m_InvestigateTarget != null)
		{
			this.m_InvestigateTarget.ForceStop(false);
			this.m_InvestigateQueued = true;
			this.m_InvestigateQueuedMoveType = MoveType.RUN;
			return;
		}
		if (this.m_LastGoto != null)
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log(" peep " + this.m_Owner.name + " sent to investigate (Queued)- force stop the last goto");
			}
			this.m_LastGoto.ForceStop(false);
			this.m_InvestigateQueued = true;
			this.m_InvestigateQueuedMoveType = MoveType.RUN;
			return;
		}
		if (DebugOptions.ms_DebugEnabled)
		{
			this.Log(" peep " + this.m_Owner.name + " sent to investigate (Immediate)");
		}
		// A non-zero counter means an investigation-point search is still pending; this is only
		// logged.
		if (this.m_FindInvestigateNode != 0)
		{
			VelleZo.LogError(this.m_Owner.name + " Start Investigate while callback is active? ");
		}
		this.m_InvestigateQueued = false;
		if (_pos.magnitude < 0.1f)
		{
			this.Log(" Nav to 0  dest (from Investigate ) " + _pos);
			VelleZo.LogErrorSQL(this.GetName() + " Nav to 0  dest (from Investigate ) " + _pos + " " + this.m_AIEntity, null);
		}
		// Immediate case: run straight to the point with a stopping value of 0f and raise task
		// importance to ActionPriority.Investigating, above the 0.1 used while patrolling.
		this.m_InvestigateGoto = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, _pos, 0f, MoveType.RUN, false, true);
		this.AddChild(this.m_InvestigateGoto, true);
		this.SetTaskImportance(ActionPriority.Investigating);
	}

	/// <summary>
	/// Returns true for the investigate messages (the area case only while not guarding), squad
	/// searches and ACTION_MECH_STOP_AND_SHOOT; follower messages are acted on but still return
	/// false.
	/// </summary>
	public override bool HandleMessage(Message _msg)
	{
		switch (_msg.m_Type)
		{
		case EventMessageType.ACTION_FOLLOWER_STOPPED_FOLLOWING:
		{
			AIEntity component = _msg.m_Cause.GetComponent<AIEntity>();
			if (component != null)
			{
				this.RemoveFollower(component);
			}
			break;
		}
		case EventMessageType.ACTION_NEED_TO_INVESTIGATE_AREA:
			// An area search is skipped while guarding; otherwise the patrol walk is stopped and a
			// search child built by CreateSearch from the message position and 13f is added.
			if (this.m_StateGuard == null)
			{
				if (this.m_LastGoto != null)
				{
					this.m_LastGoto.ForceStop(false);
				}
				this.AddChild(this.m_AIEntity.CreateSearch(_msg.m_Pos, 13f), true);
				return true;
			}
			break;
		case EventMessageType.ACTION_NEED_TO_INVESTIGATE:
		case EventMessageType.ACTION_NEED_TO_INVESTIGATE_NOISE:
		case EventMessageType.ACTION_NEED_TO_INVESTIGATE_BODY:
			// Point, noise and body investigations end any follower wait, stop the walk and add
			// StateInvestigateSuspect, which Update and OnChildComplete let run without starting
			// new patrol legs.
			this.EndWaitForFollowers();
			if (this.m_LastGoto != null)
			{
				this.m_LastGoto.ForceStop(false);
			}
			{
				AIEntity component2 = _msg.m_Cause.GetComponent<AIEntity>();
				this.m_InvestigateSuspect = new StateInvestigateSuspect(this.m_Owner, _msg.m_Pos, _msg.m_Type == EventMessageType.ACTION_NEED_TO_INVESTIGATE_BODY, _msg.m_Type == EventMessageType.ACTION_NEED_TO_INVESTIGATE_NOISE);
				if (DebugOptions.ms_DebugEnabled)
				{
					this.Log(string.Concat(new object[]
					{
						" prior to StateInvestigateSuspect we had next node ",
						this.m_Next,
						" prev ",
						this.m_Prev
					}));
				}
				this.AddChild(this.m_InvestigateSuspect, true);
				return true;
			}
		// Consumed with no action.
		case EventMessageType.ACTION_MECH_STOP_AND_SHOOT:
			return true;
		case EventMessageType.ACTION_BEEN_INVESTIGATED:
			break;
		default:
		{
			switch (_msg.m_Type)
			{
			case EventMessageType.FOLLOWER_BUSY:
				// A busy follower pauses the leader for up to 10 seconds facing that follower (see
				// Update); a second busy message during a pause does not reset the timer.
				if (this.m_PauseFor == null)
				{
					if (this.m_LastGoto != null)
					{
						this.m_LastGoto.ForceStop(false);
					}
					this.m_PauseFor = _msg.m_Source;
					this.m_PauseForTimer = 10f;
				}
				break;
			case EventMessageType.FOLOOWER_FINISHED:
				// The follower finishing early ends the pause and patrol resumes from the current
				// node.
				if (this.m_PauseFor != null)
				{
					this.m_PauseFor = null;
					if (this.m_Goto != null)
					{
						this.PickNewGraphNode();
					}
				}
				break;
			case EventMessageType.SQUAD_MEMBER_STARTS_SEARCH:
				// The search goes onto the entity's own state stack through PushState rather than
				// becoming a child of this state.
				this.m_AIEntity.PushState(new StateSearch(this.m_AIEntity, 100f));
				return true;
			}
			break;
		}
		}
		return false;
	}

	public override void OnReplaced(State _state)
	{
		// Clears the follower wait so a later resume does not stay in wait mode; the wait
		// animation is reset only for humans.
		if (this.m_WaitForFollowers)
		{
			this.m_WaitForFollowers = false;
		}
		if (this.m_AIEntity.IsHuman())
		{
			this.m_AIEntity.SetAnimValue(AIEntity.m_APPatrolWait, false, true);
		}
		if (DebugOptions.ms_DebugEnabled)
		{
			this.Log("On Patrol replaced by " + _state);
		}
	}

	public override void OnPush()
	{
		this.m_AIEntity.SetDefaultStateOfWeapon();
		// Both a pure client and a server return here, so only offline play reaches the walk
		// below, and only when no investigation is running or queued.
		if (NetworkClient.active && !NetworkServer.active)
		{
			return;
		}
		if (NetworkServer.active)
		{
			return;
		}
		if (this.m_InvestigateGoto == null && !this.m_InvestigateQueued && this.m_InvestigateTarget == null && this.m_Goto != null)
		{
			Vector3 randomPos = this.m_Goto.GetRandomPos();
			this.m_LastPos = this.m_NextPos;
			this.m_NextPos = randomPos;
			if (randomPos.magnitude < 0.1f)
			{
				this.Log(" Nav to 0  dest (from OnPush ) " + randomPos);
				VelleZo.LogErrorSQL(this.GetName() + " Nav to 0  dest (from OnPush ) " + randomPos + " " + this.m_AIEntity, null);
			}
			this.m_LastGoto = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, randomPos, 1f, MoveType.WALK, false, true);
			this.AddChild(this.m_LastGoto, true);
		}
	}

	protected override void DoPop()
	{
		// Writes the current route back to m_FakeCiv so a patrol built from it, as in the
		// constructor, picks up the same leg.
		if (this.m_AIEntity.m_FakeCiv != null)
		{
			this.m_AIEntity.m_FakeCiv.UpdateValues(this.m_Goto, this.m_Prev, this.m_NextPos, this.m_LastPos);
		}
	}

	/// <summary>
	/// Scores a candidate investigation point. Within 250 units the score is desire divided by
	/// distance, times 10 when the point lies in the owner's tile-map area: desire 2 at distance 20
	/// scores 2*10/20 = 1 in the same area and 0.1 in another. At 250 or more it is the negative
	/// distance, e.g. -300 for 300, so far points rank below near points with positive desire.
	/// </summary>
	public float EvalUIDWithPath(InvestigationPoint _ip, List<GraphNode> _path, float _dist)
	{
		float num = -9.99999E+06f;
		if (_dist < 250f)
		{
			int num2 = TileMap.Get().Get(this.m_Owner.position);
			num = _ip.UpdateAndGetInvestigateDesire();
			if (TileMap.Get().CompareID(num2, TileMap.Get().Get(_ip.transform.position)))
			{
				num *= 10f;
			}
			num /= _dist;
		}
		else
		{
			num = -_dist;
		}
		if (DebugOptions.ms_DebugEnabled)
		{
			this.Log(string.Concat(new object[]
			{
				"Evaluate InvestigationPoint , Consider ",
				_ip,
				" path len ",
				_path.Count,
				" dist ",
				_dist
			}));
		}
		return num;
	}

	/// <summary>
	/// Called once by the deferred investigation-point search. The counter is decremented first so
	/// every early return below still balances the increment made in OnChildComplete.
	/// </summary>
	public void CallBackBestInvestigateNodeFound(InvestigationPoint _ip)
	{
		if (DebugOptions.ms_DebugEnabled)
		{
			this.Log("best InvestigationPoint ,  " + _ip);
		}
		this.m_FindInvestigateNode--;
		this.m_DeferInvestigateItem = null;
		// While paused for a follower the result is dropped; the pause timeout then calls
		// PickNewGraphNode instead.
		if (this.m_PauseFor != null)
		{
			return;
		}
		if (this.m_InvestigateGoto != null)
		{
			Debug.LogError(this.m_Owner.name + " CallBackBestInvestigateNodeFound allready doing an investigate ");
			return;
		}
		if (this.m_FindInvestigateNode != 0)
		{
			Debug.LogError(this.m_Owner.name + " CallBackBestInvestigateNodeFound called incorrect number of times " + this.m_FindInvestigateNode);
			return;
		}
		// No point found: patrol continues to the next graph node.
		if (_ip == null)
		{
			this.PickNewGraphNode();
			this.m_InvestigateQueued = false;
			return;
		}
		// A patrol walk still running is stopped and the target kept in m_InvestigateUID;
		// OnChildComplete starts StateInvestigateTarget when that walk reports completion.
		if (this.m_LastGoto != null)
		{
			this.m_LastGoto.ForceStop(false);
			this.m_InvestigateQueued = true;
			this.m_InvestigateUID = _ip.GetComponent<UID>();
			return;
		}
		this.EndWaitForFollowers();
		this.m_InvestigateQueued = false;
		this.m_InvestigateTarget = new StateInvestigateTarget(this.m_Owner, _ip.GetComponent<UID>());
		if (this.HasChildren())
		{
			base.LogError(" about to add investigae when we allready have a child state " + base.GetChildName(0));
		}
		this.AddChild(this.m_InvestigateTarget, true);
	}

	/// <summary>
	/// Scores a graph node for the deferred node search. Civilians without patrol area IDs reject
	/// secure nodes, and entities with IDs reject nodes failing the secure ID check, both with -1.
	/// Otherwise nearer is better: distance 40 scores 210 and 250 or more scores 0, so rejected
	/// nodes rank below every accepted one.
	/// </summary>
	public float EvalGraphNodes(UID _uid, NavMeshPath _path, float _dist)
	{
		GraphNode component = _uid.GetComponent<GraphNode>();
		if (this.m_Civilian && component.m_IsSecure && this.m_AIEntity.m_PatrolAreaIDs == null)
		{
			return -1f;
		}
		if (this.m_AIEntity.m_PatrolAreaIDs != null && !component.SecureIDIsValid(this.m_AIEntity.m_PatrolAreaIDs))
		{
			return -1f;
		}
		float num = 0f;
		if (_dist < 250f)
		{
			num = 250f - _dist;
		}
		return num;
	}

	/// <summary>
	/// Only stores the result; acting on it waits for HandleStoredCallBackBestGraphNodeFound from
	/// Update or OnResume. The flag records that a result arrived even when _uid is null, so a
	/// failed search still leads to PickNewGraphNode.
	/// </summary>
	public void CallBackBestGraphNodeFound(UID _uid)
	{
		if (_uid == null)
		{
			base.LogError(" failed to find a graph node to visit " + this.GetName());
		}
		this.m_GotoStoredFromDefferredSearch = _uid;
		this.m_HasStoredGraphNodeResult = true;
		this.m_DeferNavItem = null;
	}

	/// <summary>
	/// Applies the stored search result. While paused for a follower it returns without clearing
	/// anything, so the result is applied once the pause ends.
	/// </summary>
	private void HandleStoredCallBackBestGraphNodeFound()
	{
		if (this.m_PauseFor != null)
		{
			return;
		}
		this.m_HasStoredGraphNodeResult = false;
		if ((this.m_AIEntity.m_AIAbilities & AIAbilities.RestrictedAnims) == 0)
		{
			this.m_AIEntity.SetAnimValue(AIEntity.m_APPatrolWait, false, true);
		}
		if (this.m_GotoStoredFromDefferredSearch == null)
		{
			this.PickNewGraphNode();
			return;
		}
		// An investigation run has priority and the found node is dropped.
		if (this.m_InvestigateGoto != null)
		{
			this.m_GotoStoredFromDefferredSearch = null;
			return;
		}
		// With a walk in progress the node becomes m_Next, and OnChildComplete switches to it once
		// the stopped walk completes.
		if (this.m_LastGoto != null)
		{
			this.m_LastGoto.ForceStop(false);
			this.m_Next = this.m_GotoStoredFromDefferredSearch.GetComponent<GraphNode>();
		}
		else
		{
			this.m_AIEntity.SetWalk();
			this.m_Prev = this.m_Goto;
			this.m_Goto = this.m_GotoStoredFromDefferredSearch.GetComponent<GraphNode>();
			this.m_Next = null;
			Vector3 randomPos = this.m_Goto.GetRandomPos();
			this.m_LastPos = this.m_NextPos;
			this.m_NextPos = randomPos;
			if (randomPos.magnitude < 0.1f)
			{
				this.Log(" Nav to 0  dest (from HandleStoredCallBackBestGraphNodeFound ) " + randomPos);
				VelleZo.LogErrorSQL(this.GetName() + " Nav to 0  dest (from HandleStoredCallBackBestGraphNodeFound) " + randomPos + " " + this.m_AIEntity, null);
			}
			this.m_LastGoto = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, randomPos, 1f, MoveType.WALK, false, true);
			this.AddChild(this.m_LastGoto, true);
			this.SetTaskImportance(0.1f);
		}
		this.m_GotoStoredFromDefferredSearch = null;
	}

	/// <summary>
	/// Filter for FindGroup: patrolable nodes pass, but a node linked to a door passes only if this
	/// entity can open that door. A door link without a Door component is logged and the node still
	/// passes.
	/// </summary>
	public bool DelegateFilterGraphNodes(UID _uid)
	{
		GraphNode component = _uid.GetComponent<GraphNode>();
		if (!this.IsPatrolableGraphNode(component))
		{
			return false;
		}
		if (component.m_Door != null)
		{
			Door component2 = component.m_Door.GetComponent<Door>();
			if (component2)
			{
				return component2.EntityCanOpenDoor(this.m_AIEntity);
			}
			Debug.LogError(string.Concat(new object[]
			{
				component,
				" links to a door that isnt a door ",
				component2
			}));
		}
		return true;
	}

	/// <summary>
	/// Replaces the current walk with a guard child; a positive override time is set on the guard
	/// as a fake timer after it is added. The follower wait is cleared because Update returns early
	/// while m_StateGuard is set.
	/// </summary>
	public void PushGuard(GuardNode gn, float m_OverrideTime = 0f)
	{
		if (this.m_LastGoto != null)
		{
			this.m_LastGoto.ForceStop(false);
		}
		this.m_StateGuard = new StateGuard(this.m_Owner, gn, 0, 0f, false);
		this.AddChild(this.m_StateGuard, true);
		if (m_OverrideTime > 0f)
		{
			this.m_StateGuard.m_TimerFromFake = m_OverrideTime;
			this.m_StateGuard.m_UseFakeTimer = true;
		}
		this.m_AIEntity.SetAnimValue(AIEntity.m_APPatrolWait, false, true);
		this.m_WaitForFollowers = false;
		this.m_WaitForFollowersTimer = 0f;
	}

	/// <summary>
	/// Advances one node. A path left over from NextNode is consumed first: index 0 is the node
	/// just reached and is removed, so [A, B, C] yields B and leaves [B, C]; a path emptied by the
	/// removal becomes null and NextNode is asked instead.
	/// </summary>
	private void PickNewGraphNode()
	{
		GraphNode graphNode = null;
		if (this.m_NavPath != null)
		{
			this.m_NavPath.RemoveAt(0);
			if (this.m_NavPath.Count == 0)
			{
				this.m_NavPath = null;
			}
			else
			{
				graphNode = this.m_NavPath[0];
			}
		}
		if (graphNode == null)
		{
			// With no current node nothing can be chosen, and control falls through to the final
			// error log.
			if (this.m_Goto == null)
			{
				if (DebugOptions.ms_DebugEnabled)
				{
					this.Log(" null Goto Node for " + this.m_Owner.name + "Last goto " + this.m_LastGoto);
				}
				Debug.LogError(" null Goto Node for " + this.m_Owner.name, this.m_Owner.gameObject);
			}
			else if (this.m_Civilian)
			{
				// Civilians use the CivilianWander graph and others PatrolPoints; m_NavPath is
				// passed by ref so NextNode can fill it for later calls.
				graphNode = this.m_Goto.NextNode(this.m_Prev, GraphTypes.CivilianWander, false, this.m_AIEntity.m_PatrolAreaIDs, ref this.m_NavPath, this.m_AIEntity);
			}
			else
			{
				graphNode = this.m_Goto.NextNode(this.m_Prev, GraphTypes.PatrolPoints, false, this.m_AIEntity.m_PatrolAreaIDs, ref this.m_NavPath, this.m_AIEntity);
			}
		}
		if (graphNode != null)
		{
			this.m_AIEntity.SetWalk();
			this.m_Prev = this.m_Goto;
			this.m_Goto = graphNode;
			// A guard node this group wants to guard (desire above 0) becomes a guard post instead
			// of a walk target.
			GuardNode component = graphNode.GetComponent<GuardNode>();
			if (component != null && component.GetGuardDesire(this.m_AIEntity.m_Group) > 0f)
			{
				this.PushGuard(component, 0f);
			}
			else
			{
				Vector3 randomPos = this.m_Goto.GetRandomPos();
				this.m_LastPos = this.m_NextPos;
				this.m_NextPos = randomPos;
				if (DebugOptions.ms_DebugEnabled)
				{
					this.Log(string.Concat(new object[]
					{
						this.m_Owner.name,
						" goto new graph node ",
						this.m_Goto.name,
						" pos ",
						randomPos
					}));
				}
				if (randomPos.magnitude < 0.1f)
				{
					this.Log(" Nav to 0  dest (from PickNewGraphNode ) " + randomPos);
					VelleZo.LogErrorSQL(this.GetName() + " Nav to 0  dest (from PickNewGraphNode) " + randomPos + " " + this.m_AIEntity, null);
				}
				this.m_LastGoto = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, randomPos, 1f, MoveType.WALK, false, true);
				this.AddChild(this.m_LastGoto, true);
			}
			// 0.1 is the same importance validToTalkTo compares m_CurrentTaskImportance against.
			this.SetTaskImportance(0.1f);
			return;
		}
		Debug.LogError(string.Concat(new string[]
		{
			"NextNode is NULL after PickNewGraphNode: ",
			(!(this.m_Goto == null)) ? (string.Empty + this.m_Goto.name) : "m_Goto=null",
			" - ",
			(!this.m_Civilian) ? "Not Civ" : "Civ",
			" prev ",
			(!(this.m_Prev == null)) ? (string.Empty + this.m_Prev.name) : "null"
		}));
	}

	/// <summary>
	/// Runs when a state above this one finishes and always returns true. Pure clients return
	/// before touching aim, animation or movement. A stored node result is applied first, then
	/// recovery depends on which state ended.
	/// </summary>
	public override bool OnResume(State _state)
	{
		if (NetworkClient.active && !NetworkServer.active)
		{
			return true;
		}
		this.m_AIEntity.ClearAim();
		this.m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 0f, 0.25f, 0f);
		if (this.m_GotoStoredFromDefferredSearch != null || this.m_HasStoredGraphNodeResult)
		{
			this.HandleStoredCallBackBestGraphNodeFound();
		}
		this.m_AIEntity.SetDefaultStateOfWeapon();
		if (DebugOptions.ms_DebugEnabled)
		{
			this.Log("resume patrol pos " + this.m_Owner.position);
		}
		if (_state is StateArrested)
		{
			// After an arrest the walk is stopped and the arrest's exit node set as m_Next, so
			// OnChildComplete routes there.
			this.m_AIEntity.m_Locomotion.Stop(true, null, false);
			if (this.m_LastGoto != null)
			{
				this.m_LastGoto.ForceStop(false);
				this.m_Next = (_state as StateArrested).m_ExitNode;
			}
		}
		else if (_state is StateFlee || _state is StateCoverCombat)
		{
			// After flee or cover combat the entity stops; when a walk was running after a flee,
			// the flee state's m_Last replaces m_Goto. Without a node a deferred search starts,
			// otherwise a goto with MoveType.NONE heads to a random point in it.
			this.m_AIEntity.m_Locomotion.Stop(true, null, false);
			if (this.m_LastGoto != null)
			{
				this.m_LastGoto.ForceStop(false);
				if (_state is StateFlee)
				{
					this.m_Goto = (_state as StateFlee).m_Last;
				}
			}
			if (this.m_Goto == null)
			{
				this.FindDefferedNearbyGraphNodeToUse();
			}
			else
			{
				Vector3 randomPos = this.m_Goto.GetRandomPos();
				if (randomPos.magnitude < 0.1f)
				{
					this.Log(" Nav to 0  dest (resume from flee/combat ) " + randomPos);
					VelleZo.LogErrorSQL(this.GetName() + " Nav to 0  dest (resume from flee/combat) " + randomPos + " " + this.m_AIEntity, null);
				}
				this.m_LastGoto = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, randomPos, 1f, MoveType.NONE, false, true);
				this.AddChild(this.m_LastGoto, true);
			}
		}
		else if (_state is StateBasicInteraction)
		{
			// After a basic interaction a still-running walk is left alone; only a missing walk
			// leads to a new goto toward m_Goto or, without a node, a deferred search.
			if (this.m_LastGoto == null)
			{
				this.Log(" resume Patrol After BI and last goto is null");
			}
			else
			{
				return true;
			}
			if (this.m_Goto == null)
			{
				this.FindDefferedNearbyGraphNodeToUse();
				return true;
			}
			Vector3 randomPos2 = this.m_Goto.GetRandomPos();
			if (randomPos2.magnitude < 0.1f)
			{
				this.Log(" Nav to 0  dest (resume from StateBasicInteraction ) " + randomPos2);
				VelleZo.LogErrorSQL(this.GetName() + " Nav to 0  dest (resume from StateBasicInteraction " + randomPos2 + " " + this.m_AIEntity, null);
			}
			this.m_LastGoto = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, randomPos2, 1f, MoveType.NONE, false, true);
			this.AddChild(this.m_LastGoto, true);
			return true;
		}
		return true;
	}

	/// <summary>
	/// Chat partner filter: someone other than the owner, alive, conscious, not ignored, with
	/// AIEntity and Talkable, at importance 0.1 or below, not a VIP, able to talk, and more than 30
	/// seconds since their last talk.
	/// </summary>
	public bool validToTalkTo(UID u)
	{
		if (u.transform != this.m_Owner && !u.m_Dead && u.m_Concious && !u.m_IgnoreMe)
		{
			AIEntity component = u.GetComponent<AIEntity>();
			if (component != null && u.GetComponent<AIEntity>() != null && component.m_CurrentTaskImportance <= 0.1f && u.GetComponent<Talkable>() != null && Time.timeSinceLevelLoad - component.m_LastTalkTime > StatePatrolGraph.m_TimeBetweenTalk && u.GetComponent<VIP>() == null && component.CanTalk())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Tries to start a chat after a patrol leg. The 30-second cooldown and VIP check come first,
	/// then a roll against the civilian or corporate probability from AIWorld; with 0.2, about one
	/// leg in five searches for a partner. True means a StateTalk child was added and the caller
	/// skips choosing the next node.
	/// </summary>
	private bool CheckTalkToCiv()
	{
		if (Time.timeSinceLevelLoad - this.m_AIEntity.m_LastTalkTime < StatePatrolGraph.m_TimeBetweenTalk)
		{
			return false;
		}
		if (VIP.IsVIP(this.m_Owner))
		{
			return false;
		}
		float num = AIWorld.Get().m_ProbabilityOfATalkInteraction;
		if (!this.m_Civilian)
		{
			num = AIWorld.Get().m_ProbabilityOfACorpTalkInteraction;
		}
		if (UnityEngine.Random.value < num)
		{
			UID uid = AIWorld.Get().FindNearestGroup2D(GroupID.Civs, this.m_Owner.position, AIWorld.Get().m_SearchRadiusForChat, new AIWorld.CheckValid(this.validToTalkTo), false);
			if (uid != null)
			{
				this.AddChild(this.m_StateTalk = new StateTalk(this.m_Owner, uid.GetComponent<Talkable>(), true), true);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Decision point when any child finishes; pure clients ignore it. The branches below keep
	/// waiting, continue an investigation, move to m_Next, run a queued investigation, roll for an
	/// investigation-point search, or pick the next graph node, in that order.
	/// </summary>
	public override void OnChildComplete(State _state)
	{
		if (NetworkClient.active && !NetworkServer.active)
		{
			return;
		}
		if (_state == this.m_InvestigateSuspect)
		{
			this.m_InvestigateSuspect = null;
		}
		else if (_state is GoToPoint)
		{
			GoToPoint goToPoint = _state as GoToPoint;
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log(string.Concat(new object[]
				{
					" a gotoPoint has completed was it forced? ",
					goToPoint.m_ForcedExit,
					" finished goto dest ",
					goToPoint.m_Dest
				}));
			}
			// While a suspect investigation runs, finished gotos are only forgotten and no new leg
			// starts.
			if (this.m_InvestigateSuspect != null)
			{
				if (_state == this.m_LastGoto)
				{
					if (DebugOptions.ms_DebugEnabled)
					{
						this.Log("Last Goto Finished forced: " + this.m_LastGoto.m_ForcedExit);
					}
					this.m_LastGoto = null;
				}
				if (this.m_InvestigateGoto == _state)
				{
					this.m_InvestigateGoto = null;
				}
				return;
			}
			if (_state != this.m_LastGoto && _state != this.m_InvestigateGoto)
			{
				if (this.m_LastGoto != null && DebugOptions.ms_DebugEnabled)
				{
					this.Log("m_LastGoto  dest " + this.m_LastGoto.m_Dest);
				}
				if (this.m_InvestigateGoto != null && DebugOptions.ms_DebugEnabled)
				{
					this.Log("m_InvestigateGoto  dest " + this.m_InvestigateGoto.m_Dest);
				}
				base.LogError(" unknown gotopoint state " + _state);
			}
			// A goto stopped to make room for a guard post ends here; the guard's own completion
			// restarts patrol.
			if (this.m_StateGuard != null)
			{
				return;
			}
		}
		// While waiting for followers, completions such as the force-stopped gotos are ignored;
		// Update restarts walking when the wait ends.
		if (this.m_WaitForFollowers)
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log(" waiting for followers to catch up, ignore ended state" + _state);
			}
			return;
		}
		if (_state == this.m_StateGuard)
		{
			this.m_StateGuard = null;
		}
		this.m_AIEntity.SetDefaultStateOfWeapon();
		if (this.m_PauseFor != null)
		{
			return;
		}
		// When an investigate run ends, one look toward the nearest wanted target within 80 is
		// allowed: if it is within 15 units (sqrMagnitude under 225) the entity runs there, and
		// m_LookedAtNearest blocks a second chase until cleared below.
		if (this.m_InvestigateGoto == _state)
		{
			Vector3 position = this.m_Owner.position;
			float num = 0f;
			if (!this.m_LookedAtNearest && FactionManager.Get().GetNearestWanted(this.m_AIEntity.m_Group, ref position, ref num, 80f))
			{
				this.m_LookedAtNearest = true;
				if ((position - this.m_Owner.position).sqrMagnitude < 225f)
				{
					if (position.magnitude < 0.1f)
					{
						this.Log(string.Concat(new object[]
						{
							" Nav to 0  dest (OnChildComplete ) ",
							_state.GetName(),
							" pos ",
							position
						}));
						VelleZo.LogErrorSQL(this.GetName() + " Nav to 0  dest (OnChildComplete) " + _state.GetName() + " pos " + position + " " + this.m_AIEntity, null);
					}
					this.m_InvestigateGoto = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, position, 3f, MoveType.RUN, false, true);
					this.AddChild(this.m_InvestigateGoto, true);
					return;
				}
			}
			this.m_InvestigateGoto = null;
		}
		else if (_state == this.m_LastGoto)
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log("Last Goto Finished forced: " + this.m_LastGoto.m_ForcedExit);
			}
			this.m_LastGoto = null;
			// A finished patrol leg can turn into a chat instead of the next leg.
			if (this.m_AIEntity.IsHuman() && this.m_AIEntity.CanTalk() && this.CheckTalkToCiv())
			{
				return;
			}
		}
		else if (this.m_InvestigateGoto != null)
		{
			// Another state finished while an investigate run is active: an untracked goto is
			// logged, otherwise m_LastGoto is cleared and the investigate run keeps control.
			if (_state != this.m_LastGoto && _state is GoToPoint)
			{
				base.LogError(string.Concat(new object[]
				{
					this.m_Owner.name,
					" state finished but wasnt the investigate or last goto",
					_state
				}));
			}
			else
			{
				this.m_LastGoto = null;
				return;
			}
		}
		this.m_LookedAtNearest = false;
		// Navigation failures are counted with decay: each failed completion adds 1 and each other
		// completion removes 1. Three failures in a row (count 3) stop patrol here, and Update
		// also returns early while the count is above 2.
		if (this.m_AIEntity.m_Locomotion.GetNavStatus() == NavStatus.FAILED)
		{
			this.m_NavFailCount++;
			if (this.m_NavFailCount > 2)
			{
				return;
			}
		}
		else if (this.m_NavFailCount > 0)
		{
			this.m_NavFailCount--;
		}
		// A node set by a search result or arrest takes priority; the window shifts so the old
		// target becomes m_Prev.
		if (this.m_Next != null)
		{
			this.m_Prev = this.m_Goto;
			this.m_Goto = this.m_Next;
			this.m_Next = null;
			Vector3 randomPos = this.m_Goto.GetRandomPos();
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log(this.m_Owner.name + " decide on a new graph node after reaching prev " + this.m_InvestigateGoto);
			}
			if (randomPos.magnitude < 0.1f)
			{
				this.Log(" Nav to 0  dest (OnChildComplete m_Next==null) " + _state.GetName() + " pos " + randomPos);
				VelleZo.LogErrorSQL(this.GetName() + " Nav to 0  dest (OnChildComplete m_Next==null) " + _state.GetName() + " pos " + randomPos + " " + this.m_AIEntity, null);
			}
			this.m_LastGoto = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, randomPos, 1f, MoveType.WALK, false, true);
			this.AddChild(this.m_LastGoto, true);
			this.SetTaskImportance(0.1f);
			return;
		}
		// A queued investigation runs once the stopped goto completes: a stored target UID becomes
		// StateInvestigateTarget, otherwise the entity moves to m_InvestigatePos.
		if (this.m_InvestigateQueued && _state is GoToPoint)
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log(this.m_Owner.name + " investigate queued");
			}
			this.m_InvestigateQueued = false;
			if (this.m_InvestigateUID != null)
			{
				this.EndWaitForFollowers();
				this.m_InvestigateTarget = new StateInvestigateTarget(this.m_Owner, this.m_InvestigateUID);
				if (this.HasChildren())
				{
					base.LogError(" about to add investigae when we allready have a child state " + base.GetChildName(0));
				}
				this.AddChild(this.m_InvestigateTarget, true);
				this.m_InvestigateUID = null;
				return;
			}
			if (this.m_InvestigatePos.magnitude < 0.1f)
			{
				this.Log(" Nav to 0  dest (m_InvestigateQueued) " + _state.GetName() + " pos " + this.m_InvestigatePos);
				VelleZo.LogErrorSQL(this.GetName() + " Nav to 0  dest (m_InvestigateQueued) " + _state.GetName() + " pos " + this.m_InvestigatePos + " " + this.m_AIEntity, null);
			}
			this.m_InvestigateGoto = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, this.m_InvestigatePos, 1f, this.m_InvestigateQueuedMoveType, false, true);
			this.AddChild(this.m_InvestigateGoto, true);
			this.SetTaskImportance(ActionPriority.Investigating);
			return;
		}
		// After anything but a target investigation the chance grows by 0.05 and is rolled
		// against. On success it is multiplied by -3, e.g. 0.4 becomes -1.2, needing 25 more
		// increments before it is positive again.
		if (!(_state is StateInvestigateTarget))
		{
			this.m_InvestigateTarget = null;
			this.m_ChanceToInvestigate += this.m_ChanceToInvestigateIncrement;
			this.m_Chance = UnityEngine.Random.value;
			if (this.m_Chance < this.m_ChanceToInvestigate && this.m_CanInvestigate)
			{
				this.m_ChanceToInvestigate *= -3f;
				// A deferred investigation-point search is requested only if points exist within
				// m_SearchRadius; with none, patrol continues through PickNewGraphNode.
				List<InvestigationPoint> list = InvestigationPointManager.Get().FindPoints(this.m_Owner.position, this.m_SearchRadius);
				if (list.Count > 0)
				{
					this.m_FindInvestigateNode++;
					if (this.m_InvestigateGoto != null)
					{
						Debug.LogError(this.m_Owner.name + " Add Deffered look for investigate but we are still investigating apparently? " + _state);
					}
					this.m_DeferInvestigateItem = NavListManager.Get().AddDefferredNavIP(this.m_Goto, list, new EvalUIDWithPathIP(this.EvalUIDWithPath), new BestFoundIP(this.CallBackBestInvestigateNodeFound), Color.blue);
					return;
				}
			}
		}
		else
		{
			// After a target investigation the next node comes from a fresh search around the
			// current position rather than from NextNode; if nothing passes the filter the entity
			// walks back to a random point of m_Goto.
			List<UID> patrolableGraphNodes = this.GetPatrolableGraphNodes();
			if (patrolableGraphNodes.Count > 0)
			{
				if (DebugOptions.ms_DebugEnabled)
				{
					this.Log(this.m_Owner.name + " AddDefferredNav uid count " + patrolableGraphNodes.Count);
				}
				this.m_DeferNavItem = NavListManager.Get().AddDefferredNavUID(this.m_Owner.transform.position, patrolableGraphNodes, new EvalUIDWithPath(this.EvalGraphNodes), new BestFound(this.CallBackBestGraphNodeFound), Color.red, false);
				return;
			}
			Debug.LogError(this.m_Owner.name + " failed to choose a new graph node " + this.m_InvestigateGoto);
			Vector3 randomPos2 = this.m_Goto.GetRandomPos();
			if (randomPos2.magnitude < 0.1f)
			{
				this.Log(" Nav to 0  dest (OnChildComplete final) " + _state.GetName() + " pos " + randomPos2 + " m_Goto " + this.m_Goto);
				VelleZo.LogErrorSQL(this.GetName() + " Nav to 0  dest (OnChildComplete final) " + _state.GetName() + " pos " + randomPos2 + " " + this.m_AIEntity + " m_Goto " + this.m_Goto, null);
			}
			this.m_LastGoto = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, randomPos2, 1f, MoveType.WALK, false, true);
			this.AddChild(this.m_LastGoto, true);
			return;
		}
		this.PickNewGraphNode();
	}

	/// <summary>
	/// Per-frame tick that always returns true. Pure clients do nothing. On a server the spawn
	/// delay is counted down first and blocks everything else; when it reaches 0 the walk from the
	/// constructor's fake-civ branch is started.
	/// </summary>
	public override bool Update()
	{
		if (NetworkClient.active && !NetworkServer.active)
		{
			return true;
		}
		if (NetworkServer.active && this.m_AIEntity.m_FloatSpawnDelay > 0f)
		{
			this.m_AIEntity.m_FloatSpawnDelay -= Time.deltaTime;
			if (this.m_AIEntity.m_FloatSpawnDelay <= 0f)
			{
				if (this.m_AIEntity.m_FakeCiv == null)
				{
					return true;
				}
				Vector3 nextPos = this.m_AIEntity.m_FakeCiv.m_NextPos;
				if (nextPos.magnitude < 0.1f)
				{
					this.Log(string.Concat(new object[]
					{
						" Nav to 0  dest (m_FakeCiv   pos ",
						nextPos,
						" m_Goto ",
						this.m_Goto
					}));
					VelleZo.LogErrorSQL(string.Concat(new object[]
					{
						this.GetName(),
						" Nav to 0  dest (m_FakeCiv)  pos ",
						nextPos,
						" ",
						this.m_AIEntity,
						" m_Goto ",
						this.m_Goto
					}), null);
				}
				this.m_LastGoto = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, nextPos, 1f, MoveType.WALK, false, true);
				this.AddChild(this.m_LastGoto, true);
			}
			return true;
		}
		// Guard and suspect children run without patrol interference.
		if (this.m_StateGuard != null || this.m_InvestigateSuspect != null)
		{
			return true;
		}
		// Each time the wait timer runs out the furthest follower is checked; beyond
		// m_MaximumWaitDistance (5 by default) the check repeats every 2 seconds, otherwise
		// walking resumes toward m_Goto or, with no node and no pending search, a deferred search
		// starts.
		if (this.m_WaitForFollowers)
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				this.m_Follow.DebugFollowers();
			}
			this.m_WaitForFollowersTimer -= Time.deltaTime;
			if (this.m_WaitForFollowersTimer < 0f)
			{
				float furthest = this.m_Follow.GetFurthest(this.m_Owner.position);
				if (furthest > this.m_MaximumWaitDistance)
				{
					if (DebugOptions.ms_DebugEnabled)
					{
						this.Log(" still waiting for followers nearest " + furthest + " try again in 2 secs");
					}
					this.m_WaitForFollowersTimer = 2f;
					return true;
				}
				this.m_WaitForFollowers = false;
				if (this.m_Goto != null)
				{
					Vector3 randomPos = this.m_Goto.GetRandomPos();
					if (this.HasChildren())
					{
						base.LogError(" push goto after wait but have children " + this.m_Children[0]);
					}
					if (randomPos.magnitude < 0.1f)
					{
						this.Log(" Nav to 0  dest (m_WaitForFollowersTimer   pos " + randomPos + " m_Goto " + this.m_Goto);
						VelleZo.LogErrorSQL(this.GetName() + " Nav to 0  dest (m_WaitForFollowersTimer)  pos " + randomPos + " " + this.m_AIEntity + " m_Goto " + this.m_Goto, null);
					}
					this.m_LastGoto = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, randomPos, 1f, MoveType.WALK, false, true);
					this.AddChild(this.m_LastGoto, true);
				}
				else if (this.m_DeferNavItem == null)
				{
					List<UID> patrolableGraphNodes = this.GetPatrolableGraphNodes();
					if (patrolableGraphNodes.Count > 0)
					{
						if (DebugOptions.ms_DebugEnabled)
						{
							this.Log(this.m_Owner.name + " AddDefferredNav uid count " + patrolableGraphNodes.Count);
						}
						this.m_DeferNavItem = NavListManager.Get().AddDefferredNavUID(this.m_Owner.transform.position, patrolableGraphNodes, new EvalUIDWithPath(this.EvalGraphNodes), new BestFound(this.CallBackBestGraphNodeFound), Color.red, false);
						if ((this.m_AIEntity.m_AIAbilities & AIAbilities.RestrictedAnims) == 0)
						{
							this.m_AIEntity.SetAnimValue(AIEntity.m_APPatrolWait, false, true);
						}
						return true;
					}
				}
				if ((this.m_AIEntity.m_AIAbilities & AIAbilities.RestrictedAnims) == 0)
				{
					this.m_AIEntity.SetAnimValue(AIEntity.m_APPatrolWait, false, true);
				}
			}
			return true;
		}
		// A stored deferred result is applied here once no spawn delay, guard, suspect or wait is
		// in the way.
		if (this.m_GotoStoredFromDefferredSearch != null || this.m_HasStoredGraphNodeResult)
		{
			this.HandleStoredCallBackBestGraphNodeFound();
		}
		if (DebugOptions.ms_DebugEnabled && this.m_AIEntity.m_Stack.Find(typeof(StateFlee), false) != null)
		{
			Debug.LogError(" executing state patrol graph update while executing state flee");
		}
		if (this.m_NavFailCount > 2)
		{
			return true;
		}
		if (DebugOptions.ms_DebugEnabled)
		{
			this.SetDebugText(string.Concat(new object[]
			{
				" Iqueue ",
				this.m_InvestigateQueued,
				" lastGoto ",
				this.m_LastGoto,
				" InvestigateGoto ",
				this.m_InvestigateGoto,
				" m_DeferNavItem ",
				this.m_DeferNavItem,
				" m_DeferInvestigateItem ",
				this.m_DeferInvestigateItem,
				" m_PauseFor ",
				this.m_PauseFor,
				" pause time ",
				this.m_PauseForTimer
			}), false);
		}
		// The pause starts only once the stopped walk has completed; the entity faces the follower
		// and, after the 10 seconds set by FOLLOWER_BUSY, patrol resumes.
		if (this.m_PauseFor != null && !this.HasChildren())
		{
			this.m_AIEntity.SetForceFacePos(this.m_PauseFor.position, false);
			this.m_PauseForTimer -= Time.deltaTime;
			if (this.m_PauseForTimer < 0f)
			{
				this.m_PauseFor = null;
				this.PickNewGraphNode();
			}
		}
		if (!this.m_WaitForFollowers)
		{
			this.m_CheckFollowersTimer -= Time.deltaTime;
		}
		// Between legs (no child running) and at most every 10 seconds, a follower further than
		// m_MaximumWaitDistance starts a wait: running gotos are force-stopped with m_ForcedExit
		// set, locomotion stops, and the first recheck comes after 10 seconds.
		if (this.m_Follow != null && !this.HasChildren() && this.m_CheckFollowersTimer < 0f)
		{
			float furthest2 = this.m_Follow.GetFurthest(this.m_Owner.position);
			if (furthest2 > this.m_MaximumWaitDistance)
			{
				if (DebugOptions.ms_DebugEnabled)
				{
					this.Log(" Wait for followers nearest " + furthest2 + " > " + this.m_MaximumWaitDistance + " m_LastGoto " + this.m_LastGoto + " m_InvestigateGoto " + this.m_InvestigateGoto);
				}
				this.m_WaitForFollowers = true;
				if (this.m_LastGoto != null)
				{
					this.m_LastGoto.m_ForcedExit = true;
					this.m_LastGoto.ForceStop(false);
					if (DebugOptions.ms_DebugEnabled)
					{
						this.Log("set goto point forced exit " + this.m_LastGoto.m_ForcedExit);
					}
				}
				if (this.m_InvestigateGoto != null)
				{
					this.m_InvestigateGoto.m_ForcedExit = true;
					this.m_InvestigateGoto.ForceStop(false);
				}
				this.m_AIEntity.m_Locomotion.Stop(true, null, false);
				if ((this.m_AIEntity.m_AIAbilities & AIAbilities.RestrictedAnims) == 0)
				{
					this.m_AIEntity.SetAnimValue(AIEntity.m_APPatrolWait, true, true);
				}
				this.m_WaitForFollowersTimer = 10f;
			}
			else
			{
				this.m_Follow.RecalcNearest();
				this.m_CheckFollowersTimer = 10f;
			}
		}
		if (DebugOptions.ms_DebugEnabled)
		{
			if (this.m_InvestigateGoto != null)
			{
				VelleZo.DrawLine(this.m_Owner.position, this.m_InvestigatePos, Color.magenta, DebugLineType.StatePatrol);
			}
			if (this.m_Goto != null)
			{
				VelleZo.DrawLine(this.m_Owner.position, this.m_Goto.transform.position, Color.red, DebugLineType.StatePatrol);
			}
			else
			{
				VelleZo.DrawLine(this.m_Owner.position, this.m_Owner.position + Vector3.up * 10f, Color.yellow, DebugLineType.StatePatrol);
			}
		}
		return true;
	}

	/// <summary>
	/// Cancels a follower wait before an investigation; does nothing when not waiting.
	/// </summary>
	private void EndWaitForFollowers()
	{
		if (this.m_WaitForFollowers)
		{
			this.m_WaitForFollowersTimer = -1f;
			if ((this.m_AIEntity.m_AIAbilities & AIAbilities.RestrictedAnims) == 0)
			{
				this.m_AIEntity.SetAnimValue(AIEntity.m_APPatrolWait, false, true);
			}
			this.m_WaitForFollowers = false;
		}
	}

	public override string ExtraDebugInfo()
	{
		return string.Concat(new object[]
		{
			" chance invest ",
			this.m_ChanceToInvestigate,
			" last chance ",
			this.m_Chance,
			" m_WaitForFollowers ",
			this.m_WaitForFollowers,
			" goto ",
			this.m_Goto,
			" Next ",
			this.m_Next,
			" prev ",
			this.m_Prev,
			" last goto ",
			this.m_LastGoto
		});
	}

	/// <summary>
	/// Seconds that must pass since an entity last talked, checked for both sides of a chat.
	/// </summary>
	private const float m_TimeBetweenTalk = 30f;

	/// <summary>
	/// Starts at a random value from 0 to 1, so entities differ in how soon they first investigate.
	/// </summary>
	private float m_ChanceToInvestigate = UnityEngine.Random.value;

	private float m_ChanceToInvestigateIncrement = 0.05f;

	public StateGuard m_StateGuard;

	/// <summary>
	/// Node path returned by NextNode; index 0 is the node currently targeted.
	/// </summary>
	private List<GraphNode> m_NavPath;

	private float m_Chance;

	private GraphNode m_Next;

	/// <summary>
	/// Node currently walked to; m_Prev is the one before it and m_Next an override for the
	/// following one, consumed in OnChildComplete.
	/// </summary>
	private GraphNode m_Goto;

	private GraphNode m_Prev;

	/// <summary>
	/// Random point chosen in the current node and the one before it, handed to m_FakeCiv in DoPop.
	/// </summary>
	private Vector3 m_NextPos;

	private Vector3 m_LastPos;

	private UID m_GotoStoredFromDefferredSearch;

	/// <summary>
	/// Tells a null search result apart from no result.
	/// </summary>
	private bool m_HasStoredGraphNodeResult;

	/// <summary>
	/// Upper bound for GetPatrolableGraphNodes and radius for investigation-point searches.
	/// </summary>
	private float m_SearchRadius = 50f;

	private bool m_InvestigateQueued;

	private MoveType m_InvestigateQueuedMoveType;

	private Vector3 m_InvestigatePos;

	private UID m_InvestigateUID;

	public float m_MinimumWaitDistance = 1f;

	/// <summary>
	/// Furthest follower distance tolerated before the leader waits.
	/// </summary>
	public float m_MaximumWaitDistance = 5f;

	/// <summary>
	/// Current patrol-leg child; null once it completes.
	/// </summary>
	private GoToPoint m_LastGoto;

	private GoToPoint m_InvestigateGoto;

	private StateTalk m_StateTalk;

	private StateInvestigateTarget m_InvestigateTarget;

	private StateInvestigateSuspect m_InvestigateSuspect;

	private IDeferNavItem m_DeferNavItem;

	private IDeferNavItem m_DeferInvestigateItem;

	private int m_NavFailCount;

	private bool m_LookedAtNearest;

	/// <summary>
	/// Incremented per investigation-point request and decremented per callback; a non-zero value
	/// after the decrement is logged as an error.
	/// </summary>
	private int m_FindInvestigateNode;

	private FollowOffsets m_Follow;

	private float m_CheckFollowersTimer;

	private bool m_CanInvestigate;

	private bool m_Civilian;

	/// <summary>
	/// Follower the leader is pausing for; while set, deferred results wait and new investigation
	/// results are dropped.
	/// </summary>
	private Transform m_PauseFor;

	private float m_PauseForTimer;

	private bool m_WaitForFollowers;

	private float m_WaitForFollowersTimer;

	private GraphNode m_NextNodeNetwork;

	private Vector3 m_NextNetworkPos;

	/// <summary>
	/// Persisted form: node IDs with 0 for none, plus the two flags.
	/// </summary>
	public class SaveStatePatrolGraph : SaveStatesBase
	{
		public SaveStatePatrolGraph()
		{
		}

		public SaveStatePatrolGraph(StatePatrolGraph parent)
		{
			if (parent.m_Next != null)
			{
				this.m_Next = parent.m_Next.m_UID.GetID();
			}
			if (parent.m_Goto != null)
			{
				this.m_Goto = parent.m_Goto.m_UID.GetID();
			}
			if (parent.m_Prev != null)
			{
				this.m_Prev = parent.m_Prev.m_UID.GetID();
			}
			this.m_CanInvestigate = parent.m_CanInvestigate;
			this.m_Civilian = parent.m_Civilian;
		}

		/// <summary>
		/// Only m_Goto and m_Prev are resolved and passed to the normal constructor. A non-zero ID
		/// that no longer resolves to a UID aborts with null.
		/// </summary>
		public override State CreateState(AIEntity _aie)
		{
			if (this.m_Goto != 0U && AIWorld.Get().GetUID(this.m_Goto) == null)
			{
				Debug.LogError(" failed to find UID for PatrolGraph Goto GraphNode " + this.m_Goto);
				return null;
			}
			if (this.m_Prev != 0U && AIWorld.Get().GetUID(this.m_Prev) == null)
			{
				Debug.LogError(" failed to find UID for PatrolGraph Goto GraphNode " + this.m_Prev);
				return null;
			}
			GraphNode component = (this.m_Goto != 0U) ? AIWorld.Get().GetUID(this.m_Goto).GetComponent<GraphNode>() : null;
			GraphNode component2 = (this.m_Prev != 0U) ? AIWorld.Get().GetUID(this.m_Prev).GetComponent<GraphNode>() : null;
			return new StatePatrolGraph(_aie.transform, component, component2, this.m_CanInvestigate, this.m_Civilian, false);
		}

		public uint m_Next;

		public uint m_Goto;

		public uint m_Prev;

		public bool m_CanInvestigate;

		public bool m_Civilian;
	}
}
