using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// AIEntity: event callbacks, arresters, navigation stopping callbacks and animator values.
/// </summary>
public partial class AIEntity
{
    /// <summary>
    /// Calls _callback whenever this entity raises _event.
    /// </summary>
    public void RegisterEventCallback(AIEventNotification _event, AIEntityEvent _callback)
    {
        if (m_Events[(int)_event] == null)
        {
            m_Events[(int)_event] = new List<AIEntityEvent>();
        }
        m_Events[(int)_event].Add(_callback);
    }

    /// <summary>
    /// Registers _callback unless it already is.
    /// </summary>
    public void CheckRegisterEventCallback(AIEventNotification _event, AIEntityEvent _callback)
    {
        if (!IsEventCallbackRegistered(_event, _callback))
        {
            RegisterEventCallback(_event, _callback);
        }
    }

    public bool IsEventCallbackRegistered(AIEventNotification _event, AIEntityEvent _callback)
    {
        List<AIEntityEvent> list = m_Events[(int)_event];
        return list != null && list.Contains(_callback) && !m_PendingEventRemovals.Contains(new KeyValuePair<AIEventNotification, AIEntityEvent>(_event, _callback));
    }

    /// <summary>
    /// While the callbacks run, a removal waits until they are done, so the list is not changed
    /// under them.
    /// </summary>
    public void UnRegisterEventCallback(AIEventNotification _event, AIEntityEvent _callback)
    {
        if (m_InvokingEvents)
        {
            m_PendingEventRemovals.Add(new KeyValuePair<AIEventNotification, AIEntityEvent>(_event, _callback));
            return;
        }
        List<AIEntityEvent> list = m_Events[(int)_event];
        if (list != null)
        {
            list.Remove(_callback);
        }
    }

    /// <summary>
    /// Tells everyone registered for _event; callbacks added meanwhile are called next time.
    /// </summary>
    public void CallBackAIEvents(AIEventNotification _event)
    {
        List<AIEntityEvent> list = m_Events[(int)_event];
        if (list == null || list.Count == 0)
        {
            return;
        }
        bool wasInvoking = m_InvokingEvents;
        m_InvokingEvents = true;
        AIEntityEvent[] callbacks = list.ToArray();
        foreach (AIEntityEvent callback in callbacks)
        {
            if (!m_PendingEventRemovals.Contains(new KeyValuePair<AIEventNotification, AIEntityEvent>(_event, callback)))
            {
                callback(this, _event);
            }
        }
        m_InvokingEvents = wasInvoking;
        if (!m_InvokingEvents)
        {
            foreach (KeyValuePair<AIEventNotification, AIEntityEvent> removal in m_PendingEventRemovals)
            {
                if (m_Events[(int)removal.Key] != null)
                {
                    m_Events[(int)removal.Key].Remove(removal.Value);
                }
            }
            m_PendingEventRemovals.Clear();
        }
    }

    /// <summary>
    /// _cop has started arresting this entity.
    /// </summary>
    public void AddArrester(AIEntity _cop)
    {
        m_Arrester = _cop;
    }

    public void RemoveArrester(AIEntity _cop)
    {
        if (m_Arrester == _cop)
        {
            m_Arrester = null;
        }
    }

    public bool IsBeingArrested()
    {
        return m_Arrester != null;
    }

    public void AddStoppingDelegate(NavStoppingDelegate _nsd)
    {
        m_Locomotion.AddStoppingDelegate(_nsd);
    }

    public void RemoveStoppingDelegate(NavStoppingDelegate _nsd)
    {
        m_Locomotion.RemoveStoppingDelegate(_nsd);
    }

    /// <summary>
    /// A random point on the ground plane within _radius of _centre.
    /// </summary>
    public static Vector3 GetRandomPos(Vector3 _centre, float _radius)
    {
        Vector2 offset = Random.insideUnitCircle * _radius;
        return _centre + new Vector3(offset.x, 0f, offset.y);
    }

    public virtual void SetAnimValueFloat(HashString nameHash, float _value, bool _sendNetwork = false)
    {
        if (m_Animator != null)
        {
            m_Animator.SetFloat(nameHash, _value);
        }
        if (_sendNetwork && NetworkServer.active)
        {
            CallRpcSetAnimFloat(nameHash, _value);
        }
    }

    public virtual void SetAnimValueInt(HashString nameHash, int _value, bool _networking = false)
    {
        if (m_Animator != null)
        {
            m_Animator.SetInteger(nameHash, _value);
        }
        if (_networking && NetworkServer.active)
        {
            CallRpcSetAnimInt(nameHash, _value);
        }
    }

    public virtual void SetAnimValue(HashString nameHash, bool _value, bool _sendNetwork = false)
    {
        if (m_Animator != null)
        {
            m_Animator.SetBool(nameHash, _value);
        }
        if (_sendNetwork && NetworkServer.active)
        {
            CallRpcSetAnimBool(nameHash, _value);
        }
    }

    public virtual void SetAnimTrigger(HashString nameHash, bool _sendNet = false)
    {
        if (m_Animator != null)
        {
            m_Animator.SetTrigger(nameHash);
        }
        if (_sendNet && NetworkServer.active)
        {
            CallRpcSetAnimTrigger(nameHash);
        }
    }

    /// <summary>
    /// Blends the animator float nameHash from its value now to _value over _time seconds, after
    /// _delay; a new blend of the same value replaces the old one.
    /// </summary>
    public float AddAnimBlend(HashString nameHash, float _value, float _time, float _delay = 0f)
    {
        RemoveAnimBlend(nameHash);
        float from = m_Animator != null ? m_Animator.GetFloat(nameHash) : 0f;
        BlendAnimValue blend = new BlendAnimValue(nameHash, from, _value, _time, _delay);
        m_AnimBlendValues[nameHash] = blend;
        m_AnimBlendValuesList.Add(blend);
        return from;
    }

