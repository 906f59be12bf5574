/*
 * Shows a progress tracker for an interaction. While an entity interacts, the fraction from the
 * BasicInteractable on the same object is copied into m_Timer, and the tracker query methods read
 * that value back. Each change to m_Timer raises TrackerDirty so any subscriber knows the results
 * have changed. Ending or cancelling sets the timer to zero, which hides the tracker and returns
 * no icon.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(UIEntityInterface))]
public class BI_ShowInteractionTimer : MonoBehaviour, BasicInteractable.IBasicInteractableExtension, Assets.Scripts.ui.Tracker.ITrackerActivityTimerQuery, ITrackerQuery
{
	private BasicInteractable m_BasicInteractable;

	private float m_Timer;

	public TimerIcons m_Icon;

	public bool m_InvertTimer = true;

	public event EventHandler TrackerDirty;

	private void Start()
	{
		m_BasicInteractable = GetComponent<BasicInteractable>();
	}

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}

	public void InteractionStart(AIEntity aie)
	{
		SetDirty();
	}

	public void InteractionLogic(AIEntity aie)
	{
		// This is refreshed on every logic call, so the tracker follows the interaction's own
		// timer instead of keeping a separate count.
		m_Timer = m_BasicInteractable.GetTimerPercentage(aie);
		DEBUG_text.SetText(base.transform, "m_Timer: " + m_Timer);
		SetDirty();
	}

	public void InteractionEnd(AIEntity aie)
	{
		m_Timer = 0f;
		SetDirty();
	}

	public void InteractionCancel(AIEntity aie)
	{
		m_Timer = 0f;
		SetDirty();
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive()
	{
	}

	private void SetDirty()
	{
		if (this.TrackerDirty != null)
		{
			this.TrackerDirty(this, null);
		}
	}

	public Sprite GetActivityTimerIconSprite()
	{
		return (!(m_Timer > 0f)) ? null : Manager.GetUIManager().GetTimerTrackerSprite(m_Icon);
	}

	public float GetActivityProgress()
	{
		// With inversion on, a timer of 0.25 reports 0.75, so the bar counts down instead of up.
		return (!m_InvertTimer) ? m_Timer : (1f - m_Timer);
	}

	public bool ShouldTrackerBeVisible()
	{
		return m_Timer > 0f;
	}

	public bool ShowAndFadeTrackerOnMouseOver()
	{
		return false;
	}

	public bool ShowAndFadeTrackerOnStatusChange()
	{
		return false;
	}

	public bool ShowAndFadeTrackerOnAiEvent(AIEventNotification aiEvent)
	{
		return false;
	}

	public bool HideTracker()
	{
		return false;
	}
}
