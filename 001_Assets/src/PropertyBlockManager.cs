using UnityEngine;

/// <summary>
/// The one material property block of a renderer: everyone who sets properties on that renderer
/// goes through it, so one writer's values don't wipe another's.
/// </summary>
public class PropertyBlockManager : MonoBehaviour
{
    protected Renderer m_Renderer;
    protected MaterialPropertyBlock m_PropertyBlock;

    /// <summary>
    /// The manager on the renderer's object, added the first time it is asked for.
    /// </summary>
    public static PropertyBlockManager GetPropertyBlockManager(Renderer renderer)
    {
        PropertyBlockManager manager = renderer.GetComponent<PropertyBlockManager>();
        if (manager == null)
        {
            manager = renderer.gameObject.AddComponent<PropertyBlockManager>();
        }
        if (manager.m_Renderer == null)
        {
            manager.m_Renderer = renderer;
            manager.m_PropertyBlock = new MaterialPropertyBlock();
            renderer.GetPropertyBlock(manager.m_PropertyBlock);
        }
        return manager;
    }

    public void SetFloat(int propertyId, float value)
    {
        m_PropertyBlock.SetFloat(propertyId, value);
        m_Renderer.SetPropertyBlock(m_PropertyBlock);
    }

    public void SetColor(int propertyId, Color value)
    {
        m_PropertyBlock.SetColor(propertyId, value);
        m_Renderer.SetPropertyBlock(m_PropertyBlock);
    }
}
