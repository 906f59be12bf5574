/*
 * Lets an effect fill a caller's BitArray of effect IDs, passed by ref so it may be replaced.
 */
using System.Collections;
using UnityEngine;

public interface IEffectCanHazSome
{
	void GetFXIDsMask(ref BitArray mask);
}
