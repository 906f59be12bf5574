/*
 * Two bit flags marked Flags, so both can be set together in one value.
 */
using System;
using UnityEngine;

[Flags()]
public enum DirtyFlags
{
	XRayDirty = 0x1,
	ClientWeaponDirty = 0x2,
}
