/*
 * Hosts the top-level menu and switches between its child pages: loadout, research, mail, map,
 * login, system and agent assignment. Each Show method goes through ShowPage, which refreshes the
 * back and credits buttons after every switch; an enabled child also triggers a refresh. Enabling
 * the menu pauses an active single-player game, turns off the game camera, mutes sound effects and
 * raises MenuEnabled; disabling undoes these, unpausing only if this menu paused. The resources
 * and bug-report containers are shown only while a game is in progress, set on enable and again on
 * pass 0 of a save reset.
 */
using Assets.Scripts.ui.LoadOut;
using Assets.Scripts.ui.Mail;
using Assets.Scripts.ui.Map;
using Assets.Scripts.ui.Research;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.MainMenu
{
    public class MainMenuUi : ParentMenuPanelUi
    {
        public MainLoadoutMenuUi m_MainLoadOutMenuUi;
        public ItemResearchUi m_ItemResearchUi;
        public MailPanelUi m_MailPanelUi;
        public MapPanelUi m_MapPanelUi;
        public LoginPanelUi m_UserLoginUi;
        public UiPrefabContainer m_ResourcesUi;
        public UiPrefabContainer m_BugReportingUiContainer;
        public SystemMenuPanelUi m_SystemPanelUi;
        public AgentsAssignmentPanelUi m_AgentsAssignmentPanelUi;

        public Button m_MapButton;
        public Button m_ResearchButton;
        public Button m_LoadoutButton;
        public Button m_ClonesButton;
        public Button m_SkillsButton;
        public Button m_WeaponsButton;
        public Button m_BackButton;
        public Button m_ShowCreditsButton;

        /// <summary>
        /// Invoked through Utils.SafeInvoke with true when the menu is enabled and false when it is
        /// disabled.
        /// </summary>
        protected Action<bool> m_MenuEnabled;
        protected bool m_Paused;

        public Button BackButton { get { return m_BackButton; } }
        public Button LoadoutButton { get { return m_LoadoutButton; } }
        public Button ClonesButton { get { return m_ClonesButton; } }
        public Button SkillsButton { get { return m_SkillsButton; } }
        public Button WeaponsButton { get { return m_WeaponsButton; } }
        public Button MapButton { get { return m_MapButton; } }
        public Button ResearchButton { get { return m_ResearchButton; } }

        public MainLoadoutMenuUi MainLoadOutMenuUi { get { return m_MainLoadOutMenuUi; } }

        public ItemResearchUi ItemResearchUi { get { return m_ItemResearchUi; } }

        public MailPanelUi MailPanelUi { get { return m_MailPanelUi; } }

        public MapPanelUi MapPanelUi { get { return m_MapPanelUi; } }

        public MenuPanelUi DefaultPage
        {
            get { return m_DefaultPage; }
        }

        public SystemMenuPanelUi SystemPanelUi { get { return m_SystemPanelUi; } }

        /// <summary>
        /// Looked up inside the container instance on every access rather than cached.
        /// </summary>
        public ResourcesUi ResourcesUi { get { return m_ResourcesUi.GetComponentInInstance<ResourcesUi>(true); } }

        public Action<bool> MenuEnabled
        {
            get { return m_MenuEnabled; }
            set { m_MenuEnabled = value; }
        }

        public LoginPanelUi UserLoginUi { get { return m_UserLoginUi; } }

        public AgentsAssignmentPanelUi AssignmentPanelUi { get { return m_AgentsAssignmentPanelUi; } }


        public bool ShowLoginPanel()
        {
            // If the login panel is already active this returns true without calling ShowPage, so
            // no page switch or button refresh happens; callers use the result to decide whether
            // to open a sub-page.
            return UserLoginUi.gameObject.activeSelf || ShowPage(UserLoginUi);
        }

        public bool ShowLoadOut()
        {
            return m_MainLoadOutMenuUi.gameObject.activeSelf || ShowPage(m_MainLoadOutMenuUi);
        }

        public void ShowResearch()
        {
            ShowPage(m_ItemResearchUi);
        }

        /// <summary>
        /// The default of -1 just opens the mail panel; any other id also opens that message.
        /// </summary>
        public void ShowMail(int messageId = -1)
        {
            ShowPage(m_MailPanelUi);
            if (messageId != -1)
            {
                m_MailPanelUi.ShowMessage(messageId);
            }
        }

        public void ShowMap()
        {
            ShowPage(m_MapPanelUi);
        }

        public void ShowLoginPage()
        {
            if (ShowLoginPanel())
                UserLoginUi.ShowDefaultPage();
        }

        public void ShowSkills()
        {
            // The skills sub-page opens only if the loadout page is already active or ShowPage
            // succeeded.
            if (ShowLoadOut())
                    m_MainLoadOutMenuUi.ShowSkills();
        }

        public void ShowClone(AgentAI.AgentClass agentClass = AgentAI.AgentClass.NONE)
        {
            if (ShowLoadOut())
                    m_MainLoadOutMenuUi.ShowClone(agentClass);
        }

        public void ShowLoadMpGame(SaveGameListElementData _selectedSaveGame)
        {
            if (ShowLoginPanel())
            {
                UserLoginUi.ShowLoadMpGames(_selectedSaveGame);
            }
        }

        public bool ShowSystem()
        {
            return ShowPage(m_SystemPanelUi);
        }

        public bool ShowAgentsAssignmentPanel()
        {
            return ShowPage(AssignmentPanelUi);
        }

        public void ShowCredits()
        {
            Manager.ptr.DoCredits();
        }

        public override Coroutine Show(bool show)
        {
            if (show)
            {
                // Before showing, the first selected agent, if any, is preselected in the loadout
                // menu manager; with none selected, the previous selection stands.
                AgentAI aiAgent = AgentAI.GetAgents().FirstOrDefault(agentAi => agentAi.IsSelected());
                if (aiAgent != null)
                {
                    Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager().SetSelectedAgent(aiAgent.GetClass());
                }
            }

            return base.Show(show);
        }

        protected override void MenuPanelAwake()
        {
            // SaveGame.OnReset is subscribed here and removed in MenuPanelDestroyed, so the event
            // stops calling into a destroyed panel.
            SaveGame.OnReset += OnReset;
            base.MenuPanelAwake();
            BackButton.onClick.AddListener(OnBack);
            m_ShowCreditsButton.onClick.AddListener(ShowCredits);
        }

        protected override void MenuPanelDestroyed()
        {
            SaveGame.OnReset -= OnReset;
            base.MenuPanelDestroyed();
        }

        public override bool ShowPage(MenuPanelUi menuPage)
        {
            // Buttons are refreshed whether or not the page switch succeeded.
            bool result = base.ShowPage(menuPage);
            UpdateButtons();
            return result;
        }

        private void OnBack()
        {
            if (CanGoBack())
                CurrentMenuPanel.OnGoBack();
        }

        public void UpdateButtons()
        {
            BackButton.gameObject.SetActive(CanGoBack());
            // Credits are offered only while no game is in progress.
            m_ShowCreditsButton.gameObject.SetActive(!Manager.ptr.GameInProgress);
        }

        public override bool CanGoBack()
        {
            // False when no panel is current; otherwise the current panel decides.
            return CurrentMenuPanel != null && CurrentMenuPanel.CanGoBack();
        }

        protected override void OnMenuPanelEnable()
        {
            // Only a running game outside multiplayer is paused, and m_Paused records that this
            // menu paused it.
            if (Manager.GameActive && !Manager.GetNetworkManager().IsMultiplayerActive())
            {
                Manager.Pause();
                m_Paused = true;
            }

            m_ResourcesUi.gameObject.SetActive(Manager.ptr.GameInProgress);
            m_BugReportingUiContainer.gameObject.SetActive(Manager.ptr.GameInProgress);
            // The game camera is switched off on every enable, but OnMenuPanelDisable switches it
            // back on only while a game is in progress.
            Manager.ptr.EnableGameCamera(false, false);
            
            Manager.GetAudioManager().MuteSFX(true);

            Utils.SafeInvoke(MenuEnabled, true);
            
            // The base call comes last, so MenuPanelEnabledAction fires after pausing, muting and
            // MenuEnabled.
            base.OnMenuPanelEnable();
        }

        protected override void OnMenuPanelDisable()
        {
            // The audio manager is checked before unmuting, since disable can run when it is
            // absent.
            if (Manager.GetAudioManager())
            {
                Manager.GetAudioManager().MuteSFX(false);
            }

            // m_Paused is cleared after unpausing, so a later disable only unpauses when the matching
            // enable paused.
            if (m_Paused)
            {
                Manager.UnPause();
                m_Paused = false;
            }

            if (!Manager.ApplicationQuitting && Manager.ptr.GameInProgress)
            {
                Manager.ptr.EnableGameCamera(true, true);
            }

            Utils.SafeInvoke(MenuEnabled, false);

            base.OnMenuPanelDisable();
        }

        public LoadOutPanelUi GetActiveLoadoutPanel()
        {
            return m_MainLoadOutMenuUi.GetActiveLoadoutPanel();
        }

        public ItemLoadOutPanelUi GetActiveItemLoadoutPanel()
        {
            return m_MainLoadOutMenuUi.GetActiveItemLoadoutPanel();
        }

        /// <summary>
        /// Only pass 0 acts; later passes and lastPass are ignored.
        /// </summary>
        public void OnReset(int pass, bool lastPass)
        {
            if (pass == 0)
            {
                m_ResourcesUi.gameObject.SetActive(Manager.ptr.GameInProgress);
                m_BugReportingUiContainer.gameObject.SetActive(Manager.ptr.GameInProgress);
            }
        }

        protected override void OnChildEnabled(MenuPanelUi obj)
        {
            base.OnChildEnabled(obj);
            UpdateButtons();
        }
    }
}
