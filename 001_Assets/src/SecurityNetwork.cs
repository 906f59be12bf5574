using UnityEngine;

/// <summary>
/// Security through the city's network of nodes: a node is secure until it, or a security node
/// above it, is hacked. Doors and turrets below read IsSecure when the state changes.
/// </summary>
[RequireComponent(typeof(NetworkedNode))]
public class SecurityNetwork : MonoBehaviour, NetworkedNode.INetworkedNode
{
	private const int MaxDepth = 20;

	private NetworkedNode m_NetworkedNode;
	private bool m_Hacked;

	private void Awake()
	{
		m_NetworkedNode = GetComponent<NetworkedNode>();
	}

	public bool IsSecure()
	{
		return IsSecure(0);
	}

	private bool IsSecure(int depth)
	{
		if (m_Hacked)
		{
			return false;
		}

		if (depth < MaxDepth && m_NetworkedNode != null)
		{
			foreach (NetworkedNode parent in m_NetworkedNode.m_Parents)
			{
				SecurityNetwork security = parent != null ? parent.GetComponent<SecurityNetwork>() : null;
				if (security != null && !security.IsSecure(depth + 1))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Sent by Hackable when this node is hacked or restored; the node's other components (a door, a
	/// turret) re-read IsSecure with the nodes below.
	/// </summary>
	public void MSG_Hacked(bool hacked)
	{
		if (m_Hacked != hacked)
		{
			m_Hacked = hacked;
			m_NetworkedNode.UpdateState(true);
		}
	}

	public void UpdateState(bool _sound)
	{
		if (IsSecure())
		{
			m_NetworkedNode.ActivateConnection();
		}
		else
		{
			m_NetworkedNode.DeactivateConnection();
		}
		m_NetworkedNode.PropagateUpdateState(_sound);
	}

	/// <summary>
	/// Sent while this node's hack counts down: the time it has left goes down to the nodes it
	/// unlocks, whose trackers show it.
	/// </summary>
	public void UpdateTimer()
	{
		Hackable hackable = GetComponent<Hackable>();
		if (hackable != null)
		{
			m_NetworkedNode.PropagateTimer(hackable.GetActivityProgress(), TimerIcons.HackDepleting);
		}
	}

	/// <summary>
	/// Called after the node has been linked under new parents.
	/// </summary>
	public void UpdateParentNetworkNode()
	{
		UpdateState(false);
	}
}
