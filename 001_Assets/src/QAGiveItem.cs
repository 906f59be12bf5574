using System.Collections.Generic;

/// <summary>
/// Quest action that awards items; the items are drawn once and kept in the save, so a loaded game
/// awards the same ones.
/// </summary>
public class QAGiveItem : QuestAction
{
	public ItemAwarder m_ItemAwarder = new ItemAwarder();

	public class SaveQAGiveItem : SaveQuestAction
	{
		public List<int> m_Prototypes = new List<int>();
		public List<int> m_Blueprints = new List<int>();

		public SaveQAGiveItem()
		{
		}

		public SaveQAGiveItem(int id, ItemAwarder awarder)
			: base(id)
		{
			if (awarder.m_RandomItemsSet)
			{
				m_Prototypes = awarder.m_Prototypes;
				m_Blueprints = awarder.m_Blueprints;
			}
		}
	}

	public override void Perform()
	{
		// AwardLoot draws the items first unless they were drawn already (a loaded game).
		Manager.GetItemManager().AwardLoot(m_ItemAwarder);
	}

	public override SaveQuestAction ToSave(int id)
	{
		return new SaveQAGiveItem(id, m_ItemAwarder);
	}

	public override void FromSave(SaveQuestAction a)
	{
		SaveQAGiveItem save = a as SaveQAGiveItem;
		if (save != null && (save.m_Prototypes.Count > 0 || save.m_Blueprints.Count > 0))
		{
			m_ItemAwarder.m_Prototypes = save.m_Prototypes;
			m_ItemAwarder.m_Blueprints = save.m_Blueprints;
			m_ItemAwarder.m_RandomItemsSet = true;
		}
	}
}
