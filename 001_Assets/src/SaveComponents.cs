using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class SaveComponentBase
{
	public string m_Name;
	public string GetName() { return m_Name; }
	/*
	 * Can set this to offset the save frame count when a component should delay its save to the next frame
	 */
	public virtual int GetDelayOffset() { return 0; }
}

/***************************************************************/

public abstract class SaveStatesBase
{
	public string m_Name;
	public string GetName() { return m_Name; }
	public abstract State CreateState(AIEntity _aie);	
}

/***************************************************************/

public class SaveComponentsNoUID
{
	public List<SaveComponentBase> m_Components;
	
	public Vector3 m_Pos;
	public string m_DebugName;
	
	public SaveComponentsNoUID()
	{} 
	
	public SaveComponentsNoUID(GameObject _go) 
	{
		//save the position of the game object, so we can store up some indication of which entity this save component is for
		m_Pos = SaveGame.GetUniquePos(_go);
		m_DebugName = _go.name;
		
		// Includes child objects, so one save carries every savable component under the object.
		Component[] components = _go.GetComponentsInChildren<Component>();
		m_Components = new List<SaveComponentBase>();
		foreach(Component c in components)
		{
			//See if the component requires saving
			if(c is ILoadSave)
			{
				//Ignore sub-compound stuff (eg sub compounds, compound areas)
				if(HasParentContainingType<Compound>(c.transform.parent) || HasParentContainingType<CompoundArea>(c.transform.parent))
				{
					continue;
				}
			
				// A support drone, docked on its owner's bone, is not saved with it: the owner's drone gear makes it again (as UID.SaveStateUID skips it).
				if(c.GetComponent<FlyingSimpleDroneAI>() != null)
				{
					continue;
				}
			
				//ignore monobehaviours that aren't enabled, probably useful debug too
				if(c is MonoBehaviour && (c as MonoBehaviour).enabled == false)
				{
					Debug.LogError("Skip: not enabled MonoBehaviour " + c);
					continue;
				}
				ILoadSave saver = c as ILoadSave;
				
				// A component that throws is logged and skipped, so the rest are still saved.
				try
				{
					SaveComponentBase save = saver.CreateSave();
					if (save != null)
					{
						// The type name is stored so a load can match each save to its component.
						save.m_Name = c.GetType().ToString();
						m_Components.Add(save);
					}
				}
				catch (Exception e)
				{
					Debug.LogError(" Save Exception " + e);
				}
			}
		}		
	}
	
	/// <summary>
	/// Checks the given transform and then each ancestor in turn; null gives false.
	/// </summary>
	private bool HasParentContainingType<T>(Transform _t) where T : MonoBehaviour
	{
		if(_t == null)
		{
			return false;
		}
		
		if(_t.GetComponent<T>() != null)
		{
			return true;
		}
		
		if(_t.parent != null)
		{
			return HasParentContainingType<T>(_t.parent);
		}
		
		return false;
	}	
	
}
