using System.Diagnostics;
using UnityEngine;

public class ProfileStartAll : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// The stopwatch is created in Start, so ProfileEndAll skips its reading until then.
		m_Watch = new Stopwatch();
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Reset and Start together give a fresh timing from this Update.
		m_Watch.Reset();
		m_Watch.Start();
	}
	
	public static Stopwatch m_Watch;
}
