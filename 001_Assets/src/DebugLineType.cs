using UnityEngine;

public enum DebugLineType
{
	/// <summary>
	/// None is -1 and Bumped starts at 1, so no category equals zero (only the older NONE below);
	/// Max follows Door as one past the last category.
	/// </summary>
	None = -1,
	Bumped = 1,
	Fake,
	Chat,
	Suspicion,
	Flanking,
	Jobs,
	GetTarget,
	DesiredDirection,
	Locomotion,
	State,
	Follow,
	StateGotoTransform,
	StateGotoPoint,
	StatePatrol,
	StateInteract,
	Faction,
	Squad,
	Input,
	GunAim,
	Vehicles,
	VehiclesLL,
	VehicleNav,
	Combat,
	Camera,
	Turret,
	CCTV,
	AOE,
	Witness,
	Physics,
	Cover,
	LOS,
	Battle,
	Skills,
	NavListManager,
	SpawnManager,
	StateArrest,
	NetworkedNode,
	Compound,
	TeleportBubble,
	Door,
	Max,

	// Names from the older list of debug layers that VelleZo and some callers still use; NONE is
	// level 0 (the frame rate line only) and BUILDINGS the top level that VelleZo clamps to.
	NONE = 0,
	DEFAULT = NONE,
	Default = NONE,
	Informational = NONE,
	STATE = State,
	BUILDINGS = 40,

}
