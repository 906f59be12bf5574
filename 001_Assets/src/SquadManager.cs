using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Forms and tracks the squads: their members, how many of them are busy with each action, when
/// their events last happened, and whether they fight. Squad ids below GroupID.MaxGroupCount are
/// the whole groups (one squad a group, made when first asked for); new squads are numbered after
/// them. Also takes requests for reinforcements and passes them to the compounds.
/// </summary>
public class SquadManager
{
    /// <summary>
    /// Seconds during which a new request near a recent one is not passed on again.
    /// </summary>
    private const float ms_RequestRepeatTime = 10f;
    /// <summary>
    /// The threat that one whole unit of registered destruction calls up.
    /// </summary>
    private const float ms_ThreatPerDestruction = 30f;

    private static SquadManager ms_Instance;
    private static float ms_Destruction;

    public Dictionary<int, Squad> m_Squads = new Dictionary<int, Squad>();
    public int m_SquadID = (int)GroupID.MaxGroupCount;
    public List<Request> m_RecentRequests = new List<Request>();

    public static SquadManager Get()
    {
        if (ms_Instance == null)
        {
            ms_Instance = new SquadManager();
        }
        return ms_Instance;
    }

    /// <summary>
    /// Returns the id of a new squad of _group.
    /// </summary>
    public int CreateNewSquad(GroupID _group, bool _reinforcements, Compound _compound = null, bool _neverRemove = false)
    {
        int id = m_SquadID++;
        Squad squad = new Squad(id, _group, _reinforcements, _compound);
        squad.m_NeverRemove = _neverRemove;
        squad.m_PrimaryEnemy = PrimaryEnemy(_group);
        m_Squads[id] = squad;
        return id;
    }

    private static GroupID PrimaryEnemy(GroupID _group)
    {
        int mask = FactionManager.Get() != null ? FactionManager.Get().GetEnemiesMask(_group) : 0;
        for (int g = 0; g < (int)GroupID.MaxGroupCount; g++)
        {
            if ((mask & (1 << g)) != 0)
            {
                return (GroupID)g;
            }
        }
        return GroupID.None;
    }

    /// <summary>
    /// The squad of that id; ids of groups give the group's own squad.
    /// </summary>
    public Squad GetSquad(int _id)
    {
        Squad squad;
        if (m_Squads.TryGetValue(_id, out squad))
        {
            return squad;
        }
        if (_id >= 0 && _id < (int)GroupID.MaxGroupCount)
        {
            squad = new Squad(_id, (GroupID)_id);
            squad.m_NeverRemove = true;
            m_Squads[_id] = squad;
            return squad;
        }
        return null;
    }

    public void AddSquadMember(int _id, UID _uid)
    {
        Squad squad = GetSquad(_id);
        if (squad == null)
        {
            Debug.LogError("AddSquadMember: no squad " + _id + " for " + _uid);
            return;
        }
        if (!squad.m_SquadMembers.Contains(_uid))
        {
            squad.m_SquadMembers.Add(_uid);
        }
    }

    /// <summary>
    /// The members still there (destroyed ones are dropped); empty for an unknown squad.
    /// </summary>
    public List<UID> GetSquadMembers(int _id)
    {
        Squad squad = GetSquad(_id);
        if (squad == null)
        {
            return new List<UID>();
        }
        squad.m_SquadMembers.RemoveAll(u => u == null);
        return squad.m_SquadMembers;
    }

    /// <summary>
    /// True while the squad has a member left, or stands as a fake squad off screen.
    /// </summary>
    public bool IsSquadValid(int _id)
    {
        Squad squad;
        if (!m_Squads.TryGetValue(_id, out squad))
        {
            return false;
        }
        return GetSquadMembers(_id).Count > 0 || squad.m_FakeSquad != null;
    }

    /// <summary>
    /// The fake squad was spent: it no longer stands for the squad, which goes once empty.
    /// </summary>
    public void RemoveFakeSquad(int _id, FakeEnemySquad _fake)
    {
        Squad squad;
        if (!m_Squads.TryGetValue(_id, out squad))
        {
            return;
        }
        if (squad.m_FakeSquad == _fake)
        {
            squad.m_FakeSquad = null;
        }
        if (!squad.m_NeverRemove && GetSquadMembers(_id).Count == 0)
        {
            squad.Clear();
            m_Squads.Remove(_id);
        }
    }

    public float GetThreat(int _id)
    {
        Squad squad = GetSquad(_id);
        return squad != null ? squad.GetThreat() : -1f;
    }

    public GroupID GetSquadPrimaryEnemyGroup(int _id)
    {
        Squad squad = GetSquad(_id);
        return squad != null ? squad.m_PrimaryEnemy : GroupID.None;
    }

    /// <summary>
    /// Counts the members in combat; the squad fights while one is.
    /// </summary>
    public void SetInCombat(int _id, bool isInCombat, string _who)
    {
        Squad squad = GetSquad(_id);
        if (squad == null)
        {
            return;
        }
        squad.m_MembersInCombat = Mathf.Max(0, squad.m_MembersInCombat + (isInCombat ? 1 : -1));
        squad.m_Debug = _who + (isInCombat ? " in combat" : " out of combat");
    }

