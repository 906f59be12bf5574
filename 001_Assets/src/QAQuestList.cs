/// <summary>
/// Quest action that starts the quests of its list one after another; its save class is a type of the saved game.
/// </summary>
public class QAQuestList : QuestAction
{
	public class SaveQAQuestList : SaveQuestAction
	{
	}
}
