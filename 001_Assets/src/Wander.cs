/*
 * Keeps an agent roaming between random civilian waypoints, each time aiming at a random point
 * within a waypoint's radius. A new destination is chosen on push, on resume, after arriving
 * within 0.5 units, or when navigation fails.
 */
using System;
using UnityEngine;

public class Wander : State {
	public Wander(Transform _owner, INavAgent _agent) : base(_owner, false)
	{
		m_Layer = StateLayer.MOVEMENT;
		m_Agent = _agent;
		m_Agent.Stop();
		// Stopping and warping the agent to the owner makes it start from where the entity stands.
		m_Agent.Warp(_owner.position);
	}

	public override void OnReplaced (State _state) {
		m_Agent.Stop();
	}

	public override void OnPush ()  {
		SendToRandomWaypoint();
	}

	protected override void DoPop() {
		m_Agent.Stop();
	}

	public override bool OnResume (State _state) {
		SendToRandomWaypoint();
		m_Agent.Resume();
		return true;
	}

	public void SendToRandomWaypoint() {
		if(CivilianAI.ms_Waypoints.Count > 0) {
			int index = UnityEngine.Random.Range(0,CivilianAI.ms_Waypoints.Count);
			var graphNode = CivilianAI.ms_Waypoints[index].GetComponent<GraphNode>();
			// Random x and z in -1 to 1 give a direction, which is normalized and scaled by a
			// random length up to the node radius; an empty waypoint list sets no destination.
			Vector3 random = new Vector3(UnityEngine.Random.Range(-1.0f,1.0f),0.0f,UnityEngine.Random.Range(-1.0f,1.0f));
			random.Normalize();
			random *= UnityEngine.Random.Range(0.0f,graphNode.m_Radius);
			m_Agent.SetDestination(graphNode.transform.position + random, false, false, null);
			VelleZo.DrawLine(m_Owner.transform.position,graphNode.transform.position,Color.magenta,DebugLineType.StatePatrol);
		}
	}

	public override bool Update () 
	{
		float Remainingdistance = m_Agent.RemainingDistance();
		SetDebugText("Stack::Wander dist " + Remainingdistance + "  range 0.5f");
		if (m_Agent.GetNavStatus() == NavStatus.SUCCESS && Remainingdistance < 0.5f || m_Agent.GetNavStatus() == NavStatus.FAIL)
		{
			SendToRandomWaypoint();	
		}
		return true;
	}

	private INavAgent m_Agent;
}
