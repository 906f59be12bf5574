/*
 * Two-member enum where REINFORCE is 0, the default, and ID_SCAN is 1.
 */
using UnityEngine;

public enum CallType
{
	REINFORCE,
	ID_SCAN,
}
