/*
 * Watches the immediate children of this object and re-raises their enable, disable and destroy
 * notifications through its own actions. On enable it makes sure each child has an ObjectMonitor,
 * subscribes to it and records it in m_Registry. Each notification goes through CheckAndInvoke,
 * which forwards it only while the child is still parented here and unsubscribes otherwise. On
 * destroy it unsubscribes from every recorded monitor and empties the registry. ExecuteInEditMode
 * makes all of this run in the editor as well.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
internal class ChildrenMonitor : MonoBehaviour
{
    public Action<GameObject> OnEnableEvent
    {
        get { return m_OnEnableEvent; }
        set { m_OnEnableEvent = value; }
    }

    public Action<GameObject> OnDisableEvent
    {
        get { return m_OnDisableEvent; }
        set { m_OnDisableEvent = value; }
    }

    public Action<GameObject> OnDestroyEvent
    {
        get { return m_OnDestroyEvent; }
        set { m_OnDestroyEvent = value; }
    }

    protected Action<GameObject> m_OnEnableEvent;
    protected Action<GameObject> m_OnDisableEvent;
    protected Action<GameObject> m_OnDestroyEvent;
    /// <summary>
    /// The monitors this component has subscribed to, kept so that all of them can be unsubscribed
    /// on destroy.
    /// </summary>
    protected List<ObjectMonitor> m_Registry = new List<ObjectMonitor>();

    private void Awake()
    {
    }

    private void OnEnable()
    {
        AddChildMonitors();
    }

    private void OnDestroy()
    {
        DeregisterFromAll();
    }

    private void AddChildMonitors()
    {
        // Only do the immediate children, they do their own children
        foreach (Transform childTransform in transform)
        {
            var objectMonitor = childTransform.gameObject.GetComponent<ObjectMonitor>();
            if (objectMonitor == null)
            {
                objectMonitor = childTransform.gameObject.AddComponent<ObjectMonitor>();
            }
            // Removing and unsubscribing before subscribing stops a repeated OnEnable from adding
            // a second subscription or a duplicate registry entry.
            DeregisterForEvents(objectMonitor, true);  // If it already exists, deregister first, just in case
            RegisterForEvents(objectMonitor);
        }
    }

    private void RegisterForEvents(ObjectMonitor objectMonitor)
    {
        m_Registry.Add(objectMonitor);
        objectMonitor.OnEnableEvent += OnChildEnabled;
        objectMonitor.OnDisableEvent += OnChildDisable;
        objectMonitor.OnDestroyEvent += OnChildDestroyed;
    }

    private void DeregisterForEvents(ObjectMonitor objectMonitor, bool _deleteObjFromList)
    {
        if (_deleteObjFromList)
            m_Registry.Remove(objectMonitor);
        objectMonitor.OnEnableEvent -= OnChildEnabled;
        objectMonitor.OnDisableEvent -= OnChildDisable;
        objectMonitor.OnDestroyEvent -= OnChildDestroyed;
    }

    private bool IsMyChild(GameObject child)
    {
        return (child.transform.parent == transform);
    }

    private void DeregisterFromAll()
    {
        // Monitors destroyed since they were registered compare equal to null under Unity's
        // equality, so they are skipped.
        foreach (var objectMonitor in m_Registry)
        {
            if (objectMonitor != null)
            {
                // Passing false leaves m_Registry unchanged while the loop is iterating it; the
                // list is cleared in one step afterwards.
                DeregisterFromObject(objectMonitor.gameObject, false);
            }
        }
        m_Registry.Clear();
    }
              

    private void DeregisterFromObject(GameObject gameObject, bool _deleteObjFromList)
    {
        var objectMonitor = gameObject.GetComponent<ObjectMonitor>();
        if (objectMonitor != null)
        {
            DeregisterForEvents(objectMonitor, _deleteObjFromList);
        }
    }
   
    private void CheckAndInvoke(GameObject child, Action<GameObject> childEvent)
    {
        // If the the parent is not us, then the object has been moved to a different parent
        // This means the object survived the destoy.
        // So we deregister
        if (IsMyChild(child))
        {
            // A null action means no one is listening, and the notification is dropped.
            childEvent?.Invoke(child);
        }
        else
        {
            DeregisterFromObject(child, true);
        }
    }

    private void OnChildDestroyed(GameObject child)
    {
        CheckAndInvoke(child, OnDestroyEvent);
    }

    private void OnChildEnabled(GameObject child)
    {
        CheckAndInvoke(child, OnEnableEvent);
    }

    private void OnChildDisable(GameObject child)
    {
        CheckAndInvoke(child, OnDisableEvent);
    }

}
