/*
 * An AI state that makes its owner sprint away from danger, either from a tracked UID whose
 * position is re-read on each re-navigation, or from a fixed point. On push, the server picks a
 * waypoint away from the danger and runs a GoToPoint child. Each time that child completes, the
 * owner cowers at reached cover, heads for new cover or re-flees. Failing those, it stops and
 * looks back at the danger, and the state ends when that look completes. HandleMessage refreshes
 * the time danger was last seen and can re-flee from new danger near the current flee point.
 * Update ends the state after an optional duration, or after a bravery-scaled time without danger.
 * A static timestamp spaces out screams across all fleeing entities.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class StateFlee : State
{
	public StateFlee(Transform _owner, UID _target, float _minDistToFlee = 30f) : base(_owner, false, 0f)
	{
		Debug.Log(string.Concat(new object[]
		{
			_owner,
			" adds state flee target ",
			(!(_target == null)) ? _target.name : "null",
			" SID:",
			this.m_NID
		}));
		if (NetworkServer.active)
		{
			// Mirrors this state to clients; a null target is sent as id 0.
			this.m_AIEntity.CallRpcIDStateFlee(this.m_NID, (!(_target == null)) ? ((uint)_target.GetComponent<UID>().GetNID()) : 0u, _minDistToFlee);
			this.m_Networked = true;
		}
		this.m_MinDistToFlee = _minDistToFlee;
		this.m_fleeTarget = _target;
		if (this.m_fleeTarget != null)
		{
			this.m_fleePos = this.m_fleeTarget.transform.position;
		}
		this.ResetTimer();
		// The stack is searched before this state is pushed, so a match means another StateFlee is
		// already present; this is only logged, and construction continues.
		if (this.m_AIEntity.m_Stack.Find(typeof(StateFlee), false) != null)
		{
			this.LogError(this.m_Owner.name + " StateFlee added twice");
		}
		this.m_FindNonSecure = false;
		this.m_TimeSawDanger = Time.timeSinceLevelLoad;
	}

	/// <summary>
	/// Flees from a fixed position; a positive _forTime caps how long the flee lasts, and zero
	/// leaves it uncapped.
	/// </summary>
	public StateFlee(Transform _owner, Vector3 _pos, float _forTime = 0f, float _minDistToFlee = 30f) : base(_owner, false, 0f)
	{
		if (DebugOptions.ms_DebugEnabled)
		{
			this.m_AIEntity.Log(_owner + " adds state flee " + _pos, 0);
		}
		if (NetworkServer.active)
		{
			this.m_AIEntity.CallRpcIDStateFleePos(this.m_NID, _pos, _forTime, _minDistToFlee);
			this.m_Networked = true;
		}
		this.m_ForTime = _forTime;
		this.m_fleePos = _pos;
		this.ResetTimer();
		if (this.m_AIEntity.m_Stack.Find(typeof(StateFlee), false) != null)
		{
			this.LogError(this.m_Owner.name + " StateFlee added twice");
		}
		this.m_TimeSawDanger = Time.timeSinceLevelLoad;
	}

	public override bool HandleMessage(Message _msg)
	{
		switch (_msg.m_Type)
		{
		case EventMessageType.ACTION_BLOCKED_BY_LOCKED_DOOR:
			if (DebugOptions.ms_DebugEnabled)
			{
				this.Log(this.m_Owner.name + "flee HandleMessage ACTION_BLOCKED_BY_LOCKED_DOOR");
			}
			// After a locked door blocks the way, later waypoint searches skip secure graph nodes.
			this.m_FindNonSecure = true;
			return true;
		case EventMessageType.GUN_OUT:
			this.m_TimeSawDanger = Time.timeSinceLevelLoad;
			return true;
		case EventMessageType.SHOT_FIRED:
		case EventMessageType.NOISE_DANGER_LOUD:
		case EventMessageType.PERSON_SHOT:
		case EventMessageType.PERSON_KILLED:
		case EventMessageType.BEEN_SHOT:
			this.m_TimeSawDanger = Time.timeSinceLevelLoad;
			// Re-flees only when the scare timer has reached zero and the new danger lies within 5
			// units of the current flee point. A successful re-navigation cancels any pending
			// look-back.
			if (this.m_TimeToScareAgain <= 0f && (_msg.m_Pos - this.m_fleePos).magnitude < 5f)
			{
				this.m_fleePos = _msg.m_Pos;
				if (this.NavigateToNewPosition(1000f) && this.m_Look != null)
				{
					this.m_Look.ForceStop(false);
				}
			}
			return true;
		default:
			// Any other message type whose enum value is below FOUND_TARGET is reported as
			// handled.
			return _msg.m_Type < EventMessageType.FOUND_TARGET;
		}
	}

	public override void OnReplaced(State _state)
	{
		this.SetTaskImportance(ActionPriority.Flee);
	}

	public override void OnPush()
	{
		// The scream plays on clients too; navigation below runs only on the server. A maximum of
		// 99999 means the distance check rarely refuses.
		this.PossibleScream();
		if (NetworkClient.active && !NetworkServer.active)
		{
			return;
		}
		this.NavigateToNewPosition(99999f);
		this.SetTaskImportance(ActionPriority.Flee);
	}

	protected override void DoPop()
	{
		// Leaves the cower pose if one was entered and releases the claimed cover node.
		if (this.m_Cowering)
		{
			this.m_AIEntity.SetAnimTrigger(AIEntity.m_APCowerExit, false);
		}
		this.m_AIEntity.ChangeCoverNode(null, false);
		this.m_fleeTarget = null;
		this.m_AIEntity.ClearAim();
	}

	public override bool OnResume(State _state)
	{
		return true;
	}

	private void ResetTimer()
	{
		// Rolls a random 1 to 3 seconds.
		this.m_TimeToScareAgain = UnityEngine.Random.Range(1f, 3f);
	}

	public override string ExtraDebugInfo()
	{
		Vector3 vector = this.m_Owner.transform.position - this.m_fleePos;
		float magnitude = vector.magnitude;
		return string.Concat(new object[]
		{
			" distDanger ",
			magnitude,
			" m_TimeToScare ",
			this.m_TimeToScareAgain
		});
	}

	private bool NavigateToNewPosition(float _maxFlee)
	{
		// A tracked target's current position replaces the stored flee point before the direction
		// is computed.
		if (this.m_fleeTarget != null)
		{
			this.m_fleePos = this.m_fleeTarget.transform.position;
		}
		Vector3 vector = this.m_Owner.transform.position - this.m_fleePos;
		VelleZo.DrawLineP(this.m_Owner.transform.position, this.m_fleePos, Color.green, DebugLineType.Locomotion, 30f);
		VelleZo.DrawSphereP(this.m_fleePos, 0.5f, Color.green, DebugLineType.Locomotion, 30f);
		float magnitude = vector.magnitude;
		// Returns false only when the danger lies farther away than _maxFlee. Otherwise it returns
		// true, whether or not a navmesh point was found within 10 units of the waypoint.
		if (magnitude > _maxFlee)
		{
			return false;
		}
		vector.Normalize();
		Vector3 a = this.FindFleeWayPointInDirection(this.m_Owner.transform.position, vector, 10f, this.m_FindNonSecure);
		NavMeshHit navMeshHit;
		if (NavMesh.SamplePosition(a, out navMeshHit, 10f, 65535))
		{
			// Existing children are popped first, so that only one GoToPoint runs at a time.
			base.PopChildren(false);
			if (base.FindChild(typeof(GoToPoint), false) != null)
			{
				this.LogError("\tprevious goto point hasnt finished");
			}
			GoToPoint state;
			this.m_Goto = (state = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, a, 2f, MoveType.SPRINT, false, true));
			base.AddChild(state, true);
			this.m_Goto.m_StopOnExit = false;
		}
		else
		{
			VelleZo.LogError(" Failed to navigate to " + a);
		}
		return true;
	}

	public override void OnChildComplete(State _state)
	{
		if (NetworkClient.active && !NetworkServer.active)
		{
			return;
		}
		// A finished GoToPoint leads to cowering at cover within 1 unit, or to moving to newly
		// found cover. Failing that, the state re-flees with a 30-unit limit; if the danger is
		// beyond that limit, the owner stops and looks at it for 2 to 4 seconds.
		if (_state.GetType() == typeof(GoToPoint))
		{
			this.m_Goto = null;
			if (this.m_Cover != null && (this.m_Owner.position - this.m_Cover.transform.position).magnitude < 1f)
			{
				this.m_AIEntity.SetAnimTrigger(AIEntity.m_APCowerEnter, false);
				this.m_Cowering = true;
			}
			else
			{
				if (this.m_Cover != null)
				{
					this.m_AIEntity.ChangeCoverNode(null, false);
				}
				this.m_Cover = this.FindCover();
				if (this.m_Cover != null)
				{
					this.m_AIEntity.ChangeCoverNode(this.m_Cover, false);
					GoToPoint state;
					this.m_Goto = (state = new GoToPoint(this.m_Owner, this.m_AIEntity.m_Locomotion, this.m_Cover.transform.position, 0f, MoveType.SPRINT, false, true));
					base.AddChild(state, true);
				}
				else if (!this.NavigateToNewPosition(30f))
				{
					this.m_AIEntity.m_Locomotion.Stop(true, null, false);
					this.m_Look = new StateLookAt(this.m_Owner, this.m_fleePos, 2f + UnityEngine.Random.value * 2f, false);
					base.AddChild(this.m_Look, true);
				}
			}
		}
		// The look-back's completion ends the flee.
		if (_state.GetType() == typeof(StateLookAt))
		{
			this.ForceStop(false);
		}
	}

	private CoverNode FindCover()
	{
		// The chance of skipping cover equals bravery: with bravery 0.3, any roll above 0.7
		// returns null.
		if (UnityEngine.Random.value > 1f - this.m_AIEntity.m_Stats.m_Bravery)
		{
			return null;
		}
		float num;
		if (!this.m_AIEntity.GetNearestTarget(this.m_Owner.transform.position, 50f, out num))
		{
			// The cover search radius is the nearest target's distance minus 1, or 99 when no
			// target lies within 50.
			num = 100f;
		}
		CoverNode result = null;
		this.m_AIEntity.GetCover(num - 1f, out result, null, 0f, TileMap.Get().IsTileSecure(this.m_AIEntity.transform.position));
		if (DebugOptions.ms_DebugEnabled)
		{
			this.Log(this.GetName() + " trys to find cover");
		}
		return result;
	}

	/// <summary>
	/// Scores graph nodes by the cosine between the direction to the node and _dir, from 1 straight
	/// ahead to -1 behind, and keeps the highest. With &gt;=, a later node wins ties. The first
	/// pass, within 50 units, skips the previous pick m_Last; the 250-unit fallback pass does not.
	/// If no node qualifies, the result is _pos moved _fallBackDelta along _dir.
	/// </summary>
	private Vector3 FindFleeWayPointInDirection(Vector3 _pos, Vector3 _dir, float _fallBackDelta, bool _nonSecureOnly)
	{
		float num = -1f;
		GraphNode graphNode = null;
		Vector3 b = _pos + _dir * _fallBackDelta;
		bool flag = false;
		List<UID> list = AIWorld.Get().FindGroup(64, _pos, 50f, null);
		for (int i = 0; i < list.Count; i++)
		{
			GraphNode component = list[i].GetComponent<GraphNode>();
			if (!(component == null) && !(component == this.m_Last))
			{
				if (!_nonSecureOnly || !component.m_IsSecure)
				{
					Vector3 a = component.transform.position - _pos;
					a.Normalize();
					float num2 = Vector3.Dot(a, _dir);
					if (DebugOptions.ms_DebugEnabled)
					{
						this.Log(string.Concat(new object[]
						{
							" Consider node ",
							component,
							" cosA ",
							num2,
							" best ",
							graphNode
						}));
					}
					if (num2 >= num)
					{
						num = num2;
						graphNode = component;
						b = component.GetRandomPos();
						flag = true;
					}
				}
			}
		}
		if (!flag)
		{
			list = AIWorld.Get().FindGroup(64, _pos, 250f, null);
			for (int j = 0; j < list.Count; j++)
			{
				GraphNode component2 = list[j].GetComponent<GraphNode>();
				if (!(component2 == null))
				{
					if (!_nonSecureOnly || !component2.m_IsSecure)
					{
						Vector3 a2 = component2.transform.position - _pos;
						a2.Normalize();
						float num3 = Vector3.Dot(a2, _dir);
						this.Log(string.Concat(new object[]
						{
							" Consider node250m ",
							component2,
							" cosA ",
							num3,
							" best ",
							graphNode
						}));
						if (num3 >= num)
						{
							num = num3;
							graphNode = component2;
							b = component2.GetRandomPos();
							flag = true;
						}
					}
				}
			}
		}
		// m_Last becomes null when no node was chosen.
		this.m_Last = graphNode;
		return b;
	}

	private void PossibleScream()
	{
		// ms_LastScream is set up to 2 seconds into the future, so consecutive screams fall
		// between 1 and 3 seconds apart, across all instances.
		if (Time.timeSinceLevelLoad - StateFlee.ms_LastScream > 1f)
		{
			if (this.m_AIEntity.m_Wardrobe != null)
			{
				SECTR_AudioCue sectr_AudioCue = AudioManager.Get().m_ScreamMale;
				if (this.m_AIEntity.m_Wardrobe.m_Sex == WardrobeManager.Sex.Female)
				{
					sectr_AudioCue = AudioManager.Get().m_ScreamFemale;
				}
				if (sectr_AudioCue != null)
				{
					SECTR_AudioSystem.Play(sectr_AudioCue, this.m_Owner.position, false);
				}
			}
			StateFlee.ms_LastScream = Time.timeSinceLevelLoad + UnityEngine.Random.value * 2f;
		}
	}

	public override bool Update()
	{
		// While the goto child still has children of its own, nothing else is checked, even on
		// clients.
		if (this.m_Goto != null && this.m_Goto.HasChildren())
		{
			return true;
		}
		if (NetworkClient.active && !NetworkServer.active)
		{
			return true;
		}
		if (this.m_ForTime > 0f)
		{
			this.m_ForTime -= Time.deltaTime;
			if (this.m_ForTime <= 0f)
			{
				return false;
			}
		}
		// Danger expires after 20 minus 10 times bravery seconds: bravery 0.5 gives 15 seconds
		// since danger was last seen.
		if (Time.timeSinceLevelLoad - this.m_TimeSawDanger > 20f - this.m_AIEntity.m_Stats.m_Bravery * 10f)
		{
			return false;
		}
		if (this.m_Look != null)
		{
			return true;
		}
		this.m_TimeToScareAgain -= Time.deltaTime;
		// While the timer stays at or above 1 after decrementing, a scream is attempted and the
		// timer re-rolls to 1 to 3. Once it falls below 1, it keeps counting down toward the zero
		// that HandleMessage needs before re-fleeing.
		if (this.m_TimeToScareAgain < 1f)
		{
			return true;
		}
		this.PossibleScream();
		this.ResetTimer();
		return true;
	}

	private GoToPoint m_Goto;

	public bool m_Cowering;

	public UID m_fleeTarget;

	public Vector3 m_fleePos;

	private float m_TimeToScareAgain;

	/// <summary>
	/// Static, so the scream cooldown is shared by every fleeing entity.
	/// </summary>
	private static float ms_LastScream;

	public GraphNode m_Last;

	private StateLookAt m_Look;

	private bool m_FindNonSecure;

	private CoverNode m_Cover;

	private float m_TimeSawDanger;

	private float m_ForTime;

	private float m_MinDistToFlee;
}
