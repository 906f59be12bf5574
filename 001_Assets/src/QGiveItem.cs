/*
 * Quest action that gives prototypes and blueprints to the player, either straight through the
 * item manager or by handing prototype objects to an AI entity found above it in the hierarchy.
 * Random rewards chosen by the item manager live in m_ItemAwarder, and m_RandomItemsSet fixes them
 * so later calls and saves reuse the same choice. Awake resolves the target entity, PerformAction
 * makes sure items are chosen and then awards them, and prototype callbacks switch on
 * m_ItemsAwardedObj or m_ItemsReturnedObj. GetItemsDescription turns all four reward lists into
 * highlighted text that shows whether each item has been acquired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class QGiveItem : QBase, IQ_RewardDescription
{
  [HideInInspector]
  public ItemAwarder m_ItemAwarder = new ItemAwarder();
  [HideInInspector]
  public List<int> m_SpecificPrototypes = new List<int>();
  [HideInInspector]
  public List<int> m_SpecificBlueprints = new List<int>();
  /// <summary>
  /// When false, prototypes are spawned and given to the target entity instead. PerformAction sets
  /// this to true at runtime if no target entity can be found.
  /// </summary>
  public bool m_AwardItemsInstantly;
  public Transform m_TargetObject;
  /// <summary>
  /// Resolved once in Awake, and only when items are not awarded instantly; it stays null if the
  /// search finds nothing.
  /// </summary>
  private IQ_GetAIEntity m_TargetGetAIE;
  public GameObject m_ItemsAwardedObj;
  public GameObject m_ItemsReturnedObj;

  public override QBase.QSave ToSave()
  {
    return new QGiveItem.SaveQGiveItem(this);
  }

  public override void FromSave(QBase.QSave q)
  {
    base.FromSave(q);
    if (q is QGiveItem.SaveQGiveItem)
    {
      QGiveItem.SaveQGiveItem saveQgiveItem = q as QGiveItem.SaveQGiveItem;
      // A save with a null list is logged and ignored, so the awarder keeps its current lists and
      // may still pick random items later.
      if (saveQgiveItem.m_Prototypes == null || saveQgiveItem.m_Blueprints == null)
      {
        VelleZo.LogError("QGiveItem " + saveQgiveItem.m_ID + " save has invalid data. Skipping assigning data.");
      }
      else
      {
        // The saved lists are assigned by reference, not copied.
        this.m_ItemAwarder.m_Prototypes = saveQgiveItem.m_Prototypes;
        this.m_ItemAwarder.m_Blueprints = saveQgiveItem.m_Blueprints;
        // An empty save leaves m_RandomItemsSet untouched, so AssignItems can still pick new
        // items.
        if (this.m_ItemAwarder.m_Prototypes.Count <= 0 && this.m_ItemAwarder.m_Blueprints.Count <= 0)
          return;
        this.m_ItemAwarder.m_RandomItemsSet = true;
      }
    }
    else
      Debug.LogWarning("Trying to load SaveQGiveItem with invalid info: " + q.ToString());
  }

  /// <summary>
  /// Marks the item data of every specific blueprint and prototype id in every giver as located.
  /// Ids that return no item data are skipped, and the random items in m_ItemAwarder are not
  /// touched.
  /// </summary>
  public static void AssignAllSpecificRewardsAsLocated(QGiveItem[] list)
  {
    ItemManager itemManager = Manager.GetItemManager();
    for (int index = 0; index < list.Length; ++index)
    {
      foreach (int specificBlueprint in list[index].m_SpecificBlueprints)
      {
        ItemManager.ItemData itemData = itemManager.GetItemData(specificBlueprint);
        if (itemData != null)
          itemData.ItemHasBeenLocated = true;
      }
      foreach (int specificPrototype in list[index].m_SpecificPrototypes)
      {
        ItemManager.ItemData itemData = itemManager.GetItemData(specificPrototype);
        if (itemData != null)
          itemData.ItemHasBeenLocated = true;
      }
    }
  }

  protected override bool ReactivateOnLoad()
  {
    return false;
  }

  private void Awake()
  {
    if (this.m_AwardItemsInstantly)
      return;
    // The search starts at m_TargetObject, or at this transform if none is set, and walks up
    // through the parents. It stops at the first node that gives an IQ_GetAIEntity, or at a node
    // holding a QuestElement, which is still checked itself before the search stops.
    Transform parent = this.m_TargetObject;
    if (parent == null)
      parent = this.transform;
    while (parent != null && this.m_TargetGetAIE == null)
    {
      this.m_TargetGetAIE = parent.gameObject.GetInterface<IQ_GetAIEntity>();
      if (this.m_TargetGetAIE == null && !(parent.GetComponent<QuestElement>() != null))
        parent = parent.parent;
      else
        break;
    }
  }

  public void AssignItems(bool updateNetwork = true)
  {
    // Once items are fixed, by an earlier call or by a loaded save, nothing is reassigned and no
    // network update is sent.
    if (this.m_ItemAwarder.m_RandomItemsSet)
      return;
    Manager.GetItemManager().AssignItems(this.m_ItemAwarder);
    if (!updateNetwork)
      return;
    Manager.GetQuestManager().UpdateNetworkedQuestBit(this, true);
  }

  protected override void PerformAction()
  {
    // Random items must be chosen before anything is awarded; false skips the network update here.
    this.AssignItems(false);
    if (this.m_AwardItemsInstantly)
    {
      Manager.GetItemManager().AwardLoot(this.m_ItemAwarder);
      Manager.GetItemManager().AwardPrototypes(this.m_SpecificPrototypes);
      Manager.GetItemManager().AwardBlueprints(this.m_SpecificBlueprints);
      // No prototype object is spawned on this path, so the awarded callback is raised right away
      // to switch on m_ItemsAwardedObj.
      this.OnPrototypeAwarded(0);
    }
    else
    {
      AIEntity aiEntity = null;
      if (this.m_TargetGetAIE != null)
        aiEntity = this.m_TargetGetAIE.GetAIEntity();
      if (aiEntity != null)
      {
        // Random and specific prototypes go into a new list, so m_ItemAwarder.m_Prototypes itself
        // is never extended.
        List<int> intList = new List<int>(this.m_ItemAwarder.m_Prototypes);
        intList.AddRange(this.m_SpecificPrototypes);
        List<int> awardingPrototypes = new List<int>();
        foreach (int protoId in intList)
        {
          // A prototype is spawned only if the player does not have it, it is not already in the
          // world, its blueprint is not owned and it is not being researched. For example, with
          // ids [5, 7] where the player already owns 5, only 7 is given.
          if (!Manager.GetItemManager().HasPrototype(protoId) && !Manager.GetItemManager().IsPrototypeInTheWorld(protoId) && (!Manager.GetItemManager().HasBlueprint(protoId) && !Manager.GetItemManager().IsResearchingItem(protoId)))
            awardingPrototypes.Add(protoId);
        }
        using (List<int>.Enumerator enumerator = awardingPrototypes.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            int current = enumerator.Current;
            ItemPrototype itemPrototype = ItemPrototype.Create(current);
            // Each spawned prototype reports back through these handlers, which switch on the
            // awarded or returned object.
            itemPrototype.OnPrototypeAwarded += new ItemPrototype.OnPrototypeAwardedDelegate(this.OnPrototypeAwarded);
            itemPrototype.OnPrototypeReturned += new ItemPrototype.OnPrototypeReturnedDelegate(this.OnPrototypeReturned);
            itemPrototype.GiveTo(aiEntity.transform);
          }
        }
        aiEntity.GetItems().UpdateCarryPrototypes();
        // Blueprints are awarded directly whether or not any prototype was spawned.
        Manager.GetItemManager().AwardBlueprints(this.m_ItemAwarder.m_Blueprints);
        Manager.GetItemManager().AwardBlueprints(this.m_SpecificBlueprints);
        // Singular or plural comes from the merged list, not the filtered one. With two prototypes
        // of which one is filtered out, the banner is still plural. If nothing was spawned, no
        // prototype callback will arrive, so the awarded object is switched on here.
        if (awardingPrototypes.Count > 0)
          Manager.LocalPlayer.ShowBannerPrototypesAcquired(intList.Count > 1);
        else
          this.OnPrototypeAwarded(0);
      }
      else
      {
        Debug.LogError("Target not valid for giving item:", this.transform);
        // The flag stays true from now on, so the recursive call takes the instant path and cannot
        // recurse again.
        this.m_AwardItemsInstantly = true;
        this.PerformAction();
      }
    }
  }

  public static void ShowBannerPrototypesAcquired(bool plural)
  {
    Manager.GetUIManager().ShowBannerMessage(TextManager.GetLoc(!plural ? "BANNER_PROTOTYPE_ACQUIRED" : "BANNER_PROTOTYPES_ACQUIRED"), null, TextManager.GetLoc("BANNER_GET_TO_SAFETY"), -1f);
  }

  private void OnPrototypeReturned(int id)
  {
    // The id is ignored. The returned object is switched on only while this quest object is active
    // in the hierarchy and the returned object is assigned.
    if (!this.gameObject.activeInHierarchy || !(this.m_ItemsReturnedObj != null))
      return;
    this.m_ItemsReturnedObj.SetActive(true);
  }

  private void OnPrototypeAwarded(int id)
  {
    if (!this.gameObject.activeInHierarchy || !(this.m_ItemsAwardedObj != null))
      return;
    this.m_ItemsAwardedObj.SetActive(true);
  }

  public string GetRewardDescription()
  {
    return this.GetItemsDescription();
  }

  /// <summary>
  /// Adds a localized header for each category only if that category has entries, then one " &gt;
  /// name : status" line per item. A prototype counts as acquired if the player owns it, owns its
  /// blueprint or is researching it; a blueprint counts only if the blueprint is owned. The result
  /// is wrapped in HIGHLIGHT tags unless it is empty.
  /// </summary>
  public string GetItemsDescription()
  {
    string empty = string.Empty;
    string str1 = " > ";
    if (this.m_ItemAwarder.m_Prototypes.Count > 0 || this.m_SpecificPrototypes.Count > 0)
      empty = empty + "\n" + TextManager.GetLoc("PROTOTYPES") + ":";
    using (List<int>.Enumerator enumerator = this.m_ItemAwarder.m_Prototypes.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        int current = enumerator.Current;
        ItemManager.ItemData itemData = Manager.GetItemManager().GetItemData(current);
        string loc = TextManager.GetLoc(!itemData.PlayerHasBlueprints && !itemData.PlayerHasPrototype && !itemData.IsResearching() ? "NOTACQUIRED" : "ACQUIRED");
        empty = empty + "\n" + str1 + itemData.m_LocName + " : " + loc + "\n";
      }
    }
    using (List<int>.Enumerator enumerator = this.m_SpecificPrototypes.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        int current = enumerator.Current;
        ItemManager.ItemData itemData = Manager.GetItemManager().GetItemData(current);
        string loc = TextManager.GetLoc(!itemData.PlayerHasBlueprints && !itemData.PlayerHasPrototype && !itemData.IsResearching() ? "NOTACQUIRED" : "ACQUIRED");
        empty = empty + "\n" + str1 + itemData.m_LocName + " : " + loc + "\n";
      }
    }
    if (this.m_ItemAwarder.m_Blueprints.Count > 0 || this.m_SpecificBlueprints.Count > 0)
      empty = empty + "\n" + TextManager.GetLoc("BLUEPRINTS") + ":";
    using (List<int>.Enumerator enumerator = this.m_ItemAwarder.m_Blueprints.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        int current = enumerator.Current;
        ItemManager.ItemData itemData = Manager.GetItemManager().GetItemData(current);
        string loc = TextManager.GetLoc(!itemData.PlayerHasBlueprints ? "NOTACQUIRED" : "ACQUIRED");
        empty = empty + "\n" + str1 + itemData.m_LocName + " : " + loc + "\n";
      }
    }
    using (List<int>.Enumerator enumerator = this.m_SpecificBlueprints.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        int current = enumerator.Current;
        ItemManager.ItemData itemData = Manager.GetItemManager().GetItemData(current);
        string loc = TextManager.GetLoc(!itemData.PlayerHasBlueprints ? "NOTACQUIRED" : "ACQUIRED");
        empty = empty + "\n" + str1 + itemData.m_LocName + " : " + loc + "\n";
      }
    }
    if (empty.Length > 0)
      empty = "<HIGHLIGHT>" + empty + "</HIGHLIGHT>";
    return empty;
  }

  public List<string> GetRewardDescriptions()
  {
    List<string> stringList = new List<string>();
    // Only the random awarder lists are checked, so a giver with specific items alone returns an
    // empty list.
    if (this.m_ItemAwarder.m_Prototypes.Count > 0 || this.m_ItemAwarder.m_Blueprints.Count > 0)
      stringList.Add(this.GetItemsDescription());
    return stringList;
  }

  internal static void PostLoadFix(QGiveItem[] giveItems)
  {
    // Every giver that is active in the hierarchy gets the returned callback, which switches on
    // its m_ItemsReturnedObj if one is set.
    foreach (QGiveItem giveItem in giveItems)
    {
      if (giveItem.gameObject.activeInHierarchy)
        giveItem.OnPrototypeReturned(0);
    }
  }

  /// <summary>
  /// Save record whose lists stay empty unless the giver's random items had been fixed when it was
  /// saved.
  /// </summary>
  public class SaveQGiveItem : QBase.QSave
  {
    public List<int> m_Prototypes = new List<int>();
    public List<int> m_Blueprints = new List<int>();

    public SaveQGiveItem()
    {
    }

    public SaveQGiveItem(QBase q)
      : base(q)
    {
      QGiveItem questElement = q as QGiveItem;
      if (!questElement.m_ItemAwarder.m_RandomItemsSet)
        return;
      this.m_Prototypes = questElement.m_ItemAwarder.m_Prototypes;
      this.m_Blueprints = questElement.m_ItemAwarder.m_Blueprints;
    }
  }
}
