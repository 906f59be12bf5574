/*
 * Pushes a ColorBlock built by a ColorBlockValue onto each component of a target object that has a
 * public ColorBlock property or field with the configured name, found by reflection. Apply does
 * the work, and OnEnable calls it, which also happens in the editor because of ExecuteInEditMode.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ColorBlockStyler : MonoBehaviour {
    [Tooltip("Explicitly set target of color block styler, otherwise the current object is used.")]
    public GameObject m_Target;

    /// <summary>
    /// Falls back to this object and stores it in m_Target, so later reads skip the check.
    /// </summary>
    GameObject Target {
        get {
            if (m_Target == null) {
                m_Target = gameObject;
            }
            return m_Target;
        }
    }

    [Tooltip("ColorBlockValue prefab contains the actual color values.")]
    public ColorBlockValue m_ColorBlockValue;

    [Tooltip("Override the property name used to specify the color block.")]
    public string m_ColorBlockPropertyName = ColorPropertyName;

    public static readonly string ColorPropertyName = "colors";

    void OnEnable() {
        Apply();
    }

    void AssignColorsToComponents(ColorBlock colors) {

        Component[] components = Target.GetComponents<Component>();
        foreach (Component c in components) {
            if (c != null) {
                // A property is tried first; the field is only tried when no public property has
                // this name, and in both cases the type must be exactly ColorBlock.
                PropertyInfo prop = c.GetType().GetProperty(m_ColorBlockPropertyName);
                if (prop == null) {
                    // PropertyInfo not found, try FieldInfo
                    FieldInfo finfo = c.GetType().GetField(m_ColorBlockPropertyName);
                    if (finfo != null && finfo.IsPublic && finfo.FieldType == typeof(ColorBlock)) {
                        finfo.SetValue(c, colors);
                    }
                } else if (prop.CanWrite && prop.PropertyType == typeof(ColorBlock)) {
                    prop.SetValue(c, colors, null);
                }
            }
        }
    }

    public IColorLibrary GetColorLibrary() {
        return Manager.GetColorLibrary();
    }

    public void Apply() {
        // Without a ColorBlockValue nothing is written.
        if (m_ColorBlockValue != null && Target != null) {
            AssignColorsToComponents(m_ColorBlockValue.GetColorBlock());
        }
    }
}
