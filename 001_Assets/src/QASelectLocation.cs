/// <summary>
/// Quest action that picks the location of a quest; its save class is a type of the saved game.
/// </summary>
public class QASelectLocation : QuestAction
{
	public class SaveQASelectLocation : SaveQuestAction
	{
	}
}
