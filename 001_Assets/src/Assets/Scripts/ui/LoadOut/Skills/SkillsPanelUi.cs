/*
 * Drives the skills page of the loadout menu. The page has a skill list, two info panels for the
 * selected skill's current and next level, an assign button, and the selected agent's XP, skill
 * points and level. The list reports selection back through the IListEvents callbacks, which store
 * m_SelectedSkill and refresh the info panels and the assign button. Pressing assign checks with
 * the skill manager and, if it allows it, sends the request through the local player. While the
 * panel is enabled, skill data change events only set m_UiDirty, and LateUpdate rebuilds the UI
 * once, so several changes in one frame cost a single refresh.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Assets.Scripts.ui.LoadOut.Skills
{
    public class SkillsPanelUi : LoadOutPanelUi, IListEvents<SkillManager.SkillData>
    {
        [Tooltip("Displays available skills info")]
        public UiPrefabContainer m_CurrentSkillInfoUi;

        [Tooltip("Displays available skills info")]
        public UiPrefabContainer m_NextSkillInfoUi;

        [Tooltip("Displays available skills")]
        public UiPrefabContainer m_SkillsListContainer;

        [Tooltip("Displays available skill points")]
        public UiPrefabContainer m_AvailableSkillPointsContainer;

        /// <summary>
        /// Set by OnSkillDataChanged and cleared by UpdateDirtyUi after the rebuild in LateUpdate.
        /// </summary>
        public bool m_UiDirty = false;

        /// <summary>
        /// Skill whose details fill the info panels. It is null when the list is empty, and then
        /// both info panels and the assign button are hidden.
        /// </summary>
        protected SkillManager.SkillData m_SelectedSkill;

        // Sub-containers
        public AvailableSkillPointsUi AvailableSkillPointsUi
        {
            // Looked up from the container's instance on every read, with the true argument so
            // inactive objects are found too. The XP, points and level accessors below chain
            // through it.
            get { return m_AvailableSkillPointsContainer.GetComponentInInstance<AvailableSkillPointsUi>(true); }
        }

        public Slider XpSlider
        {
            get { return AvailableSkillPointsUi.XpSlider; }
        }

        public Text SkillPointsAvailable
        {
            get { return AvailableSkillPointsUi.SkillPointsAvailable; }
        }

        public Text LevelIndicator
        {
            get { return AvailableSkillPointsUi.LevelIndicator; }
        }

        public SkillsListUi SkillsListUi
        {
            get { return m_SkillsListContainer.GetComponentInInstance<SkillsListUi>(true); }
        }

        public SkillInfoUi CurrentSkillInfoUi
        {
            get { return m_CurrentSkillInfoUi.GetComponentInInstance<SkillInfoUi>(true); }
        }

        public SkillInfoUi NextSkillInfoUi
        {
            get { return m_NextSkillInfoUi.GetComponentInInstance<SkillInfoUi>(true); }
        }

        public Button AssignButton 
        {
            get { return NextSkillInfoUi.AssignButton; }
        }

        public Text AssignButtonText
        {
            get { return NextSkillInfoUi.AssignButtonText; }
        }

        protected override void MenuPanelAwake()
        {
            // Only the next-level panel offers assigning; the current-level panel is view-only.
            NextSkillInfoUi.ShowAssignButton(true);
            AssignButton.onClick.AddListener(OnPurchase);
            CurrentSkillInfoUi.ShowAssignButton(false);

            // Fractional 0 to 1 range with no whole-number snapping; UpdatePlayerSkillStats writes
            // GetXpProgressPct into it.
            XpSlider.minValue = 0.0f;
            XpSlider.maxValue = 1.0f;
            XpSlider.wholeNumbers = false;
            XpSlider.value = 0.0f;

            // Points the list at this panel's GameObject as the receiver of its list events.
            SkillsListUi.m_ListEventsGameObject = gameObject;

            base.MenuPanelAwake();
        }

        /// <summary>
        /// Called by the list when the user picks a skill. Only the info panels and the assign
        /// button depend on the selection, so nothing else is refreshed here.
        /// </summary>
        public void OnItemSelected(SkillManager.SkillData listItem, ListUi<SkillManager.SkillData> sourceList)
        {
            m_SelectedSkill = listItem;
            UpdateSkillsInfoPanels();
            UpdateAssignButton();
        }

        public bool IsSkillSelected(SkillManager.SkillData skillData)
        {
            return (m_SelectedSkill == skillData);
        }

        public bool IsListItemSelected(SkillManager.SkillData listItem, ListUi<SkillManager.SkillData> sourceList)
        {
            return IsSkillSelected(listItem);
        }

        public void OnListModified()
        {
        }

        /// <summary>
        /// The current-level panel shows only once at least one level is owned, and the next-level
        /// panel only while GetNextLevelData returns data. Example: a skill at level 0 that has a
        /// level 1 defined shows only the next panel, filled for level 1.
        /// </summary>
        void UpdateSkillsInfoPanels()
        {
            if (m_SelectedSkill != null)
            {
                m_CurrentSkillInfoUi.gameObject.SetActive(m_SelectedSkill.CurrentLevel > 0);
                if (m_CurrentSkillInfoUi.gameObject.activeSelf)
                {
                    CurrentSkillInfoUi.SetSkillDetails(m_SelectedSkill, m_SelectedSkill.CurrentLevel);
                }

                m_NextSkillInfoUi.gameObject.SetActive(m_SelectedSkill.GetNextLevelData() != null);
                if (m_NextSkillInfoUi.gameObject.activeSelf)
                {
                    NextSkillInfoUi.SetSkillDetails(m_SelectedSkill, m_SelectedSkill.CurrentLevel + 1);                    
                }
            }
            else
            {
                m_CurrentSkillInfoUi.gameObject.SetActive(false);
                m_NextSkillInfoUi.gameObject.SetActive(false);
            }
        }

        void UpdatePlayerSkillStats()
        {
            // With no agent selected (NONE), the stats are blanked rather than queried.
            if (SelectedAgent == AgentAI.AgentClass.NONE)
            {
                XpSlider.value = 0.0f;
                SkillPointsAvailable.text = string.Empty;
                LevelIndicator.text = string.Empty;
            }
            else
            {
                XpSlider.value = Manager.GetSkillManager().GetXpProgressPct(SelectedAgent);
                // The D format writes the integer as plain digits, so 3 available points shows as
                // "3".
                SkillPointsAvailable.text = Manager.GetSkillManager().GetAgentSkillData(SelectedAgent).m_AvailableSkillPoints.ToString("D");
                LevelIndicator.text = Manager.GetSkillManager().GetCurrentAgentLevel(SelectedAgent).ToString("D");
            }
        }

        public void OnPurchase()
        {
            // There is nothing to buy without a selection.
            if (m_SelectedSkill == null)
                return;

            // If the skill manager refuses the extra level, a warning popup is shown for three
            // seconds instead.
            if (Manager.GetSkillManager().CanAddLevel(m_SelectedSkill))
            {
                Manager.LocalPlayer.ClientAddSkillLevel(m_SelectedSkill.m_ID);
            }
            else
            {
                Manager.GetUIManager().ShowWarningPopup(TextManager.GetLoc("NOT_ENOUGH_SKILL_POINTS"), 3.0f);
            }
        }

        void UpdateAssignButton()
        {
            AssignButton.gameObject.SetActive(CanAssign());
        }

        bool CanAssign()
        {
            // The button shows only when all three conditions hold: a skill is selected, it has a
            // further level, and the local player controls the selected agent.
            return m_SelectedSkill != null && HigherLevelAvailable() && Manager.LocalPlayer.IsController(SelectedAgent);
        }

        bool HigherLevelAvailable()
        {
            return (m_SelectedSkill.GetNextLevelData() != null);
        }

        void AcknowledgeNewSkillPoints()
        {
            // Marks skill points as seen for every agent class that has skill data, on each enable
            // of the panel. Classes whose data is null are skipped.
            foreach (AgentAI.AgentClass agentClass in AgentAI.AgentClasses)
            {
                SkillManager.AgentData agentData = Manager.GetSkillManager().GetAgentSkillData(agentClass);
                if (agentData != null)
                {
                    agentData.m_SkillPointsAcknowledged = true;
                }
            }
        }

        AgentAI.AgentClass SelectedAgent
        {
            get { return GetLoadoutMenuManager().GetSelectedAgentClass(); }
        }

        /// <summary>Refreshes list and updates selected item if it's no longer part of list</summary>
        protected void UpdateSelectedSkill()
        {
            // Refreshed first so Contains and DataSource see the current agent's skills.
            SkillsListUi.RefreshDataSource();

            // Keeps the existing selection while it is still listed; otherwise falls back to the
            // first entry, or to null for an empty list.
            if (m_SelectedSkill == null || !SkillsListUi.Contains(m_SelectedSkill))
            {
                m_SelectedSkill = (SkillsListUi.DataSource.Count > 0) ? SkillsListUi.DataSource[0] : null;
            }
        }

        public override bool IsAgentSelectorEnabled(AgentAI.AgentClass agent)
        {
            // The agent selector is enabled only for classes that have an agent instance.
            return AgentAI.GetAgent(agent) != null;
        }

        public override void OnAgentSelected(AgentAI.AgentClass agent)
        {            
            // The selection is resolved before the info panels, preview, button and stats read it.
            UpdateSelectedSkill();
            UpdateSkillsInfoPanels();
            UpdatePreviewModel();
            UpdateAssignButton();
            UpdatePlayerSkillStats();

            base.OnAgentSelected(agent);
        }

        protected override void OnMenuPanelEnable()
        {
            AssignButtonText.text = TextManager.GetLoc("ASSIGN");
            SkillsListUi.gameObject.SetActive(true);

            // Runs on every enable, so points shown on this page count as acknowledged.
            AcknowledgeNewSkillPoints();

            UpdateUi();

            // Register for when the user's skill data is modified.
            SkillManager skillManager = Manager.GetSkillManager();
            // Subscribed only while enabled. OnMenuPanelDisable removes the same handler, so each
            // enable holds one subscription.
            skillManager.OnSkillDataChanged += OnSkillDataChanged;

            base.OnMenuPanelEnable();
        }

        void UpdateUi()
        {
            // Order matters: the selection is resolved before the info panels, stats and button
            // read it.
            UpdateMenuPanel();
            UpdateSelectedSkill();
            UpdateSkillsInfoPanels();
            UpdatePlayerSkillStats();
            UpdateAssignButton();
        }

        protected override void OnMenuPanelDisable()
        {
            SkillsListUi.gameObject.SetActive(false);

            // Unregister for when the user's skill data is modified.
            SkillManager skillManager = Manager.GetSkillManager();
            skillManager.OnSkillDataChanged -= OnSkillDataChanged;

            base.OnMenuPanelDisable();
        }

        void OnSkillDataChanged()
        {
            // Only sets a flag. The rebuild happens in LateUpdate, so repeated changes in one
            // frame lead to a single UpdateUi.
            m_UiDirty = true;
        }

        public override bool IsAvailable()
        {
            return true;
        }

        public Button FindListItem(int skillID)
        {
            // Looks through the child list elements for the one whose data has the given skill ID
            // and returns its button, or null if none matches. Inactive children are skipped
            // because includeInactive is not passed.
            ListElementUi<SkillManager.SkillData>[] listElements = GetComponentsInChildren<ListElementUi<SkillManager.SkillData>>();
            foreach (ListElementUi<SkillManager.SkillData> listElementUi in listElements)
            {
                if (listElementUi.GetItemData().m_ID == skillID)
                {
                    return listElementUi.m_Button;
                }
            }

            return null;
        }

        protected override void UpdateMenuPanel()
        {
            base.UpdateMenuPanel();

            // The assign button is re-evaluated after the base panel update.
            UpdateAssignButton();
        }

        private void LateUpdate()
        {
            UpdateDirtyUi();
        }

        private void UpdateDirtyUi()
        {
            // Clears the flag only after UpdateUi has run.
            if (m_UiDirty)
            {
                UpdateUi();
                m_UiDirty = false;
            }
        }
    }
}
