using UnityEngine;

/// <summary>
/// Test component that copies the squad and faction manager singletons into inspector fields at
/// start.
/// </summary>
public class TestSaveGlobals : MonoBehaviour 
{
	public SquadManager m_Squad;
	public FactionManager m_Faction;
	// Use this for initialization
	void Start ()
	{
		m_Squad = SquadManager.Get();
		m_Faction = FactionManager.Get();
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
