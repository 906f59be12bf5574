using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The suspects being arrested together at one point of a compound, and the guards arresting them. While it gathers,
/// new suspects near the point join it. Each suspect (its ExtraArrestInfo) stops where it stands, hands up, waiting to
/// be collected (StateArrested); it is escorted to the point, or walks there by itself; there it waits for the others.
/// Once all are in and the guard who brought the last one in has dealt the final blow (or no guard escorts any more),
/// they leave for the nearest way out of the area and are let go there. The group leaves the world once no suspect
/// and no guard is left.
/// </summary>
public class ArrestGroup
{
    /// <summary>
    /// Seconds a new group keeps taking in suspects.
    /// </summary>
    private const float ms_GatherTime = 5f;

    /// <summary>
    /// How near the point a suspect is in (as near as an escort brings it).
    /// </summary>
    private const float ms_InReach = 7f;

    public bool m_Gathering = true;
    public bool m_InSecure;

    private CompoundArea m_Compound;
    private Vector3 m_Pos;
    private float m_GatherTimer = ms_GatherTime;
    private List<ExtraArrestInfo> m_Perps = new List<ExtraArrestInfo>();
    private List<AIEntity> m_Arresters = new List<AIEntity>();

    public ArrestGroup(CompoundArea _compound, bool _inSecure)
    {
        m_Compound = _compound;
        m_InSecure = _inSecure;
    }

    public void SetPos(Vector3 _pos)
    {
        m_Pos = _pos;
    }

    public Vector3 GetPos()
    {
        return m_Pos;
    }

    public int GetCount()
    {
        return m_Perps.Count;
    }

    private ExtraArrestInfo Find(AIEntity _perp)
    {
        return m_Perps.Find(p => p.m_AIEntity == _perp);
    }

    /// <summary>
    /// On the server the new suspect stops where it stands and waits to be collected; a player's agent drops its
    /// orders.
    /// </summary>
    public void AddNewPerp(AIEntity _perp)
    {
        if (Find(_perp) == null)
        {
            m_Perps.Add(new ExtraArrestInfo(_perp) { m_Name = _perp.name });
            Log(" add perp " + _perp);
            if (NetworkServer.active && _perp.m_Stack.Find<StateArrested>() == null)
            {
                if (_perp.m_IsControllable)
                {
                    _perp.ClearCommands(false);
                }
                _perp.PushState(new StateArrested(_perp.transform, _perp.m_Locomotion, _perp.transform.position, 0f, null, null, true, this, _perp.m_IsControllable));
            }
        }
        _perp.m_ArrestGroup = this;
    }

    public bool ContainsPerp(Transform _perp)
    {
        return m_Perps.Exists(p => p.m_AIEntity != null && p.m_AIEntity.transform == _perp);
    }

    public void RemovePerp(Transform _perp)
    {
        ExtraArrestInfo info = m_Perps.Find(p => p.m_AIEntity != null && p.m_AIEntity.transform == _perp);
        if (info != null)
        {
            RemovePerp(info.m_AIEntity, false, false);
        }
    }

    /// <summary>
    /// Takes the suspect out of the group; _complied when they gave themselves up, _resisted when
    /// they broke away.
    /// </summary>
    public void RemovePerp(AIEntity _perp, bool _complied, bool _resisted)
    {
        if (m_Perps.RemoveAll(p => p.m_AIEntity == _perp) == 0)
        {
            return;
        }
        if (_perp.m_ArrestGroup == this)
        {
            _perp.m_ArrestGroup = null;
        }
        Log(" remove perp " + _perp + " complied " + _complied + " resisted " + _resisted);
    }

    public void AddArrester(AIEntity _cop)
    {
        if (!m_Arresters.Contains(_cop))
        {
            m_Arresters.Add(_cop);
        }
    }

    public void RemoveArrester(AIEntity _cop)
    {
        m_Arresters.Remove(_cop);
    }

    private void SetState(AIEntity _perp, ArrestState _state)
    {
        ExtraArrestInfo info = Find(_perp);
        if (info != null)
        {
            info.m_State = _state;
            Log(_perp + " now " + _state);
        }
    }

