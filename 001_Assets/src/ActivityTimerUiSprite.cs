using UnityEngine;
using Assets.Scripts.ui.Tracker;

/**
 * Buffered UI sprite for circular fill with icon
 */
public class ActivityTimerUiSprite : MonoBehaviour 
{
	[Tooltip("Displays the circular timer")]
	public Transform m_TimerImage;

	[Tooltip("Displays the current activity icon")]
	public SpriteRenderer m_ActivityIconImage;								// active icon to indicate what is going on
	public Renderer m_TimerImageRenderer;			                        // renderer to query when setting float property block

	protected int m_PropertyId; 							                // property query id
	protected ITrackerActivityTimerQuery[] m_TrackerActivityTimerQuery;		// component implementing said interface

	void OnEnable()
	{
		UpdateTimerIcon();
	}
	/**
	 * Activity image color
	 */
	Color ActivityImageColor
	{
		set
		{
			// Saves the colour before the first overwrite, so the original survives later clears.
			SaveOriginalColor();
			m_ActivityIconImage.color = value;
		}
	}
	/**
	 * no timer sprite
	 */
	public Color OriginalColor
	{
		get
		{
			SaveOriginalColor();
			return m_OriginalColor;
		}
	}
	/**
	 * Save original color
	 */
	void SaveOriginalColor()
	{
		if (m_OriginalColorSet == false)
		{
			m_OriginalColor = m_ActivityIconImage.color;
			m_OriginalColorSet = true;
		}
	}

	private PropertyBlockManager m_PropertyBlockManager;
	public PropertyBlockManager PropertyBlockManager
	{
		get
		{
			// The property id is resolved with the manager, so SetFloat must go through this
			// property.
			if (!m_PropertyBlockManager)
			{
				m_PropertyBlockManager = PropertyBlockManager.GetPropertyBlockManager(m_TimerImageRenderer);
				m_PropertyId = Shader.PropertyToID("_Cutoff");
			}
			return m_PropertyBlockManager;
		}
	}

	private Transform m_Target;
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
/**
 * new target has been set
 */
	private void OnTargetChanged()
	{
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
			for (int i = 0; i < m_TrackerActivityTimerQuery.Length; i++)
			{
				ITrackerActivityTimerQuery q = m_TrackerActivityTimerQuery[i];
				if (q.GetActivityTimerIconSprite () == null)
					continue;
				query = q;
				break;
			}
			m_ActivityIconImage.sprite = query != null ? query.GetActivityTimerIconSprite() : null;		// do we have an icon

			if (query == null)
			{
				// No active query leaves the cutoff at 1.
				if (m_BlockValue != 1f)
				{
					m_BlockValue = 1f;
					PropertyBlockManager.SetFloat(m_PropertyId, m_BlockValue);
				}
			}
			else
			{
				// Cutoff is the inverse of progress, e.g. 0.25 done gives 0.75; finished or over
				// is pushed back to 1.
				float filled = 1f - query.GetActivityProgress();
				filled = filled <= 0 ? 1f : filled;
				// Writes happen only on change to avoid redundant property block updates.
				if (filled != m_BlockValue)
				{
					m_BlockValue = filled;
					PropertyBlockManager.SetFloat(m_PropertyId, m_BlockValue);
				}
			}
		}

		ActivityImageColor = m_ActivityIconImage.sprite != null ? OriginalColor : Color.clear;	// only show if found
		// Deactivates itself without a sprite, so the next OnEnable refresh needs an outside
		// reactivation.
		gameObject.SetActive(m_ActivityIconImage.sprite != null);												// turn off tracker image if no sprite
	}
	/**
 * refresh UI of timer
 */
	public void UpdateUi()
	{
		UpdateTimerIcon();
	}

	private bool m_OriginalColorSet;
	private Color m_OriginalColor;

	/// <summary>
	/// Starts at -1 so the first real value is always written.
	/// </summary>
	private float m_BlockValue = -1f;
}
