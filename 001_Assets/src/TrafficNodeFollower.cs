/*
 * Moves one car along a graph of traffic nodes and tracks its place among other cars. On a
 * straight leg the car holds m_T, a 0..1 fraction from m_PrevNode to m_CurrentNode; when Advance
 * pushes m_T past m_NextTurn, AdvanceNode takes the next node (from m_CacheNext or a weighted
 * random pick) and a quadratic or cubic Bezier in m_Control1..4 carries the car round the corner,
 * driven by m_BT. The list node m_EdgePos sits in the current edge's car list and moves to the new
 * edge on each node change or Flip; m_EdgePosTemp marks the car on the opposite edge. GetNextCar
 * and GetPrevCar walk those lists, and across junctions, to feed the CarWithin distance checks;
 * Destroy takes both list nodes back off their edges.
 */
using System.Collections.Generic;
using UnityEngine;
#pragma warning disable 618 

public class TrafficNodeFollower
{
	/// <summary>
	/// The car being moved; its GetNextRand drives random node choice and its Log receives debug
	/// output.
	/// </summary>
	public CarAI m_Owner;
	/// <summary>
	/// Edge from m_PrevNode to m_CurrentNode whose car list holds m_EdgePos; stays null when
	/// GetEdgeTo finds no edge, and then the car is in no list.
	/// </summary>
	public TrafficEdge m_Edge;
	/// <summary>
	/// Created once in the constructor and re-added to each new edge, so the same node object moves
	/// between edge lists for the car's life.
	/// </summary>
	public LinkedListNode<CarAI> m_EdgePos;
	/// <summary>
	/// The reverse edge (m_CurrentNode to m_PrevNode) while a temporary blockage is in place, null
	/// otherwise.
	/// </summary>
	public TrafficEdge m_EdgeTemp;
	/// <summary>
	/// Second list node for the blockage; GetTForComparison tells it from m_EdgePos by the list it
	/// is in.
	/// </summary>
	public LinkedListNode<CarAI> m_EdgePosTemp;
	public TrafficNode m_PrevNode;
	public TrafficNode m_CurrentNode;
	/// <summary>
	/// The node after m_CurrentNode, picked ahead of time; AdvanceNode consumes and clears it, and
	/// PrePickNextNode fills it again.
	/// </summary>
	public TrafficNode m_CacheNext;
	/// <summary>
	/// Fraction along the straight leg; Advance can push it above 1 for a moment before the
	/// overflow is carried onto the next leg.
	/// </summary>
	public float m_T;
	/// <summary>
	/// Reciprocal of the leg length, so metres times m_LenRecip give a change in m_T and m_T
	/// divided by it gives metres.
	/// </summary>
	public float m_LenRecip;
	public float m_Len;
	/// <summary>
	/// Set for each turn from its sharpness and reset to 1 when the curve ends.
	/// </summary>
	public float m_SpeedMult = 1.0f;
	/// <summary>
	/// Either 15 or 22, from CalcStoppingDistance.
	/// </summary>
	public float m_StoppingDistance;
	/// <summary>
	/// True while on the Bezier; GetPos, GetDir and the distance methods switch on it.
	/// </summary>
	public bool m_Turning;
	/// <summary>
	/// Selects the four-point curve; otherwise the quadratic uses m_Control1..3.
	/// </summary>
	public bool m_Cubic;
	public Vector3 m_Control1;
	public Vector3 m_Control2;
	public Vector3 m_Control3;
	public Vector3 m_Control4;
	/// <summary>
	/// Parameter along the Bezier, 0 at its start; the turn ends once it passes 1.
	/// </summary>
	public float m_BT;
	/// <summary>
	/// Metres before the node where a curve starts and after it where the curve ends: 4 at
	/// construction, then min(8, half the leg) in AdvanceNode.
	/// </summary>
	float m_LookAhead = 4.0f;
	/// <summary>
	/// Value of m_T where the curve begins, 1 - lookahead/length; a 40 m leg with 8 m lookahead
	/// gives 0.8. AdvanceNode sets it to 1 when the next leg runs nearly straight on, so no curve
	/// is built.
	/// </summary>
	public float m_NextTurn;
	/// <summary>
	/// Approximate curve length, used to turn metres into a step of m_BT.
	/// </summary>
	float m_BezLen;
	public bool m_RightTurn;
	/// <summary>
	/// 0 for straight on, 0.5 for a right angle, 1 for a full reversal, from (1 - dot) / 2.
	/// </summary>
	public float m_TurnSize;
	public float m_DebugTime;
	public TrafficNodeFollower(TrafficNode _node, TrafficNode _node2, float _t,CarAI _car,TrafficNode _cached = null)
	{
		m_Owner = _car;
		m_PrevNode = _node;
		m_CurrentNode = _node2;
		Vector3 dist = (m_CurrentNode.transform.position - m_PrevNode.transform.position);
		float mag = dist.magnitude;
		// A zero length would make m_LenRecip infinite, so after logging the length is forced to
		// 1.
		if ( mag == 0.0f )
		{
			Debug.LogError(" bad dist between traffic nodes "+m_CurrentNode+" and "+m_PrevNode);
			mag = 1.0f;
		}
		// Near-coincident nodes are only logged; the leg is still used.
		if ( mag < 0.05f)
		{
			VelleZo.LogErrorSQL("TrafficNodeFollower:: error traffic nodes ontop of each other cn: "+m_CurrentNode+" m_PrevNode "+m_PrevNode+" cn pos: "+m_CurrentNode.transform.position);
			m_Owner.Log("TrafficNodeFollower:: error traffic nodes ontop of each other cn: "+m_CurrentNode+" m_PrevNode "+m_PrevNode+" cn pos: "+m_CurrentNode.transform.position );
		}
		m_LenRecip = 1.0f / mag;
		m_Len = mag;
		m_T = _t;
		// With the default 4 m lookahead, a 20 m leg gives m_NextTurn = 1 - 4/20 = 0.8.
		m_NextTurn = 1.0f - m_LookAhead * m_LenRecip ;
		m_Edge = _node.GetEdgeTo(_node2);
		m_EdgePos =new LinkedListNode<CarAI>(m_Owner);
		m_EdgePosTemp = new LinkedListNode<CarAI>(m_Owner);
		if(m_Edge!=null)
		{
			// The car enters the edge's list at its starting fraction _t rather than at one end.
			m_Edge.AddCarMiddle(_t,m_EdgePos);
		}
		// Without a caller-supplied node the next node is chosen now, so m_CacheNext is ready
		// before the first junction; a supplied _cached is not stored.
		if(_cached == null)
			PrePickNextNode(null);
	}
	/// <summary>
	/// Sideways offset in metres from the node line to the lane the car drives in.
	/// </summary>
	public static float m_RoadWidth = 3.0f;
	public void RecalcStoppingDistance()
	{
		m_StoppingDistance = CalcStoppingDistance();
	}
	/// <summary>
	/// Solves in the XZ plane for s where posA + dirA*s meets the line through posB along dirB,
	/// using 2D cross products. Example: posA (0,0,0), dirA (0,0,1), posB (5,0,10), dirB (-1,0,0)
	/// gives denominator -1, s = 10, result (0,0,10). Lines within 0.01 of parallel yield the
	/// midpoint of the two points. Both paths return true.
	/// </summary>
	public bool GetIntersectionXZ(Vector3 _posA,Vector3 _dirA,Vector3 _posB,Vector3 _dirB,out Vector3 ret)
	{
		float D1px = (_posB.x - _posA.x);
		float D1pz = (_posB.z - _posA.z);
		float denomtr =  _dirB.x * _dirA.z - _dirB.z * _dirA.x;
		if(Mathf.Abs(denomtr) < 0.01f )
		{
			ret = (_posA + _posB)*0.5f;
			return true;
		}
		
		float s = (D1pz * _dirB.x - D1px * _dirB.z) / denomtr;
		
		ret = _posA + _dirA * s;

		return true;
	}

