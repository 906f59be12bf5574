/*
 * Waits m_DelayBeforeStart seconds, plays m_SectrAudioCue if one is set and waits until that
 * instance is no longer active, then switches on every direct child.
 */
using System.Collections;
using UnityEngine;

public class QPlayAudio : QBase
{
  public SECTR_AudioCue m_SectrAudioCue;
  public float m_DelayBeforeStart;

  protected override bool ShouldIPerformActionBasedOnNetworkState()
  {
    return true;
  }

  protected override void PerformAction()
  {
    base.PerformAction();
    this.StartCoroutine(this.PlayAudio());
  }

  public IEnumerator PlayAudio()
  {
    yield return new WaitForSeconds(this.m_DelayBeforeStart);
    if (this.m_SectrAudioCue != null)
    {
      // The cue is played at the world origin, since new Vector3() is (0, 0, 0).
      SECTR_AudioCueInstance instance = SECTR_AudioSystem.Play(this.m_SectrAudioCue, new Vector3(), false);
      while (instance.Active)
        yield return null;
    }
    foreach (Component component in this.transform)
      component.gameObject.SetActive(true);
  }
}
