/*
 * Scrolling list of game messages that sets its localized empty-list text before the base enable
 * logic runs.
 */
using Assets.Scripts.ui.Mail;

namespace Assets.Scripts.ui.Mail
{
    public class MailListUi : ItemScrollListUi<GameMessageData>
    {
        protected override void OnListEnable()
        {
            EmptyListText.text = TextManager.GetLoc("NO_MESSAGES_TEXT");
            base.OnListEnable();
        }
    }
}
