public partial class EventPopUpUi
{
	public partial class EventPopUpMessage
	{
		/// <summary>
		/// An object a popup message hands to its command when clicked (a quest element, for
		/// example), instead of a command string.
		/// </summary>
		public interface IMessageCommandObj
		{
		}
	}
}
