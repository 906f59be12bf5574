using UnityEngine;

/// <summary>
/// Opens a door for a specified duration when an interaction has taken place.
/// </summary>
public class BI_OpenDoor : MonoBehaviour, BasicInteractable.IBasicInteractableExtension {
	public Door m_Door;						// The Door component to control
	public bool m_OpenOnEnd;				// Open this door for a period when the interaction ends
	/// <summary>
	/// Start, end and cancel can each be enabled independently, so one interaction may open the
	/// door more than once.
	/// </summary>
	public bool m_OpenOnStart = true;		// Open this door for a period when the interaction starts (this is default behaviour)
	public bool m_OpenOnCancel;				// Open this door for a period after interaction is cancelled

    [Tooltip("How long the door will stay open.")]
	public float m_StayOpenFor = 3.0f;		// How long to open the door for

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}
	
	public void InteractionStart(AIEntity aie)
	{
		if (m_OpenOnStart)
		{
			OpenDoor();			
		}
	}
	
	public void InteractionLogic(AIEntity aie)
	{
	}
	
	public void InteractionEnd(AIEntity aie)
	{
		if (m_OpenOnEnd)
		{
			OpenDoor();			
		}
	}

	public void InteractionCancel(AIEntity aie)
	{
		if (m_OpenOnCancel)
		{
			OpenDoor();			
		}
	}

	void OpenDoor()
	{
		m_Door.Open(false, null);
		m_Door.CloseDoorAfter(m_StayOpenFor);
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	public void ApplyNonInteractive() {
	}
}
