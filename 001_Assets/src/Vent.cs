/*
 * Lets AI entities crawl through a high or low vent, and poisons those leaving it while its poison
 * network works. Awake prepares a poison modifier and hooks both exit ends that are active.
 * IsInteractable, InteractionStart and OnInteractionEnd each check the network and the entity's
 * immunity.
 */
using UnityEngine;

public class Vent : MonoBehaviour, BasicInteractable.IBasicInteractableExtension, PoisonNetwork.IPoisonNetwork
{
	public bool m_HighVent;

	public PoisonNetwork m_PoisonNetwork;

	public Transform m_PoisonFX;

	public BI_Events m_EndHigh;

	public BI_Events m_EndLow;

	private ModifierData5L m_ModData = new ModifierData5L();

	private ulong m_ModID;

	private void Awake()
	{
		// Poison modifier with amount 1 and time-out 3, keyed by this vent's UID.
		m_ModData.m_Ammount = 1f;
		m_ModData.m_TimeOut = 3f;
		m_ModData.m_Type = ModifierType.Poison;
		m_ModID = GetComponent<UID>().GetID();
		// Each active exit end is hooked; an inactive end is skipped.
		if (m_EndHigh != null && m_EndHigh.gameObject.activeInHierarchy)
		{
			m_EndHigh.OnInteractionEnd += OnInteractionEnd;
		}
		if (m_EndLow != null && m_EndLow.gameObject.activeInHierarchy)
		{
			m_EndLow.OnInteractionEnd += OnInteractionEnd;
		}
	}

	private void Start()
	{
		UpdatePoisonState(false);
	}

	public void OnInteractionEnd(AIEntity aie, BasicInteractable bi)
	{
		if (m_PoisonNetwork.IsWorking() && !aie.IsImmuneToPoison())
		{
			Health component = aie.GetComponent<Health>();
			if (aie.m_Modifiers != null && component != null)
			{
				aie.m_Modifiers.AddModifier(m_ModData, m_ModID);
				component.Poisoned();
				// Deals 100 damage attributed to the parent object's UID.
				component.Do_damage(new Damage_data(WeaponAmmoType.standard, 100f, 0f, null, 0f, 0f, Vector3.zero, base.transform.parent.GetComponent<UID>(), null, 0f, false, true), true);
			}
		}
	}

	public bool IsInteractable(AIEntity aie)
	{
		// Usable only when the poison does not apply (network down or entity immune) or the entity
		// is forcing the action, and only by entities able to use this vent height.
		if (!m_PoisonNetwork.IsWorking() || aie.IsImmuneToPoison() || aie.IsForcingAction())
		{
			if ((!m_HighVent && aie.CanUseLowVent()) || (m_HighVent && aie.CanUseHighVent()))
			{
				return true;
			}
		}
		return false;
	}

	public void InteractionStart(AIEntity aie)
	{
		// A forced entry into a working poisoned vent is cancelled here.
		if (m_PoisonNetwork.IsWorking() && !aie.IsImmuneToPoison())
		{
			GetComponent<BasicInteractable>().Cancel(aie);
		}
	}

	public void InteractionLogic(AIEntity aie)
	{
	}

	public void InteractionEnd(AIEntity aie)
	{
	}

	public void InteractionCancel(AIEntity aie)
	{
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive()
	{
	}

	private void UpdatePoisonState(bool _sound)
	{
		// The FX shows exactly while the network works; _sound is not read.
		m_PoisonFX.gameObject.SetActive(m_PoisonNetwork.IsWorking());
	}

	public void SetPoisoned(bool val, bool _sound)
	{
		UpdatePoisonState(_sound);
	}
}
