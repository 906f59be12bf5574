/*
 * Registers each facility by type so it can be found, saved and loaded, and handles what happens
 * when an agent finishes breaching it. Awake stores the component in a static array indexed by
 * FacilityType. GetFacility, SaveFacilityList and FromSaveFacilityList all go through that array,
 * keyed only by type. When an interaction ends, a class-specific breach handler runs first.
 * CommonTrigger then awards loot, may spawn an agent once and may play an explosion sound, and
 * finally OnFacilityBreached fires.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Facility : MonoBehaviour, BasicInteractable.IBasicInteractableExtension, ILoadSave, UIEntityInfo.IInfoProvider
{
    /// <summary>
    /// Filled on the first read of AllFacilities and not refreshed afterwards, so facilities
    /// created later are not in it.
    /// </summary>
    private static Facility[] m_AllFacilities;
    /// <summary>
    /// One slot per FacilityType value below COUNT. NONE and COUNT are never stored, so slot 0
    /// stays null. The array is shared by all instances.
    /// </summary>
    private static Facility[] m_Facilities;
    public FacilityType m_Type;
    public bool m_IsBank;
    public bool m_PlayExplosionForSoldier;
    public BasicInteractable m_ExitFacilityInteraction;
    public BasicInteractable m_FacilityInteraction;

    // Agent to spawn when facility is breached
    public AgentAI m_AgentToSpawn;
    private bool m_AgentHasBeenSpawned;

    // Door might be an optional component for facility object
    public Door m_Door;

    public event OnFacilityBreachedDelegate OnFacilityBreached;

    public static Facility[] AllFacilities
    {
        get
        {
            if (m_AllFacilities == null)
            {
                m_AllFacilities = FindObjectsOfType<Facility>();
            }
            return m_AllFacilities;
        }
    }

    public static Facility[] GetFacilities()
    {
        return m_Facilities;
    }

    internal static Facility GetFacility(FacilityType m_Type)
    {
        // Returns null with a warning when the array has not been made or the slot for this type
        // is empty.
        if (m_Facilities == null || m_Facilities[(int)m_Type] == null)
        {
            Debug.LogWarning("Facility " + m_Type + " has not been initialised");
            return null;
        }
        return m_Facilities[(int)m_Type];
    }

    public void FromSave(SaveComponentBase _parent)
    {
        // The cast expects a SaveFacility; any other SaveComponentBase throws
        // InvalidCastException.
        var save = (SaveFacility)_parent;
        // Loading reaches this facility through GetFacility with the same type, so this normally
        // writes back the value it already holds.
        m_Type = save.m_Type;
        m_AgentHasBeenSpawned = save.m_AgentHasBeenSpawned;
    }

    public SaveComponentBase CreateSave()
    {
        return new SaveFacility(this);
    }

    public class SaveFacility : SaveComponentBase
    {
        public FacilityType m_Type;
        [Obsolete]
        public bool m_HasBeenBreached;
        [Obsolete]
        public int m_AgentBreachMask;
        public bool m_AgentHasBeenSpawned;

        public SaveFacility()
        {
        }
        public SaveFacility(Facility facility)
        {
            m_Type = facility.m_Type;
            // The obsolete fields are still written, always as false and 0.
            m_HasBeenBreached = false;
            m_AgentBreachMask = 0;
            m_AgentHasBeenSpawned = facility.m_AgentHasBeenSpawned;
        }
    }

    public static List<SaveFacility> SaveFacilityList()
    {
        var lsit = new List<SaveFacility>();
        if (m_Facilities == null)
        {
            return lsit;
        }

        // Empty slots are skipped. A stored facility typed NONE or COUNT is only warned about, and
        // Awake never stores one.
        for (int i = 0; i < m_Facilities.Length; i++)
        {
            if (m_Facilities[i] != null)
            {
                if (m_Facilities[i].m_Type != FacilityType.NONE && m_Facilities[i].m_Type != FacilityType.COUNT)
                {
                    lsit.Add(new SaveFacility(m_Facilities[i]));
                }
                else
                {
                    Debug.LogWarning("Trying to save facility with invalid type: " + m_Facilities[i].name);
                }
            }
        }
        return lsit;
    }

    public static void FromSaveFacilityList(List<SaveFacility> list)
    {
        // Each entry is routed by its type. An entry with no registered facility is skipped with a
        // warning. Two entries of the same type load into the same facility, and the later one
        // wins.
        for (int i = 0; i < list.Count; i++)
        {
            var facility = GetFacility(list[i].m_Type);
            if (facility == null)
            {
                Debug.LogWarning("Facility save has no facility to load to: " + list[i].m_Type);
                continue;
            }
            facility.FromSave(list[i]);
        }
    }

    // gets the group i belong to.
    // used to determine if alarm should set off for that group
    private GroupID m_group
    {
        get
        {
            // Reads the UID component on each access, so the object is expected to carry one.
            var uid = GetComponent<UID>();
            return uid.m_Group;
        }
    }

    private void Awake()
    {
        if (m_Facilities == null)
        {
            // The first Facility to wake allocates the array. With COUNT equal to 13 it has slots
            // 0 to 12, and tutorial lands in slot 12.
            m_Facilities = new Facility[(int)FacilityType.COUNT];
        }
        if (m_Type == FacilityType.NONE || m_Type == FacilityType.COUNT)
        {
        }
        else
        {
            // A second facility of the same type overwrites the first, so GetFacility returns
            // whichever woke last.
            m_Facilities[(int)m_Type] = this;
        }

        SaveGame.OnReset += OnReset;
    }

    private void OnReset(int i, bool b)
    {
        // Clears the spawn flag on every reset pass, so the breach agent can spawn again.
        m_AgentHasBeenSpawned = false;
    }

    private void Start()
    {
    }
    public void HackerBreached()
    {
    }

    public void SoldierBreached()
    {
    }

    public void AssassinBreached()
    {
    }

    public void SupportBreached()
    {
    }

    private void CommonTrigger(AIEntity aie)
    {
        //item drops for breaching
        var tc = GetComponent<ItemAwarderMono>();
        if (tc != null)
        {
            Manager.GetItemManager().AwardLoot(tc.m_IA);
        }

        // Spawns at most once per facility until reset. It also needs a prefab,
        // SrNetworkManager.RemoteClient must be false, and no agent of that class may already
        // exist.
        if (!m_AgentHasBeenSpawned && m_AgentToSpawn != null &&
            !SrNetworkManager.RemoteClient &&
            AgentAI.GetAgent(m_AgentToSpawn.GetClass()) == null)
        {
            var agent = AgentAI.Spawn(m_AgentToSpawn.gameObject, transform.position, transform.rotation);
            if (agent)
            {
                // The spawned agent starts with x-ray alpha 0 and queues the exit interaction. The
                // flag is set only when Spawn returned an agent, so a failed spawn is tried again
                // on the next breach.
                agent.GetComponent<Wardrobe>().SetXrayAlpha(0.0f);
                agent.m_QueueInteract = m_ExitFacilityInteraction;
                m_AgentHasBeenSpawned = true;
            }
        }

        // The sound plays only for a soldier, only when the flag is set and only if the facility
        // has a SECTR_PointSource.
        if (m_PlayExplosionForSoldier && aie is AgentAI && (aie as AgentAI).GetClass() == AgentAI.AgentClass.Soldier)
        {
            var emitter = GetComponent<SECTR_PointSource>();
            if (emitter != null)
            {
                emitter.Play();
            }
        }
    }

    private void SetOffAlarm()
    {
        // Sends squads to the facility's position using the first agent's squad threat and this
        // facility's group. Nothing is sent when no agent exists.
        if (m_PlayExplosionForSoldier)
        {
            Debug.Log("ALARM");
            var agent = AgentAI.FirstAgentAi();
            if (agent != null)
            {
                SquadManager.Get().RequestSquadsToLocation(transform.position, 0.9f, 50, agent.GetSquadThreat(), m_group, true);
            }
        }
    }

    public enum FacilityType
    {
        NONE = 0,
        redLightBank,
        redLightCCTV,
        redLightGuard,
        redLightDroid,
        redLightMilitaryBarraks,
        redLightMilitaryStorage,
        redLightMilitaryArmory,
        redLightWyvernStorage,
        redLightWyvernHospital,
        redLightWyvernHotel,
        redLightPolice,
        tutorial,
        COUNT
    }

    public enum FacilityInteractionType
    {
        Destroy = 0,
        Steal,
        Hack,
        Bribe,
    }

    public bool IsInteractable(AIEntity aie)
    {
        // With no door a facility is always interactable; otherwise the door decides.
        return m_Door == null || m_Door.IsInteractable(aie);
    }

    public void InteractionStart(AIEntity aie)
    {
    }

    public void InteractionLogic(AIEntity aie)
    {
    }

    public void InteractionEnd(AIEntity aie)
    {
        AgentAI.AgentClass agentClass = AgentAI.AgentClass.NONE;

        // Entities that are not agents skip the class switch but still run CommonTrigger and raise
        // the event.
        if (aie is AgentAI)
        {
            agentClass = (aie as AgentAI).GetClass();
            {
                switch (agentClass)
                {
                    case AgentAI.AgentClass.Soldier:
                        SoldierBreached();
                        break;
                    case AgentAI.AgentClass.Support:
                        SupportBreached();
                        break;
                    case AgentAI.AgentClass.Assassin:
                        AssassinBreached();
                        break;
                    case AgentAI.AgentClass.Hacker:
                        HackerBreached();
                        break;
                    default:
                        break;
                }
            }
        }

        CommonTrigger(aie);
        if (OnFacilityBreached != null)
        {
            OnFacilityBreached(this, aie);
        }
    }

    public void InteractionCancel(AIEntity aie)
    {
    }

    public bool ShouldFinishInteraction(AIEntity aie)
    {
        return false;
    }

    public void ApplyNonInteractive()
    {
    }

    public string GetDescription()
    {
        string ret = string.Empty;
        Location l = GetComponent<Location>();
        // A location with an ID of 0 or less gives an empty description.
        if (l.m_ID > 0)
        {
            ret = TextManager.GenericFiltering("<HIGHLIGHT>" + l.GetName() + "</HIGHLIGHT>");
            // An empty token falls back to the generic facility description.
            if (m_FacilityDescriptionToken.Length > 0)
            {
                ret += "\n\n" + TextManager.GenericFiltering(TextManager.GetLoc(m_FacilityDescriptionToken));
            }
            else
            {
                ret += "\n\n" + TextManager.GenericFiltering(TextManager.GetLoc("GENERIC_FACILITY_DESCRIPTION"));
            }
        }
        return ret;
    }

    public string GetSummary()
    {
        return string.Empty;
    }

    public int GetOrderOffset()
    {
        return 0;
    }

    public District GetDistrcit()
    {
        return TileMap.Get().GetDistrict(transform.position);
    }

    // This needs to be public, as we're passing around functions pointers externally
    public delegate void OnFacilityBreachedDelegate(Facility facility, AIEntity aie);

    public string m_FacilityDescriptionToken = string.Empty;
}
