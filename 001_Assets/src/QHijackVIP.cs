/*
 * Makes the AI entity that owns this element be hijacked by whichever agent is currently talking
 * to it. Awake resolves the owner's IQ_GetAIEntity, starting at m_AIEntityOwner or else at the
 * parent, and PerformAction uses it when it runs.
 */
using System;
using UnityEngine;

[Serializable]
public class QHijackVIP : QBase
{
  [Header("Will search up if not set")]
  public Transform m_AIEntityOwner;
  private IQ_GetAIEntity m_AIEntityOwnerInterface;

  private void Awake()
  {
    Transform transform = this.transform.parent;
    if (this.m_AIEntityOwner != null)
      transform = this.m_AIEntityOwner;
    // A node holding a QuestElement ends the search before its own interface is checked.
    while (this.m_AIEntityOwnerInterface == null && transform != null)
    {
      if (transform.GetComponent<QuestElement>() != null)
      {
        transform = null;
      }
      else
      {
        this.m_AIEntityOwnerInterface = transform.gameObject.GetInterface<IQ_GetAIEntity>();
        transform = transform.parent;
      }
    }
    if (this.m_AIEntityOwnerInterface != null)
      return;
    Debug.LogError("QHijackVIP has no reference to an entity to release.: " + this.name, this.transform);
  }

  protected override void PerformAction()
  {
    base.PerformAction();
    AIEntity aiEntity = this.m_AIEntityOwnerInterface.GetAIEntity();
    aiEntity.Hijack(this.GetHijacker(aiEntity), true);
  }

  /// <summary>
  /// Returns the first agent whose state stack holds a StateTalk aimed at hijackee, or null if no
  /// agent does.
  /// </summary>
  private AIEntity GetHijacker(AIEntity hijackee)
  {
    foreach (AgentAI agentAi in AgentAI.GetAgents())
    {
      StateTalk fromThisState = agentAi.m_Stack.Find<StateTalk>(false);
      if (fromThisState != null && fromThisState.TalkTargetAi == hijackee)
        return agentAi;
    }
    return null;
  }
}
