/*
 * Keeps an AI entity trailing a leader transform at an offset given in the leader's local space.
 * On a server or offline, Update turns that offset into a world point. When the entity's
 * navigation is stationary or stopping and the point has shifted at least one unit, Update pushes
 * a GoToTransform child, and OnChildComplete clears it and reads back its offset. HandleMessage
 * diverts the follower into search, investigation, guard or cover combat, while OnReplaced,
 * OnResume and DoPop send busy and finished messages to the leader. The nested save class stores
 * the leader by UID so the state can be rebuilt after loading.
 */
using UnityEngine;
using UnityEngine.Networking;

public class FollowState : State , IRemoveListener ,  ILoadSaveState
{
	public Transform	m_Follow;
	public Vector3		m_Offset;
	/// <summary>
	/// Grows while navigation is stationary or stopping, is reset to 0 when a walking goto starts
	/// and is set to 9999 when any child completes; in this class it is only read by
	/// ExtraDebugInfo.
	/// </summary>
	public float		m_LOSCheckTimer;
	public float		m_AimCheckTimer;
	/// <summary>
	/// The running GoToTransform child, or null; Update only plans a new move while this is null.
	/// </summary>
	private GoToTransform	m_Goto;
	private bool		m_Stopped;
	/// <summary>
	/// Set by OnReplaced so that OnResume or DoPop sends the finished message to the leader once
	/// and then clears it.
	/// </summary>
	private bool		m_FollowerBusy;
	public bool			m_AlwaysWalk;

	public SaveStatesBase CreateSave()
	{
		 SaveStateFollow state_FS = new  SaveStateFollow(this);
		return  state_FS;
	}

	public class  SaveStateFollow : SaveStatesBase
	{
		public  SaveStateFollow()
		{
		}
		public  SaveStateFollow(  FollowState parent)
		{
			// Stores the leader as its UID number, so m_Follow must be set and carry a UID
			// component when saving.
			m_Follow = parent.m_Follow.GetComponent<UID>().GetID();
			m_Offset = parent.m_Offset;
			m_AlwaysWalk = parent.m_AlwaysWalk;

		}
		public uint m_Follow;
		public Vector3 m_Offset;
		public bool m_AlwaysWalk;

		/// <summary>
		/// Returns null when the entity is null, when the stored UID no longer resolves through
		/// AIWorld, or when the resolved object has no AIEntity, since the constructor registers
		/// with the leader's AIEntity; a rebuilt state is never re-added to the leader's patrol
		/// graph.
		/// </summary>
		public override State CreateState( AIEntity _aie)
		{
			if (_aie==null)
			{
				Debug.LogError("Failed: SaveStateFollow: create save failed with nul aie");
				return null;
			}

			UID uid = AIWorld.Get().GetUID(m_Follow);
			if (uid==null)
			{
				Debug.Log("Failed:SaveStateFollow:create StateFollow for UID" + m_Follow +" aie "+_aie.name, _aie.gameObject);
				return null;
			}

			Transform target_T = uid.transform;
			if (target_T.GetComponent<AIEntity>()==null)
			{
				
				Debug.Log("Failed (follow has no AIEntity) :SaveStateFollow:create StateFollow for UID" + m_Follow +" aie "+_aie.name, _aie.gameObject);
				return null;
			}
			Debug.Log("create StateFollow for " + _aie.name, _aie.gameObject);
			FollowState state_FS = new FollowState( _aie.transform ,
							  target_T,
							  m_Offset,
							  m_AlwaysWalk ,
							  false );
			return state_FS;
		}
	}
	
	/// <summary>
	/// On the server, construction is first mirrored to clients by RPC using the leader's NID;
	/// registering as a remove receiver lets OnRemove stop this state when the leader is removed.
	/// </summary>
	public FollowState( Transform _owner, Transform _follow , Vector3 _offset , bool _alwaysWalk , bool _AddToParentsSPG) : base(_owner, false, 0.0f)
	{

		if (UnityEngine.Networking.NetworkServer.active)
		{
			m_AIEntity.CallRpcIDFollowState(m_NID, _follow.GetComponent<UID>().GetNID(), _offset ,_alwaysWalk,_AddToParentsSPG);
			m_Networked = true;
		}

		if (_AddToParentsSPG==true)
		{
			AIEntity chleader = (_follow.GetComponent<AIEntity>());
			if (chleader!=null)
			{
				// Only the leader's StatePatrolGraph is asked to add this entity as a follower
				// with the given offset; nothing happens if the leader has none.
				StatePatrolGraph psp_SPG = (StatePatrolGraph)chleader.m_Stack.Find(typeof(StatePatrolGraph) , true);
				if (psp_SPG!=null)
				{
					psp_SPG.AddFollower(m_AIEntity,_offset);
				}
			}
		}


		m_AlwaysWalk = _alwaysWalk;
		m_Follow = _follow;
		m_Offset = _offset;
		m_AddedToParentSPG = _AddToParentsSPG;
		if (m_Offset.z>0)
		{
			if (DebugOptions.ms_DebugEnabled)
			    Debug.Log(" offset z pos "+m_Offset);
		}
		// A blend time of 1 means no offset blend is pending.
		m_BlendTime = 1.0f;

		m_Follow.GetComponent<AIEntity>().RegisterARemoveReceiver(this);
	}

