/*
 * Drives one AI entity through a BasicInteractable. It picks the target, following skip-ahead
 * links, and reserves an interaction slot (iData). It then moves or teleports the entity to the
 * slot's start point and runs the interaction until a timer, an animation event or the target ends
 * it. Finally it walks to the end point and may hand over to the next chained target. Update is
 * the per-frame driver, and child GoToPoint or StateLerpToPoint states report back through
 * OnChildComplete, which advances m_State. On the server, the constructor and RecreateState send a
 * NetworkData snapshot that clients apply with UpdateBI, and a checked start on a client waits
 * until the target holds the server's start record for its net ID.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using static Abilities;
using System.Collections.Generic;

/// <summary>
/// Implements the ability and input-action queries so that, while interacting, the queries found on
/// the target's own object decide what the entity may do; CreateSave lets the state be rebuilt
/// later against the same target.
/// </summary>
public class StateBasicInteraction : State, Abilities.IAbilitiesToAllowQuery, UID.IInputActionQuery, ILoadSaveState 
{
	/// <summary>
	/// Countdown to the next attempt to reserve an iData slot: AssignObjectToClosestPoint writes
	/// it, the constructor sets 1 second when no slot was given, and Update retries every 0.5
	/// seconds after expiry.
	/// </summary>
	float m_Timer = 0;
	/// <summary>
	/// Start delay handed back by the target's StartInteraction when it refuses to start at once;
	/// Update counts it down and calls StartDelayedInteraction once it drops below zero.
	/// </summary>
	float m_TimerInteraction = 0;
	public BasicInteractable m_Target = null;
	INavAgent m_INavAgent;
	InteractionState m_State = InteractionState.movingToStart;
	/// <summary>
	/// ValueBroadcaster index for this entity's timer, or -1 when the target shows no timer;
	/// EndInteraction broadcasts 0 on it and resets it to -1.
	/// </summary>
	public int m_BroadcastIDTimer = -1;
	bool m_TeleportToStart = false, m_Ended = false;
	Transform m_StartPosTransform = null;
	MoveType m_MoveType = MoveType.RUN;
	/// <summary>
	/// Input-ignoring flag from before this state, restored when the interaction or the whole chain
	/// ends; EndAndGotoNextBI copies it into the next state so the value from before the chain
	/// survives every link.
	/// </summary>
	public bool m_WasPreviouslyIgnoringInput = false;
	BasicInteractable.InteractionData m_iData = null;
	/// <summary>
	/// Interaction length in seconds, recomputed at start between the target's min and max times;
	/// zero or less means no time limit.
	/// </summary>
	public float m_InteractionTimeMax = 10;
	UIEntityInterface m_UIEntityInterface;
	float m_TimeInteractionStarted = 0;
	/// <summary>
	/// Once true, only the first value given to DoSetInteractionStartTime is kept and later local
	/// settings are ignored.
	/// </summary>
	bool m_TimeInteractionStartedSetByServer = false;
	/// <summary>
	/// Set by animation events. During interaction it ends InteractionLogic at once, and in
	/// waitforexitanim it ends the wait; EndInteraction clears it before that wait so an earlier
	/// event does not count.
	/// </summary>
	bool m_AnimFinished = false;
	float m_AnimFinishedTimer = 0;
	/// <summary>
	/// Destination of the last GoToPoint, compared in OnChildComplete with where the entity
	/// actually stopped.
	/// </summary>
	Vector3 m_LastGotoPos = Vector3.zero;
	/// <summary>
	/// Set when the walk to the start point stopped too far away; EndInteraction then takes the
	/// target's abort path instead of the normal end.
	/// </summary>
	bool m_AbortAtStart = false;
	/// <summary>
	/// True when the previous chained target lerped the entity here, so teleporting to the start
	/// point keeps the exact position instead of raycasting for the floor.
	/// </summary>
	bool m_WeLerpedHere = false;
	/// <summary>
	/// Amount this state added to the civilian's m_BasicInteractHack counter, so DoPop removes
	/// exactly that amount.
	/// </summary>
	int m_AddedBasicInteractHack = 0;
	/// <summary>
	/// Random value in [0,1] chosen once per state and sent to clients, so every instance derives
	/// the same animation random and interaction length.
	/// </summary>
	float m_LocalRand = 0;
	/// <summary>
	/// Current movement child, cleared when it completes; Update waits while it has children and
	/// SetMoveType changes its speed.
	/// </summary>
	GoToPoint m_Goto = null;

	/// <summary>
	/// Phases in order: waiting or moving to the start, interacting, exiting, optionally waiting
	/// for the exit animation, then finished. Exiting has no per-frame work because completion of
	/// the exit GoToPoint drives it.
	/// </summary>
	public enum InteractionState
    {
		waitingToStart,
		movingToStart,
		interacting,
		exiting,
		waitforexitanim,
		finished
	};

	public delegate void StartInteractCallback();

	/// <summary>
	/// teleportToStart skips walking, _networkSendToClient lets the server announce the state, and
	/// _allocateBI reserves a slot now; when no slot is free, m_Timer defers allocation to Update.
	/// </summary>
	public StateBasicInteraction(Transform _owner, BasicInteractable _target, bool teleportToStart = false, MoveType moveType = MoveType.RUN, 
				StartInteractCallback _interactCallback = null, bool _networkSendToClient = true,  bool _allocateBI = true) : base(_owner)
	{
		// A client drops any start record the target still holds for this entity, so a
		// confirmation left from an earlier interaction cannot start this one early.
		if(!NetworkServer.active && _target != null)
		{
			_target.RemoveNIDHasStartedInteraction(m_AIEntity.m_UID.m_NetID.Value);
		}

		m_LocalRand = Random.value;

		// The snapshot goes out with slot index -1, so UpdateBI on a receiver does not force a
		// specific slot; m_Networked then makes StartInteraction coordinate the start with
		// clients.
		if(NetworkServer.active)
		{
			if(_networkSendToClient)
			{
				if(_target.GetComponent<UID>() == null)
				{
					Debug.LogError(" StateBasicInteract was about to throw an exception, target doesnt have a uid " + _target, _target.gameObject);
				}
				else
				{
					m_AIEntity.SetAnimValueFloat(AIEntity.m_APRandom, m_LocalRand, true);
					m_AIEntity.CallRpcIDStateBasicInteraction(m_NID, (_target != null) ? _target.GetComponent<UID>().GetSUID() : 0,
						teleportToStart, moveType, new NetworkData(this, -1),
						this.m_Owner.position, m_Owner.eulerAngles.y);
					m_Networked = true;
				}
			}
		}

		m_INavAgent = m_AIEntity.m_Locomotion;
		m_Target = _target;
		m_TeleportToStart = teleportToStart;
		m_MoveType = moveType;

		// A target that forces walking overrides any requested move type, including the RUN used
		// for chained interactions.
		if(m_Target.m_ForceWalk) m_MoveType = MoveType.WALK;

		// m_Using is incremented after CheckNext, so the increment and the later decrement land on
		// the same final target.
		CheckNext();
		m_Target.m_Using++;

		m_WasPreviouslyIgnoringInput = m_AIEntity.m_IsIgnoringInput;

		if(_allocateBI)
		{
			AssignIData();


			// Without a slot the state waits: Update retries allocation after 1 second, and the UI
			// interface stays unset until DoPop looks it up.
			if(m_iData == null) // we have no idata so wait until we do and carry on
			{
				if(DebugOptions.ms_DebugEnabled)
					Log(" wait for iData to become availabale");
				m_Timer = 1.0f;
			}
			else // we got an iData 
			{
				m_UIEntityInterface = m_Owner.GetComponent<UIEntityInterface>();
				// The timer broadcast key is built from this entity's ID plus a fixed suffix, so
				// each entity gets its own timer channel.
				if(m_Target.m_ShowTimer)
					m_BroadcastIDTimer = ValueBroadcaster.GetIDIndex(m_AIEntity.m_UID.GetID() + "_Timer_01");

				m_StartPosTransform = m_iData.m_StartPoint;
			}
		
		}

		if(DebugOptions.ms_DebugEnabled)
        {
			if(m_Target.GetComponent<StatsChanger>() != null)
			{
				int index = 0;
				foreach(float v in m_AIEntity.m_Stats.m_ChangingStats)
				{
					float vv = v;
					Log(string.Empty + index + " Stat: "+vv);
					index++;
				}
			}
        }
	}

	/// <summary>
	/// Returns null when saving is disabled for this state, so no save entry is produced.
	/// </summary>
	public SaveStatesBase CreateSave()
	{
		if(!m_SaveEnabled)
		{
			return null;
		}

		SaveStateBasicInteract ssbi = new SaveStateBasicInteract(this);

		return ssbi;
	}

	/// <summary>
	/// Save record that names the target both by world position and by UID, since loading tries the
	/// position first.
	/// </summary>
	public class SaveStateBasicInteract : SaveStatesBase
	{
		public Vector3 m_Pos;
		public uint m_BasicInteractID;
		public bool m_TeleportToStart;
		public MoveType m_MoveType;

		public SaveStateBasicInteract()
		{
		}

		/// <summary>
		/// If the target has no UID, the record keeps its default field values and only an error is
		/// logged.
		/// </summary>
		public SaveStateBasicInteract(StateBasicInteraction parent)
		{
			UID uid = parent.m_Target.transform.GetComponent<UID>();
			if(uid == null)
			{
				Debug.LogError(parent.m_Target + " Basic Interact has no uid " + parent.m_Target.gameObject);
				return;
			}

			m_Pos = uid.transform.position;
			m_BasicInteractID = uid.GetID();
			m_TeleportToStart = parent.m_TeleportToStart;
			m_MoveType = parent.m_MoveType;
		}

		/// <summary>
		/// Looks the target up by position within the StatsChanger group when a non-zero position
		/// was saved, then falls back to the UID. Returns null if neither finds a
		/// BasicInteractable. The rebuilt state is created with teleport-to-start on, a slot
		/// reserved and network sending enabled.
		/// </summary>
		public override State CreateState(AIEntity _aie)
		{
			BasicInteractable target = null;
			UID uid = null;

			if(m_Pos != Vector3.zero)
			{
				uid = AIWorld.Get().FindGroupMemberAt(GroupID.StatsChanger, m_Pos);
			}

			if(uid == null)
			{
				uid = AIWorld.Get().GetUID(m_BasicInteractID);
			}

			if(uid == null || uid.GetComponent<BasicInteractable>() == null)
			{
				Debug.LogError(" Fail to find Job uid " + m_BasicInteractID + " pos " + m_Pos);
				return null;
			}

			target = uid.GetComponent<BasicInteractable>();
			StateBasicInteraction bi = new StateBasicInteraction(_aie.transform, target, true, m_MoveType, null, true, true);
			return bi;
		}
	}

	/// <summary>
	/// Snapshot of timers, phase, random value, slot index and the current animation on layer 0;
	/// the server builds it and UpdateBI applies it to another instance of this state.
	/// </summary>
	public struct NetworkData
	{
		public NetworkData(StateBasicInteraction _bi, int _iDataIndex)
		{
			m_TimeInteractionStarted = _bi.m_TimeInteractionStarted;
			m_TimeInteractionStartedSetByServer = _bi.m_TimeInteractionStartedSetByServer;
			m_InteractionTimeMax = _bi.m_InteractionTimeMax;
			m_AnimFinishedTimer = _bi.m_AnimFinishedTimer;
			m_Timer = _bi.m_Timer;
			m_TimerInteraction = _bi.m_TimerInteraction;
			m_State = _bi.m_State;
			m_DataIndex = _iDataIndex;
			m_LocalRand = _bi.m_LocalRand;

			AnimatorStateInfo asi = _bi.m_AIEntity.m_Animator.GetCurrentAnimatorStateInfo(0);
			m_AnimHash = asi.fullPathHash;
			m_AnimNormalisedTime = asi.normalizedTime;
		}

		public void UpdateBI(StateBasicInteraction _bi)
		{
			_bi.m_TimeInteractionStarted = m_TimeInteractionStarted;
			_bi.m_TimeInteractionStartedSetByServer = m_TimeInteractionStartedSetByServer;
			_bi.m_InteractionTimeMax = m_InteractionTimeMax;
			_bi.m_AnimFinishedTimer = m_AnimFinishedTimer;

			float prevtimer = _bi.m_Timer;
			_bi.m_Timer = m_Timer;
			_bi.m_TimerInteraction = m_TimerInteraction;
			_bi.m_LocalRand = m_LocalRand;
			_bi.m_AIEntity.SetAnimValueFloat(AIEntity.m_APRandom, m_LocalRand, false);

			_bi.m_State = m_State;

			if(DebugOptions.ms_DebugEnabled)
			{
				_bi.m_AIEntity.Log( _bi.GetName() + " UpdateBI state: " + _bi.m_State + " m_Timer " + _bi.m_Timer
				+ " dataIndex " + m_DataIndex);
			}

			// A receiver still counting down to retry slot allocation keeps its own timer when the
			// snapshot carries no slot index. Example: 0.4 seconds left locally, the server sends
			// 0 with index -1, and 0.4 is kept.
			if(prevtimer > 0)
			{
				if(m_DataIndex < 0)
				{
					_bi.m_Timer = prevtimer;
				}
			}

            // With a slot index, the receiver reserves that same slot so both sides share one
            // start point.
            if (m_DataIndex >= 0)
            {
                _bi.m_iData = _bi.m_Target.AllocSpecificInteractionData(m_DataIndex, _bi.m_AIEntity);
                _bi.m_StartPosTransform = _bi.m_iData.m_StartPoint;

                // The server state is already interacting, so the state is put back to waiting to
                // start, as StartInteraction only starts from there and sets interacting itself. It
                // is called with _checkNetStatus false. Without this, the client would wait for a
                // start confirmation that has already happened.
                if (_bi.m_State == InteractionState.interacting)
                {
					_bi.m_State = InteractionState.waitingToStart;
					_bi.StartInteraction(false);
                }
            }

            // Only targets whose first start trigger is "sit" get this correction. The client
            // jumps to the server's animation on layer 0, then stands one unit along the start
            // point's forward axis, turned 180 degrees from it.
            if (_bi.m_State == InteractionState.interacting
				&& _bi.m_Target != null
				&& _bi.m_Target.m_StartAnimTriggers != null
                && _bi.m_Target.m_StartAnimTriggers.Length > 0
                && _bi.m_Target.m_StartAnimTriggers[0] == "sit")
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    _bi.m_AIEntity.Log(_bi.GetName() + " UpdateBI set sit anim HardCoded : on Server was hash "
									   + m_AnimHash + " at time " + m_AnimNormalisedTime);
                }

                float fltime = m_AnimNormalisedTime;
                if(fltime < 0.1f) fltime = 0.1f;

                _bi.m_AIEntity.m_Animator.Play(m_AnimHash, 0, m_AnimNormalisedTime);
                Transform t = _bi.m_Target.GetStartPosition(_bi.m_iData, _bi.m_AIEntity);

                if (t != null)
                {
                    Quaternion correct = Quaternion.Euler(0, 180, 0);
                    _bi.m_AIEntity.Log(_bi.GetName() + " UpdateBI get target start point is " + t);
                    _bi.m_AIEntity.transform.position = t.position + t.forward;
                    _bi.m_AIEntity.transform.rotation = correct * t.rotation;
                }
                else
                {
                    _bi.m_AIEntity.Log(_bi.GetName() + " UpdateBI get target start point was null");

                }
            }
        }

		public float m_TimeInteractionStarted;
		public bool m_TimeInteractionStartedSetByServer;
		public float m_InteractionTimeMax;
		public float m_AnimFinishedTimer;
		public float m_Timer;
		public float m_TimerInteraction;
		public float m_LocalRand;
		public InteractionState m_State;
		public int m_DataIndex;
		public float m_AnimNormalisedTime;
		public int m_AnimHash;
	};

	/// <summary>
	/// On the server, resends the current snapshot with the reserved slot index, so a receiver
	/// allocates the same slot and, if already interacting, restarts through UpdateBI.
	/// </summary>
	public override void RecreateState()
	{
		if(NetworkServer.active)
		{
			m_AIEntity.SetAnimValueFloat(AIEntity.m_APRandom, m_LocalRand, false);

			NetworkData nd = new NetworkData(this, m_iData != null ? m_iData.m_Index : -1);	

			m_AIEntity.CallRpcIDStateBasicInteraction(m_NID, (m_Target != null) ? m_Target.GetComponent<UID>().GetSUID() : 0
				                                          , m_TeleportToStart, m_MoveType, nd, m_Owner.position, m_Owner.eulerAngles.y);
			m_Networked = true;
		}
	}

    /// <summary>
    /// Ends the interaction once unless the start was aborted. In that case DoPop still calls
    /// EndInteraction while m_Ended is false, and that call takes the abort branch.
    /// </summary>
    public override void OnForceStop()
    {
		if (!m_Ended && !m_AbortAtStart)
		{
			EndInteraction(false);
			m_Ended = true;
		}
	}

    /// <summary>
    /// Any resumption ends this state: an error is logged for states other than flee or look-at,
    /// and ForceStop runs either way.
    /// </summary>
    public override bool OnResume(State _state)
	{
		if(!(_state is StateFlee) && !(_state is StateLookAt))
		{
			LogError("only really expecting state flee to resume me");
		}

		ForceStop(); 

		return true;
	}

	/// <summary>
	/// Ends the interaction if still running and re-enables the character controller; an
	/// uncontrollable entity is crossfaded to the run blend tree so its animator leaves the
	/// interaction pose.
	/// </summary>
	public override void OnReplaced(State _state)
    {
		if(!(_state is StateFlee) && !(_state is StateLookAt))
		{
			LogError("only really expecting state flee to replace me got " + _state);
		}

		if (!m_Ended)
		{
			EndInteraction(false);
		}
		m_Target.EnableCharacterControllerIfRequired(m_AIEntity);
		if(!m_AIEntity.m_IsControllable)
        {
			m_AIEntity.CrossFadeTo("Run_State.Run_BlendTree", 0.2f); // after a delay, abort interaction, but we need animator restting to run
		}

		m_Ended = true;
	}

	/// <summary>
	/// Raises task importance, clears the step-out animation flag and refreshes abilities and input
	/// actions; this state's own query answers stay empty until m_State reaches interacting.
	/// </summary>
	public override void OnPush()
    {
		// Civilians at targets that do not stick them to the ground raise a counter on the
		// civilian, and the amount added here is tracked for DoPop.
		if(!m_Target.m_CivsStickToGround && m_AIEntity is CivilianAI)
		{
			m_AddedBasicInteractHack++;
			(m_AIEntity as CivilianAI).m_BasicInteractHack++;
		}
		
		SetTaskImportance(ActionPriority.Interacting);
		m_AIEntity.SetAnimValue(AIEntity.m_APstepOut, false, false);
		m_AIEntity.m_Abilities.UpdateAbilitiesToAllow();
		m_AIEntity.m_UID.UpdateInputActions();

	}

	/// <summary>
	/// The abort flag is set before ForceStop, so OnForceStop leaves the ending to EndInteraction's
	/// abort branch.
	/// </summary>
	void AbortInteractionAtStart()
	{
		m_AbortAtStart = true;
		ForceStop(); 
	}

    Coroutine m_WaitForServerStartInteract = null;
    /// <summary>
    /// Undoes what this state set up. It stops a pending server-start wait, drops this entity's
    /// start record on clients, stops the target's audio and returns the civilian counter. It
    /// resets drone altitude to 3, ends the interaction if nothing else has, re-enables the
    /// controller and clears the UI timer.
    /// </summary>
    protected override void DoPop()
	{
        if (m_WaitForServerStartInteract != null)
        {
            m_AIEntity.StopCoroutine(m_WaitForServerStartInteract);
        }

        if (!NetworkServer.active && m_Target != null)
		{
			m_Target.RemoveNIDHasStartedInteraction(m_AIEntity.m_UID.m_NetID.Value);
		}

        if( m_Target.m_AudioInstance.Active )
        {
            m_Target.m_AudioInstance.Stop();
        }

        if(m_AddedBasicInteractHack > 0  && m_AIEntity is CivilianAI)
		{
			(m_AIEntity as CivilianAI).m_BasicInteractHack -= m_AddedBasicInteractHack;
		}

		if(m_AIEntity is FlyingSimpleDroneAI)
			m_AIEntity.m_Locomotion.SetMaxAlt(3f);

        if (DebugOptions.ms_DebugEnabled)
            Log(" Basic Interact ended");

		if (!m_Ended)
		{
			EndInteraction(false);
		}
		m_Target.EnableCharacterControllerIfRequired(m_AIEntity);

		// The UI interface is only fetched in the constructor when a slot was free, so it may
		// still be null here.
		if(m_UIEntityInterface == null) m_UIEntityInterface = m_Owner.GetComponent<UIEntityInterface>();
		m_UIEntityInterface.ClearTimer();

		if(m_Target.m_InteractingSuspicion != 0 && m_AIEntity.m_BaseSuspicious == 50)
		{
			LogError(" still suspicious " + m_AIEntity.m_BaseSuspicious);
		}

	}

	/// <summary>
	/// Sets the start time locally unless a locked value already exists. A non-remote instance also
	/// locks the value through DoSetInteractionStartTime and sends it to clients. A remote client's
	/// own value stays provisional, because DoSetInteractionStartTime still accepts one later
	/// value.
	/// </summary>
	void SetInteractionStartTime(float t)
	{
		if(!m_TimeInteractionStartedSetByServer)
		{
			m_TimeInteractionStarted = t;        
		}     

		if(!SrNetworkManager.RemoteClient)
		{
			DoSetInteractionStartTime(t);
			m_AIEntity.CallRpcSetStateFloat(m_NID, t);
		}
	}

	/// <summary>
	/// First call wins: it sets the time and the flag, after which neither setter changes the time.
	/// </summary>
	public void DoSetInteractionStartTime(float t)
	{
		if(!m_TimeInteractionStartedSetByServer)
		{
			m_TimeInteractionStarted = t;        
			m_TimeInteractionStartedSetByServer = true;
		} 
	}

	/// <summary>
	/// Advances the phase when a GoToPoint or StateLerpToPoint child finishes; completions of other
	/// child types are ignored.
	/// </summary>
	public override void OnChildComplete(State _state)
	{
        if (DebugOptions.ms_DebugEnabled)
        {
		    Log(GetName() + " On Child COmplete  " + _state + " interaction state " + m_State);
        }

		if(m_AIEntity.m_Locomotion.GetNavStatus() != NavStatus.none)
		{
			LogError(" nav status must be none when OnChildComplete" + m_AIEntity.m_Locomotion.GetNavStatus());
		}

		if (_state.GetType() == typeof(GoToPoint) || _state.GetType() == typeof(StateLerpToPoint))
		{
			if(_state == m_Goto)
            {
				m_Goto = null;
            }

			if (m_State == InteractionState.movingToStart) 
			{
				// Arrival check: the vertical gap is ignored for flying drones or when under 1.5,
				// and stopping more than 3 units from the destination aborts. Example: stopping at
				// (2, 0.5, 2) for a goal at the origin flattens to (2, 0, 2), length about 2.83,
				// so the interaction starts.
				Vector3 dist = m_Owner.transform.position - m_LastGotoPos;
				if(m_AIEntity is FlyingDroneAI || Mathf.Abs(dist.y) < 1.5f)
				{
					dist.y = 0;
				}

				if(dist.magnitude> 3)
				{
					AbortInteractionAtStart();
					return;
				}

                if (DebugOptions.ms_DebugEnabled)
                {
				    Log(GetName() + " On Child COmplete  reached start Point " + _state);
                }

				StartInteraction(true, _state);

			}
			else if(m_State == InteractionState.interacting && m_Target.m_EndInteractionOnReachingWalkPoint)
			{
                if (DebugOptions.ms_DebugEnabled)
                {
				    Log(GetName() + " On Child COmplete  reached interaction " + _state);
                }

				// Here the walk to the walk point is the interaction itself, so arriving moves
				// straight to exiting and pushes the exit movement.
				m_State = InteractionState.exiting;
				PushGoTo();
			}
			else if(m_State == InteractionState.interacting && m_Target.m_PlayAnimsAfterMoveTo)
			{
                // ----------------------
                // new movement/Interaction logic branch
                // -----------------------

				m_InteractionTimeMax = m_LocalRand * (m_Target.m_MaxTime - m_Target.m_MinTime) + m_Target.m_MinTime;
				// This branch scales m_LocalRand directly between min and max, unlike
				// StartInteraction. Example: 0.25 with 5 to 15 seconds gives 7.5. The start time
				// is reset to arrival, so the limit counts from when the animation is triggered.
				SetInteractionStartTime(Manager.GameTime);
                if (DebugOptions.ms_DebugEnabled)
                {
					Log(" play anims after arrive at moveto timeMax: " + m_InteractionTimeMax);
				}

				m_Target.TriggerInteractionAnim(m_AIEntity);
			}
			else if (m_State == InteractionState.exiting)
			{
                if (DebugOptions.ms_DebugEnabled)
                {
				    Log(GetName() + " On Child COmplete  state is exiting "+_state + " m_Ended " + m_Ended);
                }

				// EndInteraction runs from here at most once, guarded by m_Ended.
				if (!m_Ended)
				{
					EndInteraction(true);
				}
				else
				{
                    if (DebugOptions.ms_DebugEnabled)
                    {
					    Log(" do nothing ");
                    }
				}

			}
		}
	}

	/// <summary>
	/// Follows the target's next links while skipping ahead is enabled and the next target is
	/// interactable for this entity, so the state settles on the furthest available link, one
	/// recursive step per link.
	/// </summary>
	void CheckNext()
	{
        if (DebugOptions.ms_DebugEnabled)
        {
            if (m_Target.GetNext() != null)
            {
                Log(GetName() + "Check next: " + m_Target.GetNext().name);
            }
        }

		if (m_Target.GetNext() != null && m_Target.m_SkipToNextIfAvailable && m_Target.GetNext().IsInteractable(m_AIEntity))
        {
            if (DebugOptions.ms_DebugEnabled)
                Log(GetName() + "next is valid use it: " + m_Target.GetNext().name);
            m_Target = m_Target.GetNext();
			CheckNext();
		}
	}

	/// <summary>
	/// Runs when the start delay elapses and only acts when the target has a walk-to point: it
	/// pushes the interacting-phase movement and tells the target to start after the delay.
	/// </summary>
	void StartDelayedInteraction()
	{
        if (DebugOptions.ms_DebugEnabled)
        {
			m_AIEntity.Log(GetName() + " StartDelayedInteraction " + m_Target);
        }

		Transform walkTo = m_Target.GetWalkToPosition(m_iData, m_AIEntity);
		if(walkTo != null)
		{
			PushGoTo();
			m_Target.StartInteractionAfterDelay(m_iData, m_AIEntity);
		}
	}

    /// <summary>
    /// Client-side poll, every 0.1 seconds, until the target holds this entity's start record and a
    /// slot is reserved. The record check is latched in serverStarted because it also removes the
    /// record, so it must not run again once found. Slot allocation is retried while the target is
    /// interactable. It then starts with checks off and clears the handle so Update resumes.
    /// </summary>
    IEnumerator WaitForServerStartInteraction(string _completed)
    {
        bool serverStarted = false;
        while (!(serverStarted = serverStarted || m_Target.CheckNIDHasStartedInteractionAndRemove(m_AIEntity.m_UID.m_NetID.Value, _completed))
               || m_iData == null)
        {
            yield return new WaitForSeconds(0.1f);
            if (m_iData == null && m_Target.IsInteractable(m_AIEntity))
            {
                if (DebugOptions.ms_DebugEnabled)
                {
                    m_AIEntity.Log(GetName() + " WaitForServerStartInteraction:: try alloc idata " + m_Target);
                }

                AssignIData();
            }
        }

        if (DebugOptions.ms_DebugEnabled)
        {
            m_AIEntity.Log(GetName() + " WaitForServerStartInteraction:: Start Interaction" + m_Target);
        }

        StartInteraction(false);
        m_WaitForServerStartInteract = null;
    }

    public bool m_ServerStartedInteraction = false;
    /// <summary>
    /// Set once a networked start was confirmed or announced; after that a client refuses another
    /// checked start.
    /// </summary>
    public bool m_DidStartInteraction = false;
    /// <summary>
    /// Returns false when the start must wait: a client awaiting the server, no slot, or a delay
    /// imposed by the target. Returns true otherwise, including when the phase is already past
    /// starting, where only the ignore-input flag may change.
    /// </summary>
    bool StartInteraction(bool _checkNetStatus = true, State _completed = null)
	{
        if (m_Target != null && !_checkNetStatus)
        {
            // When the net status is not checked here, any leftover confirmation record for this
            // entity is removed on entry.
            m_Target.RemoveNIDHasStartedInteraction(m_AIEntity.m_UID.m_NetID.Value);
        }

        if (m_Target.m_IgnoreInput)
        {
            m_AIEntity.m_IsIgnoringInput = true;
        }

        if (DebugOptions.ms_DebugEnabled)
        {
			m_AIEntity.Log( " StartInteraction state:"+ m_State+" m_Target "
                            +m_Target);
        }



        if (m_State == InteractionState.movingToStart 
            || m_State == InteractionState.waitingToStart)
		{
			// For a networked state with checks on, the server tells clients the start happened. A
			// client proceeds only if the target already holds the server's record for it;
			// otherwise a coroutine waits and calls back here with checks off.
			if (_checkNetStatus)
			{

                if (m_Networked)
				{
                    if (!NetworkServer.active)
                    {
                        if (m_DidStartInteraction)
                        {
                            return false;
                        }

                        bool hasStarted = m_Target.CheckNIDHasStartedInteractionAndRemove(
                            m_AIEntity.m_UID.m_NetID.Value
                            , (_completed != null) ? "completed state: " + _completed.GetName() : string.Empty );

                        if (!hasStarted)
                        {
                            if (m_WaitForServerStartInteract != null)
                            {
                                Debug.LogError(" We have allready started waiting "
                                    + "CheckNIDHasStartedInteractionAndRemove player " +
                                    m_AIEntity.m_UID.m_NetID.Value
                                    + " completed state: "
                                    + (_completed != null ? _completed.GetName() : string.Empty)
                                    );
                            }
                            else
                            {
                                if (DebugOptions.ms_DebugEnabled)
                                {
                                    Log(" StartInteraction:: Client must wait for server to allow Interaction "
                                    + "timer: " + m_Timer + " " );
                                }

                                m_WaitForServerStartInteract = m_AIEntity.StartCoroutine(
                                    WaitForServerStartInteraction(
                                        (_completed != null) ? _completed.GetName() : string.Empty )
                                    );
                            }

                            return false;
                        }
					}
                    else
                    {
                        m_AIEntity.CallRpcStartInteractionForBasicInteract(
                            m_Target.GetComponent<UID>().GetSUID() );
                    }

                    m_DidStartInteraction = true;
                }
			}

                if ( m_AIEntity.m_Locomotion.GetNavStatus() != NavStatus.none )
				{
					LogError(" nav status must be none when OnChildComplete" + m_AIEntity.m_Locomotion.GetNavStatus());
				}



                if (m_iData == null)
                {
                    VelleZo.LogErrorSQL(GetName() + " SRC660 StartInteraction:: iData is null for " + m_AIEntity + " BI " +
                                     Utils.fullname(m_Target.transform), null);
                    Log(GetName() + " SRC660 StartInteraction:: iData is null for " + m_AIEntity + " BI " +
                                     Utils.fullname(m_Target.transform) + Utils.GetStackTrace(5));

                    m_AIEntity.DebugDumpMe();
                    return false;
                }

                // The phase is set before asking the target, so a refused start still counts as
                // interacting and Update runs the delay countdown instead of walking again.
                m_State = InteractionState.interacting;
				if(!m_Target.StartInteraction(m_iData, m_AIEntity, out m_TimerInteraction, this))
				{
                    if (DebugOptions.ms_DebugEnabled)
                    {
					    Log(m_AIEntity.name + " Start Interaction delay " + m_TimerInteraction + " @time " 
						    + Time.timeSinceLevelLoad + " idata users " + m_iData.m_InUseCount);
                    }
					return false;
				}

                // The fractional part of m_LocalRand times 100 picks a point between the target's
                // min and max times. Example: 0.123 gives 12.3, fraction 0.3, so with 5 to 15
                // seconds the length is 8 seconds.
                float fPrcnt = m_LocalRand * 100.0f; // add extra offset for arguements sake
                fPrcnt %= 1.0f;
				m_InteractionTimeMax = fPrcnt * (m_Target.m_MaxTime - m_Target.m_MinTime) + m_Target.m_MinTime;
                if (DebugOptions.ms_DebugEnabled)
                {
					Log("StartInteraction set m_InteractionTimeMax: "
						+ m_InteractionTimeMax + " m_LocalRand: " + m_LocalRand);
                }
				SetInteractionStartTime(Manager.GameTime);

				// start goto
				Transform walkTo = m_Target.GetWalkToPosition(m_iData, m_AIEntity);
				// Targets with a walk-to point move the entity during the interaction; PushGoTo
				// takes its interacting branch because the phase is already set.
				if(walkTo != null)
				{
					PushGoTo();
				}
		}

		return true;
	}

	override public string ExtraDebugInfo()
	{
		return m_Target.name + " " + m_State + " using: " + m_Target.m_Using;
	}

	/// <summary>
	/// Decrements the target's m_Using first on every path, including the abort, to balance the
	/// constructor's increment.
	/// </summary>
	public void EndInteraction(bool successfully)
	{
		m_Target.m_Using--;

		// An aborted start skips stats, end animations and chaining, and lets the target undo its
		// own start.
		if(m_AbortAtStart)
		{
            m_Ended = true;

            m_Target.AbortInteractionAtStart(m_iData, m_AIEntity);
			return;
		}
        if (DebugOptions.ms_DebugEnabled)
        {
			Log(GetName() + " EndInteraction using:" + m_Target.m_Using+" successfully " + successfully);
        }

        m_Ended = true;
		// Finished makes the next Update return false unless the target wants an end animation,
		// which switches to waitforexitanim below.
		m_State = InteractionState.finished;

        if (DebugOptions.ms_DebugEnabled)
        {
            Log("End Interaction succes: " + successfully + " next? " + m_Target.GetNext());
        }

		// Stats are applied whether or not the interaction succeeded.
		if(m_Target.GetComponent<StatsChanger>() != null)
        {
			m_Target.GetComponent<StatsChanger>().ApplyStatsChanger(ref m_AIEntity.m_Stats, m_AIEntity);
        } 


		bool waitfoEndAnim = m_Target.EndInteraction(m_iData, m_AIEntity, successfully);
		if (waitfoEndAnim)
		{
			m_State = InteractionState.waitforexitanim;
			m_AnimFinished = false;
			m_AnimFinishedTimer = 0;
            if (DebugOptions.ms_DebugEnabled)
            {
			    Log(" wait for end anim event " + m_Target.m_WaitForEndAnimToFinish);
            }
		}
		else if(successfully && m_Target.GetNext() != null)
		{
			// Chaining only follows a successful end. The input flag is not restored here because
			// the next state carries the saved value forward.
			EndAndGotoNextBI();
		}
		else if(m_WasPreviouslyIgnoringInput != m_AIEntity.m_IsIgnoringInput)
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				Log("m_WasPreviouslyIgnoringInput, No Chain of next: " + successfully + " next? " + m_Target.GetNext());
			}
			m_AIEntity.m_IsIgnoringInput = m_WasPreviouslyIgnoringInput;
		}
		else
		{
            if (DebugOptions.ms_DebugEnabled)
            {
			    Log("No Chain of next: " + successfully + " next? " + m_Target.GetNext());
            }
		}


		if(m_BroadcastIDTimer >= 0)
        {
			ValueBroadcaster._Broadcast(m_BroadcastIDTimer, 0);
			m_UIEntityInterface.ClearTimer();
		}

		m_BroadcastIDTimer = -1;

		// Targets that ask for it get the entity snapped to the floor found by GetFloorPosRayCast,
		// with an error logged when none is found.
		if(m_Target.m_RaycastForFloorOnComplete)
		{
			Vector3 pos = m_Owner.transform.position;
			if(AIEntity.GetFloorPosRayCast(ref pos, 1f))
			{
				m_AIEntity.Teleport(pos);
			}
			else
			{
				LogError("failed to find floor after DirectMovement, such as exiting a wonka door BasicInteract: " + Utils.fullname(m_Target.transform));
			}
		}
	}

	/// <summary>
	/// Replaces this state with one for the next target. The new state is not announced to clients,
	/// moves at RUN and reserves a slot. It inherits whether this target lerped the entity and the
	/// input flag from before the chain; input ignoring is switched only when the two targets
	/// disagree.
	/// </summary>
	void EndAndGotoNextBI()
	{
		BasicInteractable next = m_Target.GetNext();
        if (DebugOptions.ms_DebugEnabled)
        {
            Log("chain next interact " + next);
        }
		StateBasicInteraction bi = new StateBasicInteraction(m_Owner, next, false, MoveType.RUN, null, false, true);
		bi.m_WeLerpedHere = m_Target.m_LerpMovement;
		ReplaceState(bi);
		bi.m_WasPreviouslyIgnoringInput = m_WasPreviouslyIgnoringInput;
		if(next.m_IgnoreInput != m_Target.m_IgnoreInput)
		{
			m_AIEntity.m_IsIgnoringInput = next.m_IgnoreInput;
		}
	}

	/// <summary>
	/// Starts movement for the current phase: to the start point, to the walk-to point while
	/// interacting, or to the end point when exiting. Each moving case adds a child whose
	/// completion returns to OnChildComplete.
	/// </summary>
	void PushGoTo()
	{
        if (DebugOptions.ms_DebugEnabled)
        {
            Log("PushGoto-State: " + m_State + " next goto " + m_Target.name + Utils.GetStackTrace(4));
        }

        if (DebugOptions.ms_DebugEnabled)
        {
			if(m_AIEntity.m_Locomotion.GetNavStatus() != NavStatus.none)
			{
				Log(" nav status ideally will  be none when starting lerp" 
                    + m_AIEntity.m_Locomotion.GetNavStatus() 
                    + " interaction state: " + m_State);
			}
        }

		if (m_State == InteractionState.movingToStart) 
		{
            if (DebugOptions.ms_DebugEnabled)
            {
                Log("Push Goto Start point of basic interaction");
            }

			// Only one start walk may exist at a time; a second request is logged and ignored.
			if(FindChild(typeof(GoToPoint)) == null)
			{


				Transform startPos = m_StartPosTransform;

				if(startPos != null)
				{
                    
                    // Teleport mode lands on the floor found by raycast, unless the previous
                    // chained target lerped the entity here. In that case the exact start position
                    // is used, and navmesh is ignored when the target disables the collider. The
                    // interaction then starts within this same call.
                    if (m_TeleportToStart || m_Target.m_TeleportToStartPoint)
					{

						Vector3 pos = startPos.position;
						if(m_WeLerpedHere || AIEntity.GetFloorPosRayCast(ref pos, 2f))
						{
							if(m_WeLerpedHere && m_Target.m_DisableCollider && m_AIEntity.m_Locomotion is StateLocomotion)
							{
								(m_AIEntity.m_Locomotion as StateLocomotion).m_ignoreNavMesh = true;
							}

							m_AIEntity.Teleport(pos);
						}
						else
						{
							LogError(" we failed to find floor at the teleport position" + startPos.position);
							VelleZo.DrawSphereP(startPos.position, 0.2f, Color.magenta, default(DebugLineType), 50f);
						}

						if(m_Target.m_requiresOrientation)
						{
							if(m_Target.m_requiresOrientationReverseStartPoint)
							{
								m_AIEntity.FaceDirectionInstant(-startPos.forward);
							}
							else
							{
								m_AIEntity.FaceDirectionInstant(startPos.forward);
							}
						}



						StartInteraction();

					}
					else
					{

						m_LastGotoPos = startPos.position;
						m_Goto = new GoToPoint(m_Owner, m_INavAgent, startPos.position, 0f, m_MoveType);
						if(m_Target.m_requiresOrientation)
						{
							if(m_Target.m_requiresOrientationReverseStartPoint)
							{
								m_Goto.EndFacing(-startPos.forward);
							}
							else
							{
								m_Goto.EndFacing(startPos.forward);
							}
						}
						AddChild(m_Goto);
					}


				}
                else
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log(GetName() + " start point is null start interaction");
                    }

                    // No start point means nothing to walk to, so the interaction starts where the
                    // entity stands.
                    StartInteraction();
                }
			}
			else
			{
				LogError(GetName() + "Push Goto Start point of basic interaction but allready have gotopoint as child");
			}
		}
		else if(m_State == InteractionState.interacting)
		{
			Transform walkTo = m_Target.GetWalkToPosition(m_iData, m_AIEntity);
            if (DebugOptions.ms_DebugEnabled)
            {
			    Log(" " + m_State + " moveto target " + walkTo + " target: " + walkTo + " lerp " + m_Target.m_LerpMovement);
            }
			if(walkTo != null)
			{
				// Lerp movement uses the target's speed and is not stored in m_Goto, so neither
				// SetMoveType nor the Update wait on m_Goto covers it, and no arrival distance is
				// checked afterwards.
				if(m_Target.m_LerpMovement)
				{
					float moveSpeed = m_Target.GetLerpMovementSpeed(m_iData, m_AIEntity);

					StateLerpToPoint gtp = new StateLerpToPoint(m_Owner, m_INavAgent, walkTo.position, moveSpeed, 0f);
					if(m_Target.m_requiresOrientation)
					{
						gtp.EndFacing(walkTo.forward);
					}
					AddChild(gtp);
				}
				else
				{
					m_LastGotoPos = walkTo.position;
					m_Goto = new GoToPoint(m_Owner, m_INavAgent, walkTo.position, 0f, m_MoveType, m_Target.m_DisableCollider);
					if(m_Target.m_requiresOrientation)
					{
						m_Goto.EndFacing(walkTo.forward);
					}

					AddChild(m_Goto);
				}
			}
			// else nothing to walkto
		}
		else if(m_State == InteractionState.exiting)
		{
            if (DebugOptions.ms_DebugEnabled)
            {
			    Log(GetName() + " start exit");
            }


			Transform exit = m_Target.GetEndPoint(m_iData, m_AIEntity);
			if(exit != null)
			{
				// Teleporting to the end point ends the interaction first and then moves and turns
				// the entity; with no end point at all, the interaction ends in place.
				if(m_Target.m_TeleportToEndPoint)
				{
					EndInteraction(true);
					m_AIEntity.Teleport(exit.position);
					if(m_Target.m_requiresOrientation)
					{
						m_AIEntity.FaceDirectionInstant(exit.forward);
					}
				}
				else
				{
					m_LastGotoPos = exit.position;
					m_Goto = new GoToPoint(m_Owner, m_INavAgent, exit.position, 0f, m_MoveType, m_Target.m_DisableColliderOnExit);
					if(m_Target.m_requiresOrientation)
					{
						m_Goto.EndFacing(exit.forward);
					}
					AddChild(m_Goto);
				}
			}
			else 
			{
				EndInteraction(true);
			}
		}
	}

	/// <summary>
	/// Order matters. A pending server-start wait or a busy GoToPoint suspends everything, the
	/// start delay runs before slot retries, and the phase switch runs only when both timers are
	/// idle. Returns false only when finished or in an unknown phase.
	/// </summary>
	public override bool Update()
	{
        if (m_WaitForServerStartInteract != null)
        {
            return true;
        }

		if(m_Goto != null && m_Goto.HasChildren())
        {
			return true;
        }

		if(m_AIEntity is FlyingDroneAI)
			m_AIEntity.m_Locomotion.SetMaxAlt(2.0f);

		if(m_TimerInteraction > 0)
		{
			m_TimerInteraction -= Time.deltaTime;
			if(m_TimerInteraction < 0)
			{
				StartDelayedInteraction();
			}
			return true;
		}

		// Slot retry: on expiry a slot is requested again if the target is interactable; if none
		// comes, the next attempt follows 0.5 seconds later. Example: starting without a slot, the
		// first retry comes after about one second, then every half second.
		if(m_Timer > 0)
		{
			m_Timer -= Time.deltaTime;
            if (DebugOptions.ms_DebugEnabled 
                && Time.deltaTime > 0.01f)
            {
                m_AIEntity.Log(" count down timer for IData " + m_Timer);
            }

			if (m_Timer < 0)
			{
                if (DebugOptions.ms_DebugEnabled)
                {
					Log(m_AIEntity.name + " Timer Expired go go go @time " + Time.timeSinceLevelLoad);
                }

				if(m_iData == null 
                    && m_Target.IsInteractable(m_AIEntity))
                {
					AssignIData();
                }

				if(m_iData == null)
				{
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log(m_AIEntity.name + " wait another half second to retry ");
                    }

					m_Timer = 0.5f;
				}
				else
				{
					m_StartPosTransform = m_iData.m_StartPoint;
				}
			}
			return true;
		}
		else if(m_iData == null)
		{
			VelleZo.LogError(m_AIEntity.name + " we never allocated an iData", m_Owner.gameObject);
		}

		if (DebugOptions.ms_DebugEnabled)
		{
			DEBUG_text.SetText(DebugPage.State, m_Owner, "StateBasicInteraction state: " + m_State);
		}


		switch(m_State)
		{
		case InteractionState.movingToStart:
			MovingLogic();
		break;
		case InteractionState.interacting:
			InteractingLogic();
		break;
		case InteractionState.exiting:
			break;
		case InteractionState.waitforexitanim:
			WaitForExitAnimLogic();
			break;
		case InteractionState.finished:
            if (DebugOptions.ms_DebugEnabled)
                Log(" Basic Interaction Finished ");
            m_INavAgent.Warp(m_Owner.position);
			return false;
		default:
			return false;
		}

		return true;
	}

	/// <summary>
	/// Asks the target for the closest free slot, and the target also writes the wait before the
	/// next attempt into m_Timer; the start point follows the slot when one is given.
	/// </summary>
	void AssignIData()
	{
		m_iData = m_Target.AssignObjectToClosestPoint(m_AIEntity, out m_Timer);
        if (DebugOptions.ms_DebugEnabled)
        {
            m_AIEntity.Log(" assign I Data " + m_iData+ " timer " + m_Timer + Utils.GetStackTrace(4));
        }


        if (m_iData != null)
        {
			m_StartPosTransform = m_iData.m_StartPoint;
        }
    }

	/// <summary>
	/// Finishes on the end animation event or, when the target sets a positive timeout, after that
	/// many seconds; a zero timeout waits for the event alone. Example: a 2 second timeout with
	/// 0.02 second frames finishes around the 101st frame.
	/// </summary>
	void WaitForExitAnimLogic()
	{
		m_AnimFinishedTimer += Time.deltaTime;

		if(m_Target.m_EnableRootMotion)
		{
			m_AIEntity.SetRootMotion(true, false);
		}

		if(m_AnimFinished || (m_Target.m_WaitForEndAnimToTimeOut > 0 && m_AnimFinishedTimer > m_Target.m_WaitForEndAnimToTimeOut))
		{
			m_State = InteractionState.finished;
			m_Target.EnableCharacterControllerIfRequired(m_AIEntity);

            if (DebugOptions.ms_DebugEnabled)
            {
				Log(" anim finished so enable character controller and proceed to fininsh");
            }

			// The next target is chained from here only when an exit animation was awaited;
			// otherwise EndInteraction already chained or restored input.
			if(m_Target.GetNext() != null)
			{
				EndAndGotoNextBI();
			}
			else
			{
				m_AIEntity.m_IsIgnoringInput = m_WasPreviouslyIgnoringInput;
			}
		}
	}

	/// <summary>
	/// Pushes the start movement when no child is running; while walking, a single-user target
	/// taken by someone else ends this state early.
	/// </summary>
	void MovingLogic()
	{
		if(!HasChildren())
		{
			PushGoTo();
		}
		else if(!m_Target.m_MultipleSimultaneousUsers && m_Target.IsInUse(false, true, m_AIEntity))
		{
			ForceStop(); // expedite end to nope
		}
	}

	/// <summary>
	/// Returns the remaining fraction of the interaction, from 1 at start down to 0, and 1 when
	/// there is no time limit. Example: limit 8 seconds with 2 elapsed gives 0.25 elapsed and
	/// returns 0.75.
	/// </summary>
	public float GetInteractionTimer(){
		float elapsedPrcnt = 0;
		if(m_InteractionTimeMax > 0)
		{
			float elapsedTime = Manager.GameTime - m_TimeInteractionStarted;
			elapsedPrcnt = Mathf.Clamp01(elapsedTime / m_InteractionTimeMax);
		}
		return 1 - elapsedPrcnt;
	}

	/// <summary>
	/// Returns true when the interaction should end: an animation finished, StopInteraction was
	/// called, the target asks to finish, or the time limit passed. While a next target exists but
	/// is not interactable, it returns false before the time check, so the entity stays past its
	/// limit until that target frees up.
	/// </summary>
	public bool InteractionLogic(BasicInteractable.InteractionData iData, AIEntity aie, bool _errorOnTimeout = false)
	{

		if(m_AnimFinished)
        {
			return true;
        }

		m_Target.InteractionLogic(aie);

		float elapsedTime = Manager.GameTime - m_TimeInteractionStarted;

		if(m_BroadcastIDTimer >= 0 && m_InteractionTimeMax > 0)
        {
			float r = GetInteractionTimer();
			ValueBroadcaster._Broadcast(m_BroadcastIDTimer, r);
			// The UI gets the elapsed fraction while the broadcaster sends the remaining fraction.
			m_UIEntityInterface.SetTimer(1 - r, TimerIcons.Hacking);
		}

		if(m_StopInteraction || m_Target.ShouldFinishInteraction(aie, iData))
		{
			return true;
		}

		if(m_Target.GetNext() != null && !m_Target.GetNext().IsInteractable(m_AIEntity))
		{
			return false;
		}


		if(elapsedTime >= m_InteractionTimeMax && m_InteractionTimeMax > 0) // zero means forever
		{
            if (DebugOptions.ms_DebugEnabled)
            {
				Log("InteractionLogic Timer exceeded  m_InteractionTimeMax: " 
					+ m_InteractionTimeMax + " m_LocalRand: " + m_LocalRand);
            }

			if(_errorOnTimeout)
			{
				Debug.LogError(m_Target + " basic Interact has a dodgy timeout? ", m_Target.gameObject);
				LogError(m_Owner + " InteractionLogic timeout probably never naved out of spawn point");
			}
			return true;
		}

		return false;
	}

	/// <summary>
	/// When InteractionLogic reports done, moves to exiting and pushes the walk to the end point,
	/// or ends at once when there is none.
	/// </summary>
	void InteractingLogic()
	{
		if(InteractionLogic(m_iData, m_AIEntity,m_State == InteractionState.movingToStart))
		{
			m_State = InteractionState.exiting;
			PushGoTo();
		}
	}

	public void OnPoppedCallback(State _state)
	{
		// child was passive so not poped, external object has no care.
		// do nothing
	}

	/// <summary>
	/// Animation events go to HandleMsgAnimFinished and then fall through to the collider check
	/// below. Cover actions return false. Shunts and shots return true early for Resistance members
	/// and their enemies, and shots also for ignore-input targets.
	/// </summary>
	public override bool HandleMessage(Message _msg)
	{
		switch(_msg.m_Type)
		{
		case EventMessageType.ANIM_EVENT:
		case EventMessageType.ANIM_FINISHED:
			{
				HandleMsgAnimFinished(_msg);
			}
			break;
		case EventMessageType.ACTION_CHANGE_COVER: 
		case EventMessageType.ACTION_CHANGE_COVER_SPRINT: 
			{
				return false;
			}
		case EventMessageType.SHUNTED:
			{
				// A shunt quits only when the target says so; either way the message returns true.
				if(m_AIEntity.m_Group == GroupID.Resistance || m_AIEntity.IsEnemy(GroupID.Resistance))
				{
					return true; // ignore
                }

                if (m_Target.m_QuitOnShunt)
                {
					ForceStop();
				}

				return true;

			}
		case EventMessageType.SHOT_FIRED:
		case EventMessageType.PERSON_SHOT:
		case EventMessageType.PERSON_KILLED:
		case EventMessageType.BEEN_SHOT:
            {
				if(m_AIEntity.m_Group == GroupID.Resistance || m_AIEntity.IsEnemy(GroupID.Resistance)
                    || (m_Target != null && m_Target.m_IgnoreInput))
				{
					return true; // ignore
				}
			}
			break;
		}

		// For messages not settled above, targets with a disabled collider or the Ignore flag
		// return true unless they carry a StatsChanger; all others return false.
		if(m_Target.m_DisableCollider || m_Target.m_Ignore )
		{
			if(m_Target.GetComponent<StatsChanger>() != null)
            {
				return false;
            }
            return true;
		}

		return false;
	}

	/// <summary>
	/// The during-interaction animation name counts in any phase, the end animation name only in
	/// waitforexitanim, so an end event that arrives early does not satisfy the exit wait.
	/// </summary>
	void HandleMsgAnimFinished(Message _msg)
	{
		if (DebugOptions.ms_DebugEnabled)
		{
			Log(" check anim finished flag " + _msg.m_String + " ==?  " + m_Target.m_WaitForAnimToFinish + " or " + m_Target.m_WaitForEndAnimToFinish);
		}
		if (_msg.m_String == m_Target.m_WaitForAnimToFinish)
		{
			m_AnimFinished = true;
		}
		if (_msg.m_String == m_Target.m_WaitForEndAnimToFinish && m_State == InteractionState.waitforexitanim)
		{
            if (DebugOptions.ms_DebugEnabled)
            {
				Log(" finish event for end anim");
            }
			m_AnimFinished = true;
		}
	}

	/// <summary>
	/// While interacting, ORs together the disallowed-action masks of every query on the target's
	/// object; other phases mask nothing. Example: masks 0b0101 and 0b0011 give 0b0111.
	/// </summary>
	public int GetActionsNotAllowed()
	{
		int v = 0;
		if(m_Target != null && m_State == InteractionState.interacting)
		{
			UID.IInputActionQuery[] inputQueries = m_Target.gameObject.GetInterfaces<UID.IInputActionQuery>();
			if(inputQueries != null)
			{
				for(int i = 0; i <inputQueries.Length; i++)
                {
                    if (DebugOptions.ms_DebugEnabled)
                    {
                        m_AIEntity.Log("StateBasicInteract:: UpdateInputActions mask out " + inputQueries[i].GetActionsNotAllowed() + " iiaq " + inputQueries[i]);
                    }

                    v |= inputQueries[i].GetActionsNotAllowed();
				}
			}
		}

		return v;
	}

	/// <summary>
	/// While interacting, returns the abilities allowed by every query on the target's object as an
	/// intersection, or null when not interacting or no query exists. Example: {1, 2, 3} and {2, 3,
	/// 4} leave {2, 3}.
	/// </summary>
	public List<int> GetAbilitiesToAllow()
	{
		List<int> v = null;
		if(m_Target != null && m_State == InteractionState.interacting)
		{
			IAbilitiesToAllowQuery[] abilitiesQueries = m_Target.gameObject.GetInterfaces<IAbilitiesToAllowQuery>();
            foreach(IAbilitiesToAllowQuery iiaq in abilitiesQueries)
			{
				List<int> a = iiaq.GetAbilitiesToAllow();
				if(v == null )
				{
					v = a;
				}
				else
				{
					for(int i = v.Count-1; i >=0 ; i--)
					{
						if(!a.Contains(v[i]))
						{
							v.RemoveAt(i);
						}
					}
				}
			}
		}
		
		return v;
	}

	/// <summary>
	/// Only the interacting phase carries the target's suspicion; walking to or from it adds none.
	/// </summary>
	public override float GetSuspicion()
	{
		if (m_State == InteractionState.interacting)
		{
			return m_Target.m_InteractingSuspicion;
		}
		else
		{
			return 0;
		}
	}

    bool m_StopInteraction = false;
	/// <summary>
	/// Requests an early end: InteractionLogic sees the flag on the next interacting Update and the
	/// state moves to exiting.
	/// </summary>
	public void StopInteraction()
    {
		m_StopInteraction = true;
    }

	/// <summary>
	/// Only affects an active GoToPoint. The server forwards a local change to clients, while
	/// changes received from the network are applied without resending.
	/// </summary>
	public void SetMoveType(MoveType moveType, bool _fromNet)
	{
		if (m_Goto != null)
        {
            if (DebugOptions.ms_DebugNetEnabled)
            {
                m_AIEntity.NetLog(GetName() + " SetMoveType " + moveType
                                  + " from net " + _fromNet);
            }


            if (NetworkServer.active && !_fromNet)
            {
                m_AIEntity.CallRpcIDStateBasicInteractUpdateMoveType(m_NID, moveType);
            }

            m_Goto.UpdateMoveType(moveType);
        }
		
	}
}
