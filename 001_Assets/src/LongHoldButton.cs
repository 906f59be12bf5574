/*
 * Tells a short press from a long hold. Pressing records the time, and releasing before the hold
 * time fires m_OnClick. Holding past m_HoldTime fires m_OnLongClick from Update.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LongHoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Button.ButtonClickedEvent m_OnClick;

    public Button.ButtonClickedEvent m_OnLongClick;

	[Tooltip("How long button needs to be held before generating long hold press")]
    public float m_HoldTime = 1f;
	
	/// <summary>
	/// A value of -1 means no press is being timed. Reset restores it after either event fires, so
	/// one press never fires both.
	/// </summary>
	protected float m_StartTime = -1f;
	
	private void Start()
	{
		
	}

	protected bool Timing()
	{
		return m_StartTime > 0;
	}

	protected void Reset()
	{
		m_StartTime = -1;
	}

	private void Update()
	{
		if (Timing())
		{
			// For example, with m_HoldTime 1 and a press at time 5, the long click fires on the
			// first frame after time 6, and the later release does nothing.
			if (Time.time - m_StartTime > m_HoldTime)
			{
				m_OnLongClick.Invoke();
				Reset();
			}
		}
	}

	public void OnPointerDown(PointerEventData eventData)			
    {
		m_StartTime = Time.time;
    }

    public void OnPointerUp(PointerEventData eventData)			
    {
		if (Timing())
		{
			m_OnClick.Invoke();
			Reset();
		}
    }

	/// <summary>
	/// Fires the long click at once while a press is being timed; with no press it does nothing.
	/// </summary>
	public void SkipWait()
	{
		if (Timing())
		{
			m_OnLongClick.Invoke();
			Reset();
		}
	}
}
