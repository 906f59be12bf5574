/*
 * Adds m_Cash to the player's funds through the money manager when performed. It also supplies a
 * reward line for quest descriptions.
 */
using UnityEngine;
using System;

[Serializable]
public class QGiveCash : QBase, IQ_RewardDescription
{
    public float m_Cash = 0;

    public string m_RewardToken = "REWARD_CASH";

    protected override void PerformAction()
    {
        base.PerformAction();
        Manager.GetMoneyManager().OffsetFunds(m_Cash, true, true);
    }

    public string GetRewardDescription()
    {
        // Inactive rewards give an empty string; active ones format m_Cash into the localized
        // token on a new line inside HIGHLIGHT tags.
        if (gameObject.activeInHierarchy)
        {
            return "\n<HIGHLIGHT>" + String.Format(TextManager.GetLoc(m_RewardToken), m_Cash) + "</HIGHLIGHT>";
        }
        return string.Empty;
    }
}
