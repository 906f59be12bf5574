/*
 * Unity component that only holds weapon data set in the inspector or by other code; its enable,
 * disable and destroy handlers do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponPrefab : MonoBehaviour 
{
	public Transform m_BarrelNode;
	[HideInInspector]
	public Weapon m_Weapon;
	public bool m_FireOnce;

	public SECTR_AudioCue m_TrailOutAfterLoop;

	/// <summary>
	/// Defaults to false; Backer reads and writes it directly.
	/// </summary>
	protected bool m_Backer = false;
	public bool Backer 
	{
		get{return m_Backer;} 
		set{m_Backer = value;}
	}
	void OnDisable()
	{
	}

	void OnEnable()
	{
	}

	void OnDestroy()
	{
	}
}
