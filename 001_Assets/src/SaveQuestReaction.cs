/// <summary>
/// Saved state of a quest reaction (a type of the saved game, SaveUIDDictionary).
/// </summary>
public class SaveQuestReaction
{
}
