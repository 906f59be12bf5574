using System.Collections.Generic;

/// <summary>
/// Saved state of a quest reaction and of its actions, in the order of their ids.
/// </summary>
public class SaveQuestReaction
{
	public int m_ID;
	public List<SaveQuestAction> m_Actions = new List<SaveQuestAction>();

	public SaveQuestReaction()
	{
	}

	public SaveQuestReaction(int id, List<SaveQuestAction> actions)
	{
		m_ID = id;
		m_Actions = actions;
	}
}
