/*
 * While the game is loading and this object is active, PerformAction switches on every direct
 * child one frame later; outside loading it only runs the base action.
 */
using System.Collections;
using UnityEngine;

public class QOnLoadSave : QBase
{
  protected override bool ReactivateOnLoad()
  {
    return this.gameObject.activeInHierarchy;
  }

  protected override void PerformAction()
  {
    base.PerformAction();
    if (!Manager.ptr.IsLoading() || !this.gameObject.activeInHierarchy)
      return;
    this.StartCoroutine(this.ActivateChildren());
  }

  public IEnumerator ActivateChildren()
  {
    // Waits one frame before switching on the children.
    yield return null;
    foreach (Component component in this.transform)
      component.gameObject.SetActive(true);
  }
}
