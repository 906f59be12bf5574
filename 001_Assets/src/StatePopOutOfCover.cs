/*
 * Steps an AI entity out from its cover node to shoot and later back in, driven by
 * animation-finished messages with a timed fallback. The constructor sets facing, IK limits and
 * aim, and OnPush starts the step-out animation and registers a squad shooting action. The StepOut
 * event then adds a StateCoverShoot child, or pops straight back when a reload is pending. When
 * that child completes, PopBack clears the animation, and the StepIn event ends the state. For
 * full-height cover a pooled hit capsule stands in the stepped-out spot while shooting and returns
 * to the static pool on pop back, replacement or pop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class StatePopOutOfCover : State
{
	private Vector3 m_ShootPos;

	private Quaternion m_ShootRot;

	private float m_Timer;

	private bool m_PopBack;

	private bool m_Shooting;

	private Transform m_ForceTarget;

	private Vector3 m_ForceTargetPos;

	private bool m_TargetIsPos;

	/// <summary>
	/// Set by a WEAPON_EMPTY message or merged from the finished StateCoverShoot; when it is set at
	/// StepOut the entity pops back without shooting.
	/// </summary>
	public bool m_Reload;

	private CapsuleCollider m_StepOutCapCol;

	/// <summary>
	/// A static pool of hit-capsule proxies shared by all instances, filled with 10 on first
	/// construction and refilled once a scene load has destroyed them.
	/// </summary>
	private static Queue<GameObject> m_CollidersUnUsed;

	private Vector3 m_TargetPos;

	public StatePopOutOfCover(AIEntity _owner, bool _aimAtPos, Vector3 _targetPos) : base(_owner.transform, false, 0f)
	{
		if (NetworkServer.active)
		{
			m_AIEntity.CallRpcIDStatePopOutOfCover(m_NID, _aimAtPos, _targetPos, (m_AIEntity.m_CoverNode != null) ? m_AIEntity.m_CoverNode.m_CoverID : 0);
			m_Networked = true;
		}
		m_TargetPos = _targetPos;
		// The pool is rebuilt when it was never created or its front object compares equal to
		// null, as destroyed Unity objects do.
		if (m_CollidersUnUsed == null || (m_CollidersUnUsed.Count > 0 && m_CollidersUnUsed.Peek() == null))
		{
			m_CollidersUnUsed = new Queue<GameObject>();
			for (int i = 0; i < 10; i++)
			{
				AddCollider();
			}
		}
		m_Timer = 0f;
		m_AIEntity.SetAnimCoverDirection(false);
		Vector3 vector = m_AIEntity.m_CoverNode.CalcBestCoverDir(m_Owner.transform.forward);
		if (_aimAtPos && m_AIEntity.m_CoverNode.IsHalfHeight())
		{
			// Rotates the best cover direction by the signed yaw from cover forward to the target:
			// with a target 30 degrees to the right, the cross product's y is positive and the
			// direction turns +30 degrees about up; to the left the angle is negated.
			Vector3 vector2 = _targetPos - m_Owner.position;
			vector2.Normalize();
			float num = Vector3.Angle(m_AIEntity.m_CoverNode.transform.forward, vector2);
			Vector3 vector3 = Vector3.Cross(m_AIEntity.m_CoverNode.transform.forward, vector2);
			if (vector3.y < 0f)
			{
				num = -num;
			}
			Quaternion rotation = Quaternion.AngleAxis(num, Vector3.up);
			vector = rotation * vector;
			if (DebugOptions.ms_DebugEnabled)
			{
				Log(string.Concat(new object[]
				{
					"Half Height pop out of cover and aim wantDirActual ",
					vector2,
					" wantDir ",
					vector,
					" angle(deg) ",
					num,
					" cn for ",
					m_AIEntity.m_CoverNode.transform.forward
				}));
			}
		}
		else if (DebugOptions.ms_DebugEnabled)
		{
			Log("pop out of cover No aim dir");
		}
		if (!m_AIEntity.m_CoverNode.IsHalfHeight())
		{
			if (m_AIEntity.m_CoverNode.IsLeftCover())
			{
				// Yaw limits in radians allow a quarter turn to one side only: -pi/2 to 0 for left
				// cover, 0 to pi/2 for right cover.
				m_AIEntity.SetIKAnimLimits(-1.57079637f, 0f);
			}
			else
			{
				m_AIEntity.SetIKAnimLimits(0f, 1.57079637f);
			}
			m_AIEntity.FaceDirectionInstant(vector, false);
			if (_aimAtPos)
			{
				Vector3 vector4 = _targetPos - m_Owner.position;
				vector4.Normalize();
				m_AIEntity.SetAimForTarget(_targetPos, null, true);
				float num2 = FaceDirection.GetAngleBetween(m_AIEntity.m_CoverNode.transform.forward, ref vector4);
				m_AIEntity.m_OverrideAimYawTime = 0.5f;
				// Converts the radian angle to degrees for a half-second aim override; for example
				// 0.785 rad becomes 45.
				m_AIEntity.m_OverrideAimYaw = num2 * 180f / 3.14159274f;
				m_AIEntity.m_DisableGunIkTimer = 0.5f;
			}
		}
		else
		{
			m_AIEntity.SetFixedRotationTo(vector);
		}
		// Slides onto the cover node's position over 0.1 for both cover heights.
		m_AIEntity.LerpToPos(m_AIEntity.m_CoverNode.transform.position, 0.1f, false);
	}

	private static void AddCollider()
	{
		GameObject gameObject = new GameObject();
		gameObject.transform.position = Vector3.zero;
		gameObject.name = "ProxyPopOutOfCoverCollider" + m_CollidersUnUsed.Count;
		gameObject.layer = LayerMaskSafe.NameToLayer("PopOutOfCoverProxy");
		CapsuleCollider capsuleCollider = gameObject.AddComponent<CapsuleCollider>();
		// Height 2 with its center one unit up spans from 0 to 2 units above the proxy's position;
		// the collider stays disabled and inactive until allocated.
		capsuleCollider.height = 2f;
		capsuleCollider.radius = 0.3f;
		capsuleCollider.center = Vector3.up;
		capsuleCollider.enabled = false;
		gameObject.SetActive(false);
		gameObject.AddComponent<DamageReciever>();
		m_CollidersUnUsed.Enqueue(gameObject);
	}

	private static CapsuleCollider AllocColliderProxy(Vector3 _pos, Vector3 _dir, Transform _owner)
	{
		// An empty pool grows by one object per allocation instead of failing.
		if (m_CollidersUnUsed.Count == 0)
		{
			Debug.LogError(" AllocColliderProxy ranm out alloc more");
			AddCollider();
		}
		GameObject gameObject = m_CollidersUnUsed.Dequeue();
		gameObject.transform.position = _pos;
		CapsuleCollider component = gameObject.GetComponent<CapsuleCollider>();
		if (component != null)
		{
			// Offsets the capsule center half a unit along _dir plus one unit up; the
			// DamageReciever owner becomes the entity's Health so hits on the proxy reach the
			// entity.
			component.center = _dir * 0.5f + Vector3.up;
			DamageReciever component2 = gameObject.GetComponent<DamageReciever>();
			component2.m_Owner = _owner.GetComponent<Health>();
			component.enabled = true;
		}
		else
		{
			VelleZo.LogErrorSQL(gameObject.name + " capsule proxy has no collider", null);
		}
		gameObject.SetActive(true);
		return gameObject.GetComponent<CapsuleCollider>();
	}

	private static void FreeColliderProxy(CapsuleCollider cc)
	{
		GameObject gameObject = cc.gameObject;
		// Callers null their m_StepOutCapCol right after this call, so a given proxy is returned
		// only once.
		m_CollidersUnUsed.Enqueue(gameObject);
		DamageReciever component = gameObject.GetComponent<DamageReciever>();
		component.m_Owner = null;
		cc.enabled = false;
		gameObject.SetActive(false);
	}

	public override void RecreateState()
	{
		if (NetworkServer.active && m_Networked)
		{
			// Resends the RPC with the aim flag off, keeping the target position and the current
			// cover ID.
			m_AIEntity.CallRpcIDStatePopOutOfCover(m_NID, false, m_TargetPos, (m_AIEntity.m_CoverNode != null) ? m_AIEntity.m_CoverNode.m_CoverID : 0);
		}
	}

	private void TransitionToCoverShoot()
	{
		if (!m_AIEntity.m_CoverNode.IsHalfHeight())
		{
			// Flattened direction from the cover node to its step-out point, turned into the
			// owner's local space.
			Vector3 vector = m_AIEntity.m_CoverNode.m_StepOut - m_AIEntity.m_CoverNode.transform.position;
			vector.y = 0f;
			vector.Normalize();
			vector = m_Owner.InverseTransformDirection(vector);
			m_StepOutCapCol = AllocColliderProxy(m_Owner.position, vector, m_Owner);
		}
		// This pose is what PopBack snaps back to.
		m_ShootPos = m_Owner.position;
		m_ShootRot = m_Owner.rotation;
		AddChild(new StateCoverShoot(m_AIEntity, m_ForceTarget, m_ForceTargetPos, m_TargetIsPos), true);
		m_Shooting = true;
	}

	public void ForceTarget(Transform _target)
	{
		m_TargetIsPos = false;
		m_ForceTarget = _target;
		if (m_ForceTarget == m_Owner)
		{
			Debug.LogError(" targetting ourselves" + m_Owner, m_Owner);
		}
		// The stored target also seeds the StateCoverShoot that TransitionToCoverShoot creates
		// later; an existing child is updated directly.
		StateCoverShoot stateCoverShoot = FindChild(typeof(StateCoverShoot), false) as StateCoverShoot;
		if (stateCoverShoot != null)
		{
			stateCoverShoot.ForceTarget(_target);
		}
	}

	public void ForceTargetPos(Vector3 _target)
	{
		m_TargetIsPos = true;
		m_ForceTargetPos = _target;
		StateCoverShoot stateCoverShoot = FindChild(typeof(StateCoverShoot), false) as StateCoverShoot;
		if (stateCoverShoot != null)
		{
			stateCoverShoot.ForceTargetPos(_target);
		}
	}

	public override bool HandleMessage(Message _msg)
	{
		if (DebugOptions.ms_DebugEnabled)
		{
			Log(m_Owner.name + "Handle message " + _msg.m_Type);
		}
		switch (_msg.m_Type)
		{
		case EventMessageType.WEAPON_EMPTY:
			_msg.m_Handled++;
			m_Reload = true;
			return true;
		case EventMessageType.ANIM_FINISHED:
			// Animation events during shooting are consumed so they cannot start a second shoot or
			// end the state.
			if (m_Shooting)
			{
				return true;
			}
			if (DebugOptions.ms_DebugEnabled)
			{
				Log(string.Concat(new object[]
				{
					m_Owner.name,
					"cover anim finished ",
					_msg.m_String,
					" state PopOutOfCover ",
					Time.timeSinceLevelLoad
				}));
			}
			if (_msg.m_String == "StepOut")
			{
				if (m_Reload)
				{
					// Recording the current pose first makes PopBack's snap leave the entity where
					// it stands.
					m_ShootPos = m_Owner.position;
					m_ShootRot = m_Owner.rotation;
					PopBack();
				}
				else
				{
					TransitionToCoverShoot();
				}
			}
			else if (_msg.m_String == "StepIn")
			{
				ForceStop(false);
			}
			return true;
		case EventMessageType.DRAW_FIRE_STOP:
			if (m_ForceTarget == _msg.m_Source)
			{
				m_ForceTarget = null;
			}
			// Target messages return false so this state leaves them unhandled.
			return false;
		case EventMessageType.DRAW_FIRE:
		case EventMessageType.ACTION_SHOOT_AT_TRANSFORM:
			m_ForceTarget = _msg.m_Source;
			m_TargetIsPos = false;
			return false;
		default:
			return false;
		}
	}

	public override void OnReplaced(State _state)
	{
		if (m_StepOutCapCol != null)
		{
			FreeColliderProxy(m_StepOutCapCol);
			m_StepOutCapCol = null;
		}
	}

	public override void OnPush()
	{
		SquadManager.Get().AddSquadAction(m_AIEntity.m_UID, m_AIEntity.m_SquadID, SquadActions.SHOOTING);
		m_AIEntity.SetRootMotion(true, false);
		m_AIEntity.SetAnimValue(AIEntity.m_APstepOut, true, false);
		// Full capsule height is used while stepped out; DoPop and PopBack lower it to 1 again for
		// half-height cover.
		m_AIEntity.SetPhysicsCapsuleHeight(2f);
	}

	protected override void DoPop()
	{
		m_AIEntity.SetIKAnimLimits(0f, 0f);
		SquadManager.Get().RemoveSquadAction(m_AIEntity.m_UID, m_AIEntity.m_SquadID, SquadActions.SHOOTING);
		if (m_AIEntity.m_CoverNode != null && m_AIEntity.m_CoverNode.IsHalfHeight())
		{
			m_AIEntity.SetPhysicsCapsuleHeight(1f);
		}
		if (m_StepOutCapCol != null)
		{
			FreeColliderProxy(m_StepOutCapCol);
			m_StepOutCapCol = null;
		}
	}

	private void PopBack()
	{
		m_AIEntity.m_OverrideAimYawTime = 0.1f;
		// Holds the aim at its current yaw for 0.1 seconds during the step back.
		m_AIEntity.m_OverrideAimYaw = m_AIEntity.m_AimYaw;
		if (m_AIEntity.m_CoverNode != null && !m_AIEntity.m_CoverNode.IsHalfHeight())
		{
			float magnitude = (m_Owner.position - m_ShootPos).magnitude;
			// Snaps back only within 2 units of the shooting pose; for example 0.5 units of drift
			// snaps back, while 3 units stays put.
			if (magnitude < 2f)
			{
				m_Owner.position = m_ShootPos;
				m_Owner.rotation = m_ShootRot;
			}
		}
		m_TargetIsPos = false;
		m_ForceTarget = null;
		m_Shooting = false;
		m_AIEntity.SetRootMotion(true, false);
		m_AIEntity.SetAnimValue(AIEntity.m_APstepOut, false, false);
		// Restarting the timer gives the StepIn animation a fresh 1.5 seconds before the fallback
		// in Update.
		m_Timer = 0f;
		if (m_AIEntity.m_CoverNode == null)
		{
			if (DebugOptions.ms_DebugEnabled)
			{
				LogError(" null cover in PopBack");
			}
		}
		else if (m_AIEntity.m_CoverNode.IsHalfHeight())
		{
			m_AIEntity.SetPhysicsCapsuleHeight(1f);
		}
		else if (m_StepOutCapCol != null)
		{
			FreeColliderProxy(m_StepOutCapCol);
			m_StepOutCapCol = null;
		}
		// Tells the timeout in Update to stop the state instead of starting to shoot.
		m_PopBack = true;
	}

	public override void OnChildComplete(State _state)
	{
		if (_state is StateCoverShoot)
		{
			StateCoverShoot stateCoverShoot = _state as StateCoverShoot;
			m_Reload |= stateCoverShoot.m_Reload;
			PopBack();
		}
		else if (!(_state is StateNetworkDummy))
		{
			Debug.LogError(" Left an un supported child state " + _state);
		}
	}

	public override bool OnResume(State _state)
	{
		return true;
	}

	public override bool Update()
	{
		// The timer advances before the child check, so it also grows while shooting; PopBack
		// resets it.
		m_Timer += Time.deltaTime;
		if (HasChildren())
		{
			return true;
		}
		if (m_AIEntity.m_CoverNode == null)
		{
			return false;
		}
		// Fallback for when the animation event has not arrived after 1.5 seconds.
		if (m_Timer > 1.5f)
		{
			LogError(m_Owner.name + " Emergency timeout instead of waiting for pop out of cover anim ");
			if (m_PopBack)
			{
				ForceStop(false);
			}
			else
			{
				TransitionToCoverShoot();
			}
		}
		return true;
	}
}
