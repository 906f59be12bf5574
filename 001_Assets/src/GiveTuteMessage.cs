/*
 * Delivers tutorial messages, looked up by heading token, whenever the component is enabled, each
 * message at most once.
 */
using UnityEngine;

public class GiveTuteMessage : MonoBehaviour
{
    public string[] m_Messages;

    void OnEnable()
    {
        if (m_Messages != null)
        {
            for (int i = 0; i < m_Messages.Length; i++)
            {
                GiveMessage(m_Messages[i]);
            }
        }
    }

    /// <summary>
    /// An unknown token logs an error and delivers nothing. A message the manager reports as
    /// already delivered is skipped, so re-enabling the object does not repeat it.
    /// </summary>
    public static void GiveMessage(string messageTitleToken)
    {
        Messaging.GameMessage tutorialMessage = Manager.GetMessageManager().FindMessageWithHeadingToken(messageTitleToken);
        if (tutorialMessage == null)
        {
            Debug.LogError("Can not find tutorial message with title: " + messageTitleToken);
        }

        if (tutorialMessage != null && !Manager.GetMessageManager().Delivered(tutorialMessage))
        {
            Manager.GetMessageManager().DeliverMessage(tutorialMessage, string.Empty);
        }
    }
}
