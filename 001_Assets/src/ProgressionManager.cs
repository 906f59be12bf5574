/*
 * Tracks campaign progression for a Unity scene through one MonoBehaviour singleton. It holds
 * progression data elements, security keys, district entry history, per-district camera lists and
 * kill counts, researcher counts, and bonus bitmasks kept at global, district, faction and
 * compound level. Awake registers the instance and sizes every list, and Start enters the Tutorial
 * district, begins polling the lead agent's district each frame, and ends by taking a default
 * snapshot. SaveProgressionManager copies this state out, and FromSave writes it back through the
 * bonus and key setters so that change events fire. The bonus setters and the location-text
 * builder share the bitmasks, and the sync methods accept state pushed over the network.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Get returns the static pointer that Awake assigns, so if several instances wake, the last one to
/// run Awake is the one every caller reaches.
/// </summary>
public class ProgressionManager : MonoBehaviour
{
	/// <summary>
	/// Serializable snapshot of the manager. The ID and value lists are parallel: entry i of
	/// m_ProgressionValues belongs to entry i of m_ProgressionIDs, and FromSave reads them by that
	/// shared index.
	/// </summary>
	[System.Serializable()]
	public class SaveProgressionManager
	{
		public List<int> m_ProgressionIDs = new List<int>();
		public List<float> m_ProgressionValues = new List<float>();
		/// <summary>
		/// The snapshot constructor always writes 2, and FromSave turns pacifist tracking on only
		/// when this is above 1. A snapshot built with the parameterless constructor keeps 0, so it
		/// disables pacifist achievements.
		/// </summary>
		public int m_LocalSave;
		public bool[] m_Keys; //security keys!
		/// <summary>
		/// Bit n set means BonusType n is active everywhere.
		/// </summary>
		public int m_GlobalBonusFlags;
		/// <summary>
		/// One int per District index, using the same bit-per-BonusType layout as the global mask.
		/// </summary>
		public List<int> m_DistrictBonusFlags;
		/// <summary>
		/// One int per GroupID index below GroupID.MaxGroupCount, using the same bit layout.
		/// </summary>
		public List<int> m_FactionBonusFlags;

		public int m_DoctorCount; 
		public int m_ScientistCount;
		public int m_ResearcherCount;
		/// <summary>
		/// One bit per district whose bank has been breached. AtmsVisibleInDistrict reads this
		/// mask.
		/// </summary>
		public int m_BankEnteredMask;
		/// <summary>
		/// One bit per district that has been entered.
		/// </summary>
		public int m_DistrictMask;
		public bool m_HasSeenIntro;
		public int m_DevsKilled;
		public int m_DevsCloned;

		public int m_EnemiesKilledWithoutBeingSeen;
		public int m_EnemiesKilled;

		/// <summary>
		/// One entry per district. Each entry wraps that district's list of per-compound-type bonus
		/// masks.
		/// </summary>
		public List<DistrictCompoundsBonusSaveData> m_CompoundBonuses = new List<DistrictCompoundsBonusSaveData>();

		/// <summary>
		/// Indexed by District. FromSave accepts null here and in the kill array, and replaces them
		/// with zeroed arrays.
		/// </summary>
		public int[] m_TimesEnteredEachDistrict;
		public int[] m_EnemiesKilledEachDistrict; 


		/// <summary>
		/// Leaves the arrays, the flag lists and m_LocalSave at their defaults of null and 0.
		/// </summary>
		public SaveProgressionManager()
		{

		}

		/// <summary>
		/// Builds a snapshot of the manager. The key and per-district arrays, the bonus flag lists
		/// and the compound inner lists are copied, so later changes to the manager do not show up
		/// in this object.
		/// </summary>
		public SaveProgressionManager(ProgressionManager manager)
		{
			
			// Copies in list order, so the saved index of each element matches its position in
			// m_ProgressionData at save time.
			for (int i = 0; i < manager.m_ProgressionData.Count; ++i)
			{
				m_ProgressionIDs.Add(manager.m_ProgressionData[i].m_ID);
				m_ProgressionValues.Add(manager.m_ProgressionData[i].m_CurrentValue);
			}
			m_LocalSave = 2;
			m_Keys = (bool[])manager.m_Keys.Clone();
			m_TimesEnteredEachDistrict = (int[])manager.m_TimesEnteredEachDistrict.Clone();
			m_EnemiesKilledEachDistrict = (int[])manager.m_EnemiesKilledEachDistrict.Clone();
			m_DoctorCount = manager.m_DoctorCount;
			m_ScientistCount = manager.m_ScientistCount;
			m_ResearcherCount = manager.m_ResearcherCount;
			m_BankEnteredMask = manager.m_BankEnteredMask;
			m_DistrictMask = manager.m_DistrictMask;
			m_HasSeenIntro = manager.m_HasSeenIntro;
			m_GlobalBonusFlags = manager.m_GlobalBonusFlags;
			m_DistrictBonusFlags = new List<int>(manager.m_DistrictBonusFlags);
			m_FactionBonusFlags = new List<int>(manager.m_FactionBonusFlags);
			m_EnemiesKilledWithoutBeingSeen = manager.m_EnemiesKilledWithoutBeingSeen;
			m_EnemiesKilled = manager.m_EnemiesKilled;
			m_DevsKilled = manager.m_DevsKilled;
			m_DevsCloned = manager.m_DevsCloned;
            m_CompoundBonuses.Clear();
			foreach (List<int> list in manager.m_CompoundBonuses)
			{
				m_CompoundBonuses.Add(new DistrictCompoundsBonusSaveData(new List<int>(list)));
			}
        }
	}

	/// <summary>
	/// Serializable wrapper around one district's compound masks. The list-taking constructor
	/// stores the list it is given without copying it, and the snapshot constructor passes in a
	/// fresh copy.
	/// </summary>
	[System.Serializable]
	public class DistrictCompoundsBonusSaveData
	{
		public List<int> m_CompoundBonuses = new List<int>();

		public DistrictCompoundsBonusSaveData()
		{

		}

		public DistrictCompoundsBonusSaveData(List<int> list)
		{
			m_CompoundBonuses = list;
		}
	}

	#region Bonuses
	/// <summary>
	/// Indexed as [district][compound type]. Each int is a bitmask over BonusType. Awake creates
	/// District.COUNT inner lists, each with Max(CompoundType.COUNT, BonusType.COUNT) zeros.
	/// </summary>
	private List<List<int>> m_CompoundBonuses = new List<List<int>>();
	private int m_GlobalBonusFlags = 0;
	/// <summary>
	/// Created in Awake with one zeroed mask per District.
	/// </summary>
	private List<int> m_DistrictBonusFlags;
	/// <summary>
	/// Created in Awake with one zeroed mask per GroupID below MaxGroupCount.
	/// </summary>
	private List<int> m_FactionBonusFlags;
	#endregion Bonuses


	/// <summary>
	/// m_CurrentValue counts awards. HasProgressionDataElementBeenAwarded treats any value of 1 or
	/// more as awarded.
	/// </summary>
	[System.Serializable()]
	public class ProgressionDataElement
	{
		public int m_ID;
		public string m_Name;
		public float m_CurrentValue;
	}

	/// <summary>
	/// Searched linearly by m_ID, and every lookup in the class stops at the first match.
	/// </summary>
	public List<ProgressionDataElement> m_ProgressionData = new List<ProgressionDataElement>();

	public bool m_UseTestProgression = false;

	[Range(0, 1)]
	public float m_TestProgression;

	public int m_ProgressionDataElementCounter = 0;

	/// <summary>
	/// ID of the element whose award marks the tutorial as done. ForceFinishTutorial and
	/// HasFinishedTutorial use it.
	/// </summary>
	public static readonly int TutorialElement = 21;

	/// <summary>
	/// Indexed by SecurityKey, with SecurityKey.COUNT entries after Awake.
	/// </summary>
	private bool[] m_Keys;

	/// <summary>
	/// Taken at the end of Start and restored by OnReset. It stays null until Start runs, and while
	/// it is null OnReset skips the restore.
	/// </summary>
	private SaveProgressionManager m_DefaultSave;

	#region Bonus enum
	
	/// <summary>
	/// Each value is a bit position in the bonus masks. NONE is 0 and ShutDownPoisonGas is 31, so
	/// COUNT is 32 and the bonuses fill all 32 bits of an int; ShutDownPoisonGas occupies the sign
	/// bit. Loops over bonuses stop at COUNT.
	/// </summary>
	public enum BonusType
	{
		NONE,
		cctvSlowReinforcementCall,
		cctvSlowRateOfSuspiciousGain,
		enemySlowReinforcementTimerCall,
		enemyHealthDebuf,
		enemyArmorDebuf,
		enemyShieldDebuf,
		enemyShieldRegenDebuf,
		enemyDamageDebuf,
		enemyPlasmaDamageDebuf,
		enemyLaserDamageDebuf,
		enemyBallisticsDamageDebuf,
		enemyAimDebuf,
		patrolSizeDebuf,
		patrolCountDebuf,
		atmSiphonAmountIncrease,
		atmLocations,
		dataTerminalLocations,
		cctvCameraLocations,
		powerGeneratorLocations,
		ziplineLocations,
		ventLocations,
		poisonValveLocations,
		ammoBoxLocations,
		FREDDesignatorSpeedIncrease,
		disabledSentryGuns,
		checkpointGate1,

		checkpointGate2,
		
		FREDDesignatorDropCostReduction,
		
		FREDDesignatorDropAgentBoost,
		
		AgentDroneRespawnTimeMultiplier,
		
		ShutDownPoisonGas,
		
		COUNT,
	}

	#endregion Bonus enum

	#region Progression Manager singleton
	/// <summary>
	/// Assigned in Awake.
	/// </summary>
	private static ProgressionManager _ptr;

	/// <summary>
	/// Before Awake runs, this logs an error and returns null, so callers that dereference the
	/// result fail at that point.
	/// </summary>
	public static ProgressionManager Get()
	{
		if (_ptr == null)
		{
			Debug.LogError("Trying to access the progression manager before it has been created");
		}
		return _ptr;
	}
	#endregion Progression Manager singleton

	#region player progression
	/// <summary>
	/// A fraction of current progress over total progress, recalculated only when CalcProgression
	/// is called.
	/// </summary>
	public static float progression
	{
		get { return Get().m_CurrentProgression;}
	}

	/// <summary>
	/// The shown code only copies these three counters into and out of saves.
	/// </summary>
	public int m_EnemiesKilledWithoutBeingSeen = 0;
	public int m_DevsKilled = 0;
	public int m_DevsCloned = 0;

	private int m_ScientistCount = 0;
	private int m_DoctorCount = 0;
	private int m_ResearcherCount = 0;
	/// <summary>
	/// Bit ((int)district &amp; 31) is set each time a district is entered through CurrentDistrict.
	/// </summary>
	private int m_DistrictMask = 0;
	private bool m_HasSeenIntro = false;
	private int m_BankEnteredMask = 0;
	private float m_CurrentProgression = 0;
	/// <summary>
	/// Stays 0 until CalcProgression first computes it. After that it is cached for the rest of the
	/// session.
	/// </summary>
	private int m_TotalProgression = 0;

	private District m_CurrentDistrict = District.Tutorial;
	/// <summary>
	/// The setter does not compare the new value with the old one. Assigning the same district
	/// again re-runs every step below, including the entry count and the banner.
	/// CheckCurrentDistrict assigns only when the district differs.
	/// </summary>
	public District CurrentDistrict
	{
		get { return m_CurrentDistrict; }
		set 
		{
			//detect pacifist legendary

			int prevDistrict = (int)m_CurrentDistrict;
			m_CurrentDistrict = value;
			m_DistrictMask |= (1<<((int)m_CurrentDistrict & 31));
			ValueBroadcaster._Broadcast(ValueBroadcaster.GetIDIndex("DISTRICT_ENTERED"),(int)m_CurrentDistrict);

			// AudioManager can be absent, so the district is passed on only when an instance
			// exists.
			if (AudioManager.Get() != null)
			{
				AudioManager.Get().SetDistrict((int)m_CurrentDistrict);
			}


			switch (m_CurrentDistrict)
			{
				case District.RedLight:
					{
						break;
					}
				case District.Industrial:
					{
						Manager.GetAchievements().UnlockAchievement(Achievement.ENTER_INDUSTRIAL);
						break;
					}
				case District.Grid:
					{
						Manager.GetAchievements().UnlockAchievement(Achievement.ENTER_GRID);
						break;
					}
				case District.CBD:
					{
						Manager.GetAchievements().UnlockAchievement(Achievement.ENTER_CBD);
						break;
					}
				case District.BossFight:
					{
						Manager.GetAchievements().UnlockAchievement(Achievement.ENTER_DRACOGENICS);
						break;
					}
				case District.COUNT:
				case District.NONE:
				default:
				{	
					break;
				}
			}

			// Grants a pacifist achievement only on the first entry into the new district, because
			// the entry count is still 0 until it is incremented further down. The district being
			// left must also have no recorded kills. For example, leaving RedLight with 0 kills to
			// enter Industrial for the first time unlocks INDUSTRIAL_PACIFIST. Tutorial has no
			// case here, so entering Tutorial never grants one.
			if (m_PacifistEnabled && m_TimesEnteredEachDistrict[(int)m_CurrentDistrict] == 0 && m_EnemiesKilledEachDistrict[prevDistrict] == 0)
			{
				switch (m_CurrentDistrict)
				{
				case District.RedLight:
				{
						Manager.GetAchievements().UnlockAchievement(Achievement.DOWNTOWN_PACIFIST);
						break;
					}
				case District.Industrial:
				{
						Manager.GetAchievements().UnlockAchievement(Achievement.INDUSTRIAL_PACIFIST);
						break;
					}
				case District.Grid:
				{
						Manager.GetAchievements().UnlockAchievement(Achievement.GRID_PACIFIST);
						break;
					}
				case District.CBD:
				{
						Manager.GetAchievements().UnlockAchievement(Achievement.CBD_PACIFIST);
						break;
					}
				case District.BossFight:
				{
						Manager.GetAchievements().UnlockAchievement(Achievement.DRACOGENICS_PACIFIST);
						break;
					}
				}
			}

			// Entering Industrial, Grid or CBD grants the checkpoint key leading into it. AddKey
			// raises its event only when the key was not already held.
			switch (m_CurrentDistrict)
			{
				case District.NONE:
				case District.Tutorial:
				case District.RedLight:
				case District.BossFight:
				case District.COUNT:
				{
						break;
					}
				case District.Industrial:
				{
						AddKey(SecurityKey.Checkpoint_to_IND);
						break;
					}
				case District.Grid:
				{
						AddKey(SecurityKey.Checkpoint_to_GRID);
						break;
					}
				case District.CBD:
				{
						AddKey(SecurityKey.Checkpoint_to_CBD);
						break;
					}
			}

			// Must come after the pacifist check, which relies on a count of 0 to detect the first
			// entry.
			m_TimesEnteredEachDistrict[(int)m_CurrentDistrict] += 1;
			// Resets on every district change. FromSave sets it to 1 when pacifist tracking is
			// off.
			m_EnemiesKilled = 0;
			// A banner appears only if a localisation token exists for "BANNER_" plus the district
			// name. BossFight shows no third district line.
			if (TextManager.HasToken("BANNER_" + m_CurrentDistrict))
			{
				if (m_CurrentDistrict == District.BossFight)
				{
					Manager.GetUIManager().ShowBannerMessage(TextManager.GetLoc("BANNER_" + m_CurrentDistrict, true),
					                                         TextManager.GetLoc("BANNER_WELCOME", true),
					                                         null
					                                         ,-1);
				}
				else
				{
					Manager.GetUIManager().ShowBannerMessage(TextManager.GetLoc("BANNER_" + m_CurrentDistrict, true),
					                                         TextManager.GetLoc("BANNER_WELCOME", true),
					                                         TextManager.GetLoc("BANNER_DISTRICT", false, true)
					                                         ,-1);
				}

			}

			// A subscriber that throws is logged instead of propagating into the caller. When the
			// caller is the CheckCurrentDistrict coroutine, an unhandled exception would end that
			// coroutine in Unity.
			try 
			{
				if (OnDistrictChange != null)
				{
					OnDistrictChange.Invoke(value);
				}
			}
			catch (System.Exception ex)
			{
				Debug.LogError(" system exception changing district  ex" + ex);
			}
		}
	}

	public bool HasSeenIntro()
	{
		return m_HasSeenIntro;
	}

	/// <summary>
	/// Only BossFight counts as kill-on-sight.
	/// </summary>
	public bool DistrictIsKillOnSight()
	{
		return m_CurrentDistrict == District.BossFight;
	}

	/// <summary>
	/// FromSave always forces this flag to true, and OnReset clears it afterwards.
	/// </summary>
	public void FlagIntroSeen(bool seenIntro = true)
	{
		m_HasSeenIntro = seenIntro;
	}

	//return districts this code has been in
	public bool HasEnteredDistrict(District d)
	{
		// Tests the bit that the CurrentDistrict setter sets in m_DistrictMask.
		return (m_DistrictMask & (1<<(int)d)) > 0;
	}

	/// <summary>
	/// Sized to District.COUNT. FromSave replaces both arrays with clones or with zeroed arrays.
	/// </summary>
	private int[] m_TimesEnteredEachDistrict = new int[(int)District.COUNT]; 
	private int[] m_EnemiesKilledEachDistrict = new int[(int)District.COUNT];
	#endregion player progression

	#region cctv camera tracking per-district

	/// <summary>
	/// Stays false until FromSave loads a snapshot whose m_LocalSave is above 1. The default
	/// snapshot qualifies, so a reset turns pacifist tracking on.
	/// </summary>
	private bool m_PacifistEnabled = false;
	private int m_EnemiesKilled = 0;

	/// <summary>
	/// One linked list per district, created in Awake.
	/// </summary>
	private LinkedList<CctvCamera>[] m_CamerasPerDistrict;

	/// <summary>
	/// Returns the node so the caller can later remove it in constant time and re-add that same
	/// node with ReAddCameraToDistric.
	/// </summary>
	public LinkedListNode<CctvCamera> AddCameraToDistric(int district, CctvCamera _cam)
	{
		LinkedListNode<CctvCamera> newNode = new LinkedListNode<CctvCamera>(_cam);
		m_CamerasPerDistrict[district].AddLast(newNode);
		return newNode;
	}
	/// <summary>
	/// A node that is in no list is ignored, so a second removal does nothing. The achievement is
	/// chosen by the district argument, not by the list the node belongs to, and it unlocks when
	/// that list holds only this node.
	/// </summary>
	public void RemoveCameraFromDistrict(District district, LinkedListNode<CctvCamera> _node)
	{
		if (_node.List != null)
		{
			if (_node.List.Count == 1 /* is last camera in district*/)
			{
				switch (district) {
					case District.Tutorial:
						Manager.GetAchievements().UnlockAchievement(Achievement.NO_BIG_BROTHER_TUTORIAL);
						break;
					case District.RedLight:
						Manager.GetAchievements().UnlockAchievement(Achievement.NO_BIG_BROTHER_DOWNTOWN);
						break;
					case District.Industrial:
						Manager.GetAchievements().UnlockAchievement(Achievement.NO_BIG_BROTHER_INDUSTRIAL);
						break;
					case District.Grid:
						Manager.GetAchievements().UnlockAchievement(Achievement.NO_BIG_BROTHER_GRID);
						break;
					case District.CBD:
						Manager.GetAchievements().UnlockAchievement(Achievement.NO_BIG_BROTHER_CBD);
						break;
					case District.BossFight:
						Manager.GetAchievements().UnlockAchievement(Achievement.NO_BIG_BROTHER_DRACOGENICS);
						break;
				}
			}
			_node.List.Remove(_node);
		}
	}
	/// <summary>
	/// Re-adds the node only when it is detached. .NET LinkedList throws if you add a node that
	/// already belongs to a list.
	/// </summary>
	public void ReAddCameraToDistric(int district, LinkedListNode<CctvCamera> _node)
	{
		if (_node.List == null)
		{
			m_CamerasPerDistrict[district].AddLast(_node);
		}
	}

	public int GetCameraDistrictCount()
	{
		// Uses the current district as the index into the per-district camera lists.
		return m_CamerasPerDistrict[(int)CurrentDistrict].Count;
	}
	public int GetCameraDistrictCount(District _dist)
	{
		return m_CamerasPerDistrict[(int)_dist].Count;
	}

	public int GetKilledDistrictCount(District _dist)
	{
		// Counts only kills recorded by EnemyKilled while the district was current.
		return m_EnemiesKilledEachDistrict[(int)_dist];
	}

	#endregion fin

	#region Event Delegates

	public delegate void OnOnProgressDataChangedDelegate(int id);
	public delegate void OnSecurityKeyChangeDelegate(SecurityKey key);
	public delegate void OnDistrictChangeDelegate(District d);
	public delegate void OnBonusChangeDelegate(BonusType b);
	public delegate void OnBonusFlagsChangeDelegate(int flags);
	public delegate void OnBonusFlagListChangeDelegate(List<int> flagList);
	public delegate void OnCompoundBonusFlagsChangeDelegate(BonusType b, District d, Compound.CompoundType c, bool val);
	public delegate void OnResourcesChangedDelegate();
	public delegate void OnProgressionChangedDelegate();

	#endregion Event Delegates

	#region Events
	/// <summary>
	/// Every event is null-checked before it is raised. Subscribers run synchronously inside the
	/// method that changes the state.
	/// </summary>
	public event OnOnProgressDataChangedDelegate OnProgressDataChanged;
	public event OnSecurityKeyChangeDelegate OnSecurityKeyChange;
	public event OnDistrictChangeDelegate OnDistrictChange;
	public event OnBonusChangeDelegate OnBonusChange;

	public event OnBonusFlagsChangeDelegate OnGlobalBonusFlagsChange;
	public event OnBonusFlagListChangeDelegate OnDistrictBonusFlagsChange;
	public event OnBonusFlagListChangeDelegate OnFactionBonusFlagsChange;
	public event OnCompoundBonusFlagsChangeDelegate OnCompoundBonusFlagsChange;

	public event OnResourcesChangedDelegate OnResourcesChanged;
	public event OnProgressionChangedDelegate OnProgressionChanged;
	#endregion Events

	/// <summary>
	/// Restores progression values first, then repairs one compound bit, then re-applies each bonus
	/// bit through the setters, then keys, counters, masks and the per-district arrays. Going
	/// through the setters fires OnBonusChange and rebuilds the location text on every call. That
	/// is 32 calls per mask, for every district, faction and saved compound entry.
	/// </summary>
	public void FromSave(SaveProgressionManager pmSave)
	{
		// Each saved ID is matched to the first element with that ID. Saved IDs with no element
		// are ignored, and elements missing from the save keep their current values.
		for (int i = 0; i < pmSave.m_ProgressionIDs.Count; ++i)
		{
			for (int iProgressionData = 0; iProgressionData < m_ProgressionData.Count; ++iProgressionData)
			{
				if (m_ProgressionData[iProgressionData].m_ID == pmSave.m_ProgressionIDs[i])
				{
					// The event fires only for elements whose value actually changes.
					if (m_ProgressionData[iProgressionData].m_CurrentValue != pmSave.m_ProgressionValues[i])
					{

						m_ProgressionData[iProgressionData].m_CurrentValue = pmSave.m_ProgressionValues[i];

						if (OnProgressDataChanged != null)
						{
							OnProgressDataChanged.Invoke(m_ProgressionData[iProgressionData].m_ID);
						}
					}

					break;
				}
			}
		}

		
		//"compound shift" error. (header text after compound text in ui) previous saves will have these flags set. this is to avoid that.
		if ( (pmSave.m_CompoundBonuses[(int)District.Industrial].m_CompoundBonuses[(int)Compound.CompoundType.Other] & (1<<25)) > 0)
		{
			// Edits the passed save object itself, so the bonus loop below reads bit 25 from
			// Cathedral instead of Other. OnReset passes m_DefaultSave, so that snapshot is edited
			// in the same way.
			pmSave.m_CompoundBonuses[(int)District.Industrial].m_CompoundBonuses[(int)Compound.CompoundType.Cathedral] |= (1<<25);
			pmSave.m_CompoundBonuses[(int)District.Industrial].m_CompoundBonuses[(int)Compound.CompoundType.Other] &= (~(1<<25));
		}
		

		// For each bonus bit b, reads bit b of every saved mask. A district or faction with no
		// saved entry gets false, so a shorter list clears those flags.
		for (int b = 0; b < (int)ProgressionManager.BonusType.COUNT; ++b)
		{
			BonusType bonus = (BonusType)b;
			SetGlobalBonus(bonus, (pmSave.m_GlobalBonusFlags & (1 << b)) != 0);

			for (int d = 0; d < (int)District.COUNT; ++d)
			{
				bool val = false;
				if (pmSave.m_DistrictBonusFlags != null && pmSave.m_DistrictBonusFlags.Count > d)
				{
					val = (pmSave.m_DistrictBonusFlags[d] & (1 << b)) != 0;
				}
				SetDistrictBonus(bonus, (District)d, val);
				
			}

			for (int faction = 0; faction < (int)GroupID.MaxGroupCount; ++faction)
			{
				bool val = false;
				if (pmSave.m_FactionBonusFlags != null && pmSave.m_FactionBonusFlags.Count > faction)
				{
					val = (pmSave.m_FactionBonusFlags[faction] & (1 << b)) != 0;
				}
				SetFactionBonus(bonus, (GroupID)faction, val);
			}

			// The number of compound types applied per district comes from the saved inner list's
			// length, so compound types beyond that length keep their current bits.
			for (int d = 0; d < (int)District.COUNT; ++d)
			{
				if (pmSave.m_CompoundBonuses != null && pmSave.m_CompoundBonuses.Count > d)
				{
					for (int compoundBonus = 0; compoundBonus < pmSave.m_CompoundBonuses[d].m_CompoundBonuses.Count; ++compoundBonus)
					{

						bool val = false;
						if (pmSave.m_CompoundBonuses[d] != null && pmSave.m_CompoundBonuses[d].m_CompoundBonuses.Count > compoundBonus)
						{
							val = (pmSave.m_CompoundBonuses[d].m_CompoundBonuses[compoundBonus] & (1 << b)) != 0;
						}
						SetCompoundBonus(bonus, (District)d, (Compound.CompoundType) compoundBonus, val);
					}
				}
				
			}
		}

		// Any key whose index lies beyond the saved array's length is removed. AddKey and
		// RemoveKey raise events only when the key's state changes.
		for (int i = 0; i < (int)SecurityKey.COUNT; ++i)
		{
			if (pmSave.m_Keys.Length > i && pmSave.m_Keys[i])
			{
				AddKey((SecurityKey)i);
			}
			else
			{
				RemoveKey((SecurityKey)i);
			}
		}

		m_DoctorCount = pmSave.m_DoctorCount;
		m_ScientistCount = pmSave.m_ScientistCount;
		m_ResearcherCount = pmSave.m_ResearcherCount;
		m_BankEnteredMask = pmSave.m_BankEnteredMask;
		MoneyManager.UpdateATMIcons();

		m_DistrictMask = pmSave.m_DistrictMask;
		m_HasSeenIntro = true; //if it wasn't before, we don't need to trigger it

		m_EnemiesKilledWithoutBeingSeen = pmSave.m_EnemiesKilledWithoutBeingSeen;
		m_EnemiesKilled = pmSave.m_EnemiesKilled;
		m_DevsKilled = pmSave.m_DevsKilled;
		m_DevsCloned = pmSave.m_DevsCloned;

		// A snapshot from the SaveProgressionManager(manager) constructor has m_LocalSave 2, so 2
		// > 1 enables tracking. A value of 0 or 1 disables it and sets m_EnemiesKilled to 1.
		m_PacifistEnabled = pmSave.m_LocalSave > 1;
		if (!m_PacifistEnabled)
		{
			m_EnemiesKilled = 1;
		}


		if (pmSave.m_TimesEnteredEachDistrict == null)
		{
			m_TimesEnteredEachDistrict = new int[(int)District.COUNT];
		}
		else
		{
			// Cloning keeps the manager's arrays separate from the save object's, so later kills
			// do not change the save.
			m_TimesEnteredEachDistrict = (int[])pmSave.m_TimesEnteredEachDistrict.Clone();
		}

		if (pmSave.m_EnemiesKilledEachDistrict == null)
		{
			m_EnemiesKilledEachDistrict = new int[(int)District.COUNT];
		}
		else
		{
			m_EnemiesKilledEachDistrict = (int[])pmSave.m_EnemiesKilledEachDistrict.Clone();
		}
		


	}

	/// <summary>
	/// Replays OnDistrictChange for each district bit in m_DistrictMask, in ascending district
	/// order. It bypasses the CurrentDistrict setter, so no achievements, keys, banners or entry
	/// counts are touched. Each district's exception is logged separately, so one failure does not
	/// stop the rest. It finishes by raising OnResourcesChanged.
	/// </summary>
	internal void HackeyFromSaveStuff()
	{
		//manaully trigger district changes for entered districts
		for (int d = 0; d < (int)District.COUNT; ++d)
		{
			if ((m_DistrictMask & (1<<d)) > 0)
			{
				try
				{
					OnDistrictChange((District)d);
				}
				catch(System.Exception ex)
				{
					Debug.LogError(" system exception changing district " + d + " exception " + ex);
				}

			}
		}

		InvokeOnResourcesChanged();
	}


	#region bonuses

	#region setters

	/// <summary>
	/// Raises both events and refreshes the location text even when the bit does not change.
	/// Manager.GetCamera() must be available whenever this is called.
	/// </summary>
	public void SetGlobalBonus(BonusType b, bool val = true)
	{
		if (val)
		{
			// Bonus bits are masked to the range 0..31 when stored. The Has* readers shift by the
			// raw value, so bonus indexes must stay below 32.
			m_GlobalBonusFlags |= (1 << ((int)b  & 31));
		}
		else
		{
			m_GlobalBonusFlags &= ~(1 << ((int)b & 31));
		}

		if (OnBonusChange != null)
		{
			OnBonusChange(b);
		}

		if (OnGlobalBonusFlagsChange != null)
		{
			OnGlobalBonusFlagsChange(m_GlobalBonusFlags);
		}

		// Refreshes m_DistrictLookingAt from the camera target. The text this call returns is not
		// kept here.
		UpdateLocationText(Manager.GetCamera().m_target);
	}

	/// <summary>
	/// Shifts by the raw bonus value, unlike the setters, which mask the value with &amp; 31.
	/// </summary>
	public bool HasGlobalBonus(BonusType b)
	{
		return (m_GlobalBonusFlags & (1 << (int)b)) != 0;
	}

	/// <summary>
	/// d indexes m_DistrictBonusFlags, which holds District.COUNT entries after Awake.
	/// </summary>
	public void SetDistrictBonus(BonusType b, District d, bool val = true)
	{
		if (val)
		{
			Debug.LogError("SetDistrictBonus " + b + " " + d + " " + val);
			m_DistrictBonusFlags[(int)d] |= (1 << ((int)b & 31));
		}
		else
		{
			m_DistrictBonusFlags[(int)d] &= ~(1 << ((int)b & 31));
		}

		// Only the ATM siphon bonus triggers a recomputation of the siphon amount.
		if (b == BonusType.atmSiphonAmountIncrease)
		{
			MoneyManager.UpdateSiphonAmount();
		}
		if (OnBonusChange != null)
		{
			OnBonusChange(b);
		}

		if (OnDistrictBonusFlagsChange != null)
		{
			OnDistrictBonusFlagsChange(m_DistrictBonusFlags);
		}

		UpdateLocationText(Manager.GetCamera().m_target);
	}

	public bool HasDistrictBonus(BonusType b, District d)
	{
		return (m_DistrictBonusFlags[(int)d] & (1 << (int)b)) != 0;
	}

	/// <summary>
	/// faction indexes m_FactionBonusFlags, which holds GroupID.MaxGroupCount entries after Awake.
	/// </summary>
	public void SetFactionBonus(BonusType b, GroupID faction, bool val = true)
	{
		if (val)
		{
			Debug.LogError("SetFactionBonus " + b + " " + faction + " " + val);
			m_FactionBonusFlags[(int)faction] |= (1 << ((int)b & 31));
		}
		else
		{
			m_FactionBonusFlags[(int)faction] &= ~(1 << ((int)b & 31));
		}

		if (OnBonusChange != null)
		{
			OnBonusChange(b);
		}

		if (OnFactionBonusFlagsChange != null)
		{
			OnFactionBonusFlagsChange(m_FactionBonusFlags);
		}

		UpdateLocationText(Manager.GetCamera().m_target);
	}

	public bool HasFactionBonus(BonusType b, GroupID faction)
	{
		return (m_FactionBonusFlags[(int)faction] & (1 << (int)b)) != 0;
	}

	/// <summary>
	/// c indexes the district's inner list, which holds at least 32 entries after Awake.
	/// </summary>
	public void SetCompoundBonus(BonusType b, District d, Compound.CompoundType c, bool val = true)
	{
		if (val)
		{
			Debug.LogError("SetCompoundBonus " + b + " " + d + " " + c +  " " + val);
			m_CompoundBonuses[(int)d][(int)c] |= (1 << ((int)b & 31));
		}
		else
		{
			m_CompoundBonuses[(int)d][(int)c] &= ~(1 << ((int)b & 31));
		}

		if (OnBonusChange != null)
		{
			OnBonusChange(b);
		}

		if (OnCompoundBonusFlagsChange != null)
		{
			OnCompoundBonusFlagsChange(b, d, c, val);
		}

		UpdateLocationText(Manager.GetCamera().m_target);
	}

	/// <summary>
	/// Unlike the other Has* methods, this checks both indexes first and returns false when either
	/// is out of range. DoNetworkBroadcastSyncManager relies on this when it walks every enum
	/// value.
	/// </summary>
	public bool HasCompoundBonus(BonusType b, District d, Compound.CompoundType c)
	{
		return (int)d < m_CompoundBonuses.Count &&
			(int)c < m_CompoundBonuses[(int)d].Count &&
				(m_CompoundBonuses[(int)d][(int)c] & (1 << ((int)b))) != 0;
	}

	#endregion setters

	/// <summary>
	/// Maps each bonus to its magnitude. For example, enemyHealthDebuf gives 0.85 and
	/// atmSiphonAmountIncrease gives 1.4, while both patrol bonuses give -1. Bonuses without a
	/// magnitude of their own, such as the location flags, fall through to 1.
	/// </summary>
	private float GetBonusValue(BonusType b)
	{
		switch(b)
		{
			case BonusType.cctvSlowReinforcementCall:
				return 0.5f;
			case BonusType.cctvSlowRateOfSuspiciousGain:
				return 0.5f;
			case BonusType.enemySlowReinforcementTimerCall:
				return 0.5f;
			case BonusType.enemyHealthDebuf:
				return 0.85f;
			case BonusType.enemyArmorDebuf:
				return 0.8f;
			case BonusType.enemyShieldDebuf:
				return 0.8f;
			case BonusType.enemyShieldRegenDebuf:
				return 0.75f;
			case BonusType.enemyDamageDebuf:
				return 0.9f;
			case BonusType.enemyAimDebuf:
				return 0.96f;
			case BonusType.patrolSizeDebuf:
				return -1f;
			case BonusType.patrolCountDebuf:
				return -1f;
			case BonusType.atmSiphonAmountIncrease:
				return 1.4f;
			case BonusType.FREDDesignatorSpeedIncrease:
				return 4f;
			case BonusType.FREDDesignatorDropCostReduction:
				return 0.2f;
			case BonusType.AgentDroneRespawnTimeMultiplier:
				return 0.5f;





			case BonusType.enemyPlasmaDamageDebuf:
			case BonusType.enemyBallisticsDamageDebuf:

			case BonusType.atmLocations:
			case BonusType.cctvCameraLocations:
			case BonusType.powerGeneratorLocations:
			case BonusType.ziplineLocations:
			case BonusType.ventLocations:
			case BonusType.poisonValveLocations:
			case BonusType.ammoBoxLocations:
			case BonusType.disabledSentryGuns:

			case BonusType.checkpointGate2:
			case BonusType.FREDDesignatorDropAgentBoost:
			case BonusType.ShutDownPoisonGas:
			default:
				return 1;


		}
	}

	/// <summary>
	/// Returns 1 when the bonus is off, which is a neutral factor. For example, with
	/// enemyHealthDebuf active, a value of 100 scaled by the result becomes 85; with it off, the
	/// value stays 100.
	/// </summary>
	public float GetGlobalBonus(BonusType b)
	{
		if (HasGlobalBonus(b))
		{
			return GetBonusValue(b);
		}
		else
		{
			return 1;
		}
	}

	public float GetDistrictBonus(BonusType b, District d)
	{
		if (HasDistrictBonus(b, d))
		{
			return GetBonusValue(b);
		}
		else
		{
			return 1;
		}
	}

	public float GetFactionBonus(BonusType b, GroupID faction)
	{
		if (HasFactionBonus(b, faction))
		{
			return GetBonusValue(b);
		}
		else
		{
			return 1;
		}
	}

	public float GetCompoundBonus(BonusType b, District d, Compound.CompoundType c)
	{
		if (HasCompoundBonus(b, d, c))
		{
			return GetBonusValue(b);
		}
		else
		{
			return 1;
		}
	}

	#endregion bonuses

	#region Unity Load order

	#region Unity Awake, Start
	/// <summary>
	/// Runs before any Start, so the singleton pointer and every per-district and per-faction list
	/// exist before Start or FromSave indexes them.
	/// </summary>
	public void Awake()
	{
		SaveGame.OnReset += OnReset;

		_ptr = this;

		m_CamerasPerDistrict = new LinkedList<CctvCamera>[(int)District.COUNT];
		for (int i = 0; i < (int)District.COUNT; ++i)
		{
			m_CamerasPerDistrict[i] = new LinkedList<CctvCamera>();
		}

		m_DistrictBonusFlags = new List<int>();

		// District masks and compound lists are built in the same loop, so both end up with
		// District.COUNT entries.
		while (m_DistrictBonusFlags.Count < (int)District.COUNT)
		{
			m_DistrictBonusFlags.Add(0);
			m_CompoundBonuses.Add(new List<int>());
			// BonusType.COUNT is 32, so each inner list holds at least 32 ints whatever
			// CompoundType.COUNT is.
			int numCompoundBonus = Mathf.Max((int)Compound.CompoundType.COUNT, (int)ProgressionManager.BonusType.COUNT);
			while (m_CompoundBonuses[m_CompoundBonuses.Count - 1].Count < numCompoundBonus)
			{
				m_CompoundBonuses[m_CompoundBonuses.Count - 1].Add(0);
			}
		}

		m_FactionBonusFlags = new List<int>();
		while (m_FactionBonusFlags.Count < (int)GroupID.MaxGroupCount)
		{
			m_FactionBonusFlags.Add(0);
		}


		//security keys
		m_Keys = new bool[(int) SecurityKey.COUNT];
		for (int i = 0; i < m_Keys.Length; ++i)
		{
			m_Keys[i] = false;
		}
	}

	void OnDestroy()
	{
		// Unsubscribes so that a reset after destruction does not call into this object.
		SaveGame.OnReset -= OnReset;
	}

	/// <summary>
	/// The snapshot is taken last, so the default save already includes the Tutorial entry made at
	/// the start of this method and any tutorial award forced by debug options.
	/// </summary>
	void Start()
	{
		CurrentDistrict = District.Tutorial;
		StartCoroutine(CheckCurrentDistrict());
		CalcProgression();

		foreach (Facility f in Facility.AllFacilities)
		{
			if (f != null)
			{
				f.OnFacilityBreached += new Facility.OnFacilityBreachedDelegate(this.OnFacilityBreached);
			}
		}

		if (DebugOptions.Get() != null && DebugOptions.Get().m_ForceTutorialFinished)
		{
			ForceFinishTutorial();
		}





		m_DefaultSave = new SaveProgressionManager(this);

	}

	/// <summary>
	/// Only bank facilities count. The district is taken from the facility's position.
	/// </summary>
	public void OnFacilityBreached(Facility facility, AIEntity aie)
	{
		if (facility.m_IsBank)
		{
			SetDistrictBankEntered(TileMap.Get().GetDistrict(facility.transform.position), true);
		}
	}

	/// <summary>
	/// Sets or clears bit ((int)d &amp; 31), then updates the ATM icons to match.
	/// </summary>
	public void SetDistrictBankEntered(District d, bool value)
	{
		if (value)
		{
			m_BankEnteredMask |= (1 << ((int)d & 31));
		}
		else
		{
			m_BankEnteredMask &= ~(1 << ((int)d & 31));
		}
		
		MoneyManager.UpdateATMIcons();
	}

	/// <summary>
	/// Polls every frame and follows only the first agent returned by AgentAI.FirstAgentAi. It
	/// writes CurrentDistrict only when the district differs.
	/// </summary>
	IEnumerator CheckCurrentDistrict()
	{
		while (true)
		{
			AgentAI firstAgent = AgentAI.FirstAgentAi();
			if (firstAgent != null)
			{
				District district = TileMap.Get().GetDistrict(firstAgent.GetPosition());
				if (district != CurrentDistrict)
				{
					CurrentDistrict = district;
				}
			}
			
			yield return null;
		}
	}

	#endregion Unity Awake, Start
	#region Progression

	/// <summary>
	/// The total is summed once, while it is still 0, and reused afterwards. For example, items at
	/// 30 of 120 and skills at 10 of 80 give 40 out of 200, which is 0.2. The event fires only when
	/// the fraction changes.
	/// </summary>
	public void CalcProgression()
	{
		float prevProg = m_CurrentProgression;
		ItemManager im = Manager.GetItemManager();
		SkillManager sm = Manager.GetSkillManager();

		if (m_TotalProgression == 0)
		{
			m_TotalProgression = im.GetTotalProgression();
			m_TotalProgression += sm == null ? 0 : sm.GetTotalProgression();
		}

		int currentProg = im.GetCurrentProgression();
		currentProg += sm == null ? 0 : sm.GetCurrentProgression();

		m_CurrentProgression = (float)currentProg / (float)m_TotalProgression;
		if (m_CurrentProgression != prevProg && OnProgressionChanged != null)
		{
			OnProgressionChanged();
		}

	}

	#endregion Progression

	#endregion Unity Load order

	#region resources
	public int GetDoctorCount()
	{
		return m_DoctorCount;
	}

	/// <summary>
	/// Stores the count even when it is negative, logging an error in that case. The achievement
	/// unlock is requested on every call at 10 or more, and OnResourcesChanged fires every time.
	/// </summary>
	public void SetResearcherCount(int count)
	{
		m_ResearcherCount = count;

		if (m_ResearcherCount < 0)
		{
			Debug.LogError("Somehow got below 0 researchers.");
		}

		if (m_ResearcherCount >= 10)
		{
			Manager.GetAchievements().UnlockAchievement(Achievement.TEN_RESEARCHERS);
		}

		InvokeOnResourcesChanged();
	}

	/// <summary>
	/// Does not change m_ResearcherCount itself. It sends the new total through the local player's
	/// RPC, and on a remote client it does nothing.
	/// </summary>
	public void AddResearcher(int count = 1)
	{
		if (!SrNetworkManager.RemoteClient)
		{
			Manager.GetNetworkManager().PlayerManager.GetLocalPlayer().CallRpcSetResearcherCount(m_ResearcherCount + count);
		}
	}

	public void RemoveResearcher()
	{
		if (!SrNetworkManager.RemoteClient)
		{
			Manager.GetNetworkManager().PlayerManager.GetLocalPlayer().CallRpcSetResearcherCount(m_ResearcherCount - 1);
		}
	}

	public int GetResearcherCount()
	{
		return m_ResearcherCount;
	}

	#endregion resources

	#region wanted total

	/// <summary>
	/// Adds the wanted totals of the four agent classes and skips any class that has no agent.
	/// </summary>
	public float GetTotalWanted()
	{
		float totalWanted = 0f;

		if (AgentAI.GetAgent(AgentAI.AgentClass.Soldier) != null)
		{
			totalWanted += AgentAI.GetAgent(AgentAI.AgentClass.Soldier).WantedTotal;
		}
		if (AgentAI.GetAgent(AgentAI.AgentClass.Support) != null)
		{
			totalWanted += AgentAI.GetAgent(AgentAI.AgentClass.Support).WantedTotal;
		}
		if (AgentAI.GetAgent(AgentAI.AgentClass.Assassin) != null)
		{
			totalWanted += AgentAI.GetAgent(AgentAI.AgentClass.Assassin).WantedTotal;
		}
		if (AgentAI.GetAgent(AgentAI.AgentClass.Hacker) != null)
		{
			totalWanted += AgentAI.GetAgent(AgentAI.AgentClass.Hacker).WantedTotal;
		}

		return totalWanted;
	}


	#endregion wanted total

	#region progression data
	private ProgressionDataElement GetProgressionDataElement(int id)
	{
		ProgressionDataElement element = null;
		// Linear search that stops at the first element with the ID. It returns null when no
		// element matches.
		for (int i = 0 ; i < m_ProgressionData.Count && element == null; ++i)
		{
			if (id == m_ProgressionData[i].m_ID)
			{
				element = m_ProgressionData[i];
			}
		}
		return element;
	}

	/// <summary>
	/// An unknown ID is ignored without any event. Repeated awards keep counting past 1.
	/// </summary>
	public void AwardProgressionDataElement(int id)
	{
		ProgressionDataElement element = null;
		for (int i = 0 ; i < m_ProgressionData.Count && element == null; ++i)
		{
			if (id == m_ProgressionData[i].m_ID)
			{
				element = m_ProgressionData[i];
			}
		}

		if (element != null)
		{
			element.m_CurrentValue += 1;
			InvokeOnProgressDataChanged(id);
		}

	}

	public void InvokeOnProgressDataChanged(int id)
	{
		if (OnProgressDataChanged != null)
		{
			OnProgressDataChanged(id);
		}
	}

	/// <summary>
	/// Returns true for an empty list.
	/// </summary>
	public bool HasAllProgressionDataElements(List<int> elementIDs)
	{
		for (int i = 0 ; i < elementIDs.Count; i++)
		{
			if (!HasProgressionDataElementBeenAwarded(elementIDs[i]))
			{
				return false;
			}		
		}

		return true;
	}

	public bool HasProgressionDataElementBeenAwarded(int id)
	{
		ProgressionDataElement element = GetProgressionDataElement(id);
		return element != null && element.m_CurrentValue >= 1;
	}

	#endregion progression data

	/// <summary>
	/// Uses its own constant of 1.5, making the timer 50% longer, instead of the 0.5 that
	/// GetBonusValue gives for the same bonus.
	/// </summary>
	public float GetDistrictBonusReinforcementTimerMultiplier(District district)
	{
		const float ReducedReinforceTimerMult = 1.5f;

		//bonus = increased timer by 50%
		if (HasDistrictBonus(BonusType.enemySlowReinforcementTimerCall
		                     , district))
		{
			return ReducedReinforceTimerMult;
		}

		return 1.0f;
	}



	#region stealth versus combat

	/// <summary>
	/// Always divides by 4, and a missing agent contributes 0. For example, two agents at 0.8 with
	/// the other two absent average to 0.4.
	/// </summary>
	public float GetPlayerStealthVsCombat()
	{
		float stealthVsCombat = 0.0f;

		//for each player
		stealthVsCombat += GetAgentStealthVsCombat(AgentAI.AgentClass.Soldier);				
		stealthVsCombat += GetAgentStealthVsCombat(AgentAI.AgentClass.Hacker);
		stealthVsCombat += GetAgentStealthVsCombat(AgentAI.AgentClass.Support);
		stealthVsCombat += GetAgentStealthVsCombat(AgentAI.AgentClass.Assassin);

		//total / 4 gives average over the agents.
		stealthVsCombat /= 4.0f;

		return stealthVsCombat; 
	}

	/// <summary>
	/// Averages the agent's item value and its skill value. A missing agent returns 0.
	/// </summary>
	public float GetAgentStealthVsCombat(AgentAI.AgentClass aClass)
	{
		AgentAI _agent = AgentAI.GetAgent(aClass);


		float _agentVsCombat = 0.0f;
		if(_agent != null)
		{
			Items _personalitems = _agent.GetComponent<Items>();
			_agentVsCombat +=  _personalitems.GetStealthVsCombat();
						
			_agentVsCombat +=  
				Manager.GetSkillManager().GetAgentStealthVsCombat(aClass);
						
			//final div by two gives combination of skills/item for each player.
			_agentVsCombat /= 2.0f;
		}
		return _agentVsCombat;
	}
	#endregion stealth versus combat

	#region security keys
	
	public bool HasSecurityClearence(SecurityKey key)
	{
		// AnyKey always passes, and the debug unlock-all-doors option lets every key pass.
		return key.Equals(SecurityKey.AnyKey) || HasKey(key) || DebugOptions.Get().m_UnlockAllDoors;
	}

	public bool HasKey(SecurityKey key)
	{
		return m_Keys[(int) key];
	}

	public void AddKey(SecurityKey key)
	{
		if (!m_Keys[(int) key])
		{
			m_Keys[(int) key] = true;
			if (OnSecurityKeyChange != null)
			{
				OnSecurityKeyChange(key);
			}
		}
	}
	
	public void RemoveKey(SecurityKey key)
	{
		if (m_Keys[(int) key])
		{
			m_Keys[(int) key] = false;
			if (OnSecurityKeyChange != null)
			{
				OnSecurityKeyChange(key);
			}
		}
	}

	#endregion security keys

	private void InvokeOnResourcesChanged()
	{
		if (OnResourcesChanged != null)
		{
			OnResourcesChanged();
		}
	}

	#region district saveload stuff
	public void EnemyKilled()
	{
		// Counts the kill against the current district, but only when that district is within the
		// array's bounds.
		if (m_EnemiesKilledEachDistrict != null && (int)m_CurrentDistrict < m_EnemiesKilledEachDistrict.Length)
		{
			m_EnemiesKilledEachDistrict[(int)m_CurrentDistrict]++;
		}
	}
	#endregion

	#region location/bonus text


	/// <summary>
	/// Holds the last real district the view was over. NONE and COUNT results leave it unchanged.
	/// </summary>
	private District m_DistrictLookingAt = District.Tutorial;
	private void UpdateLookAtDistrict(Vector3 worldPos)
	{
		switch (TileMap.Get().GetDistrict(worldPos))
		{
			case District.NONE:
			case District.COUNT:
			{
				break;
			}
			default:
			{
				m_DistrictLookingAt = TileMap.Get().GetDistrict(worldPos);
				break;
			}
		}
	}

	public void UpdateLocationText()
	{
		UpdateLocationText(Manager.GetCamera().GetTargetPos());
	}

	/// <summary>
	/// The bonuses listed first are shown as reductions, formatted with 1 - val: a health value of
	/// 0.85 is shown as 0.15. Every other bonus is formatted with the raw value, for example 1.4.
	/// The format string comes from the localisation key "BONUS_" plus the enum name.
	/// </summary>
	private string GetLocationText(BonusType b, float val)
	{
		string bonusDescr = string.Empty;

		switch(b)
		{
		            	                    		
		case BonusType.cctvSlowReinforcementCall:
		case BonusType.cctvSlowRateOfSuspiciousGain:
		case BonusType.enemyHealthDebuf:
		case BonusType.enemyArmorDebuf:
		    case BonusType.AgentDroneRespawnTimeMultiplier:
		    {
		    	bonusDescr += string.Format(TextManager.GetLoc("BONUS_" + b, true), 1 - val);
		    	break;
		    }
		    	                    		
		case BonusType.enemySlowReinforcementTimerCall:
			case BonusType.atmSiphonAmountIncrease:
		        	default:
		        	{
		            	bonusDescr += string.Format(TextManager.GetLoc("BONUS_" + b, true), val);
		            	break;	
		        	}
		        	                    		
		}

		return bonusDescr;
	}

	/// <summary>
	/// Builds the district name, then the compound name if the tile is secure, then the street,
	/// then each bonus section. It returns an empty string when a secure tile has no compound area.
	/// </summary>
	public string UpdateLocationText(Vector3 worldPos, bool includeBonuses = true)
	{
		UpdateLookAtDistrict(worldPos);
		string locationText = TextManager.GetLoc("DISTRICT_NAME_" + m_DistrictLookingAt, true);
        Compound c = null;
		if (TileMap.Get().IsTileSecure(worldPos))
		{
			CompoundArea area = TileMap.Get().GetCompoundArea(worldPos);
			if (area == null)
			{
				return string.Empty;
			}
			c = area.GetParent();
			// Compound types Global and value 0 get no name line.
			if (c.m_CompoundType != Compound.CompoundType.Global && (int)c.m_CompoundType != 0)
			{
				locationText += "\n" + TextManager.GetLoc("COMPOUND_NAME_" + c.GetDistrict() + "_" + c.m_CompoundType, true);
			}
		}
		locationText += GetStreetName(worldPos);
		

		string separator = " > ";
        

		
		if (includeBonuses)
		{
			bool firstLine;

			//Global Bonuses
			firstLine = false;
			// Each section's heading is added only before its first active bonus, so a section
			// with no active bonuses adds nothing.
			for (int bonus = 0; bonus < (int)BonusType.COUNT; ++bonus)
			{
				
				BonusType b = (BonusType)bonus;
				//global
				if (HasGlobalBonus(b))
				{
					if (!firstLine)
					{
						firstLine = true;
						locationText += "\n\n" + TextManager.GetLoc("BONUS_TITLE_GLOBAL", true);
					}	
					locationText += "\n"  + separator + GetLocationText(b, GetGlobalBonus(b));
				}
			}
	
			//District Bonuses
			firstLine = false;
			for (int bonus = 0; bonus < (int)BonusType.COUNT; ++bonus)
			{
				BonusType b = (BonusType)bonus;
				//for district
				if (HasDistrictBonus(b, m_DistrictLookingAt))
				{
					if (!firstLine)
					{
						firstLine = true;
						locationText += "\n\n" + TextManager.GetLoc("BONUS_TITLE_DISTRICT", true);
					}
					locationText += "\n" + separator + GetLocationText(b, GetDistrictBonus(b, m_DistrictLookingAt));
				}
			}
			
			//compound bonuses
			firstLine = false;
			// Compound bonuses are listed only while the position is inside a non-global compound.
			if (c != null && c.m_CompoundType != Compound.CompoundType.Global)
			{
				for (int bonus = 0; bonus < (int)BonusType.COUNT; ++bonus)
				{
					BonusType b = (BonusType)bonus;
					if (HasCompoundBonus(b, c.GetDistrict(), c.m_CompoundType))
					{
						if (!firstLine)
						{
							firstLine = true;
							locationText += "\n\n" + TextManager.GetLoc("BONUS_TITLE_COMPOUND", true);
						}

						locationText += "\n" + separator + GetLocationText(b, GetCompoundBonus((BonusType) bonus, c.GetDistrict(), c.m_CompoundType));
					}
				}
			}
			//Faction bonuses
			firstLine = false;

			for (int faction = 0; faction < (int)GroupID.MaxGroupCount; ++faction)
			{
				// The flag resets for each faction, so every faction with active bonuses gets its
				// own heading. The " bonuses:" suffix is not passed through localisation.
				firstLine = false;
				for (int bonus = 0; bonus < (int)BonusType.COUNT; ++bonus)
				{
					BonusType b = (BonusType)bonus;
					//faction
				
					if (HasFactionBonus(b, (GroupID)faction))
					{
						if (!firstLine)
						{
							firstLine = true;
							locationText += "\n\n" + TextManager.GetLoc("FACTION_NAME_" + ((GroupID)faction), true) + " bonuses:";
						}
						locationText += "\n" + separator + GetLocationText(b, GetFactionBonus(b, (GroupID)faction));
					}
				}
			}
		}



		return locationText;
	}
	
	/// <summary>
	/// Names the road of the nearest traffic edge found with the search value 100. The modulo keeps
	/// the index inside the road-name list. The result always starts with a line break, even when
	/// no road is found.
	/// </summary>
	string GetStreetName(Vector3 wpos) {
		string str = string.Empty;
		float u;
		TrafficEdge tEdge = TrafficNode.FindNearestTrafficEdge(wpos, out u, 100, true, true);

		VelleZo.DrawCircle( wpos, 1, Color.red, DebugLineType.VehicleNav );


		
		if( tEdge != null ) {
			
			if(
			    	AIWorld.Get().m_RoadNames.Count > 0 &&
			    	tEdge.m_RoadNameIndex >= 0 ) {
				int roadNameIndex = tEdge.m_RoadNameIndex % AIWorld.Get().m_RoadNames.Count;
				str += AIWorld.Get().m_RoadNames[roadNameIndex];
			}
			
		}
		
		return "\n" + str ;
		
	}



	/// <summary>
	/// These description overloads use the bonus value whether or not the bonus is active.
	/// </summary>
	public string GetBonusDescription(BonusType b, District d)
	{
		return TextManager.GetLoc("DISTRICT_NAME_" + d, true) + " / " + GetLocationText(b, GetBonusValue(b));
	}

	public string GetBonusDescription(BonusType b, District d, Compound.CompoundType c)
	{
		return TextManager.GetLoc("DISTRICT_NAME_" + d, true) + " / " + TextManager.GetLoc("COMPOUND_NAME_" + d + "_" + c, true) + " / " + GetLocationText(b, GetBonusValue(b));
	}

	public string GetBonusDescription(BonusType b, GroupID faction)
	{
		return TextManager.GetLoc("FACTION_NAME_" + faction, true) + " / " + GetLocationText(b, GetBonusValue(b));
	}

	public string GetBonusDescription(BonusType b)
	{
		return " : " + GetLocationText(b, GetBonusValue(b));
	}


	#endregion location/bonus descriptions

	public void ForceFinishTutorial()
	{
		// Adds one to the tutorial element, which is enough for HasFinishedTutorial to return
		// true.
		AwardProgressionDataElement(TutorialElement);
	}

	public bool HasFinishedTutorial()
	{
		// With the debug always-save option set, the tutorial counts as finished.
		if (DebugOptions.Get().m_AlwaysSave)
		{
			return true;
		}

		return HasProgressionDataElementBeenAwarded(TutorialElement);
	}

	public bool AtmsVisibleInDistrict(District district)
	{
		return (m_BankEnteredMask & (1 << (int)district)) > 0;
	}

	internal int GetDistrictsEnteredMask ()
	{
		return m_DistrictMask;
	}

	#region reset
	/// <summary>
	/// Acts only in pass 0. Because FromSave forces m_HasSeenIntro to true, the flag has to be
	/// cleared after the restore. Setting the district to NONE runs the full CurrentDistrict
	/// setter.
	/// </summary>
	public void OnReset(int pass, bool lastPass)
	{
		if (pass == 0)
		{
			if (m_DefaultSave != null)
			{
				FromSave(m_DefaultSave);
			}
			
			CurrentDistrict = District.NONE;
			m_HasSeenIntro = false;
		}


	}
	#endregion reset

	#region multiplayer

	public static void NetworkBroadcastSyncManager()
	{
		Get().DoNetworkBroadcastSyncManager();
	}

	/// <summary>
	/// Pushes the district mask, bank mask and researcher count through RPCs, then re-raises the
	/// bonus events with the current state. Compound events are sent only for bits that are set, so
	/// cleared compound bits are not sent.
	/// </summary>
	private void DoNetworkBroadcastSyncManager()
	{
		Manager.GetNetworkManager().PlayerManager.GetLocalPlayer().CallRpcSetDistrictMask(GetDistrictsEnteredMask());
        Manager.GetNetworkManager().PlayerManager.GetLocalPlayer().CallRpcSetBaneEnteredMask(m_BankEnteredMask);
        Manager.GetNetworkManager().PlayerManager.GetLocalPlayer().CallRpcSetResearcherCount(m_ResearcherCount);

        if (OnGlobalBonusFlagsChange != null)
		{
			OnGlobalBonusFlagsChange(m_GlobalBonusFlags);
			
		}

		if (OnDistrictBonusFlagsChange != null)
		{
		    OnDistrictBonusFlagsChange(m_DistrictBonusFlags);
		}

		if (OnFactionBonusFlagsChange != null)
		{
			OnFactionBonusFlagsChange(m_FactionBonusFlags);	
		}


		if (OnCompoundBonusFlagsChange != null)
		{
			// Enum.GetValues also yields COUNT, and the bounds checks in HasCompoundBonus make
			// those out-of-range combinations return false.
			foreach (District d in Enum.GetValues(typeof(District)))
				foreach (Compound.CompoundType compoundType in Enum.GetValues(typeof(Compound.CompoundType)))
					foreach (BonusType bonusType in Enum.GetValues(typeof(BonusType)))
					{
						if (HasCompoundBonus(bonusType, d, compoundType))
						{
							OnCompoundBonusFlagsChange(bonusType, d, compoundType, true);
						}
					}
		}
	}

	public void SetDistrictMask(int mask)
	{
		// Replaces the mask directly, without raising any event.
		m_DistrictMask = mask;
	}

	public void SyncGlobalBonusFlags(int flags)
	{
		// Replaces the mask directly. Unlike SetGlobalBonus, this raises no bonus events.
		m_GlobalBonusFlags = flags;
		
		UpdateLocationText(Manager.GetCamera().m_target);
	}

	public void SyncDistrictBonusFlags(UnityEngine.Networking.SyncListInt bonusFlags)
	{
		// Goes through SetDistrictBonus for every bit, so events fire for each bonus and district.
		// A district missing from the list is cleared.
		for (int b = 0; b < (int)ProgressionManager.BonusType.COUNT; ++b)
		{
			BonusType bonus = (BonusType)b;
			for (int d = 0; d < (int)District.COUNT; ++d)
			{
				bool val = false;
				if (bonusFlags != null && bonusFlags.Count > d)
				{
					val = (bonusFlags[d] & (1 << b)) != 0;
				}
				SetDistrictBonus(bonus, (District)d, val);			
			}	
		}

		UpdateLocationText(Manager.GetCamera().m_target);
	}

	public void SyncFactionBonusFlags(UnityEngine.Networking.SyncListInt bonusFlags)
	{
		// Goes through SetFactionBonus for every bit. A faction missing from the list is cleared.
		for (int b = 0; b < (int)ProgressionManager.BonusType.COUNT; ++b)
		{
			BonusType bonus = (BonusType)b;
			for (int faction = 0; faction < (int)GroupID.MaxGroupCount; ++faction)
			{
				bool val = false;
				if (bonusFlags != null && bonusFlags.Count > faction)
				{
					val = (bonusFlags[faction] & (1 << b)) != 0;
				}
				SetFactionBonus(bonus, (GroupID)faction, val);
			}	
		}

		UpdateLocationText(Manager.GetCamera().m_target);
	}

	#endregion multiplayer
}
