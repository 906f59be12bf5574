/// <summary>
/// Quest action that spawns a VIP at a picked location; its save class is a type of the saved game.
/// </summary>
public class QASpawnVIP : QuestAction
{
	public class SaveQASpawnVIP : SaveQuestAction
	{
	}
}