	/// <summary>
	/// Bernstein form of the curve: _t = 0 gives m_Control1, _t = 1 gives m_Control3 (quadratic) or
	/// m_Control4 (cubic).
	/// </summary>
	public Vector3 GetBezierPos(float _t)
	{
		Vector3 ret;
		float d = 1.0f - _t;
		if(!m_Cubic)
		{
			ret = d * d * m_Control1 + 2.0f * d *_t * m_Control2 + _t * _t * m_Control3 ;
		}
		else
		{
			ret = d * d * d * m_Control1 + 3.0f * d * d *_t * m_Control2 + 3.0f * d *_t *_t* m_Control3 + _t * _t * _t * m_Control4;
		}
		return ret;
	}
	public Vector3 GetPos(bool _otherSide = false)
	{
		Vector3 ret;
		if(DebugOptions.ms_DebugEnabled && m_DebugTime>0)
		{
			 ret = Vector3.Lerp(m_PrevNode.transform.position,m_CurrentNode.transform.position,m_T);
			m_DebugTime-=Time.deltaTime;
		}
		// While turning the curve point is returned and no lane offset is added, so _otherSide has
		// no effect beyond the log.
		if(m_Turning)
		{
			if(_otherSide)
				Debug.LogError(" cant u turn while turning a corner, learn to drive, jerk!");
			if(DebugOptions.ms_DebugEnabled && m_DebugTime>0)
			{
				m_DebugTime-=Time.deltaTime;
			}
			return GetBezierPos(m_BT);
		}
		// Vector3.Lerp clamps m_T to 0..1, so an m_T above 1 places the car on m_CurrentNode.
		ret = Vector3.Lerp(m_PrevNode.transform.position,m_CurrentNode.transform.position,m_T);
		Vector3 dir = m_CurrentNode.transform.position - m_PrevNode.transform.position;
		// One-way and parking dead-end legs are driven on the node line itself, so they get no
		// lane offset.
		if(m_CurrentNode.m_OneWay || m_CurrentNode.m_ParkingDeadEnd) 
		{
		}
		else
		{
		dir.Normalize();
		// Perpendicular in the ground plane: for a leg along +z this is -x, the left side seen
		// from above; _otherSide flips it to the opposite lane.
		Vector3 sidedir = new Vector3 (-dir.z, 0, dir.x);
		if(_otherSide)
			sidedir = -sidedir;
		ret += sidedir * m_RoadWidth;
		}
		return ret;
	}
	/// <summary>
	/// Point alongInMeters past m_CurrentNode toward m_CacheNext, with the same lane rule as
	/// GetPos; Lerp clamps, so distances beyond that leg stop at m_CacheNext. Without a cached next
	/// node the current position is returned.
	/// </summary>
	public Vector3 GetPosAfterTurn(float alongInMeters)
	{
		if(m_CacheNext == null)
		{
			return GetPos(false);
		}
		Vector3 ret;

		Vector3 dist = m_CurrentNode.transform.position - m_CacheNext.transform.position;
		float mag = dist.magnitude;
		float LenRecip =1.0f/mag;
		float t = alongInMeters * LenRecip;

		ret = Vector3.Lerp(m_CurrentNode.transform.position,m_CacheNext.transform.position,t);
		Vector3 dir = m_CacheNext.transform.position - m_CurrentNode.transform.position;
		if(m_CacheNext.m_OneWay || m_CacheNext.m_ParkingDeadEnd) 
		{
		}
		else
		{
			dir.Normalize();
			// Same side as GetPos's sidedir: -(z,0,-x) equals (-z,0,x).
			Vector3 sidedir = - new Vector3 (dir.z, 0, -dir.x);
			ret += sidedir * m_RoadWidth;
		}
		return ret;
	}
	public Vector3 GetDir()
	{
		// While turning the heading is the normalised curve derivative, e.g. 2(1-t)(P1-P0) +
		// 2t(P2-P1) for the quadratic.
		if(m_Turning)
		{
			float d = 1.0f - m_BT;
			
			
			Vector3 dir;
			if(!m_Cubic)
			{
				dir = 2.0f * d * (m_Control2 - m_Control1) + 2.0f * m_BT * (m_Control3 - m_Control2);
			}
			else
			{
				dir = 3.0f * d * d * (m_Control2 - m_Control1) + 6.0f * d * m_BT * (m_Control3 - m_Control2) + 3 * m_BT * m_BT * ( m_Control4 - m_Control3 );
			}
			dir.Normalize();
			return dir;
		}
		Vector3 ret = m_CurrentNode.transform.position - m_PrevNode.transform.position;
		ret.Normalize();
		
		return ret;
	}
	/// <summary>
	/// Takes both list nodes off their edges.
	/// </summary>
	public void Destroy()
	{
		if(m_Edge!=null)
		{
			m_Edge.RemoveCar(m_EdgePos);
		}
		RemoveTemporaryBlockage();
	}

	/// <summary>
	/// Marks the car on the reverse edge at 1 - m_T because that edge runs the other way: m_T 0.3
	/// becomes 0.7. Any earlier blockage is removed first so the temp node is never in two lists.
	/// </summary>
	public void InsertTemporaryBlockageOnOtherSideOfTheRoad()
	{
		if(m_EdgeTemp!=null)
		{
			RemoveTemporaryBlockage();
		}
		m_EdgeTemp = m_CurrentNode.GetEdgeTo(m_PrevNode);
		if(m_EdgeTemp !=null)
		{
			m_EdgeTemp.AddCarMiddle(1.0f - m_T, m_EdgePosTemp);
		}
	}
	
