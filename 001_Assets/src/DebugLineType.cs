using UnityEngine;

public enum DebugLineType
{
	/// <summary>
	/// None is -1 and Bumped starts at 1, so no member equals zero; Max follows Door as one past
	/// the last category.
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

}
