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
        OnEnableEvent.SafeInvoke(gameObject);
    }

    void OnDisable()
    {
        OnDisableEvent.SafeInvoke(gameObject);
    }

    void OnDestroy()
    {
        OnDestroyEvent.SafeInvoke(gameObject);
    }
}
