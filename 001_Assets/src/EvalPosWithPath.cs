/*
 * Callback that maps a Vector3 position, a NavMeshPath and a distance to a float.
 */
using UnityEngine;

public delegate float EvalPosWithPath(Vector3 _pos, UnityEngine.NavMeshPath _path, float _dist);
