/*
 * Flags objects as locked and finds a transform's outermost locked ancestor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Lockable : MonoBehaviour
{
	// NOTE : leave in LOCKED state for all levels.
	public static bool	use_lockable	= false;
	public 	bool	LOCKED			= true;

	static Lockable ()
	{
	}

	
	public static void Update_lockable ()
	{
	}
	
	
	/// <summary>
	/// Recursing to the root first yields the highest strict ancestor with LOCKED set, else t.
	/// </summary>
	private static Transform Do_parent_check ( Transform t )
	{
		Transform chk = t.transform.parent;

		if ( chk != null )
		{
			chk = Do_parent_check ( chk );
			Lockable l = chk.GetComponent<Lockable> ();
			if ( l != null && l.LOCKED )
			{
				GameObject go = chk.gameObject;
				if ( go != null )
				{
					return chk;
				}
			}
		}

	    return t;
	}
}	
