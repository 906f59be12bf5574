/*
 * Marks a named road by finding the traffic-graph segments that pass near this object, and walks
 * along a road from one node to the next. Setup runs after loading: it scans every TrafficNode and
 * each node yielded by enumerating it, keeping the pairs whose segment lies within 6 units of this
 * transform in the XZ plane. m_Nodes and m_Nodes2 hold the two ends of each match. FindNextInGame
 * steps to the straightest continuation and writes m_NameIndex onto the edges it crosses, in both
 * directions. FindNext makes the same choice without writing to any edge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrafficRoadID : MonoBehaviour 
{
	public int						m_NameIndex;
	public string 					m_DebugName;
	public TrafficNode 				m_Start; // a node we consider to be on the road
	public TrafficNode 				m_End;	 // a node we consider to be on the road
	public List< TrafficNode >		m_Nodes;
	public List< TrafficNode >		m_Nodes2;
	public List< TrafficNode >		m_NodesDebug;
	public List< TrafficNode >		m_NodesDebug2;
	
	// Use this for initialization
	void Start () 
	{
		SpatialGridLine<TrafficEdge> spatial = TrafficNode.GetSpatial();
		if( spatial == null )
		{			
			Debug.LogError( "no traffic spatial" );
			return;
		}
	}
	
	public void Setup() // run when loading and nodes have been found
	{
		TrafficNode[] nodes = FindObjectsOfType( typeof( TrafficNode ) ) as TrafficNode[];
		m_Nodes = new List<TrafficNode>();
		m_Nodes2 = new List<TrafficNode>();
		float ft = 0f;
		foreach( TrafficNode node in nodes )
		{
			foreach( TrafficNode n in node )
			{
				if( n == null )
					continue;
				// ft receives an extra output from DistToLineXZ that is never read here; m_Start
				// and m_End are overwritten on every match, so they end up as the last pair in
				// FindObjectsOfType order.
				if( Utils.DistToLineXZ( node.transform.position, n.transform.position, transform.position, ref ft ) < 6.0f )
				{
					m_Start = node;
					m_End = n;
					m_Nodes.Add( node );
					m_Nodes2.Add( n );
				}
			}
		}
	}
	
	TrafficNode FindNextInGame( TrafficNode _prev, TrafficNode _next )
	{
		List< TrafficNode > options = new List< TrafficNode >();
		
		Vector3 dir = _next.transform.position - _prev.transform.position;
		dir.Normalize();
		
		// Index of the first accepted neighbour, so its edge can be named if it turns out to be
		// the only candidate.
		int first = -1;
		for( int i=0; i<_next.m_Next.Count; i++ )
		{
			TrafficNode n = _next.m_Next[i];
			if( n == null )
				continue;
			
			Vector3 newDir = n.transform.position - _next.transform.position;
			newDir.Normalize();
			
			float dot = Vector3.Dot( newDir, dir );
			
			if( dot > -0.99f && n != _prev && n.m_ParkingDeadEnd == false ) // -0.99 to exclude 'u' turns
			{
				// m_Edges is indexed in step with m_Next, so the edge at i leads to n; an edge
				// already named for another road rules n out.
				if( _next.m_Edges[i].m_RoadNameIndex == -1 || _next.m_Edges[i].m_RoadNameIndex == m_NameIndex )
				{
					// Example: a 20 degree heading change gives a dot of about 0.94, so n is taken
					// at once and later neighbours are not examined.
					if( dot > 0.9f ) // 25 degrees
					{
						_next.m_Edges[i].m_RoadNameIndex = m_NameIndex;
						TrafficEdge e = n.GetEdgeTo( _next );
						if( e != null )
							e.m_RoadNameIndex = m_NameIndex;
						return n;
					}
					if( first == -1 )
						first = i;
					options.Add( n );
				}
			}
		}
		
		// With no near-straight continuation, a single remaining candidate is taken as the road;
		// zero candidates or several (a junction) end the walk with null.
		if( options.Count == 1 )
		{
			_next.m_Edges[ first ].m_RoadNameIndex = m_NameIndex;
			TrafficEdge e = options[0].GetEdgeTo( _next );
			if( e != null )
				e.m_RoadNameIndex = m_NameIndex;
			return options[0];
		}
		return null;
	}
	
	TrafficNode FindNext( TrafficNode _prev, TrafficNode _next )
	{
		List< TrafficNode > options = new List< TrafficNode >();
		
		Vector3 dir = _next.transform.position - _prev.transform.position;
		dir.Normalize();
		
		foreach( TrafficNode n in _next )
		{
			if( n == null )
				continue;
			
			Vector3 newDir = n.transform.position - _next.transform.position;
			newDir.Normalize();
			
			float dot = Vector3.Dot( newDir, dir );
			
			if( dot > -0.99f && n != _prev && n.m_ParkingDeadEnd == false ) // -0.99 to exclude 'u' turns
			{
				if( dot > 0.9f )
				{
					return n;
				}
				options.Add( n );
			}
		}
		
		if( options.Count == 1 )
		{
			return options[0];
		}
		return null;
	}
	
	static bool IsInDictionary( TrafficNode _prev, TrafficNode _next, ref Dictionary< TrafficNode, List< TrafficNode > > _done )
	{
		return false;
	}
}
