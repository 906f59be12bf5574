/*
 * Moves the object back and forth between its starting position and that position plus
 * m_DestOffset at m_Speed units per second. It pauses three seconds at each end before turning
 * round.
 */
using UnityEngine;

public class Elevator : MonoBehaviour 
{
    private Vector3 m_StartPoint;
    public Vector3 m_DestOffset;
    public float m_Speed = 2f;
    private bool m_Return;
    private float m_WaitTimer =0f;

	// Use this for initialization
    void Awake()
    {
        m_StartPoint = transform.position;
    }

	void Start () {
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (m_WaitTimer > 0)
        {
            m_WaitTimer -= Time.deltaTime;
            return;
        }

        Vector3 dir = m_DestOffset;
        Vector3 pos = m_DestOffset + m_StartPoint;
        dir.Normalize();

        if (m_Return)
        {
            dir = -dir;
            pos = m_StartPoint;
        }

        dir *= (m_Speed * Time.deltaTime);
        transform.position += dir;


        var testDist= (transform.position - pos).magnitude;

        // Arrival counts once the remaining distance is under one frame's step. For example, speed
        // 2 at 60 fps is about 0.033 units, so the object turns near the target without snapping
        // onto it.
        if (testDist < m_Speed * Time.deltaTime)
        {
            m_Return = !m_Return;
            m_WaitTimer = 3f;
        }
         

	}

    void OnDrawGizmos()
    {       
        VelleZo.DrawGizmoLine(transform.position, m_DestOffset + transform.position, Color.red,global::DebugLineType.StateInteract);   
    }
}
