/*
 * Makes the leaderboard page available only when an achievements manager exists and returns a
 * non-null, non-empty list of personal leaderboard entries.
 */
using System.Collections.Generic;
using Assets.Scripts.ui.MainMenu;
using UnityEngine;

public class LeaderboardMenuPanelUi : MenuPanelUi
{
    public override bool IsAvailable()
    {
        if (Manager.GetAchievements() == null)
        {
            return false;
        }

        List<LeaderboardData> l = Manager.GetAchievements().GetLeaderboardDataForUI(LeaderboardRequestType.Personal);

        if (l == null)
        {
            return false;
        }

        if (l.Count == 0)
        {
            return false;
        }

        return true;
    }
}
