/*
 * Plays a click sound when a Button on the same object is clicked or a Toggle changes value. When
 * no cue is set, it falls back to the audio manager's menu click cue.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UnityEngine.UI.Selectable))]
public class ButtonClickSound : MonoBehaviour
{
	[Tooltip("Specify audio cue to play, if none specified default will be MenuButtonClick")]
	public SECTR_AudioCue m_SectrAudioCue;

	private void Awake()
	{
		if (m_SectrAudioCue == null)
		{
			m_SectrAudioCue = Manager.GetAudioManager().m_MenuButtonClick;
		}
		Button component = GetComponent<Button>();
		if (component != null)
		{
			// Listeners are added once in Awake; an object with both a Button and a Toggle gets
			// both.
			component.onClick.AddListener(OnClick);
		}
		Toggle component2 = GetComponent<Toggle>();
		if (component2 != null)
		{
			// Fires on every value change, so switching on and switching off both play the cue.
			component2.onValueChanged.AddListener(OnToggle);
		}
	}

	public void OnClick()
	{
		Manager.GetAudioManager().Play(m_SectrAudioCue);
	}

	public void OnToggle(bool on)
	{
		Manager.GetAudioManager().Play(m_SectrAudioCue);
	}

	private void Destroy()
	{
		GetComponent<Button>().onClick.RemoveListener(OnClick);
	}

	private void Update()
	{
	}
}