    public bool IsInCombat(int _id)
    {
        Squad squad = GetSquad(_id);
        return squad != null && squad.m_IsInCombat;
    }

    public void AddSquadAction(UID _uid, int _id, SquadActions _action)
    {
        Squad squad = GetSquad(_id);
        if (squad == null || squad.m_ActionProviders[(int)_action].Contains(_uid))
        {
            return;
        }
        squad.m_ActionProviders[(int)_action].Add(_uid);
        squad.m_Actions[(int)_action]++;
    }

    public void RemoveSquadAction(UID _uid, int _id, SquadActions _action)
    {
        Squad squad = GetSquad(_id);
        if (squad != null && squad.m_ActionProviders[(int)_action].Remove(_uid))
        {
            squad.m_Actions[(int)_action]--;
        }
    }

    public int GetActionCount(int _id, SquadActions _action)
    {
        Squad squad = GetSquad(_id);
        return squad != null ? squad.m_Actions[(int)_action] : 0;
    }

    /// <summary>
    /// The actions of the squad of _uid and who provides them, for the debug screen.
    /// </summary>
    public string GetDebugActions(UID _uid)
    {
        AIEntity ai = _uid.GetComponent<AIEntity>();
        Squad squad = ai != null ? GetSquad(ai.m_SquadID) : null;
        if (squad == null)
        {
            return "no squad";
        }
        string text = "squad " + squad.m_SquadID;
        for (int i = 0; i < squad.m_Actions.Length; i++)
        {
            if (squad.m_Actions[i] > 0)
            {
                text += " " + (SquadActions)i + ":" + squad.m_Actions[i] + (squad.m_ActionProviders[i].Contains(_uid) ? "(me)" : string.Empty);
            }
        }
        return text;
    }

    public void AddSquadEvent(UID _uid, int _id, SquadEvents _event)
    {
        AddSquadEventFuture(_uid, _id, _event, 0f);
    }

    /// <summary>
    /// The event counts as happening _delay seconds from now; until then its age is negative.
    /// </summary>
    public void AddSquadEventFuture(UID _uid, int _id, SquadEvents _event, float _delay)
    {
        Squad squad = GetSquad(_id);
        if (squad != null)
        {
            squad.m_Events[(int)_event] = Time.time + _delay;
        }
    }

    public float GetEventAge(int _id, SquadEvents _event)
    {
        Squad squad = GetSquad(_id);
        return squad != null ? Time.time - squad.m_Events[(int)_event] : float.MaxValue;
    }

    /// <summary>
    /// Asks the compound of _group that holds _pos (or else the nearest one of that group) for
    /// reinforcements worth _threat. A request within _range of one passed on in the last
    /// seconds is dropped unless _ignoreRecent.
    /// </summary>
    public void RequestSquadsToLocation(Vector3 _pos, float _importance, float _range, float _threat, GroupID _group, bool _alarm = false, bool _ignoreRecent = false)
    {
        m_RecentRequests.RemoveAll(r => Time.timeSinceLevelLoad - r.m_Time > ms_RequestRepeatTime);
        if (!_ignoreRecent && m_RecentRequests.Exists(r => (r.m_Pos - _pos).magnitude < _range))
        {
            return;
        }
        Compound compound = TileMap.Get().GetCompoundArea(_pos) as Compound;
        if (compound == null || compound.GetGroup() != _group)
        {
            compound = null;
            float best = float.MaxValue;
            foreach (Compound c in Object.FindObjectsOfType<Compound>())
            {
                float dist = (c.transform.position - _pos).sqrMagnitude;
                if (c.GetGroup() == _group && dist < best)
                {
                    best = dist;
                    compound = c;
                }
            }
        }
        if (compound == null)
        {
            return;
        }
        m_RecentRequests.Add(new Request(_pos, 1, _importance));
        compound.RequestReinforcements(_threat, _pos, ProgressionManager.progression, _alarm, _group);
    }

    /// <summary>
    /// Sends every reinforcement squad away.
    /// </summary>
    public void RecallAllReinforcements()
    {
        foreach (Squad squad in m_Squads.Values)
        {
            if (!squad.m_IsReinforcements)
            {
                continue;
            }
            foreach (UID uid in squad.m_SquadMembers)
            {
                AIEntity ai = uid != null ? uid.GetComponent<AIEntity>() : null;
                if (ai != null)
                {
                    ai.RequestDespawn(0.1f);
                }
            }
        }
    }

    /// <summary>
    /// Something was destroyed at _pos. The destruction adds up; once it reaches a whole unit, the
    /// owners of that place call reinforcements with the chance given.
    /// </summary>
    public static void RegisterDestruction(float _amount, Vector3 _pos, float _chanceToCallReinforcements = 1f)
    {
        ms_Destruction += _amount;
        if (ms_Destruction < 1f)
        {
            return;
        }
        float threat = ms_Destruction * ms_ThreatPerDestruction;
        ms_Destruction = 0f;
        if (Random.value < _chanceToCallReinforcements)
        {
            Get().RequestSquadsToLocation(_pos, 0.9f, 40f, threat, TileMap.Get().GetGroup(_pos), true);
        }
    }
}
