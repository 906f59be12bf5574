using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Extension for awarding items on interaction.
/// </summary>
public class BI_GiveItems : MonoBehaviour, BasicInteractable.IBasicInteractableExtension {

	[HideInInspector]
	public ItemManager m_EDITORItemManager;						// Reference to the item manager
	[HideInInspector]
	public List<int> m_PrototypeItemIDs = new List<int>();		// List of item IDs to select prototypes from
	[HideInInspector]
	public List<int> m_BlueprintItemIDs = new List<int>();		// List of item IDs to select blueprints from
	public  TriggerTime m_TriggerTime;							// When to award the items

	// Enumeration of when to trigger the event
	public enum TriggerTime
	{
		start,
		cancel,
		end
	}

	#region Interface

	public bool IsInteractable(AIEntity aie)
	{
		return true;
	}
	
	public void InteractionStart(AIEntity aie)
	{
		Debug.Log ("GiveItems - InteractionStart: " + aie.name);
		if (m_TriggerTime == TriggerTime.start)
		{
			GiveItems(aie);
		}
	}
	
	public void InteractionLogic(AIEntity aie)
	{
	}
	
	public void InteractionEnd(AIEntity aie)
	{
		Debug.Log ("GiveItems - InteractionEnd: " + aie.name);
		if (m_TriggerTime == TriggerTime.end)
		{
			GiveItems(aie);
		}
	}

	public void InteractionCancel(AIEntity aie)
	{
		Debug.Log ("GiveItems - InteractionCancel: " + aie.name);
		if (m_TriggerTime == TriggerTime.cancel)
		{
			GiveItems(aie);
		}
	}

	public bool ShouldFinishInteraction(AIEntity aie)
	{
		return false;
	}

	/// <summary>
	/// Awards items straight away, ignoring the chosen trigger phase.
	/// </summary>
	public void ApplyNonInteractive()
	{

        Debug.Log ("Awarding items without interaction");
		GiveItems();	
	}
	
	#endregion
		
	// Give items to an agent entity
	void GiveItems(AIEntity aie)
	{
		Debug.Log ("GiveItems - GIVE: " + aie.name + " B:" + string.Join(",", m_BlueprintItemIDs.ConvertAll<string>(delegate(int x) { return(x.ToString()); }).ToArray()) + " P:" + string.Join(",", m_PrototypeItemIDs.ConvertAll<string>(delegate(int x) { return(x.ToString()); }).ToArray()));
	    GiveItems();
	}
	
	// Give items to the player
	void GiveItems()
	{	
		ItemManager im = Manager.GetItemManager();
	    im.AwardBlueprints(m_BlueprintItemIDs);			
	    im.AwardPrototypes(m_PrototypeItemIDs);
	}
}
