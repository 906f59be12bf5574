/*
 * Plays optional audio cues when the pointer clicks on, enters or leaves this UI object, as routed
 * by the Unity EventSystem through the three handler interfaces. A cue left unset makes that event
 * silent.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EventAudioPlayer : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
{
	[Tooltip("Played when game object receives pointer click event")]
	public SECTR_AudioCue m_OnPointerClickSound;

	[Tooltip("Played when game object receives pointer enter event")]
	public SECTR_AudioCue m_OnPointerEnterSound;

	[Tooltip("Played when game object receives pointer exit event")]
	public SECTR_AudioCue m_OnPointerExitSound;

	public void OnPointerClick(PointerEventData eventData)
	{
		if (m_OnPointerClickSound != null)
		{
			// default(Vector3) is the zero vector; the same call shape is used for all three
			// events.
			SECTR_AudioSystem.Play(m_OnPointerClickSound, default(Vector3), false);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (m_OnPointerEnterSound != null)
		{
			SECTR_AudioSystem.Play(m_OnPointerEnterSound, default(Vector3), false);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (m_OnPointerExitSound != null)
		{
			SECTR_AudioSystem.Play(m_OnPointerExitSound, default(Vector3), false);
		}
	}
}
