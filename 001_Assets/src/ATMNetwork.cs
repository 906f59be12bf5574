/*
 * Keeps a running siphon amount for each ATM node and passes changes up the network as deltas. A
 * node's amount is what its children report, plus its own m_MySiphonAmount while hacked, and it
 * counts only while the node is alive and powered. Each state change compares the amount before
 * and after. Any difference goes to every parent, and a node assigned to a bank also reports its
 * new total to the money manager.
 */
using UnityEngine;

[RequireComponent(typeof(NetworkedNode))]
public class ATMNetwork : MonoBehaviour
{
    public MoneyManager.Banks m_IAmBank;

    private bool m_IsAlive = true;
    private bool m_IsHacked;
    private NetworkedNode m_NetworkedNode;

    public float m_MySiphonAmount = 0.5f;

    /// <summary>
    /// Sum of the deltas reported by children. It keeps growing while this node is dead or
    /// unpowered, so the children's share comes back in full on regeneration.
    /// </summary>
    private float m_ChildrenSiphonAmount;
    private bool m_IsPowered = true;
    private Light m_Light;

    private void Awake()
    {
        m_NetworkedNode = GetComponent<NetworkedNode>();
        m_Light = GetComponentInChildren<Light>();
        SaveGame.OnReset += OnReset;
    }

    private void OnDestroy()
    {
        SaveGame.OnReset -= OnReset;
    }

    private void OnReset(int pass, bool lastPass)
    {
        if (pass == 0)
        {
            MSG_Regenerate();
        }
    }

    /// <summary>
    /// Example: children 1.0 plus a hacked 0.5, alive and powered, gives 1.5. An unpowered node
    /// gives 0 whatever the other fields hold.
    /// </summary>
    private float CurrentSiphonAmount()
    {
        var total = 0.0f;
        if (m_IsAlive && m_IsPowered)
        {
            total += m_ChildrenSiphonAmount;
            if (m_IsHacked)
            {
                total += m_MySiphonAmount;
            }
        }
        return total;
    }

    private void AddChildSiphon(float val)
    {
        var prev = CurrentSiphonAmount();
        m_ChildrenSiphonAmount += val;
        UpdateSiphonAmount(prev);
    }

    private void PropagateSiphon(float val)
    {
        foreach (var parent in m_NetworkedNode.m_Parents)
        {
            // Every parent node is expected to carry an ATMNetwork component.
            var netParent = parent.GetComponent<ATMNetwork>();
            netParent.AddChildSiphon(val);
        }
    }

    private void UpdateSiphonAmount(float prev)
    {
        var now = CurrentSiphonAmount();
        // Equal amounts stop here, which ends the upward chain. After Death in the example above,
        // parents receive -1.5.
        if (prev != now)
        {
            // Hub only
            if(m_IAmBank != MoneyManager.Banks.NotAssigned)
            {
                Manager.GetMoneyManager().UpdateBankSiphonAmount(m_IAmBank, now);
            }
            PropagateSiphon(now - prev);
        }
    }

    public void Death()
    {
        var prev = CurrentSiphonAmount();
        m_IsAlive = false;
        UpdateSiphonAmount(prev);
    }

    public void MSG_Regenerate()
    {
        var prev = CurrentSiphonAmount();
        m_IsAlive = true;
        UpdateSiphonAmount(prev);
    }

    public void MSG_Hacked(bool val)
    {
        var prev = CurrentSiphonAmount();
        m_IsHacked = val;
        UpdateSiphonAmount(prev);
    }

    public void SetPowered(int _flags)
    {
        // Only bit 0 counts: flags 3 mean powered, flags 2 mean unpowered.
        var powered = (_flags & 1) == 1;
        // Changing power pushes a siphon update so parents and bank see the new amount.
        var prev = CurrentSiphonAmount();
        m_IsPowered = powered;
        UpdateSiphonAmount(prev);

        m_Light.enabled = m_IsPowered;
    }
}
