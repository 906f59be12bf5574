/*
 * Sells extra quest information for m_Cost. PurchaseInfo takes the funds, marks the purchase,
 * switches on the children, refreshes pings and syncs the quest bit. On a multiplayer client it
 * forwards the request through the local player's SrQuestManagerPlayer and returns false instead.
 * The purchased flag is the only saved state; it controls CanBePurchased and whether the
 * post-purchase text is added by GetDescriptionData. Description tokens are localized, filtered
 * through the location and VIP if they are set, then passed through generic filtering.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class QPurchaseInfo : QBase, IQ_GetDescriptions_NEW, IQ_Purchasable
{
  public int m_Cost;
  [HideInInspector]
  public bool m_ShowItemRewardsOnPurchase;
  public QSelectLocation m_Location;
  public QSpawnVIP m_VIP;
  public string m_TitleToken = "PURCHASE_INFO";
  public string m_PrePurchaseDescription = string.Empty;
  public string m_PostPurchaseDescription = string.Empty;
  /// <summary>
  /// Set by PurchaseInfo in single player or on the server, or restored by FromSave.
  /// </summary>
  private bool m_HasBeenPurchased;
  [HideInInspector]
  public QuestBase.DescriptionData m_DescriptionData = new QuestBase.DescriptionData();

  public override QBase.QSave ToSave()
  {
    return new QPurchaseInfo.SaveQPurchaseInfo(this);
  }

  public override void FromSave(QBase.QSave a)
  {
    base.FromSave(a);
    if (a is QPurchaseInfo.SaveQPurchaseInfo)
      this.m_HasBeenPurchased = ((QPurchaseInfo.SaveQPurchaseInfo) a).m_HasBeenPurchased;
    else
      Debug.LogWarning("Trying to load SaveQPurchaseInfo with invalid info: " + a.ToString());
  }

  private void Awake()
  {
    this.m_DescriptionData.m_PurchaseInfoObj = this;
  }

  public bool CanBePurchased()
  {
    return !this.m_HasBeenPurchased;
  }

  public bool PurchaseInfo()
  {
    if (Manager.GetNetworkManager().IsMultiplayerActive() && !Manager.GetNetworkManager().IsMultiplayerServer())
    {
      Manager.GetNetworkManager().PlayerManager.GetLocalPlayer().GetComponent<SrQuestManagerPlayer>().PurchaseInfo(this);
      return false;
    }
    // The cost is passed as a negative offset. If the call fails, nothing is marked, switched on
    // or synced.
    if (!Manager.GetMoneyManager().OffsetFunds(-this.m_Cost, true, true))
      return false;
    this.m_HasBeenPurchased = true;
    foreach (Component component in this.transform)
      component.gameObject.SetActive(true);
    QuestElement parentQuestElement = QuestElement.FindParentQuestElement(this.transform);
    parentQuestElement.UpdatePings();
    this.UpdateNetworkedQuestBit();
    return true;
  }

  public int GetCost()
  {
    return this.m_Cost;
  }

  public Transform GetTransform()
  {
    return this.transform;
  }

  public List<QuestBase.DescriptionData> GetDescriptionData()
  {
    List<QuestBase.DescriptionData> descriptionDataList = new List<QuestBase.DescriptionData>();
    // The text is rebuilt from the pre-purchase token on every call, so the post-purchase text is
    // never added twice across calls.
    this.m_DescriptionData.m_Translation = this.TranslateDescription(this.m_PrePurchaseDescription);
    if (this.m_HasBeenPurchased && !string.IsNullOrEmpty(this.m_PostPurchaseDescription))
    {
      QuestBase.DescriptionData descriptionData1 = this.m_DescriptionData;
      // Two line breaks separate the pre-purchase and post-purchase text.
      descriptionData1.m_Translation = descriptionData1.m_Translation + "\n\n";
      QuestBase.DescriptionData descriptionData2 = this.m_DescriptionData;
      descriptionData2.m_Translation = descriptionData2.m_Translation + this.TranslateDescription(this.m_PostPurchaseDescription);
    }
    this.m_DescriptionData.m_ExpandDescriptionOnDebrief = this.m_ExpandDescriptionsOnDebrief;
    this.m_DescriptionData.m_LocTitle = this.GetPurchaseTitle();
    descriptionDataList.Add(this.m_DescriptionData);
    // The list always holds exactly one entry, the shared m_DescriptionData.
    return descriptionDataList;
  }

  private string TranslateDescription(string token)
  {
    string str = TextManager.GetLoc(token);
    if (this.m_Location != null)
      str = this.m_Location.FilterDescription(str, -1);
    if (this.m_VIP != null)
      str = this.m_VIP.FilterDescription(str);
    return TextManager.GenericFiltering(str);
  }

  public string GetPurchaseTitle()
  {
    // An empty token falls back to "PURCHASE_INFO", which is also the field's default.
    if (string.IsNullOrEmpty(this.m_TitleToken))
      return TextManager.GenericFiltering(TextManager.GetLoc("PURCHASE_INFO"));
    return TextManager.GenericFiltering(TextManager.GetLoc(this.m_TitleToken));
  }

  public class SaveQPurchaseInfo : QBase.QSave
  {
    public bool m_HasBeenPurchased;

    public SaveQPurchaseInfo()
    {
    }

    public SaveQPurchaseInfo(QBase q)
      : base(q)
    {
      this.m_HasBeenPurchased = ((QPurchaseInfo) q).m_HasBeenPurchased;
    }
  }
}
