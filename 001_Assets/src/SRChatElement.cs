/*
 * Shows one chat line. SetState sets the speaker label in bold, using one rich-text color for the
 * local player's lines and another for everyone else's. It puts a tab before the message and
 * records the creation time that HasBeenAroundTooLong checks.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;



public class SRChatElement : MonoBehaviour
{
    private const string m_ChatPrefix = "\t";

    public Text m_Label      = null;
    public Text m_Chat       = null;

    public void SetState(string label, string chat, bool isCurrentPlayersChat)
    {
        m_Label.text = AddLabelFormatting(label + " : ", isCurrentPlayersChat);
        m_Chat.text  = m_ChatPrefix + chat;
        m_CreationTime = Time.time;
    }

    private string AddLabelFormatting(string s, bool isCurrentPlayersChat)
    {
        if (isCurrentPlayersChat)
        {
            return "<color=#FF8C00FF><b>" + s + "</b></color>";
        }
        return "<color=#00FFC0FF><b>" + s + "</b></color>";
    }

    private const float ExistenceTimeLimit = 120.0f;

    public bool HasBeenAroundTooLong()
    {
        // Example: a line created at t=30 reports true once Time.time passes 150.
        return Time.time - m_CreationTime > ExistenceTimeLimit;
    }

    private float m_CreationTime = 0.0f;

}
