/// <summary>
/// Callback that maps a UID, a NavMeshPath and a distance to a float.
/// </summary>
public delegate float EvalUIDWithPath(UID _uid, UnityEngine.NavMeshPath _path, float _dist);
