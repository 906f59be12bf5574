/*
 * Each frame, looks up a chosen main-menu panel through the UI manager. It activates this object's
 * children once that panel is active, or once it is inactive when m_WaitToActivate is false.
 * Nothing disables this component afterwards, so the children are set active again on every frame
 * the condition holds. NONE switches the check off.
 */
using UnityEngine;

[System.Serializable]
public class QWaitForMenu : QBase
{
    public UIMenu m_UIMenu;
    [Header("If false this will wait until the menu is deactivated.")]
    public bool m_WaitToActivate = true;

    public enum UIMenu
    {
        NONE,
        menu,
        missionControl,
        research,
        loadout,
        skills,
        clone
    }

    // Update is called once per frame
    void Update()
    {
        if (m_UIMenu != UIMenu.NONE)
        {
            GameObject menu = GetMenu();
            if (menu != null)
            {
                // For example, with m_WaitToActivate false and research chosen, the children turn
                // on in the first frame the research panel is inactive, which is the very first
                // frame if the panel starts closed.
                if ((m_WaitToActivate && menu.activeInHierarchy) || (!m_WaitToActivate && !menu.activeInHierarchy))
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

    GameObject GetMenu()
    {
        // Each call walks the UI manager chain again, so it returns whichever panel object is
        // current at that moment. skills and clone are panels inside the loadout menu.
        switch (m_UIMenu)
        {
            case UIMenu.NONE:
                return null;
            case UIMenu.menu:
                return Manager.GetUIManager().GetMainMenuUi().gameObject;
            case UIMenu.missionControl:
                return Manager.GetUIManager().GetMainMenuUi().MapPanelUi.gameObject;
            case UIMenu.research:
                return Manager.GetUIManager().GetMainMenuUi().ItemResearchUi.gameObject;
            case UIMenu.loadout:
                return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.gameObject;
            case UIMenu.skills:
                return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_SkillsPanelUi.gameObject;
            case UIMenu.clone:
                return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_ClonePanelUi.gameObject;
        }
        return null;
    }
}
