/*
 * Two combinable bit flags, where the default zero value means neither is set.
 */
using System;

[Flags()]
public enum EntityEditorFlags
{
	NoCoverSupport = 0x1,
	NoReload = 0x2
}
