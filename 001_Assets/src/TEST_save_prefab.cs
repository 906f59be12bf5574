using UnityEngine;

/// <summary>
/// Test component with one serialized int, used for save and load checks.
/// </summary>
public class TEST_save_prefab : MonoBehaviour
{
	public int testInt;
	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
