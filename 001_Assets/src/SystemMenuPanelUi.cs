/*
 * A system menu that opens its subpages through the base ShowPage and keeps a subtitle matching
 * the visible page. After a successful page change or a panel start, UpdateSubSystemTitle shows
 * the exit-to-main-menu button only while a game is in progress. It also copies the label of the
 * first selection button whose panel is visible, uppercased by default. Disabling the panel saves
 * the debug options.
 */
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.UI;

public class SystemMenuPanelUi : ParentMenuPanelUi
{
    public MenuPanelUi m_OptionsMenuPanelUi;
    public MenuPanelUi m_SettingsPanelUi;

    public MenuPanelUi m_LoadGameMenuPanelUi;
    public MenuPanelUi m_SaveGameMenuPanelUi;
    public MenuPanelUi m_MultiplayerOptionsPanelUi;

    public Button m_ExitToMainMenuButton;

    public Text m_SubSystemTitle;
    public bool m_ForceSystemTitleUpper = true;

    public MenuPanelUi OptionsMenuPanelUi
    {
        get
        {
            return m_OptionsMenuPanelUi;
        }
    }

    public MenuPanelUi SettingsPanelUi
    {
        get
        {
            return m_SettingsPanelUi;
        }
    }

    public void ShowOptions()
    {
        ShowPage(m_OptionsMenuPanelUi);
    }

    public void ShowSettings()
    {
        ShowPage(m_SettingsPanelUi);
    }

    public void ShowLoadGames()
    {
        ShowPage(m_LoadGameMenuPanelUi);
    }

    public void ShowSaveGames()
    {
        ShowPage(m_SaveGameMenuPanelUi);
    }

    public void ShowMultiplayerOptions()
    {
        ShowPage(m_MultiplayerOptionsPanelUi);
    }

    public void OnMainMenu()
    {
        Manager.ptr.DoExitCurrentGame(true);
    }

    public void OnExitApplication()
    {
        Manager.ptr.DoExitApplication();
    }

    public override bool ShowPage(MenuPanelUi menuPage)
    {
        // The title is updated only when the base reports that the page was shown; a false result
        // is passed straight through.
        if (base.ShowPage(menuPage))
        {
            UpdateSubSystemTitle();
            return true;
        }

        return false;
    }

    protected override void MenuPanelStarted()
    {
        UpdateSubSystemTitle();
        base.MenuPanelStarted();
    }

    protected override void OnMenuPanelDisable()
    {
        // Options are saved on every disable of this panel, before the base disable logic runs.
        DebugOptions.Get().SaveOptions();
        base.OnMenuPanelDisable();
    }

    protected void UpdateSubSystemTitle()
    {
        // A missing title logs an error and returns early, which also skips updating the exit
        // button's visibility.
        if (m_SubSystemTitle == null)
        {
            Debug.LogError("m_SubSystemTitle is null");
            return;
        }

        m_ExitToMainMenuButton.gameObject.SetActive(Manager.ptr.GameInProgress);

        foreach (MenuSelectionButton menuSelectionButton in MenuSelectionButtons)
        {
            if (menuSelectionButton == null)
            {
                Debug.LogError("menuSelectionButton is null");
                continue;
            }

            // Buttons whose panel is missing or hidden are skipped; if no panel is visible, the
            // title keeps its previous text.
            if (menuSelectionButton.MenuPanel == null || !menuSelectionButton.MenuPanel.IsVisible())
            {
                continue;
            }

            if (menuSelectionButton.MenuButtonText == null)
            {
                Debug.LogError("menuSelectionButton.MenuButtonText is null");
                continue;
            }

            // With the default m_ForceSystemTitleUpper of true, a label of "Options" becomes
            // "OPTIONS"; the break then makes the first visible match win.
            m_SubSystemTitle.text = !m_ForceSystemTitleUpper ? menuSelectionButton.MenuButtonText.text : menuSelectionButton.MenuButtonText.text.ToUpper();

            break;
        }
    }
}