    /// <summary>
    /// The suspects in the given state that don't resist.
    /// </summary>
    private int Count(ArrestState _state)
    {
        return m_Perps.FindAll(p => p.m_State == _state && !p.m_resist).Count;
    }

    public bool IsAwol(AIEntity _perp)
    {
        ExtraArrestInfo info = Find(_perp);
        return info != null && info.m_State == ArrestState.WaitingToBeCollected && !info.m_resist;
    }

    /// <summary>
    /// A guard takes the suspect in; one out of reach of the point walks back to it, its guard following.
    /// </summary>
    public void ChangeToEscorted(AIEntity _perp)
    {
        SetState(_perp, ArrestState.BeingEscorted);
        if ((_perp.transform.position - m_Pos).magnitude >= ms_InReach)
        {
            _perp.m_Stack.HandleMessage(Message.CreateMessageCause(EventMessageType.ACTION_ARREST_GOTOPOINT, _perp.transform, _perp.transform), true);
        }
    }

    public void StartFakeEscorted(AIEntity _perp)
    {
        SetState(_perp, ArrestState.BeingEscorted);
    }

    public void StartWaiting(AIEntity _perp)
    {
        SetState(_perp, ArrestState.WaitingForOthers);
    }

    public void ArrivedAtDest(AIEntity _perp)
    {
        SetState(_perp, ArrestState.WaitingOutside);
    }

    /// <summary>
    /// The suspect broke away: guards around hear of it (all but the suspect).
    /// </summary>
    public void StartResisting(AIEntity _perp)
    {
        ExtraArrestInfo info = Find(_perp);
        if (info != null)
        {
            info.m_resist = true;
            info.m_CountResist++;
        }
        AIWorld.Get().AddMessage(Message.CreateMessageCause(EventMessageType.RESIST_ARREST, _perp.transform, _perp.transform, AIWorld.ms_StandardEnemyVisionRange, ActionPriority.Arresting));
    }

    public int HowManayAwaitingEscort()
    {
        return Count(ArrestState.WaitingToBeCollected);
    }

    /// <summary>
    /// Tells every suspect still waiting for an escort to walk to the group point by themselves.
    /// </summary>
    public void SendActionArrestToAwaitingEscort(Transform _cop)
    {
        List<ExtraArrestInfo> awol = m_Perps.FindAll(p => p.m_AIEntity != null && IsAwol(p.m_AIEntity));
        foreach (ExtraArrestInfo perp in awol)
        {
            perp.m_AIEntity.m_Stack.HandleMessage(Message.CreateMessageCause(EventMessageType.ACTION_ARREST_GOTOPOINT, perp.m_AIEntity.transform, _cop), true);
        }
    }

    /// <summary>
    /// The awol suspect nearest _pos, or null; _claim marks them escorted at once so that no other
    /// guard goes for them.
    /// </summary>
    public AIEntity GetNearestAwolPerp(Vector3 _pos, bool _claim)
    {
        AIEntity nearest = null;
        float best = float.MaxValue;
        foreach (ExtraArrestInfo info in m_Perps)
        {
            AIEntity perp = info.m_AIEntity;
            if (perp != null && IsAwol(perp))
            {
                float dist = (perp.transform.position - _pos).sqrMagnitude;
                if (dist < best)
                {
                    best = dist;
                    nearest = perp;
                }
            }
        }
        if (nearest != null && _claim)
        {
            ChangeToEscorted(nearest);
        }
        return nearest;
    }

    /// <summary>
    /// True while some suspect besides the one being brought in still has to come to the point.
    /// </summary>
    public bool MorePerpsRemaining()
    {
        return Count(ArrestState.WaitingToBeCollected) + Count(ArrestState.BeingEscorted) > 1;
    }

    /// <summary>
    /// True when every suspect besides the one being brought in waits at the point or has arrived.
    /// </summary>
    public bool AllDone()
    {
        return Count(ArrestState.WaitingForOthers) + Count(ArrestState.WaitingOutside) >= m_Perps.Count - 1;
    }

