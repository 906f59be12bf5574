/*
 * Rebuilds a breadcrumb bar whenever the displayed quest changes. Every existing child is
 * destroyed first. Then, away from the root, a ".." button steps back, each history entry gets a
 * button that jumps to it, and a final non-interactive button names the current quest. Example:
 * history A, B with current C gives "..", "/A", "/B", "/C", while at the root only "C" appears.
 * The bar subscribes on enable and unsubscribes on disable, except while the application is
 * quitting.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestTrailUi : MonoBehaviour
{
    [Tooltip("Button prefab for displaying breadcrumb, must have text component.")]
    public Button m_BreadCrumbButton;

    void OnEnable()
    {
        var questManager = Manager.GetQuestManager();
        questManager.CurrentDisplayQuestChanged += UpdateUi;
        UpdateUi();
    }

    void OnDisable()
    {
        // While quitting, the quest manager is not fetched just to unsubscribe.
        if (!Manager.ApplicationQuitting)
        {
            var questManager = Manager.GetQuestManager();
            questManager.CurrentDisplayQuestChanged -= UpdateUi;
        }
    }

    public void UpdateUi()
    {
        Radical.DestroyChildren(transform);

        // With no manager or no displayed quest, the bar is left empty.
        if (!Manager.GetQuestManager() || !Manager.GetQuestManager().GetCurrentDisplayQuestElement())
        {
            return;
        }

        Button breadcrumb;
        if (!DisplayingRoot())
        {
            breadcrumb = NewBreadCrumb("..");
            breadcrumb.onClick.AddListener(OnBack);
        }

        foreach (var bakedQuest in Manager.GetQuestManager().DisplayQuestHistory)
        {
            // Copied into a local so each listener captures its own quest rather than the loop
            // variable.
            var quest = bakedQuest;
            breadcrumb = NewBreadCrumb("/" + bakedQuest.GetTitle());
            breadcrumb.onClick.AddListener(() => OnSelectQuest(quest));
        }

        //current quest button
        breadcrumb = NewBreadCrumb((DisplayingRoot() ? string.Empty : "/") + Manager.GetQuestManager().GetCurrentDisplayQuestElement().GetTitle());
        breadcrumb.interactable = false;
    }

    private static bool DisplayingRoot()
    {
        return Manager.GetQuestManager().DisplayQuestHistory.Count == 0;
    }

    Button NewBreadCrumb(string title)
    {
        var newButton = Instantiate(m_BreadCrumbButton);
        // Passing false to SetParent keeps the prefab's local layout instead of its world
        // position.
        newButton.transform.SetParent(transform, false);
        newButton.gameObject.GetComponentInChildren<Text>(true).text = title;
        newButton.gameObject.SetActive(true);
        return newButton;
    }

    void OnSelectQuest(QuestElement questBase)
    {
        Manager.GetQuestManager().SetCurrentDisplayQuest(questBase);
    }

    void OnBack()
    {
        Manager.GetQuestManager().DisplayQuestBack();
    }
}
