/*
 * Shared small contracts and types for pathfinding, geometry, rendering, effects, stats, styling
 * and audio cameras. Most are single-purpose interfaces; GraphTypes is a set of combinable flags,
 * while GraphDebugMode is a plain single choice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public interface IFunnelGraph
{
	/// <summary>
	/// sIndex and eIndex choose the stretch of the path to cover, and the portal edges go into the
	/// caller's left and right lists.
	/// </summary>
	void BuildFunnelCorridor(List<Pathfinding.Node> path, int sIndex, int eIndex, List<Vector3> left, List<Vector3> right);
	void AddPortal(Pathfinding.Node n1, Pathfinding.Node n2, List<Vector3> left, List<Vector3> right);
}

public delegate bool FilterDelegate (Collider other);
public interface ILine
{
	/// <summary>
	/// Returns a distance to the line and, through along, a position along it.
	/// </summary>
	float GetDist (Vector3 _pos, out float along);
}
public interface IScore
{
	float GetScore ();
}
public interface IPosition
{
	Vector3 GetPos();
	/// <summary>
	/// Squared distance avoids a square root; the point is passed by ref.
	/// </summary>
	float SqrDistToPoint(ref Vector3 _point);
}

public interface IRenderBubble
{
	void ChangeRBState( bool _enabled );
	void ChangeFogState( bool _enabled );
}

/// <summary>
/// IEffect for both LFx and PFx interfaces
/// </summary>
public interface IFXController
{
	void Play();
	void Pause();
	void ForceStop();
	void StopAndDestroy();
	void ForceStopAndDestroy();
	void Reset();
}

public interface ICanSetTargetTransform
{
	void SetTarget(Transform t);
}

public delegate Vector3[] GetNextTargetDelegate(Pathfinding.Path p, Vector3 currentPosition);
#region CCTV

[Serializable]
public struct FakeTransform
{
	public Vector3 position;
	public Vector3 forward;
	public Vector3 right;
}
#endregion

/// <summary>
/// Values are powers of two, so they combine: CivilianWander | SpawnPoint is 5, and Empty (0) means
/// no type.
/// </summary>
[Flags]
public enum GraphTypes
{
	Empty			= 0,
	CivilianWander	= 1,
	PatrolPoints	= 2,
	SpawnPoint		= 4,
	NoCivSpawn		= 8,	// Some rando waypoints think they're civ graphs
	Security		= 16
}

public enum GraphDebugMode
{
	Areas,
	G,
	H,
	F,
	Penalty,
	Connections,
	Tags
}

public interface IStatsAndAchievements
{
	void StoreStat(string _str, int _value);
	void UnlockAchievemnet(string _str);
	void ShutDown();
	void Update();
	List<LeaderboardData> GetLeaderBoardData (LeaderboardRequestType type);
	void UpdateLeaderBoardProgressDeathsScore(float _value, float progress, int deaths);
}

public interface IColorLibrary
{
	Color GetColor (string colorId);

	int GetColorIdIndex (string colorId);
	string GetColorId (int colorIdIndex);
	string[] GetColorIds ();
}

public interface IFontStyleLibrary
{
	FontStyleEntry GetFontStyle (string fontId);
	int GetFontStyleIdIndex (string fontId);
	string GetFontStyleId (int fontStyleIdIndex);
	string[] GetFontStyleIds ();
}

/// <summary>
/// Exposes only the camera values audio code reads: transform, near clip plane, aspect and field of
/// view.
/// </summary>
public interface IAudioCamera
{
	Transform transform { get; }
	float nearClipPlane { get; }
	float aspect { get; }
	float fieldOfView { get; }
}
