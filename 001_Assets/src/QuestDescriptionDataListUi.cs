/*
 * Lists the description entries of the quest element that the quest manager is currently
 * displaying. A coroutine adds them to a scroll list one at a time and waits for each entry to
 * finish typing before adding the next. Update rebuilds the list whenever the displayed quest
 * changes. A purchase event from any entry refreshes the existing entries in place, or rebuilds
 * the list if the counts no longer match. The class also receives list element events and
 * remembers the last entry selected or clicked.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class QuestDescriptionDataListUi : MonoBehaviour, IListElementEvents<QuestBase.DescriptionData>
{
    [Tooltip("Displays the current area")] public Text m_QuestTitle;

    public PrefabButton m_PingButton;

    private QuestElement m_CurrentDisplayQuest;
    private QuestBase.DescriptionData m_SelectedData;
    /// <summary>
    /// Cached on first access through QuestScrollListUi, which searches inactive children too.
    /// </summary>
    private ScrollListUi m_QuestScrollListUi;

    public ScrollListUi QuestScrollListUi
    {
        get
        {
            if (m_QuestScrollListUi == null)
            {
                return m_QuestScrollListUi = gameObject.GetComponentInChildren<ScrollListUi>(true);
            }
            else
            {
                return m_QuestScrollListUi;
            }
            
        }
    }

    public Button PingButton
    {
        get { return m_PingButton.Button; }
    }

    public Text PingButtonText
    {
        get { return m_PingButton.ButtonText; } 
    }



    static private QuestManager GetQuestManager()
    {
        return Manager.GetQuestManager();
    }

    static private QuestElement GetCurrentDisplayQuest()
    {
        return GetQuestManager().GetCurrentDisplayQuestElement();
    }

    /// <summary>
    /// Zero when no quest is on display.
    /// </summary>
    public int Count
    {
        get
        {
            return (GetCurrentDisplayQuest() != null) ? GetCurrentDisplayQuest().GetDescriptionData().Count : 0;
        }
    }

    public void OnItemSelected(QuestBase.DescriptionData listItem, ListUi<QuestBase.DescriptionData> sourceList)
    {
        m_SelectedData = listItem;
    }

    public bool IsListItemSelected(QuestBase.DescriptionData listItem, ListUi<QuestBase.DescriptionData> sourceList)
    {
        return m_SelectedData == listItem;
    }

    private void OnEnable()
    {
        RebuildList();
    }

    /// <summary>
    /// Polled every frame and compared by reference with the quest the list was last built for, so
    /// switching quests rebuilds the list.
    /// </summary>
    private void Update()
    {
        if (m_CurrentDisplayQuest != GetCurrentDisplayQuest())
        {
            RebuildList();
        }
    }

    private void DoPopulateList()
    {
        m_CurrentDisplayQuest = GetCurrentDisplayQuest();

        if (m_QuestTitle)
        {
            m_QuestTitle.text = (m_CurrentDisplayQuest != null) ? GetCurrentDisplayQuest().GetTitle() : string.Empty;
        }
        // Stops any population still running from an earlier build, so two routines never add to
        // the same list. A coroutine can only start on an active object, hence the check.
        StopAllCoroutines();
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(PopulateListRoutine());
        }
    }

    private void ClearList()
    {
        QuestScrollListUi.ClearList();
    }

    /// <summary>
    /// Each pass adds the entry whose index equals the current list count, so entries go in order.
    /// With three entries, for example, it adds index 0, waits until its typing ends, then adds 1,
    /// then 2. While no quest is displayed, it waits one frame per pass.
    /// </summary>
    private IEnumerator PopulateListRoutine()
    {
        while (QuestScrollListUi.Count() < Count)
        {
            if (GetCurrentDisplayQuest())
            {
                QuestDescriptionDataUi listElem =
                    AddQuestItem(GetCurrentDisplayQuest().GetDescriptionData()[QuestScrollListUi.Count()]);

                listElem.OnPurchaseInfo += OnPurchaseInfo;

                yield return this.WaitForBool(listElem.IsTyping, false);
            }
            else
            {
                yield return null;
            }
        }
    }

    void OnPurchaseInfo(IQ_Purchasable obj)
    {
        RebuildListData();
    }

    public void RebuildListData()
    {
        QuestElement quest = GetCurrentDisplayQuest();
        if (!quest)
            return;
        var data = quest.GetDescriptionData();
        // When the counts match, each slot is refreshed in place: the same data object just
        // updates its content, and a different one is assigned to the slot. Otherwise the whole
        // list is rebuilt.
        if (QuestScrollListUi.Count() == data.Count)
        {
            for (int i = 0; i < Count; ++i)
            {
                QuestDescriptionDataUi ui = QuestScrollListUi.GetElement(i).gameObject.GetComponent<QuestDescriptionDataUi>(true);
                if (ui.DescriptionData == data[i])
                {
                    ui.UpdateContent();
                }
                else
                {
                    ui.SetListElementData(data[i]);
                }
            }
        }
        else
        {
            this.RebuildList();
        }
    }

    private void RebuildList()
    {
        ClearList();
        DoPopulateList();
    }

    private QuestDescriptionDataUi AddQuestItem(QuestBase.DescriptionData descriptionData)
    {
        RectTransform rectTransform = QuestScrollListUi.NewListElement();
        QuestDescriptionDataUi listElem = rectTransform.GetComponent<QuestDescriptionDataUi>();
        listElem.SetListElementData(descriptionData);
        // Makes this object receive the element's selection and click callbacks.
        listElem.ListElementEvents = this;

        return listElem;
    }

    public void OnItemClicked(ListElementUi<QuestBase.DescriptionData> selectedListElement)
    {
        m_SelectedData = selectedListElement.GetItemData();
    }

    public void OnItemSelected(ListElementUi<QuestBase.DescriptionData> selectedListElement)
    {
    }
}
