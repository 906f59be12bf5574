/*
 * NetworkedNode links scene objects into a directed graph of parents and children. Each child has
 * a ConnectionChain at the same index that holds the wire's waypoints. In the editor, a chain's
 * path is either generated by ground raycasts (AutoGen) or edited by hand through a linked list of
 * NetworkedNodeEditorConnection handles, and gizmos draw it. On Awake, shared line materials are
 * created once and each chain builds a LineRenderer under one common parent. At runtime, state
 * updates and timer values flow from a node to its children and into the INetworkedNode components
 * on those objects, and the timer value is exposed to the tracker UI.
 */
#pragma warning disable 168
#pragma warning disable 219

using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.ui.Tracker;
using UnityEngine;

//Place these on objects that you want to behave as part of the security/power network.
public class NetworkedNode : MonoBehaviour, ITrackerActivityTimerQuery, ITrackerQuery
{
	/// <summary>
	/// Implemented by other components on the same object. Awake collects them so that UpdateState
	/// and UpdateTimer can forward to each one.
	/// </summary>
	public interface INetworkedNode
	{
		void UpdateState(bool _sound);
		void UpdateTimer();
	}

	/// <summary>
	/// Used for both the start and end width of every runtime wire.
	/// </summary>
	private const float m_LineRendererWidth = 0.3f;

	/// <summary>
	/// Filled in Awake. While it is still null, UpdateState and UpdateTimer do nothing.
	/// </summary>
	private INetworkedNode[] m_INetworkedNode = null;

	/// <summary>
	/// Optional anchors where wires attach. When an anchor is null, GetINPoint and GetOUTPoint fall
	/// back to the node's own position.
	/// </summary>
	public Transform m_PowerConnectionIN;
	public Transform m_PoisonConnectionIN;
	public Transform m_PoisonConnectionOUT;
	/// <summary>
	/// When true, a poison wire leaves from m_PoisonConnectionIN and enters at
	/// m_PoisonConnectionOUT, so the two anchors swap roles.
	/// </summary>
	public bool m_FlipPoisonConnection = false;
	public Transform m_SecurityConnectionIN;

	public Light m_SpotLight = null;

	public List<NetworkedNode> m_Parents = new List<NetworkedNode>();
	/// <summary>
	/// m_Connections[i] is the wire to m_Children[i]. AddChild and RemoveChild keep the two lists
	/// index-aligned, and Awake builds no lines if their counts differ.
	/// </summary>
	public List<NetworkedNode> m_Children = new List<NetworkedNode>();
	public List<ConnectionChain> m_Connections = new List<ConnectionChain>();
	/// <summary>
	/// One wire from m_Owner to m_End. m_Points holds only the intermediate waypoints; the owner's
	/// OUT point and the end's IN point are added when drawing and rendering.
	/// </summary>
	[Serializable]
	public class ConnectionChain
	{
		public NetworkedNode m_Owner = null;
		public Transform m_End = null;
		public LineRenderer m_LineRenderer = null;
		public Transform m_EditingBits;
		/// <summary>
		/// Edit mode lasts exactly as long as the temporary handle parent created by EnableEdit
		/// exists.
		/// </summary>
		public bool m_IsEditing
		{
			get { return m_EditingBits != null; }
		}
		public NetworkedNodeEditorConnection m_FirstConnection;

		public List<Vector3> m_Points = new List<Vector3>();
		public bool m_ManuallyEditted = false;

		public ConnectionChain(Transform end, NetworkedNode _owner)
		{
			m_Owner = _owner;
			m_End = end;
		}

		/// <summary>
		/// Appends a copy of the last waypoint, or of the owner's position when the list is empty,
		/// so a new point starts stacked on the previous one.
		/// </summary>
		public Vector3 Add()
		{
			Vector3 p = m_Points.Count > 0 ? m_Points[m_Points.Count - 1] : m_Owner.transform.position;
			m_Points.Add(p);
			return p; //You get the new input here.
		}

		static Transform m_TEMP_LINE_CAMERA = null;

