/*
 * Settings panel type that adds nothing to the MenuPanelUi it extends.
 */
using UnityEngine;
using Assets.Scripts.ui.MainMenu;

namespace Assets.Scripts.ui.Settings
{
    public class SettingsPanelUi : MenuPanelUi
    {
    }
}
