/*
 * An AI state in which the owner escorts an arrested target back toward its arrest group's
 * position, then finishes with a melee kick. On the server, the constructor mirrors the state to
 * clients by RPC and pushes a GoToTransform toward the target. When that child completes,
 * StartFollowPerp pushes a FollowState that trails the target. Update then checks that the target
 * still carries StateArrested, counts resist time and restarts stalled following. Within 7 units
 * of the group's position, it either ends the state or adds a final approach whose completion
 * starts the melee. The "Melee" animation event applies the kick damage once. On client-only
 * instances the constructor, Update and OnChildComplete return early, so no movement logic runs
 * there.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class StateEscortToPoint : State
{
	public StateEscortToPoint(AIEntity _owner, AIEntity _target, float _radius, ArrestGroup _arrestGroup) : base(_owner.transform, false, 0f)
	{
		if (NetworkServer.active)
		{
			// The RPC sends 0 as the target id when _target is null.
			this.m_AIEntity.CallRpcIDStateEscortToPoint(this.m_NID, (!(_target == null)) ? _target.m_UID.GetNID() : 0u, _radius);
			this.m_Networked = true;
		}
		this.m_ArrestGroup = _arrestGroup;
		this.Log(" Start escort " + _target);
		if (this.m_ArrestGroup != null)
		{
			this.m_ArrestGroup.Log(string.Concat(new object[]
			{
				_owner,
				" start esort perp ",
				_target
			}), 0);
		}
		this.m_Target = _target;
		this.m_ForceKill = false;
		// On clients the constructor ends here, so movement children are only ever created on the
		// server.
		if (NetworkClient.active && !NetworkServer.active)
		{
			return;
		}
		GoToTransform state = new GoToTransform(this.m_Owner, this.m_AIEntity.m_Locomotion, _target.transform, _radius, 3f, Vector3.zero, MoveType.RUN, false, true, 0f);
		base.AddChild(state, true);
	}

	/// <summary>
	/// HandleMessage registers this as the unhandled callback for RESIST_ARREST messages whose
	/// source is not this escort's own target. If no other state handles the message, this escort
	/// marks the message's source for a forced kill and stops.
	/// </summary>
	public void ResistArrestUnhandled(Message _msg)
	{
		this.m_ForceKill = true;
		this.m_ForceKillTarget = _msg.m_Source.GetComponent<AIEntity>();
		_msg.m_Handled++;
		this.ForceStop(false);
	}

	public override bool HandleMessage(Message _msg)
	{
		this.Log(string.Concat(new object[]
		{
			this.m_Owner.name,
			"Handle message ",
			_msg.m_Type
		}));
		// KILLED, KNOCKEDBACK and STUNNED break out of the switch and reach the final return
		// false, so this state does not consume them.
		switch (_msg.m_Type)
		{
		case EventMessageType.KILLED:
		case EventMessageType.KNOCKEDBACK:
		case EventMessageType.STUNNED:
			break;
		// A walking approach with a 1-unit radius takes the follow state's place, or is added as a
		// child if there is no follow state. When it completes, OnChildComplete starts the melee.
		// If the target's stack does not handle the slapped message, an error is logged on both
		// entities.
		case EventMessageType.ACTION_SLAP_ARRESTEE:
		{
			this.m_GotoForFinalAttack = new GoToTransform(this.m_Owner, this.m_AIEntity.m_Locomotion, this.m_Target.transform, 1f, 3f, Vector3.zero, MoveType.WALK, false, true, 0f);
			if (this.m_FollowState != null)
			{
				this.m_FollowState.ReplaceState(this.m_GotoForFinalAttack);
			}
			else
			{
				base.AddChild(this.m_GotoForFinalAttack, true);
			}
			if (!this.m_Target.m_Stack.HandleMessage(Message.CreateMessageCause(EventMessageType.ACTION_ARRESTEE_SLAPPED, this.m_Target.transform, this.m_Owner, 0f, 1f, Message.AllGroups, false), true))
			{
				this.LogError("Arestee ignore being slapped(after arrest) message " + this.m_Target);
				this.m_Target.LogError(" ignored being slapped (after arrest) by " + this.m_Owner.name, 0);
			}
			return true;
		}
		case EventMessageType.ANIM_EVENT:
		{
			this.Log(string.Concat(new object[]
			{
				" anim event while escorting ",
				_msg.m_String,
				" didhit ",
				this.m_DidHit
			}));
			// m_DidHit limits damage to one hit per melee; it is cleared each time the melee
			// animation is triggered.
			if (_msg.m_String == "Melee" && !this.m_DidHit)
			{
				this.m_DidHit = true;
				// The vector runs from target to owner, so a negative dot with the target's
				// forward means the owner stands behind it. For example, an owner directly behind
				// gives -1 and the forward reaction plays.
				Vector3 vector = this.m_Owner.position - this.m_Target.transform.position;
				vector.Normalize();
				float num = Vector3.Dot(vector, this.m_Target.transform.forward);
				if (num < 0f)
				{
					this.m_Target.SetAnimTrigger(AIEntity.m_APMeleeReactForward, false);
				}
				else
				{
					this.m_Target.SetAnimTrigger(AIEntity.m_APMeleeReactBackward, false);
				}
				Damage_data calldata = new Damage_data(WeaponAmmoType.melee, this.GetKickDamage(), 0f, this.m_Owner, 0f, 0f, Vector3.zero, this.m_AIEntity.m_UID, null, 0f, false, false);
				this.m_Target.GetComponent<Health>().Do_damage(calldata, true);
				return true;
			}
			break;
		}
		// Resistance from this escort's own target forces a kill of that target and stops the
		// state at once.
		case EventMessageType.RESIST_ARREST:
			if (_msg.m_Source == this.m_Target.transform)
			{
				this.m_ForceKill = true;
				this.m_ForceKillTarget = this.m_Target;
				_msg.m_Handled++;
				this.ForceStop(false);
				return true;
			}
			_msg.AddUnhandledCallback(new Message.UnHandledDelegate(this.ResistArrestUnhandled));
			break;
		}
		return false;
	}

	/// <summary>
	/// A non-controllable target takes half its current health, capped at 250: health 300 gives
	/// 150, and health 600 gives 300, clamped to 250. A controllable target's damage scales from 80
	/// to 250 with progression: 0.5 gives 165.
	/// </summary>
	private float GetKickDamage()
	{
		if (!this.m_Target.m_IsControllable)
		{
			return Mathf.Clamp(this.m_Target.GetComponent<Health>().GetHealth() * 0.5f, 0f, StateEscortToPoint.m_MaxKickDamage);
		}
		return Mathf.Lerp(StateEscortToPoint.m_MinKickDamage, StateEscortToPoint.m_MaxKickDamage, ProgressionManager.progression);
	}

	/// <summary>
	/// Repeats the final-attack setup from OnChildComplete, but first teleports the owner to _pos.
	/// </summary>
	internal void StartNetAttack(Vector3 _pos, float _yaw)
	{
		this.m_AIEntity.ImplementTeleport(_pos, false);
		this.m_DidHit = false;
		this.m_AIEntity.ClearAim();
		this.m_AIEntity.SetAnimTrigger(AIEntity.m_APMelee, false);
		// Update does nothing but face the target until these 4 seconds have run out.
		this.m_WaitMelee = 4f;
		this.m_AIEntity.SetRootMotion(true, false);
		this.m_AIEntity.m_RootMotionOverridenByAnim = true;
		this.m_GotoForFinalAttack = null;
	}

	/// <summary>
	/// Three cases: the follow state finished, the final approach finished, or some other
	/// GoToTransform (the initial approach) finished.
	/// </summary>
	public override void OnChildComplete(State _state)
	{
		if (NetworkClient.active && !NetworkServer.active)
		{
			return;
		}
		if (_state == this.m_FollowState)
		{
			if (this.m_Target == null)
			{
				return;
			}
			this.m_AIEntity.SetForceFacePosWithin(this.m_Target.transform.position, 0.99f);
			this.m_FollowState = null;
			// m_DidFollow is set only if the follow ended with no resistance counted. Once it is
			// set, Update's re-escort branch never restarts following.
			if (this.m_resist == 0f)
			{
				this.m_DidFollow = true;
			}
		}
		if (_state == this.m_GotoForFinalAttack)
		{
			// Sends the current position and yaw to clients before starting the melee locally,
			// using the same steps as StartNetAttack.
			this.m_AIEntity.CallRpcIDUpdateStateEscortToPointWithAttack(this.m_NID, this.m_AIEntity.transform.position, Utils.DegreesToU8(this.m_Owner.rotation.eulerAngles.y));
			this.m_DidHit = false;
			this.m_AIEntity.ClearAim();
			this.m_AIEntity.SetAnimTrigger(AIEntity.m_APMelee, false);
			this.m_WaitMelee = 4f;
			this.m_AIEntity.SetRootMotion(true, false);
			this.m_AIEntity.m_RootMotionOverridenByAnim = true;
			this.m_GotoForFinalAttack = null;
		}
		else if (_state is GoToTransform)
		{
			// The initial approach is done. If the target is not resisting, following starts now;
			// otherwise m_REEscort is flagged and Update clears it when it restarts following.
			if (this.m_resist <= 0f)
			{
				this.StartFollowPerp();
				return;
			}
			this.m_REEscort = true;
		}
	}

	private void StartFollowPerp()
	{
		if (!this.m_AIEntity.IsMech() && this.m_AIEntity.m_Group == GroupID.Corporate && !this.m_AIEntity.m_Dead && this.m_AIEntity.m_Concious)
		{
			AudioManager.Get().PlayCorpSpeech(this.m_Owner, CorpAudio.MovingArrested);
		}
		// Without an arrest group no follow state is created, so Update's follow-driven logic
		// never runs.
		if (this.m_ArrestGroup == null)
		{
			return;
		}
		if (DebugOptions.ms_DebugEnabled && this.m_ArrestGroup != null)
		{
			this.m_ArrestGroup.Log(this.m_Owner + " completed goto transform" + this.m_Target, 0);
		}
		if (this.m_ArrestGroup != null)
		{
			this.m_ArrestGroup.CancelDelay(true);
		}
		// Calls the group's cops who are still waiting to escort, so they can take the remaining
		// arrestees.
		if (this.m_ArrestGroup != null && this.m_ArrestGroup.HowManayAwaitingEscort() > 0)
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log(" send ACTION_ARREST_GOTOPOINT ");
			}
			this.m_ArrestGroup.SendActionArrestToAwaitingEscort(this.m_Owner);
		}
		// This distance is used only in the debug log.
		float magnitude = (this.m_Target.transform.position - this.m_ArrestGroup.GetPos()).magnitude;
		if (DebugOptions.ms_DebugEnabled)
		{
			this.Log(string.Concat(new object[]
			{
				" dist>10 so follow them back ",
				magnitude,
				" cop ",
				this.m_Owner.name,
				" target ",
				this.m_Target.name
			}));
		}
		Vector2 b = -Vector3.forward;
		FollowState state;
		this.m_FollowState = (state = new FollowState(this.m_Owner, this.m_Target.transform, b, true, false));
		base.AddChild(state, true);
		// m_FollowTargetPos records where the target stood, so Update's once-per-second stall
		// check can compare against it.
		this.m_FollowState.m_MinDist = 3f;
		this.m_FollowState.m_CanGuard = false;
		this.m_FollowTargetPos = this.m_Target.transform.position;
	}

	public override void OnReplaced(State _state)
	{
	}

	public override void OnPush()
	{
	}

	protected override void DoPop()
	{
		// Undoes the root-motion override and the aim set up for the melee.
		this.m_AIEntity.m_RootMotionOverridenByAnim = false;
		this.m_AIEntity.ClearAim();
	}

	public override bool OnResume(State _state)
	{
		// Stops when the target is gone, dead or unconscious, but still reports a successful
		// resume.
		if (this.m_Target == null || this.m_Target.m_Dead || !this.m_Target.m_Concious)
		{
			this.ForceStop(false);
		}
		return true;
	}

	public override string ExtraDebugInfo()
	{
		return string.Concat(new object[]
		{
			" target: ",
			this.m_Target,
			" m_TimerCollectArrestees ",
			this.m_TimerCollectArrestees
		});
	}

	/// <summary>
	/// Returning false ends this state; returning true keeps it running.
	/// </summary>
	public override bool Update()
	{
		if (NetworkClient.active && !NetworkServer.active)
		{
			return true;
		}
		if (this.m_WaitMelee > 0f)
		{
			if (this.m_Target != null)
			{
				this.m_AIEntity.SetForceFacePos(this.m_Target.transform.position, false);
			}
			this.m_WaitMelee -= Time.deltaTime;
			return true;
		}
		// ForceStop does not return here, so return straight away; the lines below need a
		// non-null target.
		if (this.m_Target == null || this.m_Target.m_Dead || !this.m_Target.m_Concious)
		{
			this.ForceStop(false);
			return true;
		}
		// A missing StateArrested means the target is resisting: resist time accumulates and the
		// follow is stopped. If the target has also left its arrest group, the escort ends.
		if (this.m_Target.m_Stack.Find(typeof(StateArrested), false) == null)
		{
			if (this.m_resist <= 0f && DebugOptions.ms_DebugEnabled)
			{
				this.Log(" Target " + this.m_Target + " started resisting - no StateArrested");
			}
			this.m_resist += Time.deltaTime;
			if (this.m_FollowState != null)
			{
				this.m_FollowState.ForceStop(false);
			}
			if (this.m_Target.m_ArrestGroup == null)
			{
				if (DebugOptions.ms_DebugEnabled)
				{
					this.Log(" Target " + this.m_Target + " no longer in arrest state so exit " + this.m_REEscort);
				}
				return false;
			}
		}
		else if (!this.m_DidFollow && this.m_GotoForFinalAttack == null && this.m_ArrestGroup != null)
		{
			// The target is arrested again and no final approach is pending. If no follow is
			// running, following restarts, and a target the group lists as awol is put back to
			// escorted.
			if (this.m_FollowState == null)
			{
				if (DebugOptions.ms_DebugEnabled)
				{
					this.Log(" Target " + this.m_Target + " re escort " + this.m_ArrestGroup.IsAwol(this.m_Target));
				}
				if (this.m_ArrestGroup.IsAwol(this.m_Target))
				{
					this.m_ArrestGroup.ChangeToEscorted(this.m_Target);
				}
				this.StartFollowPerp();
				this.m_REEscort = false;
			}
			else
			{
				this.m_FollowMonitorTimer += Time.deltaTime;
				if (this.m_FollowMonitorTimer > 1f)
				{
					this.m_FollowMonitorTimer = 0f;
					// Once per second, a target that has moved exactly zero since the last check
					// counts as stalled, and the follow is rebuilt from scratch.
					float magnitude = (this.m_Target.transform.position - this.m_FollowTargetPos).magnitude;
					if (magnitude == 0f)
					{
						if (DebugOptions.ms_DebugEnabled)
						{
							this.Log("retry follow " + this.m_Target);
						}
						this.m_FollowState.ForceStop(false);
						this.m_FollowState = null;
						if (this.m_ArrestGroup.IsAwol(this.m_Target))
						{
							this.m_ArrestGroup.ChangeToEscorted(this.m_Target);
						}
						this.StartFollowPerp();
					}
					this.m_FollowTargetPos = this.m_Target.transform.position;
				}
			}
			// Resist time resets only through this branch, that is, while the target is arrested
			// and the escort has neither finished following nor begun the final approach.
			this.m_resist = 0f;
		}
		// More than 10 seconds of accumulated resistance ends the escort with m_ForceKill set.
		if (this.m_resist > 10f)
		{
			this.m_ForceKill = true;
			return false;
		}
		if (this.m_FollowState != null && this.m_GotoForFinalAttack == null)
		{
			this.m_TimerCollectArrestees += Time.deltaTime;
			// Every 2 seconds during the follow, any cops still awaiting escort are called again.
			if (this.m_TimerCollectArrestees > 2f)
			{
				this.m_TimerCollectArrestees = 0f;
				if (this.m_ArrestGroup != null && this.m_ArrestGroup.HowManayAwaitingEscort() > 0)
				{
					this.m_ArrestGroup.SendActionArrestToAwaitingEscort(this.m_Owner);
				}
			}
			VelleZo.DrawLine(this.m_Target.transform.position + Vector3.up, this.m_ArrestGroup.GetPos() + Vector3.up, Color.blue, DebugLineType.NONE);
			Vector3 vector = this.m_Target.transform.position - this.m_ArrestGroup.GetPos();
			this.m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1f, 0.2f, 0f);
			this.m_AIEntity.SetAimForTarget(AIEntity.GetTargetPos(this.m_Target.transform) + Vector3.up * 0.5f, this.m_AIEntity.GetWeapon(), false);
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log(DebugPage.State, " follow target dist " + vector.magnitude);
			}
			// Within 7 units of the group's position, the state ends if more perps remain.
			// Otherwise, once the group reports all done, a 1.8-unit walking approach is added;
			// while it is pending, this block is skipped.
			if (vector.magnitude < 7f)
			{
				if (this.m_ArrestGroup.MorePerpsRemaining())
				{
					if (DebugOptions.ms_DebugEnabled)
					{
						this.Log(string.Concat(new object[]
						{
							this.m_Owner.name,
							" Escorted ",
							this.m_Target.name,
							" back dist ",
							vector.magnitude,
							" more remaining"
						}));
					}
					return false;
				}
				if (this.m_ArrestGroup.AllDone())
				{
					base.AddChild(this.m_GotoForFinalAttack = new GoToTransform(this.m_Owner, this.m_AIEntity.m_Locomotion, this.m_Target.transform, 1.8f, 3f, Vector3.zero, MoveType.WALK, false, true, 0f), true);
				}
				return true;
			}
		}
		return true;
	}

	private const float m_MinKickDamage = 80f;

	private const float m_MaxKickDamage = 250f;

	private AIEntity m_Target;

	private ArrestGroup m_ArrestGroup;

	private FollowState m_FollowState;

	private float m_resist;

	public bool m_ForceKill;

	public AIEntity m_ForceKillTarget;

	private GoToTransform m_GotoForFinalAttack;

	public float m_WaitMelee;

	public bool m_DidHit;

	private float m_TimerCollectArrestees;

	private bool m_REEscort;

	private bool m_DidFollow;

	private float m_FollowMonitorTimer;

	private Vector3 m_FollowTargetPos;
}