		/// <summary>
		/// Creates a temporary scene object with one handle child per waypoint, linked in order
		/// through m_Prev and m_Next, with m_FirstConnection as the head. GetEditingPoints later
		/// reads positions back through this list.
		/// </summary>
		public bool EnableEdit()
		{
			m_EditingBits = (new GameObject("TEMP_EditNetworkedNodeConnections")).transform;

			// A missing or empty list is seeded with one point, so there is always at least one
			// handle to drag.
			if(m_Points == null || m_Points.Count == 0)
			{
				m_Points = new List<Vector3>();
				Add();
			}

			NetworkedNodeEditorConnection last = null;
			for(int i=0; i<m_Points.Count; i++)
			{
				NetworkedNodeEditorConnection conn = CreatePoint(i);
				conn.transform.position = m_Points[i];
				if(last != null)
				{
					last.m_Next = conn;
					conn.m_Prev = last;
				}
				last = conn;
				if(i==0)
				{
					m_FirstConnection = conn;
				}
			}

			return true;
		}

		/// <summary>
		/// The handle is named after its index, is parented under m_EditingBits, and points back to
		/// this chain.
		/// </summary>
		NetworkedNodeEditorConnection CreatePoint(int i)
		{
			var manip = new GameObject(i.ToString());
			var conn = manip.AddComponent(typeof(NetworkedNodeEditorConnection)) as NetworkedNodeEditorConnection;
			conn.m_Owner = this;
			manip.transform.parent = this.m_EditingBits;
			return conn;
		}

		public void CreateNext(NetworkedNodeEditorConnection nnec)
		{
		}

		public void SaveEdit()
		{
		}

		public void Clear()
		{
			m_ManuallyEditted = false;
			m_Points.Clear();
		}

		/// <summary>
		/// Rebuilds the waypoints as an L-shaped route along the ground, from the owner's OUT point
		/// to the end's IN point, lowered by GetDepth. Any flat run at either end that lies above
		/// the node is then raised back to that node's height.
		/// </summary>
		public void AutoGen()
		{
			Clear();
			bool isUp = true;
			var start = GetGroundPoint(m_Owner.transform.position, out isUp);
			// Clear has already run at this point, so a chain without an end is left empty.
			if(m_End == null)
			{
				Debug.LogError(m_Owner.name + " AutoGen Fail because m_End==null ", m_Owner);
				return;
			}
			var end = GetGroundPoint(m_End.position, out isUp);

			start = GetGroundPoint(GetOUTPoint(m_Owner), out isUp);
			end = GetGroundPoint(GetINPoint(m_End), out isUp);
			var dx = start.x - end.x;
			var dz = start.z - end.z;
			m_Points.Add(start);
			// The first leg covers the axis with the smaller difference. Example: start (0,_,0)
			// and end (3,_,10) give |dx|=3 < |dz|=10, so the corner is (3,_,0): first 3 along x,
			// then 10 along z.
			if(Math.Abs(dx) < Math.Abs(dz))
			{
				m_Points.AddRange(GetPoints(start, GetGroundPoint(new Vector3(end.x, start.y, start.z), out isUp)));
			}
			else
			{
				m_Points.AddRange(GetPoints(start, GetGroundPoint(new Vector3(start.x, start.y, end.z), out isUp)));
			}
			// The second leg starts from the corner's ground point, because GetPoints always ends
			// with its end argument.
			m_Points.AddRange(GetPoints(m_Points[m_Points.Count-1], end));

			// Every point sinks by a depth that depends on the network type. For poison the depth
			// is 1, so y=5 becomes y=4.
			var depth = GetDepth();
			for(var i=0; i<m_Points.Count; i++)
			{
				var p = m_Points[i];
				p.y -= depth;
				m_Points[i] = p;
			}
			//Fixup The first and last points.
			float y = m_Points[0].y;
			// If the sunken start is still above the owner, the leading points at that exact
			// height are moved to the owner's height. The loop stops at the first point whose
			// height differs.
			if(m_Points[0].y > m_Owner.transform.position.y)
			{
				for(int i=0; i<m_Points.Count && m_Points[i].y == y; i++)
				{
					var v = m_Points[i];
					v.y = m_Owner.transform.position.y;
					m_Points[i] = v;
				}
			}
			
			y = m_Points[m_Points.Count-1].y;
			// The same correction is applied to the trailing points, relative to m_End.
			if(m_Points[m_Points.Count-1].y > m_End.position.y)
			{
				for(int i=m_Points.Count-1; i>=0 && m_Points[i].y == y; i--)
				{
					var v = m_Points[i];
					v.y = m_End.position.y;
					m_Points[i] = v;
				}
			}
		}

