/*
 * Supplies a tracker icon's sprite, icon and background colours, and whether carried items are
 * shown.
 */
using UnityEngine;

public interface ITrackerIconQuery
{
	Sprite GetTrackerIconSprite ();

	Color GetTrackerIconColor ();

	Color GetTrackerIconBackgroundColor ();

	bool GetTrackerShowCarryingItems ();
}
