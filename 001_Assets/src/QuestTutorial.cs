/*
 * Each frame, Update runs a priority chain of checks on the main menu and its map panel and points
 * the tutorial pointer at the next control the player needs: the ping button, the police-station
 * quest entry, the district quest entry, the map button, the menu button or the quest back button.
 * The tutorial ends by deactivating its object once the police-station quest is displayed on the
 * map with a removable ping, or that quest is completed. The pointer is fetched lazily through the
 * TutorialPointer property and destroyed in OnDisable.
 */
using Assets.Scripts.ui.MainMenu;
using UnityEngine;
using UnityEngine.UI;

public class QuestTutorial : MonoBehaviour
{
    public Sprite m_InstructionSprite;

    private TutorialPointerEx m_TutorialPointer;
    /// <summary>
    /// Quest IDs matched against map list entries and the currently displayed quest.
    /// </summary>
    private int m_SatelliteReignQuestID = 3;
    private int m_PoliceStationQuestID = 8;

    private static MainMenuUi GetMainMenuUi()
    {
        return GetUiManager().GetMainMenuUi();
    }

    private static UIManager GetUiManager()
    {
        return Manager.GetUIManager();
    }

    private static QuestElement GetCurrentDisplayQuest()
    {
        return Manager.GetQuestManager().GetCurrentDisplayQuestElement();
    }

    private static QuestElement GetTutorialQuest(int id)
    {
        return Manager.GetQuestManager().GetQuestElement(id);
    }

    private bool PointToMenuButton()
    {
        // Uses activeSelf, so only the main menu's own flag counts here.
        return !GetMainMenuUi().gameObject.activeSelf;
    }

    private bool PointToMapButton()
    {
        // Menu is open but the map panel is not showing.
        return !PointToMenuButton() && !GetMainMenuUi().MapPanelUi.IsVisible();
    }

    private bool PointToQuestButton()
    {
        var quest = GetMainMenuUi().MapPanelUi.FindQuestListItemUi(m_PoliceStationQuestID);
        // The quest's entry is listed on the map but is not the quest being displayed, so the
        // player still has to pick it.
        return GetMainMenuUi().MapPanelUi.IsVisible() && quest != null && GetCurrentDisplayQuest() != quest.GetItemData();
    }

    private bool PointToDistrictQuestButton()
    {
        var quest = GetMainMenuUi().MapPanelUi.FindQuestListItemUi(m_SatelliteReignQuestID);
        return GetMainMenuUi().MapPanelUi.IsVisible() && quest != null && GetCurrentDisplayQuest() != quest.GetItemData();
    }

    private bool PointToQuestBackButton()
    {
        var quest = GetMainMenuUi().MapPanelUi.FindQuestListItemUi(m_PoliceStationQuestID);
        var districtQuest = GetMainMenuUi().MapPanelUi.FindQuestListItemUi(m_SatelliteReignQuestID);
        // Neither quest is listed and neither is displayed, so the player is shown the back button
        // to leave the current quest view.
        return GetMainMenuUi().MapPanelUi.IsVisible() && quest == null &&
            GetCurrentDisplayQuest().m_ID != m_PoliceStationQuestID && districtQuest == null &&
            GetCurrentDisplayQuest().m_ID != m_SatelliteReignQuestID;
    }

    private bool PointToPingButton()
    {
        // The police-station quest is displayed but its ping cannot yet be removed, so the player
        // still has to press ping.
        return GetMainMenuUi().MapPanelUi.IsVisible() && GetCurrentDisplayQuest().m_ID == m_PoliceStationQuestID && !GetCurrentDisplayQuest().CanRemovePing();
    }

    private bool IsComplete()
    {
        // Both failure checks log and return false, so Update keeps running the pointer chain
        // instead of ending.
        if (GetTutorialQuest(m_PoliceStationQuestID) == null)
        {
            Debug.LogError(" tutorial quest ID is GetTutorialQuest()== NUll " + m_PoliceStationQuestID);
            return false;
        }
        if (GetMainMenuUi() == null || GetMainMenuUi().MapPanelUi == null)
        {
            Debug.LogError("GetMainMenuUi() == null || GetMainMenuUi().MapPanelUi == null ");
            return false;
        }
        // Complete when the displayed police-station quest already allows removing its ping, or
        // when the quest itself is completed.
        return (GetMainMenuUi().MapPanelUi.IsVisible() && GetCurrentDisplayQuest().m_ID == m_PoliceStationQuestID && GetCurrentDisplayQuest().CanRemovePing()) ||
        GetTutorialQuest(m_PoliceStationQuestID).IsCompleted();
    }

    public TutorialPointerEx TutorialPointer
    {
        get
        {
            // Fetched on first use so a destroyed pointer is replaced on the next access.
            if (m_TutorialPointer == null)
            {
                m_TutorialPointer = Manager.GetUIManager().GetTutorialPointerEx(true);
            }
            return m_TutorialPointer;
        }

    }

    private void OnDisable()
    {
        // Unity's object bool test, false for a null or destroyed pointer.
        if (m_TutorialPointer)
        {
            Manager.Destroy(m_TutorialPointer.gameObject);
            m_TutorialPointer = null;
        }
    }

    private void Update()
    {
        // The first matching check wins, so the ping and quest entries take priority over
        // navigation buttons and the back button is the last resort.
        if (IsComplete())
        {
            gameObject.SetActive(false);
            TutorialPointer.Hide();
        }
        else if (PointToPingButton())
        {
            TutorialPointer.ShowPointer(m_InstructionSprite, GetMainMenuUi().MapPanelUi.PingButton.gameObject, Vector2.zero, Vector3.zero);
            TutorialPointer.MoveToTop();
        }
        else if (PointToQuestButton())
        {
            TutorialPointer.ShowPointer(m_InstructionSprite, GetMainMenuUi().MapPanelUi.FindQuestListItemUi(m_PoliceStationQuestID).gameObject, Vector2.zero, Vector3.zero);
            TutorialPointer.MoveToTop();
        }
        else if (PointToDistrictQuestButton())
        {
            TutorialPointer.ShowPointer(m_InstructionSprite, GetMainMenuUi().MapPanelUi.FindQuestListItemUi(m_SatelliteReignQuestID).gameObject, Vector2.zero, Vector3.zero);
            TutorialPointer.MoveToTop();
        }
        else if (PointToMapButton())
        {
            TutorialPointer.ShowPointer(m_InstructionSprite, GetMainMenuUi().MapButton.gameObject, Vector2.zero, Vector3.zero);
            TutorialPointer.MoveToTop();
        }
        else if (PointToMenuButton())
        {
            // The menu button is a UI rect, so it uses the rect variant of the pointer.
            TutorialPointer.ShowPointerAtRect(m_InstructionSprite, GetUiManager().GetToggleMainMenuButton().transform as RectTransform);
            TutorialPointer.MoveToTop();
        }
        else if (PointToQuestBackButton())
        {
            TutorialPointer.ShowPointer(m_InstructionSprite, GetMainMenuUi().MapPanelUi.QuestBackButton, Vector2.zero, Vector3.zero);
            TutorialPointer.MoveToTop();
        }
    }
}
