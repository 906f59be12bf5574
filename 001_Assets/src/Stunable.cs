/*
 * Tracks a stun countdown for the tracker UI and for listeners. Stunned adds time and registers
 * Logic with CallbackManager; Logic counts down each logic tick and calls Reset at zero, which
 * unregisters and notifies. A save-game reset also clears the stun on its first pass.
 */
using Assets.Scripts.ui.Tracker;
using UnityEngine;

public class Stunable : MonoBehaviour, IStunable, ICallback, ITrackerActivityTimerQuery, ITrackerQuery
{
	public delegate void OnStunnedChangeDelegate(Stunable s);

	private float m_StunnedTimer;

	private float m_StunnedTime;

	public bool IsStunned
	{
		get
		{
			// Both values must be positive; Reset zeroes both.
			return m_StunnedTimer > 0f && m_StunnedTime > 0f;
		}
	}

	public float StunnedTimer
	{
		get
		{
			// Fraction of the stun still remaining. Example: a 4 s stun with 1 s left gives 0.25.
			return Mathf.Clamp01(m_StunnedTimer / m_StunnedTime);
		}
	}

	public event OnStunnedChangeDelegate OnStunnedChange;

	public event System.EventHandler TrackerDirty;

	private void Awake()
	{
		// Unsubscribed in OnDestroy.
		SaveGame.OnReset += OnReset;
	}

	private void OnReset(int pass, bool lastPass)
	{
		if (pass == 0)
		{
			Reset();
		}
	}

	private void OnDestroy()
	{
		SaveGame.OnReset -= OnReset;
	}

	private void Reset()
	{
		m_StunnedTimer = 0f;
		m_StunnedTime = 0f;
		// Stops Logic ticks until the next Stunned call registers again.
		CallbackManager.RemoveLogicCallback(this);
		DoEvents();
	}

	public void Callback()
	{
	}

	public void Logic()
	{
		m_StunnedTimer -= Time.deltaTime;
		if (m_StunnedTimer <= 0f)
		{
			Reset();
		}
	}

	private void DoEvents()
	{
		if (this.TrackerDirty != null)
		{
			this.TrackerDirty(this, null);
		}
		if (this.OnStunnedChange != null)
		{
			this.OnStunnedChange(this);
		}
	}

	public bool IsDestroyed()
	{
		// Unity's overloaded equality makes this true once the component has been destroyed.
		if (this == null)
		{
			return true;
		}
		return false;
	}

	public void Stunned(float stunnAmount)
	{
		// Stuns stack: stunning for 4 s, then for 2 s with 3 s left, gives a total of 6 and a
		// remaining 5.
		m_StunnedTime += stunnAmount;
		m_StunnedTimer += stunnAmount;
		CallbackManager.AddLogicCallback(this);
		DoEvents();
	}

	public Sprite GetActivityTimerIconSprite()
	{
		return (!IsStunned) ? null : Manager.GetUIManager().GetTimerTrackerSprite(TimerIcons.Stunned);
	}

	public float GetActivityProgress()
	{
		// Reports full progress when not stunned.
		return (!IsStunned) ? 1f : StunnedTimer;
	}

	public bool ShouldTrackerBeVisible()
	{
		return IsStunned;
	}

	public bool ShowAndFadeTrackerOnMouseOver()
	{
		return true;
	}

	public bool ShowAndFadeTrackerOnStatusChange()
	{
		return true;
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
