using UnityEngine;

/// <summary>
/// Power through the city's network of nodes. A generator powers its node while it is alive and
/// not stunned; any other node is powered while a parent power node is. The powered state reaches
/// the node's components as the SetPowered message (bit 0 powered, bit 1 with sound).
/// </summary>
[RequireComponent(typeof(NetworkedNode))]
public class PowerNetwork : MonoBehaviour, NetworkedNode.INetworkedNode
{
	public bool m_GeneratesPower;

	private NetworkedNode m_NetworkedNode;
	private Stunable m_Stunable;
	private Health m_Health;

	private void Awake()
	{
		m_NetworkedNode = GetComponent<NetworkedNode>();
		m_Stunable = GetComponent<Stunable>();
		m_Health = GetComponent<Health>();
		if (m_Stunable != null)
		{
			m_Stunable.OnStunnedChange += OnStunnedChange;
		}
	}

	private void Start()
	{
		UpdateState(false);
	}

	private void OnStunnedChange(Stunable s)
	{
		UpdateState(true);
	}

	public bool IsPowered()
	{
		if (m_GeneratesPower)
		{
			return (m_Health == null || m_Health.is_alive) && !IsStunned;
		}
		return AnyParent(p => p.IsPowered());
	}

	/// <summary>
	/// True when the generator feeding this node is stunned, so the node is only briefly off.
	/// </summary>
	public bool IsStunned
	{
		get
		{
			if (m_GeneratesPower)
			{
				return m_Stunable != null && m_Stunable.IsStunned;
			}
			return AnyParent(p => p.IsStunned);
		}
	}

	private bool AnyParent(System.Predicate<PowerNetwork> _test)
	{
		foreach (NetworkedNode parent in m_NetworkedNode.m_Parents)
		{
			PowerNetwork power = parent.GetComponent<PowerNetwork>();
			if (power != null && _test(power))
			{
				return true;
			}
		}
		return false;
	}

	public int GetPoweredState()
	{
		return IsPowered() ? 1 : 0;
	}

	public void UpdateState()
	{
		UpdateState(true);
	}

	public void UpdateState(bool _sound)
	{
		bool powered = IsPowered();
		SendMessage("SetPowered", (powered ? 1 : 0) | (_sound ? 2 : 0), SendMessageOptions.DontRequireReceiver);
		if (powered)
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
	/// Power has no countdown of its own to pass down: a stunned generator shows its stun on its own
	/// Stunable's tracker, and the node's one timer is the security hack's (see SecurityNetwork).
	/// </summary>
	public void UpdateTimer()
	{
	}

	/// <summary>
	/// Called after the node has been linked under new parents.
	/// </summary>
	public void UpdateParentNetworkNode()
	{
		UpdateState(false);
	}

	/// <summary>
	/// The generator's Health reports its death and repair with these messages.
	/// </summary>
	public void Death()
	{
		UpdateState(true);
	}

	public void MSG_Regenerate()
	{
		UpdateState(true);
	}
}
