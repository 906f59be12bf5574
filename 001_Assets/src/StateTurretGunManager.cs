/*
 * Runs a turret's aiming and firing as one state that picks a target and adds a Shoot child state
 * to fire at it. HandleMessage reacts to smoke and deafness messages by pushing a StateCheckSmoke,
 * and to other perception messages by targeting their cause when IsValidShootTarget allows it.
 * Update stops the current shot when the turret is not working, when the target loses line of
 * sight or leaves weapon range, or when it is arrested or unconscious. A turret whose group is
 * Unknown or Resistance counts as hijacked and searches for Resistance enemies itself. Reloads are
 * sent by RPC on the server, either 0.5 s after a WEAPON_EMPTY message or when a Shoot child
 * finishes with its reload flag set.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

public class StateTurretGunManager : State
{
	public StateTurretGunManager( Transform _owner,Weapon _weapon) : base(_owner,true,0f)
	{
		// Only the server sends the RPC with this state's id and marks the state as networked.
		if(NetworkServer.active)
		{
			m_AIEntity.CallRpcIDStateNetworkDummy(m_NID);
			m_Networked = true;
		}

		m_Layer = StateLayer.MOVEMENT;
		m_Weapon = _weapon;
		m_Turret = m_AIEntity as TurretAI;
	}

	public override bool HandleMessage (Message _msg)
	{
		switch(_msg.m_Type)
		{
		case EventMessageType.ACTION_IN_SMOKE:
		case EventMessageType.ACTION_DEAF_AND_SILENT:
			// If the entity is already in smoke, or already deaf, the message is consumed without
			// starting another check.
			if(m_AIEntity.m_UID.m_IsInSmoke && _msg.m_Type == EventMessageType.ACTION_IN_SMOKE)
			{
				return true;
			}
			if(m_AIEntity.m_UID.m_IsSilendAndDeaf && _msg.m_Type == EventMessageType.ACTION_DEAF_AND_SILENT)
			{
				return true;
			}
			// The smoke duration comes from the Projectile on the cause; without one an error is
			// logged and the message is still consumed.
			Projectile projectile = _msg.m_Cause.GetComponent<Projectile>();
			if(projectile == null)
			{
				Debug.LogError("failed to find source of projectile");
			}else
			{
				m_AIEntity.m_Stack.Push(new StateCheckSmoke(m_AIEntity,_msg.m_Pos,_msg.m_Radius,projectile.m_SmokeTime,_msg.m_Type == EventMessageType.ACTION_IN_SMOKE),null);
			}
			return true;
		default:
			// Sight-based messages are dropped while the entity is in smoke or blind, and the
			// others while it is deaf.
			if(_msg.m_PerformLOS)
			{
				if(m_AIEntity.m_UID.m_IsInSmoke || m_AIEntity.m_UID.m_IsBlind)
				{
					return true;
				}
			}else
			{
				if(m_AIEntity.m_UID.m_IsSilendAndDeaf)
				{
					return true;
				}
			}
			// Enum values below 10, plus the two suspicion types, can give a target; a turret that
			// is not working consumes them unhandled.
			if((int)_msg.m_Type < 10 || _msg.m_Type == EventMessageType.SUSPICION_HIGH || _msg.m_Type ==  EventMessageType.SUSPICION_MID)
			{
				if(m_Turret.IsWorking() == false)
				{
					return true;
				}
				// Each accepted message calls SetTarget, which adds a new Shoot child for the
				// cause.
				if(_msg.m_Cause != null && IsValidShootTarget(_msg.m_Cause))
				{
					SetTarget(_msg.m_Cause.GetComponent<AIEntity>());
				}
			}

			switch(_msg.m_Type)
			{
			case EventMessageType.WEAPON_EMPTY:
				Log ("Reload message");
				if(m_Weapon.NeedsReloading())
				{
					// The reload RPC is not sent here; Update counts this timer down and sends it
					// once the timer reaches zero.
					m_ReloadTimer = 0.5f;
					return true;
				}
				return false;
			case EventMessageType.ACTION_MECH_STOP_AND_SHOOT:
				return false;
			}			
			return true;
		}
	}

	private bool IsValidShootTarget(Transform t)
	{
		if(t == null)
		{
			return false;
		}
		UID uid = t.GetComponent<UID>();
		AIEntity aie = t.GetComponent<AIEntity>();
		bool ally = FactionManager.Get().IsAlly(uid.m_GroupLooksLike,m_AIEntity.m_Group);
		bool isEnemyOfResistance = FactionManager.Get().IsEnemy(uid.m_Group,GroupID.Resistance);
		bool hasChildren = HasChildren();
		bool hasLOS = HasLOS(t);
		// && binds tighter than ||. An unhijacked turret accepts anything whose apparent group is
		// not allied to its own; a hijacked one accepts only unhijacked units whose real group is
		// an enemy of the Resistance.
		if(TurretIsHijacked == false && ally == false || TurretIsHijacked && uid.m_IsHijacked == false && isEnemyOfResistance)
		{
			// The target must also be conscious, have an AIEntity and not be under arrest. The
			// turret must not already have a child state, so a running shot is never replaced.
			if(uid.m_Concious && aie != null && aie.IsBeingArrested() == false && hasChildren == false)
			{
				if(hasLOS)
				{
					return true;
				}
			}
		}
		return false;
	}

	private bool TurretIsHijacked
	{
		get{
			return m_AIEntity.m_Group == GroupID.Unknown || m_AIEntity.m_Group == GroupID.Resistance;
		}
	}

	private bool HasLOS(Transform t)
	{
		return m_AIEntity.HasLOS(t,m_Weapon.GetRange(),0.9424779f,true,true,true);
	}

	public override void OnReplaced( State _state )
	{
	}

	public override void OnPush()
	{
	}

	protected override void DoPop()
	{

	}

	public override bool OnResume( State _state )
	{
		return true;
	}

	public override void OnChildComplete(State _state)
	{
		// Clearing m_Shoot lets Update and SetTarget treat the turret as idle again.
		if(_state is Shoot)
		{
			m_Shoot = null;
			Shoot shoot = _state as Shoot;
			if(shoot.m_Reload)
			{
				if(NetworkServer.active)
				{
					m_AIEntity.CallRpcReloadClip(m_NID,false,m_Weapon.GetWeaponType());
				}
			}
		}
	}

	private void FindTargetIfHacked()
	{
		if(TurretIsHijacked && IsShooting() == false)
		{
			int mask = FactionManager.Get().GetEnemiesMask(GroupID.Resistance);
			// Takes the first valid candidate, in the order FindGroup returns them, within weapon
			// range.
			List<UID> uids = AIWorld.Get().FindGroup(mask,m_AIEntity.transform.position,m_Weapon.GetRange(),null);
			for(int i=0;i<uids.Count;i++)
			{
				if(IsValidShootTarget(uids[i].transform))
				{
					SetTarget(uids[i].GetComponent<AIEntity>());
					break;
				}
			}
		}
	}
	
	private void SetTarget(AIEntity aie)
	{
		m_Target = aie;
		if(m_Target != null)
		{
			// m_Shoot keeps the child so that Update can stop it early with ForceStop.
			AddChild( m_Shoot = new Shoot(m_Owner,m_Target.transform, m_Weapon, true), true );
		}
	}

	public override bool Update()
	{
		// A turret that is not working stops its shot and does nothing else this frame.
		if(m_Turret.IsWorking() == false)
		{
			if(m_Shoot != null)
			{
				m_Shoot.ForceStop();
				m_Shoot = null;
			}
			return true;
		}
		FindTargetIfHacked();
		if(m_Shoot != null)
		{
			// The check for line of sight and range runs every 0.2 s rather than every frame. The
			// timer starts at 0, so the first check runs on the first frame a shot is active.
			m_LosTimer-= Time.deltaTime;
			if(m_LosTimer < 0f)
			{
				m_LosTimer = 0.2f;
				if(m_Target == null || m_AIEntity.HasLOS(m_Target.transform, m_Weapon.GetRange(),0.9424779f,true,true,true) == false)
				{
					m_Shoot.ForceStop();
				}else  if((m_Target.transform.position - m_Owner.position).magnitude > m_Weapon.GetRange())
				{
					m_Shoot.ForceStop();
				}
			}
		}

		if(m_Target != null)
		{
			// m_Target stays set after a shot stops, so Update keeps rechecking it. The early
			// return also skips the reload countdown.
			if(m_Target.IsBeingArrested() || m_Target.m_Concious == false)
			{
				if(m_Shoot!=null)
				{
					m_Shoot.ForceStop();
				}
				return true;
			}
		}
		//Only performs a single shot at once
		if(HasChildren() ||  m_AIEntity.m_Dead || m_AIEntity.m_Concious == false )
		{
			return true;
		}
		// The countdown runs only while no shot is active and the entity is alive and conscious.
		// From 0.5 it falls to zero or below in about 30 frames at 60 fps, which sends a single
		// RPC.
		if(m_ReloadTimer > 0f)
		{
			m_ReloadTimer -=Time.deltaTime;
			if(m_ReloadTimer <= 0f && m_Weapon != null)
			{
				if(NetworkServer.active)
				{
					m_AIEntity.CallRpcReloadClip(m_NID,false,m_Weapon.GetWeaponType());
				}
			}
		}

		return true;
	}

	private bool IsShooting()
	{
		return HasChildren();
	}

	TurretAI m_Turret;
	float m_Timer = 0f;
	Weapon m_Weapon;
	public AIEntity m_Target;
	Shoot m_Shoot = null;
	public float m_ReloadTimer = 0f;
	public float m_LosTimer = 0f;
}
