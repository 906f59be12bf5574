/*
 * Serves as a scroll list's data source and event handler for the subquests of the currently
 * displayed quest. When the display history is not empty, a synthetic back entry occupies index 0
 * and shifts every subquest up by one. Selecting that entry or pressing Backspace steps back
 * through the history, and selecting any other entry makes it the displayed quest. The selected
 * row is always the displayed quest.
 */
using System.Linq;
using UnityEngine;

public class QuestListUi : ItemScrollListUi<QuestElement>, IListDataSource<QuestElement>, IListEvents<QuestElement>
{
    public class QuestElementBackButton : QuestElement
    {
        public QuestElementBackButton()
        {
            m_Title = "BACK_BUTTON";
        }

        public override bool IsFlaggedAsNew()
        {
            // The back entry reads as new when a sibling under the history parent, other than the
            // quest now shown, is flagged new.
            var currentQuestHistoryParent = GetQuestManager().CurrentQuestHistoryParent();
          
            return currentQuestHistoryParent != null &&
                    currentQuestHistoryParent.GetSubQuests().Any(q => (q.IsFlaggedAsNew() && q != GetCurrentDisplayQuest()));
        }

        void OnEnable()
        {
            PerformAction();
            SetIsNew(IsFlaggedAsNew());
        }
    }

    const KeyCode QuestBackKey = KeyCode.Backspace;

    protected QuestElementBackButton m_QuestBackButton;

    public int Count
    {
        get
        {
            if (!GetCurrentDisplayQuest())
            {
                return 0;
            }

            if (HasBackButtonElement())
            {
                // Example: three subquests with history give a count of 4, where index 0 is the
                // back entry and index 2 maps to subquest 1.
                return GetCurrentDisplayQuest().GetSubQuests().Count + 1;
            }

            return GetCurrentDisplayQuest().GetSubQuests().Count;
        }
    }

    protected override void ListAwake()
    {
        InitBackButton();
    }

    void InitBackButton()
    {
        // The back entry is a component added to this list's own GameObject, so it exists only
        // after ListAwake.
        m_QuestBackButton = gameObject.AddComponent<QuestListUi.QuestElementBackButton>(); 
    }

    private bool HasBackButtonElement()
    {
        return GetQuestManager().DisplayQuestHistory.Count > 0;
    }

    private static QuestManager GetQuestManager()
    {
        return Manager.GetQuestManager();
    }

    private static QuestElement GetCurrentDisplayQuest()
    {
        return GetQuestManager()
            ? GetQuestManager().GetCurrentDisplayQuestElement()
            : null;
    }

    public QuestElement this[int _index]
    {
        get
        {
            if (HasBackButtonElement())
            {
                // Index 0 returns the back entry only while history exists. Without history,
                // indexes map straight to subquests.
                return _index == 0 ? m_QuestBackButton : GetCurrentDisplayQuest().GetSubQuests()[_index - 1];
            }

            return GetCurrentDisplayQuest().GetSubQuests()[_index];
        }
    }

    public void RefreshData()
    {
    }

    protected override void OnListUpdate()
    {
        // Backspace is checked before the base update on each list update.
        if (Input.GetKeyDown(QuestBackKey))
        {
            OnQuestBack();
        }

        base.OnListUpdate();
    }

    public void OnItemSelected(QuestElement listItem, ListUi<QuestElement> sourceList)
    {
        // Compared by reference, so only the instance created in InitBackButton counts as the back
        // entry.
        if (listItem == m_QuestBackButton)
        {
            OnQuestBack();
        }
        else
        {
            GetQuestManager().SetCurrentDisplayQuest(listItem);
        }
    }

    private static void OnQuestBack()
    {
        GetQuestManager().DisplayQuestBack();
    }

    public bool IsListItemSelected(QuestElement listItem, ListUi<QuestElement> sourceList)
    {
        return GetQuestManager().GetCurrentDisplayQuestElement() == listItem;
    }

    public void OnListModified()
    {
    }
}
