using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The longest a string field may be. The inspector and the options UI limit input to it, and
/// ValidateFields cuts down values that came from elsewhere, such as a loaded settings file.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class StringLengthAttribute : Attribute
{
    public int Length;

    /// <summary>
    /// Sets _limit and returns true when the field carries the attribute; leaves _limit alone
    /// otherwise, and also for no field.
    /// </summary>
    public static bool TryGetLimit(FieldInfo _field, ref int _limit)
    {
        if (_field == null)
        {
            return false;
        }
        StringLengthAttribute attribute = (StringLengthAttribute)GetCustomAttribute(_field, typeof(StringLengthAttribute));
        if (attribute == null)
        {
            return false;
        }
        _limit = attribute.Length;
        return true;
    }

    /// <summary>
    /// Truncates every string field of _obj (found with _flags) that is longer than its limit.
    /// </summary>
    public static void ValidateFields(object _obj, BindingFlags _flags)
    {
        foreach (FieldInfo field in _obj.GetType().GetFields(_flags))
        {
            int limit = 0;
            if (field.FieldType != typeof(string) || !TryGetLimit(field, ref limit))
            {
                continue;
            }
            string value = (string)field.GetValue(_obj);
            if (value != null && value.Length > limit)
            {
                Debug.LogWarningFormat("{0} is longer than {1} characters and has been cut down", field.Name, limit);
                field.SetValue(_obj, value.Substring(0, limit));
            }
        }
    }
}
