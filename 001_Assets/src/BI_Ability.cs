/*
 * An interactable extension that grants abilities while an entity interacts. InteractionStart adds
 * each listed ability on non-remote peers and records the entity. InteractionEnd and
 * InteractionCancel remove those abilities and drop the record. It also answers ability queries
 * with its ID list and, when m_SuppressCurrentAbilities is set, with the suppressed-action flag.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class BI_Ability : MonoBehaviour, Abilities.IAbilitiesToAllowQuery, UID.IInputActionQuery, BasicInteractable.IBasicInteractableExtension
{
    public AbilityManager m_AbilityManagerEDITOR;
    public List<int> m_AbilityIDs = new List<int>();
    public bool m_SuppressCurrentAbilities;

    private class EntityEntry
    {
        public AIEntity m_Entity;
        public Abilities m_Abilities;
    }
    private List<EntityEntry> m_entries = new List<EntityEntry>();

    public bool IsInteractable(AIEntity aie)
    {
        return true;
    }

    public void InteractionStart(AIEntity aie)
    { 
        EntityEntry e = new EntityEntry();
        e.m_Entity = aie;
        e.m_Abilities = aie.GetComponent<Abilities>();
        aie.m_UID.UpdateInputActions();

        // Entities without an Abilities component get no entry, so ending their interaction
        // removes nothing.
        if (e.m_Abilities != null)
        {
            // Only non-remote peers change abilities; remote clients just refresh what is allowed.
            if (!SrNetworkManager.RemoteClient)
            {
                foreach (int id in m_AbilityIDs)
                {
                    aie.ServerAddAbility(id);
                }
            }
            e.m_Abilities.UpdateAbilitiesToAllow();
            m_entries.Add(e);
        }
    }

    public void InteractionLogic(AIEntity aie)
    { 
    }

    public void InteractionEnd(AIEntity aie)
    {
        RemoveEntry(aie);
    }

    public void InteractionCancel(AIEntity aie)
    {
        RemoveEntry(aie);
    }

    public bool ShouldFinishInteraction(AIEntity aie)
    { 
        return false;
    }

    public void ApplyNonInteractive()
    {
    }

    private void RemoveEntry(AIEntity aie)
    {
        for (int i = 0; i < m_entries.Count; i++)
        {
            if (aie == m_entries[i].m_Entity)
            {
                aie.m_UID.UpdateInputActions();

                if (!SrNetworkManager.RemoteClient)
                {
                    foreach (int id in m_AbilityIDs)
                    {
                        aie.ServerRemoveAbility(id);
                    }
                }

                m_entries[i].m_Abilities.UpdateAbilitiesToAllow();
                // Stepping i back after RemoveAt keeps the loop from skipping the next entry, so
                // every entry for the same entity is removed.
                m_entries.RemoveAt(i); i--;
            }
        }
    }

    private EntityEntry GetEntityEntry(AIEntity aie)
    {
        for (int i = 0; i < m_entries.Count; i++)
        {
            if (aie == m_entries[i].m_Entity)
            {
                return m_entries[i];
            }
        }
        return null;
    }

    // IAbilitiesToAllowQuery
    public int GetActionsNotAllowed()
    {
        int actionsToNotAllow = 0;
        if (m_SuppressCurrentAbilities)
        {
            // The result is a bitmask of Abilities.Actions values, 0 when nothing is suppressed.
            actionsToNotAllow |= (int)Abilities.Actions.actSuppressed;
        }
        return actionsToNotAllow;
    }

    public List<int> GetAbilitiesToAllow()
    {
        // ToList returns a copy, so callers cannot change m_AbilityIDs.
        return m_AbilityIDs.ToList();
    }
}
