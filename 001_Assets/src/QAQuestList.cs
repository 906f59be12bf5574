using System.Collections.Generic;

/// <summary>
/// Quest action that starts the quests of its list one after another: each perform starts the
/// next one.
/// </summary>
public class QAQuestList : QuestAction
{
	public List<QuestBase> m_Quests = new List<QuestBase>();

	private int m_Started;

	public class SaveQAQuestList : SaveQuestAction
	{
		public int m_Started;

		public SaveQAQuestList()
		{
		}

		public SaveQAQuestList(int id, int started)
			: base(id)
		{
			m_Started = started;
		}
	}

	public override void Perform()
	{
		if (m_Started < m_Quests.Count)
		{
			m_Quests[m_Started].gameObject.SetActive(true);
			m_Started++;
		}
	}

	public override SaveQuestAction ToSave(int id)
	{
		return new SaveQAQuestList(id, m_Started);
	}

	public override void FromSave(SaveQuestAction a)
	{
		SaveQAQuestList save = a as SaveQAQuestList;
		if (save != null)
		{
			m_Started = save.m_Started;
			for (int i = 0; i < m_Quests.Count; i++)
			{
				m_Quests[i].gameObject.SetActive(i < m_Started);
			}
		}
	}
}
