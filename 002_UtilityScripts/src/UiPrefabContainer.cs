using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Container of one UI prefab instance, built under this object. Panels read the components of the
/// instance through it.
/// </summary>
public class UiPrefabContainer : PrefabContainer
{
    // The prefab instance, set once Construct has built it.
    protected GameObject m_UiPrefab;

    public GameObject UiPrefabInstance
    {
        get { return PrefabInstance; }
    }

    protected override void Construct()
    {
        base.Construct();
        m_UiPrefab = m_PrefabInstance;
    }

    /// <summary>
    /// PrefabContainer's lookup, under the parameter name that the panels pass.
    /// </summary>
    public new T GetComponentInInstance<T>(bool includeInactive = false) where T : MonoBehaviour
    {
        return base.GetComponentInInstance<T>(includeInactive);
    }

    public T[] GetComponentsInInstance<T>(bool includeInactive) where T : Component
    {
        GameObject instance = UiPrefabInstance;
        return instance == null ? new T[0] : instance.GetComponentsInChildren<T>(includeInactive);
    }

    /// <summary>
    /// The components of the type in the instances of every container under root, in hierarchy order.
    /// </summary>
    public static T[] GetComponentsInContainers<T>(GameObject root, bool includeInactive) where T : Component
    {
        List<T> components = new List<T>();
        foreach (UiPrefabContainer container in root.GetComponentsInChildren<UiPrefabContainer>(includeInactive))
        {
            foreach (T component in container.GetComponentsInInstance<T>(includeInactive))
            {
                // An instance inside another container's instance is found by both.
                if (!components.Contains(component))
                {
                    components.Add(component);
                }
            }
        }
        return components.ToArray();
    }
}
