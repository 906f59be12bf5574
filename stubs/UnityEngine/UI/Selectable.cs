// Part of the engine stand-in: UnityEngine.UI.Selectable, the base of the controls. interactable is
// honoured together with the CanvasGroups above, as the engine does; the colour transition is not drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		bool m_Interactable = true;
		ColorBlock m_Colors;
		Graphic m_TargetGraphic;
		Navigation m_Navigation;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		public ColorBlock colors
		{
			get { return m_Colors; }
			set { m_Colors = value; }
		}

		public Graphic targetGraphic
		{
			get { return m_TargetGraphic; }
			set { m_TargetGraphic = value; }
		}

		public Navigation navigation
		{
			get { return m_Navigation; }
			set { m_Navigation = value; }
		}

		// Interactable, and no CanvasGroup above it (up to one ignoring its parents) forbids it.
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
				return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				CanvasGroup group = t.GetComponent<CanvasGroup>();
				if (group == null)
					continue;
				if (!group.interactable)
					return false;
				if (group.ignoreParentGroups)
					break;
			}
			return true;
		}

		public virtual void Select()
		{
			EventSystem system = EventSystem.current;
			if (system != null)
				system.SetSelectedGameObject(gameObject);
		}
	}
}
