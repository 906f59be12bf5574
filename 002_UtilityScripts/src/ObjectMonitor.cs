using System;
using UnityEngine;

/// <summary>
/// Reports its object's enable, disable and destroy through three events; ChildrenMonitor puts one
/// on each child it watches.
/// </summary>
[ExecuteInEditMode]
internal class ObjectMonitor : MonoBehaviour
{
    public Action<GameObject> OnEnableEvent;
    public Action<GameObject> OnDisableEvent;
    public Action<GameObject> OnDestroyEvent;

    void OnEnable()
    {
        if (OnEnableEvent != null) OnEnableEvent(gameObject);
    }

    void OnDisable()
    {
        if (OnDisableEvent != null) OnDisableEvent(gameObject);
    }

    void OnDestroy()
    {
        if (OnDestroyEvent != null) OnDestroyEvent(gameObject);
    }
}
