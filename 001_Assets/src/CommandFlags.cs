/*
 * Four single-bit flags marked Flags, so several can be combined in one value.
 */
using UnityEngine;
using System;

[Flags]
public enum CommandFlags
{
	QUEUED = 0x1,
	SPRINT = 0x2,
	TARGET_IS_INDEX = 0x4,
	PROTECT = 0x8,
}
