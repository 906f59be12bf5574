using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Quest action that starts one quest drawn at random from its list; the save keeps which one.
/// </summary>
public class QARandomQuestList : QuestAction
{
	public List<QuestBase> m_Quests = new List<QuestBase>();

	private int m_Chosen = -1;

	public class SaveQARandomQuestList : SaveQuestAction
	{
		public int m_Chosen = -1;

		public SaveQARandomQuestList()
		{
		}

		public SaveQARandomQuestList(int id, int chosen)
			: base(id)
		{
			m_Chosen = chosen;
		}
	}

	public override void Perform()
	{
		if (m_Chosen < 0 && m_Quests.Count > 0)
		{
			m_Chosen = Random.Range(0, m_Quests.Count);
			m_Quests[m_Chosen].gameObject.SetActive(true);
		}
	}

	public override SaveQuestAction ToSave(int id)
	{
		return new SaveQARandomQuestList(id, m_Chosen);
	}

	public override void FromSave(SaveQuestAction a)
	{
		SaveQARandomQuestList save = a as SaveQARandomQuestList;
		if (save != null && save.m_Chosen >= 0 && save.m_Chosen < m_Quests.Count)
		{
			m_Chosen = save.m_Chosen;
			m_Quests[m_Chosen].gameObject.SetActive(true);
		}
	}
}
