using UnityEngine;

public class ProfileEndAll : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{	
		// Reads as zero until the start stopwatch has been created.
		if(ProfileStartAll.m_Watch != null)
		{
			ProfileStartAll.m_Watch.Stop();
			// Converted to milliseconds, for example 0.016 s gives 16.
			m_ComponentUpdate = (float)(ProfileStartAll.m_Watch.Elapsed.TotalSeconds * 1000.0);
		}
	}

	public static float m_ComponentUpdate = 0.0f;
}
