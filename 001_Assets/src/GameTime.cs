/*
 * Keeps one shared game clock that advances one game minute per real second and reports the time
 * as an HHMM integer. The first static access creates a hidden host object if none exists yet.
 */
using UnityEngine;
using Random = UnityEngine.Random;

// MonoBehaviour is required in order to receive Update messages.
public class GameTime : MonoBehaviour
{
	static GameTime _ptr;
	float m_MinuteCounter = 0;	// 0 to 59.99999 
	int m_HourCounter = 0;	// 0 - 24

	static GameTime Get()
	{
		if (_ptr == null)
		{
			GameObject go = new GameObject("__GameTime");
			_ptr = go.AddComponent<GameTime>();
		}
		return _ptr;
	}

	static int time
	{
		get
		{
			Get();
			// Encodes the time as hours*100 plus whole minutes, e.g. hour 13 with 45.7 minutes
			// gives 1345.
			return _ptr.m_HourCounter * 100 + Mathf.FloorToInt(_ptr.m_MinuteCounter);
		}
	}

	public static void SetTime(int t)
	{
		Get();
		// SetTime(1345) yields hour 13 and minute 45.
		_ptr.m_HourCounter = Mathf.FloorToInt((float)t * 0.01f);
		_ptr.m_MinuteCounter = (float)(t % 100);
	}

	void Awake()
	{
		if ( _ptr == null)
		{
			_ptr = this;
		}
	}

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		m_MinuteCounter += Time.deltaTime;

		if ( m_MinuteCounter > 60)
		{
			m_MinuteCounter -=60;
			m_HourCounter++;
			// The hour can read 24 before it wraps to 0.
			if (m_HourCounter > 24)
			{
				m_HourCounter = 0;
			}

		}

		if (DebugOptions.ms_DebugEnabled)
		{
			DEBUG_text.SetText(this.transform, "Time: " + time, false);
		}
	}
}
