/*
 * Plain class whose constructor makes itself the instance returned by Get and adds every
 * TrafficNode in the scene to a 200 by 200 spatial grid.
 */
using UnityEngine;

public class TrafficManager  {
	[System.NonSerialized]
	[HideInInspector]
	public SpatialGrid<TrafficNode>	m_Spatial;
	static TrafficManager _inst = null;

	public TrafficManager () {
		_inst = this;
		Init ();
	}

	public static TrafficManager Get() {
		return _inst;
	}

	void Init ( )
	{
		m_Spatial = new SpatialGrid<TrafficNode> (200, 200, 20.0f, new Vector3 (1000, 0, 1000));
		var pNodes = GameObject.FindObjectsOfType<TrafficNode> ();
		foreach (var n in pNodes) {
			m_Spatial.Add (n, false);
		}
	}

	void Update () {
		
	}
}
