/*
 * Finds a route across a two-dimensional grid of cells that Set marks as open or solid. NavCalc
 * works outward from the start cell, each time taking the queued node that is closest in a
 * straight line to the goal. On each cell it reaches, it stores a node holding the step count and
 * the current search ID. When the goal is taken, NavCalc walks back from it through the neighbours
 * with the fewest steps until it reaches the start, then reverses the list. The ID stamp lets each
 * search ignore nodes left by earlier searches without clearing the grid.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NodeGrid
{
    public byte m_Solid;
    public NavNodeGrid m_NavNodeGrid;

}

public class NavNodeGrid : System.IComparable<NavNodeGrid>
{
    public int ID;
    public int x;
    public int z;
    /// <summary>
    /// m_DistRemaining is the straight-line distance to the goal and decides the order of the
    /// search. m_DistTravelled is a step count in which orthogonal and diagonal steps each count as
    /// 1.
    /// </summary>
    public float m_DistRemaining;
    public float m_DistTravelled;

    public NavNodeGrid(int _ID, int _x, int _z, float distTravelled, Vector3 to)
    {
        ID = _ID;
        x = _x;
        z = _z;
        m_DistTravelled = distTravelled;
        calcDist(to);
    }

    public float calcDist(Vector3 dest)
    {
        // Example: cell (2,3) with a destination of (5,0,7) gives a remaining distance of 5.
        Vector3 from = new Vector3(x, 0, z);
        m_DistRemaining = (dest - from).magnitude;
        return m_DistRemaining;
    }

    public int CompareTo( NavNodeGrid _other )
    {
        // Nodes are ordered by remaining distance alone, so nodeList.Min picks the node nearest
        // the goal whatever its step count.
        return m_DistRemaining.CompareTo(_other.m_DistRemaining);
    }
}

public class Navigate 
{
    const byte FLAG_SOLID    = 1;

    int width;
    int depth;
    NodeGrid[,] grid;

    public Navigate(int w, int d)
    {
        width = w;
        depth = d;
        grid = new NodeGrid[w, d];
    }

    public void Set(int x, int z, bool solid )
    {
        // Coordinates out of range are ignored. Cells are created here, and NavCalc reads every
        // in-range cell it checks, so those cells must have been Set first.
        if (x >= 0 && x < width && z >= 0 && z < depth)
        {
            if( grid[x,z] == null)
            {
                grid[x,z] = new NodeGrid();
            }
            if (solid)
                grid[x, z].m_Solid |= FLAG_SOLID;
            else
                grid[x, z].m_Solid &= unchecked((byte)~FLAG_SOLID);
        }
    }

    int ID;
    List<NavNodeGrid> nodeList;

    bool TestBest(int x, int z, ref float dist, ref NavNodeGrid best)
    {
        if (x < width &&
            x >= 0 &&
            z >= 0 &&
            z < depth)
        {
            NodeGrid g = grid[x, z];

            // Only nodes from the current search count. The chosen node is cleared so that the
            // walk back cannot pick it a second time.
            if (g.m_NavNodeGrid != null &&
                g.m_NavNodeGrid.ID == ID &&
                g.m_NavNodeGrid.m_DistTravelled < dist)
            {
                dist = g.m_NavNodeGrid.m_DistTravelled;
                best = g.m_NavNodeGrid;
                g.m_NavNodeGrid = null;
                return true;
            }
        }
        return false;
    }


    void TestAndAdd(int x, int z, float dist, Vector3 to)
    {
        if (x < width &&
            x >= 0 &&
            z >= 0 &&
            z < depth)
        {
            NodeGrid g = grid[x, z];

            // A cell is queued when it is open and this search has not reached it, or has reached
            // it only with more steps. The newer node then takes the cell's slot.
            if ((g.m_Solid & FLAG_SOLID) == 0 &&
                (g.m_NavNodeGrid == null || g.m_NavNodeGrid.ID != ID || g.m_NavNodeGrid.m_DistTravelled > dist))
            {
                NavNodeGrid n = new NavNodeGrid(ID, x, z, dist, to);
                g.m_NavNodeGrid = n;
                nodeList.Add(n);
            }
        }
    }

    void TestAndAddDiag(int x, int z, int dx, int dz, float dist, Vector3 to)
    {
        if (x + dx < width &&
            x + dx >= 0 &&
            z + dz >= 0 &&
            z + dz < depth)
        {
            NodeGrid g = grid[x + dx, z + dz];
            NodeGrid g1 = grid[x + dx, z];
            NodeGrid g2 = grid[x     , z + dz];

            if ((g1.m_Solid & FLAG_SOLID) == 0 && // we need to check the 
                (g2.m_Solid & FLAG_SOLID) == 0 && // both corners
                (g.m_Solid & FLAG_SOLID) == 0 &&
                (g.m_NavNodeGrid == null || g.m_NavNodeGrid.ID != ID || g.m_NavNodeGrid.m_DistTravelled > dist))
            {
                NavNodeGrid n = new NavNodeGrid(ID, x + dx, z + dz, dist, to);
                g.m_NavNodeGrid = n;
                nodeList.Add(n);
            }
        }
    }

    public List<NavNodeGrid> NavCalc(Vector3 from, Vector3 to)
    {
        // A new ID for each call invalidates the nodes left in the grid by earlier searches.
        ID++;

        from.y = 0;
        to.y = 0;
        // Positions are truncated to cells, so (2.7, 0, 4.1) becomes cell (2,4). A start or goal
        // outside the grid or on a solid cell returns null.
        if (from.x < 0 || (int)from.x >= width || (int)from.z < 0 || (int)from.z >= depth)
        {
            return null;
        }
        if (to.x < 0 || (int)to.x >= width || (int)to.z < 0 || (int)to.z >= depth)
        {
            return null;
        }

        if ((grid[(int)from.x,(int)from.z].m_Solid & FLAG_SOLID ) != 0)
        {
            return null;
        }
        if ((grid[(int)to.x, (int)to.z].m_Solid & FLAG_SOLID) != 0)
        {
            return null;
        }

        nodeList = new List<NavNodeGrid>(1000);
        NavNodeGrid x = new NavNodeGrid(ID, (int)from.x, (int)from.z, 0f, to);
        TestAndAdd(x.x, x.z, 0f, to);
        float dist = 0f;
        int i = 0;
        bool found = false;
        // Each pass expands one node, starting from its step count plus 1. After 2000 passes
        // without taking the goal, found stays false and null is returned.
        while (x != null && i++ < 2000)
        {
            dist = dist + 1f;
            TestAndAdd(x.x + 1, x.z, dist, to);
            TestAndAdd(x.x - 1, x.z, dist, to);
            TestAndAdd(x.x, x.z + 1, dist, to);
            TestAndAdd(x.x, x.z - 1, dist, to);
            TestAndAddDiag(x.x, x.z, 1, 1, dist, to);
            TestAndAddDiag(x.x, x.z, -1, 1, dist, to);
            TestAndAddDiag(x.x, x.z, 1, -1, dist, to);
            TestAndAddDiag(x.x, x.z, -1, -1, dist, to);

            x = nodeList.Min();

            if (x == null)
            {
                break;
            }
            nodeList.Remove(x);
            dist = x.m_DistTravelled;

            if (x.x == (int)to.x && x.z == (int)to.z)
            {
                found = true;
                break;
            }
        }

        List<NavNodeGrid> route = null;

        if (found)
        {
            NavNodeGrid n = grid[(int)to.x, (int)to.z].m_NavNodeGrid;

            route = new List<NavNodeGrid>(200);
            route.Add(n);

            while (true)
            {
                NavNodeGrid best = null;
                float bestDist = 999999f;

                // All eight neighbours are tested. The one with the lowest step count from this
                // search becomes the next cell back toward the start.
                TestBest(n.x - 1, n.z, ref bestDist, ref best);
                TestBest(n.x + 1, n.z, ref bestDist, ref best);
                TestBest(n.x, n.z - 1, ref bestDist, ref best);
                TestBest(n.x, n.z + 1, ref bestDist, ref best);

                TestBest(n.x - 1, n.z + 1, ref bestDist, ref best);
                TestBest(n.x - 1, n.z - 1, ref bestDist, ref best);
                TestBest(n.x + 1, n.z + 1, ref bestDist, ref best);
                TestBest(n.x + 1, n.z - 1, ref bestDist, ref best);

                if (best == null)
                {
                    return null;
                }

                // The start cell itself is never added. After the reversal, the route runs from
                // the first step after the start up to and including the goal.
                if (best.x == (int)from.x && best.z == (int)from.z)
                {
                    break;
                }
                route.Add(best);
                n = best;
            }
            route.Reverse();
        }
        return route;
    }

}
