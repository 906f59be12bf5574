/*
 * Fades an entity's xray alpha through its Wardrobe during an interaction, keeping one entry per
 * entity with its own elapsed time. Each logic call moves the alpha from m_XrayFadeStart toward
 * m_XrayFadeEnd over m_XrayFadeTime seconds. End snaps to the end value and cancel snaps back to
 * the start value. An alpha below 0.1 also turns off rendering, except on a remote client.
 */
using System.Collections.Generic;
using UnityEngine;

public class BI_XrayFade : MonoBehaviour, BasicInteractable.IBasicInteractableExtension
{
	private class EntityEntry
	{
		public AIEntity m_Entity;

		public Wardrobe m_Wardrobe;

		public float m_Timer;
	}

	[Range(0f, 1f)]
	public float m_XrayFadeStart;

	[Range(0f, 1f)]
	public float m_XrayFadeEnd = 1f;

	public float m_XrayFadeTime = 1f;

	private List<EntityEntry> m_entries = new List<EntityEntry>();

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}

	public void InteractionStart(AIEntity aie)
	{
		m_entries.Add(new EntityEntry());
		EntityEntry entityEntry = m_entries[m_entries.Count - 1];
		entityEntry.m_Timer = 0f;
		entityEntry.m_Entity = aie;
		entityEntry.m_Wardrobe = aie.GetComponent<Wardrobe>();
	}

	public void InteractionLogic(AIEntity aie)
	{
		EntityEntry entityEntry = GetEntityEntry(aie);
		if (entityEntry != null)
		{
			entityEntry.m_Timer += Time.deltaTime;
			// With a 1-second fade from 0 to 1, an entity 0.25 seconds in gets an alpha of 0.25.
			float num = Mathf.Clamp01(entityEntry.m_Timer / m_XrayFadeTime);
			float a = Mathf.Lerp(m_XrayFadeStart, m_XrayFadeEnd, num);
			SetXray(entityEntry, a);
		}
	}

	public void InteractionEnd(AIEntity aie)
	{
		// The alpha is applied before the entry is removed, because SetXray finds the entity
		// through its entry.
		SetXray(aie, m_XrayFadeEnd);
		RemoveEntry(aie);
	}

	public void InteractionCancel(AIEntity aie)
	{
		SetXray(aie, m_XrayFadeStart);
		RemoveEntry(aie);
	}

	private void SetXray(AIEntity aie, float a)
	{
		SetXray(GetEntityEntry(aie), a);
	}

	private void SetXray(EntityEntry ee, float a)
	{
		if (ee != null)
		{
			ee.m_Entity.Log(" BI_XRAY_Fade " + a);
			ee.m_Wardrobe.SetXrayAlpha(a);
			if (a < 0.1f && !SrNetworkManager.RemoteClient)
			{
				ee.m_Entity.SetRenderDisable(RenderDisable.Wonka);
			}
			if (a > 0.1f)
			{
				ee.m_Entity.SetRenderEnable(RenderDisable.Wonka);
			}
		}
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive()
	{
	}

	private void RemoveEntry(AIEntity aie)
	{
		for (int i = 0; i < m_entries.Count; i++)
		{
			if (aie == m_entries[i].m_Entity)
			{
				m_entries.RemoveAt(i);
				// Stepping back keeps the next entry from being skipped, so every duplicate entry
				// for the entity is removed.
				i--;
			}
		}
	}

	private EntityEntry GetEntityEntry(AIEntity aie)
	{
		for (int i = 0; i < m_entries.Count; i++)
		{
			if (aie == m_entries[i].m_Entity)
			{
				return m_entries[i];
			}
		}
		return null;
	}
}
