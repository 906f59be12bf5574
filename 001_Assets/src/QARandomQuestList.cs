/// <summary>
/// Quest action that starts one quest drawn at random from its list; its save class is a type of the saved game.
/// </summary>
public class QARandomQuestList : QuestAction
{
	public class SaveQARandomQuestList : SaveQuestAction
	{
	}
}
