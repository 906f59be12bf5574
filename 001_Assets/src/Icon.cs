/*
 * Draws the named gizmo icon at this object's position in the editor.
 */
using UnityEngine;

public class Icon : MonoBehaviour {
	
	public string m_icon;
	
	void OnDrawGizmos ()
	{
		Gizmos.DrawIcon (transform.position, m_icon, true);
	}


 
}
