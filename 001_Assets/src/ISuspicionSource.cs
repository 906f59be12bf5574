/*
 * Reports as a float how suspicious the source appears to a given AIEntity.
 */
using UnityEngine;

public interface ISuspicionSource
{
	float GetSuspicion (AIEntity aie);
}
