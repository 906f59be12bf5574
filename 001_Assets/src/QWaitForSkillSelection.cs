/*
 * Each frame, checks whether the skills panel shows the skill with ID m_SkillID as selected. It
 * activates this object's children while that result matches m_WaitForSelected.
 */
using UnityEngine;

[System.Serializable]
public class QWaitForSkillSelection : QBase
{
    public bool m_WaitForLastClone = false;
    int m_SkillID = 36;
    public bool m_WaitForSelected = true;

    ///////////////////////////////////////////////////////////////////////////
    //	Constructor
    //
    public QWaitForSkillSelection()
    {
    }

    // Update is called once per frame
    void Update()
    {
        bool foundSkill;
        // Setting m_WaitForLastClone skips the lookup and treats the skill as found. The children
        // then activate in the first frame when m_WaitForSelected is true, and never when it is
        // false.
        if (!m_WaitForLastClone)
        {
            foundSkill = Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_SkillsPanelUi.IsSkillSelected(Manager.GetSkillManager().GetSkillData(m_SkillID));
        }
        else
        {
            foundSkill = true;
        }
        if ((m_WaitForSelected && foundSkill == true) || (!m_WaitForSelected && foundSkill == false))
        {
            foreach (Transform child in transform)
            {
                if (child != null)
                    child.gameObject.SetActive(true);
            }
        }
    }
}
