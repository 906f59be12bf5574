/*
 * Whether icons scale with zoom, never scale, or scale as set for each icon.
 */
using UnityEngine;

public enum IconScaleMode
{
	ScaleWithZoom,
	NoScale,
	DefinedPerIcon,
}
