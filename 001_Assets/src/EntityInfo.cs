/*
 * Holds a name, image, price, detail text and summary text for an entity, each exposed through a
 * matching property, together with an id from UID.CreateUniqueID that cannot change once set.
 */
using System;
using UnityEngine;

[Serializable]
public class EntityInfo : MonoBehaviour
{
    /// <summary>
    /// Being readonly, it is set only by the private constructor, which newEntityInfo calls with a
    /// fresh id.
    /// </summary>
    public readonly uint id;
    public string m_name;
    public Sprite image;
    public float price;
    public string detailText = "detail";
    public string summaryText = "summary";

    private EntityInfo(uint id)
    {
        this.id = id;
    }

    public static EntityInfo newEntityInfo()
    {
        return new EntityInfo(UID.CreateUniqueID());
    }

    public uint Id { get { return id; } }

    public string Name
    {
        get { return m_name; }
        set { m_name = value; }
    }

    public string DetailText
    {
        get { return detailText; }
        set { detailText = value; }
    }

    public string SummaryText
    {
        get { return summaryText; }
        set { summaryText = value; }
    }

    public Sprite Image
    {
        get { return image; }
        set { image = value; }
    }

    public float Price
    {
        get { return price; }
        set { price = value; }
    }
}
