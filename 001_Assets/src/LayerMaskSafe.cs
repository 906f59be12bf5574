/*
 * Layer lookup by name that logs a missing layer yet still returns -1.
 */
using System;
using Random=UnityEngine.Random;
using UnityEngine;

public class LayerMaskSafe
{
	public static int NameToLayer ( string _str )
	{
		int layer = LayerMask.NameToLayer ( _str );
		if ( layer == -1 )
		{
			Debug.LogError ( " failed to find Layer " + _str );
		}
		return layer;
	}

}
