using UnityEngine;
using System.Collections.Generic;

/***
LogicCallback that will be called once a frame.
RegularCallback will be called after a certain delay

the LogicCallbacks are called once per frame.
The logic callbacks need to be added and removed explicitly. 
To add a callback:
	CallbackManager.AddLogicCallback( ICallback)
To remove a callback:
	CallbackManager.RemoveLogicCallback( ICallback)

To check if a callback is registered:
	bool CallbackManager.HasLogicCallback( ICallback)

the RegularCallbacks are called after the delay specified
They are 'one off' type callbacks. 
to add a callback:
	CallbackManager.AddDelayCallback( ICallback, float delay, bool useScaledTime)

***/

public class CallbackManager : MonoBehaviour
{
    public delegate void DelayedCallbackDelegate();

	/// <summary>
	/// A struct, so List.Remove matches entries by value. Two entries with the same fields count as
	/// equal.
	/// </summary>
	struct CallbackData{
		public ICallback m_CallbackObject;
        public DelayedCallbackDelegate m_CallbackDelegate;
		public float m_Time;
		public bool m_useScaledTime;
	}

	/// <summary>
	/// Set in Awake. Most static methods use it without a null check, so calling them before Awake
	/// throws.
	/// </summary>
	static CallbackManager _ptr = null;

	List<CallbackData> m_Callbacks = new List<CallbackData>();
	List<ICallback> m_LogicCallbacks = new List<ICallback>();
	List<ICallback> m_ToRemove = new List<ICallback>();
    List<CallbackData> regularCallbacksToRemove = new List<CallbackData>();

	void Awake( )
	{
		_ptr = this;
	}

	void Update( )
	{
        regularCallbacksToRemove.Clear();

		// process all of our regular callback's (after time delay callbacks)
		for( int i=0; i<m_Callbacks.Count; i++)
		{
			var cd = m_Callbacks[i];

            // Each entry is checked against the clock it was queued with, scaled or unscaled.
            if ((cd.m_useScaledTime && Time.time > cd.m_Time) || (!cd.m_useScaledTime && Time.unscaledTime > cd.m_Time))
			{
                if (cd.m_CallbackObject != null)
				    cd.m_CallbackObject.Callback( );
                else if (cd.m_CallbackDelegate != null)
                    cd.m_CallbackDelegate();
                else
                {
                    Debug.LogError("Trying to perform callback but callback object/delegate is not valid ");
                }

                // Expired entries are gathered during the loop and removed afterwards, which keeps
                // the indices stable while iterating.
                regularCallbacksToRemove.Add(cd);
			}	
		}

        while (regularCallbacksToRemove.Count > 0)
        {
            // Remove drops the first equal entry. Identical entries are each listed once per
            // firing, so the counts still match.
            m_Callbacks.Remove(regularCallbacksToRemove[0]);
            regularCallbacksToRemove.RemoveAt(0);
        }


		// clear out the callbacks that were removed
		foreach( ICallback cb in m_ToRemove)
		{
			int i = m_LogicCallbacks.IndexOf( cb);
			if( i >= 0) m_LogicCallbacks.RemoveAt( i);
		}
		m_ToRemove.Clear( );

		// process callbacks without a time delay
		for( int i=0; i<m_LogicCallbacks.Count; i++)
		{
			// Null or destroyed entries are removed here. Stepping i back keeps the loop from
			// skipping the next entry.
			if( m_LogicCallbacks[i] == null || m_LogicCallbacks[i].IsDestroyed())
			{
				// callback may have been destroyed. 
				m_LogicCallbacks.RemoveAt( i);
				i--;
				continue;
			}

			m_LogicCallbacks[i].Logic( );
		}

		// clear out the callbacks that were removed
		foreach( ICallback cb in m_ToRemove)
		{
			int i = m_LogicCallbacks.IndexOf( cb);
			if( i >= 0) m_LogicCallbacks.RemoveAt( i);
		}
		m_ToRemove.Clear( );
	}

    public static void AddDelayCallback(DelayedCallbackDelegate callbackDelegate, float delay, bool useScaledTime = true)
    {
        CallbackData cd = new CallbackData();
        cd.m_CallbackDelegate = callbackDelegate;
        // Stores an absolute due time, for example Time.time 10 plus a delay of 2.5 gives 12.5.
        // The entry fires on the first frame where the clock is strictly past that value.
        cd.m_Time = useScaledTime ? Time.time + delay : Time.unscaledTime + delay;
        cd.m_useScaledTime = useScaledTime;
        _ptr.AddInOrder(cd);
    }

    /// <summary>
    /// Keeps m_Callbacks sorted by due time. An entry with an equal time goes after the existing
    /// ones, so ties fire in the order they were added.
    /// </summary>
    private void AddInOrder(CallbackData cd)
    {
        for (int i = 0; i < m_Callbacks.Count; ++i)
        {
            if (cd.m_Time < m_Callbacks[i].m_Time)
            {
                m_Callbacks.Insert(i, cd);
                return;
            }
        }

        m_Callbacks.Add(cd);
    }

	// add a 'one off' type callback that will happen after a delay
	public static void AddDelayCallback( ICallback callbackObject, float delay, bool useScaledTime = true)
	{
		CallbackData cd = new CallbackData( );
		cd.m_CallbackObject = callbackObject;
		cd.m_Time = useScaledTime ? Time.time + delay : Time.unscaledTime + delay;
		cd.m_useScaledTime = useScaledTime;
	    _ptr.AddInOrder(cd);
	    
	}

	// add a callback that will be called once a frame
	public static void AddLogicCallback( ICallback callbackObject)
	{

		if( !_ptr.m_LogicCallbacks.Contains( callbackObject))
			_ptr.m_LogicCallbacks.Add( callbackObject);
		// Adding a callback again cancels a removal that is still pending, so removing and then
		// adding within the same frame leaves it registered.
		if( _ptr.m_ToRemove.Contains( callbackObject))
			_ptr.m_ToRemove.Remove( callbackObject);
	}

	/// <summary>
	/// Only queues the removal; the callback keeps running until the next Update applies it. Does
	/// nothing when no manager exists.
	/// </summary>
	public static void RemoveLogicCallback( ICallback callbackObject)
	{
		if( _ptr == null)
			return;

		_ptr.m_ToRemove.Add( callbackObject);
	}

	public static bool HasLogicCallback( ICallback callbackObject)
	{
		return _ptr.m_LogicCallbacks.Contains( callbackObject);
	}

	/// <summary>
	/// Seconds until the delayed delegate fires, or -1 when it is not queued.
	/// </summary>
	public static float CallbackTimeRemaining(DelayedCallbackDelegate callbackDelegate)
	{
		foreach (CallbackData cd in _ptr.m_Callbacks)
		{
			if (cd.m_CallbackDelegate == callbackDelegate)
			{
				return cd.m_Time - (cd.m_useScaledTime ? Time.time : Time.unscaledTime);
			}
		}
		return -1f;
	}

	/// <summary>
	/// Takes every queued call of the delegate off the queue.
	/// </summary>
	public static void RemoveDelayedCallback(DelayedCallbackDelegate callbackDelegate)
	{
		if (_ptr != null)
		{
			_ptr.m_Callbacks.RemoveAll(cd => cd.m_CallbackDelegate == callbackDelegate);
		}
	}

	public static string GetStats( )
	{
		string info = string.Empty;
		if( _ptr != null)
			info += "\n callbacks: " + _ptr.m_Callbacks.Count + " lc: " + _ptr.m_LogicCallbacks.Count + " rm: " + _ptr.m_ToRemove.Count;
		return info;
	}
}
