/*
 * Runs an aura around the owner while active. On a timer it finds entities within a radius that
 * match the WhoDoIAffect rule and keeps m_BuffedUIDs in step with them, adding modifiers, effects
 * and audio to newcomers and removing them from entities that left. The radius scales with an
 * owner modifier, and a change to that modifier redraws the ground circle. Finishing, cancelling
 * or losing the owner strips every buff through RemoveAll, and despawn events drop single entities
 * early. On remote clients the ability cancels itself when the synced state shows it is no longer
 * active.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AbilityBuff : Ability
{
	[System.Serializable]
	public class AbilityData : Ability.AbilityData
	{
		public float m_Radius;

		public UIGroundCircle m_RangeGroundCircle;

		public WhoDoIAffect m_WhoDoIAffect;

		public bool m_IgnoreIgnore;

		public ModifierType m_BuffRadiusModifier;

		public float m_BuffTimeout = 1f;

		public bool m_BuffSelf = true;

		public SECTR_AudioCue m_CueBuffStart3D;

		public SECTR_AudioCue m_CueBuffLoop3D;

		public SECTR_AudioCue m_CueBuffEnd3D;

		public SECTR_AudioCue m_CueBufferLoop3D;

		public AbilityData()
		{
		}

		public AbilityData(int uid)
			: base(uid)
		{
		}

		public override Ability Create(UID owner)
		{
			return new AbilityBuff(this, owner);
		}
	}

	/// <summary>
	/// Selects the relation filter used by CheckValidDelegate; Everyone skips the relation checks.
	/// </summary>
	public enum WhoDoIAffect
	{
		Everyone = 0,
		Allies = 1,
		Enemies = 2,
		NotAllies = 3,
		NotEnemies = 4
	}

	private float m_Radius;

	private UIGroundCircle m_RangeGroundCircle;

	private WhoDoIAffect m_WhoDoIAffect;

	private bool m_IgnoreIgnore;

	private ModifierType m_BuffRadiusModifier;

	/// <summary>
	/// Seconds until the next area scan; ActiveLogic counts it down.
	/// </summary>
	private float m_BuffTimer;

	private float m_BuffTimeout = 1f;

	private bool m_BuffSelf = true;

	/// <summary>
	/// Entities currently holding this ability's modifiers; DoBuff compares this list against each
	/// scan.
	/// </summary>
	private List<UID> m_BuffedUIDs = new List<UID>();

	/// <summary>
	/// Looping buff audio keyed by entity ID, so each target gets at most one loop; RemoveUID stops
	/// it.
	/// </summary>
	private Dictionary<uint, SECTR_AudioCueInstance> m_BuffedAudio = new Dictionary<uint, SECTR_AudioCueInstance>();

	private SECTR_AudioCue m_CueBuffStart3D;

	private SECTR_AudioCue m_CueBuffLoop3D;

	private SECTR_AudioCue m_CueBuffEnd3D;

	private SECTR_AudioCue m_CueBufferLoop3D;

	private SECTR_AudioCueInstance m_SFXLoop;

	private GroupID m_Group;

	public AbilityBuff(Ability.AbilityData _data, UID _owner)
		: base(_data, _owner)
	{
		AbilityData abilityData = (AbilityData)_data;
		m_Radius = abilityData.m_Radius;
		m_RangeGroundCircle = abilityData.m_RangeGroundCircle;
		m_WhoDoIAffect = abilityData.m_WhoDoIAffect;
		m_IgnoreIgnore = abilityData.m_IgnoreIgnore;
		m_BuffTimeout = abilityData.m_BuffTimeout;
		m_BuffSelf = abilityData.m_BuffSelf;
		m_CueBuffStart3D = abilityData.m_CueBuffStart3D;
		m_CueBuffLoop3D = abilityData.m_CueBuffLoop3D;
		m_CueBuffEnd3D = abilityData.m_CueBuffEnd3D;
		m_CueBufferLoop3D = abilityData.m_CueBufferLoop3D;
		m_BuffRadiusModifier = abilityData.m_BuffRadiusModifier;
		if ((bool)m_Mods)
		{
			m_Mods.RegisterEventCallback(m_BuffRadiusModifier, OnBuffRadiusModifierChanged);
		}
		GetMyGroup();
	}

	public void OnBuffRadiusModifierChanged(ModifierType modType)
	{
		if (State == AbilityState.active)
		{
			RemoveGroundCircle();
			CreateGroundCircle(GetRadius(), m_RangeGroundCircle);
		}
	}

	protected override void ActiveStart()
	{
		// A random start between 0 and 1 second staggers the first scan.
		m_BuffTimer = Random.value;
		base.ActiveStart();
		CreateGroundCircle(GetRadius(), m_RangeGroundCircle);
		if ((bool)m_CueBufferLoop3D)
		{
			m_SFXLoop = SECTR_AudioSystem.Play(m_CueBufferLoop3D, m_Owner.transform, Vector3.zero, true);
		}
	}

	protected override bool ActiveLogic()
	{
		bool result = base.ActiveLogic();
		if (!m_Owner)
		{
			RemoveAll();
			return true;
		}
		m_BuffTimer -= Time.deltaTime;
		if (m_BuffTimer <= 0f)
		{
			// Adding rather than resetting keeps the cadence when a frame overshoots; with a
			// timeout of 1, the scan repeats about every 0.9 seconds.
			m_BuffTimer += Mathf.Max(0f, m_BuffTimeout * 0.9f);
			DoBuff(m_Owner.transform.position);
		}
		return result;
	}

	private bool AreAllies(UID u1, UID u2)
	{
		u1 = GetValidHijackerUID(u1);
		u2 = GetValidHijackerUID(u2);
		return u1.IsAlly(u2);
	}

	private bool AreEnemies(UID u1, UID u2)
	{
		u1 = GetValidHijackerUID(u1);
		u2 = GetValidHijackerUID(u2);
		return u1.IsEnemy(u2);
	}

	/// <summary>
	/// A hijacked entity is judged by its hijacker's UID, so a target taken over by an ally counts
	/// as an ally.
	/// </summary>
	private UID GetValidHijackerUID(UID u)
	{
		if ((bool)u && u.m_IsHijacked && (bool)u.m_Hijacker)
		{
			u = u.m_Hijacker.m_UID;
		}
		return u;
	}

	public virtual bool CheckValidDelegate(UID _uid)
	{
		switch (m_WhoDoIAffect)
		{
		case WhoDoIAffect.Everyone:
			return true;
		case WhoDoIAffect.Allies:
			return AreAllies(_uid, m_Owner);
		case WhoDoIAffect.Enemies:
			return AreEnemies(_uid, m_Owner);
		case WhoDoIAffect.NotAllies:
			return !AreAllies(_uid, m_Owner);
		case WhoDoIAffect.NotEnemies:
			return !AreEnemies(_uid, m_Owner);
		default:
			return true;
		}
	}

	private GroupID GetMyGroup()
	{
		m_Group = m_Owner.m_Group;
		if (m_Group == GroupID.None)
		{
			m_Group = m_Owner.GetComponent<Abilities>().m_OverrideGroup;
		}
		return m_Group;
	}

	private void DoBuff(Vector3 pos)
	{
		float radius = GetRadius();
		// CheckValidDelegate is passed as the filter, so the affect rule decides which entities in
		// the radius come back.
		List<UID> list = Manager.GetAIWorld().FindMask(-1, pos, radius, CheckValidDelegate, m_IgnoreIgnore);
		// Walks backwards so removals do not skip entries; null entries are dropped without any
		// cleanup.
		for (int num = m_BuffedUIDs.Count - 1; num >= 0; num--)
		{
			if (!list.Contains(m_BuffedUIDs[num]))
			{
				if (m_BuffedUIDs[num] == null)
				{
					m_BuffedUIDs.RemoveAt(num);
				}
				else if (!RemoveUID(m_BuffedUIDs[num]))
				{
					Debug.LogError("failed to remove a buffedUI because it was null " + num + " " + m_Owner.transform.name);
				}
			}
		}
		// Only entities not already buffed are added, so a repeat scan leaves existing buffs
		// untouched.
		foreach (UID item in list.Where((UID u) => !m_BuffedUIDs.Contains(u)))
		{
			AddUID(item);
		}
	}

	private float GetRadius()
	{
		float num = m_Radius;
		// A zero modifier type means no scaling; for example, a radius of 5 with a modifier value
		// of 1.5 gives 7.5.
		if (m_BuffRadiusModifier != 0 && m_Mods != null)
		{
			num *= m_Mods.GetModifier(m_BuffRadiusModifier);
		}
		return num;
	}

	public void AIEntityEventDelegate(AIEntity _target, AIEventNotification _event)
	{
		if (_event == AIEventNotification.Despawn && m_BuffedUIDs.Contains(_target.m_UID))
		{
			RemoveUID(_target.m_UID);
		}
	}

	private void AddUID(UID u)
	{
		m_BuffedUIDs.Add(u);
		if ((bool)m_CueBuffStart3D)
		{
			SECTR_AudioSystem.Play(m_CueBuffStart3D, u.transform, Vector3.zero, false);
		}
		if ((bool)m_CueBuffLoop3D && !m_BuffedAudio.ContainsKey(u.GetID()))
		{
			m_BuffedAudio[u.GetID()] = SECTR_AudioSystem.Play(m_CueBuffLoop3D, u.transform, Vector3.zero, true);
		}
		// RemoveUID passes the same ID when removing, which pairs each added modifier with its
		// removal.
		ulong uID = GetUID();
		AIEntity component = u.GetComponent<AIEntity>();
		if (component != null)
		{
			component.RegisterEventCallback(AIEventNotification.Despawn, AIEntityEventDelegate);
		}
		foreach (ModifierData5L modifiersTarget in m_ModifiersTarget)
		{
			// Each amount can be scaled by an owner modifier; for example, 10 with a modifier of 2
			// applies 20.
			float num = modifiersTarget.m_Ammount;
			if ((bool)m_Mods && modifiersTarget.m_AmountModifier != 0)
			{
				num *= m_Mods.GetModifier(modifiersTarget.m_AmountModifier);
			}
			// With m_BuffSelf off, the owner is tracked but given no modifiers; target effects
			// still apply.
			if (m_BuffSelf || !(u.transform == m_Owner.transform))
			{
				Modifiers component2 = u.GetComponent<Modifiers>();
				if (component2 != null)
				{
					component2.AddModifier(modifiersTarget.m_Type, num, 0f, uID);
				}
			}
		}
		AddTargetEffects(u.transform);
	}

	private bool RemoveUID(UID u)
	{
		m_BuffedUIDs.Remove(u);
		if (u == null)
		{
			Debug.LogError(" trying to remove null uid " + Utils.fullname(m_Owner.transform));
			return false;
		}
		if ((bool)m_CueBuffLoop3D && m_BuffedAudio.ContainsKey(u.GetID()))
		{
			m_BuffedAudio[u.GetID()].Stop();
			m_BuffedAudio.Remove(u.GetID());
		}
		if ((bool)m_CueBuffEnd3D)
		{
			SECTR_AudioSystem.Play(m_CueBuffEnd3D, u.transform, Vector3.zero, false);
		}
		ulong uID = GetUID();
		AIEntity component = u.GetComponent<AIEntity>();
		if (component != null)
		{
			component.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEventDelegate);
		}
		if (m_Owner == null)
		{
			Debug.LogError(" trying to remove uid " + u + " but m_Owner is null");
		}
		else
		{
			foreach (ModifierData5L modifiersTarget in m_ModifiersTarget)
			{
				if (m_BuffSelf || !(u.transform == m_Owner.transform))
				{
					Modifiers component2 = u.GetComponent<Modifiers>();
					if (component2 != null)
					{
						component2.RemoveModifier(modifiersTarget.m_Type, uID);
					}
				}
			}
		}
		RemoveTargetEffects(u.transform);
		return true;
	}

	protected override void ActiveFinished(Transform _targetWas)
	{
		m_SFXLoop.Stop();
		RemoveAll();
		base.ActiveFinished(_targetWas);
	}

	public override void Cancel()
	{
		m_SFXLoop.Stop();
		RemoveAll();
		base.Cancel();
	}

	/// <summary>
	/// Each RemoveUID call takes the first entry out of the list, which is what ends the loop.
	/// </summary>
	private void RemoveAll()
	{
		while (m_BuffedUIDs.Count > 0)
		{
			RemoveUID(m_BuffedUIDs[0]);
		}
	}

	public override void UpdateAndNotify()
	{
		// On a remote client, an active buff is cancelled as soon as the entity's synced state no
		// longer lists this ability as active.
		if (SrNetworkManager.RemoteClient && IsActive() && !m_AIEntity.IsSyncedAbilityActive(m_ID))
		{
			Cancel();
		}
		base.UpdateAndNotify();
	}

	public override void OnStartClientActive()
	{
		SetState(AbilityState.active);
	}
}
