/*
 * Switches on its inactive children when relay beacons in its district reach a target: exactly
 * m_ReactAfter active beacons, or every beacon when m_ReactAfterAll is set. Awake takes the
 * district from a DistrictGroup on this object or searches the parents for one, and logs an error
 * for NONE. PerformAction subscribes to beacon activations and Destructor unsubscribes.
 */
using Assets.Scripts.Messaging;
using System;
using UnityEngine;

[Serializable]
public class QRelayBeaconActivated : QBase, IQ_Destructable
{
  public bool m_ReactAfterAll;
  private District m_District;
  [HideInInspector]
  public int m_ReactAfter = 1;

  private void Awake()
  {
    if (this.GetComponent<Assets.Scripts.Messaging.DistrictGroup>() == null)
      this.m_District = Assets.Scripts.Messaging.DistrictGroup.SearchParentsForDistrict(this.transform);
    else
      this.m_District = this.GetComponent<Assets.Scripts.Messaging.DistrictGroup>().m_District;
    if (this.m_District != District.NONE)
      return;
    Debug.LogError("Quest element does not have a valid district.", this.transform);
  }

  protected override bool ReactivateOnLoad()
  {
    return this.gameObject.activeInHierarchy;
  }

  protected override void PerformAction()
  {
    base.PerformAction();
    RelayBeaconManager.Get().OnRelayBeaconActivated += new RelayBeaconManager.OnRelayBeaconActivatedDelegate(this.OnRelayBeaconActivated);
  }

  private void OnRelayBeaconActivated(RelayBeacon r)
  {
    // The count is compared for equality on each activation. With m_ReactAfter 1, it reacts when
    // the first beacon makes the count 1, but not when a later activation makes it 2.
    if (!this.m_ReactAfterAll && RelayBeaconManager.Get().GetActiveBeaconCount(this.m_District) != this.m_ReactAfter)
      return;
    if (this.m_ReactAfterAll && !RelayBeaconManager.Get().AllBeaconsInDistrictAreActive(this.m_District))
      return;
    foreach (Component component in this.transform)
    {
      // Only children that are not already active are switched on.
      if (!component.gameObject.activeSelf)
        component.gameObject.SetActive(true);
    }
  }

  public void Destructor()
  {
    RelayBeaconManager.Get().OnRelayBeaconActivated -= new RelayBeaconManager.OnRelayBeaconActivatedDelegate(this.OnRelayBeaconActivated);
  }
}
