using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The suspects being arrested together at one point of a compound, and the guards arresting
/// them. While it gathers, new suspects near the point join it; each suspect goes from awol
/// (waiting for an escort) to escorted or walking in by itself, to waiting at the point, to
/// arrived at the exit. The group leaves the world once no suspect and no guard is left.
/// </summary>
public class ArrestGroup
{
    private enum PerpState
    {
        Awol,
        Escorted,
        FakeEscorted,
        Waiting,
        Arrived,
        Resisting,
    }

    /// <summary>
    /// Seconds a new group keeps taking in suspects.
    /// </summary>
    private const float ms_GatherTime = 5f;

    public bool m_Gathering = true;
    public bool m_InSecure;

    private CompoundArea m_Compound;
    private Vector3 m_Pos;
    private float m_GatherTimer = ms_GatherTime;
    private List<AIEntity> m_Perps = new List<AIEntity>();
    private Dictionary<AIEntity, PerpState> m_PerpStates = new Dictionary<AIEntity, PerpState>();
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

    public void AddNewPerp(AIEntity _perp)
    {
        if (!m_PerpStates.ContainsKey(_perp))
        {
            m_Perps.Add(_perp);
            m_PerpStates[_perp] = PerpState.Awol;
            Log(" add perp " + _perp);
        }
        _perp.m_ArrestGroup = this;
    }

    public bool ContainsPerp(Transform _perp)
    {
        return _perp != null && m_Perps.Exists(p => p != null && p.transform == _perp);
    }

    public void RemovePerp(Transform _perp)
    {
        AIEntity perp = m_Perps.Find(p => p != null && p.transform == _perp);
        if (perp != null)
        {
            RemovePerp(perp, false, false);
        }
    }

    /// <summary>
    /// Takes the suspect out of the group; _complied when they gave themselves up, _resisted when
    /// they broke away.
    /// </summary>
    public void RemovePerp(AIEntity _perp, bool _complied, bool _resisted)
    {
        if (!m_PerpStates.Remove(_perp))
        {
            return;
        }
        m_Perps.Remove(_perp);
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

    private void SetState(AIEntity _perp, PerpState _state)
    {
        if (m_PerpStates.ContainsKey(_perp))
        {
            m_PerpStates[_perp] = _state;
            Log(_perp + " now " + _state);
        }
    }

    private int Count(PerpState _state)
    {
        int count = 0;
        foreach (PerpState s in m_PerpStates.Values)
        {
            if (s == _state)
            {
                count++;
            }
        }
        return count;
    }

    public bool IsAwol(AIEntity _perp)
    {
        PerpState state;
        return m_PerpStates.TryGetValue(_perp, out state) && state == PerpState.Awol;
    }

    public void ChangeToEscorted(AIEntity _perp)
    {
        SetState(_perp, PerpState.Escorted);
    }

    public void StartFakeEscorted(AIEntity _perp)
    {
        SetState(_perp, PerpState.FakeEscorted);
    }

    public void StartWaiting(AIEntity _perp)
    {
        SetState(_perp, PerpState.Waiting);
    }

    public void ArrivedAtDest(AIEntity _perp)
    {
        SetState(_perp, PerpState.Arrived);
    }

    /// <summary>
    /// The suspect broke away: guards around hear of it (all but the suspect).
    /// </summary>
    public void StartResisting(AIEntity _perp)
    {
        SetState(_perp, PerpState.Resisting);
        AIWorld.Get().AddMessage(Message.CreateMessageCause(EventMessageType.RESIST_ARREST, _perp.transform, _perp.transform, AIWorld.ms_StandardEnemyVisionRange, ActionPriority.Arresting));
    }

    public int HowManayAwaitingEscort()
    {
        return Count(PerpState.Awol);
    }

    /// <summary>
    /// Tells every suspect still waiting for an escort to walk to the group point by themselves.
    /// </summary>
    public void SendActionArrestToAwaitingEscort(Transform _cop)
    {
        List<AIEntity> awol = m_Perps.FindAll(p => p != null && IsAwol(p));
        foreach (AIEntity perp in awol)
        {
            perp.m_Stack.HandleMessage(Message.CreateMessageCause(EventMessageType.ACTION_ARREST_GOTOPOINT, perp.transform, _cop), true);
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
        foreach (AIEntity perp in m_Perps)
        {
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
        return Count(PerpState.Awol) + Count(PerpState.Escorted) + Count(PerpState.FakeEscorted) > 1;
    }

    /// <summary>
    /// True when every suspect besides the one being brought in waits at the point or has arrived.
    /// </summary>
    public bool AllDone()
    {
        return Count(PerpState.Waiting) + Count(PerpState.Arrived) >= m_Perps.Count - 1;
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
        // Suspects that are gone or were taken into another group drop out.
        for (int i = m_Perps.Count - 1; i >= 0; i--)
        {
            AIEntity perp = m_Perps[i];
            if (perp == null || perp.m_ArrestGroup != this)
            {
                m_Perps.RemoveAt(i);
                m_PerpStates.Remove(perp);
            }
        }
        m_Arresters.RemoveAll(c => c == null);
        if (!m_Gathering && m_Perps.Count == 0 && m_Arresters.Count == 0)
        {
            Log(" finished");
            CleanUp();
            AIWorld.Get().m_ArrestGroups.Remove(this);
        }
    }

    /// <summary>
    /// Lets go of every suspect and guard and leaves the compound's list.
    /// </summary>
    public void CleanUp()
    {
        foreach (AIEntity perp in m_Perps)
        {
            if (perp != null && perp.m_ArrestGroup == this)
            {
                perp.m_ArrestGroup = null;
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
        m_PerpStates.Clear();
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