	public override  void RecreateState()
	{
		if (UnityEngine.Networking.NetworkServer.active)
		{
			// Sends NID 0 when the leader is already gone.
			m_AIEntity.CallRpcIDFollowState(m_NID, m_Follow==null?0:m_Follow.GetComponent<UID>().GetNID(), m_Offset, m_AlwaysWalk,m_AddedToParentSPG);
			m_Networked = true;
		}
	}

	public override void  OnAddNetworkedChild( State _child)
	{
		// Keeps m_Goto in step when a GoToTransform child arrives over the network.
		if (_child is GoToTransform)
		{
			m_Goto = _child as GoToTransform;
			if (DebugOptions.ms_DebugEnabled)
				m_AIEntity.Log(this.GetName()+" OnAddNetworkedChild() adds GoToTransform");
		}
	}

	public void OnRemove( ISendRemoveMessages _mh)
	{
		ForceStop(false );	
	}
	
	public float m_MinDist = 1;
	public bool m_CanGuard = true;

	public override bool HandleMessage( Message _msg)
	{

		// While a cover combat child exists, every message returns true without being acted on.
		if (FindChild(typeof(StateCoverCombat),false)!=null)
		{
			return true;
		}

		switch (_msg.m_Type)
		{
			case EventMessageType.ACTION_CHANGE_OFFSET:
				// Starts an offset blend; with m_BlendTime near 0, Update lerps from the old to
				// the new offset at 0.1 per second, about ten seconds in all, and only while
				// navigation is stationary or stopping.
				m_NextOffset = _msg.m_Pos;
				m_OffsetWas = m_Offset;
				m_BlendTime = 0.0001f;
				break;
			case EventMessageType.SQUAD_MEMBER_STARTS_SEARCH:
				m_AIEntity.PushState(new StateSearch(m_AIEntity, 100.0f));
				return true;
			case EventMessageType.ACTION_ARRESTED_FINISHED:
				ForceStop(false );	
				return false;
			case EventMessageType.ACTION_TELL_MINIONS_TO_GUARD:
				// Returns true even when guarding is disabled; the guard is remembered so
				// OnChildComplete can clear it.
				if (m_CanGuard)
				{
					m_AIEntity.m_Stack.DeferredPush(m_StateGuard = new StateGuard(m_Owner,
				                                         _msg.m_Cause.GetComponent<GuardNode>(),
				                                         0,0,false) , null);					
				}
				return true;

			case EventMessageType.ACTION_NEED_TO_INVESTIGATE_AREA:
				// The current move is stopped first so the search child is not competing with it.
				if (m_Goto!=null)
					m_Goto.ForceStop(false);
				AddChild(m_AIEntity.CreateSearch(_msg.m_Pos, 13f),true);
				return true;

			case EventMessageType.ACTION_NEED_TO_INVESTIGATE:
			case EventMessageType.ACTION_NEED_TO_INVESTIGATE_NOISE:
			case EventMessageType.ACTION_NEED_TO_INVESTIGATE_BODY:
				if (m_Goto!=null)
					m_Goto.ForceStop(false);

				AIEntity causeAIE = _msg.m_Cause.GetComponent<AIEntity>();
				if (DebugOptions.ms_DebugEnabled)
				{
						Log(GetName() + " start investigate because handle message " + _msg.m_Type + " from " + _msg.m_Cause);
				}
				// While this is set, Update does nothing until the child completes.
				m_InvestigateSuspect = new StateInvestigateSuspect(m_Owner, _msg.m_Pos, _msg.m_Type == EventMessageType.ACTION_NEED_TO_INVESTIGATE_BODY, _msg.m_Type == EventMessageType.ACTION_NEED_TO_INVESTIGATE_NOISE);	
				AddChild(m_InvestigateSuspect,true);
				return true;


			case EventMessageType.SQUAD_MEMBER_ENTERS_COMBAT:
				if (m_Goto!=null)
					m_Goto.ForceStop(false);

				// Entities flagged NoCoverSupport only stop moving; both paths return false.
				if ((m_AIEntity.m_EditorFlags & EntityEditorFlags.NoCoverSupport) != 0)
				{
					break;
				}
				m_AIEntity.m_Stack.DeferredPush(new StateCoverCombat(GroupID.None,
                                       m_AIEntity , Vector3.zero , null , false ,null));
				break;

			case EventMessageType.PERSON_KILLED:
				if (_msg.m_Source == m_Follow)
				{
					// Nulling the leader first makes DoPop skip the leader messages and makes
					// Update return false.
					m_Follow = null;
					ForceStop(false);	
				}
				break;
			case EventMessageType.STEALTH_ON:
				if (_msg.m_Source == m_Follow)
				{
					ForceStop(false);	
					return false;
				}
				break;
		}
		return false;
	}

