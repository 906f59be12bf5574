/*
 * Decides whether poison reaches this node and pushes that state to its child components. A node
 * counts as working if it generates poison itself. Otherwise it asks its first networked parent,
 * recursively. Failing that, it falls back to its valve. SetHierarchy then tells every
 * IPoisonNetwork child, toggles the node's connection and calls PropagateUpdateState, and
 * UpdateState re-evaluates and re-applies the state.
 */
using UnityEngine;

[RequireComponent(typeof(NetworkedNode))]
public class PoisonNetwork : MonoBehaviour, NetworkedNode.INetworkedNode
{
    private NetworkedNode m_NetworkedNode;

    public bool m_GeneratesPoison;
    public PoisonValve m_PoisonValve;

    public interface IPoisonNetwork
    {
        void SetPoisoned(bool val, bool _sound);
    }

    void Awake()
    {
        this.m_NetworkedNode = GetComponent<NetworkedNode>();
    }

    private void Start()
    {
        // The initial state is applied without sound.
        SetHierarchy(IsWorking(), false);
    }

    public bool IsWorking()
    {
        return CheckParentsForWorkingState();
    }

    // basically as long as anything in the water treatment chain has a poison network component it _might_ work, if the pipe between two water treatments is cut off it wont...
    public bool CheckParentsForWorkingState()
    {
        if (m_GeneratesPoison)
            return true;

        if (this.m_NetworkedNode.m_Parents != null && this.m_NetworkedNode.m_Parents.Count > 0)
        {
            // Only the first parent is consulted, so the result follows a single chain upward.
            PoisonNetwork node = this.m_NetworkedNode.m_Parents[0].GetComponent<PoisonNetwork>();
            if(node != null)
                return node.CheckParentsForWorkingState();
        }
        // Reached when there is no parent or the first parent has no PoisonNetwork component.
        if (m_PoisonValve != null)
            return m_PoisonValve.IsOn(this);
        
        return false;
    }

    public void SetHierarchy(bool val, bool _sound = true)
    {
        var interfaces = gameObject.GetInterfacesInChildren<IPoisonNetwork>(false, false);
        for (int i = 0; i < interfaces.Length; ++i)
        {
            interfaces[i].SetPoisoned(val, _sound);
        }

        if (val)
        {
            this.m_NetworkedNode.ActivateConnection();
        }
        else
        {
            this.m_NetworkedNode.DeactivateConnection();
        }
        m_NetworkedNode.PropagateUpdateState(_sound);
    }

    public void UpdateState(bool _sound)
    {
        SetHierarchy(IsWorking(), _sound);
    }

    public void UpdateTimer()
    {
    }
}
