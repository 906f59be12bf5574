/*
 * Pooled entry that holds a message, its receiver and a delay, drawn from and returned to one
 * static pool shared by every instance. CreatePool must run before Create, DebugInfo or Dump;
 * Create allocates and fills an entry, and Free hands it back for reuse.
 */
using System;
using Random = UnityEngine.Random;
using UnityEngine;

public class DelayedMessage 
{
    public float m_Delay;

    public Message m_Message;

    public IMessageHandler m_Receiver;

    public void Init ( Message _msg, float _delay, IMessageHandler _receiver )
    {
        // Loading in progress only logs an error; the entry is still filled.
        if ( Manager.GetInputControl ().m_ProcessLoading > 0 )
        {
            Debug.LogError ( " create a delayed message while Loading" );
        }
        _msg.IncRef ();
        m_Message = _msg;
        m_Delay = _delay;
        m_Receiver = _receiver;
    }


    static Pool<DelayedMessage> m_Pool;


    static public void CreatePool ( int _count )
    {
        m_Pool = new Pool<DelayedMessage> ( _count );
    }


    static public string DebugInfo ()
    {
        int count = m_Pool.m_PoolFree.Count;
        return "DelayedMessage Pool use: " + m_Pool.m_InUse + " free: " + count;
    }


    static public void Dump ()
    {
        foreach ( var d in m_Pool.m_Used )
        {
            VelleZo.ScreenLog ( "ai", " m_Receiver " + d.m_Receiver + " delay " + d.m_Delay );
        }
    }


    static public DelayedMessage Create ( Message _msg, float _delay, IMessageHandler _receiver )
    {
        var result = m_Pool.Alloc ();
        result.Init ( _msg, _delay, _receiver );
        return result;
    }


    public void Free ()
    {
        m_Pool.Free ( this );
    }
}
