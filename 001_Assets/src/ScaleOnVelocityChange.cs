using UnityEngine;

public class ScaleOnVelocityChange : MonoBehaviour {

    private Vector3 m_StartScale;
    private Vector3 m_PrevPos;//to determine approximate velocity and scalar for rolling objects.

    private float m_FullScale = 1.5f;
    private float m_MaxSpeed = 7f;

    private float m_TestInterval = 0.5f;
    private float m_TimeLastTested = 0f;

	// Use this for initialization
	void Start () 
    {
        m_PrevPos = transform.position;
        m_StartScale = transform.localScale;
        // A random start offset spreads the checks of many objects across the interval, so they do
        // not all run on the same frame.
        m_TimeLastTested = Random.value * m_TestInterval;//we are having lots of these balls, so might as well offset their movements over a range
	}
	
	// Update is called once per frame

    private void Update()
    {
        if (Time.time > m_TimeLastTested + m_TestInterval)
        {
            float timeDiff = Time.time-m_TimeLastTested;
            m_TimeLastTested = Time.time;

            // Average speed since the last check. It reaches full growth at m_MaxSpeed (7) or
            // faster: 3.5 units per second gives scale × 1.25.
            float scalar = Mathf.Abs( (m_PrevPos - transform.position).magnitude ) / timeDiff;
            transform.localScale = m_StartScale * Mathf.Lerp(1f, m_FullScale, (Mathf.Clamp01( scalar / m_MaxSpeed )));
            
            m_PrevPos = transform.position;
        }
    }
}
