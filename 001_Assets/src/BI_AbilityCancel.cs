/*
 * Cancels an interacting entity's active abilities either when the interaction starts or when it
 * ends, as m_When chooses. Cancelling the interaction itself does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BI_AbilityCancel : MonoBehaviour, BasicInteractable.IBasicInteractableExtension
{
    public enum When
    {
        start,
        end,
    }

    public AbilityManager m_AbilityManagerEDITOR;
    public When m_When;
    public List<int> m_AbilitiesToExclude = new List<int>();
    public bool m_CancelAllAbilities;

    public bool IsInteractable(AIEntity aie)
    {
        return true;
    }

    public void InteractionStart(AIEntity aie)
    {
        if (m_When == When.start)
        {
            CancelAbilities(aie);
        }
    }

    public void InteractionLogic(AIEntity aie)
    {
    }

    public void InteractionEnd(AIEntity aie)
    {
        if (m_When == When.end)
        {
            CancelAbilities(aie);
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

    private void CancelAbilities(AIEntity aie)
    {
        Abilities a = aie.GetAbilities();
        if (a != null)
        {
            AbilityManager am = Manager.GetAbilityManager();
            int[] ids; string[] names;
            am.GetAbilityNamesAndIDs(out ids, out names);
            for (int i = 0; i < ids.Length; i++)
            {
                // With m_CancelAllAbilities set, the list names abilities to keep; otherwise it
                // names the ones to cancel. For IDs 1, 2, 3 and the list {2}, the first mode
                // cancels 1 and 3, and the second cancels only 2.
                if (
                    (m_CancelAllAbilities && !m_AbilitiesToExclude.Contains(ids[i])) || 
                    (!m_CancelAllAbilities && m_AbilitiesToExclude.Contains(ids[i]))
                )
                {
                    Ability b = a.GetAbility(ids[i]);
                    // Only abilities the entity has that are not in the ready state get Cancel.
                    if (b != null && b.m_State != Ability.AbilityState.ready)
                    {
                        b.Cancel();
                    }
                }
            }
        }
    }
}