		/// <summary>
		/// Picks the anchor on the target according to which network component the owner, not the
		/// target, has. The checks run in the order poison (which respects the flip flag),
		/// security, power, and only the first matching type is tried. A missing anchor, or a
		/// target that is not a node, falls back to the target's position.
		/// </summary>
		Vector3 GetINPoint(Transform t)
		{
			var n = t.GetComponent<NetworkedNode>();
			if(n != null)
			{
				if(m_Owner.GetComponent<PoisonNetwork>() != null)
				{
					if(n.m_FlipPoisonConnection == false && n.m_PoisonConnectionIN != null)
					{
						return n.m_PoisonConnectionIN.position;
					}
					if(n.m_FlipPoisonConnection == true && n.m_PoisonConnectionOUT != null)
					{
						return n.m_PoisonConnectionOUT.position;
					}
				}
				else if(m_Owner.GetComponent<SecurityNetwork>() != null)
				{
					if(n.m_SecurityConnectionIN != null)
					{
						return n.m_SecurityConnectionIN.position;
					}
				}
				else if(m_Owner.GetComponent<PowerNetwork>() != null)
				{
					if(n.m_PowerConnectionIN != null)
					{
						return n.m_PowerConnectionIN.position;
					}
				}
			}
			return t.position;
		}

		/// <summary>
		/// Only poison nodes have a dedicated exit anchor, swapped by m_FlipPoisonConnection. Every
		/// other case leaves from the node's own position.
		/// </summary>
		Vector3 GetOUTPoint(NetworkedNode n)
		{
			if(n.GetComponent<PoisonNetwork>() != null)
			{
				if(n.m_FlipPoisonConnection == false && n.m_PoisonConnectionOUT != null)
				{
					return n.m_PoisonConnectionOUT.position;
				}
				if(n.m_FlipPoisonConnection == true && n.m_PoisonConnectionIN != null)
				{
					return n.m_PoisonConnectionIN.position;
				}
			}
			return n.transform.position;
		}

		/// <summary>
		/// Casts down over 200 units, starting 100 above v, against the Ground layer and takes the
		/// farthest hit, which is the lowest ground in that column. isUp is true when that surface
		/// is nearly level (normal dot up &gt; 0.99). With no hit, v is returned unchanged and isUp
		/// stays true.
		/// </summary>
		Vector3 GetGroundPoint(Vector3 v, out bool isUp)
		{
			Vector3 ret = v;
			isUp = true;
			var hits = Physics.RaycastAll(v + Vector3.up *100f, Vector3.down, 200f, 1 << LayerMaskSafe.NameToLayer("Ground"));
			hits = hits.OrderBy(h => h.distance).ToArray();
			if(hits.Length > 0)
			{
				ret = hits[hits.Length-1].point;

				isUp = Vector3.Dot(hits[hits.Length-1].normal, Vector3.up) > 0.99f;
			}
			return ret;
		}

