/*
 * Menu panel that exposes the ConfigureUserUi found in its container's instance, including
 * inactive children.
 */
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.UI;

public class ConfigureUserPanelUi : MenuPanelUi
{
    //public members
    public UiPrefabContainer m_ConfigureUserUiContainer;

    public ConfigureUserUi ConfigureUserUi
    {
        get { return m_ConfigureUserUiContainer.GetComponentInInstance<ConfigureUserUi>(true); }
    }
}