	public override string ExtraDebugInfo()
	{
		return " offset: " + m_Offset + " stop " + m_Stopped + " losTime "+ m_LOSCheckTimer+" target "+m_Follow.name;
	}
	
	public override void OnReplaced( State _state)
	{
		// Tells the leader this follower is busy; the message is freed after use.
		Message msg = Message.CreateMessage(EventMessageType.FOLLOWER_BUSY, m_Owner, m_Owner.position, 50.0f, 0.6f, Message.AllGroups );
		if (m_Follow!=null)
		{
			
			AIEntity chleader = (m_Follow.GetComponent<AIEntity>());
			chleader.HandleMessage(msg);
		}
		
		msg.free();
		m_FollowerBusy = true;

		if (m_Goto!=null)
			m_Goto.ForceStop(false);
	}

	public override void OnPush()
	{
		m_AIEntity.SetDefaultStateOfWeapon();
		
		SetTaskImportance(0.09f);
	}


	/// <summary>
	/// Unregisters from the leader and tells its stack that following stopped, then sends finished
	/// if still marked busy, and finally halts movement.
	/// </summary>
	protected override void DoPop()
	{
		if( m_Follow != null )
		{
			AIEntity chleader = (m_Follow.GetComponent<AIEntity>());
			chleader.UnregisterARemoveReceiver(this);
			chleader.m_Stack.HandleMessage (Message.CreateMessageCause (EventMessageType.ACTION_FOLLOWER_STOPPED_FOLLOWING, m_Owner, m_Owner, 0f, 1.0f, Message.AllGroups), true);

        }

		if (m_FollowerBusy)
		{
			Message msg = Message.CreateMessage(EventMessageType.FOLOOWER_FINISHED, m_Owner, m_Owner.position, 50.0f, 0.6f, Message.AllGroups );
			if (m_Follow!=null)
			{
				AIEntity chleader = (m_Follow.GetComponent<AIEntity>());
				chleader.HandleMessage(msg);
			}
			
			msg.free();
			m_FollowerBusy = false;

		}
	
		m_AIEntity.SetMoveSpeed( 0.0f , false);
	}

	/// <summary>
	/// Always returns true; only sends finished when OnReplaced marked this follower busy.
	/// </summary>
	public override bool OnResume( State _state)
	{
		if (m_FollowerBusy)
		{
			Message msg = Message.CreateMessage(EventMessageType.FOLOOWER_FINISHED, m_Owner, m_Owner.position, 50.0f, 0.6f, Message.AllGroups );
			if (m_Follow!=null)
			{
				AIEntity chleader = (m_Follow.GetComponent<AIEntity>());
				chleader.HandleMessage(msg);
			}
			
			msg.free();
			m_FollowerBusy = false;
		}

		return true;
	}

	private Vector3		m_OffsetWas;
	private Vector3		m_NextOffset;
	private float		m_BlendTime;

	public override void OnChildComplete( State _state)
	{
		// A client without a server only mirrors states and skips this bookkeeping.
		if( NetworkClient.active && !NetworkServer.active) 
			return;

		if (_state == m_InvestigateSuspect)
		{
			m_InvestigateSuspect = null;
			// Gives a half-second pause before following resumes.
			m_DoNothingDelay = 0.5f;
		}

		if (_state == m_StateGuard)
			m_StateGuard = null;

		m_LOSCheckTimer = 9999;
		if (_state is GoToTransform)
		{
			// Takes back the offset the goto child ended with, so later targets use it.
			m_Offset = (_state as GoToTransform).m_Offset;
		}
		SetTaskImportance(0.1f);
		
		m_Goto = null;
	}

