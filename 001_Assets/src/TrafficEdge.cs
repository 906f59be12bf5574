/*
 * Holds a directed road segment between two traffic nodes, with its endpoints, a one-way flag, the
 * cars on it and scratch fields for path search. The constructor marks the edge two-way when the
 * end node's next list contains the start node. Cars are kept in ascending t order, so the head is
 * the car with the smallest t.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrafficEdge : ILine, IScore
{
	public TrafficNode m_StartNode;
	public TrafficNode m_EndNode;
	public Vector3 m_StartPos;
	public Vector3 m_EndPos;
	public int m_RoadNameIndex;
	public bool m_OneWay;
	
	public LinkedList <CarAI> m_CarsOnRoad = new LinkedList<CarAI>();
	
	//Nav Vars
	public int m_SearchID;
	public float m_DistTraveled;
	public float m_DistToTarget;
	public TrafficEdge m_PreviousNav;
	
	public TrafficEdge(TrafficNode _StartNode, TrafficNode _EndNode, Vector3 _StartPos, Vector3 _EndPos)
	{
		m_StartNode = _StartNode;
		m_EndNode = _EndNode;
		m_StartPos = _StartPos;
		m_EndPos = _EndPos;
		m_RoadNameIndex = -1;
		m_OneWay = true;
		//see if its one way or two way
		for (int i = 0; i < m_EndNode.m_Next.Count; i++) {
			if (m_EndNode.m_Next[i] == _StartNode) {
				m_OneWay = false;
				break;
			}
		}
		if (!m_OneWay) {	
			for (int i = 0; i < m_EndNode.m_Previous.Count; i++) {
				if (m_EndNode.m_Previous[i] == _StartNode) {
					m_OneWay = false;
					break;
				}
			}
		}
	}
	
	//GetDist
	public float GetDist(Vector3 _pos, out float along)
	{
		return CarAI.DistToLineXZ(m_StartPos, m_EndPos,  _pos, out along);
	}
	
	// Get score
	public float GetScore()
	{
		// The search cost is the distance travelled plus the remaining estimate, e.g. 40 + 25 =
		// 65.
		return m_DistTraveled + m_DistToTarget;
	}
	
	public void AddCarMiddle(float _t, LinkedListNode <CarAI> _car)
	{
		LinkedListNode <CarAI> ListNode = m_CarsOnRoad.First;
		if( ListNode == null )
		{
			m_CarsOnRoad.AddFirst( _car );
			return;	
		}
		
		// With cars at t values 0.2 and 0.6, a _t of 0.4 inserts the new car before the 0.6 car.
		for( ; ListNode != null; ListNode = ListNode.Next )
		{
			if( _t < ListNode.Value.m_FollowerA.GetTForComparison( ListNode) )
			{
				m_CarsOnRoad.AddBefore( ListNode, _car );
				return;
			}
		}
		
		// No car has a larger t, so the new car goes at the tail.
		m_CarsOnRoad.AddLast( _car );
	}
	
	public void AddCar( LinkedListNode <CarAI> _car )
	{
		m_CarsOnRoad.AddFirst( _car );	
	}
	
	public void RemoveCar( LinkedListNode <CarAI> _car )
	{
		m_CarsOnRoad.Remove( _car );	
	}
	
	public CarAI GetLastCar()
	{
		if( m_CarsOnRoad == null || m_CarsOnRoad.Count == 0)
			return null;
		
		CarAI LastCar = m_CarsOnRoad.First.Value;
		return LastCar;
	}
	
	public bool  AtLeastDistToCar( float _dist)
	{
		if( m_CarsOnRoad == null || m_CarsOnRoad.Count == 0 )
			return true;
		
		CarAI LastCar = m_CarsOnRoad.First.Value;
		// Measures the straight-line distance from the start node to the head car.
		float dist = (this.m_StartNode.transform.position  - LastCar.transform.position ).magnitude;
		if( dist < _dist )
		{
			return false;
		}
		
		return true;
		
	}
}
