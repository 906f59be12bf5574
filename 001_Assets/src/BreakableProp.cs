using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A prop that its Health can break: it swaps its working visuals for the broken ones and takes
/// the cover it gave out of use, until it is repaired. The broken state is saved.
/// </summary>
public class BreakableProp : MonoBehaviour, ILoadSave
{
	public Transform m_working_visuals;
	public Transform m_broken_visuals;

	[HideInInspector]
	public bool m_IsBroken;

	private readonly List<int> m_CoverNodeIDs = new List<int>();

	public class SaveBreakableProp : SaveComponentBase
	{
		public bool m_IsBroken;

		public SaveBreakableProp()
		{
		}

		public SaveBreakableProp(BreakableProp prop)
		{
			m_IsBroken = prop.m_IsBroken;
		}
	}

	/// <summary>
	/// Registers a cover node that stands behind this prop.
	/// </summary>
	public void AddCoverNode(int coverID)
	{
		if (!m_CoverNodeIDs.Contains(coverID))
		{
			m_CoverNodeIDs.Add(coverID);
		}
	}

	/// <summary>
	/// Sent by Health when the prop is destroyed.
	/// </summary>
	public void Death()
	{
		SetBroken(true);
	}

	/// <summary>
	/// Sent by Health when the prop is repaired.
	/// </summary>
	public void MSG_Regenerate(float val)
	{
		SetBroken(false);
	}

	private void SetBroken(bool broken)
	{
		if (m_IsBroken == broken)
		{
			return;
		}
		m_IsBroken = broken;

		if (m_working_visuals != null)
		{
			m_working_visuals.gameObject.SetActive(!broken);
		}
		if (m_broken_visuals != null)
		{
			m_broken_visuals.gameObject.SetActive(broken);
		}

		foreach (int coverID in m_CoverNodeIDs)
		{
			CoverNode node = CoverManager.Get().GetCoverNode(coverID);
			if (node == null)
			{
				continue;
			}
			if (broken)
			{
				node.BreakableDestroyed();
			}
			else
			{
				node.BreakableRepaired();
				node.BreakableEnabled();
				node.m_Breakable = this;
			}
		}
	}

	public SaveComponentBase CreateSave()
	{
		return new SaveBreakableProp(this);
	}

	public void FromSave(SaveComponentBase _parent)
	{
		SaveBreakableProp save = _parent as SaveBreakableProp;
		if (save != null)
		{
			SetBroken(save.m_IsBroken);
		}
	}
}
