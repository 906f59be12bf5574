/// <summary>
/// Quest action that picks a facility among the map locations; its save class is a type of the saved game.
/// </summary>
public class QASelectFacility : QuestAction
{
	public class SaveQASelectFacility : SaveQuestAction
	{
	}
}
