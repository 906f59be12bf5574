/*
 * Puts an entity's weapon away or draws it at interaction start, end and cancel, following three
 * configurable states. At start it records whether the weapon was out, so a Revert state can
 * restore it later. That record is removed only after end or cancel has acted on it.
 */
using System.Collections.Generic;
using UnityEngine;

public class BI_Weapons : MonoBehaviour, BasicInteractable.IBasicInteractableExtension
{
	public enum WeaponState
	{
		NONE,
		PutAway,
		PullWeaponOut,
		Revert
	}

	public WeaponState m_Start;

	public WeaponState m_End;

	public WeaponState m_Cancel;

	private Dictionary<AIEntity, WeaponState> m_PastStates = new Dictionary<AIEntity, WeaponState>();

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}

	public void InteractionStart(AIEntity aie)
	{
		WeaponState value = WeaponState.PullWeaponOut;
		if (!aie.HasWeaponOut())
		{
			value = WeaponState.PutAway;
		}
		// Dictionary.Add throws on a duplicate key, so an entity must end or cancel before it
		// starts this interaction again.
		m_PastStates.Add(aie, value);
		DoStuff(aie, m_Start);
	}

	public void InteractionLogic(AIEntity aie)
	{
	}

	public void InteractionEnd(AIEntity aie)
	{
		DoStuff(aie, m_End);
		if (m_PastStates.ContainsKey(aie))
		{
			m_PastStates.Remove(aie);
		}
	}

	public void InteractionCancel(AIEntity aie)
	{
		DoStuff(aie, m_Cancel);
		if (m_PastStates.ContainsKey(aie))
		{
			m_PastStates.Remove(aie);
		}
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive()
	{
	}

	private void DoStuff(AIEntity aie, WeaponState s)
	{
		switch (s)
		{
		case WeaponState.PutAway:
			aie.PutWeaponAway(false, false);
			break;
		case WeaponState.PullWeaponOut:
			aie.GetWeaponOut();
			break;
		case WeaponState.Revert:
			if (m_PastStates.ContainsKey(aie))
			{
				// The recorded state is always PutAway or PullWeaponOut, so this recursion goes
				// only one level deep.
				DoStuff(aie, m_PastStates[aie]);
			}
			break;
		}
	}
}
