/*
 * Keeps ability definitions in one list per ability type and merges them on first use into a
 * single lookup keyed by ability ID. Most queries (data, name, shortcut, UI flag) look up that
 * merged table through GetData, while the ID/name listing reads the table directly. CreateAbility
 * takes the found data, builds an Ability for the owner's UID component and initialises it. The
 * lists must be filled before the first lookup, because the table is built once and then reused.
 * The component also listens for SaveGame.OnReset between Awake and OnDestroy, and on pass 0 it
 * resets AbilityHijack state.
 */
using System.Collections.Generic;
using UnityEngine;

public class AbilityManager : MonoBehaviour 
{
	[HideInInspector]
	public InfoManager m_InfoManager;
	[HideInInspector]
	public int m_AbilityUID;

	/// <summary>
	/// Backing store for m_ALLAbilityData. It stays null until the first read. Nothing in this
	/// class sets it back to null, so entries added to the lists after that first read never appear
	/// in lookups.
	/// </summary>
	Dictionary<int, Ability.AbilityData> __ALLAbilityData = null;
	/// <summary>
	/// Copies every per-type list into one table, in the order written below. Dictionary.Add throws
	/// on a repeated key, so each m_ID must be unique across all lists, not just within one. The
	/// field is assigned before the loops run, so if an Add throws, later reads return the table as
	/// filled up to that point.
	/// </summary>
	Dictionary<int, Ability.AbilityData> m_ALLAbilityData
	{
		get
		{
			if( __ALLAbilityData == null)
			{
				__ALLAbilityData = new Dictionary<int, Ability.AbilityData>( );
				foreach( Ability.AbilityData ability in m_AbilityData)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityThrowProjectile.AbilityData ability in m_AbilityThrowProjectile)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityWeaponModification.AbilityData ability in m_AbilityWeaponModification)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityHackTarget.AbilityData ability in m_AbilityHackTarget)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityPlaceItem.AbilityData ability in m_AbilityPlaceItem)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityTriggerItem.AbilityData ability in m_AbilityTriggerItem)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityStealth.AbilityData ability in m_AbilityStealth)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityWorldScan.AbilityData ability in m_AbilityWorldScan)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityMeleeAttack.AbilityData ability in m_AbilityMeleeAttack)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilitySelfDestruct.AbilityData ability in m_AbilitySelfDestruct)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilitySlowTime.AbilityData ability in m_AbilitySlowTime)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityChangeAmmo.AbilityData ability in m_AbilityChangeAmmo)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityBuff.AbilityData ability in m_AbilityBuff)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityApplyMods.AbilityData ability in m_AbilityApplyMods)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityBasicInteract.AbilityData ability in m_AbilityBasicInteract)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityFacilityInteract.AbilityData ability in m_AbilityFacilityInteract)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityHijack.AbilityData ability in m_AbilityHijack)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityHardwire.AbilityData ability in m_AbilityHardwire)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityTalk.AbilityData ability in m_AbilityTalk)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityEquippedWeaponMods.AbilityData ability in m_AbilityEquippedWeaponMods)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityNanobotHeal.AbilityData ability in m_AbilityNanobotHeal)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityEvacuateBuilding.AbilityData ability in m_AbilityEvacuateBuilding)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityDrawFire.AbilityData ability in m_AbilityDrawFire)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilitySniperSetup.AbilityData ability in m_AbilitySniperSetup)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}

				foreach( AbilityShieldRecharge.AbilityData ability in m_AbilityShieldRecharge)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityDecoy.AbilityData ability in m_AbilityDecoy)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilitySuppression.AbilityData ability in m_AbilitySuppression)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityScrambler.AbilityData ability in m_AbilityScrambler)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityReturnToBase.AbilityData ability in m_AbilityReturnToBase)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilitySkyDrop.AbilityData ability in m_AbilitySkyDrop)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilitySkyDropDesignate.AbilityData ability in m_AbilitySkyDropDesignate)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
				foreach( AbilityDeployDrones.AbilityData ability in m_AbilityDeployDrones)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}

				// This loop reads m_AbilityHijackRelease, the list that holds AbilityUnHijack
				// data.
				foreach( AbilityUnHijack.AbilityData ability in m_AbilityHijackRelease)
				{
					__ALLAbilityData.Add( ability.m_ID, ability); 
				}

				foreach( AbilityShowInfo.AbilityData ability in m_AbilityShowInfo)
				{
					__ALLAbilityData.Add( ability.m_ID, ability);
				}
			}
			return __ALLAbilityData;
		}
	}

	/// <summary>
	/// These are the per-type source lists. Each entry's m_ID becomes its key in the merged table.
	/// Different lists keep their concrete data types, but all of them are stored as
	/// Ability.AbilityData.
	/// </summary>
	public List<Ability.AbilityData> m_AbilityData = new List<Ability.AbilityData>( );
	public List<AbilityThrowProjectile.AbilityData> m_AbilityThrowProjectile = new List<AbilityThrowProjectile.AbilityData>( );
	public List<AbilityWeaponModification.AbilityData> m_AbilityWeaponModification = new List<AbilityWeaponModification.AbilityData>( );
	public List<AbilityHackTarget.AbilityData> m_AbilityHackTarget = new List<AbilityHackTarget.AbilityData>( );
	public List<AbilityPlaceItem.AbilityData> m_AbilityPlaceItem = new List<AbilityPlaceItem.AbilityData>( );
	public List<AbilityTriggerItem.AbilityData> m_AbilityTriggerItem = new List<AbilityTriggerItem.AbilityData>( );
	public List<AbilityStealth.AbilityData> m_AbilityStealth = new List<AbilityStealth.AbilityData>( );
	public List<AbilityWorldScan.AbilityData> m_AbilityWorldScan = new List<AbilityWorldScan.AbilityData>( );
	public List<AbilityMeleeAttack.AbilityData> m_AbilityMeleeAttack = new List<AbilityMeleeAttack.AbilityData>( );
	public List<AbilitySelfDestruct.AbilityData> m_AbilitySelfDestruct = new List<AbilitySelfDestruct.AbilityData>( );
	public List<AbilitySlowTime.AbilityData> m_AbilitySlowTime = new List<AbilitySlowTime.AbilityData>( );
	public List<AbilityChangeAmmo.AbilityData> m_AbilityChangeAmmo = new List<AbilityChangeAmmo.AbilityData>( );
	public List<AbilityBuff.AbilityData> m_AbilityBuff = new List<AbilityBuff.AbilityData>( );
	public List<AbilityApplyMods.AbilityData> m_AbilityApplyMods = new List<AbilityApplyMods.AbilityData>( );
	public List<AbilityBasicInteract.AbilityData> m_AbilityBasicInteract = new List<AbilityBasicInteract.AbilityData>( );
	public List<AbilityFacilityInteract.AbilityData> m_AbilityFacilityInteract = new List<AbilityFacilityInteract.AbilityData>( );
	public List<AbilityHijack.AbilityData> m_AbilityHijack = new List<AbilityHijack.AbilityData>( );
	public List<AbilityHardwire.AbilityData> m_AbilityHardwire = new List<AbilityHardwire.AbilityData>( );
	public List<AbilityTalk.AbilityData> m_AbilityTalk = new List<AbilityTalk.AbilityData>( );
	public List<AbilityEquippedWeaponMods.AbilityData> m_AbilityEquippedWeaponMods = new List<AbilityEquippedWeaponMods.AbilityData>( );
	public List<AbilityNanobotHeal.AbilityData> m_AbilityNanobotHeal = new List<AbilityNanobotHeal.AbilityData>( );
	public List<AbilityEvacuateBuilding.AbilityData> m_AbilityEvacuateBuilding = new List<AbilityEvacuateBuilding.AbilityData>( );
	public List<AbilityDrawFire.AbilityData> m_AbilityDrawFire = new List<AbilityDrawFire.AbilityData>( );
	public List<AbilitySniperSetup.AbilityData> m_AbilitySniperSetup = new List<AbilitySniperSetup.AbilityData>( );
	public List<AbilityShieldRecharge.AbilityData> m_AbilityShieldRecharge = new List<AbilityShieldRecharge.AbilityData>( );
	public List<AbilityDecoy.AbilityData> m_AbilityDecoy = new List<AbilityDecoy.AbilityData>( );
	public List<AbilitySuppression.AbilityData> m_AbilitySuppression = new List<AbilitySuppression.AbilityData>( );
	public List<AbilityScrambler.AbilityData> m_AbilityScrambler = new List<AbilityScrambler.AbilityData>( );
	public List<AbilityReturnToBase.AbilityData> m_AbilityReturnToBase = new List<AbilityReturnToBase.AbilityData>( );
	public List<AbilitySkyDrop.AbilityData> m_AbilitySkyDrop = new List<AbilitySkyDrop.AbilityData>( );
	public List<AbilitySkyDropDesignate.AbilityData> m_AbilitySkyDropDesignate = new List<AbilitySkyDropDesignate.AbilityData>( );
	public List<AbilityDeployDrones.AbilityData> m_AbilityDeployDrones = new List<AbilityDeployDrones.AbilityData>( );
	public List<AbilityUnHijack.AbilityData> m_AbilityHijackRelease = new List<AbilityUnHijack.AbilityData>( );
	public List<AbilityShowInfo.AbilityData> m_AbilityShowInfo = new List<AbilityShowInfo.AbilityData>( );

	/// <summary>
	/// Returns null for an unknown id; GetData has already logged the error. _owner must not be
	/// null. Its UID component, which may be missing, is passed to the data's Create. Init is
	/// called on the new ability before it is returned.
	/// </summary>
	public Ability CreateAbility( int id, Transform _owner)
	{
		Ability.AbilityData data = GetData(id);
		
		if (data == null)
			return null;

		Ability ability = data.Create(_owner.GetComponent<UID>() );
		ability.Init();
		return ability;
	}

	// with an ability ID, get the ability data
	public Ability.AbilityData GetData( int id)
	{
		// The first call here builds the merged table. An unknown id logs an error and returns
		// null rather than throwing.
		if( m_ALLAbilityData.ContainsKey(id))
			return m_ALLAbilityData[id];

		Debug.LogError( "No ability data exists for ability: " + id);
		return null;
	}

	public string GetAbilityName( int id)
	{
		Ability.AbilityData ability = GetData( id);
		// An unknown id makes GetData return null, so this line throws a NullReferenceException
		// after the error is logged. GetName returns a fallback string instead.
		return ability.m_Name;
	}

	/// <summary>
	/// Produces two arrays that line up by index, with a placeholder first. For example, abilities
	/// 5 "Scan" and 9 "Heal" give ids [-1, 5, 9] and names ["&lt; Empty &gt;", "Scan", "Heal"]. The
	/// -1 entry is not a real ability, so passing it to GetData logs an error.
	/// </summary>
	public void GetAbilityNamesAndIDs( out int[] ids, out string[] names)
	{
		List<int> idsList = new List<int>();
		List<string> namesList = new List<string>();
		idsList.Add( -1);
		namesList.Add( "< Empty >");

		foreach( KeyValuePair<int, Ability.AbilityData> item in m_ALLAbilityData)
		{
			idsList.Add( item.Key);
			namesList.Add( item.Value.m_Name);
		}

		ids = idsList.ToArray( );
		names = namesList.ToArray( );
	}

	public KeyCode GetKeyCode( int id)
	{
		Ability.AbilityData ability = GetData( id);
		// Like GetAbilityName, this throws for an unknown id because the data is null.
		return ability.m_KeyboardShortcut;
	}

	public bool AbilityHasUI( int id)
	{
		Ability.AbilityData ability = GetData( id);
		// An unknown id yields false here, after GetData's error and this second one.
		if( ability == null)
		{
			Debug.LogError( "wtf");
			return false;
		}

		return ability.m_ShowUI;
	}

	public string GetDescription( int id)
	{
		// The token key is built from the id, for example id 42 gives "ABILITY_42_DESC". Ability
		// data is never consulted, so an unknown id just yields an empty string with no error
		// logged.
		if( TextManager.HasToken( "ABILITY_" +id +"_DESC"))
			return TextManager.GetLoc( "ABILITY_" +id +"_DESC", true, false);

		return string.Empty;
	}

    /**
     * Get the name of the ability with the given id, or "NAME NOT FOUND" if the id is invalid.
     */
    public string GetName(int id)
    {
        Ability.AbilityData ability = GetData(id);
        if (ability != null)
        {
            return ability.Name;
        }
        else
        {
            // For a missing id 7 this returns "NAME NOT FOUND: 7", so callers always get a
            // non-null string.
            return "NAME NOT FOUND: " + id;
        }
    }

    // a hack to let the logistical screen know the skydrop ability 
    internal int GetSkyDropAbilityID(){
        // Only the first entry of the sky drop list is used. An empty list gives -1, the same
        // value GetAbilityNamesAndIDs uses for its placeholder.
        if( m_AbilitySkyDrop.Count>0)
            return m_AbilitySkyDrop[0].m_ID;
        else return -1;
    }

    // a hack to let the logistical screen know the skydrop ability 
    internal int GetSkyDropDesignateAbilityID(){
        // Same pattern as GetSkyDropAbilityID: the first designate entry's ID, or -1 when the list
        // is empty.
        if( m_AbilitySkyDropDesignate.Count>0)
            return m_AbilitySkyDropDesignate[0].m_ID;
        else return -1;
    }

	internal int GetGenericPlayerBasicInteractionAbilityID()
	{
		// Returns a fixed ID without looking at the lists, so nothing here checks that an ability
		// with this ID exists.
		return 1348;
	}

	// get the ability ID for 'trigger' (show info)
	public int GetShowIdAbilityId( )
	{
		// Only the first show-info entry counts. The method returns -1 when the list is empty.
		if( m_AbilityShowInfo.Count>0)
			return m_AbilityShowInfo[0].m_ID;
		
		return -1;
	}

	public void Awake( )
	{
		// SaveGame.OnReset is static, so the subscription holds a reference to this component
		// until it is removed in OnDestroy.
		SaveGame.OnReset += OnReset;
	}

	public void OnDestroy( )
	{
		// Unsubscribing here keeps the static event from calling OnReset on a destroyed component.
		SaveGame.OnReset -= OnReset;
	}

	private void OnReset( int pass, bool lastPass )
	{
		// Reset is delivered in several passes, and this component acts only on pass 0. Each later
		// pass is ignored here.
		if( pass == 0)
		{
			AbilityHijack.OnReset( );
		}
	}
}
