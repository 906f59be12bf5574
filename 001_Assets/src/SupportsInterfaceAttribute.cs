using System;
using UnityEngine;

/// <summary>
/// Marks a GameObject field that must hold an object with a component implementing the given
/// interface (the inspector checks it; the game looks the interface up at run time).
/// </summary>
public class SupportsInterfaceAttribute : PropertyAttribute
{
    public SupportsInterfaceAttribute(Type _interfaceType)
    {
    }
}
