using UnityEngine;

/// <summary>
/// Wrap a type T as a reference type.
/// </summary>
public class ValueWrapper<T>
{
    /// <summary>
    /// Lets a value type be shared and changed through one reference, for example by closures or
    /// several owners.
    /// </summary>
    public ValueWrapper(T initValue)
    {
        Value = initValue;
    }

    public T Value { get; set; }
}
