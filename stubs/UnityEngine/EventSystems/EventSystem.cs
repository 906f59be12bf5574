// Part of the engine stand-in: UnityEngine.EventSystems.EventSystem, the current event system and its
// selected GameObject; selecting sends OnDeselect to the old and OnSelect to the new selection.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> ms_Systems = new List<EventSystem>();

		GameObject m_CurrentSelected;
		bool m_SelectionGuard;

		// The last enabled event system, as the engine keeps it.
		public static EventSystem current
		{
			get { return ms_Systems.Count > 0 ? ms_Systems[ms_Systems.Count - 1] : null; }
		}

		public GameObject currentSelectedGameObject
		{
			get { return m_CurrentSelected; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, new BaseEventData(this));
		}

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			// A selection made while the handlers of another run is refused, as the engine does.
			if (m_SelectionGuard)
			{
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}
			if (selected == m_CurrentSelected)
				return;
			if (pointer == null)
				pointer = new BaseEventData(this);
			GameObject old = m_CurrentSelected;
			m_CurrentSelected = selected;
			m_SelectionGuard = true;
			try
			{
				foreach (IDeselectHandler h in Handlers<IDeselectHandler>(old))
					h.OnDeselect(pointer);
				foreach (ISelectHandler h in Handlers<ISelectHandler>(selected))
					h.OnSelect(pointer);
			}
			finally
			{
				m_SelectionGuard = false;
			}
		}

		// The enabled components of the object that take the event, as the engine dispatches it.
		static List<T> Handlers<T>(GameObject go) where T : class, IEventSystemHandler
		{
			List<T> handlers = new List<T>();
			if (go == null || !go.activeInHierarchy)
				return handlers;
			foreach (T h in go.GetComponents<T>())
			{
				Behaviour b = h as Behaviour;
				if (b == null || b.isActiveAndEnabled)
					handlers.Add(h);
			}
			return handlers;
		}

		protected void OnEnable()
		{
			ms_Systems.Add(this);
		}

		protected void OnDisable()
		{
			ms_Systems.Remove(this);
		}
	}
}
