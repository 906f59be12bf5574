/*
 * Hosts the loadout sub-pages and receives their agent selector events. On awake it registers
 * itself with each page, and each Show method switches pages through ShowPage. An agent selection
 * is first stored in the shared LoadoutMenuManager and then forwarded to whichever child loadout
 * panel is active, found by scanning child components including inactive ones. The model preview
 * is turned on while this menu is enabled and off when it is disabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.ui.MainMenu;
using Assets.Scripts.ui.LoadOut.Augmentation;
using Assets.Scripts.ui.LoadOut.Weapons;
using Assets.Scripts.ui.LoadOut.Skills;
using Assets.Scripts.ui.LoadOut.Gear;

namespace Assets.Scripts.ui.LoadOut
{
	public class MainLoadoutMenuUi : ParentMenuPanelUi, IAgentSelectorEvents
	{
		public AugmentationPanelUi m_AugmentationPanelUi;
		public GearPanelUi m_GearPanelUi;
		public WeaponsPanelUi m_WeaponsPanelUi;
        public ClonePanelUi m_ClonePanelUi;
		public SkillsPanelUi m_SkillsPanelUi;

		protected override void MenuPanelAwake()
		{
			// All five panel fields must be assigned, since each is dereferenced here before the
			// base awake runs.
			m_AugmentationPanelUi.AgentSelectorEvents = this;
			m_GearPanelUi.AgentSelectorEvents = this;
			m_WeaponsPanelUi.AgentSelectorEvents = this;
            m_ClonePanelUi.AgentSelectorEvents = this;
			m_SkillsPanelUi.AgentSelectorEvents = this;

			base.MenuPanelAwake();
		}
		
		public void ShowAugmentation()
		{
			ShowPage(m_AugmentationPanelUi);
		}
		
		public void ShowGear()
		{
			ShowPage(m_GearPanelUi);
		}

		public void ShowWeapons()
		{
			ShowPage(m_WeaponsPanelUi);
		}

        public void ShowClone(AgentAI.AgentClass agentClass = AgentAI.AgentClass.NONE)
        {
            // ShowPage runs first so the clone panel is already shown when it receives the class,
            // which defaults to NONE.
            ShowPage(m_ClonePanelUi);
			m_ClonePanelUi.ShowClone(agentClass);
        }

		private IEnumerable<LoadOutPanelUi> GetChildLoadoutMenuPanels()
		{
			List<LoadOutPanelUi> loadoutPanels = new List<LoadOutPanelUi>();
			// The true argument includes inactive children; the result can also include a
			// component on this object itself, which the filters below exclude.
			gameObject.GetComponentsInChildren(true, loadoutPanels);
			return loadoutPanels;
		}

		public LoadOutPanelUi GetActiveLoadoutPanel()
		{
			// Returns the first active panel in hierarchy order. The check is activeSelf, so a
			// panel under an inactive parent still matches.
			return GetChildLoadoutMenuPanels().FirstOrDefault(childMenuPanel => childMenuPanel.gameObject != gameObject && childMenuPanel.gameObject.activeSelf);
		}

		public ItemLoadOutPanelUi GetActiveItemLoadoutPanel()
		{
			return GetChildLoadoutMenuPanels().
				FirstOrDefault(childMenuPanel => childMenuPanel.gameObject != gameObject && childMenuPanel.gameObject.activeSelf && childMenuPanel is ItemLoadOutPanelUi) as ItemLoadOutPanelUi;
		}

		public void OnAgentSelected(AgentAI.AgentClass agent)
		{
			// The manager is updated before forwarding, so anything the panel reads from it in its
			// handler already reflects the new class.
			Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager().SetSelectedAgent(agent);

			LoadOutPanelUi activePanel = GetActiveLoadoutPanel();
			if (activePanel)
			{
				activePanel.OnAgentSelected(agent);
			}
		}

		public bool IsAgentSelectorEnabled(AgentAI.AgentClass agent)
		{
			LoadOutPanelUi activePanel = GetActiveLoadoutPanel();
			// With no active panel the selector reports disabled, and IsAgentSelected reports
			// unselected.
			return activePanel && activePanel.IsAgentSelectorEnabled(agent);
		}

		public bool IsAgentSelected(AgentAI.AgentClass agent)
		{
			LoadOutPanelUi activePanel = GetActiveLoadoutPanel();
			return activePanel && activePanel.IsAgentSelected(agent);
		}

		protected override void OnMenuPanelDisable()
		{
			ModelPreviewManager modelPreviewImage = Manager.GetUIManager().GetModelPreviewManager();
			if (modelPreviewImage != null)
			{
				modelPreviewImage.gameObject.SetActive(false);
			}

			base.OnMenuPanelDisable();
		}

		protected override void OnMenuPanelEnable()
		{
			Manager.GetUIManager().GetModelPreviewManager().gameObject.SetActive(true);

			base.OnMenuPanelEnable();
		}

		public void ShowSkills()
		{
			ShowPage(m_SkillsPanelUi);
		}

		public override bool IsAvailable()
		{
			// The loadout menu is offered only while a game is in progress.
			return Manager.GetUIManager().GetMainMenuManager().GameInProgress;
		}
	}
}
