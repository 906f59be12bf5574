using UnityEngine;

/// <summary>
/// Component with no behaviour.
/// </summary>
public class Empty : MonoBehaviour {

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
