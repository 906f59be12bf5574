/*
 * Holds a quest node's description entries and fills in each entry's translated text when it is
 * asked for. A translation is built from the entry's token, then passed in turn through the
 * location filters, the VIP filter and generic filtering. Awake subscribes to language changes so
 * that every cached translation can be blanked, and OnDestroy removes that subscription.
 * PerformAction marks every entry as new and unseen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class QDescription : QBase, IQ_GetDescriptions_NEW
{
	public QSelectLocation 	m_Location;
	public QSpawnVIP		m_VIP;

	[HideInInspector]
	public List<QuestBase.DescriptionData> 	m_Descriptions = new List<QuestBase.DescriptionData>();
	public List<QSelectLocation> 			m_Locations = new List<QSelectLocation>();

	protected override void PerformAction()
	{
		base.PerformAction();

		// Performing the node again resets the flags, so the same entries show up again as new.
		foreach (QuestBase.DescriptionData iData in m_Descriptions)
		{
			iData.m_IsNew = true;
			iData.m_HasBeenSeen = false;
		}
	}

	private void Awake()
	{
		TextManager.LanguageChangedEvent += OnLanguageChange;
	}

	private void OnLanguageChange()
	{
		InvalidateTranslations();
	}

	private void InvalidateTranslations()
	{
		for(int i = 0; i < m_Descriptions.Count; i++)
		{
			m_Descriptions[i].m_Translation = string.Empty;
		}
	}

	private void OnDestroy()
	{
		TextManager.LanguageChangedEvent -= OnLanguageChange;
	}

	//=================================================================================
	// IQ_GetDescription
	//=================================================================================
	public Transform GetTransform() { return transform; }
	public List<QuestBase.DescriptionData> GetDescriptionData()
	{
		// An inactive node gives back a fresh empty list, so nothing is translated or cached for
		// it.
		if(gameObject.activeInHierarchy || DebugOptions.Get().m_ShowAllQuestText)
		{
			for(int i = 0; i < m_Descriptions.Count; i++)
			{
				// An empty m_Translation means the entry has not been translated yet, which is
				// also what a language change leaves behind.
				if(m_Descriptions[i].m_Translation.Length == 0)
				{
					m_Descriptions[i].m_Translation = TranslateDescription(m_Descriptions[i].m_Token);
				}
			}

			return m_Descriptions;
		}
		else
		{
			return new List<QuestBase.DescriptionData>();
		}
	}

	private string TranslateDescription(string token)
	{
		string lText = TextManager.GetLoc(token);
		
		// filter location
		if (m_Location != null)
			lText = m_Location.FilterDescription(lText, -1);
		
		// Each listed location is passed its own index i, while the single m_Location above is
		// passed -1.
		for(int i = 0; i < m_Locations.Count; ++i)
		{
			lText = m_Locations[i].FilterDescription(lText, i);
		}
		
		// filter vip
		if (m_VIP != null)
			lText = m_VIP.FilterDescription(lText);
		// we really want to process these in order

		lText = TextManager.GenericFiltering(lText);
		return lText;
	}

	/// <summary>
	/// Unlike GetDescriptionData, this rebuilds every entry whether or not the node is active.
	/// </summary>
	public void Retranslate()
	{
		for(int i = 0; i < m_Descriptions.Count; i++)
		{
			m_Descriptions[i].m_Translation = TranslateDescription(m_Descriptions[i].m_Token);
		}
	}
}
