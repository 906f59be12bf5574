/*
 * One row of the mail list, bound to a single GameMessageData. Setting data hides the row for
 * GameMessageData.None; otherwise it fills the heading from the message manager and sets a read
 * toggle. Each list update fetches the message again by id, so a change in read state reaches the
 * row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.Mail
{
    internal class MailListElementUi : ListElementUi<GameMessageData>
    {
        private GameMessageData m_MessageData = GameMessageData.None;

        [Tooltip("Displays message heading")]
        public Text m_MessageHeading;

        [Tooltip("Toggle indicating if message has been read")]
        public Toggle m_MessageRead;

        #region Overrides of ListElementUI<GameMessageData>

        public override void SetListElementData(GameMessageData _messageData)
        {
            // An empty entry hides the row instead of showing a blank one.
            gameObject.SetActive(!_messageData.Equals(GameMessageData.None));
			m_MessageData = _messageData;

	        PopulateFields();
        }

		private void PopulateFields()
	    {
			if (m_MessageData.Equals(GameMessageData.None))
			{
				m_MessageHeading.text = string.Empty;
			}
		    else
		    {
				m_MessageHeading.text = Manager.GetMessageManager().GetMessageHeading(m_MessageData);
			    
				// The toggle takes the inverse of m_Read, so it is on while the message is unread.
				m_MessageRead.isOn = !m_MessageData.m_Read;
			}
		}

		public override GameMessageData GetItemData()
        {
            return m_MessageData;
        }

		public override void ListItemUpdate()
		{
			SetListElementData(Manager.GetMessageManager().GetMessageData(m_MessageData.m_GameMessageId));
			
			PopulateFields();

			base.ListItemUpdate();
		}
        #endregion
    }
}
