/*
 * Requests enemy squads to a location and broadcasts a shoot-on-sight trespass message there,
 * limited to that location's tile group.
 */
using System;
using UnityEngine;

[Serializable]
public class QCallReinforcements : QBase {

  [Header("Does NOT check through parents")]
  public QSelectLocation m_QSelectLocation;

  public Transform m_AIEntityOwner;
  private IQ_GetAIEntity m_AIEntityOwnerInterface;

  public float m_Threat = 400.0f;

  /// <summary>
  /// The AI owner interface is resolved only here, from the assigned transform; parents are not
  /// searched.
  /// </summary>
  void Awake() {
    if(m_AIEntityOwner != null)
    {
      m_AIEntityOwnerInterface = m_AIEntityOwner.gameObject.GetInterface<IQ_GetAIEntity>();
    }
  }

  protected override void PerformAction() {
    base.PerformAction();

    Vector3 location = Vector3.zero;

    Transform t = null;

    if (m_AIEntityOwnerInterface != null)
    {
      t = m_AIEntityOwnerInterface.GetAIEntity().transform;
      location = t.position;
    }

    // A selected location overrides both the target transform and position taken from the AI
    // owner; with neither set, the position stays at zero and the transform null.
    if(m_QSelectLocation != null)
    {
      t = m_QSelectLocation.GetLocation().transform;
      location = m_QSelectLocation.GetLocation().GetReinforcementsLocation();
    }

    GroupID group = TileMap.Get().GetGroup(location);
    SquadManager.Get().RequestSquadsToLocation(location, 0.9f, 40.0f, CalcThreat(), group, true);
    // The group mask has only the location's group bit set, e.g. group 2 gives 1 << 2 = 4.
    AIWorld.Get().AddMessage(Message.CreateMessage(EventMessageType.TRESSPASS_SHOOT_ON_SIGHT, t, location, AIWorld.ms_StandardEnemyHearingRange, 0.6f, 1 << (int)group));
  }

  private float CalcThreat() {
    return m_Threat;
  }
}