		/// <summary>
		/// Walks from start toward end in horizontal steps of 2 units, sampling the ground. A level
		/// rise or drop of 0.1 or more emits a step made only of vertical and horizontal segments.
		/// Example: start (0,0,0), end (6,1,0), ground at 1 from x=4: the sample at x=4 adds
		/// (2,0,0), (4,0,0), (4,1,0), and then end is appended.
		/// </summary>
		List<Vector3> GetPoints(Vector3 start, Vector3 end)
		{
			var ret = new List<Vector3>();
			var isUp = true;
			var dp = end - start;
			var dist = dp.magnitude;
			var dy = Math.Abs(end.y - start.y);
			dp.y = 0;
			dp.Normalize();
			float RAY_LENGTH = 2f;

			var current = 0f;
			var lastHit = start;
			var testPoint = end;
			bool skipPrev = false;
			while(current < dist)
			{
				testPoint = GetGroundPoint(start + dp * current, out isUp);
				dy = Mathf.Abs(testPoint.y - lastHit.y);
				// Small changes and sloped surfaces keep the previous height, so ramps add no
				// points.
				if(dy < 0.1f || isUp == false)
				{
					testPoint.y = lastHit.y;
				}
				else
				{
					ret.Add(lastHit);
					if(skipPrev == false)
					{
						// Going down, the corner drops at the old position; going up, it rises at
						// the new position.
						if(testPoint.y < lastHit.y)
						{
							ret.Add(new Vector3(lastHit.x, testPoint.y, lastHit.z));
						}
						else
						{
							ret.Add(new Vector3(testPoint.x, lastHit.y, testPoint.z));
						}
					}
					else
					{
						// After a sloped sample, the corner is placed one step back along the walk
						// direction.
						ret.Add(testPoint - dp * RAY_LENGTH);
						skipPrev = false;
					}
					ret.Add(testPoint);
				}
				// Only level hits become the new reference height. A sloped hit sets skipPrev,
				// which changes the corner of the next step.
				if(isUp) // only update hit if we found one.
				{
					lastHit	= testPoint;
				}
				else
				{
					skipPrev = true;
				}
				current += RAY_LENGTH;
			}
			ret.Add(end);
			return ret;
		}

		/// <summary>
		/// Builds the runtime wire under t on layer 21. The rendered points are the owner's OUT
		/// point, then the stored waypoints, then the end's IN point.
		/// </summary>
		public void SetupLines(Transform t, Transform end)
		{
			// This is only logged; the wire is still built.
			if(this.m_EditingBits != null)
			{
				Debug.LogError("Running the game while a networked node is still in edit mode.");
			}
			m_End = end;

			var lineRenderer = new GameObject("LR");
			lineRenderer.transform.parent = t;
			lineRenderer.layer = 21;
			m_LineRenderer = lineRenderer.AddComponent(typeof(LineRenderer)) as LineRenderer;
			m_LineRenderer.sharedMaterial = GetMaterial();
			
			if(m_Points == null)
				m_Points = new List<Vector3>();
			List<Vector3> points = new List<Vector3>();
			points.Add(this.GetOUTPoint(m_Owner));
			if(m_Points != null)
			{
				for(int i=0; i<m_Points.Count; i++)
				{
					points.Add(m_Points[i]);
				}
			}
			points.Add(this.GetINPoint(m_End));

			// Because of i+=2 and i++, i advances by 3, from one original interior point to the
			// next after two insertions. Each corner gains points 0.1 before and after it.
			// Example: (0,0,0), (5,0,0), (5,0,5) gains (4.9,0,0) and (5,0,0.1). Inserting after
			// the corner first keeps points[i] on the corner for the second insert.
			for (int i = 1; i < points.Count - 1; i+=2, i++)
			{//this inserts points around a 90 degree bend for out line rendering wires in all colors.
				Vector3 a = points[i-1];
				Vector3 b = points[i+1];
				Vector3 d = points[i] - b;
				d.Normalize();
				points.Insert(i+1, points[i] - d * 0.1f);
				d = points[i] - a;
				d.Normalize();
				points.Insert(i, points[i] - d * 0.1f);
			}

			m_LineRenderer.SetVertexCount(points.Count);
			for (int i = 0; i < points.Count; i++)
			{
				m_LineRenderer.SetPosition(i, points[i]);
			}
			m_LineRenderer.SetWidth(m_LineRendererWidth, m_LineRendererWidth);
		}

