/*
 * Pickup protocol: CanPickup tests whether a Pickup may be taken, and OnPickup handles taking it.
 */
using UnityEngine;

public interface IPickupHandler
{

	bool CanPickup(Pickup p);

	void OnPickup(Pickup p);
}
