/// <summary>
/// Saved state of a quest action; m_ID is the index of the action within its reaction.
/// </summary>
public class SaveQuestAction
{
	public int m_ID;

	public SaveQuestAction()
	{
	}

	public SaveQuestAction(int id)
	{
		m_ID = id;
	}
}
