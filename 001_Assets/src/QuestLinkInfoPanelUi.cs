/*
 * Links an info panel to a quest. In Awake it labels the button and routes clicks to the UI
 * manager's quest view. That happens only if QuestElement was assigned before Awake runs; a later
 * assignment changes which quest a wired button opens but does not wire the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestLinkInfoPanelUi : MonoBehaviour
{
    public PrefabButton m_QuestLinkButton;

    protected QuestElement m_QuestElement;
    public QuestElement QuestElement
    {
        get { return m_QuestElement; }
        set { m_QuestElement = value; }
    }

    private void Awake()
    {
        if (m_QuestElement != null)
        {
            m_QuestLinkButton.ButtonText.text = TextManager.GetLoc("MISSION_INFO_BUTTON", true);
            m_QuestLinkButton.Button.onClick.AddListener(OnMissionInfo);
        }
    }

    private void OnMissionInfo()
    {
        Manager.GetUIManager().ShowQuest(m_QuestElement);
    }
}
