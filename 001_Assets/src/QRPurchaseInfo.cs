/// <summary>
/// Quest reaction that fired when the player bought it (an information purchase in mission control); its save class is a type of the saved game.
/// </summary>
public class QRPurchaseInfo : QuestReaction
{
	public class SaveQRPurchaseInfo : SaveQuestReaction
	{
	}
}
