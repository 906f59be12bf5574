/// <summary>
/// Pages valued 0 to 7, with None at -1 and Max equal to 8, the page count.
/// </summary>
public enum DebugPage
{
	None = -1,
	General = 0,
	Weapon = 1,
	Locomotion = 2,
	State = 3,
	Persistent = 4,
	Animation = 5,
	Stats = 6,
	Threat = 7,
	Max = 8,
	
}
