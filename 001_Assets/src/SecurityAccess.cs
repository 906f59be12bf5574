/*
 * Stores a numeric security access level on an object; the component has no behaviour of its own.
 */
using UnityEngine;

public class SecurityAccess : MonoBehaviour 
{
	public int m_SecurityAccessLevel = 0;

	private void Start()
	{
		
	}
}
