using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Quest step that takes the map pings of the given quest elements away (for example once a
/// target has been reached) and refreshes the pings of the quests they belong to.
/// </summary>
public class QRemovePings : QBase
{
	/// <summary>
	/// A quest element that shows one map ping while it is on.
	/// </summary>
	public interface IQ_GetPing
	{
		Transform GetPing();
		void AddPings();
		void RemovePings();
	}

	/// <summary>
	/// A quest element that shows several map pings.
	/// </summary>
	public interface IQ_GetPings : IQ_GetPing
	{
		List<Transform> GetPings();
	}

	public List<Transform> m_Targets = new List<Transform>();

	protected override void PerformAction()
	{
		base.PerformAction();

		foreach (Transform target in m_Targets)
		{
			if (target == null)
			{
				continue;
			}

			IQ_GetPing ping = target.GetComponent<IQ_GetPing>();
			if (ping != null)
			{
				ping.RemovePings();
				QuestElement quest = QuestElement.FindParentQuestElement(target);
				if (quest != null)
				{
					quest.UpdatePings();
				}
			}
		}
	}
}
