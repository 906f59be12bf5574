/*
 * Each frame, compares the quest on display in the quest manager with m_Quest by m_ID. It
 * activates this object's children while they match, or while they differ when m_WaitForSelected
 * is false.
 */
using UnityEngine;

[System.Serializable]
public class QWaitForQuestSelection : QBase
{
    public QuestElement m_Quest;
    public bool m_WaitForSelected = true;

    ///////////////////////////////////////////////////////////////////////////
    //	Constructor
    //
    public QWaitForQuestSelection()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Without an assigned quest the check never runs and the children stay as they are.
        if (m_Quest != null)
        {
            QuestElement quest = Manager.GetQuestManager().GetCurrentDisplayQuestElement();
            // No quest on display counts as a mismatch.
            if ((m_WaitForSelected && quest != null && quest.m_ID == m_Quest.m_ID) ||
                (!m_WaitForSelected && (quest == null || quest.m_ID != m_Quest.m_ID)))
            {
                foreach (Transform child in transform)
                {
                    if (child != null)
                        child.gameObject.SetActive(true);
                }
            }
        }
    }
}
