/*
 * Groups the GameMessage components under one GameObject as a story line, with a localized title
 * and an id taken from the instance id.
 */
using UnityEngine;
using Messaging;
using System.Globalization;

public class StoryLine : MonoBehaviour
{
    public string m_StoryLineTitleToken;

    protected GameMessage[] m_Messages;

    public string StoryLineId
    {
        get
        {
            return this.GetInstanceID().ToString(CultureInfo.InvariantCulture);
        }
    }

    public string Title
    {
        get
        {
            return TextManager.GetLoc(m_StoryLineTitleToken, true, false);
        }
    }

    public GameMessage[] Messages
    {
        get
        {
            // Children, inactive ones included, are gathered on first use and cached, so messages
            // added later are not seen.
            return m_Messages ?? (m_Messages = this.GetComponentsInChildren<GameMessage>(true));
        }
    }
}
