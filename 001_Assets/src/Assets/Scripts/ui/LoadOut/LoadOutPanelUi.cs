/*
 * Base class for loadout menu panels that work on one selected agent. When the panel is enabled,
 * it makes sure the loadout menu manager holds an agent that this panel accepts, then shows that
 * agent's wardrobe in the model preview. Subclasses decide which agents are accepted through
 * IsAgentSelectorEnabled. Once the panel has started, the agent selector panel among its children
 * is handed the AgentSelectorEvents receiver, and agent buttons are looked up through that child
 * panel.
 */
using System;
using Assets.Scripts.ui.MainMenu;

namespace Assets.Scripts.ui.LoadOut
{
    using UnityEngine;
    public abstract class LoadOutPanelUi : MenuPanelUi, IAgentSelectorEvents
    {
        public IAgentSelectorEvents AgentSelectorEvents
        {
            get { return m_AgentSelectorEvents; }
            set { m_AgentSelectorEvents = value; }
        }

        public IAgentSelectorEvents m_AgentSelectorEvents;

        public virtual void OnAgentSelected(AgentAI.AgentClass agent)
        {
        }

        protected LoadoutMenuManager GetLoadoutMenuManager()
        {
            return Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager();
        }

        public abstract bool IsAgentSelectorEnabled(AgentAI.AgentClass agent);

        /// <summary>
        /// Walks AgentAI.AgentClasses in order and returns the first class that both has an agent
        /// and is accepted by this panel; NONE means no class qualified.
        /// </summary>
        AgentAI.AgentClass GetFirstValidAgentForLoadoutPage()
        {
            foreach (var agentClass in AgentAI.AgentClasses)
            {
                if (AgentAI.GetAgent(agentClass) != null && IsAgentSelectorEnabled(agentClass))
                {
                    return agentClass;
                }
            }

            return AgentAI.AgentClass.NONE;
        }

        protected override void OnMenuPanelEnable()
        {
            // The agent is fixed before the preview update, because UpdatePreviewModel reads the
            // selected agent back from the loadout menu manager.
            SetSelectedAgent();
            UpdatePreviewModel();
            base.OnMenuPanelEnable();
        }

        protected virtual void SetSelectedAgent()
        {
            AgentAI.AgentClass agentClass = GetLoadoutMenuManager().GetSelectedAgentClass();
            // A stored selection is kept only when it is not NONE and this panel accepts it;
            // otherwise the first valid class replaces it, and that class may itself be NONE.
            if (agentClass == AgentAI.AgentClass.NONE
                || !IsAgentSelectorEnabled(agentClass))
            {
                agentClass = GetFirstValidAgentForLoadoutPage();
            }

            GetLoadoutMenuManager().SetSelectedAgent(agentClass);
        }

        public bool HasAnyAgentSelectorsEnabled()
        {
            // Casts each integer from 0 up to the number of enum values minus one back to an agent
            // class; with five values, for example, classes 0 to 4 are tried and NONE's value is
            // skipped.
            var agentCount = Enum.GetValues(typeof (AgentAI.AgentClass)).Length;
            for (int i = 0; i < agentCount; i++)
            {
                // We don't consider NONE as a valid loadout
                if (i != (int) AgentAI.AgentClass.NONE && IsAgentSelectorEnabled((AgentAI.AgentClass) i))
                {
                    return true;
                }
            }

            return false;
        }

        protected override void MenuPanelStarted()
        {
            base.MenuPanelStarted();
            ConfigureAgentSelectorPanel();
        }

        void ConfigureAgentSelectorPanel()
        {
            var panel = GetComponentInChildren<AgentSelectorPanelUi>();
            if (panel != null)
            {
                // Only the first AgentSelectorPanelUi found among the children gets the receiver;
                // if there is none, nothing is wired.
                panel.AgentSelectorEvents = AgentSelectorEvents;
            }
        }

        public AgentSelectorButton GetAgentButton(AgentAI.AgentClass aClass)
        {
            var panel = GetComponentInChildren<AgentSelectorPanelUi>();
            return panel != null ? panel.GetAgentButton(aClass) : null;
        }

        protected virtual void UpdatePreviewModel()
        {
            var agent = GetLoadoutMenuManager().GetSelectedAgentAI();
            // With no selected agent, the preview is left unchanged.
            if (agent != null)
            {
                Manager.GetUIManager().GetModelPreviewManager().PreviewWardrobeInstance(agent.m_Wardrobe);
            }
        }

        public bool IsAgentSelected(AgentAI.AgentClass agent)
        {
            return Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager().GetSelectedAgentClass() == agent;
        }
    }
}
