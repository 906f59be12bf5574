/*
 * A list row for one QuestElement. It shows "> " plus the element's button title, drawn in the
 * primary color while the quest or any of its child quests is incomplete, and in the tertiary
 * color otherwise. The text is refreshed every frame, but the color only when the row is enabled
 * or given new data.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestListItemUi : ListElementUi<QuestElement>
{
    public Text m_QuestTitle;
    QuestElement m_QuestData;

    public override void OnListItemAwake()
    {
        base.OnListItemAwake();

        m_QuestTitle.text = string.Empty;
    }

    void OnEnable()
    {
        PopulateFields();
    }

    public override void SetListElementData(QuestElement listElementData)
    {
        m_QuestData = listElementData;
        PopulateFields();
    }

    void Update()
    {
        UpdateButtonText();
        ListItemUpdate();
    }

    public override QuestElement GetItemData()
    {
        return m_QuestData;
    }

    public void PopulateFields()
    {
        UpdateButtonColor();
        UpdateButtonText();
    }

    private void UpdateButtonColor()
    {
        m_QuestTitle.color = HighlightQuest() 
            ? SrColors.Primary 
            : SrColors.Tertiary;
    }

    private void UpdateButtonText()
    {
        // Example: a button title of "Rescue" displays as "> Rescue". A row without data shows an
        // empty string.
        m_QuestTitle.text = m_QuestData == null ? 
            string.Empty : 
            string.Format("> {0}", m_QuestData.GetButtonTitle());
    }

    bool HighlightQuest()
    {
        // A row without data is never highlighted.
        if (m_QuestData == null)
        {
            return false;
        }
        
        if (m_QuestData.HasIncompleteChildQuests(false))
        {
            return true;
        }

        return !m_QuestData.IsCompleted();
    }

    public override void OnClick()
    {
        // Clears the new flag before the base list handles the click. This requires data to have
        // been set.
        m_QuestData.SetIsNew(false);
        base.OnClick();
    }
}
