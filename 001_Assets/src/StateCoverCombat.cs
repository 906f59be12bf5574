/*
 * Runs an AI entity's cover-based fight against an enemy group. The entity either runs to a cover
 * node, charges a known enemy with StateGotoAndKill, or leaves to search when no enemy has been
 * seen lately. The constructor registers the fight (battle list, squad message, network RPC, a
 * future AOE squad event) and picks a starting cover. OnPush saves the ability flags, draws the
 * weapon and pushes the first child. Update counts a timer down and makes a new decision about
 * once per second, and DoPop restores abilities, animation and squad state. Prepare mode is a
 * waiting variant: it ends when its timer runs out, or becomes a normal fight when the entity
 * fires or a combat cue arrives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class StateCoverCombat : State
{
	private CoverState m_CoverState;

	/// <summary>
	/// Countdown in seconds to the next decision pass in Update. In prepare mode it is the long
	/// wait before leaving, and setting it to zero or near zero forces a pass on the next frame.
	/// </summary>
	private float m_Timer;

	/// <summary>
	/// Penalty passed to the cover searches in FindCover together with the current node. It becomes
	/// 200 once a StateInCover child completes and is not reset in this class.
	/// </summary>
	private float m_CurrentCoverPenalty;

	private bool m_AddedSquadActionShoot;

	private UID m_GoKillOnPop;

	private bool m_Sprint;

	private UID m_EnemyWhoStartedIt;

	private bool m_PrepareMode;

	/// <summary>
	/// Ability flags captured in OnPush, then restored in DoPop and FiredWeaponCallback so the
	/// flags cleared for hijacked or prepare mode are undone.
	/// </summary>
	private AIAbilities m_OldAbilities;

	/// <summary>
	/// Whether the entity already held a weapon at push time. DoPop puts the weapon away only when
	/// it did not.
	/// </summary>
	private bool m_HadWeaponOut;

	/// <summary>
	/// Point the fight centres on in prepare mode, used for the cover search. It is also replayed
	/// in the creation RPC.
	/// </summary>
	private Vector3 m_LastPrepPos;

	/// <summary>
	/// Passed once to the first StateRunToCover child in OnPush and then cleared, so later runs to
	/// cover allow shooting.
	/// </summary>
	public bool m_NoShootOnWayToCover;

	/// <summary>
	/// Kept so RecreateState can resend the same creation RPC.
	/// </summary>
	private GroupID m_EnemyGroup;

	public StateCoverCombat(GroupID _id, AIEntity _owner, Vector3 _lastPos, CoverNode _startCover = null, bool _sprint = false, UID enemyWhoStartedIt = null, bool _prepare = false)
		: base(_owner.transform)
	{
		m_EnemyGroup = _id;
		if (!_owner.m_IsControllable)
		{
			Battles.Get().Add(_owner);
		}
		m_AIEntity.GetMyEnemiesNearby(40f, true, m_AIEntity.FilterEnemiesForCoverCheck);
		if ((m_AIEntity.m_EditorFlags & EntityEditorFlags.NoCoverSupport) != 0)
		{
			Debug.LogError(m_Owner.name + " doesnt support cover");
		}
		if (_owner is FlyingDroneAI)
		{
			Debug.LogError(" flying drone using cover");
		}
		m_PrepareMode = _prepare;
		m_LastPrepPos = _lastPos;
		m_Sprint = _sprint;
		if (_id == _owner.m_Group && !DebugOptions.Get().m_DEBUG_FriendlyFire)
		{
			LogError(m_Owner.name + " trying to kill own group " + _id);
		}
		if (m_PrepareMode && (_lastPos - Vector3.zero).magnitude < 1f)
		{
			LogError(" lastPos is zero!");
		}
		m_EnemyWhoStartedIt = enemyWhoStartedIt;
		if (!(m_AIEntity is CivilianAI) && m_AIEntity.m_SquadID != 0)
		{
			AIWorld.Get().AddMessage(Message.CreateMessageToSquad(EventMessageType.SQUAD_MEMBER_ENTERS_COMBAT, m_Owner, m_Owner, m_AIEntity.m_SquadID, 80f, 0.9f));
		}
		m_AIEntity.SetRun();
		if (m_AIEntity.m_IAmAMiniMech)
		{
			Debug.LogError(" mini mech in combat" + m_Owner.name);
		}
		if (_startCover == null)
		{
			_startCover = FindCover();
		}
		if (_startCover != null)
		{
			m_AIEntity.ChangeCoverNode(_startCover);
		}
		if (NetworkServer.active)
		{
			// Cover ID 0 and enemy NID 0 stand for no start cover and no instigator, so clients
			// can rebuild the same state.
			m_AIEntity.CallRpcIDSStateCoverCombat(m_NID, _id, _lastPos, (_startCover != null) ? _startCover.m_CoverID : 0, _sprint, (!(enemyWhoStartedIt == null)) ? enemyWhoStartedIt.GetNID() : 0u, _prepare);
			m_Networked = true;
		}
		if (!m_AIEntity.m_IsControllable)
		{
			m_Owner.GetComponent<UIEntityInterface>().SetIcon(1);
		}
		// Prepare mode waits 100 to 120 seconds (100 plus Random.value times 20). Otherwise the
		// first decision pass runs after one second.
		m_Timer = (m_PrepareMode ? (100f + UnityEngine.Random.value * 20f) : 1f);
		if (DebugOptions.ms_DebugEnabled)
		{
			Log("StateCoverCombat: set covercombat timer " + m_Timer + " prepare " + m_PrepareMode + " enemy " + m_EnemyWhoStartedIt + " cover " + _startCover);
		}
		// Schedules an AOE_ATTACK squad event 30 to 60 seconds ahead for this entity's group.
		float time = 30f + UnityEngine.Random.value * 30f;
		SquadManager.Get().AddSquadEventFuture(m_AIEntity.m_UID, (int)m_AIEntity.m_Group, SquadEvents.AOE_ATTACK, time);
	}

	/// <summary>
	/// Resends the creation RPC using the current cover node rather than the start cover.
	/// </summary>
	public override void RecreateState()
	{
		if (NetworkServer.active && m_Networked)
		{
			m_AIEntity.CallRpcIDSStateCoverCombat(m_NID, m_EnemyGroup, m_LastPrepPos, (m_AIEntity.m_CoverNode != null) ? m_AIEntity.m_CoverNode.m_CoverID : 0, m_Sprint, (!(m_EnemyWhoStartedIt == null)) ? m_EnemyWhoStartedIt.GetNID() : 0u, m_PrepareMode);
		}
	}

	/// <summary>
	/// Returning true consumes the message. Cover-change orders abort the current cover children
	/// and start a new run, and combat cues cut prepare mode short.
	/// </summary>
	public override bool HandleMessage(Message _msg)
	{
		Log(m_Owner.name + "Handle message " + _msg.m_Type);
		switch (_msg.m_Type)
		{
		case EventMessageType.FOLLOWER_BUSY:
		case EventMessageType.FOLOOWER_FINISHED:
			return true;
		case EventMessageType.ACTION_CHANGE_COVER:
		case EventMessageType.ACTION_CHANGE_COVER_SPRINT:
		{
			CoverNode cover = _msg.m_Cover;
			if (cover != null)
			{
				m_AIEntity.ChangeCoverNode(cover);
				StateInCover stateInCover = (StateInCover)FindChild(typeof(StateInCover), true);
				if (stateInCover != null)
				{
					// The exiting child must not clear the cover state that ChangeCoverNode just
					// set, because PopChildren below ends it.
					stateInCover.m_DontClearCoverStateOnExit = true;
					if (DebugOptions.ms_DebugEnabled)
					{
						Log(" SCC.StateInCover set m_DontClearCoverStateOnExit true");
					}
				}
				StateRunToCover stateRunToCover = (StateRunToCover)FindChild(typeof(StateRunToCover), true);
				if (stateRunToCover != null)
				{
					if (DebugOptions.ms_DebugEnabled)
					{
						Log(" SCC.StateRunToCover set m_DontClearCoverStateOnExit true");
					}
					stateRunToCover.m_DontClearCoverStateOnExit = true;
				}
				PopChildren();
				// Only the sprint variant runs; the plain order walks to the new cover.
				AddChild(new StateRunToCover(m_AIEntity, true, (_msg.m_Type != EventMessageType.ACTION_CHANGE_COVER_SPRINT) ? MoveType.WALK : MoveType.RUN));
			}
			return true;
		}
		case EventMessageType.GUN_OUT:
		case EventMessageType.SHOT_FIRED:
		case EventMessageType.PERSON_SHOT:
		case EventMessageType.BEEN_SHOT:
		case EventMessageType.SQUAD_MEMBER_ENTERS_COMBAT:
		case EventMessageType.SUSPICION_HIGH:
		case EventMessageType.SUSPICION_MID:
			// With prepare mode off, the tiny timer makes the next Update run a full decision pass
			// instead of exiting.
			if (m_PrepareMode)
			{
				m_Timer = 0.001f;
				m_PrepareMode = false;
			}
			return true;
		case EventMessageType.ACTION_PUT_WEAPON_AWAY:
			return false;
		case EventMessageType.ENTER_SECURE_AREA:
			return true;
		default:
			return false;
		}
	}

	public override void OnReplaced(State _state)
	{
	}

	/// <summary>
	/// Registered only in prepare mode. The first shot restores abilities, unregisters the
	/// callback, leaves prepare mode and schedules a decision pass one second later.
	/// </summary>
	private void FiredWeaponCallback(AIEntity _ai, AIEventNotification _type)
	{
		m_AIEntity.m_AIAbilities = m_OldAbilities;
		m_AIEntity.UnRegisterEventCallback(AIEventNotification.FiredWeapon, FiredWeaponCallback);
		m_PrepareMode = false;
		m_Timer = 1f;
	}

	public override void OnPush()
	{
		// Captured before any flag is cleared so DoPop can restore the full set.
		m_OldAbilities = m_AIEntity.m_AIAbilities;
		if (m_AIEntity.m_UID.m_IsHijacked)
		{
			// Hijacked entities cannot put the weapon away, leave cover, or draw through the
			// GetWeaponOut check below.
			m_AIEntity.m_AIAbilities &= ~AIAbilities.CanPutWeaponAway;
			m_AIEntity.m_AIAbilities &= ~AIAbilities.LeaveCover;
			m_AIEntity.m_AIAbilities &= ~AIAbilities.GetWeaponOut;
		}
		else if (m_PrepareMode)
		{
			if (!m_AIEntity.IsMech() && m_AIEntity.m_Group == GroupID.Corporate)
			{
				AudioManager.Get().PlayCorpSpeech(m_Owner, CorpAudio.SuccessCallingReinforcements);
			}
			m_AIEntity.RegisterEventCallback(AIEventNotification.FiredWeapon, FiredWeaponCallback);
			m_OldAbilities = m_AIEntity.m_AIAbilities;
			m_AIEntity.m_AIAbilities &= ~AIAbilities.CanPutWeaponAway;
			m_AIEntity.m_AIAbilities &= ~AIAbilities.LeaveCover;
		}
		else if (m_AIEntity.m_Group == GroupID.Corporate && !m_AIEntity.IsMech())
		{
			AudioManager.Get().PlayCorpSpeech(m_Owner, CorpAudio.StartCombat);
		}
		if (m_AIEntity.m_SquadID > 0)
		{
			SquadManager.Get().SetInCombat(m_AIEntity.m_SquadID, isInCombat: true, m_Owner.name);
		}
		if (m_AIEntity.GetWeapon() != null)
		{
			m_HadWeaponOut = true;
		}
		else
		{
			m_HadWeaponOut = false;
		}
		// The weapon is drawn only for entities that are not hijacked and that have an instigator
		// or the GetWeaponOut ability.
		if (!m_AIEntity.m_UID.m_IsHijacked && ((m_EnemyWhoStartedIt != null) || (m_AIEntity.m_AIAbilities & AIAbilities.GetWeaponOut) != 0))
		{
			m_AIEntity.GetWeaponOut(quickGetOut: true);
		}
		if (m_HadWeaponOut || m_AIEntity.GetWeapon() != null)
		{
			m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 1f, 0.25f);
		}
		SetTaskImportance(1f);
		// Pure clients stop here; child selection runs only where the server is active.
		if (NetworkClient.active && !NetworkServer.active)
		{
			return;
		}
		// A start cover from the constructor wins; otherwise the entity charges the instigator,
		// and only if neither exists does it scan last-seen enemies.
		if (m_AIEntity.m_CoverNode != null)
		{
			Log(" push cover combat with a run to cover");
			StateRunToCover stateRunToCover = new StateRunToCover(m_AIEntity, false, m_Sprint ? MoveType.RUN : MoveType.WALK);
			AddChild(stateRunToCover);
			stateRunToCover.m_NoShootOnWayToCover = m_NoShootOnWayToCover;
			m_NoShootOnWayToCover = false;
		}
		else if (m_EnemyWhoStartedIt != null)
		{
			Log("No CoverNode just run in");
			AddChild(new StateGotoAndKill(m_Owner, m_EnemyWhoStartedIt, false, !m_AIEntity.m_IsControllable));
		}
		else
		{
			// Each live, conscious enemy in the list adds 1 to the sum if armed and 0.01 if not.
			// The first armed one becomes the instigator.
			List<LastSeenInfo> lastSeenNearestEnemyPositionList = FactionManager.GetFaction(m_AIEntity.m_Group).GetLastSeenNearestEnemyPositionList(m_Owner.transform.position, 50f, 30f);
			if (lastSeenNearestEnemyPositionList != null)
			{
				float num = 0f;
				for (int i = 0; i < lastSeenNearestEnemyPositionList.Count; i++)
				{
					UID uID = AIWorld.Get().GetUID(lastSeenNearestEnemyPositionList[i].m_LastSeenID);
					if (!(uID != null) || !uID.IsEnemy(m_Owner) || uID.m_Dead || !uID.m_Concious)
					{
						continue;
					}
					AIEntity component = uID.GetComponent<AIEntity>();
					if (!(component != null))
					{
						continue;
					}
					if (component.GetWeapon() != null)
					{
						VelleZo.DrawCircleP(lastSeenNearestEnemyPositionList[i].m_LastSeenPos, 3f, Color.magenta, DebugLineType.GetTarget, 3f);
						num += 1f;
						if (m_EnemyWhoStartedIt == null)
						{
							m_EnemyWhoStartedIt = component.m_UID;
						}
					}
					else
					{
						num += 0.01f;
					}
				}
				if (num > 0f && num < 1f && m_EnemyWhoStartedIt != null)
				{
					if (DebugOptions.ms_DebugEnabled)
					{
						Log("GotoAndKill no cover node &&!enemyWho Started it but found a threat " + num);
					}
					AddChild(new StateGotoAndKill(m_Owner, m_EnemyWhoStartedIt, false, !m_AIEntity.m_IsControllable));
				}
			}
			// No child is pushed here. A later Update pass can add the run-to-cover child for the
			// node chosen now.
			if (!HasChildren())
			{
				CoverNode coverNode = FindCover();
				if (coverNode != null)
				{
					m_AIEntity.ChangeCoverNode(coverNode);
				}
			}
		}
		if (m_AIEntity.m_IAmAMiniMech)
		{
			Debug.LogError(" mini mech in combat" + m_Owner.name);
		}
	}

	/// <summary>
	/// Undoes OnPush and clears the per-fight state: abilities, squad combat flag, combat anim
	/// blend (controllable entities pass an extra 5), aim, cover node, cover anim state, step-out,
	/// root motion and icon.
	/// </summary>
	protected override void DoPop()
	{
		m_AIEntity.m_AIAbilities = m_OldAbilities;
		if (m_PrepareMode)
		{
			m_AIEntity.m_AIAbilities = m_OldAbilities;
			m_AIEntity.UnRegisterEventCallback(AIEventNotification.FiredWeapon, FiredWeaponCallback);
		}
		if (m_AIEntity.m_SquadID > 0)
		{
			SquadManager.Get().SetInCombat(m_AIEntity.m_SquadID, isInCombat: false, m_Owner.name);
		}
		if (m_AIEntity.m_IsControllable)
		{
			m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 0f, 0.25f, 5f);
		}
		else
		{
			m_AIEntity.AddAnimBlend(AIEntity.m_APInCombat, 0f, 0.25f);
		}
		m_AIEntity.ClearAim();
		// The weapon goes away only if it was drawn for this fight and the restored abilities
		// still include GetWeaponOut.
		if (!m_HadWeaponOut && (m_AIEntity.m_AIAbilities & AIAbilities.GetWeaponOut) != 0)
		{
			m_AIEntity.PutWeaponAway();
		}
		m_AIEntity.SetWalk();
		if (!m_AIEntity.IsMech() && m_AIEntity.m_Group == GroupID.Corporate && !m_AIEntity.m_Dead && m_AIEntity.m_Concious)
		{
			AudioManager.Get().PlayCorpSpeech(m_Owner, CorpAudio.StopSearch);
		}
		if (!m_AIEntity.m_IsControllable)
		{
			m_Owner.GetComponent<UIEntityInterface>().SetIcon(0);
		}
		m_AIEntity.SetPhysicsCapsuleHeight(2f);
		m_AIEntity.ChangeCoverNode(null);
		m_AIEntity.ClearAim();
		if (m_AddedSquadActionShoot)
		{
			m_AddedSquadActionShoot = false;
			SquadManager.Get().RemoveSquadAction(m_AIEntity.m_UID, m_AIEntity.m_SquadID, SquadActions.SHOOTING);
		}
		m_AIEntity.SetDelayedAnimValueInt(AIEntity.m_APcoverState, 0);
		if (m_GoKillOnPop != null)
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				Log("GotoAndKill OnPop of covercombat");
			}
			m_AIEntity.m_Stack.Push(new StateGotoAndKill(m_Owner, m_GoKillOnPop, false, !m_AIEntity.m_IsControllable));
		}
		m_AIEntity.SetRootMotion(rootMotion: true, forceUpdate: false);
		m_AIEntity.SetAnimValue(AIEntity.m_APstepOut, _value: false);
	}

	/// <summary>
	/// Zeroing the timer makes the next Update run a decision pass at once.
	/// </summary>
	public override void OnChildComplete(State _state)
	{
		Log(m_Owner.name + " OnChildComplete " + _state + " m_CoverState " + m_CoverState);
		m_Timer = 0f;
		if (_state is StateInCover)
		{
			m_CurrentCoverPenalty = 200f;
		}
		if (_state is StateGotoAndKill)
		{
			// A controllable entity's fight ends with its charge.
			if (m_AIEntity.m_IsControllable)
			{
				Log(" we are controllable and finished stateGotoAndKill so pop covercombat");
				ForceStop();
				return;
			}
			StateGotoAndKill stateGotoAndKill = _state as StateGotoAndKill;
			CoverNode useCoverNode = stateGotoAndKill.m_UseCoverNode;
			// A cover node found during the charge becomes the target of a run during which the
			// entity does not shoot.
			if (useCoverNode != null)
			{
				m_AIEntity.ChangeCoverNode(useCoverNode);
				Log("we found cover push cover combat with a run to cover");
				StateRunToCover stateRunToCover = new StateRunToCover(m_AIEntity, false, m_Sprint ? MoveType.RUN : MoveType.WALK);
				AddChild(stateRunToCover);
				stateRunToCover.m_NoShootOnWayToCover = true;
				m_NoShootOnWayToCover = false;
			}
		}
	}

	public override bool OnResume(State _state)
	{
		return true;
	}

	/// <summary>
	/// The search distance is the distance to the nearest target within 50, minus 1, or 100 if none
	/// is found. For example, an enemy at 20 gives 19. Prepare mode searches around m_LastPrepPos
	/// and counts as secure only when both the entity's tile and that point are secure.
	/// </summary>
	private CoverNode FindCover()
	{
		if (!m_AIEntity.GetNearestTarget(m_Owner.transform.position, 50f, out var _enemyDistance))
		{
			_enemyDistance = 100f;
		}
		CoverNode _findCover = null;
		if (m_PrepareMode)
		{
			m_AIEntity.GetCoverForEnemyAt(m_LastPrepPos, _enemyDistance - 1f, out _findCover, m_AIEntity.m_CoverNode, m_CurrentCoverPenalty, TileMap.Get().IsTileSecure(m_AIEntity.transform.position) && TileMap.Get().IsTileSecure(m_LastPrepPos));
		}
		else
		{
			m_AIEntity.GetCover(_enemyDistance - 1f, out _findCover, m_AIEntity.m_CoverNode, m_CurrentCoverPenalty, TileMap.Get().IsTileSecure(m_AIEntity.transform.position));
		}
		if (DebugOptions.ms_DebugEnabled)
		{
			if (_findCover == null)
			{
				Log(GetName() + " trys to find cover But Failed");
			}
			else
			{
				Log(GetName() + " trys to find cover and found at " + _findCover.transform.position);
			}
		}
		return _findCover;
	}

	/// <summary>
	/// The static variant searches farther and with no penalty. An enemy at 20 gives 30, and no
	/// enemy gives 110.
	/// </summary>
	public static CoverNode FindCover(AIEntity _AIEntity, AIEntity _enemy)
	{
		if (!_AIEntity.GetNearestTarget(_AIEntity.transform.position, 50f, out var _enemyDistance))
		{
			_enemyDistance = 100f;
		}
		CoverNode _findCover = null;
		_AIEntity.GetCover(_enemyDistance + 10f, out _findCover, _AIEntity.m_CoverNode, 0f, TileMap.Get().IsTileSecure(_AIEntity.transform.position));
		return _findCover;
	}

	public override string ExtraDebugInfo()
	{
		return string.Concat("timer  ", m_Timer, " prep ", m_PrepareMode);
	}

	/// <summary>
	/// Returning false ends the state. Pure clients keep it alive without deciding anything.
	/// </summary>
	public override bool Update()
	{
		if (NetworkClient.active && !NetworkServer.active)
		{
			return true;
		}
		if (m_AIEntity.m_IsControllable && !HasChildren())
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				Log(m_AIEntity.name + "Controllable exit cover combat no children");
			}
			return false;
		}
		if (m_AIEntity.m_CoverPath != null && DebugOptions.ms_DebugEnabled)
		{
			List<CoverNode> coverPath2 = m_AIEntity.m_CoverPath;
			if (coverPath2 != null)
			{
				Vector3 position = coverPath2[0].transform.position;
				for (int i = 1; i < coverPath2.Count; i++)
				{
					VelleZo.DrawCircle(position, 0.2f, Color.green, DebugLineType.Flanking);
					// Path segments take their colour from the cover node's group index modulo the
					// palette length.
					VelleZo.DrawLine(position + Vector3.up, coverPath2[i].transform.position + Vector3.up, Utils.ms_Colours[m_AIEntity.m_CoverNode.m_GroupIndex % Utils.ms_Colours.Length], DebugLineType.Flanking);
					position = coverPath2[i].transform.position;
				}
				VelleZo.DrawCircle(position, 1f, Color.green, DebugLineType.Flanking);
			}
		}
		m_Timer -= Time.deltaTime;
		if (m_Timer > 0f)
		{
			return true;
		}
		// Rearming to one second makes decisions run about once per second after the first expiry.
		m_Timer = 1f;
		if (m_PrepareMode)
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				Log("EXIT StateCoverCombat because prepare mode and timer ran out ");
			}
			return false;
		}
		m_AIEntity.GetMyEnemiesNearby(40f, true, m_AIEntity.FilterEnemiesForCoverCheck);
		// Each pass refreshes the nearby enemy list and lets StateCall decide on calling
		// reinforcements.
		StateCall.MakeAIDecision(m_AIEntity, CallType.REINFORCE);
		// The rest applies only to non-controllable entities that may leave cover.
		if ((m_AIEntity.m_AIAbilities & AIAbilities.LeaveCover) != 0 && !m_PrepareMode && !m_AIEntity.m_IsControllable)
		{
			// A running reload, on the upper-body layer or as a child, postpones the decision.
			if (m_AIEntity.m_Stack.FindLayer(StateLayer.UPPERBODY, typeof(StateReload)) != null)
			{
				return true;
			}
			if (FindChild(typeof(StateReload), false) != null)
			{
				return true;
			}
			// The query argument grows with dedication as 60 + 10 × dedication, so dedication 2
			// gives 80. A zero vector means no enemy was found.
			Vector3 lastSeenNearestEnemyPosition = FactionManager.GetFaction(m_AIEntity.m_Group).GetLastSeenNearestEnemyPosition(m_Owner.position, 60f + m_AIEntity.m_Stats.m_Dedication * 10f);
			if (lastSeenNearestEnemyPosition == Vector3.zero)
			{
				if (DebugOptions.ms_DebugEnabled)
				{
					Log("EXIT StateCoverCombat because nobody seen for 60 seconds ");
				}
				// Searching replaces combat: a StateSearch is pushed, the squad is told, and this
				// state ends.
				m_AIEntity.PushState(new StateSearch(m_AIEntity, 100f));
				if (!(m_AIEntity is CivilianAI) && m_AIEntity.m_SquadID != 0)
				{
					AIWorld.Get().AddMessage(Message.CreateMessageToSquad(EventMessageType.SQUAD_MEMBER_STARTS_SEARCH, m_Owner, m_Owner, m_AIEntity.m_SquadID, 80f, 0.11f));
				}
				return false;
			}
			// With no child running, the entity runs to its existing or newly found cover. Failing
			// that it charges the nearest last-seen enemy, and if there is none the fight ends.
			if (!HasChildren())
			{
				if (m_AIEntity.m_CoverNode == null)
				{
					CoverNode coverNode = FindCover();
					m_AIEntity.ChangeCoverNode(coverNode);
				}
				if (m_AIEntity.m_CoverNode != null)
				{
					Log("we found cover push cover combat with a run to cover");
					AddChild(new StateRunToCover(m_AIEntity, false, m_Sprint ? MoveType.RUN : MoveType.WALK));
				}
				else
				{
					LastSeenInfo lastSeenNearestEnemyInfo = FactionManager.GetFaction(m_AIEntity.m_Group).GetLastSeenNearestEnemyInfo(m_Owner.position, 60f, 50f + m_AIEntity.m_Stats.m_Dedication * 20f);
					if (lastSeenNearestEnemyInfo != null)
					{
						UID uID = AIWorld.Get().GetUID(lastSeenNearestEnemyInfo.m_LastSeenID);
						if (uID != null)
						{
							AddChild(new StateGotoAndKill(m_Owner, uID, false, !m_AIEntity.m_IsControllable));
							if (DebugOptions.ms_DebugEnabled)
							{
								Log("GotoAndKill no cover node and found someone to kill " + uID);
							}
						}
						// Returns true even when the UID lookup fails, so the next pass one second
						// later tries again.
						return true;
					}
					if (DebugOptions.ms_DebugEnabled)
					{
						Log("EXIT StateCoverCombat because nobody to attack ");
					}
					return false;
				}
			}
		}
		return true;
	}
}
