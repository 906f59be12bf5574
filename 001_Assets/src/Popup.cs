/*
 * Shows a text popup that hides itself after a delay, using a UiFader added in Awake, or on a
 * click when m_AnyClickToHide is set. Show sets the fader's PreFadeTime to showTime and starts
 * FadeAndDisable only when that time is positive. A showTime of 0 leaves the popup up until Hide
 * is called or a click hides it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Popup : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
{
	[Tooltip("Clicking anywhere in the dialog will dismiss it dialog")]
	public bool m_AnyClickToHide;

	[Tooltip("Default time before dialog will autohide 0  = no autohide")]
	public float m_AutoHideTime;

	public Text m_TextField;

	private UiFader m_UiFader;

	private void Awake()
	{
		m_UiFader = base.gameObject.AddComponent<UiFader>();
		// Unscaled time keeps the timer running while Time.timeScale is 0.
		m_UiFader.UseUnscaledTime = true;
		m_UiFader.FadeTime = 0f;
		m_UiFader.PreFadeTime = m_AutoHideTime;
	}

	public void Hide()
	{
		base.gameObject.SetActive(false);
	}

	public void Show(string text, float showTime, bool bringToTop = true)
	{
		base.gameObject.SetActive(true);
		if (m_UiFader != null)
		{
			m_UiFader.PreFadeTime = showTime;
			m_UiFader.Reset();
			if (m_UiFader.PreFadeTime > 0f)
			{
				m_UiFader.FadeAndDisable();
			}
		}
		m_TextField.text = TextManager.GenericFiltering(text);
		if (bringToTop)
		{
			// The last child of a UI parent is drawn last, so the popup appears above its
			// siblings.
			base.transform.SetAsLastSibling();
		}
	}

	public void Show(string subtitleText, float autoHideTime, Color textColor, bool bringToTop = true)
	{
		// The color stays on the text field, so later Show calls without a color keep it.
		m_TextField.color = textColor;
		Show(subtitleText, autoHideTime, bringToTop);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (m_AnyClickToHide)
		{
			Hide();
		}
	}
}
