/*
 * A prototype item exists in the world as a bare GameObject holding an item ID. Create spawns it
 * and has ItemManager mark the ID as in the world. The object leaves through AwardItem or
 * ReturnItem, each of which raises its event and destroys it.
 */
using UnityEngine;

public class ItemPrototype : MonoBehaviour {

    public delegate void OnPrototypeAwardedDelegate(int id);
    public event OnPrototypeAwardedDelegate OnPrototypeAwarded;

    public delegate void OnPrototypeReturnedDelegate(int id);
    public event OnPrototypeReturnedDelegate OnPrototypeReturned;

    /// <summary>
    /// Returns null when ItemManager has no data for the id. Otherwise the object is named
    /// PROTOTYPE_&lt;friendly name&gt;_12 for id 12.
    /// </summary>
    public static ItemPrototype Create(int id)
    {
        ItemManager.ItemData data = Manager.GetItemManager().GetItemData(id);
        if (null != data)
        {
            GameObject go = new GameObject();
            ItemPrototype proto = go.AddComponent<ItemPrototype>();
            proto.m_PrototypeID = id;
            go.name = "PROTOTYPE_" + data.m_FriendlyName + "_" + id;
            Manager.GetItemManager().SetPrototypeInTheWorld(id, true);
            return proto;
        }

        return null;
    }

    private int m_PrototypeID = -1;

    public int PrototypeID
    {
        get { return m_PrototypeID; }
    }

    public void GiveTo(Transform target)
    {
        Debug.LogWarning("TODO: add items to the agent across the network.");
        transform.parent = target;
    }

    public void AwardItem()
    {
        Manager.GetItemManager().AwardPrototype(m_PrototypeID);

        if (OnPrototypeAwarded != null)
        {
            OnPrototypeAwarded(m_PrototypeID);
        }

        Manager.Destroy(gameObject);
    }

    /// <summary>
    /// Does nothing unless ItemManager still lists the prototype as in the world, so a repeated
    /// call does not raise OnPrototypeReturned again.
    /// </summary>
    public void ReturnItem()
    {
        if (Manager.GetItemManager().IsPrototypeInTheWorld(PrototypeID))
        {
            Manager.GetItemManager().SetPrototypeInTheWorld(PrototypeID, false);

            if (OnPrototypeReturned != null)
            {
                OnPrototypeReturned(m_PrototypeID);
            }

            Manager.Destroy(gameObject);
        }
    }
}
