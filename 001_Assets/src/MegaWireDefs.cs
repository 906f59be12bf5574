/// <summary>
/// Wire unit, wind type and gizmo display choices for wire tools.
/// </summary>
public enum MegaWireUnits
{
	Meters,
	Centimeters,
	Feet,
	Inches,
	Yards
}

public enum MegaWindType
{
	Planar,
	Spherical
}

public enum MegaWireGizmoType
{
	Waypoint,
	Pole,
	Both
}
