/*
 * Applies a set of modifiers to entities within a radius and takes them off again once they leave.
 * Update reruns DoBuff on a timer. DoBuff queries the AI world for matching UIDs, removes this
 * source's modifiers from entities no longer found, and adds them to new ones. Each modifier is
 * keyed by m_UIDid, so only this source's entries are removed. CheckValidDelegate filters
 * candidates by faction, and a despawn callback drops an entity before the next sweep.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Buffs : MonoBehaviour
{
	public ModifierData5L[] m_Modifiers = new ModifierData5L[0];
	public float m_Radius = 0;
	public int m_GroupMask = ~0;

	[Tooltip("Ignores the IgnoreMe flag on entities when searching for entities to buff")]
	public bool m_IgnoreIgnore = false;

	public float m_BuffTimeout = 1f;
	public bool m_BuffSelf = true;
	private AbilityBuff.WhoDoIAffect m_WhoDoIAffect;
	public ModifierType m_BuffRadiusModifier;
	private GroupID m_Group;
	private Modifiers m_Mods;
	private float m_BuffTimer = 0;

	protected ulong m_UIDid;
	public ulong GetUID()
	{
		return m_UIDid;
	}

	private UID m_UID;

	private List<UID> m_BuffedUIDs = new List<UID>();

	public UIGroundCircle m_RangeGroundCircle;
	private UIGroundCircle m_GroundCircle;

	private void Awake()
	{
		m_UID = GetComponent<UID>();
		// A fresh id, separate from the UID component, used as the source key for each modifier
		// this component adds.
		m_UIDid = UID.CreateUniqueID();
		m_Mods = GetComponent<Modifiers>();	

		GetMyGroup();

		CreateGroundCircle(GetRadius(), m_RangeGroundCircle);
	}

	private void Update()
	{
		m_BuffTimer -= Time.deltaTime;
		if (m_BuffTimer <= 0)
		{
			// E.g. a 1s timeout reruns DoBuff about every 0.9s; a timeout of 0 or less adds
			// nothing, so DoBuff runs every frame.
			m_BuffTimer += Mathf.Max(0, m_BuffTimeout*0.9f);
			DoBuff(transform.position);
		}
	}

	private void DoBuff(Vector3 pos)
	{
		var r = GetRadius();
		var uids = Manager.GetAIWorld().FindMask(-1, pos, r, CheckValidDelegate, m_IgnoreIgnore);
		for (int i = m_BuffedUIDs.Count - 1; i >= 0; --i)
		{
			if (!uids.Contains(m_BuffedUIDs[i]))
			{
				// A destroyed UID compares equal to null and is only dropped from the list, since
				// there is nothing left to unregister or unbuff.
				if(m_BuffedUIDs[i] == null)
					m_BuffedUIDs.RemoveAt(i);
				else if(!RemoveUID(m_BuffedUIDs[i]))
				{
					Debug.LogError("failed to remove a buffedUI because it was null " + i + " " + name);
				}
			}
		}
		foreach (var u in uids.Where(u=>!m_BuffedUIDs.Contains(u)))
		{
			AddUID(u);
		}
	}

	private void AddUID(UID u)
	{
		m_BuffedUIDs.Add(u);

		AIEntity aie = u.GetComponent<AIEntity>();
		if (aie != null)
		{
			aie.RegisterEventCallback(AIEventNotification.Despawn, AIEntityEventDelegate);
		}

		foreach (ModifierData5L m in m_Modifiers)
		{
			float ammount = m.m_Ammount;
			if (m_Mods != null)
			{
				if (m.m_AmountModifier != ModifierType.NONE)
				{
					// Scaled by this object's own modifier, e.g. an amount of 10 with a 1.5
					// modifier becomes 15.
					ammount *= m_Mods.GetModifier(m.m_AmountModifier);
				}
			}
			// An excluded self is still tracked in m_BuffedUIDs, so it is not re-added on each
			// sweep.
			if (!m_BuffSelf && u.transform == transform)
				continue;

			var mods = u.GetComponent<Modifiers>();
			if (mods != null)
			{
				mods.AddModifier(m.m_Type, ammount, 0, m_UIDid, ModifierType.NONE, null);
			}
		}
	}

	private bool RemoveUID(UID u)
	{
		// Removed from the list before the null check, so a destroyed entry never lingers.
		m_BuffedUIDs.Remove(u);

		if (u == null)
		{
			return false;
		}

		AIEntity aie = u.GetComponent<AIEntity>();
		if (aie != null)
		{
			aie.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventDelegate);
		}

		foreach (ModifierData5L m in m_Modifiers)
		{
			if (!m_BuffSelf && u.transform == transform)
				continue;

			var mods = u.GetComponent<Modifiers>();
			if (mods != null)
			{
				mods.RemoveModifier(m.m_Type, m_UIDid);
			}
		}
		return true;
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.magenta;
		VelleZo.DrawGizmoCircle(transform.position, m_Radius);
	}

	GroupID GetMyGroup()
	{
		if (m_UID != null)
		{
			this.m_Group = m_UID.m_Group;
		}
		return m_Group;
	}
	
	public bool CheckValidDelegate(UID _uid)
	{
		switch(m_WhoDoIAffect)
		{
		case AbilityBuff.WhoDoIAffect.Everyone:
			return true;
		case AbilityBuff.WhoDoIAffect.Allies:
			// A hijacked UID on either side counts as an ally: the allied and not-enemy modes
			// accept it, and the enemy and not-ally modes reject it.
			if(_uid.m_IsHijacked || (m_UID != null && m_UID.m_IsHijacked))
			{
				return true;
			}
			return FactionManager.Get().IsAlly(m_Group, _uid.m_Group, null);
		case AbilityBuff.WhoDoIAffect.Enemies:
			if(_uid.m_IsHijacked || (m_UID != null && m_UID.m_IsHijacked))
			{
				return false;
			}
			return FactionManager.Get().IsEnemy(m_Group, _uid.m_Group);
		case AbilityBuff.WhoDoIAffect.NotAllies:
			if(_uid.m_IsHijacked || (m_UID != null && m_UID.m_IsHijacked))
			{
				return false;
			}
			return !FactionManager.Get().IsAlly(m_Group, _uid.m_Group, null);
		case AbilityBuff.WhoDoIAffect.NotEnemies:
			if(_uid.m_IsHijacked || (m_UID != null && m_UID.m_IsHijacked))
			{
				return true;
			}
			return !FactionManager.Get().IsEnemy(m_Group, _uid.m_Group);
		}

		return true;
	}

	private float GetRadius()
	{
		float r = m_Radius;
		if (m_BuffRadiusModifier != ModifierType.NONE)
		{
			if (m_Mods != null)
			{
				// E.g. a radius of 5 with a 1.2 modifier gives 6.
				r *= m_Mods.GetModifier(m_BuffRadiusModifier);
			}
		}
		return r;
	}

	protected void CreateGroundCircle(float range, UIGroundCircle uiGroundCircle)
	{
		if (m_GroundCircle == null && range > 0 && uiGroundCircle != null)
		{
			m_GroundCircle = uiGroundCircle.Create(50, range - 0.6f, 0.1f, transform);
		}
	}

	public void AIEntityEventDelegate(AIEntity _target, AIEventNotification _event)
	{
		if (_event == AIEventNotification.Despawn && m_BuffedUIDs.Contains(_target.m_UID))
		{
			RemoveUID(_target.m_UID);
		}
	}
}
