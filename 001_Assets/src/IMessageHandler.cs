/*
 * Contract for AI message receivers, together with enums for how they respond to events and which
 * faction events exist. A handler receives messages directly or as a witness, and it exposes its
 * position, reaction time, line of sight and status checks.
 */
using UnityEngine;

public interface IMessageHandler
{
	/// <summary>
	/// Handle message with specified receiver.
	/// </summary>
	/// <param name="_msg">Message being sent.</param>
	bool HandleMessage(Message _msg);
	bool WitnessMessage(Message _msg);
	Vector3 GetPosition();
	float GetNSReactionTime();
	bool CanReplaceTask(float newTask, bool _checkRecent);
	bool ValidGroupMask(int _mask);
	/// <summary>
	/// Only target, range and field of view are required; the sphere, above-head, shooting and
	/// cover-check flags all default to false.
	/// </summary>
	bool HasLOS (Transform target, float _range, float _fovRadians, bool _useSphere = false, bool _aboveHead = false, bool _shooting = false, bool _performCoverCheck = false);
	bool WasRemoved ();
	Transform GetTransform();
	void Log (string _str, int _lvl = 0);
	bool IsDeaf ();
}

public enum EventResponse
{
	/// <summary>
	/// Explicit numbers keep each response's value fixed even if members are reordered.
	/// </summary>
	Ignore                  = 0,
	LookAt                  = 1,
	Avoid                   = 2,
	Flee                    = 3,
	Retreat                 = 4,
	Investigate             = 5,
	Arrest                  = 6,
	Fight                   = 7,
	FightKillOnSight        = 8,
	PrepareForFight         = 9,
	HelpShooter             = 10
}

public enum FactionEvent
{
	SHOOT,
	KILL
}
