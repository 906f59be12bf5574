/*
 * Contract for a navigation mover over NavMesh pathing. It sets and queries destinations, and it
 * stops, resumes or warps the mover. It adjusts speed, move type and walkable layers, and it
 * reports status, velocity, remaining distance and stuck state. Other code can hook stopping
 * through the paired add and remove delegate methods.
 */
using UnityEngine;

public interface INavAgent
{
	void Stop( bool _val = true, State _stoppingState = null, bool _network = false );
	void Resume();
	/// <summary>
	/// The nearest-point and ignore-navmesh flags are required; a precomputed NavMeshPath may be
	/// passed and otherwise defaults to null.
	/// </summary>
	void SetDestination( Vector3 _dest, bool _useNearestPointOnNavMesh, bool _ignoreNavMesh, State _fromState,
  	                   NavMeshPath _path = null );
	Vector3 GetDestination();
    void Warp(Vector3 _dest);
	float RemainingDistance();
    bool NavValid();
    NavStatus GetNavStatus();
	bool IsIgnoringNavMesh();
    float GetStoppingDistance();
	void SetNavMovingTarget(AIEntity _ent );
    void AddStoppingDelegate(NavStoppingDelegate nsd);
    void RemoveStoppingDelegate(NavStoppingDelegate nsd);
    void CopyAndFixNavPath();
    bool NavQueued();
    bool Update();
    void EnableNavAgent();
    void SetEmergencyStop();
    void SetMoveSpeed(float _speed, bool _SendMessages = true);
    void SetDirectionAndTurnForDest(Vector3 _dest);

    void ForceStop();	//force sets the velocity and isStopped to zero at the end of the frame) pretty much ForceStop = NetworkStop()
    void SetEnabled(bool _flag);

    bool isUsingOffNavMeshLink();
    void AddWalkableLayer(NavMeshLayers _layer);
    void RemoveWalkableLayer(NavMeshLayers _layer);
    Vector3 GetVelocity();
    float GetSpeedForMoveType();

    MoveType m_MoveType { get; set; }

    bool IsStuck();
    void SetMaxAlt(float Height);
    Transform GetTransform();
    void ReNav();
}
