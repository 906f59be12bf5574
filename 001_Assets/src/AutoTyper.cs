/*
 * Reveals text in a UI Text a few characters at a time at a fixed rate, playing a sound each time
 * the visible text changes. Setting Text clears the field and starts over, while Append extends
 * the target and carries on from what is already shown. A coroutine types the tag-stripped text
 * and, once that length is reached, swaps in the full text with its rich-text tags. m_StartTime
 * holds -1 whenever no coroutine is typing.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class AutoTyper : MonoBehaviour
{
	[Tooltip("Sound to play for each charcter if none specified will default to m_AutoTyper (except if Silent is true)")]
	public SECTR_AudioCue m_TypeSound;

	[Tooltip("Text field to operate on, if none specified then Text component on current game object will be used")]
	public Text m_Text;

	[Tooltip("Will start auto typing whatever was originally in the text field")]
	public bool m_AutoType;

	[Tooltip("Don't play any sound.")]
	public bool m_Silent;

	protected string m_AutoTypeText;

	[Tooltip("Speed at which typer will type.")]
	public float m_CharactersPerSecond = 100f;

	[Tooltip("Use unscaled time.")]
	public bool m_UnscaledTime = true;

	protected float m_StartTime = -1f;

	protected string m_OutputtedTextAtStartTime;

	protected string m_FinalText;

	/// <summary>
	/// The non-greedy match removes each tag such as &lt;b&gt; or &lt;/color&gt; on its own, so
	/// typing never shows partial markup.
	/// </summary>
	protected static readonly Regex RegEx = new Regex("<.*?>", RegexOptions.IgnoreCase);

	public string Text
	{
		set
		{
			StopTyping();
			TextControl.text = string.Empty;
			m_AutoTypeText = (m_FinalText = value);
			StartTyping();
		}
	}

	public Text TextControl
	{
		get
		{
			if (m_Text == null)
			{
				m_Text = GetComponent<Text>();
				if (m_Text == null)
				{
					Debug.LogError("Could not locate text field for AutoTyper");
				}
			}
			return m_Text;
		}
	}

	public string FinalText
	{
		get
		{
			return m_FinalText;
		}
	}

	public string OutputtedText
	{
		get
		{
			return TextControl.text;
		}
	}

	private void StopTyping()
	{
		if (m_StartTime >= 0f)
		{
			StopAllCoroutines();
			m_StartTime = -1f;
		}
	}

	private void StartTyping()
	{
		// Coroutines can't start on an inactive object, so typing is skipped then; OnEnable starts
		// it again when m_AutoType is set.
		if (base.gameObject.activeInHierarchy && base.enabled)
		{
			StartCoroutine(TypeText());
		}
	}

	public bool IsTyping()
	{
		return m_StartTime != -1f;
	}

	public void Append(string text)
	{
		StopTyping();
		m_FinalText += text;
		StartTyping();
	}

	private void Awake()
	{
		m_AutoTypeText = TextControl.text;
		if (m_TypeSound == null)
		{
			m_TypeSound = Manager.GetAudioManager().m_AutoTyper;
		}
	}

	private void OnEnable()
	{
		if (m_AutoType)
		{
			Text = m_AutoTypeText;
		}
	}

	private void SetText(string text)
	{
		// Sound only plays when the shown text actually changes, so frames that add no character
		// stay silent.
		if (!(TextControl.text == text))
		{
			if (!m_Silent)
			{
				Manager.GetAudioManager().Play(m_TypeSound);
			}
			TextControl.text = text;
		}
	}

	private float CurrentTime
	{
		get
		{
			return (!m_UnscaledTime) ? Time.time : Time.unscaledTime;
		}
	}

	private IEnumerator TypeText()
	{
		if (TextControl != null)
		{
			string decoratedText = FinalText;
			string undecoratedText = RegEx.Replace(decoratedText, string.Empty);
			m_OutputtedTextAtStartTime = OutputtedText;
			m_StartTime = CurrentTime;
			while (OutputtedText.Length < undecoratedText.Length)
			{
				float timeSinceStart = CurrentTime - m_StartTime;
				// Example: at 100 characters per second, 0.05 s after start gives 5 characters
				// beyond the text shown when typing began.
				int totalCharsExpected = (int)(timeSinceStart * m_CharactersPerSecond);
				int maxCharsToType = undecoratedText.Length - m_OutputtedTextAtStartTime.Length;
				// Once the expected count passes what remains, the whole stripped text is shown,
				// which ends the loop.
				if (totalCharsExpected > maxCharsToType)
				{
					SetText(undecoratedText);
				}
				else if (totalCharsExpected > 0)
				{
					// New characters follow the text already visible at the start, so Append
					// resumes instead of retyping from the beginning.
					SetText(m_OutputtedTextAtStartTime + undecoratedText.Substring(m_OutputtedTextAtStartTime.Length, totalCharsExpected));
				}
				yield return null;
			}
			m_StartTime = -1f;
			// Tags come back only at the end, so styled text looks plain while it is typing.
			SetText(decoratedText);
		}
	}
}
