using UnityEngine;
using System;

[Serializable] 
public class QCompleteQuest : QBase
{
	[Header("Will search up to find first quest if not defined.")]
	public QuestElement m_QuestElement;

	/// <summary>
	/// Completes the nearest quest element; the one found by searching up is cached in the field,
	/// so later runs skip the search.
	/// </summary>
	protected override void PerformAction()
	{
		base.PerformAction();
		
		// if there is no quest element, search up the tree until we find one
		if (m_QuestElement == null)
		{
			Transform iTransform = this.transform.parent;
			while (iTransform != null && m_QuestElement == null)
			{
				m_QuestElement = iTransform.GetComponent<QuestElement>();
				iTransform = iTransform.parent;
			}
		}

		if (m_QuestElement == null)
		{
			Debug.LogError("No quest element fround for : " + name, transform);
			return;
		}
		
		// Reached only when an element was assigned or found; otherwise the error above is logged
		// and nothing completes.
		m_QuestElement.Completed();
	}
}
