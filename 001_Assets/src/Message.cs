using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An event that AIs hear, see or are told about. Messages are pooled and counted: each queue that
/// keeps one takes a reference (IncRef) and gives it back (DecRef); a message that is only handed
/// straight to a stack is given back with free(). With no reference left it returns to the pool,
/// after its unhandled callbacks ran if no one handled it.
/// </summary>
public class Message
{
    public delegate void UnHandledDelegate(Message _msg);

    /// <summary>
    /// The group mask that reaches every group.
    /// </summary>
    public const int AllGroups = 268435455;

    /// <summary>
    /// How fast news of an event travels, in meters a second, on top of the receiver's reaction time.
    /// </summary>
    private const float ms_Speed = 15f;

    public EventMessageType m_Type;
    public Transform m_Source;
    public Transform m_Cause;
    public Vector3 m_Pos;
    public float m_Radius;
    public float m_Importance;
    public int m_GroupMask;
    /// <summary>
    /// True when a receiver must see the source to react (silent events).
    /// </summary>
    public bool m_PerformLOS;
    public IMessageHandler m_SpecificTarget;
    public int m_ToSquad;
    public string m_String;
    public CoverNode m_Cover;
    public float m_ExtraDelay;
    public int m_Handled;
    public int m_Ref;
    private bool m_InPool;

    private List<UnHandledDelegate> m_Unhandled = new List<UnHandledDelegate>();

    private static Stack<Message> ms_Free = new Stack<Message>();
    private static int ms_InUse;

    private static Message Alloc(EventMessageType _type, Transform _source, Vector3 _pos, float _radius, float _importance, int _groupMask, bool _performLOS)
    {
        Message m = ms_Free.Count > 0 ? ms_Free.Pop() : new Message();
        ms_InUse++;
        m.m_InPool = false;
        m.m_Type = _type;
        m.m_Source = _source;
        m.m_Cause = null;
        m.m_Pos = _pos;
        m.m_Radius = _radius;
        m.m_Importance = _importance;
        m.m_GroupMask = _groupMask;
        m.m_PerformLOS = _performLOS;
        m.m_SpecificTarget = null;
        m.m_ToSquad = 0;
        m.m_String = string.Empty;
        m.m_Cover = null;
        m.m_ExtraDelay = 0f;
        m.m_Handled = 0;
        m.m_Ref = 0;
        m.m_Unhandled.Clear();
        return m;
    }

    /// <summary>
    /// An event at a position, heard or seen by every group in _groupMask within _radius.
    /// </summary>
    public static Message CreateMessage(EventMessageType _type, Transform _source, Vector3 _pos, float _radius, float _importance, int _groupMask, bool _performLOS = false)
    {
        return Alloc(_type, _source, _pos, _radius, _importance, _groupMask, _performLOS);
    }

    /// <summary>
    /// An event at the source's position, caused by _cause (who does not receive it).
    /// </summary>
    public static Message CreateMessageCause(EventMessageType _type, Transform _source, Transform _cause, float _radius = 0f, float _importance = 1f, int _groupMask = AllGroups, bool _performLOS = false)
    {
        Message m = Alloc(_type, _source, _source != null ? _source.position : Vector3.zero, _radius, _importance, _groupMask, _performLOS);
        m.m_Cause = _cause;
        return m;
    }

    /// <summary>
    /// A message for one receiver only.
    /// </summary>
    public static Message CreateMessageTo(EventMessageType _type, Transform _source, Vector3 _pos, IMessageHandler _target, float _radius, float _importance)
    {
        Message m = Alloc(_type, _source, _pos, _radius, _importance, AllGroups, false);
        m.m_SpecificTarget = _target;
        return m;
    }

    /// <summary>
    /// A message for the members of one squad.
    /// </summary>
    public static Message CreateMessageToSquad(EventMessageType _type, Transform _source, Transform _cause, int _squadID, float _radius = 80f, float _importance = 0.9f, bool _performLOS = false)
    {
        Message m = CreateMessageCause(_type, _source, _cause, _radius, _importance, AllGroups, _performLOS);
        m.m_ToSquad = _squadID;
        return m;
    }

    /// <summary>
    /// A message that carries a string (an animation event name, for example).
    /// </summary>
    public static Message CreateMessageString(EventMessageType _type, Transform _source, string _string, Transform _cause, float _radius, float _importance)
    {
        Message m = CreateMessageCause(_type, _source, _cause, _radius, _importance);
        m.m_String = _string;
        return m;
    }

    /// <summary>
    /// Seconds the news of this event takes to travel one meter is 1 / GetSpeed().
    /// </summary>
    public float GetSpeed()
    {
        return ms_Speed;
    }

    public void AddUnhandledCallback(UnHandledDelegate _callback)
    {
        if (!m_Unhandled.Contains(_callback))
        {
            m_Unhandled.Add(_callback);
        }
    }

    public void IncRef()
    {
        m_Ref++;
    }

    public void DecRef()
    {
        m_Ref--;
        if (m_Ref <= 0)
        {
            Release();
        }
    }

    /// <summary>
    /// Gives back a message that no queue holds; one still held goes back on its last DecRef.
    /// </summary>
    public void free()
    {
        if (m_Ref <= 0)
        {
            Release();
        }
    }

    private void Release()
    {
        if (m_InPool)
        {
            Debug.LogError("Message freed twice " + m_Type);
            return;
        }
        // Someone passed on it: offer it to those who asked to take unhandled messages, until one
        // handles it.
        for (int i = 0; i < m_Unhandled.Count && m_Handled == 0; i++)
        {
            m_Unhandled[i](this);
        }
        m_Unhandled.Clear();
        m_Source = null;
        m_Cause = null;
        m_SpecificTarget = null;
        m_Cover = null;
        m_Ref = 0;
        m_InPool = true;
        ms_InUse--;
        ms_Free.Push(this);
    }

    public static string DebugInfo()
    {
        return "Message Pool use: " + ms_InUse + " free: " + ms_Free.Count;
    }
}