    /// <summary>
    /// The arrest has begun: stop gathering; _stopGathering false only ends the wait early.
    /// </summary>
    public void CancelDelay(bool _stopGathering)
    {
        m_GatherTimer = 0f;
        if (_stopGathering)
        {
            m_Gathering = false;
        }
    }

    public void Update()
    {
        if (m_Gathering)
        {
            m_GatherTimer -= Time.deltaTime;
            if (m_GatherTimer <= 0f)
            {
                m_Gathering = false;
            }
        }
        // Suspects that are gone, dead or were taken into another group drop out.
        m_Perps.RemoveAll(p => p.m_AIEntity == null || p.m_AIEntity.m_Dead || p.m_AIEntity.m_ArrestGroup != this);
        m_Arresters.RemoveAll(c => c == null);
        if (NetworkServer.active && !m_Gathering)
        {
            Progress();
        }
        if (!m_Gathering && m_Perps.Count == 0 && m_Arresters.Count == 0)
        {
            Log(" finished");
            CleanUp();
            AIWorld.Get().m_ArrestGroups.Remove(this);
        }
    }

    /// <summary>
    /// Brings in the escorted suspects within reach of the point, sends them all out once all are in and no escort is
    /// still on its way, and lets them go once all are out (those who resist are left to the guards).
    /// </summary>
    private void Progress()
    {
        List<ExtraArrestInfo> held = m_Perps.FindAll(p => !p.m_resist);
        foreach (ExtraArrestInfo info in held)
        {
            if (info.m_State == ArrestState.BeingEscorted && (info.m_AIEntity.transform.position - m_Pos).magnitude < ms_InReach)
            {
                StartWaiting(info.m_AIEntity);
            }
        }
        bool allIn = held.Count > 0 && held.TrueForAll(p => p.m_State == ArrestState.WaitingForOthers) && !m_Arresters.Exists(EscortOnItsWay);
        bool allOut = held.Count > 0 && held.TrueForAll(p => p.m_State == ArrestState.WaitingOutside);
        GraphNode exit = allIn || allOut ? GraphNode.FindNearestExitNode(m_Pos) : null;
        if (allIn)
        {
            foreach (ExtraArrestInfo info in held)
            {
                info.m_State = ArrestState.Leaving;
                StateArrested arrested = info.m_AIEntity.m_Stack.Find<StateArrested>();
                if (arrested != null)
                {
                    arrested.Follow(null, exit != null ? exit.transform.position : m_Pos);
                }
            }
        }
        else if (allOut)
        {
            foreach (ExtraArrestInfo info in held)
            {
                StateArrested arrested = info.m_AIEntity.m_Stack.Find<StateArrested>();
                RemovePerp(info.m_AIEntity, true, false);
                if (arrested != null)
                {
                    arrested.Finish(exit, true);
                }
            }
        }
    }

    /// <summary>
    /// The guard escorts a suspect and has not dealt its final blow yet.
    /// </summary>
    private static bool EscortOnItsWay(AIEntity _cop)
    {
        StateEscortToPoint escort = _cop.m_Stack.Find<StateEscortToPoint>(true);
        return escort != null && escort.m_WaitMelee <= 0f;
    }

    /// <summary>
    /// Lets go of every suspect and guard and leaves the compound's list.
    /// </summary>
    public void CleanUp()
    {
        foreach (ExtraArrestInfo info in m_Perps)
        {
            if (info.m_AIEntity != null && info.m_AIEntity.m_ArrestGroup == this)
            {
                info.m_AIEntity.m_ArrestGroup = null;
            }
        }
        foreach (AIEntity cop in m_Arresters)
        {
            if (cop != null && cop.m_ArrestGroup == this)
            {
                cop.m_ArrestGroup = null;
            }
        }
        m_Perps.Clear();
        m_Arresters.Clear();
        if (m_Compound != null)
        {
            m_Compound.m_ArrestGroups.Remove(this);
        }
    }

    public void Log(string _str, int _level = 0)
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            Debug.Log("ArrestGroup " + m_Pos + ": " + _str);
        }
    }
}
