/*
 * Holds the XP slider, skill point text and level text for the loadout screen, and builds a
 * tooltip that shows the selected agent's XP progress. The agent is read from the loadout menu
 * manager each time it is needed.
 */
using System;
using Assets.Scripts.ui;
using UnityEngine;
using UnityEngine.UI;

public class AvailableSkillPointsUi : MonoBehaviour, IToolTipQuery 
{
    public Slider m_XpSlider;
    public Text m_SkillPointsAvailable;
    public Text m_LevelIndicator;

    public Text LevelIndicator
    {
        get { return m_LevelIndicator; }
    }

    public Text SkillPointsAvailable
    {
        get { return m_SkillPointsAvailable; }
    }

    public Slider XpSlider
    {
        get { return m_XpSlider; }
    }

    private AgentAI.AgentClass SelectedAgent
    {
        get { return Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager().GetSelectedAgentClass(); }
    }

    /// <summary>
    /// With no agent selected this is an empty string; otherwise it is current XP over the XP the
    /// skill manager requires at the agent's current level, both with no decimals, e.g. 150/400 XP.
    /// </summary>
    protected string GetXpProgressionAsString()
    {
        if (SelectedAgent == AgentAI.AgentClass.NONE)
            return String.Empty;

        SkillManager.AgentData._AgentData agentData = Manager.GetSkillManager().GetAgentSkillData(SelectedAgent);
        return string.Format("{0:0}/{1:0} XP", agentData.m_XP, Manager.GetSkillManager().GetXPRequired(agentData.m_CurrentLevel));
    }

    public string GetToolTipText(GameObject go)
    {
        return GetXpProgressionAsString();
    }
}