	/// <summary>
	/// World target that last triggered planning; starts at the zero vector.
	/// </summary>
	private Vector3		m_TargetPosPrev;
	private bool		m_AddedToParentSPG;
	private StateGuard			m_StateGuard = null;



	private StateInvestigateSuspect m_InvestigateSuspect;
	private float m_DoNothingDelay = 0f;

	public override bool Update()
	{
		if( NetworkClient.active && !NetworkServer.active) 
			return true;

		// Returning false once the leader is gone ends the follow.
		if (m_Follow == null)
			return false;

		if (m_InvestigateSuspect != null)
		{
			return true;
		}

		if (m_DoNothingDelay > 0.0f)
		{
			m_DoNothingDelay -= Time.deltaTime;
			return true;
		}

		AIEntity chleader = (m_Follow.GetComponent<AIEntity>());
		// With a dead or unconscious leader, the follower halts within 0.5 units of it and
		// otherwise keeps following normally.
		if (chleader.m_Dead || !chleader.m_Concious)
		{
			if (DebugOptions.ms_DebugEnabled)
				SetDebugText("check dead leader");
			Vector3 delta = m_Follow.transform.position - m_Owner.transform.position;
			if (delta.magnitude < 0.5f)
			{
				m_AIEntity.SetMoveSpeed(0.0f , false );
				return true ;
			}
		}

		NavStatus status = m_AIEntity.m_Locomotion.GetNavStatus();


	
		if (m_Goto == null)
		{
			if ((status == NavStatus.STATIONARY) || (status == NavStatus.STOPPING))
			{
				if (m_BlendTime<1.0f)
				{
					VelleZo.DrawLine(m_Follow.transform.TransformPoint(m_OffsetWas) , m_Follow.transform.TransformPoint(m_NextOffset) , Color.green , DebugLineType.Follow);

					m_BlendTime+=Time.deltaTime*0.1f;
					if (m_BlendTime>1.0f)
					{
						m_BlendTime = 1.0f;
					}

					m_Offset = Vector3.Lerp(m_OffsetWas , m_NextOffset , m_BlendTime);

				}
			
				m_LOSCheckTimer += Time.deltaTime;

				// For example, a target that moved 0.8 units since the last plan is ignored, and
				// one that moved 1.2 units is planned again.
				Vector3 target_P = m_Follow.transform.TransformPoint(m_Offset);
				Vector3 delta = target_P - m_TargetPosPrev;
				if (delta.magnitude < 1)
					return true;

				// Updated before the distance test, so a stopped follower waits for another full
				// unit of movement.
				m_TargetPosPrev = target_P;
			
				Vector3 closest_P;

				// If the leader has no clear path to the offset point, the closest reachable point
				// is used instead.
				if (!m_AIEntity.HasClearNavPath(m_Follow.transform.position, target_P , out closest_P))
				{
					target_P = closest_P;
				}
				
				// Only horizontal distance counts.
				delta = m_Owner.transform.position - target_P;
				delta.y = 0;
				float dist = delta.magnitude;

				// With m_MinDist 1, a distance over 6 starts a run or walk per m_AlwaysWalk, 2 to
				// 6 starts a walk (a distance of 4 walks), and 2 or less stops.
				if (dist > m_MinDist + 5)
				{
					m_Stopped = false;

					AddChild(m_Goto = new  GoToTransform(m_Owner, m_AIEntity.m_Locomotion, m_Follow, m_MinDist, 5 , m_Offset,(m_AlwaysWalk==true?MoveType.WALK:MoveType.RUN) , true, true, 8.0f), true);

					return true;
				}
				else if (dist > m_MinDist + 1)
				{
					m_LOSCheckTimer = 0;
					VelleZo.DrawLineP((m_Owner.transform.position + Vector3.up),
				                  (m_Follow.transform.position + Vector3.up),
				                  Color.red , DebugLineType.Follow , 1.0f		);
					AddChild(m_Goto = new GoToTransform(m_Owner, m_AIEntity.m_Locomotion, m_Follow , m_MinDist , 5 , m_Offset ,MoveType.WALK , true , true,0), true);
					// Sets m_RunifDIstanceGreaterThan to 8 on the walking goto.
					m_Goto.m_RunifDIstanceGreaterThan = 8;
					return true;
				}
				else 
				{
					m_AIEntity.SetMoveSpeed(0.0f , false );
					m_Stopped = true;
				}
			}
		}
		return true;
	}
}
