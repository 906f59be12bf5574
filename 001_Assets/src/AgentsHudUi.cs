/*
 * Forwards HUD select-all clicks to Manager's input control and lets other code show, hide or find
 * this HUD's select-all button.
 */
using UnityEngine;
using UnityEngine.UI;

public class AgentsHudUi : MonoBehaviour {

    public Transform m_SelectAllBtn;

    public void OnSelectAll( )
    {
        Manager.GetInputControl().SelectAll();
    }

    public void OnDoubleCickSelectAll()
    {
        // Selection comes first so the follow call acts on the new selection.
        Manager.GetInputControl().SelectAll();
        Manager.GetInputControl().Camera_follow_selected();
    }

    public void Show( bool show = true )
    {
        gameObject.SetActive(show);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public static Transform GetSelectAllButton()
    {
        // GetComponentInChildren skips inactive objects by default, so a HUD hidden with Hide is
        // not found here.
        return Manager.GetUIManager().UiCanvas.GetComponentInChildren<AgentsHudUi>().m_SelectAllBtn;
    }
}
