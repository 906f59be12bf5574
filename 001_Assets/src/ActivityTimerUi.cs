using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.ui.Tracker;

/// <summary>
/// Circular progress timer with the icon of the first tracker query that reports a sprite.
/// </summary>
public class ActivityTimerUi : MonoBehaviour 
{
    [Tooltip("Displays the circular timer")]
	public Image m_TimerImage;

	[Tooltip("Displays the current activity icon")]
	public Image m_ActivityIconImage;										// active icon to indicate what is going on

	protected ITrackerActivityTimerQuery[] m_TrackerActivityTimerQuery;		// component implementing said interface
	private Transform m_Target;
	private Color m_OriginalColor;

    /**
     * Target
     */
	public Transform Target
	{
		get { return m_Target; }
		set
		{
			m_Target = value;
			OnTargetChanged();
		}
	}

	void Awake()
	{
		// Colour is saved so the icon can be restored after being cleared.
		m_OriginalColor = m_ActivityIconImage.color;
	}
	/**
	 * new target has been set
	 */
	private void OnTargetChanged()
	{
		// Target must be non-null; its queries are cached until the target changes.
		m_TrackerActivityTimerQuery = Target.gameObject.GetInterfaces<ITrackerActivityTimerQuery>();
		UpdateTimerIcon();
	}
	/**
	 * we need to find the active icon
	 */
	private void UpdateTimerIcon()
	{
		ITrackerActivityTimerQuery query = null;
		if(m_TrackerActivityTimerQuery != null)
		{
			foreach (ITrackerActivityTimerQuery q in m_TrackerActivityTimerQuery)
			{
				if (q.GetActivityTimerIconSprite () == null)
					continue;
				query = q;
				break;
			}
			m_ActivityIconImage.sprite = query != null ? query.GetActivityTimerIconSprite() : null;		// do we have an icon
			// Fill follows the query's progress, or 0 with no active query.
			m_TimerImage.fillAmount = query != null ? query.GetActivityProgress() : 0f;
		}

		// Without a sprite the icon is made transparent.
		m_ActivityIconImage.color = m_ActivityIconImage.sprite != null ? m_OriginalColor : Color.clear;	// only show if found
	}
	/**
	 * refresh UI of timer
	 */
	public bool UpdateUi()
	{
		UpdateTimerIcon();
		// Reports whether this object is still active.
		return gameObject.activeSelf;
	}
}
