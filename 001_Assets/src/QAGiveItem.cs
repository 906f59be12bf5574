/// <summary>
/// Quest action that awards items; its save class is a type of the saved game.
/// </summary>
public class QAGiveItem : QuestAction
{
	public class SaveQAGiveItem : SaveQuestAction
	{
	}
}
