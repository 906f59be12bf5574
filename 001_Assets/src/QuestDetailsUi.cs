/*
 * Drives a quest details panel. Every frame it updates the ping button, which stays disabled and
 * blank unless the displayed quest can gain or lose a ping. A click removes the pings if removal
 * is possible and otherwise activates one. Through IMapViewEvents, selecting a map object switches
 * the displayed quest to the QuestReference found above that object. The button and its label are
 * looked up through the container's QuestDescriptionDataListUi instance on each access.
 */
using Assets.Scripts.ui.Map;
using UnityEngine;
using UnityEngine.UI;

public class QuestDetailsUi : MonoBehaviour, IMapViewEvents
{
    public UiPrefabContainer m_QuestDescriptionDataContainer;

    protected Button m_PingButton;
    protected Text m_PingButtonText;

    public QuestDescriptionDataListUi QuestDescriptionDataListUi
    {
        get { return m_QuestDescriptionDataContainer.GetComponentInInstance<QuestDescriptionDataListUi>(true); }
    }

    public Button PingButton
    {
        get { return QuestDescriptionDataListUi.PingButton; }
    }

    public Text PingButtonText
    {
        get { return QuestDescriptionDataListUi.PingButtonText; }
    }

    void Update()
    {
        UpdatePingButton();
    }

    void Awake()
    {
        PingButton.onClick.AddListener(OnActivatePing);
        UpdatePingButton();
    }

    private void UpdatePingButton()
    {
        // only interactible if there is a quest to ping, and if it can be pinged
        PingButton.interactable = (GetCurrentDisplayQuest() && (GetCurrentDisplayQuest().CanActivatePing() || GetCurrentDisplayQuest().CanRemovePing()));

        if (PingButton.interactable)
        {
            // When both removal and activation are possible, removal takes precedence, matching
            // OnActivatePing.
            PingButtonText.text = GetCurrentDisplayQuest().CanRemovePing()
                ? TextManager.GetLoc("REMOVE_PING", true, false)
                : TextManager.GetLoc("ACTIVATE_PING", true, false);
        }
        else
        {
            PingButtonText.text = string.Empty;
        }
    }

    private static QuestElement GetCurrentDisplayQuest()
    {
        // Uses Unity's object truth test, so a missing or destroyed manager yields null.
        return GetQuestManager()
            ? GetQuestManager().GetCurrentDisplayQuestElement()
            : null;
    }

    private static QuestManager GetQuestManager()
    {
        return Manager.GetQuestManager();
    }

    public void OnBack()
    {
        GetQuestManager().DisplayQuestBack();
    }

    public void OnActivatePing()
    {
        // Assumes a displayed quest exists, which the button's interactable state enforces for
        // clicks.
        if (GetCurrentDisplayQuest().CanRemovePing())
        {
            GetCurrentDisplayQuest().RemovePings();
        }
        else
        {
            GetCurrentDisplayQuest().ActivatePing();
        }
    }

    public void OnObjectSelected(GameObject selectedObject)
    {
        // The search starts at the selected object's parent, so a QuestReference on the selected
        // object itself is not found. Selections without one are ignored.
        var target = selectedObject.transform.parent.GetComponentInParent<QuestReference>();
        if (target != null)
        {
            GetQuestManager().SetCurrentDisplayQuest(target);
        }
    }
}
