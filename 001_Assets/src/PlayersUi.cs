/*
 * Shows a players list panel that suspends the manager's key commands while active, and hides
 * itself when its OK button is clicked or Escape is pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.ui.MainMenu.Multiplayer;

public class PlayersUi : MonoBehaviour {

  public UiPrefabContainer m_PlayersListContainer;

  public PlayersUi() {
  }

  private PlayersListUi PlayersListUi { get { return m_PlayersListContainer.GetComponentInInstance<PlayersListUi>(true); } }

  void OnEnable() {
    Manager.Get().DisableKeyCommands();
  }

  void OnDisable() {
    Manager.Get().EnableKeyCommands();
  }

	void Awake() {
    // Runs once, so the OK listener is added a single time.
    PlayersListUi.OkButton.onClick.AddListener(OnOk);
	}

  void Update() {
    if (Input.GetKeyDown(KeyCode.Escape))
      OnOk();
  }

  void OnOk() {
    Show(false);
  }

  /// <summary>
  /// Deactivating runs OnDisable, which restores key commands.
  /// </summary>
  public void Show(bool show) {
    gameObject.SetActive(show);
  }
}