		/// <summary>
		/// Checks the owner's components in the order poison, security, CCTV, power, and the first
		/// match wins. Poison is green only outside play mode; during play a poison node falls
		/// through to the later checks. The returned materials are the statics created in Awake.
		/// </summary>
		public Material GetMaterial()
		{
			if (m_Owner.GetComponent<PoisonNetwork>() != null && !Application.isPlaying)
				return ms_NetLineMatGreen;
			if (m_Owner.GetComponent<SecurityNetwork>() != null)
				return ms_NetLineMatRed;
			if (m_Owner.GetComponent<CCTVNetwork>() != null)
				return ms_NetLineMatMagenta;
			if (m_Owner.GetComponent<PowerNetwork>() != null)
				return ms_NetLineMatCyan;
			// this is for generic (non ai)
			return ms_NetLineMatWhite;
		}

		/// <summary>
		/// Same order as GetMaterial, using the dark material set.
		/// </summary>
		public Material GetDarkMaterial()
		{
			if (m_Owner.GetComponent<PoisonNetwork>() != null && !Application.isPlaying)
				return ms_NetLineMatDarkGreen;
			else if (m_Owner.GetComponent<SecurityNetwork>() != null)
				return ms_NetLineMatDarkRed;
			else if (m_Owner.GetComponent<CCTVNetwork>() != null)
				return ms_NetLineMatDarkMagenta;
			else if (m_Owner.GetComponent<PowerNetwork>() != null)
				return ms_NetLineMatDarkCyan;
			// this is for generic (non ai)
			return ms_NetLineMatDarkWhite;
		}

		/// <summary>
		/// Colour used for gizmo lines, with the same precedence as GetMaterial.
		/// </summary>
		public Color GetColor()
		{
			Color ret = Color.white;
			if (m_Owner.GetComponent<PoisonNetwork>() != null && !Application.isPlaying)
				ret = Color.green;
			else if (m_Owner.GetComponent<SecurityNetwork>() != null)
				ret = Color.red;
			else if (m_Owner.GetComponent<CCTVNetwork>() != null)
				ret = Color.magenta;
			else if (m_Owner.GetComponent<PowerNetwork>() != null)
				ret = Color.cyan;
			return ret;
		}

		/// <summary>
		/// The same colours as GetColor, at 20% brightness.
		/// </summary>
		public Color GetDeactivatedColor()
		{
			Color ret = Color.white * 0.2f;
			if (m_Owner.GetComponent<PoisonNetwork>() != null && !Application.isPlaying)
				ret = Color.green * 0.2f;
			else if (m_Owner.GetComponent<SecurityNetwork>() != null)
				ret = Color.red * 0.2f;
			else if (m_Owner.GetComponent<CCTVNetwork>() != null)
				ret = Color.magenta * 0.2f;
			else if (m_Owner.GetComponent<PowerNetwork>() != null)
				ret = Color.cyan * 0.2f;
			return ret;
		}

		/// <summary>
		/// Depth used by AutoGen. Unlike the colour lookups it has no play-mode check, so poison
		/// always gets 1. Nodes with none of the four types get 2.
		/// </summary>
		public float GetDepth()
		{
			float ret = 2f;
			if (m_Owner.GetComponent<PoisonNetwork>() != null)
				ret = 1f;
			else if (m_Owner.GetComponent<SecurityNetwork>() != null)
				ret = 2f;
			else if (m_Owner.GetComponent<CCTVNetwork>() != null)
				ret = 2.5f;
			else if (m_Owner.GetComponent<PowerNetwork>() != null)
				ret = 1.5f;
			return ret;
		}

		/// <summary>
		/// Walks the handle list from m_FirstConnection through m_Next. Handles deleted in the
		/// editor have already been unlinked by their OnDestroy.
		/// </summary>
		public List<Vector3> GetEditingPoints()
		{
			var ret = new List<Vector3>();
			for(var p=this.m_FirstConnection; p != null; p = p.m_Next)
			{
				ret.Add(p.transform.position);
			}
			return ret;
		}

