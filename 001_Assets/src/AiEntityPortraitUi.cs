/*
 * Drives a portrait widget for one AI entity. Assigning AIEntity forwards it to the health
 * flasher, the live portrait and the tracker icon. Every frame, one of four indicator objects is
 * switched on, chosen by whether the entity is selected and whether it is locally controlled.
 * Awake hides all four first, and Start repeats the forwarding so the child widgets are updated
 * even when no entity was ever assigned.
 */
using UnityEngine;

public class AiEntityPortraitUi : MonoBehaviour
{
	public HealthFlasherUi m_HealthFlasherUi;

	[Tooltip("Displays a live render texture as portrait, requires a material with masking shader")]
	public LivePortraitUi m_LivePortraitUi;

	[Tooltip("Enabled when target is deselected")]
	public Transform m_DeselectedObject;

	[Tooltip("Shows the tracker icon")]
	public TrackerIconUi m_TrackerIcon;

	[Tooltip("Enabled when target is selected")]
	public Transform m_SelectedObject;

	public Transform m_NonLocalControlDeselectedObject;

	public Transform m_NonLocalControlSelectedObject;

	private AIEntity m_AiEntity;

	public AIEntity AIEntity
	{
		get
		{
			return m_AiEntity;
		}
		set
		{
			// Only a different value triggers the forward, so reassigning the same entity does no
			// work.
			if (m_AiEntity != value)
			{
				m_AiEntity = value;
				OnEntityChanged();
			}
		}
	}

	private bool LocallyControlled
	{
		get
		{
			// Unity's implicit bool conversion makes a missing or destroyed entity count as not
			// locally controlled.
			return AIEntity && AIEntity.IsLocallyControlled();
		}
	}

	private void Awake()
	{
		ResetSelectedIndicators();
	}

	private void ResetSelectedIndicators()
	{
		if (m_DeselectedObject != null)
		{
			m_DeselectedObject.gameObject.SetActive(false);
		}
		if (m_SelectedObject != null)
		{
			m_SelectedObject.gameObject.SetActive(false);
		}
		if (m_NonLocalControlDeselectedObject != null)
		{
			m_NonLocalControlDeselectedObject.gameObject.SetActive(false);
		}
		if (m_NonLocalControlSelectedObject != null)
		{
			m_NonLocalControlSelectedObject.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		UpdateSelectedState();
	}

	private void UpdateSelectedState()
	{
		bool flag = AIEntity != null && AIEntity.IsSelected();
		bool locallyControlled = LocallyControlled;
		// The four conditions are mutually exclusive. For example, selected and not locally
		// controlled turns on only m_NonLocalControlSelectedObject.
		Utils.CheckedSetActive(m_DeselectedObject, !flag && locallyControlled);
		Utils.CheckedSetActive(m_SelectedObject, flag && locallyControlled);
		Utils.CheckedSetActive(m_NonLocalControlDeselectedObject, !flag && !locallyControlled);
		Utils.CheckedSetActive(m_NonLocalControlSelectedObject, flag && !locallyControlled);
	}

	private void UpdateTrackerIcon()
	{
		if (m_TrackerIcon != null)
		{
			if (AIEntity == null)
			{
				// With no entity the icon is hidden rather than left pointing at the previous
				// target.
				m_TrackerIcon.gameObject.SetActive(false);
				return;
			}
			m_TrackerIcon.Target = AIEntity.transform;
			m_TrackerIcon.gameObject.SetActive(true);
		}
	}

	private void OnEntityChanged()
	{
		// These two references are used without a null check, so both must be assigned before an
		// entity is set or Start runs.
		m_HealthFlasherUi.Entity = AIEntity;
		m_LivePortraitUi.AIEntity = AIEntity;
		UpdateTrackerIcon();
	}

	private void Start()
	{
		OnEntityChanged();
	}
}
