using UnityEngine;
using System.Collections;

/// <summary>
/// This tutorial waits until the game is in progress and the main menu is closed.
///  This ensures it's not in the way of player
/// </summary>
public class WaitUntilLoadedTutorial : TutorialBase
{
    void OnEnable()
    {
        StartCoroutine(RunTutorial());
    }

    private IEnumerator RunTutorial()
    {

        Debug.Log("Waiting for GameInProgress to be true and menus to close.");

        // Both conditions must hold at the same time: the game is running and the main menu is
        // hidden.
        Utils.BoolFunc preCondition = () => { return Manager.ptr.GameInProgress && (! Manager.GetUIManager().GetMainMenuUi().IsVisible()); };
        yield return this.WaitForBool(preCondition, true);

        gameObject.SetActive(false);
    }
}
