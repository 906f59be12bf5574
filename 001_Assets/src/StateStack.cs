/*
 * Drives an AI entity's behaviour as three layered stacks of State objects plus a deferred queue.
 * Push and DeferredPush queue a state only after every layer's top state accepts it, and on the
 * server they first send an RPC for networked states. Update then moves the queue onto the stacks
 * with eviction and OnPush, ticks each layer's top state and its always-update states, and applies
 * replacements. It also pops force-stopped or finished states down to the one that ended.
 * HandleMessage offers messages to the queue first and then to the layers in index order;
 * m_Running brackets both passes, and m_OnLastPopped fires when a pop leaves everything empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;

public class StateStack
{
    /// <summary>
    /// Set true while HandleMessage or the Update layer loop is walking states, and reset
    /// afterwards; Update logs an error if it is still true on entry.
    /// </summary>
    bool m_Running = false;
    public bool m_Debug = false;
    Transform m_Owner;
    public AIEntity m_AIEntity;
    /// <summary>
    /// One stack per layer, indexed by the integer value of StateLayer (MOVEMENT, DRIVING and
    /// UPPERBODY are the layers used here); array order is also the order in which layers get
    /// messages and updates.
    /// </summary>
    public StackList<State>[] m_States = new StackList<State>[3];
    /// <summary>
    /// States accepted by Push or DeferredPush wait here until the next Update moves them onto
    /// their layer; Peek, Find and HandleMessage look here before the stacks.
    /// </summary>
    public List<State> m_DeferredList = new List<State>();
    /// <summary>
    /// Called with null at the end of Update when a pop has left every layer and the deferred list
    /// empty.
    /// </summary>
    public OnPoppedCallback m_OnLastPopped = null;
    /// <summary>
    /// When set, the next normal Update first runs an extra Update(true) pass that only pops
    /// force-stopped states, then clears the flag.
    /// </summary>
    public bool m_NetPopState = false;

    public StateStack(Transform t)
    {
        SetTransform(t);
        // The entity is looked up once here; Clear, ClearLayer and the RPC calls in Push use it
        // without a null check.
        m_AIEntity = t.GetComponent<AIEntity>();
        for (int i = 0; i < 3; ++i)
        {
            m_States[i] = new StackList<State>();
        }
    }

    // works through message from most important state to least important state until
    // one handles the message
    public bool HandleMessage(Message _msg, bool _free = false)
    {
        // On a connected client that is not also the server, only animation events and pre-shoot
        // action starts are processed; every other message reports handled and returns at once,
        // without being freed even when _free is true.
        if (!NetworkServer.active && NetworkClient.active)
        {
            if (_msg.m_Type != EventMessageType.ANIM_EVENT
                && _msg.m_Type != EventMessageType.ACTION_START_PRESHOOT)
            {
                return true;
            }
        }

        m_Running = true;

        // States still waiting in the deferred list get the message before any stacked state, in
        // queue order.
        if (m_DeferredList.Count > 0)
        {
            foreach (State s in m_DeferredList)
            {
                bool handled = s.HandleMessageRecursive(_msg);
                if (handled)
                {
                    m_Running = false;
                    if (_free)
                    {
                        _msg.free();
                    }

                    if (DebugOptions.ms_DebugEnabled)
                    {
                        Log(s + "Deffered Handled message type " + _msg.m_Type + " string " + _msg.m_String + " cause :" + _msg.m_Cause);
                    }
                    return true;
                }
            }
        }
        // Layers are tried in index order; within a layer only the top state and states marked
        // m_AlwaysUpdate are asked, and the first one that handles the message ends the search.
        foreach (StackList<State> ss in m_States)
        {
            if (ss.Count > 0)
            {
                State cs = ss.Peek();
                LinkedListNode<State> sn = ss.First;
                while (sn != null)
                {
                    State s = sn.Value;
                    if (s == cs || s.m_AlwaysUpdate == true)
                    {
                        bool handled = s.HandleMessageRecursive(_msg);
                        if (handled)
                        {
                            m_Running = false;
                            if (_free)
                            {
                                _msg.free();
                            }
                            if (DebugOptions.ms_DebugEnabled)
                            {
                                Log(s + "Handled message type " + _msg.m_Type + " string " + _msg.m_String + " cause :" + _msg.m_Cause);
                            }
                            return true;
                        }
                    }
                    sn = sn.Next;
                }
            }
        }

        m_Running = false;
        // Past the client filter, the message is freed whenever _free is true, whether or not a
        // state handled it.
        if (_free)
        {
            _msg.free();
        }
        return false;
    }

    /// <summary>
    /// Debug-only listing of the deferred states and then every stacked state of every layer, each
    /// dumped with its children.
    /// </summary>
    public void DumpState()
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            VelleZo.Log(" deferred...............");
            foreach (State s in m_DeferredList)
            {
                s.DumpStateRecursive(0);
            }
            VelleZo.Log(" ..........(end)");
            foreach (StackList<State> ss in m_States)
            {
                if (ss.Count > 0)
                {
                    foreach (State s in ss)
                    {
                        s.DumpStateRecursive(0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True only when all three layers and the deferred list are empty.
    /// </summary>
    public bool IsEmpty()
    {
        for (int i = 0; i < 3; ++i)
        {
            if (m_States[i].Count > 0)
            {
                return false;
            }
        }
        if (m_DeferredList.Count > 0)
        {
            return false;
        }
        return true;
    }

    public void SetTransform(Transform _trans)
    {
        m_Owner = _trans;
    }

    public T Find<T>(bool findInChildren = false) where T : State
    {
        // Cast with as, so it gives null when nothing matches; the match is on the exact runtime
        // type, so subclasses of T are not found.
        return Find(typeof(T), findInChildren) as T;
    }


    /// <returns>
    /// the first State up the chain that matches type T
    /// null if none exists
    /// </returns>
    public State Find(Type type, bool findInChildren = false)
    {
        // Deferred states are searched before the stacks. With findInChildren, a matching child is
        // returned ahead of the state itself, even if the state's own type also matches.
        for (int i = 0; i < m_DeferredList.Count; i++)
        {
            State state = m_DeferredList[i];
            if (findInChildren)
            {
                State child = state.FindChild(type, true);
                if (child != null)
                    return child;
            }
            if (state.GetType() == type)
                return state;

        }
        for (int i = 0; i < m_States.Length; i++)
        {
            StackList<State> states = m_States[i];
            if (states.Count > 0)
            {
                LinkedListNode<State> node = states.First;
                // Last.Next is always null, so this walks the whole layer from First to Last.
                while (node != states.Last.Next)
                {
                    State state = node.Value;
                    if (findInChildren)
                    {
                        State child = state.FindChild(type, true);
                        if (child != null)
                            return child;
                    }
                    if (state.GetType() == type)
                        return state;

                    node = node.Next;
                }

            }
        }
        return null;
    }

    /// <returns>
    /// the first StateLayer State in the chain that matches type T
    /// null if none exists
    /// </returns>
    public State FindLayer(StateLayer layer, Type type, bool findInChildren = false)
    {
        // Deferred states of any layer are searched, not just those for the requested layer.
        for (int i = 0; i < m_DeferredList.Count; i++)
        {
            State state = m_DeferredList[i];
            if (findInChildren)
            {
                State child = state.FindChild(type, true);
                if (child != null)
                    return child;
            }
            if (state.GetType() == type)
                return state;

        }
        // After the deferred list, only the requested layer's stack is walked.
        StackList<State> states = m_States[(int)layer];
        if (states.Count > 0)
        {
            LinkedListNode<State> node = states.First;
            while (node != states.Last.Next)
            {
                State state = node.Value;
                if (findInChildren)
                {
                    State child = state.FindChild(type, true);
                    if (child != null)
                        return child;
                }
                if (state.GetType() == type)
                    return state;

                node = node.Next;
            }

        }
        return null;
    }

    /// <summary>
    /// Appends to ret without clearing it. For each state, its matching descendants are added
    /// before the state itself, with deferred states first and then the layers in index order.
    /// </summary>
    public void FindAll(Type type, List<State> ret)
    {
        for (int i = 0; i < m_DeferredList.Count; i++)
        {
            State state = m_DeferredList[i];
            state.FindAll(type, ret);
            if (state.GetType() == type)
                ret.Add(state);
        }
        for (int i = 0; i < m_States.Length; i++)
        {
            StackList<State> states = m_States[i];
            if (states.Count > 0)
            {
                LinkedListNode<State> node = states.First;
                while (node != states.Last.Next)
                {
                    State state = node.Value;
                    state.FindAll(type, ret);
                    if (state.GetType() == type)
                        ret.Add(state);
                    node = node.Next;
                }

            }
        }
    }

    /// <summary>
    /// Walks each layer from Last back to First, calling RecreateRecursive on every state; the
    /// return value is always null.
    /// </summary>
    public State RecreateStates()
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            Log(m_Owner + " Server RecreateStates " + Utils.GetStackTrace(5));
        }
        for (int i = 0; i < m_States.Length; i++)
        {
            StackList<State> states = m_States[i];
            if (states.Count > 0)
            {
                LinkedListNode<State> node = states.Last;
                while (node != null)
                {
                    State state = node.Value;

                    state.RecreateRecursive();

                    node = node.Previous;
                }

            }
        }
        return null;
    }

    /// <summary>
    /// Removes every state in the new state's layer that EvictFor says should make way, calling
    /// OnPop(true) on each, and returns whether any were removed.
    /// </summary>
    public bool PerformEviction(State _newState)
    {
        List<State> states = new List<State>();
        int layer = (int)_newState.m_Layer;

        StackList<State> ss = m_States[layer];
        // Matches are gathered first so the layer is not modified while it is being enumerated.
        foreach (State cs in ss)
        {
            if (cs.EvictFor(_newState))
                states.Add(cs);
        }
        foreach (State cs in states)
        {
            ss.Remove(cs);
            cs.OnPop(true);
        }
        return states.Count > 0;
    }

    public void SetDebugText(string _str)
    {
        if (m_AIEntity)
        {
            DEBUG_text.SetText(DebugPage.State, m_AIEntity.transform, _str, false);
        }
    }

    public void Log(string _str)
    {
        DEBUG_text.SetText(DebugPage.Persistent, m_Owner, _str, false);
    }

    /// <summary>
    /// Returns true if any deferred state was pushed this call or a MOVEMENT-layer state was
    /// updated. With _checkForceStop true, the deferred queue, StateUpdate and replacements are all
    /// skipped, so the pass only pops states whose m_ForceStop is set.
    /// </summary>
    public bool Update(bool _checkForceStop = false)
    {
        if (m_NetPopState && !_checkForceStop) //pre update
        {
            if (DebugOptions.ms_DebugEnabled)
            {
                Log("m_NetPopState is true, so do a pre update pop check ");
            }
            m_NetPopState = false;
            Update(true);
        }
        bool moved = false;

        // Debug page 3 only: writes the entity's identity, weapon, battle and task importance, and
        // any current or next off-mesh link, to the state debug text.
        if (DebugOptions.ms_DebugEnabled && DEBUG_text.ms_CurrentPageIndex == 3)
        {
            AIEntity ai = m_Owner.GetComponent<AIEntity>();
            StateLocomotion s = ai.m_Locomotion as StateLocomotion;
            SetDebugText(" StateStack: for " + m_Owner.name + " id " + m_Owner.GetComponent<UID>().GetNID() + " cwID " + ai.GetCurrentWeaponID() + " cw " + ai.GetWeapon() + " battle " + m_Owner.GetComponent<AIEntity>().m_Battle + " CTImport " + ai.m_CurrentTaskImportance);
            if (s != null)
            {
                NavMeshAgent agent = s.m_NavAgent;
                if (agent != null)
                {
                    if (agent.nextOffMeshLinkData.valid)
                    {
                        float distToNext = (agent.nextOffMeshLinkData.endPos - m_Owner.position).magnitude;
                        float distToStart = (agent.nextOffMeshLinkData.startPos - m_Owner.position).magnitude;
                        SetDebugText("next OFF mesh link:" + Utils.fullname(agent.nextOffMeshLinkData.offMeshLink.transform) + " occ " + agent.nextOffMeshLinkData.offMeshLink.occupied + " dist 1" + distToNext + " dist2 " + distToStart);
                    }
                }
                if (agent != null)
                {
                    if (agent.currentOffMeshLinkData.valid)
                    {
                        SetDebugText("current OFF mesh link:" + Utils.fullname(agent.currentOffMeshLinkData.offMeshLink.transform) + " occ " + agent.currentOffMeshLinkData.offMeshLink.occupied);
                    }
                }
            }
        }



        // A true value here means an earlier message or update pass never reached its reset.
        if (m_Running)
        {
            VelleZo.LogError(m_Owner.name + " some how ended in running state", m_Owner.gameObject);
        }

        bool forceStop = false;

        bool movementstateswereadded = false;

        if (_checkForceStop == false)
        {
            /*** core loop for deferred *************************************************** */
            // deferred has the potential to add more deferred states whilst looping through deferred
            while (m_DeferredList.Count > 0)
            {
                // While the top of the layer at index 0 is a StateBasicInteraction, queued states
                // are left in the deferred list for a later Update.
                if (m_States.Length > 0)
                {
                    if (m_States[0].Count > 0)
                    {
                        State topState = m_States[0].Peek();
                        if (topState != null)
                        {
                            bool tmptm = topState is StateBasicInteraction;
                            if (tmptm)
                            {
                                break;
                            }
                        }
                    }
                }

                if (m_DeferredList.Count > 0)
                {
                    List<State> addedStates = new List<State>();
                    foreach (State s in m_DeferredList)
                    {
                        // Once a StateKnockBack or Die has been pushed in this batch, only Die
                        // states are still pushed; the others are dropped when the list is cleared
                        // below.
                        if (forceStop)
                        {
                            if (s is Die == false)
                            {
                                if (DebugOptions.ms_DebugEnabled)
                                {
                                    Log(m_Owner.name + " No more defrred states SKIP: " + s);
                                }
                                continue;
                            }
                        }

                        moved = true;

                        // Eviction runs for every deferred state in the batch, whatever earlier
                        // states returned.
                        movementstateswereadded = PerformEviction(s) || movementstateswereadded;

                        // The current top is told about the state that is about to cover it, after
                        // eviction and before the push.
                        if (m_States[(int)s.m_Layer].Count > 0)
                        {
                            m_States[(int)s.m_Layer].Peek().OnRecurseReplace(s);
                        }

                        m_States[(int)s.m_Layer].Push(s);
                        addedStates.Add(s);

                        if (DebugOptions.ms_DebugEnabled)
                        {
                            Log(m_Owner.name + " add deffered state " + s);
                        }

                        if (s is StateKnockBack || s is Die)
                        {
                            if (DebugOptions.ms_DebugEnabled)
                            {
                                Log(m_Owner.name + " No more defrred states added after " + s);
                            }
                            // force stop any more deferred states
                            forceStop = true;
                        }
                    }
                    // done
                    m_DeferredList.Clear();



                    // OnPush runs only after the whole batch is on the stacks and the list is
                    // cleared. Any states pushed from OnPush therefore land in a fresh deferred
                    // list, and the while loop pushes them in another round.
                    foreach (State s in addedStates)
                    {
                        if (DebugOptions.ms_DebugEnabled)
                        {
                            Log(m_Owner.name + " New state onpush() " + s);
                        }
                        s.OnPush();
                    }
                }
            }
        }

        /*** end core loop for deferred states *************************************************** */


        bool killup = false;
        // Holds the last state marked for popping in any layer; it decides whether m_OnLastPopped
        // may fire.
        State killuptostate = null;
        LinkedListNode<State> lastnodereached = null;
        bool evicted = false;
        /*** core loop for states *************************************************** */
        foreach (StackList<State> ss in m_States)
        {
            // Each non-empty layer is walked from First; the top state and m_AlwaysUpdate states
            // are processed, and the walk stops after the first state that is not m_AlwaysUpdate.
            if (ss.Count > 0)
            {
                m_Running = true;
                State cs = ss.Peek();
                State poptarget = null;
                lastnodereached = null;
                LinkedListNode<State> sn = ss.First;
                while (sn != null)
                {
                    State s = sn.Value;
                    if (s == cs || s.m_AlwaysUpdate == true)
                    {
                        bool keep = true;
                        // A force stop without a pending replacement marks this state as the pop
                        // target even in the _checkForceStop pass, and the state is not updated
                        // this frame.
                        if (s.m_ForceStop == true && s.m_ReplaceWith == null)
                        {
                            if (DebugOptions.ms_DebugEnabled)
                            {
                                Log(m_Owner.name + "set killUpto m_ForceStop is true" + s.GetName() + " check " + _checkForceStop);
                            }
                            s.OnForceStop();
                            //for hard stops of the weapon type we don't want to update this frame
                            keep = false;
                            killup = true;
                            killuptostate = s;
                            poptarget = s;
                        }
                        else if (_checkForceStop == false && s.m_ReplaceWith == null)
                        {

                            if (s.m_Layer == StateLayer.MOVEMENT)
                                moved = true;
                            keep = s.StateUpdate();
                            if (DebugOptions.ms_DebugEnabled && keep == false)
                            {
                                Log(m_Owner.name + "will set killupto killUpto StateUpdate returned false for " + s.GetName() + " check " + _checkForceStop + " set keep false skip lower states " + s.m_SkipLowerStates);
                            }
                            // A state with m_SkipLowerStates stops the layers after this one in
                            // index order from being processed in this Update, once this layer is
                            // done.
                            if (s.m_SkipLowerStates)
                            {
                                evicted = true;
                            }
                        }
                        // do actual replace now (not when we request the replace)
                        // this means the replace state doesn't get to use its info for replacing

                        if (_checkForceStop == false)
                        {
                            // Replacement happens in place: the old state gets OnPop(false), its
                            // node is given the new state, and the new state gets OnPush. The
                            // replacement therefore keeps the old state's position and takes part
                            // in the rest of this walk.
                            if (s.m_ReplaceWith != null)
                            {
                                if (DebugOptions.ms_DebugEnabled)
                                {
                                    Log(m_Owner.name + "root Replace " + s.GetName() + " with " + s.m_ReplaceWith);
                                }
                                s.OnPop(false);
                                sn.Value = s.m_ReplaceWith;
                                if (DebugOptions.ms_DebugEnabled)
                                {
                                    Log(" OnPush() " + s.m_ReplaceWith);
                                }
                                s.m_ReplaceWith.OnPush();
                                s = s.m_ReplaceWith;
                            }
                            else if (keep == false)
                            {
                                // A state whose StateUpdate returned false becomes the pop target;
                                // a later match in the same layer overwrites it, so the stack is
                                // popped down to the last one found.
                                killup = true;
                                poptarget = s;
                                killuptostate = s;
                                if (DebugOptions.ms_DebugEnabled)
                                {
                                    Log(m_Owner.name + " !keep set killUpto" + s.GetName() + " check " + _checkForceStop);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (DebugOptions.ms_DebugEnabled && DEBUG_text.ms_CurrentPageIndex == 3)
                        {
                            SetDebugText(" skip Update State: " + s.GetName());
                        }
                    }
                    // Nodes after the first state that is not m_AlwaysUpdate are never visited, so
                    // the states beyond it in this layer neither update nor handle force stops
                    // this frame.
                    if (s.m_AlwaysUpdate == false)
                    {
                        if (DebugOptions.ms_DebugEnabled && DEBUG_text.ms_CurrentPageIndex == 3)
                        {
                            SetDebugText("m_AlwaysUpdate==false BREAK@ State: " + s.GetName());
                            lastnodereached = sn.Next;
                        }
                        break;
                    }

                    sn = sn.Next;
                }
                // Only writes debug text for the nodes the walk skipped; lastnodereached is set
                // only while debug page 3 is active.
                if (lastnodereached != null)
                {
                    while (lastnodereached != null)
                    {
                        State s = lastnodereached.Value;

                        if (DebugOptions.ms_DebugEnabled)
                        {
                            SetDebugText(" skip Update State: " + s.GetName());
                        }
                        lastnodereached = lastnodereached.Next;
                    }
                }

                // Pops repeatedly, calling OnPop(true) on each, until the target itself has been
                // popped, so every state between the popping end and the target goes too. For
                // example, if the target is third from the popping end, three states are popped.
                // If the layer empties first, an error is logged and popping stops.
                if (poptarget != null)
                {
                    State result = null;
                    do
                    {

                        if (ss.Count == 0)
                        {
                            Debug.LogError("we " + m_AIEntity + " are about to pop from null stack lastNodeReached " + lastnodereached + " killUpto " + poptarget.GetName() + " top " + cs);
                            Log("we " + m_AIEntity + " are about to pop from null stack lastNodeReached " + lastnodereached + " killUpto " + poptarget.GetName() + " top " + cs);


                            break;
                        }
                        result = ss.Pop();
                        if (DebugOptions.ms_DebugEnabled)
                        {
                            Log(m_Owner.name + " Pop: " + result + " killupto " + poptarget + " ss.Count " + ss.Count);
                        }
                        result.OnPop(true);
                    } while (result != poptarget);
                    // The state left on top is told which state was popped last.
                    if (ss.Count > 0)
                    {
                        if (DebugOptions.ms_DebugEnabled)
                        {
                            Log(m_Owner.name + " OnRecurseResume: " + ss.Peek());
                        }
                        ss.Peek().OnRecurseResume(result);
                    }
                }
                m_Running = false;

                // Set by m_SkipLowerStates above; the layers after this one are not processed.
                if (evicted == true)
                {
                    break;
                }
            }
        }
        /*** end core loop for states *************************************************** */
        if (killup)
        {
            // A StateCoverCombat ending never triggers m_OnLastPopped; otherwise the callback
            // fires only if no layer or deferred state is left.
            if (killuptostate is StateCoverCombat)
            {
                // ignore whilst waiting for the next covermsg
            }
            else
            if (IsEmpty())
            {
                m_OnLastPopped(null);
            }
        }

        return moved;
    }

    /// <summary>
    /// Every non-empty layer's top state must accept the new state; empty layers do not object.
    /// </summary>
    bool CanPushState(State _state)
    {
        foreach (StackList<State> ss in m_States)
        {
            State cs = ss.Count > 0 ? ss.Peek() : null;
            if (cs != null && !cs.CanPushState(_state))
            {
                return false;
            }
        }

        return true;
    }

    public bool Push(State _state, OnPoppedCallback _callback = null)
    {
        if (CanPushState(_state))
        {
            // On the server, a networked state is announced by its m_NID before it is queued, so
            // remote copies are created even though the local push only takes effect at the next
            // Update.
            if (NetworkServer.active && _state.m_Networked)
            {
                // network all states
                // this will call rpc and create the state remote
                m_AIEntity.CallRpcPushNewState(_state.m_NID, false);
            }
            if (DebugOptions.ms_DebugEnabled)
            {
                Log(m_Owner.name + " push state (to deferred) " + _state + " SID:" + _state.m_NID);
            }
            _state.m_OnPopped = _callback;

            _state.m_OnPopped = _callback;
            // The state is only queued here; it reaches its layer, and gets OnPush, during the
            // next Update.
            AddDeferredState(_state);
            return true;
        }
        else
        {
            // A rejected state is only logged; it is neither queued nor sent over the network.
            Log(m_Owner.name + " Rejected push state " + _state);
        }

        return false;
    }
    void AddDeferredState(State _state)
    {
        m_DeferredList.Add(_state);
    }
    /// <summary>
    /// Same checks, network call and queuing as Push, but it logs unconditionally and does not
    /// report whether the state was accepted.
    /// </summary>
    public void DeferredPush(State _state, OnPoppedCallback _callback = null)
    {
        if (CanPushState(_state))
        {
            if (NetworkServer.active && _state.m_Networked)
            {
                m_AIEntity.CallRpcPushNewState(_state.m_NID, false);
            }
            Log(m_Owner.name + " DeferredPush state " + _state);
            _state.m_OnPopped = _callback;
            AddDeferredState(_state);
        }
    }
    /// <summary>
    /// A queued state for the layer wins over the stacked top, and the first one in queue order
    /// wins if there are several.
    /// </summary>
    public State Peek(StateLayer _layer)
    {
        foreach (State s in m_DeferredList)
        {
            if (s.m_Layer == _layer)
            {
                return s;
            }
        }

        if (m_States[(int)_layer].Count > 0)
        {
            return m_States[(int)_layer].Peek();
        }

        return null;
    }

    public void ClearLayer(StateLayer _layer)
    {


        // The DRIVING layer is not cleared while the entity is in a car; the call logs an error
        // and returns.
        if (_layer == StateLayer.DRIVING)
        {
            if (m_AIEntity.m_InCar !=null)
            {
                Debug.LogError(m_AIEntity + " trying to clear layer when in car ");
                return;
            }
        }

        if (m_Debug)
        {
            Debug.Log(m_Owner.name + " Clear Layer");
        }

        Log("Clear layer " + _layer + Utils.GetStackTrace(5));
        StackList<State> ss = m_States[(int)_layer];
        // States are popped and given OnPop(true) one by one. Unlike PopStack, no remaining state
        // gets OnRecurseResume, and queued states for the layer are left alone.
        while (ss.Count > 0)
        {
            State s = ss.Pop();
            s.OnPop(true);
        }
    }

    /// <summary>
    /// Pops the top of the given stack with OnPop(true) and, if any state remains, tells the new
    /// top through OnRecurseResume.
    /// </summary>
    public State PopStack(StackList<State> _ss)
    {
        State s = _ss.Pop();
        s.OnPop(true);
        Log(m_Owner.name + " (PopStack) Pop: " + s);
        if (_ss.Count > 0)
            _ss.Peek().OnRecurseResume(s);

        return s;
    }

    public void Destroy()
    {
        Log(m_Owner.name + " Destroy");
        Clear();
    }

    /// <summary>
    /// Clears MOVEMENT always, DRIVING only when the entity is not in a car, and UPPERBODY unless
    /// its pending or top state is a StateReload. The deferred list is not emptied, and the in-car
    /// and cover checks only log errors.
    /// </summary>
    public void Clear()
    {
        if (m_AIEntity.m_InCar != null)
        {
            Debug.LogError(m_AIEntity + " trying to clear stack when in car ");
        }
        if (DebugOptions.ms_DebugEnabled)
        {
            Log(m_Owner.name + " Clear Stack" + Utils.GetStackTrace(3));
        }
        ClearLayer(StateLayer.MOVEMENT);
        if (m_AIEntity.m_InCar == null)
        {
            ClearLayer(StateLayer.DRIVING);
        }
        // Peek includes queued states, so a reload still waiting in the deferred list also keeps
        // the upper-body layer.
        State upperbodyState = Peek(StateLayer.UPPERBODY);
        if (upperbodyState == null || upperbodyState.GetType() != typeof(StateReload))
        {
            ClearLayer(StateLayer.UPPERBODY);
        }

        if (m_AIEntity.m_CoverNode != null)
        {
            Debug.LogError(m_AIEntity.transform.name + " still in cover after state clear");
        }
    }

    /// <summary>
    /// Sums GetSuspicion over every stacked state in every layer, not only the top states; deferred
    /// states are not counted.
    /// </summary>
    internal float GetSuspicion()
    {
        float suspision = 0f;
        for (int i = 0; i < m_States.Length; ++i)
        {
            LinkedListNode<State> node = m_States[i].First;
            while (node != null)
            {
                suspision += node.Value.GetSuspicion();
                node = node.Next;
            }
        }

        return suspision;
    }
}
