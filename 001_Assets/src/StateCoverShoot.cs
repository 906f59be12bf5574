/*
 * Keeps an entity in cover shooting. It pushes a Shoot child at a forced transform, a forced
 * position, or the nearest enemy in weapon range. It ends when the entity is suppressed or
 * unarmed, when a reload is needed, or when no target turns up. Constructors replicate the state
 * to clients on the server, and messages can stop it or redirect its fire.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateCoverShoot : State
{
	/// <summary>
	/// Seconds counted up in Update. Past 5 with nothing to shoot and no forced target, the state
	/// stops.
	/// </summary>
	private float m_Timer;

	private Transform m_ForceTarget;

	/// <summary>
	/// Set when the state stops because of a WEAPON_EMPTY message.
	/// </summary>
	public bool m_Reload;

	/// <summary>
	/// True while a Shoot child pushed by PushShoot is running. OnChildComplete clears it.
	/// </summary>
	private bool m_Shooting;

	private Vector3 m_ForceTargetPos;

	/// <summary>
	/// When true, m_ForceTargetPos is fired at instead of a transform.
	/// </summary>
	private bool m_TargetIsPos;

	public StateCoverShoot(AIEntity _owner, Transform _target = null)
		: base(_owner.transform)
	{
		if (NetworkServer.active)
		{
			// A target SNID of 0 means no forced target, and cover ID 0 means no cover node.
			m_AIEntity.CallRpcIDStateCoverShoot(m_NID, (!(_target == null)) ? _target.GetComponent<UID>().GetSNID() : 0, (m_AIEntity.m_CoverNode != null) ? m_AIEntity.m_CoverNode.m_CoverID : 0);
			m_Networked = true;
		}
		m_ForceTarget = _target;
		m_TargetIsPos = false;
		if (m_ForceTarget == m_Owner)
		{
			Debug.LogError(" targetting ourselves" + m_Owner, m_Owner);
		}
	}

	public StateCoverShoot(AIEntity _owner, Transform _target, Vector3 _targetPos, bool _targetIsPos)
		: base(_owner.transform)
	{
		if (NetworkServer.active)
		{
			m_AIEntity.CallRpcIDStateCoverShootPos(m_NID, (!(_target == null)) ? _target.GetComponent<UID>().GetNID() : 0u, _targetPos, _targetIsPos, (m_AIEntity.m_CoverNode != null) ? m_AIEntity.m_CoverNode.m_CoverID : 0);
			m_Networked = true;
		}
		m_ForceTarget = _target;
		m_ForceTargetPos = _targetPos;
		m_TargetIsPos = _targetIsPos;
		if (m_ForceTarget == m_Owner)
		{
			Debug.LogError(" targetting ourselves" + m_Owner, m_Owner);
		}
	}

	/// <summary>
	/// Only WEAPON_EMPTY returns true and increments m_Handled. The stop and retarget cases act but
	/// still return false.
	/// </summary>
	public override bool HandleMessage(Message _msg)
	{
		if (DebugOptions.ms_DebugEnabled)
		{
			Log(m_Owner.name + "Handle message " + _msg.m_Type);
		}
		switch (_msg.m_Type)
		{
		case EventMessageType.DRAW_FIRE_STOP:
		case EventMessageType.ACTION_STOP:
			ForceStop();
			break;
		case EventMessageType.DRAW_FIRE:
		case EventMessageType.ACTION_SHOOT_AT_TRANSFORM:
			m_ForceTarget = _msg.m_Source;
			m_TargetIsPos = false;
			break;
		case EventMessageType.WEAPON_EMPTY:
			_msg.m_Handled++;
			m_Reload = true;
			ForceStop();
			return true;
		default:
			return false;
		}
		return false;
	}

	public override void OnReplaced(State _state)
	{
	}

	public override void OnPush()
	{
	}

	protected override void DoPop()
	{
	}

	public override bool OnResume(State _state)
	{
		return true;
	}

	/// <summary>
	/// A Shoot that needs a reload ends this state. A Shoot that finished without timing out clears
	/// the forced target, so Update picks the nearest enemy or stops. After a timeout the target is
	/// kept and shot at again.
	/// </summary>
	public override void OnChildComplete(State _state)
	{
		if (_state is Shoot)
		{
			m_Shooting = false;
			Shoot shoot = _state as Shoot;
			if (shoot.m_Reload)
			{
				ForceStop();
			}
			else if (!shoot.m_TimedOut)
			{
				m_ForceTarget = null;
				m_TargetIsPos = false;
			}
		}
	}

	public void ForceTarget(Transform _target)
	{
		m_ForceTarget = _target;
		m_TargetIsPos = false;
		if (m_ForceTarget == m_Owner)
		{
			Debug.LogError(" targetting ourselves" + m_Owner, m_Owner);
		}
	}

	public void ForceTargetPos(Vector3 _target)
	{
		m_ForceTargetPos = _target;
		m_TargetIsPos = true;
	}

	private void PushShoot(Transform _target, bool _addSquadAction)
	{
		// In debug builds, shooting while not stepped out and with a cover anim state other than 0
		// or 5 is logged as an error.
		if (DebugOptions.ms_DebugEnabled && !m_AIEntity.GetAnimValueBool(AIEntity.m_APstepOut))
		{
			int animValueInt = m_AIEntity.GetAnimValueInt(AIEntity.m_APcoverState);
			if (animValueInt != 0 && animValueInt != 5)
			{
				Debug.LogError(m_Owner.name + " How can we be shooting when we havent stepped out CS anim cs " + animValueInt);
			}
		}
		if (m_TargetIsPos)
		{
			AddChild(new Shoot(m_AIEntity.transform, m_ForceTargetPos, m_AIEntity.GetWeapon(), true, 0f, 0f, 0, _addSquadAction));
		}
		else
		{
			// A null argument falls back to the forced transform.
			if (_target == null)
			{
				_target = m_ForceTarget;
			}
			AddChild(new Shoot(m_AIEntity.transform, _target, m_AIEntity.GetWeapon(), true, 0f, 0f, 0, _addSquadAction));
		}
		m_Shooting = true;
	}

	public override string ExtraDebugInfo()
	{
		return string.Concat(" target ", m_ForceTarget, " target pos ", m_TargetIsPos);
	}

	/// <summary>
	/// Suppression or losing the weapon ends the state at once.
	/// </summary>
	public override bool Update()
	{
		if (m_AIEntity.IsSuppressed())
		{
			return false;
		}
		if (m_AIEntity.GetWeapon() == null)
		{
			return false;
		}
		m_Timer += Time.deltaTime;
		if (!m_Shooting)
		{
			if (m_ForceTarget != null || m_TargetIsPos)
			{
				PushShoot(null, _addSquadAction: false);
				return true;
			}
			// Controllable entities stop as soon as they have no forced target; others wait up to
			// 5 seconds.
			if (m_Timer > 5f || m_AIEntity.m_IsControllable)
			{
				ForceStop();
				return true;
			}
			// The enemy search radius is the weapon's range.
			AIEntity target = m_AIEntity.GetTarget(m_AIEntity.transform.position, m_AIEntity.GetWeapon().Get_range(), 50f, out var _nearestEnemy);
			VelleZo.DrawSphereP(m_AIEntity.transform.position, 0.2f, Color.green, DebugLineType.Combat, 1f);
			if (target != null)
			{
				PushShoot(target.transform, _addSquadAction: false);
				return true;
			}
			ForceStop();
		}
		return true;
	}
}
