/*
 * Quest step that waits for a pickup to be collected. PerformAction finds a QSelectLocation (the
 * assigned one, or else one from the parents up to the nearest QuestElement), takes its pickup for
 * m_ItemIndex, shows it and listens for the end of its interaction. When that interaction ends,
 * the collecting entity is stored for GetAIEntity and FilterDescription, the children are switched
 * on in single player or on the server, and Stop unhooks and hides the pickup. m_AddToPingList
 * decides whether GetPing offers the pickup, and it is the only state this class saves.
 */
using UnityEngine;

public class QPickupItemAquired : QBase, IQ_GetAIEntity, IQ_Destructable, QRemovePings.IQ_GetPing
{
  [Header("Will check parent if nothing is assigned")]
  public QSelectLocation m_ItemLocation;
  private BasicInteractable m_Pickup;
  public int m_ItemIndex;
  /// <summary>
  /// Set when the pickup interaction ends; null until then.
  /// </summary>
  private AIEntity m_entityThatPickedUpThePackage;
  public bool m_AddToPingList = true;

  public override QBase.QSave ToSave()
  {
    return new QPickupItemAquired.SaveQPickupItemAquired(this);
  }

  public override void FromSave(QBase.QSave a)
  {
    base.FromSave(a);
    if (a is QPickupItemAquired.SaveQPickupItemAquired)
      this.m_AddToPingList = ((QPickupItemAquired.SaveQPickupItemAquired) a).m_AddToPingList;
  }

  protected override bool ReactivateOnLoad()
  {
    return this.gameObject.activeInHierarchy;
  }

  public void Destructor()
  {
    this.Stop();
  }

  protected override void PerformAction()
  {
    base.PerformAction();
    if (this.m_ItemLocation == null)
    {
      Transform transform = this.transform.parent;
      // Walks up the parents; a node holding a QuestElement ends the search before its own
      // QSelectLocation is checked.
      while (transform != null && this.m_ItemLocation == null)
      {
        if (transform.GetComponent<QuestElement>() != null)
        {
          transform = null;
        }
        else
        {
          this.m_ItemLocation = transform.GetComponent<QSelectLocation>();
          transform = transform.parent;
        }
      }
    }
    BasicInteractable interactionForIndex = this.m_ItemLocation.GetPickupInteraction(this.m_ItemIndex);
    this.AssignPickup(interactionForIndex);
    Manager.GetQuestManager().UpdateNetworkedQuestBit(this, true);
  }

  public void AssignPickup(BasicInteractable pickup)
  {
    this.m_Pickup = pickup;
    if (this.m_Pickup != null)
    {
      this.m_Pickup.gameObject.SetActive(true);
      this.m_Pickup.InteractionEndEvent += new BasicInteractable.OnInteractionEndEventDelegate(this.OnInteractionEndEvent);
    }
    QuestElement parentQuestElement = QuestElement.FindParentQuestElement(this.transform);
    // Runs after m_Pickup is set, so GetPing already returns the new pickup when the pings are
    // refreshed.
    if (this.m_AddToPingList)
      parentQuestElement.UpdatePings();
    if (this.m_Pickup != null)
    {
      QuestReference component = this.m_Pickup.GetComponent<QuestReference>();
      // If the pickup has no QuestReference the method returns here; otherwise the reference is
      // pointed at the parent quest element.
      if (!(bool) component)
        return;
      component.QuestElement = parentQuestElement;
    }
    else
      Debug.LogError(" null m_Pickup in QPickupItemAquired");
  }

  private void OnInteractionEndEvent(BasicInteractable bi, AIEntity aie)
  {
    this.m_entityThatPickedUpThePackage = aie;
    // Children are switched on only in single player or while the server is active, but Stop runs
    // on every peer.
    if (!Manager.GetNetworkManager().IsMultiplayerActive() || Manager.GetNetworkManager().IsServerActive())
    {
      foreach (Component component in this.transform)
        component.gameObject.SetActive(true);
    }
    this.Stop();
  }

  /// <summary>
  /// Does nothing when no pickup is held. Otherwise it unhooks, hides and clears the pickup, and
  /// refreshes pings only if the ping flag was set, clearing it first so GetPing returns null.
  /// </summary>
  protected virtual void Stop()
  {
    if (!(this.m_Pickup != null))
      return;
    this.m_Pickup.InteractionEndEvent -= new BasicInteractable.OnInteractionEndEventDelegate(this.OnInteractionEndEvent);
    this.m_Pickup.gameObject.SetActive(false);
    this.m_Pickup = null;
    if (this.m_AddToPingList)
    {
      this.m_AddToPingList = false;
      QuestElement parentQuestElement = QuestElement.FindParentQuestElement(this.transform);
      parentQuestElement.UpdatePings();
    }
  }

  public Transform GetPing()
  {
    // Returns the pickup transform only while the ping flag is set and a pickup is assigned.
    if (this.m_AddToPingList && this.m_Pickup != null)
      return this.m_Pickup.transform;
    return null;
  }

  /// <summary>
  /// Only sets the flag and pushes the quest bit; pings are not refreshed here.
  /// </summary>
  public void AddPings()
  {
    this.m_AddToPingList = true;
    this.UpdateNetworkedQuestBit();
  }

  public void RemovePings()
  {
    this.m_AddToPingList = false;
    this.UpdateNetworkedQuestBit();
  }

  public AIEntity GetAIEntity()
  {
    return this.m_entityThatPickedUpThePackage;
  }

  /// <summary>
  /// Rewrites the text through the Identity of the entity that collected the pickup; without one
  /// the text is returned unchanged.
  /// </summary>
  public string FilterDescription(string str)
  {
    if (this.m_entityThatPickedUpThePackage != null)
    {
      Identity component = this.m_entityThatPickedUpThePackage.GetComponent<Identity>();
      if (component != null)
        return component.FilterText(str, false);
    }
    return str;
  }

  public BasicInteractable GetPickupRef()
  {
    return this.m_Pickup;
  }

  public class SaveQPickupItemAquired : QBase.QSave
  {
    public bool m_AddToPingList = true;

    public SaveQPickupItemAquired()
    {
    }

    public SaveQPickupItemAquired(QBase q)
      : base(q)
    {
      this.m_AddToPingList = ((QPickupItemAquired) q).m_AddToPingList;
    }
  }
}
