/*
 * Callback that maps a UID, a list of GraphNodes and a distance to a float.
 */
using System.Collections.Generic;

public delegate float EvalUIDWithPathGN(UID _uid, List<GraphNode> _path, float _dist);