    public void RemoveAnimBlend(HashString nameHash)
    {
        BlendAnimValue blend;
        if (m_AnimBlendValues.TryGetValue(nameHash, out blend))
        {
            m_AnimBlendValues.Remove(nameHash);
            m_AnimBlendValuesList.Remove(blend);
        }
    }

    /// <summary>
    /// Moves every running blend on by _dt and drops the finished ones; run once a frame.
    /// </summary>
    private void UpdateAnimBlends(float _dt)
    {
        toDelete.Clear();
        foreach (BlendAnimValue blend in m_AnimBlendValuesList)
        {
            float value;
            bool done = blend.Update(_dt, out value);
            SetAnimValueFloat(blend.m_Name, value);
            if (done)
            {
                toDelete.Add(blend);
            }
        }
        foreach (BlendAnimValue blend in toDelete)
        {
            RemoveAnimBlend(blend.m_Name);
        }
        toDelete.Clear();
    }

    /// <summary>
    /// Seconds an AI takes to react to a message, before the time the news takes to reach it.
    /// </summary>
    private const float ms_NSReactionTime = 0.5f;

    public GroupID m_Group
    {
        get
        {
            return m_UID.m_Group;
        }
        set
        {
            m_UID.m_Group = value;
        }
    }

    /// <summary>
    /// Offers the message to the states, from the most important down; an event of the world (the first block of
    /// EventMessageType) that no state takes, the server's AI answers itself as CalcSuspiciousEventResponse decides. An
    /// empty weapon that no state sees to (none handled it or counted it handled, as a parent reloading for its shot
    /// does) is reloaded.
    /// </summary>
    public virtual bool HandleMessage(Message _msg)
    {
        if (m_Stack == null)
        {
            return false;
        }
        bool handled = m_Stack.HandleMessage(_msg);
        if (!handled && _msg.m_Type == EventMessageType.WEAPON_EMPTY && _msg.m_Handled == 0)
        {
            Reload();
        }
        if (handled || !NetworkServer.active || _msg.m_Type > EventMessageType.FOUND_TARGET)
        {
            return handled;
        }
        float importance;
        EventResponse response = CalcSuspiciousEventResponse(_msg, out importance, true);
        Transform about = _msg.m_Cause != null ? _msg.m_Cause : _msg.m_Source;
        AIEntity cause = about == null ? null : about.GetComponent<AIEntity>();
        switch (response)
        {
            case EventResponse.Flee:
                Flee(_msg.m_Pos, 0f, importance, 30f);
                return true;
            case EventResponse.Investigate:
                // A suspect is looked into, else the place (danger of its own side's, a noise); the states that look
                // into things (patrol, follow, guard, search) take the request, else the entity starts on its own.
                if (cause != null && m_UID.IsAlly(cause.m_UID))
                {
                    cause = null;
                }
                Message investigate = Message.CreateMessageCause(cause != null ? EventMessageType.ACTION_NEED_TO_INVESTIGATE : EventMessageType.ACTION_NEED_TO_INVESTIGATE_NOISE, about, about, 0f, importance);
                investigate.m_Pos = cause != null ? about.position : _msg.m_Pos;
                if (!m_Stack.HandleMessage(investigate, true))
                {
                    PushState(cause != null ? new StateInvestigateSuspect(transform, cause, false) : new StateInvestigateSuspect(transform, _msg.m_Pos, false, true));
                }
                return true;
            case EventResponse.Arrest:
                GoArrest(about);
                return true;
            case EventResponse.Fight:
                return AIAttack(cause);
        }
        return false;
    }

    /// <summary>
    /// Busy with something more important, the AI still notes the cause of the event if it can
    /// see it (HasLOS records where enemies were last seen).
    /// </summary>
    public bool WitnessMessage(Message _msg)
    {
        return _msg.m_Cause != null && HasLOS(_msg.m_Cause, AIWorld.ms_StandardEnemyVisionRange, AIWorld.m_StandardEnemyFOVRad);
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public Transform GetTransform()
    {
        return transform;
    }

    public float GetNSReactionTime()
    {
        return ms_NSReactionTime;
    }

    /// <summary>
    /// A new task may interrupt the current one only when it matters more.
    /// </summary>
    public bool CanReplaceTask(float newTask, bool _checkRecent)
    {
        return newTask > m_CurrentTaskImportance;
    }

    public bool ValidGroupMask(int _mask)
    {
        return (_mask & (1 << (int)m_Group)) != 0;
    }

    public bool WasRemoved()
    {
        return m_DidCleanup;
    }

    public virtual bool IsDeaf()
    {
        return m_UID.m_IsSilendAndDeaf;
    }

    public void Log(string _str, int _lvl = 0)
    {
        if (DebugOptions.ms_DebugEnabled)
        {
            DEBUG_text.SetText(DebugPage.Persistent, transform, _str, false, _lvl);
        }
    }

    public void Log(string _str, DebugLogLevel _lvl)
    {
        Log(_str, (int)_lvl);
    }

    public void RegisterARemoveReceiver(IRemoveListener _me)
    {
        if (!m_Notify.Contains(_me))
        {
            m_Notify.Add(_me);
        }
    }

    public void UnregisterARemoveReceiver(IRemoveListener _me)
    {
        m_Notify.Remove(_me);
    }

    /// <summary>
    /// Tells every listener that this entity is going; a listener may unregister while told.
    /// </summary>
    public void NotifyRemove()
    {
        foreach (IRemoveListener listener in m_Notify.ToArray())
        {
            listener.OnRemove(this);
        }
        m_Notify.Clear();
    }
}
