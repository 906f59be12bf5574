using UnityEngine;

/// <summary>
/// Handles linking the camera to an AIEntity via an interactable object.
/// </summary>
public class BI_FocusCamera : MonoBehaviour, BasicInteractable.IBasicInteractableExtension {

	public TriggerTime m_TriggerTime;								// Select when the camera will be assigned

	float m_TriggerBuffer = 7.0f;									// How long to wait before reactivation of the camera linking
	float m_LastTriggerTime;										// Time since last triggered

	public enum TriggerTime
	{
		start,
		cancel,
		end
	}

	void Awake()
	{
		// Starting one buffer in the past lets the first trigger focus immediately; at Time.time
		// 0, 0 - (-7) = 7 fails the strict test, so a trigger at exactly 0 is still refused.
		m_LastTriggerTime = -m_TriggerBuffer;
	}

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}
	
	public void InteractionStart(AIEntity aie)
	{
		if (m_TriggerTime == TriggerTime.start)
		{
			DoFocus(aie);
		}
	}
	
	public void InteractionLogic(AIEntity aie)
	{
	}
	
	public void InteractionEnd(AIEntity aie)
	{
		if (m_TriggerTime == TriggerTime.end)
		{
			DoFocus(aie);
		}
	}

	public void InteractionCancel(AIEntity aie)
	{
		if (m_TriggerTime == TriggerTime.cancel)
		{
			DoFocus(aie);
		}
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive() {
	}

	void DoFocus(AIEntity aie)
	{
		if (Time.time - m_LastTriggerTime > m_TriggerBuffer)
		{
			m_LastTriggerTime = Time.time;
			
			sCamera sc = Manager.GetCamera();
			
			sc.Follow(aie.transform);								// Start following agent
		}	
	}
}
