using UnityEngine.UI;

/// <summary>
/// Save slot list with its two action buttons: load or save the chosen slot, and host it as a
/// multiplayer game.
/// </summary>
public class SaveGameListUi : ItemScrollListUi<SaveGameListElementData>
{
    public PrefabButton m_LoadSaveButton = null;
    public PrefabButton m_LoadMpButton = null;

    public PrefabButton LoadSaveButtonPrefab { get { return m_LoadSaveButton; } }
    public PrefabButton LoadMpPrefabButton { get { return m_LoadMpButton; } }

    public Button LoadSaveButton { get { return m_LoadSaveButton.Button; } }
    public Button LoadMpButton { get { return m_LoadMpButton.Button; } }
    public Text LoadSaveButtonText { get { return m_LoadSaveButton.ButtonText; } }
    public Text LoadMpButtonText { get { return m_LoadMpButton.ButtonText; } }
}