		/// <summary>
		/// While editing, each gizmo pass overwrites m_Points with the handle positions, so
		/// dragging the handles is the edit itself.
		/// </summary>
		public void DrawDebugChildConnections()
		{
			if(m_IsEditing)
			{
				m_Points = GetEditingPoints();
			}

			Vector3 from = GetOUTPoint(m_Owner);
			Vector3 to = Vector3.zero;

			var c = GetColor();

			if (m_Points != null && m_Points.Count > 0) 
			{
				foreach(Vector3 p in m_Points)
				{
					to = p;
					VelleZo.DrawGizmoLine(from, to, c, DebugLineType.NetworkedNode);
					from = to;
				}
			}

			if(m_End != null)
			{
				to = GetINPoint(m_End);
				VelleZo.DrawGizmoLine(from, to, c, DebugLineType.NetworkedNode);
			}
		}
		/// <summary>
		/// Swaps only the shared material. The LineRenderer exists only after SetupLines has run.
		/// </summary>
		public void DeactivateConnection()
		{
			if (this.m_LineRenderer != null)
			{
				this.m_LineRenderer.sharedMaterial = GetDarkMaterial();
			}
		}
		public void ActivateConnection ()
		{
			if (this.m_LineRenderer != null)
			{
				this.m_LineRenderer.sharedMaterial = GetMaterial();
			}
			else
			{
				VelleZo.LogErrorOnce(" null line renderer in network node " + m_Owner.name, this.m_Owner.gameObject);
			}
		}
	}
	/// <summary>
	/// Created by the first Awake and shared by all nodes as the parent of every line object.
	/// </summary>
	public static GameObject ms_AllNodes;
	/// <summary>
	/// Bright materials are fully opaque; dark ones use half colour with alpha 0.
	/// </summary>
	public static Material ms_NetLineMatWhite;
	public static Material ms_NetLineMatGreen;
	public static Material ms_NetLineMatRed;
	public static Material ms_NetLineMatMagenta;
	public static Material ms_NetLineMatCyan;

	public static Material ms_NetLineMatDarkWhite;
	public static Material ms_NetLineMatDarkGreen;
	public static Material ms_NetLineMatDarkRed;
	public static Material ms_NetLineMatDarkMagenta;
	public static Material ms_NetLineMatDarkCyan;
	/// <summary>
	/// Collects the INetworkedNode components, creates the shared materials and parent once, then
	/// builds a LineRenderer for each chain.
	/// </summary>
	public void Awake ()
	{
		m_INetworkedNode = this.gameObject.GetInterfaces<INetworkedNode>();

		// Only the green material is tested, because all ten materials are created together.
		if (ms_NetLineMatGreen == null)
		{
			ms_NetLineMatWhite = MakeLineMaterial(Color.white, 1.0f);
			ms_NetLineMatGreen = MakeLineMaterial(Color.green, 1.0f);
			ms_NetLineMatRed = MakeLineMaterial(Color.red, 1.0f);
			ms_NetLineMatMagenta = MakeLineMaterial(Color.magenta, 1.0f);
			ms_NetLineMatCyan = MakeLineMaterial(Color.cyan, 1.0f);

			ms_NetLineMatDarkWhite = MakeLineMaterial(Color.white * 0.5f, 0f);
			ms_NetLineMatDarkGreen = MakeLineMaterial(Color.green * 0.5f, 0f);
			ms_NetLineMatDarkRed = MakeLineMaterial(Color.red * 0.5f, 0f);
			ms_NetLineMatDarkMagenta = MakeLineMaterial(Color.magenta * 0.5f, 0f);
			ms_NetLineMatDarkCyan = MakeLineMaterial(Color.cyan * 0.5f, 0f);
		}
		if (ms_AllNodes == null)
		{
			ms_AllNodes = new GameObject("NetworknodeParent");
		}

		if (this.m_Connections != null && this.m_Connections.Count > 0)
		{
			var connP = new GameObject("NetworknodeLines_" + this.name);
			connP.transform.parent = ms_AllNodes.transform;
			if(m_Connections.Count != m_Children.Count)
			{
				Debug.LogError("m_Connections.Count != m_Children.Count" + m_Connections.Count + " != " + m_Children.Count, this.gameObject);
				return;
			}
			// A null child is skipped, so its chain gets no LineRenderer.
			for (int i = 0; i < m_Connections.Count && i < m_Children.Count; i++)
			{
				if (m_Children[i] == null)
				{
					Debug.LogError("null Connection  in " + this.name, this.gameObject);
					continue;
				}
				m_Connections[i].SetupLines(connP.transform, m_Children[i].transform);
			}
		}
	}
	/// <summary>
	/// Copies the NetworkConnectionLine resource on each call, so each static material is its own
	/// instance.
	/// </summary>
	Material MakeLineMaterial(Color color, float alpha)
	{
		color.a = alpha;
		var m = new Material(Resources.Load("NetworkConnectionLine") as Material);
		m.color = color;
		return m;
	}

