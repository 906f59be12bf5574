/*
 * Resolves a quest element for the object this component sits on. An explicitly assigned
 * QuestElement takes priority; otherwise the quest manager is asked for the quest waiting on the
 * id of the Location on the same object.
 */
using UnityEngine;

public class QuestReference : MonoBehaviour, IQuestElement
{
    private Location m_Location;

    private QuestElement m_QuestElement;
    
    public QuestElement QuestElement
    {
        get
        {
            return m_QuestElement;
        }
        set
        {
            m_QuestElement = value;
        }
    }


    private void Awake()
    {
        if (m_Location == null)
        {
            m_Location = GetComponent<Location>();
        }
    }

    public QuestElement GetQuestElement()
    {
        // When neither source is set, the error is logged and the method goes on to return null.
        if (m_Location == null && QuestElement == null)
        {
            Debug.LogError("QuestReference has a null location & quest element" + Utils.fullname(transform), base.gameObject);
        }

        if(QuestElement)
        {
            return QuestElement;
        }

        if (m_Location != null)
        {
            return Manager.GetQuestManager().GetQuestElementWithWaitLocation(m_Location.m_ID);
        }

        return null;
    }
}
