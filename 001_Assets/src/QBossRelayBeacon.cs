/*
 * Sets one boss relay beacon, found by index, to disabled, ghost or activated when the action
 * runs. It optionally exposes that beacon as a quest ping. Adding or removing the ping flips a
 * flag and resyncs it through the networked quest bit.
 */
using UnityEngine;

public class QBossRelayBeacon : QBase, QRemovePings.IQ_GetPing
{
  public enum BeaconState {
    disabled,
    ghost,
    activated
  }

  public int m_BeaconIndex;
  public BeaconState m_BeaconState;
  public bool m_AddToPingList = true;

  private RelayBeacon m_Beacon;

  protected override bool ShouldIPerformActionBasedOnNetworkState()
  {
    return true;
  }

  protected override void PerformAction() {
    base.PerformAction();
    m_Beacon = RelayBeaconManager.Get().GetBossBeacon(m_BeaconIndex);
    if (m_Beacon != null)
    {
      switch (m_BeaconState)
      {
        case BeaconState.disabled:
          m_Beacon.gameObject.SetActive(false);
          break;

        // Ghost keeps the beacon visible but not activated, showing only its inactive mesh.
        case BeaconState.ghost:
          m_Beacon.gameObject.SetActive(true);
          m_Beacon.Activated = false;
          m_Beacon.m_ActiveMesh.gameObject.SetActive(false);
          m_Beacon.m_InactiveMesh.gameObject.SetActive(true);
          break;

        case BeaconState.activated:
          m_Beacon.gameObject.SetActive(true);
          m_Beacon.Activated = true;
          m_Beacon.m_ActiveMesh.gameObject.SetActive(true);
          m_Beacon.m_InactiveMesh.gameObject.SetActive(false);
          break;
      }

      // Refreshes the parent quest's pings so GetPing is read again with the beacon now resolved.
      if (m_AddToPingList)
      {
        QuestElement questElement = QuestElement.FindParentQuestElement(transform);
        questElement.UpdatePings();
      }
    }
  }

  public Transform GetPing()
  {
    // Returns null when pings are removed or no beacon was found.
    if (m_AddToPingList && m_Beacon != null)
    {
      return m_Beacon.transform;
    }
    return null;
  }

  public void AddPings()
  {
    m_AddToPingList = true;
    UpdateNetworkedQuestBit();
  }

  public void RemovePings()
  {
    m_AddToPingList = false;
    UpdateNetworkedQuestBit();
  }
}
