using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class QCreateQuest : QBase
{
	public QuestElement m_QuestElement;

	QuestElement m_CreatedQuest;

	/// <summary>
	/// Spawns a copy of the assigned quest element as a child of this step.
	/// </summary>
	protected override void PerformAction()
	{
		base.PerformAction();
		m_CreatedQuest = MonoBehaviour.Instantiate( m_QuestElement );
		m_CreatedQuest.transform.parent = transform;
		
		// ensure this guys paret addrerss and id are the same as the current quest
		List<int> lParentAddress = new List<int>( m_Address.ToArray() );
		lParentAddress.Insert( 0, m_ID );
		QBase[] lClosestQBase = m_CreatedQuest.gameObject.GetComponentsInChildren<QBase>( true );
		foreach (QBase iChild in lClosestQBase)
			iChild.m_Address = lParentAddress;
	}
}
