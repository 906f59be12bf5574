/*
 * Checks whether m_Target is active, using activeSelf or activeInHierarchy as m_ActiveType says,
 * then switches on m_TrueObj and switches off m_FalseObj, or the reverse; it does nothing if no
 * target is set.
 */
using System;
using UnityEngine;

[Serializable]
public class QIfEnabled : QBase
{
  [Header("The object to check if it is active")]
  public GameObject m_Target;
  public QIfEnabled.ActiveType m_ActiveType;
  [HideInInspector]
  public GameObject m_TrueObj;
  [HideInInspector]
  public GameObject m_FalseObj;

  protected override void PerformAction()
  {
    if (!(this.m_Target != null))
      return;
    // A target that is active itself but has an inactive parent counts as true in active mode and
    // false in activeInHierarchy mode.
    bool flag = this.m_ActiveType == QIfEnabled.ActiveType.active && this.m_Target.activeSelf || this.m_ActiveType == QIfEnabled.ActiveType.activeInHierarchy && this.m_Target.activeInHierarchy;
    this.m_TrueObj.SetActive(flag);
    this.m_FalseObj.SetActive(!flag);
  }

  public enum ActiveType
  {
    active,
    activeInHierarchy,
  }
}
