/*
 * Shows localized instructions when a controllable UID enters this collider, and can hide them on
 * exit. The flag that blocks repeat firing is cleared on the last pass of a save-game reset.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class InstructionTrigger : TutorialBase
{
  [Multiline]
  public string m_Instructions;

  protected bool m_Triggered;

  [Tooltip("Instructions will disappear when exiting trigger")]
  public bool m_HideOnExit= true;

  [Tooltip("Fire only once")]
  public bool m_OneShot = true;

  void Awake()
  {
    SaveGame.OnReset += OnReset;
  }

  void OnDestroy()
  {
    SaveGame.OnReset -= OnReset;
  }

  void OnReset( int _pass, bool _lastPass )
  {
    if( _lastPass )
    {
      // Only the last reset pass re-arms the trigger.
      m_Triggered = false;
    }
  }
    
  void OnTriggerEnter(Collider other)
  {
    // With m_OneShot off, every entry shows the instructions again.
    if (m_Triggered && m_OneShot )
      return;

    UID uid = other.GetComponent<UID>();
    if (uid != null && uid.m_IsControllable)
    {
      m_Triggered = true;
      TutorialDetail.Show( () => GetLoc(m_Instructions));
    }
  }

  void OnTriggerExit(Collider other)
  {
    // With m_HideOnExit off, the instructions stay until something else hides them.
    if ( !m_HideOnExit)
      return;

    UID uid = other.GetComponent<UID>();
    if (uid != null && uid.m_IsControllable)
    {
      TutorialDetail.Hide();
    }
  }
}
