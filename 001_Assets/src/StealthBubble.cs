/*
 * Awards stealth XP to this entity for staying near hostile AI entities while trespassing unseen.
 * A child trigger sphere of the outer radius reports enemies entering and leaving through the two
 * trigger callbacks, and each enemy gets an EntityData record. Each frame, Update recomputes the
 * stealth state, drops records whose entity was destroyed, and raises each in-bubble record's
 * pending XP by how close it is. XP is paid when the enemy leaves the bubble, despawns or is
 * killed, but only once per reset window and only if this entity was not seen recently.
 */
using UnityEngine;
using System.Collections.Generic;

public class StealthBubble : MonoBehaviour
{
	/// <summary>
	/// Per-enemy record: pending XP grows toward m_MaxXP, and m_TimeAwarded gates the next payout
	/// by m_TimeToReset.
	/// </summary>
	private class EntityData
	{
		public bool m_IsInBubble;

		public AIEntity m_AIEntity;

		public float m_CurrentXP;

		public float m_MaxXP;

		public float m_TimeAwarded;
	}

	private SphereCollider m_TriggerVolume;

	private bool m_InStealth;

	private float m_XPMultiplier = 0.5f;

	private float m_InnerRadius = 11f;

	private float m_OuterRadius = 18f;

	private float m_TimeToReset = 55f;

	/// <summary>
	/// Seconds after the last sighting during which this entity still counts as seen.
	/// </summary>
	private float m_TimeToRemainSeen = 7f;

	private bool m_DoDebug;

	private Color m_DebugColorOrange = new Color(1f, 0.5f, 0f);

	private List<EntityData> m_EntityData = new List<EntityData>();

	private Skills m_Skills;

	private AIEntity m_AIEntity;

	private void Awake()
	{
		m_Skills = GetComponent<Skills>();
		if (m_Skills == null)
		{
			Debug.LogError("Stealth bubble has been attached to an entity that has no Skills component: " + Radical.GetFullName(base.gameObject), base.transform);
		}
		m_AIEntity = GetComponent<AIEntity>();
	}

	private void OnEnable()
	{
		CreateTriggerVolume();
	}

	private void CreateTriggerVolume()
	{
		// Guards against building a second trigger if OnEnable runs again after a disable.
		if (!(m_TriggerVolume != null))
		{
			GameObject gameObject = new GameObject("StealthBubbleTrigger");
			Radical.SetParent(gameObject, base.gameObject);
			gameObject.transform.localPosition = Vector3.zero;
			m_TriggerVolume = gameObject.AddComponent<SphereCollider>();
			m_TriggerVolume.isTrigger = true;
			m_TriggerVolume.radius = m_OuterRadius;
			// The kinematic, gravity-free Rigidbody keeps the child trigger in place under the
			// parent.
			Rigidbody rigidbody = gameObject.AddComponent<Rigidbody>();
			rigidbody.isKinematic = true;
			rigidbody.useGravity = false;
			TriggerCallback triggerCallback = gameObject.AddComponent<TriggerCallback>();
			triggerCallback.m_CallbackObject = base.transform;
		}
	}

	private bool AlreadyHave(AIEntity aie)
	{
		return GetEntityData(aie) != null;
	}

	private bool HasBeenSeen()
	{
		// Example: last seen at 100 with a 7 s window stays "seen" until Time.time passes 107.
		return m_AIEntity.GetTimeLastSeen() + m_TimeToRemainSeen > Time.time;
	}

	private bool IsTrespassing()
	{
		return m_AIEntity.IsTrespassing();
	}

	public void OnTriggerEnterCallback(Collider other)
	{
		// Ignores this entity's own collider.
		if (other.transform == base.transform)
		{
			return;
		}
		AIEntity aIEntity = other.GetComponent<AIEntity>();
		// Only living enemies of this entity are tracked; an enemy already known is just flagged
		// as back inside, which keeps its pending XP.
		if (aIEntity != null && !aIEntity.m_Dead && aIEntity.IsEnemy(base.transform))
		{
			EntityData entityData = GetEntityData(aIEntity);
			if (entityData == null)
			{
				AddEntity(aIEntity);
			}
			else
			{
				entityData.m_IsInBubble = true;
			}
		}
	}

	public void OnTriggerExitCallback(Collider other)
	{
		AIEntity aIEntity = other.GetComponent<AIEntity>();
		if (!(aIEntity != null))
		{
			return;
		}
		EntityData entityData = GetEntityData(aIEntity);
		if (entityData != null)
		{
			entityData.m_IsInBubble = false;
			// Payout on exit needs both no recent sighting and an elapsed reset window since the
			// last award.
			if (!HasBeenSeen() && entityData.m_TimeAwarded + m_TimeToReset < Time.time)
			{
				AwardXP(entityData);
			}
		}
	}

	/// <summary>
	/// On despawn or death, an enemy still inside pays its XP now, unless already paid within the
	/// reset window, then is dropped so its callbacks are released.
	/// </summary>
	public void AIEntityEvent(AIEntity _target, AIEventNotification _event)
	{
		EntityData entityData = GetEntityData(_target);
		if (entityData != null)
		{
			if (entityData.m_IsInBubble && !HasBeenSeen() && entityData.m_TimeAwarded + m_TimeToReset < Time.time)
			{
				AwardXP(entityData);
			}
			Remove(entityData);
		}
	}

