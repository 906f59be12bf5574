/*
 * Keeps an off-screen pointer for the entity this sits on, which must also have UID and AIEntity
 * components. UpdateTracker asks PointerShouldBeActive whether to show the pointer and in what
 * color, reads the OffScreenPointer property so the pointer gets made on first need, then changes
 * the pointer's active state and color only where they differ. OnEnable runs one update. OnDisable
 * destroys the pointer and clears the field, so the next update builds a new one.
 */
using UnityEngine;

public class OffScreenEntityTrackerUi : MonoBehaviour
{
	protected UID m_Uid;
	protected AIEntity m_AiEntity;
	protected OffScreenPointer m_OffScreenPointer;

	public OffScreenPointer OffScreenPointer
	{
		get
		{
			// The pointer is made lazily; if no UI manager exists this yields null, and the next
			// read tries again.
			return (!(m_OffScreenPointer != null)) ? (m_OffScreenPointer = CreateOffScreenPointer()) : m_OffScreenPointer;
		}
	}

	public UID Uid
	{
		get
		{
			return m_Uid;
		}
	}

	public AIEntity AiEntity
	{
		get
		{
			return m_AiEntity;
		}
	}

	private void Awake()
	{
		m_Uid = GetComponent<UID>();
		m_AiEntity = GetComponent<AIEntity>();
		if (m_Uid == null || m_AiEntity == null)
		{
			Debug.LogError("OffScreenEntityTracker requires both a UID & AIEntity component");
		}
	}

	private void OnEnable()
	{
		UpdateTracker();
	}

	private void OnDisable()
	{
		if (m_OffScreenPointer != null)
		{
			DestroyPointer(m_OffScreenPointer);
		}
		m_OffScreenPointer = null;
	}

	public void UpdateTracker()
	{
		Color color;
		bool flag = PointerShouldBeActive(out color);
		// Returning here means an entity that needs no pointer never causes one to be made.
		if (!flag && m_OffScreenPointer == null)
		{
			return;
		}
		// Reading the property creates the pointer if needed; it stays null when there is no UI
		// manager.
		if (OffScreenPointer != null)
		{
			if (m_OffScreenPointer.gameObject.activeSelf && !flag)
			{
				m_OffScreenPointer.gameObject.SetActive(false);
			}
			else if (flag)
			{
				if (!m_OffScreenPointer.gameObject.activeSelf)
				{
					m_OffScreenPointer.gameObject.SetActive(true);
				}
				if (m_OffScreenPointer.PointerColor != color)
				{
					m_OffScreenPointer.PointerColor = color;
				}
			}
		}
	}

	private bool PointerShouldBeActive(out Color color)
	{
		color = Color.clear;
		// A dead entity never shows a pointer, whatever its other flags say.
		if (Uid.m_Dead)
		{
			return false;
		}
		if (Uid.m_IsControllable)
		{
			color = SrColors.AllyOffScreenEntityTrackerColor;
			return true;
		}
		// A non-controllable entity shows the pointer only while visible and while its
		// m_GroupLooksLike group counts as allied with GroupID.Resistance. Both cases use the same
		// ally color.
		if (AiEntity.m_IsVisible && FactionManager.Get().IsAlly(Uid.m_GroupLooksLike, GroupID.Resistance, null))
		{
			color = SrColors.AllyOffScreenEntityTrackerColor;
			return true;
		}
		return false;
	}

	private OffScreenPointer CreateOffScreenPointer()
	{
		if (Manager.GetUIManager() == null)
		{
			return null;
		}
		OffScreenPointer offScreenPointer = Manager.GetUIManager().MapPingPointersUi.GetOffScreenPointer();
		offScreenPointer.Target = base.transform;
		// The pointer starts inactive, and UpdateTracker switches it on when needed.
		offScreenPointer.gameObject.SetActive(false);
		return offScreenPointer;
	}

	private static void DestroyPointer(OffScreenPointer removedPointer)
	{
		Manager.Destroy(removedPointer.gameObject);
	}
}
