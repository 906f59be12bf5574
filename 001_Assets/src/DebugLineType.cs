using UnityEngine;

public enum DebugLineType
{
	/// <summary>
	/// NONE is debug level 0 (the frame rate line only) and Bumped starts at 1; Max follows Door as
	/// one past the last category.
	/// </summary>
	NONE = 0,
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

}
