using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Finds components of an object by interface (or any type they can be cast to).
/// </summary>
public static class GameObjectExtensions
{
    /// <summary>
    /// Every component on the object that is a T.
    /// </summary>
    public static T[] GetInterfaces<T>(this GameObject gameObject) where T : class
    {
        return gameObject.GetComponents<Component>().OfType<T>().ToArray();
    }

    public static T GetInterface<T>(this GameObject gameObject) where T : class
    {
        return gameObject.GetComponents<Component>().OfType<T>().FirstOrDefault();
    }

    /// <summary>
    /// The components that are a T on the object and its children, or only its immediate children.
    /// </summary>
    public static T[] GetInterfacesInChildren<T>(this GameObject gameObject, bool includeInactive = false, bool immediateOnly = false) where T : class
    {
        IEnumerable<Component> components = gameObject.GetComponentsInChildren<Component>(includeInactive);
        if (immediateOnly)
        {
            components = components.Where(c => c.transform == gameObject.transform || c.transform.parent == gameObject.transform);
        }
        return components.OfType<T>().ToArray();
    }

    public static T GetInterfaceInChildren<T>(this GameObject gameObject, bool includeInactive = false) where T : class
    {
        return gameObject.GetComponentsInChildren<Component>(includeInactive).OfType<T>().FirstOrDefault();
    }

    /// <summary>
    /// With includeDisabled false, the first enabled component of the type, or null.
    /// </summary>
    public static T GetComponent<T>(this GameObject gameObject, bool includeDisabled) where T : Behaviour
    {
        return includeDisabled ? gameObject.GetComponent<T>() : gameObject.GetComponents<T>().FirstOrDefault(c => c.enabled);
    }

    /// <summary>
    /// The components that are a T on the object and on each of its parents.
    /// </summary>
    public static T[] GetInterfacesInParents<T>(this GameObject gameObject) where T : class
    {
        List<T> found = new List<T>();
        for (Transform t = gameObject.transform; t != null; t = t.parent)
        {
            found.AddRange(t.GetComponents<Component>().OfType<T>());
        }
        return found.ToArray();
    }

    /// <summary>
    /// The components of the type on the object's immediate children (not on the object itself).
    /// </summary>
    public static T[] GetComponentsInImmediateChildren<T>(this GameObject gameObject, bool includeInactive = false) where T : Component
    {
        List<T> found = new List<T>();
        foreach (Transform child in gameObject.transform)
        {
            if (includeInactive || child.gameObject.activeInHierarchy)
            {
                found.AddRange(child.GetComponents<T>());
            }
        }
        return found.ToArray();
    }

    /// <summary>
    /// A copy of the prefab under the object, keeping the prefab's local layout and scale.
    /// </summary>
    public static T InstantiateAsChild<T>(this GameObject parent, T prefab) where T : Component
    {
        T instance = UnityEngine.Object.Instantiate(prefab);
        instance.transform.SetParent(parent.transform, false);
        instance.transform.localScale = prefab.transform.localScale;
        return instance;
    }

    public static void SetActiveChildren(this GameObject gameObject, bool active)
    {
        foreach (Transform child in gameObject.transform)
        {
            child.gameObject.SetActive(active);
        }
    }

    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        foreach (Transform child in gameObject.transform)
        {
            child.gameObject.SetLayerRecursively(layer);
        }
    }

    /// <summary>
    /// The first object of that name among the object's children at any depth, or null.
    /// </summary>
    public static GameObject FindInChildren(this GameObject gameObject, string name)
    {
        Transform found = Utils.FindChildNameRecursive(gameObject.transform, name);
        return found == null ? null : found.gameObject;
    }

    /// <summary>
    /// Destroys every component on the object and its children that is none of the kept types.
    /// </summary>
    public static void RemoveOtherComponents(this GameObject gameObject, Type[] keep)
    {
        foreach (Component component in gameObject.GetComponentsInChildren<Component>(true))
        {
            if (component != null && !(component is Transform) && !keep.Any(t => t.IsInstanceOfType(component)))
            {
                UnityEngine.Object.DestroyImmediate(component);
            }
        }
    }

    /// <summary>
    /// Enables every component of the type on the object and its children.
    /// </summary>
    public static void EnableAllInChildren<T>(this GameObject gameObject) where T : Component
    {
        foreach (T component in gameObject.GetComponentsInChildren<T>(true))
        {
            Behaviour behaviour = component as Behaviour;
            Renderer renderer = component as Renderer;
            Collider collider = component as Collider;
            if (behaviour != null) behaviour.enabled = true;
            if (renderer != null) renderer.enabled = true;
            if (collider != null) collider.enabled = true;
        }
    }

    /// <summary>
    /// Adds the component and tells the IComponentAddedHandlers of the object, and optionally of its
    /// children and of its parents.
    /// </summary>
    public static T NotifyAddComponent<T>(this GameObject gameObject, bool notifyChildren, bool notifyParents) where T : Component
    {
        T component = gameObject.AddComponent<T>();
        IEnumerable<Assets.Scripts.Util.IComponentAddedHandler> handlers = gameObject.GetInterfaces<Assets.Scripts.Util.IComponentAddedHandler>();
        if (notifyChildren)
        {
            handlers = handlers.Concat(gameObject.GetInterfacesInChildren<Assets.Scripts.Util.IComponentAddedHandler>(true));
        }
        if (notifyParents)
        {
            handlers = handlers.Concat(gameObject.GetInterfacesInParents<Assets.Scripts.Util.IComponentAddedHandler>());
        }
        foreach (Assets.Scripts.Util.IComponentAddedHandler handler in handlers.Distinct())
        {
            handler.ComponentAdded(component, gameObject);
        }
        return component;
    }
}
