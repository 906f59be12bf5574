/*
 * Runs its child objects as a sequence. On enable it hides all children and then waits on
 * SetActiveAndWaitForChildren. When that finishes, it can destroy itself. On the first pass of a
 * save-game reset, it destroys itself, restarts the sequence if active, or re-hides the children.
 */
using UnityEngine;
using System.Collections;

public class SequencedGameObject : MonoBehaviour {
  [Tooltip("Object destroys itself once sequence is complete or in repsonse to game reset.")]
  public bool m_SelfDestroy = false;

  private void Awake()
  {
    // The reset handler is subscribed in Awake and removed in OnDestroy, so it is registered for
    // the object's whole lifetime, including while disabled.
    SaveGame.OnReset += OnReset;
  }

  void OnDestroy()
  {
    SaveGame.OnReset -= OnReset;
  }

  private void OnEnable()
  {
    DoExecuteChildSequences();
  }

  private void DoExecuteChildSequences()
  {
    // Stopping the running coroutine first means a restart from a reset does not leave two
    // sequences driving the same children.
    StopAllCoroutines();
    StartCoroutine(ExecuteChildSequences());
  }

  IEnumerator ExecuteChildSequences()
  {
    DisableChildren();

    Debug.Log("Starting sequenced game object");

    yield return this.SetActiveAndWaitForChildren(gameObject);

    Debug.Log("Sequenced game object complete");

    if (m_SelfDestroy)
    {
      Manager.Destroy(gameObject);
    }
  }

  public void OnReset(int pass, bool lastPass)
  {
    // Only pass 0 acts, so a reset with several passes restarts or destroys the object once.
    if (pass == 0)
    {
      if (m_SelfDestroy)
      {
        Manager.Destroy(gameObject);
      }
      else if (gameObject.activeInHierarchy)
      {
        DoExecuteChildSequences();
      }
      else
      {
        DisableChildren();
      }
    }
  }

  private void DisableChildren()
  {
    gameObject.SetActiveChildren(false);
  }
}
