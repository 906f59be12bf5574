using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lazy singleton. Constructing it starts the periodic researcher check on the Manager's coroutine.
/// </summary>
public class VIPManager
{
  static VIPManager _ptr;
  private bool m_ResearcherToBeRemoved;
  VIP m_ActiveResearcher;
  List<VIPData> m_data = new List<VIPData> ();

  [Serializable]
  public class VIPData
  {
    public int m_ID;
    public Vector3 m_Pos;
    public VIPType m_Type;
  }

  private const float m_TimeToWaitBetweenResearcherChecks = 15.0f;
  private const int m_MaxDesiredResearchers = 17;

  public VIPManager() {
    Manager.ptr.StartPeriodicResearcherCheck(this);
  }

  public static VIPManager Get()
  {
    if (_ptr == null)
      _ptr = new VIPManager();
    return _ptr;
  }

  /// <summary>
  /// We should have more researchers as we progress through the game.
  /// </summary>
  private int DesiredResearcherCount
  {
    get
    {
      // Lerp clamps progression to 0..1, and RoundToInt rounds halves to even. Progression 0.5
      // gives 8.5, which rounds to 8.
      return Mathf.RoundToInt(Mathf.Lerp(0, m_MaxDesiredResearchers, ProgressionManager.progression));
    }
  }
  
  /// <summary>
  /// Manager based coroutine because there may not be a scene active if the game is closed before exiting the level select screen.
  /// </summary>
  /// <returns></returns>
  public IEnumerator PeriodicResearcherCheck()
  {
    while(true) {
      // The first check runs only after the first 15-second wait. The loop never ends.
      yield return new WaitForSeconds( m_TimeToWaitBetweenResearcherChecks );
      CheckResearchers();
    }
  }

  public bool IsDestroyed() {
    if( this == null ) {
      return true;
    }
    return false;
  }
  /// <summary>
  /// Save off the state of this researcher so that it can respawn.
  /// </summary>
  /// <param name="_vip"></param>
  public void RegisterDespawnedVIP(VIP _vip)
  {
    VIPData _data = new VIPData();
    _data.m_ID = _vip.m_ID;
    _data.m_Pos = _vip.transform.position;
    m_data.Add(_data);
  }

  public void RegisterActiveVIP(VIP _vip) {
    var ent = _vip.GetComponent<AIEntity>();
    // Despawn is not subscribed here. CheckResearchers adds it only when removing the researcher.
    ent.RegisterEventCallback(AIEventNotification.Killed, AIEntityEventDelegate);
    ent.RegisterEventCallback(AIEventNotification.Bribed, AIEntityEventDelegate);
    m_ActiveResearcher = _vip;
    m_ResearcherToBeRemoved = false;
  }

  VIP RespawnVIP(int id, Vector3 pos, VIPType _type) {
    AIEntity _e = SpawnManager.Get().SpawnVIP(id, pos, _type, -1);
    return _e.GetComponent<VIP>();
  }

  public void AIEntityEventDelegate(AIEntity _target, AIEventNotification _event)  {
    // Any of these events clears the active researcher, so a later check can spawn another.
    if (m_ActiveResearcher != null && m_ActiveResearcher.transform == _target.transform) {
      switch (_event) {
        case AIEventNotification.Killed:
        case AIEventNotification.Despawn:
        case AIEventNotification.Bribed:
          m_ActiveResearcher = null;
          break;
      }
    }
  }

  void CheckResearchers() {
    // Researchers are managed only where this is not a remote client.
    if (SrNetworkManager.RemoteClient) {
      return;
    }

    if (DebugOptions.Get().m_NoVIPs)
      return;

    // Do we still have the correct number of researchers?
    if (ProgressionManager.Get().HasFinishedTutorial()) {
      // Only one active researcher is tracked. A new one is spawned only when none is active.
      if (m_ActiveResearcher != null) {
        // If the Active researcher is an outer bubble distance away, delete him
        float _dist = AIWorld.Get().DistToFocus2D(m_ActiveResearcher.transform.position);
        if(_dist > AIWorld.Get().m_BubbleOuter) {
          // A flagged researcher beyond the outer bubble is despawned. An unflagged one is
          // teleported back within the inner bubble.
          if(m_ResearcherToBeRemoved) {
            AIEntity ent = m_ActiveResearcher.GetComponent<AIEntity>();
            // Subscribed before the request so the Despawn event clears m_ActiveResearcher.
            ent.RegisterEventCallback(AIEventNotification.Despawn, AIEntityEventDelegate);
            ent.RequestDespawn(0.1f);
          }
          else {
            Vector3 pos;
            bool success;
            Vector3 PosToUse = TileMap.Get().FindTeleport(AIWorld.Get().m_Mids, AIWorld.Get().m_BubbleInner, out success, false, out pos);
            // If no spot is found, nothing happens until the next check.
            if (success) {
              m_ActiveResearcher.GetComponent<AIEntity>().Teleport(PosToUse, true, true);
            }
          }
        }
      }
      // If we dont have an active researcher, spawn one.
      else if (ProgressionManager.Get().GetResearcherCount() < DesiredResearcherCount) {
        Vector3 pos;
        bool success;
        Vector3 PosToUse = TileMap.Get().FindTeleport(AIWorld.Get().m_Mids, AIWorld.Get().m_BubbleInner, out success, false, out pos);
        if (success) {
          RespawnVIP(9, PosToUse, VIPType.Doctor);
        }
      }
    }
  }

  internal void FlagResearcherForRemoval(VIP vip) {
    // Only the active researcher can be flagged. It is removed at a later check once it is beyond
    // the outer bubble.
    if(m_ActiveResearcher == vip) {
      m_ResearcherToBeRemoved = true;
    }
  }
}
