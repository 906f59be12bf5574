/*
 * Callback for death events, given a perpetrator Transform and a forceState flag.
 */
using UnityEngine;

public interface IDeathListener
{
	void DeathCallback(Transform perp, bool forceState);
}
