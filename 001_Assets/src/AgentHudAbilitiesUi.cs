/*
 * Fills a fixed set of HUD ability slots with the abilities of the current AIEntity. Setting
 * AIEntity swaps the Abilities object it watches. The AbilitiesChanged subscription is held only
 * while the object is active in the hierarchy: OnEnable subscribes and OnDisable unsubscribes.
 * Each change only raises m_AbilitiesChanged, and LateUpdate rebuilds the slots once, however many
 * changes came in that frame. OnEnable rebuilds at once, so the HUD is current when it reappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AgentHudAbilitiesUi : MonoBehaviour
{
    protected AIEntity              m_AIEntity;
    protected AgentHudAbilityUi[]   m_AgentHudAbilityUis;
    protected Abilities             m_AgentAbilities;
    /// <summary>
    /// Dirty flag read and cleared by LateUpdate, so a burst of ability events costs one slot
    /// rebuild per frame.
    /// </summary>
    protected bool                  m_AbilitiesChanged;

    public AIEntity AIEntity
    {
        get { return m_AIEntity; }
        set
        {
            if (m_AIEntity != value)
            {
                m_AIEntity = value;
                // A null entity clears the watched abilities, which hides every slot at the next
                // rebuild.
                AgentAbilities = (this.AIEntity == null) ? null : this.AIEntity.GetAbilities();
            }
        }
    }
    
    Abilities AgentAbilities
    {
        get { return m_AgentAbilities; }
        set
        {
            // Reassigning the same Abilities object does nothing, so it neither subscribes twice
            // nor forces a redraw.
            if(m_AgentAbilities != value)
            {
                // The old object must be unsubscribed before the field changes, or its events
                // would keep reaching this HUD.
                DeregisterForAbilitiesChangedEvent();

                m_AgentAbilities = value;

                RegisterForAbilitiesChangedEvent();

                m_AbilitiesChanged = true;
            }
        }
    }

    void DeregisterForAbilitiesChangedEvent()
    {
        if(AgentAbilities != null)
        {
            AgentAbilities.AbilitiesChanged -= OnAbilitiesChanged;
        }
    }

    void RegisterForAbilitiesChangedEvent()
    {
        // While inactive it skips subscribing; OnEnable subscribes later, so the handler is never
        // added twice.
        if(AgentAbilities != null && gameObject.activeInHierarchy)
        {
            AgentAbilities.AbilitiesChanged += OnAbilitiesChanged;
        }
    }

    void OnAbilitiesChanged(Abilities abilities)
    {
        m_AbilitiesChanged = true;
    }
    
    void LateUpdate()
    {
        if(m_AbilitiesChanged)
        {
            UpdateAbilitySlots();
            m_AbilitiesChanged = false;
        }
    }

    void OnEnable()
    {
        RegisterForAbilitiesChangedEvent();
        UpdateAbilitySlots();
    }
    
    void OnDisable()
    {
        DeregisterForAbilitiesChangedEvent();
    }

    void Awake()
    {
        // Slots are gathered once, through containers and including inactive ones, because
        // UpdateAbilitySlots toggles their active state.
        m_AgentHudAbilityUis = UiPrefabContainer.GetComponentsInContainers<AgentHudAbilityUi>(gameObject, true);            
    }

    bool DisplayOnHud(Ability ability)
    {
        return Manager.GetAbilityManager().GetData(ability.GetID()).DisplayOnHud;
    }
    
    /// <summary>
    /// With no abilities every slot is hidden. Otherwise abilities fill the slots in order and
    /// leftover slots are hidden. Abilities beyond the slot count are not shown. Example: 4 slots
    /// and shown abilities with IDs 7 and 3 put ID 3 in slot 0 and ID 7 in slot 1, and hide slots 2
    /// and 3.
    /// </summary>
    void UpdateAbilitySlots()
    {
        if(AgentAbilities == null)
        {
            for(int i = 0; i < m_AgentHudAbilityUis.Length; i++)
            {
                AgentHudAbilityUi hudAbilityUi = m_AgentHudAbilityUis[i];
                hudAbilityUi.gameObject.SetActive(false);
            }
            
            return;
        }

        Ability[] agentAbilities = GetAbilitiesToDisplay();
        
        int agentAbilityEntry = 0;
        for(int i = 0; i < m_AgentHudAbilityUis.Length; i++)
        {
            AgentHudAbilityUi ui = m_AgentHudAbilityUis[i];
            if(agentAbilityEntry < agentAbilities.Length)
            {
                ui.gameObject.SetActive(true);
                ui.AIEntity = AIEntity;
                ui.Ability = agentAbilities[agentAbilityEntry ++];
            }
            else
            {
                ui.gameObject.SetActive(false);
            }
        }
    }

    Ability[] GetAbilitiesToDisplay()
    {
        // Only abilities whose manager data has DisplayOnHud set are kept. Sorting by ID gives
        // each ability the same slot on every rebuild.
        List<Ability> abilities = AgentAbilities.AllAbilities().Where(DisplayOnHud).ToList();
        abilities.Sort( (first, second) => first.GetID().CompareTo(second.GetID()) );
        return abilities.ToArray();
    }
}
