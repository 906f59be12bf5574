/// <summary>
/// One row of the save slot list: the slot, whether the list loads or saves, whether the slot holds
/// a save and whether it is the save in play.
/// </summary>
public class SaveGameListElementData
{
    protected readonly SaveSlotInfo m_SaveSlotInfo;
    protected readonly bool m_LoadPanel;
    protected readonly bool m_HasSave;
    protected readonly bool m_Active;

    public SaveGameListElementData(SaveSlotInfo saveSlotInfo, bool loadPanel, bool hasSave, bool active)
    {
        m_SaveSlotInfo = saveSlotInfo;
        m_LoadPanel = loadPanel;
        m_HasSave = hasSave;
        m_Active = active;
    }

    public int SlotId
    {
        get { return m_SaveSlotInfo.SlotId; }
    }

    public SaveSlotInfo SlotInfo
    {
        get { return m_SaveSlotInfo; }
    }

    public bool LoadPanel
    {
        get { return m_LoadPanel; }
    }

    public bool HasSave
    {
        get { return m_HasSave; }
    }

    public bool Active
    {
        get { return m_Active; }
    }
}
