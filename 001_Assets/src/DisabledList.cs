using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a list of objects, filled in through the inspector.
/// </summary>
public class DisabledList : MonoBehaviour
{

	public List<GameObject> m_DisabledObjects = new List<GameObject>();

	// Use this for initialization
	void Start ()
	{
		
	}
	// Update is called once per frame
	void Update ()
	{
	}
}
