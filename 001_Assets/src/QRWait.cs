/// <summary>
/// Quest reaction that fired some seconds after it was turned on; its save class is a type of the saved game.
/// </summary>
public class QRWait : QuestReaction
{
	public class SaveQRWait : SaveQuestReaction
	{
	}
}
