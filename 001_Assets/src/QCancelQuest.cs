/*
 * Finds the nearest QuestElement above this object, caching it in the field, and calls Completed
 * on it; if none is found, it logs an error and returns without acting.
 */
using System;
using UnityEngine;

[Serializable]
public class QCancelQuest : QBase {

  public bool m_RemoveQuest = false;

  [Header("Will search up to find first quest if not defined.")]
  public QuestElement m_QuestElement;

  protected override void PerformAction() {
    base.PerformAction();

    if (m_QuestElement == null)
    {
      for (Transform t = transform.parent; t != null && m_QuestElement == null; t = t.parent)
      {
        m_QuestElement = t.GetComponent<QuestElement>();
      }
    }

    if (m_QuestElement == null)
    {
      Debug.LogError("No quest element fround for : " + name, transform);
      return;
    }

    m_QuestElement.Completed();
  }
}