	public void RemoveTemporaryBlockage()
	{
		if(m_EdgeTemp!=null)
		{
			m_EdgeTemp.RemoveCar(m_EdgePosTemp);
			m_EdgeTemp = null;
		}
	}

	
	/// <summary>
	/// Returns _navNext at once if it is an exit of m_CurrentNode that passes the avoid, null and
	/// m_DoNotUse checks; the parking and door checks do not apply to it. Otherwise exits are
	/// weighted toward the current heading: reversals (dot at or below -0.99) are dropped, and
	/// exits within about 25 degrees of straight ahead (dot above 0.9) go in five times. With one
	/// straight exit and two side roads the list has seven entries and the straight one wins 5
	/// times in 7.
	/// </summary>
	public TrafficNode PickNextNode(TrafficNode _navNext,TrafficNode _avoid = null)
	{
	
		Vector3 dir = m_CurrentNode.transform.position - m_PrevNode.transform.position;
		dir.Normalize();
		
		List<TrafficNode> weighted = new List<TrafficNode>();
		int validChoices = 0;
		bool isDeadEndStreet = false;
		for (int i=0; i<m_CurrentNode.m_Next.Count; i++)
		{
			TrafficNode t = m_CurrentNode.m_Next[i];
			if(t == _avoid || t == null)
				continue;
			if(t.m_DoNotUse)
				continue;
			if(t == _navNext)
				return t;
			if(t.m_ParkingDeadEnd)
				continue;
			if(t.CheckForDoor())
				continue;
			Vector3 newdir = t.transform.position - m_CurrentNode.transform.position;
			newdir.Normalize();
			float dot = Vector3.Dot(dir,newdir);
			if(dot > -0.99f )
			{
				validChoices++;
				weighted.Add(t);
				if(dot>0.9f)
				{
					weighted.Add(t);
					weighted.Add(t);
					weighted.Add(t);
					weighted.Add(t);
				}
			}
			else if(m_PrevNode == t)
			{
				// Only the road just came from, rejected as a reversal, marks a dead end; it
				// becomes the fallback.
				isDeadEndStreet = true;
			}

		}
		
		// Reached only when _navNext was given but not returned from the loop.
		if(_navNext!=null)
		{
			Debug.LogError(m_CurrentNode +" never found navnode"+_navNext+" from cn: "+m_CurrentNode+" pn: "+ m_PrevNode );
		}
		if(weighted.Count>0)
		{
			// A single candidate is returned without drawing from the car's random sequence.
			if(validChoices == 1)
				return weighted[0];
			int idx = m_Owner.GetNextRand() % weighted.Count;
			if(DebugOptions.ms_DebugNetEnabled)
			{
				m_Owner.Log(m_Owner.name + " choose node  "+idx+" is "+weighted[idx]+" choices "+validChoices);
			}
			return weighted[idx];
		}
		// No forward choice: turn back along the road at a dead end, or return null.
		if(isDeadEndStreet)
		{
			return m_PrevNode;
		}
		return null;
	}

	/// <summary>
	/// Returns 22 when the leg runs diagonally (|x*z| above 0.3; a 45 degree leg gives 0.5, an
	/// axis-aligned one 0) or when any other neighbour of m_CurrentNode, from m_Next or m_Previous,
	/// lies more than about 107 degrees from the heading (dot below -0.3). Otherwise it returns 15.
	/// </summary>
	float CalcStoppingDistance()
	{
		// we're lazy so just zap round the junctions in general
		Vector3 dir = m_CurrentNode.transform.position - m_PrevNode.transform.position;
		dir.Normalize();
		float test = dir.x*dir.z;
		if(Mathf.Abs(test)>0.3f)
		{
			return 22.0f;
		}
		List<TrafficNode> others = new List<TrafficNode>();
		foreach (var t in m_CurrentNode.m_Next)
		{
			if(t!=m_PrevNode && t!=null )
			{ others.Add(t);
			}
		}
		foreach (var t in m_CurrentNode.m_Previous)
		{
			if(t!=m_PrevNode  && t!=null) 
			{ others.Add(t);
			}
		}
		
		foreach (var t in others)
		{
			
			Vector3 outdir2 = t.transform.position - m_CurrentNode.transform.position;
			outdir2.Normalize();
			float dot = Vector3.Dot(outdir2,dir);
			if(dot<-0.3f)
			{
				return 22.0f;
			}
		}
		return  15.0f;
	}
	/// <summary>
	/// A null pick leaves any earlier m_CacheNext in place.
	/// </summary>
	public void PrePickNextNode(TrafficNode _nextNav)
	{
		TrafficNode newnext = PickNextNode(_nextNav);
		if(newnext!=null)
		{
			if(DebugOptions.ms_DebugEnabled)
			{m_Owner.Log (" set cachedNext to(PrePickNextNode) "+ newnext +" cn "+ m_CurrentNode+" "+Utils.GetStackTrace(4));
			}
			m_CacheNext = newnext;
		}
	}