	/// <summary>
	/// Appends a new empty chain so the indices stay aligned. This does not register this node as a
	/// parent of n.
	/// </summary>
	public void AddChild(NetworkedNode n)
	{
		Debug.LogFormat("Adding child {0}", n);
		m_Children.Add(n);
		if(m_Connections == null)
		{
			m_Connections = new List<ConnectionChain>();
		}
		var existing = new ConnectionChain(n.transform, this);
		m_Connections.Add(existing);
	}

	/// <summary>
	/// Removes the first occurrence of n together with the chain at the same index.
	/// </summary>
	public void RemoveChild(NetworkedNode n)
	{
		if(m_Children.Contains(n)) 
		{
			Debug.LogFormat("Removing child {0}", n);
			int rm_i = m_Children.IndexOf(n);
			m_Children.RemoveAt(rm_i);
			if(m_Connections.Count > rm_i) {
				m_Connections.RemoveAt(rm_i);
			}
		}
	}

	public void AddParent(NetworkedNode n)
	{
		m_Parents.Add(n);
	}
	public void RemoveParent(NetworkedNode n)
	{
		if(m_Parents.Contains(n)) 
		{
			m_Parents.Remove(n);
		}
	}

	void OnDrawGizmos()
	{
		DrawDebugChildConnections();
	}

	/// <summary>
	/// Removes null or destroyed entries. The i-- re-checks the element that shifted into the freed
	/// slot.
	/// </summary>
	void CheckForDeadConnections()
	{
		if(m_Children != null)
		{
			for (var i = 0; i < m_Children.Count; i++)
			{
				if(m_Children[i] == null) 
				{
					m_Children.RemoveAt(i);
					i--;
				}
			}
		}
		if(m_Parents != null)
		{
			for (var i = 0; i < m_Parents.Count; i++)
			{
				if(m_Parents[i] == null) 
				{
					m_Parents.RemoveAt(i);
					i--;
				}
			}
		}
	}

	void DrawDebugChildConnections()
	{
		if(m_Connections != null)
		{
			foreach(var c in m_Connections)
			{
				c.DrawDebugChildConnections();
			}
		}
	}

	/// <summary>
	/// Returns true once a path below this node goes deeper than 20 levels, so long chains count as
	/// loops too. After one child reports true, later children are not visited.
	/// </summary>
	public bool CheckConnectionLoop(int depth)
	{
		depth++;
		if (depth > 20)
			return true;
		
		bool ret = false;
		foreach (NetworkedNode n in this.m_Children)
		{
			if (!ret)
				ret = n.CheckConnectionLoop(depth);
		}
		return ret;
	}