	private void AddEntity(AIEntity aie)
	{
		EntityData entityData = new EntityData();
		entityData.m_AIEntity = aie;
		aie.RegisterEventCallback(AIEventNotification.Despawn, AIEntityEvent);
		aie.RegisterEventCallback(AIEventNotification.Killed, AIEntityEvent);
		entityData.m_IsInBubble = true;
		// Example: threat 40 with the 0.5 multiplier gives at most 20 XP.
		entityData.m_MaxXP = aie.GetThreat() * m_XPMultiplier;
		// Starting at minus the reset time makes the first window check pass at any Time.time
		// above zero.
		entityData.m_TimeAwarded = 0f - m_TimeToReset;
		entityData.m_CurrentXP = 0f;
		m_EntityData.Add(entityData);
	}

	private void Remove(List<EntityData> eDataList)
	{
		foreach (EntityData eData in eDataList)
		{
			Remove(eData);
		}
	}

	private void Remove(EntityData ed)
	{
		if (ed.m_AIEntity != null)
		{
			ed.m_AIEntity.UnRegisterEventCallback(AIEventNotification.Despawn, AIEntityEvent);
			ed.m_AIEntity.UnRegisterEventCallback(AIEventNotification.Killed, AIEntityEvent);
		}
		m_EntityData.Remove(ed);
	}

	private void CheckForNullEntities()
	{
		// Removals are collected first because removing from m_EntityData while enumerating it
		// would break the foreach.
		List<EntityData> list = new List<EntityData>();
		foreach (EntityData entityDatum in m_EntityData)
		{
			// Unity's null check is also true for destroyed entities, so those records are
			// unregistered and dropped here.
			if (entityDatum.m_AIEntity == null)
			{
				list.Add(entityDatum);
			}
		}
		Remove(list);
	}

	public void Update()
	{
		bool inStealth = m_InStealth;
		// Stealth holds only while trespassing and not seen within m_TimeToRemainSeen.
		m_InStealth = !HasBeenSeen() && IsTrespassing();
		if (m_InStealth != inStealth)
		{
			ChangeStealthState();
		}
		CheckForNullEntities();
		UpdateXPValues();
	}

	private void UpdateXPValues()
	{
		List<EntityData> list = new List<EntityData>();
		foreach (EntityData item in m_EntityData)
		{
			// Records still inside their reset window earn nothing and are only drawn for
			// debugging.
			if (item.m_TimeAwarded + m_TimeToReset < Time.time)
			{
				if (!item.m_IsInBubble)
				{
					// Left the bubble and past the window: the record is dropped, so a later entry
					// starts fresh.
					list.Add(item);
				}
				else if (m_InStealth)
				{
					float percentageInside = GetPercentageInside(item.m_AIEntity.transform.position, m_InnerRadius);
					// Pending XP only rises: the best proximity reached so far is kept. Example:
					// 5.5 units away with inner radius 11 gives 0.5, so half of m_MaxXP.
					item.m_CurrentXP = Mathf.Max(item.m_CurrentXP, percentageInside * item.m_MaxXP);
					DoDebugLine(item.m_AIEntity.transform.position, (!(percentageInside > 0f)) ? m_DebugColorOrange : Color.green);
				}
				else
				{
					DoDebugLine(item.m_AIEntity.transform.position, new Color(1f, 1f, 0f));
				}
			}
			else
			{
				DoDebugLine(item.m_AIEntity.transform.position, (!m_InStealth) ? Color.yellow : Color.red);
			}
		}
		Remove(list);
	}

	private void DoDebugLine(Vector3 p, Color c)
	{
		if (m_DoDebug)
		{
			VelleZo.DrawGizmoLineAlways(base.transform.position, p, c);
		}
	}

	private void ChangeStealthState()
	{
		// Runs on either flip of m_InStealth, but clears pending XP only when stealth ended by
		// being seen while still trespassing.
		if (HasBeenSeen() && IsTrespassing())
		{
			for (int i = 0; i < m_EntityData.Count; i++)
			{
				m_EntityData[i].m_CurrentXP = 0f;
			}
		}
	}

	private float GetPercentageInside(Vector3 pos, float radius)
	{
		// Distance 0 gives 1, and any distance of the radius or more gives 0.
		return Mathf.Clamp01(1f - (base.transform.position - pos).magnitude / radius);
	}

	private void AwardXP(EntityData ed)
	{
		m_Skills.AddXP(ed.m_CurrentXP);
		// Stamping the award time starts a new m_TimeToReset window for this enemy.
		ed.m_TimeAwarded = Time.time;
		if (m_DoDebug)
		{
			Manager.GetUIManager().DoHitText(base.transform, ed.m_CurrentXP, HealthType.Structure);
		}
	}

	private EntityData GetEntityData(AIEntity aie)
	{
		for (int i = 0; i < m_EntityData.Count; i++)
		{
			if (aie.Equals(m_EntityData[i].m_AIEntity))
			{
				return m_EntityData[i];
			}
		}
		return null;
	}
}
