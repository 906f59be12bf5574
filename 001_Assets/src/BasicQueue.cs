/*
 * Lays out a queue along a path of transforms and keeps the AIEntities in it in arrival order.
 * Start sums the path length to work out how many people fit, and caches the point positions.
 * AllocateQueue appends an entity at the tail and returns its node. The holder later passes that
 * node to DeallocateQueue to leave, and every remaining entity is then told its new index.
 */
using UnityEngine;
using System.Collections.Generic;

public class BasicQueue :  MonoBehaviour
{	
	[Tooltip(" First point is where people enter the queue, last point is where they will exit the queue ")]
	public Transform[] m_QueuePath;

	[HideInInspector]
	public Vector3[] m_QueuePos;
	public float m_DistBetweenPeople = 0.6f;
	public float m_RandomOffsetDistance;
	public bool m_TeleportToStart = false;
	public bool m_DisableCollider = false;

	[Tooltip(" if the queue is fenced off then you have to nav to the end position of the queue and go through the queue path even if no one is there ")]
	public bool m_NavToEndOfQueue = true;

	[HideInInspector]
	public LinkedList<AIEntity> m_Queue;
	[HideInInspector]
	public int m_Using = 0;
	[HideInInspector]
	public int m_MaxQueueLength;

	public LinkedListNode<AIEntity> AllocateQueue(AIEntity _aie)
	{
		if(m_Queue == null)
		{
			m_Queue = new LinkedList<AIEntity>();
		}

		// The returned node lets the caller remove itself later without searching the list.
		return m_Queue.AddLast(_aie);
	}

	public void DeallocateQueue(LinkedListNode<AIEntity> _node)
	{
		m_Queue.Remove(_node);
		{
			int i = 0;
			// Index 0 is the head, so each entity behind the one that left learns that its place
			// moved up by one.
			foreach(AIEntity t in m_Queue)
			{
				t.m_Stack.HandleMessage(Message.CreateMessageCause(EventMessageType.ACTION_POSITION_IN_QUEUE_CHANGED, t.transform, null, 0f, i, (1 << 28) - 1, false), true);
				++i;
			}
		}
	}

	void Start () 
	{
		float dist = 0;
		if(m_QueuePath.Length > 0)
		{
			Vector3 lastPos = m_QueuePath[0].position;
			foreach(Transform t in m_QueuePath)
			{
				dist += ( t.position - lastPos ).magnitude;
				lastPos = t.position;
			}

			// E.g. points 3 and 2 units apart give 5 / 0.6 = 8.33, which is truncated to 8 people.
			dist /= m_DistBetweenPeople;

			m_MaxQueueLength = (int)dist;
		}

		if(m_QueuePath == null || m_QueuePath.Length < 2)
		{
			Debug.LogError ( name +" BasicQueue needs at least 2 transforms in its queue path " , gameObject );
		}

		m_QueuePos = new Vector3[m_QueuePath.Length];

		{int i=0;
		foreach(Transform t in m_QueuePath)
			m_QueuePos[i++] = t.position;}
	}


	public void OnDrawGizmos () 
	{
		if(!this.enabled)
			return;

		if(m_QueuePath == null || m_QueuePath.Length < 2)
		{
			return;
		}

		for(int i=1; i<m_QueuePath.Length; ++i)
		{
			if(m_QueuePath[i-1] != null && m_QueuePath[i] != null)
			{
				VelleZo.DrawGizmoLine(m_QueuePath[i-1].transform.position, m_QueuePath[i].transform.position, Color.yellow, DebugLineType.StateInteract);
			}
		}
	}
}