	float m_CurrentPropagateTime = 0f;
	TimerIcons m_PropagateTimerIcon = TimerIcons.NONE;
	/// <summary>
	/// A node takes the new value when its own timer is inactive (at or below 0, or at or above 1)
	/// or the new amount is lower. Example: holding 0.5, an amount of 0.3 is taken and 0.7 is
	/// ignored. A secure SecurityNetwork node without CCTV keeps the value and does not pass it on.
	/// The method returns false when a descendant passes depth 20.
	/// </summary>
	public bool PropagateTimer(float amount, TimerIcons icon = TimerIcons.NONE, int depth = 0)
	{
		if (depth > 20)
		{
			return false;
		}
		if (m_CurrentPropagateTime <= 0 || m_CurrentPropagateTime >= 1f || m_CurrentPropagateTime > amount)
		{
			if ((TrackerDirty != null))
			{
				TrackerDirty(this, null);
			}
			m_CurrentPropagateTime = amount;
			if (amount <= 0 || amount >= 1f)
				m_PropagateTimerIcon = TimerIcons.NONE;
			else
				m_PropagateTimerIcon = icon;
			SecurityNetwork sn = this.GetComponent<SecurityNetwork>();
			if (sn == null || sn.IsSecure() == false || this.GetComponent<CCTVNetwork>() != null ) 
			{
				bool recursivePass = true;
				for (int i = 0; i < this.m_Children.Count; i++)
				{
					if (this.m_Children[i] != null)
					if (this.m_Children[i].PropagateTimer(this.m_CurrentPropagateTime, m_PropagateTimerIcon, depth + 1) == false)
						recursivePass = false;
				}
				if (recursivePass == false)
				{
					Debug.LogError(Utils.fullname(transform) + " NN PropagateTimer Infinite loop detected " + depth);
				}
				return recursivePass;
			}
		}
		return true;
	}
	/// <summary>
	/// Reaches only the direct children's components; the method does not recurse further by
	/// itself.
	/// </summary>
	public void PropagateUpdateState(bool sound)
	{
		for (int i = 0; i < this.m_Children.Count; i++)
		{
			if(this.m_Children[i] != null)
			this.m_Children[i].UpdateState(sound);
		}
	}
	public void UpdateState(bool sound)
	{
		if (m_INetworkedNode != null)
		{
			for (int i = 0; i < m_INetworkedNode.Length; i++)
			{
				if (m_INetworkedNode[i] != null)
					m_INetworkedNode[i].UpdateState(sound);
			}
		}
	}
	public void PropagateUpdateTimer()
	{
		
		for (int i = 0; i < this.m_Children.Count; i++) 
		{
			if(this.m_Children[i] != null)
			this.m_Children[i].UpdateTimer();
		}
	}
	public void UpdateTimer ()
	{
		if (m_INetworkedNode != null)
		{
		for (int i = 0; i < m_INetworkedNode.Length; i++)
			{
				m_INetworkedNode[i].UpdateTimer();
			}
		}
	}
	/// <summary>
	/// Also turns off the spotlight, if one is set.
	/// </summary>
	public void DeactivateConnection()
	{
		foreach (ConnectionChain n in this.m_Connections)
		{
			if(n != null)
			n.DeactivateConnection();
		}
		if (m_SpotLight != null) {
			m_SpotLight.enabled = false;
		}
	}
	public void ActivateConnection()
	{
		foreach (ConnectionChain n in this.m_Connections)
		{
			n.ActivateConnection();
		}

		if (m_SpotLight != null) {
			m_SpotLight.enabled = true;
		}
	}

    /// <summary>
    /// Raised by PropagateTimer whenever a new timer value is accepted.
    /// </summary>
    public event EventHandler TrackerDirty;

    public Sprite GetActivityTimerIconSprite()
    {
        if (ShouldTrackerBeVisible())
        {
            return Manager.GetUIManager().GetTimerTrackerSprite(m_PropagateTimerIcon);
        }
        return null;
    }

    /// <summary>
    /// The timer value doubles as progress; the tracker shows only while it lies strictly between 0
    /// and 1.
    /// </summary>
    public float GetActivityProgress()
    {
        return m_CurrentPropagateTime;
    }

    public bool ShouldTrackerBeVisible()
    {
        return m_CurrentPropagateTime > 0f && m_CurrentPropagateTime < 1.0f;
    }

    /// <summary>
    /// Visibility depends only on ShouldTrackerBeVisible; each of these other triggers opts out.
    /// </summary>
    public bool ShowAndFadeTrackerOnMouseOver()
    {
        return false;
    }

    public bool ShowAndFadeTrackerOnStatusChange()
    {
        return false;
    }

    public bool ShowAndFadeTrackerOnAiEvent(AIEventNotification aiEvent)
    {
        return false;
    }

    public bool HideTracker()
    {
        return false;
    }
}
