/// <summary>
/// Saved state of a quest action (a type of the saved game, SaveUIDDictionary).
/// </summary>
public class SaveQuestAction
{
}
