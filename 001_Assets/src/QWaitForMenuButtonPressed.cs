/*
 * Activates this object's children the first time a chosen main-menu button is clicked.
 * PerformAction looks up the button and subscribes OnButtonClick to its onClick event. A click
 * enables the children, and Destructor then removes the listener, so later clicks do nothing more
 * here. Removal looks the button up again, so the lookup must return the same button it returned
 * when subscribing.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[System.Serializable]
public class QWaitForMenuButtonPressed : QBase, IQ_Destructable
{
    /// <summary>
    /// NONE yields no button, so no listener is added and this component never enables the
    /// children.
    /// </summary>
    public UIMenuButton m_UIMenuButton;

    public enum UIMenuButton
    {
        NONE,
        researchMenuStartResearch,
        researchMenuAddResearcher,
        researchMenuRemoveResearcher,
        questPing,
        skillsAssignSkillPoint,
        cloneAssignSkillPoint
    }

    ///////////////////////////////////////////////////////////////////////////
    //	Constructor
    //
    public QWaitForMenuButtonPressed()
    {
    }

    protected override void PerformAction()
    {
        base.PerformAction();

        Button button = GetMenuButton();
        if (button != null)
            button.onClick.AddListener(OnButtonClick);
    }

    public void OnButtonClick()
    {
        foreach (Transform child in transform)
        {
            if (child != null)
                child.gameObject.SetActive(true);
        }

        // Unsubscribing here makes the activation happen only once. Destructor is also called
        // through IQ_Destructable, and removing a listener that was never added does nothing.
        Destructor();
    }

    public void Destructor()
    {
        Button button = GetMenuButton();
        if (button != null)
            button.onClick.RemoveListener(OnButtonClick);
    }

    Button GetMenuButton()
    {
        switch (m_UIMenuButton)
        {
            case UIMenuButton.NONE:
                return null;
            case UIMenuButton.researchMenuStartResearch:
                return Manager.GetUIManager().GetMainMenuUi().ItemResearchUi.ResearchButton;
            case UIMenuButton.researchMenuAddResearcher:
                return Manager.GetUIManager().GetMainMenuUi().ItemResearchUi.ItemResearchDetailUi.m_AddResearcherButton;
            case UIMenuButton.researchMenuRemoveResearcher:
                return Manager.GetUIManager().GetMainMenuUi().ItemResearchUi.ItemResearchDetailUi.m_RemoveResearcherButton;
            case UIMenuButton.questPing:
                return Manager.GetUIManager().GetMainMenuUi().MapPanelUi.PingButton;
            case UIMenuButton.skillsAssignSkillPoint:
                return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_SkillsPanelUi.AssignButton;
            case UIMenuButton.cloneAssignSkillPoint:
                return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_ClonePanelUi.AssignButton;
        }

        return null;
    }
}
