/*
 * Main-menu panel with single-player and multiplayer buttons, whose Button and Text come from
 * PrefabButton wrappers. Each time the panel is enabled, the base enable logic runs first and then
 * the labels are set to the localized titles in upper case.
 */
using System;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.UI;

public class GameModePanelUi : MenuPanelUi {
	//public members
	public PrefabButton m_SinglePlayerButton;
	public PrefabButton m_MultiPlayerButton;


	public Button SinglePlayerButton {
		get { return m_SinglePlayerButton.Button; }
	}

	public Button MultiPlayerButton {
		get { return m_MultiPlayerButton.Button; }
	}

	public Text SinglePlayerButtonText {
		get { return m_SinglePlayerButton.ButtonText; }
	}

	public Text MultiPlayerButtonText {
		get { return m_MultiPlayerButton.ButtonText; }
	}

	protected override void OnMenuPanelEnable() {
		base.OnMenuPanelEnable();
		SetButtonTitles();
	}

	private void SetButtonTitles() {
		SinglePlayerButtonText.text = TextManager.GetLoc("SINGLEPLAYER").ToUpper();
		MultiPlayerButtonText.text = TextManager.GetLoc("MULTIPLAYER").ToUpper();
	}
}
