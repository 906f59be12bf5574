/*
 * Base class for AI behaviour states, arranged as a tree in which each state owns an optional list
 * of children. StateUpdate walks that tree every tick: it swaps in replacements, drops finished or
 * force-stopped children, and calls OnPop and then OnChildComplete on them. Each state takes an id
 * from a shared static counter. On the server, pushes, child additions, replacements and pops are
 * forwarded through AIEntity RPC calls. States flagged as spawned from the network are kept alive
 * in an idle mode until m_NetworkStop is set. The constructor adds a suspicion offset to the
 * owner, and OnPop removes it again along with any task importance stored through
 * SetTaskImportance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using static Abilities;

/// <summary>
/// Extra data sent with the pop RPC. The base GetExitInfo returns a default value whose flag is
/// false, and UseExitInfo is the hook a subclass overrides to read it.
/// </summary>
public struct ExtraExitInfo
{
    public bool m_ExtraBool;

    public ExtraExitInfo(bool _value)
    {
        m_ExtraBool = _value;
    }
}

public abstract class State
{
    /// <summary>
    /// When set, the parent's next StateUpdate puts this state in the slot, pops the old child
    /// without a network pop message, and pushes the new one; AddChild also sets it when a
    /// same-type child already exists.
    /// </summary>
    public State m_ReplaceWith;
    public List<State> m_Children;
    /// <summary>
    /// Set by AddChild and by replacement in StateUpdate; GetName builds its path through it, and
    /// RecreateRecursive treats a null parent as the root.
    /// </summary>
    protected State m_Parent;
    public Transform m_Owner;
    public bool m_AlwaysUpdate;
    /// <summary>
    /// Does not stop anything by itself; the parent's StateUpdate sees it on its next pass, marks
    /// this child for deletion and pops it.
    /// </summary>
    public bool m_ForceStop;
    public bool m_DeleteMe;
    /// <summary>
    /// Each callback runs at most once; OnPop or OnRecurseReplace invokes it and then sets it to
    /// null.
    /// </summary>
    public OnPoppedCallback m_OnPopped;
    public OnPoppedCallback m_OnReplaced;
    public StateLayer m_Layer = StateLayer.MOVEMENT;
    public bool m_SaveEnabled = true;

    public AIEntity m_AIEntity;
    /// <summary>
    /// Suspicion offset applied in the constructor and subtracted again in OnPop, so the owner's
    /// base suspicion returns to its earlier value when the state ends.
    /// </summary>
    float m_UndoSuspicion;
    float m_RestoreTaskImportance;
    bool m_TaskImportanceStored;

    /// <summary>
    /// Shared id counter. On a server still at 6000 the constructor first jumps it to 10000, so the
    /// first server state gets 10001 and the next 10002; otherwise ids continue from 6001.
    /// </summary>
    static public int ms_StateNID = 6000;

    public int m_NID; // network state id
    public bool m_Networked;
    public bool m_SpawnedFromNetwork;
    public bool m_NetworkIdle;
    public bool m_NetworkStop;

    /// <summary>
    /// Network-spawned states by id; OnPop removes a state's entry when it ends, and InitForNetwork
    /// clears the whole table.
    /// </summary>
    public static Dictionary<int, State> ms_ActiveNetworkStates = new Dictionary<int,State>();

    /// <summary>
    /// Logs every leftover entry as a warning before clearing, then resets the counter to 6000 so
    /// that the next server-side construction jumps to the 10000 range again.
    /// </summary>
    public static void InitForNetwork()
    {
        Debug.Log(" Clear ActiveNetworkStates ");
        foreach (int key in ms_ActiveNetworkStates.Keys)
        {
            Debug.LogWarning(" Clear old state id: " + key + " state " + ms_ActiveNetworkStates[key].GetName());
        }
        ms_ActiveNetworkStates.Clear();
        ms_StateNID = 6000;
    }

    /// <summary>
    /// Free text that OnPop appends to its debug log line.
    /// </summary>
    public string m_Why;
    public bool m_SkipLowerStates;

    public void Why(string _w)
    {
        m_Why = _w;
    }
    /// <summary>
    /// _owner must carry an AIEntity, because the suspicion offset is applied through that
    /// component straight away.
    /// </summary>
    public State(Transform _owner, bool _alwaysUpdate = false, float suspicion = 0.0f)
    {
        if ( NetworkServer.active && ms_StateNID == 6000 ) // 6000 when out of range is for networked states
            ms_StateNID = 10000;

        ms_StateNID++;
        m_NID = ms_StateNID;

        m_AlwaysUpdate = _alwaysUpdate;
        m_Owner = _owner;
        m_AIEntity = _owner.GetComponent<AIEntity>();

        m_AIEntity.OffsetBaseSuspicion(suspicion);
        m_UndoSuspicion = suspicion;

        if (DebugOptions.ms_DebugEnabled)
        {
            Log("Construct new state "+this+" pos: " + m_Owner.position + " " + Utils.GetStackTrace(6));
        }
    }

    public string GetChildName(int _index)
    {
        return m_Children[_index].GetName();
    }

    /// <summary>
    /// Checks if state has any children
    /// </summary>
    /// <returns></returns>
    public bool HasChildren()
    {
        return m_Children != null && m_Children.Count > 0;
    }
    /// <summary>
    /// Writes position, yaw and the id to the persistent debug page, and echoes it to the console
    /// only when that debug option is on.
    /// </summary>
    public virtual void Log(string _str)
    {
        if (!DebugOptions.ms_DebugEnabled)
            return;
        if (m_Owner != null)
        {
            DEBUG_text.SetText(DebugPage.Persistent, m_Owner, m_Owner.position + " (" + m_Owner.eulerAngles.y + " ) " + _str + " SID:"+m_NID);
            if ( DebugOptions.Get().m_DebugAIEntityToConsole )
                Debug.Log(m_Owner+":" + _str+" SID:"+m_NID, m_Owner);
        }
    }

    public void Log(DebugPage _page, string _str)
    {
        if (!DebugOptions.ms_DebugEnabled)
            return;
         DEBUG_text.SetText(_page, m_Owner, _str + " SID:" + m_NID);

         if (m_AIEntity != null)
             m_AIEntity.Log(_str + " SID:" + m_NID);
    }

    public void LogError(string _str)
    {
        if (!DebugOptions.ms_DebugEnabled)
            return;
        _str = Time.timeSinceLevelLoad + " " + GetName() + " " + m_Owner.name + _str+" SID:"+m_NID;
        DEBUG_text.SetText(DebugPage.Persistent, m_Owner, _str);
        Debug.LogError(_str, m_Owner.gameObject);
        if (m_AIEntity != null )
            m_AIEntity.Log(_str);
    }

    public virtual void SetDebugText(string _str, bool _force = false)
    {
        if (!DebugOptions.ms_DebugEnabled)
            return;
        if (m_AIEntity)
        {
            DEBUG_text.SetText(DebugPage.State, m_Owner, _str + " SID:" + m_NID, _force);
        }
    }

    /// <summary>
    /// Post-order: every descendant gets its OnReplaced and one-shot callback before this state
    /// does.
    /// </summary>
    public void OnRecurseReplace(State _state)
    {
        if (m_Children != null)
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                State child = m_Children[i];
                child.OnRecurseReplace( _state);
            }
        }
        if ( DebugOptions.ms_DebugEnabled )
            Log(m_Owner.name + "  OnReplaced " + GetName()+ " new state : "+_state);
        OnReplaced(_state);

        if (m_OnReplaced != null)
        {
            m_OnReplaced(this);
            m_OnReplaced = null;
        }
    }

    /// <summary>
    /// The children's OnResume results are discarded; only this state's own result is returned.
    /// </summary>
    public bool OnRecurseResume(State _state)
    {
        if (m_Children != null)
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                State child = m_Children[i];
                child.OnRecurseResume(_state);
            }
        }
        if (DebugOptions.ms_DebugEnabled)
            Log(m_Owner.name + " On Resume " + GetName() + " state finished: " + _state);
        return OnResume(_state);
    }

    public virtual bool OnResume(State _state)
    {
        return true;
    }

    public virtual void OnChildComplete(State _state)
    {
    }

    public virtual ExtraExitInfo GetExitInfo()
    {
        return new ExtraExitInfo();
    }

    public virtual void UseExitInfo(ExtraExitInfo _exitInfo)
    {
    }

    /// <summary>
    /// Order matters here: network pop message, network table removal, children, entity
    /// bookkeeping, the subclass DoPop, and last the one-shot m_OnPopped callback.
    /// </summary>
    public void OnPop(bool _sendNetwork = true)
    {
        if (NetworkServer.active && m_Networked)
        {
            // StateUpdate passes false when it pops a replaced child, and no pop RPC is sent for a
            // despawned entity.
            if (_sendNetwork && (m_AIEntity.m_Flags & EntityFlags.Despawned) == 0)
                m_AIEntity.CallRpcPopState(m_NID, GetExitInfo() );
        }

        // Evaluates to true whenever either a client or a server is running.
        if ((NetworkClient.active && !NetworkServer.active) || NetworkServer.active)
        {
            if (m_SpawnedFromNetwork)
                ms_ActiveNetworkStates.Remove(m_NID);
        }

        if ( DebugOptions.ms_DebugEnabled )
            Log(m_Owner.name + " DoPop " + GetName() + " nid " + m_NID + " forcestop " + m_ForceStop+" "+m_Why);
        // Children are popped with their own network pop messages, and the list is then set to
        // null, unlike in PopChildren, which keeps an empty list.
        if (m_Children != null)
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                State child = m_Children[i];

                if (child != null) 
                    child.OnPop();
            }
            m_Children.Clear();
            m_Children = null;
        }
        if (m_AIEntity != null)
        {
            // Restores the suspicion and task importance this state changed, before the subclass
            // cleanup in DoPop runs.
            m_AIEntity.OnPopCallBack(this);

            m_AIEntity.OffsetBaseSuspicion(-m_UndoSuspicion);
            if (m_TaskImportanceStored)
                m_AIEntity.SetTaskImportance(m_RestoreTaskImportance);

        }
        DoPop();

        if (m_OnPopped != null)
        {
            m_OnPopped(this);
            m_OnPopped = null;
        }
    }



    protected abstract void DoPop();
    public abstract void OnReplaced(State _state);
    public abstract void OnPush();

    public abstract bool Update();

    /// <summary>
    /// Keeps whatever AIEntity.SetTaskImportance returns and passes it back to that method in
    /// OnPop; a second call overwrites the stored restore value with the second call's return.
    /// </summary>
    protected void SetTaskImportance(float _ti)
    {
        m_TaskImportanceStored = true;
        m_RestoreTaskImportance = m_AIEntity.SetTaskImportance(_ti);
    }

    /// <summary>
    /// return true to evict to new state
    /// if returns false then new state will be deleted.
    /// </summary>
    /// <param name="_new"></param>
    /// <returns></returns>
    public virtual bool EvictFor(State _new)
    {
        return false;
    }

    /// <summary>
    /// Network-spawned states asked to stop locally only go idle and keep reporting true from
    /// StateUpdate until m_NetworkStop is set; StateBasicInteraction is exempt.
    /// </summary>
    public void ForceStop(bool _fromNetwork = false)
    {
        // For a network client : when we get a state from the server we shouldn't smash it till it has natural exited.
        if ( m_SpawnedFromNetwork && !_fromNetwork && !(this is StateBasicInteraction))
        {
            if (DebugOptions.ms_DebugEnabled)
                m_AIEntity.Log(GetName() + " ForceStop sets m_NetworkIdle true");

            m_NetworkIdle = true ; 
            return;
        }

        if (DebugOptions.ms_DebugEnabled)
        {
            if (FindChild(typeof(StateReload), true) != null)
            {
                LogError(" Force stop  " + GetName() + " but we have a reload state as a child ");
            }
            Log(GetName() + " force stop  ");
        }
        // Removal happens on the parent's next StateUpdate pass, not here.
        m_ForceStop = true;
    }

    public virtual void OnForceStop()
    {

    }

    public virtual string ExtraDebugInfo()
    {
        return string.Empty;
    }

    /// <summary>
    /// Post-order per child: grandchildren are popped and cleared first, so the child's own OnPop
    /// then finds an empty list and pops nothing twice.
    /// </summary>
    public void PopChildren( bool callOnChildComplete = false)
    {
        if (m_Children != null)
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                State child = m_Children[i];
                child.PopChildren(callOnChildComplete);
                child.OnPop();
                if (callOnChildComplete)
                {
                    if (DebugOptions.ms_DebugEnabled)
                        Log("PopChildren: OnChildComplete " + child.GetName());
                    OnChildComplete(child);
                }
            }
            m_Children.Clear();
        }
    }
    /// <summary>
    /// Returns false when this state has finished, so that the parent removes it. Children are
    /// processed before this state's own Update, and the depth only indents the debug text.
    /// </summary>
    public bool StateUpdate(int _depth = 0)
    {
        bool somethingFinished = false;
        if (m_Children != null)
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                State child = m_Children[i];
                // A null entry counts as finished so the removal pass below runs and strips it
                // out.
                if (child == null )
                    somethingFinished = true;
                else
                {
                    // A pending replacement is swapped in instead of updating the child, so the
                    // new child is not updated until the next pass.
                    if (child.m_ReplaceWith != null)
                    {
                        if (DebugOptions.ms_DebugEnabled)
                            Log(m_Owner.name+" Replace B" + child.GetName() + " with " + child.m_ReplaceWith);
                        m_Children[i] = child.m_ReplaceWith;
                        child.OnPop(false);
                        m_Children[i].OnPush();
                        child = child.m_ReplaceWith;
                        child.m_Parent = this;
                    }else if ( child.m_ForceStop || !child.StateUpdate( _depth+1 ) )
                    {
                        if (DebugOptions.ms_DebugEnabled)
                            Log(" Force stop "+child.m_ForceStop+" "+m_Owner.name + " state " + child.GetName());
                        somethingFinished = true;
                        child.m_DeleteMe = true;
                    }

                    // check here again to save a frame of replacement
                    if (child.m_ReplaceWith != null)
                    {
                        if (DebugOptions.ms_DebugEnabled)
                            Log(m_Owner.name+" Replace Aft" + child.GetName() + " with " + child.m_ReplaceWith);
                        m_Children[i] = child.m_ReplaceWith;
                        child.OnPop(false);
                        m_Children[i].OnPush();
                        child = child.m_ReplaceWith;
                        child.m_Parent = this;
                    }

                }
            }
            // Runs backwards so that RemoveAt does not shift entries not yet visited. Each child
            // is removed from the list before OnPop and OnChildComplete run on it.
            if (somethingFinished)
            {
                for (int i = m_Children.Count - 1; i >= 0; i--)
                {
                    if (m_Children[i] == null)
                        m_Children.RemoveAt(i);
                    else if (m_Children[i].m_DeleteMe)
                    {
                        State state = m_Children[i];
                        m_Children.RemoveAt(i);
                        state.OnPop();
                        if (DebugOptions.ms_DebugEnabled)
                            Log("StateUpdate: OnChildComplete " + GetName() + " state complete" + state);
                        OnChildComplete(state);
                    }
                }

                // Diagnostic checks only; they log and leave the list unchanged.
                if (m_Children == null)
                {
                    Debug.LogError("how can m_Children be null when we deleted a child " + m_Children + " deleted " + somethingFinished + " owner " + m_Owner);
                }
                else
                {
                    for (int i = 0; i < m_Children.Count; i++)
                    {
                        if (m_Children[i] == null)
                        {
                            Debug.LogError("null state got through");
                        }
                    }
                }
            }
        }
        if (DebugOptions.ms_DebugEnabled && DEBUG_text.ms_CurrentPageIndex == 3)
        {
            string stateInfo = " State: " + GetName() + "netIdle" + m_NetworkIdle + " networked " + m_Networked + " spawnnet " + m_SpawnedFromNetwork + " layer " + m_Layer + " "+ExtraDebugInfo();
            // Indents by two spaces per level, so a state at depth 2 gets four leading spaces.
            stateInfo = stateInfo.PadLeft(_depth * 2 + stateInfo.Length);
            SetDebugText(stateInfo);
        }

        // networking hack
        if (m_NetworkIdle)
            return m_NetworkStop==false;

        // Reached only when the state is not network-idle.
        bool ret = Update();

        // Example: a network-spawned state whose Update returns false while m_NetworkStop is false
        // is turned into an idle state that still returns true, so it stays until the stop flag
        // arrives.
        if (!ret && m_SpawnedFromNetwork)
        {
            if (DebugOptions.ms_DebugEnabled)
                m_AIEntity.Log(" Update FINISH (ret false) " + GetName()+ " m_NetworkStop "+m_NetworkStop);

            if (!m_NetworkStop)
            {
                ret = true;
                m_NetworkIdle = true;
                if (DebugOptions.ms_DebugEnabled)
                    m_AIEntity.Log(" Flag " + GetName() + " as m_NetworkIdle true");
            }
        }
        return ret;
    }

    /// <summary>
    /// Children are visited first, then this state. The result is the intersection of every list
    /// returned by states implementing the query; for example, a child returning {1,2,3} and a
    /// parent returning {2,3,4} leave {2,3}.
    /// </summary>
    public void GetAbilitiesToAllowRecursive(ref List<int> list)
    {
        if (m_Children != null)
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                State child = m_Children[i];
                child.GetAbilitiesToAllowRecursive(ref list);
            }
        }
        GetAbilitiesToAllowHelper(ref list);
    }

    private void GetAbilitiesToAllowHelper(ref List<int> list)
    {
        if (this is IAbilitiesToAllowQuery)
        {                   
            var states = (this as IAbilitiesToAllowQuery).GetAbilitiesToAllow();

            if (list == null)
            {
                // The first list found is adopted as the object itself, not a copy, so later
                // filtering removes entries from the list that the query returned.
                list = states;
                return;
            }
            else if (states != null)
            {
                // Go backweards
                for (var i = list.Count - 1; i >= 0 ; --i)
                {
                    if (!states.Contains(list[i]))
                        list.RemoveAt(i);
                }             
            }
        }

    }

    /// <summary>
    /// Deepest states get the message first; the first one that returns true stops the search, and
    /// this state's own handler runs only if no child handled it.
    /// </summary>
    public bool HandleMessageRecursive(Message _msg)
    {
        if (m_Children != null)
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                State child = m_Children[i];
                if ( child.HandleMessageRecursive(_msg) )
                    return true;
            }
        }
        return HandleMessage(_msg);
    }

    /// <summary>
    /// Children are printed before their parent, each indented two spaces per level of depth.
    /// </summary>
    public void DumpStateRecursive( int depth)
    {
        if (!DebugOptions.ms_DebugEnabled)
            return;
        if (m_Children != null)
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                State child = m_Children[i];
                child.DumpStateRecursive(depth + 1);
            }
        }
        string stateInfo = GetName()+" "+m_Owner.name+" updateALways"+m_AlwaysUpdate+" layer: "+m_Layer;
        stateInfo = stateInfo.PadLeft(depth * 2 + stateInfo.Length);
        Log(stateInfo);
        Debug.Log(stateInfo);
    }

    public virtual bool HandleMessage(Message _msg)
    {
        return false;
    }

    public virtual bool CanPushState(State s)
    {
        return true;
    }

    /// <summary>
    /// Builds a path from the root down, using each state's ToString and id, so a child of a root
    /// looks like " \A SID:6001\B SID:6002".
    /// </summary>
    public string GetName()
    {
        string ret = string.Empty;
        if (m_Parent != null)
        {
            ret = m_Parent.GetName() + "\\" + this+" SID:"+m_NID;
        }
        else
        {
            ret = " \\\\" + this + " SID:" + m_NID;
        }
        return ret;
    }

    public virtual void NetworkAddedChild(State _s)
    {
    }

    /// <summary>
    /// Default recreation sends only a placeholder id RPC; subclasses send their own creation data.
    /// </summary>
    public virtual void RecreateState()
    {
        if (NetworkServer.active && m_AIEntity != null)
            m_AIEntity.CallRpcIDStateNetworkDummy(m_NID);
    }

    public virtual void OnAddNetworkedChild(State _child)
    {
    }

    /// <summary>
    /// If the entity is missing, the method logs and returns without adding the child. A child is
    /// sent over the network only when the caller asks for it and both parent and child are
    /// networked.
    /// </summary>
    public void AddChild(State _s, bool _networked = true)
    {
        if (_networked && !m_Networked)
            _networked = false;
        if (m_AIEntity == null)
        {
            Debug.LogError(m_AIEntity + " NULL AIENTITY for state" + this + " SID:" + m_NID + " AddChild " + _s + " SID:"+_s.m_NID+ "_networked"+ _networked+" parent networked "+m_Networked+" child networked "+_s.m_Networked);
            return;
        }

        if ( DebugOptions.ms_DebugEnabled )
            m_AIEntity.NetLog(m_AIEntity + " " + this + " SID:" + m_NID + " AddChild " + _s +" SID:"+_s.m_NID+ "_networked"+ _networked + " parent networked " + m_Networked + " child networked " + _s.m_Networked);

        if (NetworkServer.active && _networked!=false && _s.m_Networked && m_Networked)
        {
            if (DebugOptions.ms_DebugEnabled)
                Log(this + "Server: RpcAddChildState  pid " + m_NID + " child " + _s.m_NID + " parent state: " + this + " child state " + _s);

 
            m_AIEntity.CallRpcAddChildState(m_NID, _s.m_NID, false);
        }
        else if (NetworkServer.active && DebugOptions.ms_DebugEnabled)
            Log("Server: DID NOT CALL RpcAddChildState  pid " + m_NID + " child " + _s.m_NID + " parent state: " + this + " child state " + _s+" _s.m_Networked "+_s.m_Networked);

        if (_networked && NetworkClient.active)
        {
            NetworkAddedChild(_s);
        }

        _s.m_Parent = this;
        if (m_Children == null)
            m_Children = new List<State>();

        if ( DebugOptions.ms_DebugEnabled )
        {
            foreach (State loggingChild in m_Children)
                Log(GetName() + " existing children " + loggingChild + " adding " + _s);

        }

        // A direct child of exactly the same type is not duplicated: it gets m_ReplaceWith set
        // instead, and the swap and OnPush happen on this state's next StateUpdate.
        State replace = FindChild(_s.GetType(), false);
        if (replace!= null)
            replace.m_ReplaceWith = _s;
        else
        {
            m_Children.Add(_s);
            _s.OnPush();
        }
        
        if (DebugOptions.ms_DebugEnabled)
            Log(GetName() + " adds child " + _s);
    }

    /// <summary>
    /// Checks all direct children before descending into any of them; the match is on exact type,
    /// so subclasses do not match.
    /// </summary>
    public State FindChild(System.Type type, bool _recurse = true)
    {
        if (m_Children == null)
            return null;

        for (int i = 0; i < m_Children.Count; i++)
        {
            State state = m_Children[i];
            if ( state.GetType() == type )
                return state;
        }

        if (_recurse)
        {
            for (int i = 0; i < m_Children.Count; i++)
            {
                State state = m_Children[i];
                State ret = state.FindChild(type, _recurse);
                if (ret != null)
                    return ret;
            }
        }
        return null;
    }

    /// <summary>
    /// Collects matches from all descendants into ret, with direct children added before deeper
    /// ones.
    /// </summary>
    public State FindAll(System.Type type, List<State> ret)
    {
        if (m_Children == null)
            return null;

        for (int i = 0; i < m_Children.Count; i++)
        {
            State state = m_Children[i];
            if (state.GetType() == type)
                ret.Add(state);
        }

        for (int i = 0; i < m_Children.Count; i++)
        {
            State state = m_Children[i];
            state.FindAll(type, ret);
        }
        return null;
    }

    /// <summary>
    /// Recreates the current state and child states for clients( for server only)
    /// </summary>
    public void RecreateRecursive()
    {
        RecreateState();

        if ( m_Parent == null)
        {
            m_AIEntity.CallRpcPushNewState(m_NID, true);
        }

        if (m_Children == null)
            return;

        for (int i = 0; i < m_Children.Count; i++)
        {
            State child = m_Children[i];
            child.RecreateRecursive();
            m_AIEntity.CallRpcAddChildState(m_NID, child.m_NID, true);

        }
    }

    /// <summary>
    /// Only records the replacement; the parent's StateUpdate performs the swap on its next pass.
    /// </summary>
    public void ReplaceState(State _new)
    {
        if (NetworkServer.active && m_Networked && _new.m_Networked )
        {
            m_AIEntity.CallRpcReplaceState(m_NID, _new.m_NID);
        }
        m_ReplaceWith = _new;
    }

    public virtual float GetSuspicion()
    {
        return 0;
    }

    public float GetOwnerEnergy()
    {
        // Returns 0 when the entity has no energy component.
        return m_AIEntity.m_Energy == null ? 0 : m_AIEntity.m_Energy.EnergyValue;
    }
}