	/// <summary>
	/// Uses m_CacheNext if it is set and differs from m_CurrentNode, otherwise PickNextNode. On
	/// success it shifts the nodes forward and moves m_EdgePos from the old edge's list to the new
	/// one with AddCar. It then recomputes length, lookahead, m_NextTurn and stopping distance, and
	/// picks the node after. It returns false with the state unchanged when no node is found.
	/// </summary>
	public bool AdvanceNode(TrafficNode _nextNav)
	{
		TrafficNode newNext;
		bool cached = false;

		if(DebugOptions.ms_DebugEnabled)
		{
			m_Owner.Log("about to advance node from "+m_CurrentNode+" cache "+m_CacheNext+" dist to junc "+ DistFromNextNode()+" stopping dist "+m_StoppingDistance);
		}
		if(m_CacheNext!=null && m_CacheNext!= m_CurrentNode )
		{
			cached = true;
			newNext = m_CacheNext;
			m_CacheNext = null;
			if(DebugOptions.ms_DebugEnabled)
			{
				m_Owner.Log(" advance node from "+m_CurrentNode+"Set m_CacheNext null "+m_CacheNext);
			}
		}
		else
		{
			if(m_CacheNext == m_CurrentNode && m_CacheNext!=null )
			{
				m_Owner.Log(" Emergecy fix for bad cached next node (next is same as current)"+ m_CurrentNode);
			}
			// There wasnt a good cached connection to use
			// because we are aiming towards a node, likely a junciton
			// we DONT test to see if we're heading towards it, because weighted choice will dictate whether
			// we stay on the road we're heading towards or pick another direction
			// find all roads that extend from here, weighted towards the current heading, pick one at random
			// but with some biasing
			newNext = PickNextNode(_nextNav);
		}
		// OK, now advance
		if(newNext != null )
		{
			m_PrevNode = m_CurrentNode;
			m_CurrentNode = newNext;
			TrafficEdge newEdge = m_PrevNode.GetEdgeTo(m_CurrentNode);
			if(m_Edge!=null)
			{
				m_Edge.RemoveCar(m_EdgePos);
			}
			m_Edge = newEdge;
			if(m_Edge!=null)			
			{
				if(DebugOptions.ms_DebugEnabled)
				{
					m_Owner.Log(m_Owner+"AdvanceNode: Add to edge From: "+m_Edge.m_StartNode+" end: "+m_Edge.m_EndNode);
				}
				m_Edge.AddCar(m_EdgePos);
			}
			Vector3 dist = m_CurrentNode.transform.position - m_PrevNode.transform.position;
			if ( dist.magnitude < 0.05f)
			{
				VelleZo.LogErrorSQL(" error traffic nodes ontop of each other cn: "+m_CurrentNode+" m_PrevNode "+m_PrevNode+" cn pos: "+m_CurrentNode.transform.position+" using cached "+cached);
				m_Owner.Log (" error traffic nodes ontop of each other cn: "+m_CurrentNode+" m_PrevNode "+m_PrevNode+" cn pos: "+m_CurrentNode.transform.position+" using cached "+cached);
			}
			float mag = dist.magnitude;
			m_LenRecip = 1.0f / mag;
			m_Len = mag;
			// A 10 m leg gives 5 m lookahead and m_NextTurn 0.5; a 30 m leg gives 8 m and about
			// 0.733.
			m_LookAhead = Mathf.Min(8.0f,mag *0.5f);
			m_NextTurn = 1.0f - m_LookAhead * m_LenRecip;
			m_StoppingDistance = CalcStoppingDistance();

			PrePickNextNode(null);
			// Only a node with more than two junctions is tested; if the leg after it runs within
			// about 25 degrees of this one, m_NextTurn = 1 makes Advance pass that node straight
			// on without a curve.
			if(m_CacheNext!=null && m_CacheNext.JunctionCount()>2 ) // only consider the angle if it's a real juction, not a dead end
			{

				Vector3 dist2 = m_CacheNext.transform.position - m_CurrentNode.transform.position;
				float mag2 = dist2.magnitude;
				// dist was the raw leg vector; scaling by m_LenRecip makes it unit length to match
				// dist2.
				dist*= m_LenRecip;
				dist2*= (1.0f/mag2);
				
				float testDot = Vector3.Dot(dist,dist2);
				if(testDot>0.9f )
				{
					m_NextTurn = 1.0f;
				}

			}
			return true;
		}
		// no next one!
		return false;
	}
	/// <summary>
	/// Fills the cache when there is no real choice: a node with one exit, or with two exits of
	/// which one is m_PrevNode. A pick that is a parking dead end or marked do-not-use is cleared
	/// again; other cases leave the cache unchanged.
	/// </summary>
	void SetCachedNextIfNoChoices()
	{
		if(m_CurrentNode.m_Next.Count == 1)
		{
			m_CacheNext = m_CurrentNode.m_Next[0];
			if(DebugOptions.ms_DebugEnabled)
			{				
				m_Owner.Log (" set cachedNext to(SetCachedNextIfNoChoices) "+ m_CacheNext +" cn "+ m_CurrentNode+" "+Utils.GetStackTrace(4));
			}
		}
		else if(m_CurrentNode.m_Next.Count == 2)
		{
			if(m_CurrentNode.m_Next[0] == m_PrevNode)
			{
				m_CacheNext = m_CurrentNode.m_Next[1];
				if(DebugOptions.ms_DebugEnabled)
				{						
					m_Owner.Log (" set cachedNext to(2 choices 1 is u turn) "+ m_CacheNext +" cn "+ m_CurrentNode+" "+Utils.GetStackTrace(4));
				}
			}
			else if(m_CurrentNode.m_Next[1] == m_PrevNode)
			{
				m_CacheNext = m_CurrentNode.m_Next[0];

				if(DebugOptions.ms_DebugEnabled)
				{						
					m_Owner.Log (" set cachedNext to(2 choices 1b is u turn) "+ m_CacheNext +" cn "+ m_CurrentNode+" "+Utils.GetStackTrace(4));
				}
			}

		}
		if(m_CacheNext!=null)
		{
			if(m_CacheNext.m_ParkingDeadEnd || m_CacheNext.m_DoNotUse)
			{
				m_CacheNext = null;
				if(DebugOptions.ms_DebugEnabled)
				{	
					m_Owner.Log(" SetCachedNextIfNoChoices clear because parking/donotuse "+m_CurrentNode+"Set m_CacheNext null "+m_CacheNext );
				}
			}

		}
	}
	/// <summary>
	/// Approximates the quadratic curve length by summing chords at t steps of 0.1 in the XZ plane,
	/// with y zeroed. The start point comes from m_Control1..3 and the later points from p0..p2;
	/// Advance passes the same controls, so they agree.
	/// </summary>
	float BezierLen( Vector3 p0,  Vector3 p1,  Vector3 p2)
	{
		float _start_t = 0;
		float ret = 0;
		float d = 1.0f - _start_t;
		
		Vector3 prev ;
	
		d = 1.0f - _start_t;
		prev = d * d * m_Control1 + 2.0f * d *_start_t * m_Control2 + _start_t * _start_t * m_Control3;
		prev.y = 0;
		
		for (_start_t = 0.1f; _start_t <= 1.0f; _start_t+=0.1f) 
		{
			d = 1.0f - _start_t;
			
			
			Vector3 pos = d * d * p0 + 2.0f * d *_start_t * p1 + _start_t * _start_t * p2;
			pos.y = 0.0f;
			ret +=  (pos-prev).magnitude;
			prev = pos;
		}
		return ret;
	}
	/// <summary>
	/// Debug drawing of the control points and the same ten chords in alternating colours.
	/// </summary>
	public void DrawBezierLen(Vector3 p0, Vector3 p1,Vector3 p2)
	{
		
		VelleZo.DrawCircleP(m_Control1,0.1f,Color.red,DebugLineType.VehicleNav,10);
		VelleZo.DrawCircleP(m_Control2,0.1f,Color.green,DebugLineType.VehicleNav,10);
		VelleZo.DrawCircleP(m_Control3,0.1f,Color.blue,DebugLineType.VehicleNav,10);
		float _start_t = 0;
		
		float d = 1.0f - _start_t;
		Vector3 prev = d * d * m_Control1 + 2.0f * d *_start_t * m_Control2 + _start_t * _start_t * m_Control3;
		bool red = true;
		for (_start_t = 0.1f; _start_t <= 1.0f; _start_t+=0.1f) 
		{
			d = 1.0f - _start_t;
			
			
			Vector3 pos = d * d * p0 + 2.0f * d *_start_t * p1 + _start_t * _start_t * p2;
			
			VelleZo.DrawLineP(pos, prev, red? Color.red:Color.white,DebugLineType.VehicleNav,10);
			prev = pos;
			red = !red;
		}
	}
	/// <summary>
	/// Metres become a parameter step: a 12 m curve advanced 3 m gains 0.25 of m_BT. Past 1 the
	/// turn ends, the cubic flag and speed reset, and m_T is put at the lookahead fraction on the
	/// new leg, where the curve's end point was placed; any m_BT beyond 1 is dropped.
	/// </summary>
	public void AdvanceOnBezier(float _dist)
	{
		if(DebugOptions.ms_DebugEnabled)
		{
			float _start_t = 0;
			
			Vector3 p0 = GetBezierPos(_start_t);
			for (_start_t = 0; _start_t <= 1.01f; _start_t+=0.1f) 
			{
				Vector3 pos = GetBezierPos(_start_t);
				VelleZo.DrawLine(pos + Vector3.up, p0 + Vector3.up,Color.blue,DebugLineType.Vehicles);
				p0 = pos;
			}
		}
		m_BT += _dist / m_BezLen;
		if(m_BT>1.0f)
		{ m_SpeedMult = 1.0f;
			m_Turning =false;
			m_Cubic = false;
			m_T = m_LookAhead * m_LenRecip;
		}
	}
	public bool MostlyThroughJunction()
	{
		if(m_Turning && m_BT>0.75f)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// Metres travelled on the leg, or 0 while turning.
	/// </summary>
	public float DistFromPrevNode()
	{
		if(m_Turning)
		{
			return 0;
		}
		return m_T/m_LenRecip;
	}
	/// <summary>
	/// Signed projection of the car's offset from m_CurrentNode onto the leg direction; negative
	/// while the car is still short of the node.
	/// </summary>
	public float RealDistToNextNode(Transform _car)
	{ 
		 Vector3 carpos = _car.position - m_CurrentNode.transform.position;
		Vector3 dir = m_CurrentNode.transform.position - m_PrevNode.transform.position;
		dir.Normalize();
		float dot = Vector3.Dot(carpos,dir);
		return dot;

	}
	public float DistFromNextNode()
	{
		// On a curve m_T is not maintained, so the straight-line distance to the node is used
		// instead.
		if(m_Turning)
		{
			float ret = (m_CurrentNode.transform.position - m_Owner.transform.position).magnitude;
			return ret;

		}
		return (1.0f -m_T)/m_LenRecip;
	}
	/// <summary>
	/// If this car has passed the car in front in the edge list, its node moves to just after that
	/// car. The other car's fraction is read through GetTForComparison with this list node, so it
	/// is measured in this list's direction. Only one swap happens per call.
	/// </summary>
	public void CheckEdgePos()
	{
		if(m_EdgePos!=null && m_EdgePos.Next!=null && m_T>m_EdgePos.Next.Value.m_FollowerA.GetTForComparison(m_EdgePos) )
		{
			LinkedListNode<CarAI> other  = m_EdgePos.Next;
			m_Edge.m_CarsOnRoad.Remove(m_EdgePos);
			m_Edge.m_CarsOnRoad.AddAfter(other,m_EdgePos);
		}
	}
	/// <summary>
	/// Returns the fraction measured in the direction of the list that _edgePos belongs to: m_T for
	/// the main edge, 1 - m_T for the reverse blockage edge.
	/// </summary>
	public float GetTForComparison(LinkedListNode<CarAI>_edgePos)
	{
		if(_edgePos.List == m_EdgePos.List)
		{
			return m_T;
		}
		if(_edgePos.List == m_EdgePosTemp.List)
		{
			return 1.0f -m_T;
		}
		Debug.LogError(m_Owner.name +" our linked list points to this car but it doesnt point back" +_edgePos.Value.name);
		return m_T;

	}
	/// <summary>
	/// A car with cars ahead in its list gets the first one not ignored. At the end of the list
	/// with an edge, the first car on each edge leaving the end node is compared by distance and
	/// the nearest wins. Edges leading back to the start node count only as u-turn cars once the
	/// car is turning or near m_NextTurn. With no edge, the edge toward m_CacheNext is searched
	/// from its first car.
	/// </summary>
	public CarAI GetNextCar(LinkedListNode<CarAI> _edgePos, TrafficEdge _edge, out bool _isUTurnCar)
	{
		
		// can return null
		_isUTurnCar = false;
		if(_edgePos == null)
		{
			Debug.LogError(" why is cars edgepos null");
			return null;
		}
		if(_edgePos.Next == null)
		{
			if(_edge!=null)
			{
				// next car is at end of edge, locate it and look away from here
				// score is distance, we discard those in oppsoite direction, and pick nearest
				float distSq = float.MaxValue;
				CarAI best = null;
				CarAI bestUTurn = null;
				// Stays true only if every exit leads back to the start node or to a parking dead
				// end, in which case the u-turn car is returned and flagged.
				bool junctionClear = true;
				Vector3 posA = _edgePos.Value.CarPosForCollisionCheck();
				TrafficNode junction = _edge.m_EndNode;
				for (int i=0; i<junction.m_Next.Count;i++)
				{
					// m_Edges is indexed in step with m_Next.
					TrafficEdge e = junction.m_Edges[i];
					if(e!=null )
					{
						if( e.m_EndNode != _edge.m_StartNode && e.m_EndNode.m_ParkingDeadEnd == false  )
						{
							junctionClear =false;
						}

						if(e.m_CarsOnRoad != null && e.m_CarsOnRoad.Count>0 && !e.m_CarsOnRoad.First.Value.IgnoreMeWhenDriving (m_Owner))
						{
						float distToCar = (posA-e.m_CarsOnRoad.First.Value.CarPosForCollisionCheck()).magnitude;
						if(distToCar< distSq)
						{
							if(e.m_EndNode == _edge.m_StartNode)
							{
								// Within 0.1 of the turn point: with m_NextTurn 0.8 this starts at
								// m_T 0.7.
								if(m_Turning || m_T > m_NextTurn - 0.1f)
								{
									if(_edgePos.Next== null) // we're coming to the end junction so definitely check the first, otherwise bailout
									{
									bestUTurn = e.m_CarsOnRoad.First.Value;
									}
								}
								// don't u turn at that end of the street please
							}
							else
							{
								distSq = distToCar;
								best = e.m_CarsOnRoad.First.Value;
							}
						}
						}
					}
				}
				if (junctionClear)
				{
					_isUTurnCar = true;
					return bestUTurn;
				}
				return best;
				}
			else
			{
				if(m_CacheNext!=null)
				{
					TrafficEdge thisedge=m_CurrentNode.GetEdgeTo(m_CacheNext);
					if(thisedge==null || thisedge.m_CarsOnRoad==null || thisedge.m_CarsOnRoad.First==null)
					{
						return null;
					}
					LinkedListNode<CarAI> node = thisedge.m_CarsOnRoad.First;
					while(node!=null && node.Value.IgnoreMeWhenDriving(m_Owner))
						node = node.Next;
					if(node!=null)
						return node.Value;
					return null;
				}
				else
				{	return null;
				}
			}
		}
		else
		{
			LinkedListNode<CarAI> node = _edgePos.Next;
			while(node!=null && node.Value.IgnoreMeWhenDriving(m_Owner))
				node = node.Next;
			if(node!=null)
				return node.Value;
			return null;
			
		}
	}
	
	/// <summary>
	/// Mirror of GetNextCar looking back. At the head of the list it compares the last car of each
	/// other edge at the start node and keeps the nearest by distance; otherwise it walks back past
	/// ignored cars.
	/// </summary>
	public CarAI GetPrevCar(LinkedListNode<CarAI> _edgePos, TrafficEdge _edge)
	{
		if(_edgePos == null)
		{
			Debug.LogError(" why is cars edgepos null");
			return null;
		}
		// look back behind, 

		LinkedListNode<CarAI> prev = _edgePos.Previous;
	
		if(prev == null && _edge!=null)
		{		float distSq = float.MaxValue;
			CarAI best = null;
			
			Vector3 posA = _edgePos.Value.CarPosForCollisionCheck();

			TrafficNode junction = _edge.m_StartNode;
			for (int i=0; i<junction.m_Next.Count;i++)
			{
				TrafficEdge e = junction.m_Edges[i];

				if(e!=null && e!= _edge  && e.m_CarsOnRoad != null && e.m_CarsOnRoad.Count>0 && !e.m_CarsOnRoad.Last.Value.IgnoreMeWhenDriving (m_Owner) )
				{
					float distToCar = (posA-e.m_CarsOnRoad.Last.Value.CarPosForCollisionCheck()).magnitude;
					if(distToCar< distSq)
					{
						distSq = distToCar;
						// The distance is measured to the Last car, which is the one stored.
						best = e.m_CarsOnRoad.Last.Value;
					}
					
				}
			}
			return best;
		}
		while(prev!=null && prev.Value.IgnoreMeWhenDriving(m_Owner))
			prev = prev.Previous;
		if(prev!=null)
			return prev.Value;
		return null;
	}
	/// <summary>
	/// _dist carries the best distance so far; _dist and _car change only when this car's neighbour
	/// is closer. For a u-turn car the remaining length of this leg and the other car's travelled
	/// length on its leg are added, minus 5, floored at 0. Example: 40 m leg at m_T 0.75 adds 10,
	/// other 20 m leg at 0.5 adds 10, direct 6 m gives 21.
	/// </summary>
	public bool CarWithin(ref float _dist, out CarAI _car)
	{ 
		_car = null;
		bool utcar;

		// if NULL searches downstream for nearest
		CarAI nextCar = GetNextCar(m_EdgePos,m_Edge,out utcar);
		if(nextCar == null)
		{
			return false;
		}
		Vector3 dif = m_Owner.CarPosForCollisionCheck() - nextCar.CarPosForCollisionCheck();
		float dist = dif.magnitude;
		if(utcar)
		{
			dist += m_Len * (1.0f - m_T);
			dist += nextCar.m_FollowerA.m_Len * (nextCar.m_FollowerA.m_T);
			dist -= 5.0f;
			if(dist<0)
			{
				dist = 0;
			}
		}
		if(dist<_dist)
		{VelleZo.DrawLine(m_Owner.CarPosForCollisionCheck(), nextCar.CarPosForCollisionCheck(), Color.yellow, DebugLineType.Vehicles);
			_dist = dist;
			_car = nextCar;
			return true;
		}
		VelleZo.DrawLine(m_Owner.CarPosForCollisionCheck(), nextCar.CarPosForCollisionCheck(), Color.green, DebugLineType.Vehicles);
		return false;
	}
	/// <summary>
	/// Same check backwards; only _dist is updated.
	/// </summary>
	public bool CarWithinBehind(ref float _dist)
	{ 
		CarAI prev = GetPrevCar(m_EdgePos,m_Edge);
		if(prev == null)
		{
			return false;
		}
		Vector3 dif = m_Owner.CarPosForCollisionCheck() - prev.CarPosForCollisionCheck();
		float dist = dif.magnitude;
		if(dist<_dist)
		{
			VelleZo.DrawLine(m_Owner.CarPosForCollisionCheck(), prev.CarPosForCollisionCheck()+Vector3.up*2, Color.yellow, DebugLineType.Vehicles);
			_dist = dist;
			return true;
		}
		VelleZo.DrawLine(m_Owner.CarPosForCollisionCheck(), prev.CarPosForCollisionCheck()+Vector3.up*2, Color.green, DebugLineType.Vehicles);
		return false;
	}

	/// <summary>
	/// Same test as CarWithin but through the blockage node on the reverse edge, with no u-turn
	/// adjustment.
	/// </summary>
	public bool CarWithinOSR(ref float _dist,out CarAI _retCar)
	{ 
		if(m_EdgePosTemp == null)
		{
			Debug.LogError(" how are we turning with a null edgepostemp",m_Owner.gameObject);
		}
		bool dummy;
		_retCar  =  GetNextCar(m_EdgePosTemp,m_EdgeTemp,out dummy);
		if(_retCar !=null)
			VelleZo.DrawSphere(_retCar.transform.position, 5.0f, Color.red, DebugLineType.Vehicles);
		if(_retCar == null)
		{
			
			return false;
		}
		Vector3 dif = m_Owner.CarPosForCollisionCheck() - _retCar.CarPosForCollisionCheck();
		float dist = dif.magnitude;
		if(dist<_dist)
		{
			VelleZo.DrawLine(m_Owner.CarPosForCollisionCheck(), _retCar.CarPosForCollisionCheck(), Color.cyan, DebugLineType.Vehicles);
			_dist = dist;
			return true;
		}
		VelleZo.DrawLine(m_Owner.CarPosForCollisionCheck(), _retCar.CarPosForCollisionCheck(), Color.blue, DebugLineType.Vehicles);
		return false;
	}
	/// <summary>
	/// Backward check through the blockage node on the reverse edge.
	/// </summary>
	public bool CarWithinBehindOSR(ref float _dist,out CarAI _retCar)
	{ 
		_retCar = null;
		if(m_EdgePosTemp == null)
		{
			Debug.LogError(" how are we turning with a null edgepostemp",m_Owner.gameObject);
		}
		_retCar = GetPrevCar(m_EdgePosTemp,m_EdgeTemp);
		if(_retCar !=null)
			VelleZo.DrawSphere(_retCar.transform.position, 5.0f, Color.green, DebugLineType.Vehicles);
		if(_retCar == null)
		{
			return false;
		}
		Vector3 dif = m_Owner.CarPosForCollisionCheck() - _retCar.CarPosForCollisionCheck();
		float dist = dif.magnitude;
		if(dist<_dist)
		{
			VelleZo.DrawLine(m_Owner.CarPosForCollisionCheck(), _retCar.CarPosForCollisionCheck(), Color.cyan, DebugLineType.Vehicles);
			_dist = dist;
			return true;
		}
		VelleZo.DrawLine(m_Owner.CarPosForCollisionCheck(), _retCar.CarPosForCollisionCheck(), Color.blue, DebugLineType.Vehicles);
		return false;
	}

	/// <summary>
	/// Main per-step movement. While turning it only moves along the curve and returns false.
	/// Otherwise it advances m_T, reorders the edge list, and past m_NextTurn it moves to the next
	/// node and starts a curve, or takes a straight pass or a dead-end turnaround. It returns true
	/// when the car moved onto a new node.
	/// </summary>
	public bool Advance(float _dist, TrafficNode _nextNav)
	{
		bool advnode = false;
		if(m_Turning)
		{
			if(DebugOptions.ms_DebugEnabled)
			{
				VelleZo.DrawLine(m_Control1, m_Control1 + Vector3.up*10.0f , Color.yellow, DebugLineType.Vehicles);
				VelleZo.DrawLine(m_Control2, m_Control2 + Vector3.up*10.0f ,Color.magenta, DebugLineType.Vehicles);
				VelleZo.DrawLine(m_Control3, m_Control3 + Vector3.up*10.0f , Color.blue, DebugLineType.Vehicles);
			}
			AdvanceOnBezier(_dist);
			return false;
		}
		m_T += _dist * m_LenRecip;
		CheckEdgePos();
		float previousNextTurn = m_NextTurn;
		if(m_T>m_NextTurn)
		{
			 // Distance beyond the turn point carried into the curve: m_T 0.85, m_NextTurn 0.8 on
			 // a 20 m leg gives 1 m.
			 _dist = (m_T - m_NextTurn)/m_LenRecip;

			Vector3 prevDir = m_CurrentNode.transform.position - m_PrevNode.transform.position;
			prevDir.Normalize();
			Vector3 prevRight = -new Vector3 (prevDir.z, 0, -prevDir.x);
			m_Control1 = m_Owner.transform.position;
			// The curve starts at the car but at the node's height.
			m_Control1 .y = m_CurrentNode.transform.position.y;
			TrafficNode original = m_PrevNode;
			if(AdvanceNode(_nextNav))
			{
				advnode = true;
				// work out type of corner
				Vector3 newDir = m_CurrentNode.transform.position - m_PrevNode.transform.position;
				newDir.Normalize();
				float dot = Vector3.Dot(prevDir,newDir);
				// Below 1 a curve was planned; at 1 (straight continuation) the else branch just
				// carries the overshoot.
				if(previousNextTurn<1.0f)
				{
					// avoid the u turn annoyance state
					m_TurnSize = (-dot + 1.0f) * 0.5f;
					m_SpeedMult = dot * 0.4f + 0.6f;
					if(m_CurrentNode.m_ParkingDeadEnd) // crawl into parking spots
					{
						m_SpeedMult *= 0.5f;
					}
					float BezLen = 3.0f;
					Vector3 turnDir = Vector3.Cross(prevDir,newDir);
					// Going from +z to +x the cross product's y is +1, a right turn seen from
					// above.
					if(turnDir.y>0)
					{
						m_RightTurn = true;
					}
					else
					{
						m_RightTurn = false;
					}
					// AdvanceNode returned the node just left, a dead-end reversal: the curve
					// bends round the dead-end node (m_Control2) and ends in the lane on the way
					// back.
					if(original == m_CurrentNode)
					{
						// special case for when we did a u turn from a dead end node
						Vector3 newRight = - new Vector3 (newDir.z, 0, -newDir.x);
						m_Control3 = Vector3.Lerp(m_PrevNode.transform.position,m_CurrentNode.transform.position,m_LookAhead * m_LenRecip) + newRight * m_RoadWidth;
						m_Control2 = m_PrevNode.transform.position;
						if(DebugOptions.ms_DebugEnabled)
						{
							m_Owner.Log("m_Control3="+m_Control3+" dead end  m_PrevNode:" + m_PrevNode+" m_CurrentNode "+m_CurrentNode+" m_LookAhead "+m_LookAhead+" m_LenRecip "+m_LenRecip+"m_Control1="+m_Control1);
							m_Owner.Log("m_Control2="+m_Control2+" dead end  m_PrevNode:" + m_PrevNode+" m_CurrentNode "+m_CurrentNode+" m_LookAhead "+m_LookAhead+" m_LenRecip "+m_LenRecip+"m_Control1="+m_Control1);
						}
					}
					else if(m_CurrentNode.m_OneWay || m_CurrentNode.m_ParkingDeadEnd)
					{
						// special case to handle turning into a one way
						if(m_PrevNode.m_OneWay || m_PrevNode.m_ParkingDeadEnd)
						{

							m_Control2 = m_PrevNode.transform.position;
							m_Control3 = Vector3.Lerp(m_PrevNode.transform.position,m_CurrentNode.transform.position,m_LookAhead * m_LenRecip);

							if(DebugOptions.ms_DebugEnabled)
							{
								m_Owner.Log("OWa m_Control3="+m_Control3+" to one way  m_PrevNode:" + m_PrevNode+" m_CurrentNode "+m_CurrentNode+" m_LookAhead "+m_LookAhead+" m_LenRecip "+m_LenRecip+"m_Control1="+m_Control1);
							}
						}
						else
						{
							m_Cubic = true;
							m_Control2 = m_Control1  + prevDir * BezLen;
							
							m_Control4 = Vector3.Lerp(m_PrevNode.transform.position,m_CurrentNode.transform.position,m_LookAhead * m_LenRecip);
							m_Control3 = m_Control4 - newDir * BezLen;
							if(DebugOptions.ms_DebugEnabled)
							{
								m_Owner.Log("OWb m_Control3="+m_Control3+" to one way  m_PrevNode:" + m_PrevNode+" m_CurrentNode "+m_CurrentNode+" m_LookAhead "+m_LookAhead+" m_LenRecip "+m_LenRecip+"m_Control1="+m_Control1);
							}
						}
					}
					else if(m_PrevNode.m_OneWay || m_PrevNode.m_ParkingDeadEnd)
					{
						// special casse to hadle turning from a one way
						Vector3 newRight = - new Vector3 (newDir.z, 0, -newDir.x);
						m_Cubic = true;
						m_Control2 = m_Control1  + prevDir * BezLen;

						 m_Control4 = Vector3.Lerp(m_PrevNode.transform.position,m_CurrentNode.transform.position,m_LookAhead * m_LenRecip) + newRight * m_RoadWidth;
						m_Control3 = m_Control4 - newDir * BezLen;
						if(DebugOptions.ms_DebugEnabled)
						{
							m_Owner.Log("m_Control3="+m_Control3+" leaving a one way  m_PrevNode:" + m_PrevNode+" m_CurrentNode "+m_CurrentNode+" m_LookAhead "+m_LookAhead+" m_LenRecip "+m_LenRecip+"m_Control1="+m_Control1);
						}
					}
					else
					{
						Vector3 newRight = - new Vector3 (newDir.z, 0, -newDir.x);
						m_Control3 = Vector3.Lerp(m_PrevNode.transform.position,m_CurrentNode.transform.position,m_LookAhead * m_LenRecip) + newRight * m_RoadWidth;
						if(DebugOptions.ms_DebugEnabled)
						{
							m_Owner.Log("m_Control3="+m_Control3+" calc intersection  m_PrevNode:" + m_PrevNode+" m_CurrentNode "+m_CurrentNode+" m_LookAhead "+m_LookAhead+" m_LenRecip "+m_LenRecip+"m_Control1="+m_Control1);
						}
						
						if ( !GetIntersectionXZ(m_Control1, prevDir,m_Control3, -newDir, out m_Control2) )
						{
						// err on the safe side and play by the rules
						if ( !GetIntersectionXZ(m_Control1, prevDir,m_Control3, -newDir, out m_Control2) )
						{
							// err on the safe side and play by the rules
							VelleZo.LogErrorSQL(" Failed Intersetion twice for turning junction m_Control1 "+m_Control1+" m_Control2"+m_Control2+" "+m_Control3+" dir1 "+prevDir+" dir2 "+newDir);
						}
						m_Control2 = m_PrevNode.transform.position;
						}
						Vector3 test = m_Control1 -m_Control2;
						// A corner point more than 40 m from the start, as with nearly parallel
						// lines, is replaced by the junction node.
						if(test.magnitude > 40.0f)
						{
							string msg = string.Empty;
							foreach (var r in AIWorld.Get().m_Mids)
							{
								msg = msg + " mid "+r;
							}
							Vector3 newRight2 = m_PrevNode.transform.position;
							m_Control2 = newRight2;
						}
					}
				}
				else
				{
					// Straight pass: the overshoot is measured in metres on the old leg, then
					// re-expressed on the new one. Old 20 m at m_T 1.05 gives 1 m; on a new 10 m
					// leg m_T becomes 0.1.
					if(!m_Turning && m_T>1.0f)
					{
						float overshoot = m_T - 1.0f;
						float overshootDist = (original.transform.position - m_PrevNode.transform.position).magnitude * overshoot;
						m_T = overshootDist * m_LenRecip;
						if(m_T>1.0f)
						{
							Debug.LogError(" managed to skip a whole road junction");
						}
					}
					else
					{
						m_T=0;
					}
				return true;
				}
				
				// Starts the curve: reset its parameter, measure it, and spend the leftover
				// distance on it.
				m_BT = 0.0f;
				m_BezLen = BezierLen(m_Control1,m_Control2,m_Control3);
				m_Turning = true;
				if(DebugOptions.ms_DebugEnabled)
				{	
					m_Owner.Log (" Start Turning prev: "+m_PrevNode+" m_CurrentNode:"+m_CurrentNode+"m_Control1="+m_Control1+"m_Control2="+m_Control2+"m_Control3="+m_Control3+"m_Control4="+m_Control4);
				}
				m_T = 0.0f;
				AdvanceOnBezier(_dist);
				return advnode;
			}
			else
			{
				// turning round a dead end
				m_Control3 = Vector3.Lerp(m_PrevNode.transform.position,m_CurrentNode.transform.position,m_T) - prevRight * m_RoadWidth;
				m_Control2 =m_CurrentNode.transform.position+prevDir * 4.0f;
				if(DebugOptions.ms_DebugEnabled)
				{
					m_Owner.Log("m_Control3="+m_Control3+" dead end 2  m_PrevNode:" + m_PrevNode+" m_CurrentNode "+m_CurrentNode+" m_LookAhead "+m_LookAhead+" m_LenRecip "+m_LenRecip+"m_Control1="+m_Control1);
				}
				TrafficNode o = m_CurrentNode ;
				m_CurrentNode = m_PrevNode;
				m_PrevNode = o;
				TrafficEdge newEdge = m_PrevNode.GetEdgeTo(m_CurrentNode);
				if(m_Edge!=null)
				{
				m_Edge.RemoveCar(m_EdgePos);
				}
				m_Edge = newEdge;
				if(m_Edge!=null)			
				{
					m_Edge.AddCar(m_EdgePos);
				}
			}
			m_BT = 0.0f;
			m_BezLen = BezierLen(m_Control1,m_Control2,m_Control3);
			m_Turning = true;
			if(DebugOptions.ms_DebugEnabled)
			{
				m_Owner.Log (" Start Turning prev: "+m_PrevNode+" m_CurrentNode:"+m_CurrentNode+"m_Control1="+m_Control1+"m_Control2="+m_Control2+"m_Control3="+m_Control3+"m_Control4="+m_Control4);
			}
			m_T = 0.0f;
			AdvanceOnBezier(_dist);
			return advnode;
		}

		if(m_T>1.0f)
		{
			
			_dist = (m_T - 1.0f)/m_LenRecip;
			advnode = true;
			m_T = 0.0f;
			
			m_T += _dist * m_LenRecip;
			if(m_T>1.0f)
			{
				Debug.LogError(" managed to skip a whole road junction");
			}
		}
		return advnode;
	}

	/// <summary>
	/// True with no cached next node or no edge toward it; otherwise the edge decides with
	/// AtLeastDistToCar at 15 m.
	/// </summary>
	public bool JunctionClear(CarAI _ai)
	{
		if(m_CacheNext == null)
			return true ;
		TrafficEdge e = m_CurrentNode.GetEdgeTo(m_CacheNext);
		if(e==null)
			return true;
		return e.AtLeastDistToCar(15.0f);
	}

	/// <summary>
	/// Reverses in place: swapping the nodes and mirroring m_T (0.3 becomes 0.7) keeps the same
	/// spot on the leg. The list node moves to the reverse edge at the new fraction, and the next
	/// node is picked afresh for the new heading.
	/// </summary>
	internal void Flip()
	{
		TrafficNode swap = m_CurrentNode;
		m_CurrentNode = m_PrevNode;
		m_PrevNode = swap;
		m_T = 1.0f-m_T;
		m_CacheNext = null;
		if(DebugOptions.ms_DebugEnabled)
		{
			m_Owner.Log(" Flip() cn "+m_CurrentNode+"Set m_CacheNext null "+m_CacheNext);
		}
		if(m_Edge!=null)
		{
			m_Edge.RemoveCar(m_EdgePos);
		}
		m_Edge = m_PrevNode.GetEdgeTo(m_CurrentNode);
		if(m_Edge!=null)
		{
			m_Edge.AddCarMiddle(m_T,m_EdgePos);
		}
		PrePickNextNode(null);
	}
}
