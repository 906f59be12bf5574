/*
 * Configures its list UI on awake, after the base awake, to show one option group with the apply
 * button hidden. The multiplayer group is available only when multiplayer is enabled and a game is
 * in progress; every other group defers to the base check.
 */
using Assets.Scripts.ui.MainMenu;
using UnityEngine;

public class OptionsMenuPanelUi : MenuPanelUi
{
    public UiPrefabContainer m_OptionsDataListUiContainer;
    [Tooltip("Which group of options this list displays")]
    public OptionGroup m_OptionsGroup = OptionGroup.General;

    private OptionDataListUi OptionDataListUi
    {
        get { return m_OptionsDataListUiContainer.GetComponentInInstance<OptionDataListUi>(true); }
    }

    protected override void MenuPanelAwake()
    {
        base.MenuPanelAwake();
        OptionDataListUi.OptionsGroup = m_OptionsGroup;
        OptionDataListUi.gameObject.SetActive(true);
        OptionDataListUi.ShowApplyButton(false);
    }

    public override bool IsAvailable()
    {
        if (m_OptionsGroup == OptionGroup.MultiplayerOptions)
        {
            return SrNetworkManager.MpEnabled && Manager.ptr.GameInProgress;
        }
        else
            return base.IsAvailable();
    }
}
