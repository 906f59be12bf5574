using UnityEngine;
using System.Collections;

/// <summary>
/// The intro sequence prefab. It brings its own subtitle popup, and deactivates itself once its
/// length has run, which is what the UI manager waits for before destroying it.
/// </summary>
public class Intro : MonoBehaviour
{
	[Tooltip("Length of the intro in unscaled seconds")]
	public float m_Length;

	[Tooltip("Popup that shows the intro's subtitles (if \"none\" the first popup below the intro is used)")]
	public Popup m_SubtitlePopup;

	public Popup SubtitlePopup
	{
		get
		{
			if (m_SubtitlePopup == null)
			{
				m_SubtitlePopup = GetComponentInChildren<Popup>(true);
			}
			return m_SubtitlePopup;
		}
	}

	private void OnEnable()
	{
		StartCoroutine(IntroRoutine());
	}

	private IEnumerator IntroRoutine()
	{
		yield return this.WaitForSeconds(m_Length, true);
		gameObject.SetActive(false);
	}
}
