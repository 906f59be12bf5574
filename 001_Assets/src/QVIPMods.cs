/*
 * AddMods starts a coroutine that waits two frames, then applies the modifier list and, for
 * ValrafenAI entities, the weapon mode cap. Every entity is tagged with the same ID, created on
 * first use.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Applies designer-set modifiers and a Valrafen combat mode to a spawned VIP.
/// </summary>
public class QVIPMods : MonoBehaviour
{
    [HideInInspector]
    public ModifierData5L[] m_Modifiers;
    [HideInInspector]
    public int m_ValrafenWeaponModeMax;

    private ulong m_UniqueId = 0;

    public void AddMods(AIEntity aie)
    {
        StartCoroutine( DoModsRoutine( aie ) );
    }

    private void ActuallyAddMods(AIEntity aie)
    {
        if (aie.m_Modifiers != null)
        {
            aie.m_Modifiers.AddModifiers( m_Modifiers, GetID() );
        }

        if (aie is ValrafenAI)
        {
            (aie as ValrafenAI).SetCombatMode( m_ValrafenWeaponModeMax );
        }
    }

    private IEnumerator DoModsRoutine(AIEntity aie)
    {
        yield return null;
        yield return null;

        ActuallyAddMods( aie );
    }

    private ulong GetID()
    {
        // 0 marks an ID not yet created; the first call creates one and caches it.
        if (m_UniqueId == 0)
        {
            m_UniqueId = UID.CreateUniqueID();
        }

        return m_UniqueId;
    }
}
