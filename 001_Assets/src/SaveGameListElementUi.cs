using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the save slot list: the slot's name with the time of its save (or that it is empty),
/// and a marker on the save in play. On the load panel an empty slot can't be picked.
/// </summary>
public class SaveGameListElementUi : ListElementUi<SaveGameListElementData>
{
    [Tooltip("Displays the slot's name and the time of its save")]
    public Text m_TitleText;
    [Tooltip("Shown on the slot that the game in play was loaded from or saved to")]
    public GameObject m_ActiveMarker;

    private SaveGameListElementData m_SaveGame;

    public override void SetListElementData(SaveGameListElementData saveGame)
    {
        m_SaveGame = saveGame;
        SaveSlotInfo slot = saveGame.SlotInfo;
        string name = slot.IsAutoSave ? TextManager.GetLoc("AUTOSAVE") : TextManager.GetLoc("SAVE_SLOT") + " " + Mathf.Max(slot.SlotId + 1, 1);
        m_TitleText.text = name + " " + (saveGame.HasSave ? slot.Title : TextManager.GetLoc("SLOT_EMPTY"));
        m_ActiveMarker.SetActive(saveGame.Active);
        if (m_Button != null)
        {
            m_Button.interactable = saveGame.HasSave || !saveGame.LoadPanel;
        }
    }

    public override SaveGameListElementData GetItemData()
    {
        return m_SaveGame;
    }
}
