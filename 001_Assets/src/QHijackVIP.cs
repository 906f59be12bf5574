using System;
using UnityEngine;

[Serializable]
public class QHijackVIP : QBase
{
  [Header("Will search up if not set")]
  public Transform m_AIEntityOwner;
  private IQ_GetAIEntity m_AIEntityOwnerInterface;

  /// <summary>
  /// Finds the entity to hijack, starting at the parent or at m_AIEntityOwner, and stops at the
  /// first QuestElement.
  /// </summary>
  private void Awake()
  {
    Transform transform = ((Component) this).transform.parent;
    if ((UnityEngine.Object) this.m_AIEntityOwner != (UnityEngine.Object) null)
      transform = this.m_AIEntityOwner;
    while (this.m_AIEntityOwnerInterface == null && (UnityEngine.Object) transform != (UnityEngine.Object) null)
    {
      if ((UnityEngine.Object) transform.GetComponent<QuestElement>() != (UnityEngine.Object) null)
      {
        transform = (Transform) null;
      }
      else
      {
        this.m_AIEntityOwnerInterface = transform.gameObject.GetInterface<IQ_GetAIEntity>();
        transform = transform.parent;
      }
    }
    if (this.m_AIEntityOwnerInterface != null)
      return;
    Debug.LogError((object) ("QHijackVIP has no reference to an entity to release.: " + ((UnityEngine.Object) this).name), (UnityEngine.Object) ((Component) this).transform);
  }

  /// <summary>
  /// Needs the owner found in Awake; without it this throws after the error was logged.
  /// </summary>
  protected override void PerformAction()
  {
    base.PerformAction();
    AIEntity aiEntity = this.m_AIEntityOwnerInterface.GetAIEntity();
    aiEntity.Hijack(this.GetHijacker(aiEntity), true);
  }

  /// <summary>
  /// The hijacker is the first agent whose stack holds a talk state aimed at the hijackee; if there
  /// is none, null is passed.
  /// </summary>
  private AIEntity GetHijacker(AIEntity hijackee)
  {
    foreach (AgentAI agentAi in AgentAI.GetAgents())
    {
      StateTalk fromThisState = agentAi.m_Stack.Find<StateTalk>(false);
      if (fromThisState != null && (UnityEngine.Object) fromThisState.TalkTargetAi == (UnityEngine.Object) hijackee)
        return (AIEntity) agentAi;
    }
    return (AIEntity) null;
  }
}
