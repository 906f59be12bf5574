/*
 * Callback that maps an InvestigationPoint, a GraphNode list and a distance to a float.
 */
using System.Collections.Generic;

public delegate float EvalUIDWithPathIP(InvestigationPoint _uid, List<GraphNode> _path, float _dist);
