using UnityEngine;

/// <summary>
/// Each frame compares the quest on display with m_Quest by m_ID; a match, or a mismatch when
/// m_WaitForSelected is false, activates the children.
/// </summary>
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
        if (m_Quest != null)
        {
            QuestElement quest = Manager.GetQuestManager().GetCurrentDisplayQuestElement();
            // Assumes a quest is always on display; the returned element is not checked.
            if ((m_WaitForSelected && quest.m_ID == m_Quest.m_ID) ||
                (!m_WaitForSelected && quest.m_ID != m_Quest.m_ID))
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
