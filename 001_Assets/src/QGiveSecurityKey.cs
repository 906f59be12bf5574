/*
 * Gives the configured SecurityKey through ProgressionManager and describes the reward as one
 * highlighted line with its acquired status. ShouldIPerformActionBasedOnNetworkState is overridden
 * to always return true.
 */
using System;

[Serializable]
public class QGiveSecurityKey : QBase, IQ_RewardDescription
{
  public SecurityKey m_SecurityKey;

  protected override bool ShouldIPerformActionBasedOnNetworkState()
  {
    return true;
  }

  protected override void PerformAction()
  {
    ProgressionManager.Get().AddKey(this.m_SecurityKey);
  }

  public string GetRewardDescription()
  {
    string empty = string.Empty;
    ProgressionManager progressionManager = ProgressionManager.Get();
    // The localization token is built from the enum name of the key appended to
    // "SECURITYKEY_AWARD_DESC_".
    string str = empty + TextManager.GetLoc("SECURITYKEY_AWARD_DESC_" + this.m_SecurityKey) + " : " + (!progressionManager.HasKey(this.m_SecurityKey) ? TextManager.GetLoc("NOTACQUIRED") : TextManager.GetLoc("ACQUIRED"));
    if (str.Length > 0)
      str = "\n<HIGHLIGHT>" + str + "</HIGHLIGHT>";
    return str;
  }
}
