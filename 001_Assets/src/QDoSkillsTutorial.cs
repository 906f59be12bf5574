/*
 * Runs a frame-by-frame tutorial that walks the player to spending skill points. DoTutorial first
 * waits until one of the first four agent classes has skill data with a current level above zero.
 * It then moves a pointer along the menu button, the loadout button, the skills button, an agent
 * button and the assign button, one prompt state at a time. Each wait state checks that the
 * expected menu is open, and CheckMenuIsActive rewinds to an earlier prompt whenever the player
 * closes a menu. The tutorial completes once the selected class's current level differs from its
 * available skill points: it delivers a story message, deactivates itself and its parent and
 * completes the parent quest element, while Destructor destroys the UI it fetched.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class QDoSkillsTutorial : QBase, IQ_Destructable
{
    public enum UIElement
    {
        menuButton,
        loadoutScreenButton,
        skillsScreenButton,
        skillsScreenAgentButton,
        skillsAssignSkillButton,
        skillsSkillButton,
        skillInfoPanel,
    }
    public enum UIMenu
    {
        menu,
        loadout,
        skills,
    }

    public Sprite m_LeftClickSprite;
    public Sprite m_InteractSprite;

    private TutorialPointerEx m_TutorialPointer;
    /// <summary>
    /// Fetched from the UI manager on first access and cached until Stop destroys it.
    /// </summary>
    public TutorialPointerEx TutorialPointer
    {
        get
        {
            if (m_TutorialPointer == null)
                m_TutorialPointer = Manager.GetUIManager().GetTutorialPointerEx();
            return m_TutorialPointer;
        }
    }

    private TutorialPointerEx m_TutorialPointer2;
    /// <summary>
    /// Fetched lazily in the same way as TutorialPointer, as a separate instance with its own
    /// field.
    /// </summary>
    public TutorialPointerEx TutorialPointer2
    {
        get
        {
            if (m_TutorialPointer2 == null)
                m_TutorialPointer2 = Manager.GetUIManager().GetTutorialPointerEx();
            return m_TutorialPointer2;
        }
    }

    private TutorialPointerEx m_TutorialPointer3;
    /// <summary>
    /// Fetched lazily in the same way as TutorialPointer, as a separate instance with its own
    /// field.
    /// </summary>
    public TutorialPointerEx TutorialPointer3
    {
        get
        {
            if (m_TutorialPointer3 == null)
                m_TutorialPointer3 = Manager.GetUIManager().GetTutorialPointerEx();
            return m_TutorialPointer3;
        }
    }

    private OffScreenPointer m_OffScreenPointer;
    /// <summary>
    /// On creation the pointer is given the ping tracker colour; like the others, it is cached
    /// until Stop clears it.
    /// </summary>
    public OffScreenPointer OffScreenPointer
    {
        get
        {
            if (m_OffScreenPointer == null)
            {
                m_OffScreenPointer = Manager.GetUIManager().MapPingPointersUi.GetOffScreenPointer();
                m_OffScreenPointer.PointerColor = SrColors.PingOffScreenEntityTrackerColor;                
            }
            return m_OffScreenPointer;
        }
    }

    private TutorialDetailPanel m_TutorialDetail;
    public TutorialDetailPanel TutorialDetail
    {
        get
        {
            return m_TutorialDetail ?? (m_TutorialDetail = Manager.GetUIManager().GetTutorialDetailPanel());
        }
    }

    /// <summary>
    /// Answers the base class's reload query with whether this object is currently active in the
    /// hierarchy.
    /// </summary>
    protected override bool ReactivateOnLoad()
    {
        return gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Unlike the fast travel tutorial, there is no already-done check: the coroutine always
    /// starts.
    /// </summary>
    protected override void PerformAction()
    {
        base.PerformAction();

        StartCoroutine(DoTutorial());
    }

    private enum TutorialState
    {
        waitForSkills,
        promptMenu,
        waitForMenu,
        promptLoadoutMenu,
        waitForLoadoutMenu,
        promptSkillsMenu,
        waitForSkillsMenu,
        promptSelectAgentWithSkills,
        waitForAgentWithSkills,
        promptPickSkillAndPurchaseUpgrade,
        waitForComplete,
        Complete,
    }

    private TutorialState m_TutorialState;

    IEnumerator DoTutorial()
	{
        m_TutorialState = TutorialState.waitForSkills;

        // Polls once per frame through the yield at the bottom, and stops on Complete or when this
        // object is no longer active in the hierarchy.
        while (gameObject.activeInHierarchy && m_TutorialState != TutorialState.Complete)
        {
            switch (m_TutorialState)
            {
                case TutorialState.waitForSkills:
                    // GetAgentClassWithSkillPoints returns NONE while no class qualifies, so this
                    // state just keeps waiting.
                    if (GetAgentClassWithSkillPoints() != AgentAI.AgentClass.NONE)
                    {
                        m_TutorialState = TutorialState.promptMenu;
                    }
                    break;
                case TutorialState.promptMenu:
                    // The as-cast yields null if the menu button's transform is not a
                    // RectTransform.
                    TutorialPointer.ShowPointerAtRect(m_LeftClickSprite, this.GetUIElementRef(UIElement.menuButton) as RectTransform);
                    // Each prompt state runs for a single frame and moves straight to its wait
                    // state, so each pointer is set up once per visit.
                    m_TutorialState = TutorialState.waitForMenu;
                    break;
                case TutorialState.waitForMenu:
                    if (MenuIsActive(UIMenu.menu))
                    {
                        m_TutorialState = TutorialState.promptLoadoutMenu;
                    }
                    break;
                case TutorialState.promptLoadoutMenu:
                    TutorialPointer.ShowPointer(m_LeftClickSprite, GetUIElementRef(UIElement.loadoutScreenButton));
                    TutorialPointer.MoveToTop();
                    m_TutorialState = TutorialState.waitForLoadoutMenu;
                    break;
                case TutorialState.waitForLoadoutMenu:
                    // CheckMenuIsActive runs first; if the main menu has closed, it rewinds to
                    // promptMenu, and the && skips the loadout check.
                    if (CheckMenuIsActive(UIMenu.menu, TutorialState.promptMenu)
                        && MenuIsActive(UIMenu.loadout))
                    {
                        m_TutorialState = TutorialState.promptSkillsMenu;
                    }
                    break;
                case TutorialState.promptSkillsMenu:
                    TutorialPointer.ShowPointer(m_LeftClickSprite, GetUIElementRef(UIElement.skillsScreenButton));
                    m_TutorialState = TutorialState.waitForSkillsMenu;
                    break;
                case TutorialState.waitForSkillsMenu:
                    // Closing the loadout menu rewinds to promptLoadoutMenu before the skills
                    // panel is checked.
                    if (CheckMenuIsActive(UIMenu.loadout, TutorialState.promptLoadoutMenu)
                        && MenuIsActive(UIMenu.skills))
                    {
                        m_TutorialState = TutorialState.promptSelectAgentWithSkills;
                    }
                    break;
                case TutorialState.promptSelectAgentWithSkills:
                    TutorialPointer.ShowPointer(m_LeftClickSprite, GetUIElementRef(UIElement.skillsScreenAgentButton));
                    m_TutorialState = TutorialState.waitForAgentWithSkills;
                    break;
                case TutorialState.waitForAgentWithSkills:
                    // Closing the skills panel rewinds to promptSkillsMenu; otherwise the step
                    // advances for any selected class with current level above zero, not only the
                    // class whose button was pointed at.
                    if (CheckMenuIsActive(UIMenu.skills, TutorialState.promptSkillsMenu)
                        && AgentClassHasSkillPoints(Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager().GetSelectedAgentClass()))
                    {
                        m_TutorialState = TutorialState.promptPickSkillAndPurchaseUpgrade;
                    }
                    break;
                case TutorialState.promptPickSkillAndPurchaseUpgrade:
                    // Moves the pointer to the assign button with localized text and opens the
                    // detail panel; both are raised to the top so they draw over the menu.
                    TutorialPointer.ShowPointer(() => GetLoc("TUTE_SKILLS_01"), m_LeftClickSprite, GetUIElementRef(UIElement.skillsAssignSkillButton));
                    TutorialPointer.MoveToTop();
                    TutorialDetail.Show(() => GetLoc("TUTE_SKILLS_04"));
                    TutorialDetail.MoveToTop();
                    m_TutorialState = TutorialState.waitForComplete;
                    break;
                case TutorialState.waitForComplete:
                    // Here, closing the skills panel rewinds all the way to promptMenu rather than
                    // to the skills button prompt.
                    if (CheckMenuIsActive(UIMenu.skills, TutorialState.promptMenu))
                    {
                        // Switching to a class with current level zero sends the player back to
                        // the agent button prompt.
                        if (!AgentClassHasSkillPoints(Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager().GetSelectedAgentClass()))
                        {
                            m_TutorialState = TutorialState.promptSelectAgentWithSkills;
                        }
                        else
                        {
                            var agentdata = (SkillManager.AgentData)Manager.GetSkillManager().GetAgentSkillData(Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager().GetSelectedAgentClass());
                            // Completion compares level with available points: with a level of 2
                            // and 2 available points it keeps waiting, while 2 against 1 differs
                            // and ends the tutorial.
                            if (agentdata.m_CurrentLevel != agentdata.m_AvailableSkillPoints)
                            {
                                m_TutorialState = TutorialState.Complete;
                                // Delivers the message whose heading token matches, passing an
                                // empty string as the second argument.
                                Manager.GetMessageManager().DeliverMessage(Manager.GetMessageManager().FindMessageWithHeadingToken("STORY_TUTE_SKILLS_TITLE"), string.Empty);
                            }
                        }
                    }
                    break;
                case TutorialState.Complete:
                    break;
            }

            yield return null;
        }

        Debug.Log("Skills tutorial finished");
        
        // The parent is deactivated first, then this object; after that, the nearest parent quest
        // element is marked completed.
        transform.parent.gameObject.SetActive(false);
        gameObject.SetActive(false);

        var e = QuestElement.FindParentQuestElement(transform);
        e.Completed();
	}

    /// <summary>
    /// Called through IQ_Destructable to tear down any tutorial UI this object fetched.
    /// </summary>
    public void Destructor()
    {
        Stop();
    }

    /// <summary>
    /// Destroys only the pieces that were actually fetched, then clears each field so the lazy
    /// properties would start fresh.
    /// </summary>
    private void Stop()
    {
        if (m_TutorialPointer != null)
        {
            Destroy(m_TutorialPointer.gameObject);
            m_TutorialPointer = null;
        }
        if (m_TutorialPointer2 != null)
        {
            Destroy(m_TutorialPointer2.gameObject);
            m_TutorialPointer2 = null;
        }
        if (m_TutorialPointer3 != null)
        {
            Destroy(m_TutorialPointer3.gameObject);
            m_TutorialPointer3 = null;
        }
        if (m_OffScreenPointer != null)
        {
            Destroy(m_OffScreenPointer.gameObject);
            m_OffScreenPointer = null;
        }
        if(m_TutorialDetail != null)
        {
            Destroy(m_TutorialDetail.gameObject);
            m_TutorialDetail = null;
        }
    }

    /// <summary>
    /// Looks up the localized text for the token and passes it through GenericFiltering.
    /// </summary>
    protected string GetLoc(string token)
    {
        return TextManager.GenericFiltering(TextManager.GetLoc(token));
    }
    
    /// <summary>
    /// Accepts a UID only when its m_Dead flag is false.
    /// </summary>
    private bool PickClosestCivFilterDelegate(UID u)
    {
        return !u.m_Dead;
    }

    /// <summary>
    /// Tries class values 0 to 3 in order and returns the first that qualifies, so the lowest
    /// numbered class wins; returns NONE when none of the four do.
    /// </summary>
    private AgentAI.AgentClass GetAgentClassWithSkillPoints()
    {
        for (int i = 0; i < 4; i++)
        {
            if(AgentClassHasSkillPoints((AgentAI.AgentClass)i))
            {
                return (AgentAI.AgentClass)i;
            }
        }

        return AgentAI.AgentClass.NONE;
    }

    /// <summary>
    /// Qualifies a class by its skill data's m_CurrentLevel being above zero; the Unity object
    /// check makes a missing or destroyed skill manager count as false.
    /// </summary>
    private bool AgentClassHasSkillPoints(AgentAI.AgentClass c)
    {
        SkillManager skillManager = Manager.GetSkillManager();

        if (skillManager)
            return skillManager.GetAgentSkillData(c).m_CurrentLevel > 0;
        return false;
    }

    /// <summary>
    /// Maps each tutorial UI element to its transform in the main menu hierarchy; unknown elements
    /// give null.
    /// </summary>
    private Transform GetUIElementRef(UIElement element)
    {
        switch (element)
        {
            case UIElement.menuButton:
                return Manager.GetUIManager().GetToggleMainMenuButton().transform;
            case UIElement.loadoutScreenButton:
                return Manager.GetUIManager().GetMainMenuUi().LoadoutButton.transform;
            case UIElement.skillsScreenButton:
                return Manager.GetUIManager().GetMainMenuUi().SkillsButton.transform;
            case UIElement.skillsScreenAgentButton:
                // The agent button is looked up for the same class the waitForSkills check found,
                // and gives null when the panel has no button for it.
                var btn = Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_SkillsPanelUi.GetAgentButton(GetAgentClassWithSkillPoints());
                if (btn != null)
                {
                    return btn.m_Button.transform;
                }
                return null;
            case UIElement.skillsAssignSkillButton:
                return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_SkillsPanelUi.AssignButton.transform;
            case UIElement.skillsSkillButton:
                return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_SkillsPanelUi.SkillsListUi.transform;
            case UIElement.skillInfoPanel:
                return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_SkillsPanelUi.m_NextSkillInfoUi.transform;
            default:
                return null;
        }
    }

    /// <summary>
    /// False when no menu object is mapped or when the object is not active in the hierarchy.
    /// </summary>
    private bool MenuIsActive(UIMenu m)
    {
        var g = GetMenu(m);
        return g != null && g.activeInHierarchy;
    }

    /// <summary>
    /// Has a side effect: when the menu is closed, it also rewinds the tutorial to state s before
    /// returning false.
    /// </summary>
    private bool CheckMenuIsActive(UIMenu m, TutorialState s)
    {
        if (!MenuIsActive(m))
        {
            m_TutorialState = s;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Maps each menu to its GameObject: the main menu, its loadout menu, or the loadout menu's
    /// skills panel; unknown values give null.
    /// </summary>
    private GameObject GetMenu(UIMenu m)
    {
        switch (m)
        {
            case UIMenu.menu:
                return Manager.GetUIManager().GetMainMenuUi().gameObject;
            case UIMenu.loadout:
                return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.gameObject;
            case UIMenu.skills:
                return Manager.GetUIManager().GetMainMenuUi().MainLoadOutMenuUi.m_SkillsPanelUi.gameObject;
            default:
                return null;
        }
    }

    /// <summary>
    /// True when the class matches the one currently selected in the loadout menu.
    /// </summary>
    private bool AgentIsSelected(AgentAI.AgentClass c)
    {
        return c == Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager().GetSelectedAgentClass();
    }
}
