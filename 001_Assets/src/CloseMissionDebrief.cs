/*
 * Once per second while a game is in progress, hides the mission debrief panel if it is showing
 * and stops quest description playback, until the component is disabled.
 */
using System.Collections;
using UnityEngine;

public class CloseMissionDebrief : MonoBehaviour
{
    private void OnEnable()
    {
        StartCoroutine(CloseMissionDebriefRoutine());
    }

    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private IEnumerator CloseMissionDebriefRoutine()
    {
        while (true)
        {
            if (Manager.Get().GameInProgress)
            {
                if (Manager.GetUIManager().MissionDebriefUi.isActiveAndEnabled)
                {
                    Manager.GetUIManager().ShowMissionDebrief(false);
                }
                QuestDescriptionDataUi.StopPlayBack();
            }

            yield return this.WaitForSeconds(1f);
        }
    }
}
