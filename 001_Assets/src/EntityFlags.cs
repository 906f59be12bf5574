/*
 * Sixteen single-bit flags covering bits 0 through 15, so any combination of them can be stored,
 * set and tested within one int value.
 */
using System;

[Flags()]
public enum EntityFlags
{
	RequestDespawn = 0x1,
	Despawned = 0x2,
	IsTurret = 0x4,
	NotOnFloor = 0x8,
	NoPingSuspicion = 0x10,
	InFog = 0x20,
	OutsideFrustum = 0x40,
	CantBeShunted = 0x80,
	CantBeShuntedState = 0x100,
	DelayDespawnCoroutine = 0x200,
	DrawFire = 0x400,
	RequestWeaponsAway = 0x800,
	Stunned = 0x1000,
	BeingHijacked = 0x2000,
	DidCleanup = 0x4000,
	Reloading = 0x8000,
}
