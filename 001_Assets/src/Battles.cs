using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The fights going on. An AI that starts fighting joins the fight of an ally already fighting
/// near it, or else starts a new one; its m_Battle names the fight it is in.
/// </summary>
public class Battles
{
    /// <summary>
    /// An ally's fight is joined within this distance, the range in which StateCoverCombat looks
    /// for enemies.
    /// </summary>
    const float kJoinRange = 40f;

    static Battles ms_Inst;

    List<AIEntity> m_Fighters = new List<AIEntity>();

    public static Battles Get()
    {
        if (ms_Inst == null)
        {
            ms_Inst = new Battles();
        }
        return ms_Inst;
    }

    public void Add(AIEntity _ai)
    {
        // Destroyed fighters leave the list.
        m_Fighters.RemoveAll(f => f == null);
        if (_ai.m_Battle != null)
        {
            return;
        }
        foreach (AIEntity fighter in m_Fighters)
        {
            if ((fighter.transform.position - _ai.transform.position).sqrMagnitude < kJoinRange * kJoinRange
                && FactionManager.Get().IsAlly(_ai.m_Group, fighter.m_Group, fighter.m_Battle))
            {
                _ai.m_Battle = fighter.m_Battle;
                break;
            }
        }
        if (_ai.m_Battle == null)
        {
            _ai.m_Battle = new Battle();
        }
        m_Fighters.Add(_ai);
    }
}
