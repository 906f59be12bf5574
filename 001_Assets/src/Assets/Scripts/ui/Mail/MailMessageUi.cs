/*
 * Shows one message's heading and body text. Assigning MessageData redraws only when the new value
 * differs from the current one. Each redraw scrolls back to the top and fills the fields from the
 * message manager, or clears them for GameMessageData.None. Enabling the object also redraws.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.Mail
{
    public class MailMessageUi : MonoBehaviour
    {
        #region Public members

        public Text m_MessageHeading;
        public AutoTyper m_MessageText;
        public ScrollRect m_ScrollRect;

        public GameMessageData MessageData
        {
            get { return m_MessageData; }
            set
            {
                // Equal data leaves both the text and the scroll position untouched.
                if (!m_MessageData.Equals(value))
                {
                    m_MessageData = value;
                    OnMailMessageDataChanged();
                }
            }
        }

        #endregion

        #region Private members

        protected GameMessageData m_MessageData = GameMessageData.None;

        private void OnMailMessageDataChanged()
        {
            // A normalized y of 1 is the top of a ScrollRect, so a newly shown message starts at
            // its beginning.
            m_ScrollRect.normalizedPosition = Vector2.one;
            if (m_MessageData.Equals(GameMessageData.None))
            {
                m_MessageHeading.text = string.Empty;
                m_MessageText.Text = string.Empty;
            }
            else
            {
                m_MessageHeading.text = Manager.GetMessageManager().GetMessageHeading( MessageData );
                m_MessageText.Text = Manager.GetMessageManager().GetMessageText( MessageData );
            }
        }

        #endregion


        private void OnEnable()
        {
            OnMailMessageDataChanged();
        }
    }
}
