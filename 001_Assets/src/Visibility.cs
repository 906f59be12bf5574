/*
 * Forwards the renderer's visibility changes to the IVisibility listeners gathered from this
 * object's parents and from the object itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class Visibility: MonoBehaviour
{
	protected List<IVisibility> m_visibilityListeners;

	private void Awake ()
	{
	}

	private void Start ()
	{
		// The list stays null until Start runs, so visibility events before then reach no
		// listener.
		m_visibilityListeners = new List<IVisibility> (gameObject.GetInterfacesInParents<IVisibility> ());
		m_visibilityListeners.AddRange (gameObject.GetInterfaces<IVisibility> ());
	}

	private void OnBecameInvisible ()
    {
		// Only the invisible event reports an unfilled list as an error; the visible event skips
		// it silently.
		if (m_visibilityListeners == null)
        {
			Debug.LogError (gameObject.transform.fullname () + " has no visibility listeners ");
			return;
		}

		foreach (var i in m_visibilityListeners) {
			i.IOnBecameInvisible ();
		}
	}

	private void OnBecameVisible ()
    {
		if (m_visibilityListeners != null)
        {
			foreach (var i in m_visibilityListeners)
            {
				i.IOnBecameVisible ();
			}
		}
	}
	
}
