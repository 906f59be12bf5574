using Pathfinding;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Waypoint graph.
///
/// This is a very basic graph type, it has a list of nodes that are connected with specified connections.
/// </summary>
public class WaypointGraph : NavGraph
{
    /// <summary>
    /// Scans the graph, usually not called manually
    /// </summary>
    public override void Scan()
    {
        // Builds one walkable node for each GraphNode in the scene, then links each one to its
        // m_Next entries.
        GraphNode[] gns = UnityEngine.Object.FindObjectsOfType(typeof(GraphNode)) as GraphNode[];

        nodes = CreateNodes(gns.Length);
        var mapping = new Dictionary<GraphNode, Node>();

        int counter = 0;

        foreach (GraphNode gn in gns)
        {
            Node node = nodes[counter];
            counter++;

            mapping[gn] = node;

            // The Int3 cast sets the node's position from the GraphNode's world position.
            node.position = (Int3)gn.transform.position;
            node.walkable = true;
        }

        foreach (GraphNode gn in gns)
        {
            int cc = gn.m_Next.Count;

            Node[] cons = new Node[cc];
            int[] concosts = new int[cc];

            counter = 0;
            foreach (GraphNode wp in gn.m_Next)
            {
                float dist = (gn.transform.position - wp.transform.position).magnitude;

                cons[counter] = mapping[wp];
                // Costs are distance times 100, rounded. For example, 2.5 units gives a cost of
                // 250. Links are one-way, in the direction given by m_Next.
                concosts[counter] = Mathf.RoundToInt(dist*100);
                counter++;
            }

            Node node = mapping[gn];
            node.connections = cons;
            node.connectionCosts = concosts;
        }
    }
}
