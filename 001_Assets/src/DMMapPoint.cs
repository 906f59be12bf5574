/*
 * A map point that, when destroyed, removes itself from its parent shape, including in edit mode.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
[Serializable]
public class DMMapPoint : MonoBehaviour
{
    [HideInInspector]
    public DMMapShape parentShape;

    public void OnDestroy()
    {
        if (parentShape)
        {
            parentShape.RemovePoint(this);
            parentShape = null;
        }
    }
}
