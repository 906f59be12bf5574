/*
 * Colors a target object, and optionally its children, from a named entry in the shared color
 * library. The style id is applied on Awake and again on every OnEnable, in the editor as well,
 * and ChangeColorStyle reapplies it at runtime. Utils.AssignColorToComponents does the writing of
 * the color property, and when children are included, objects under a ColorStylerIgnore are passed
 * to it as exclusions.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ColorStyler : MonoBehaviour {
    [Tooltip("Style all child objects with the same color.")]
    public bool m_IncludeChildren = false;
    [Tooltip("Explicitly set target of color styler, otherwise the current object is used.")]
    public GameObject m_Target;
    
    public string m_ColorStyleId;
    [Tooltip("Override the property name used to specify the color.")]
    public string m_ColorPropertyName = ColorPropertyName;

    public static readonly string ColorPropertyName = "color";

    [Tooltip("Override alpha value, otherwise ignore if < 0.")]
    public float m_AlphaOverride = -1.0f;

    public string ColorStyleId { get { return m_ColorStyleId; } set { m_ColorStyleId = value; } }

    /// <summary>
    /// Reads the library color for the current id on every access, without the alpha override.
    /// </summary>
    public Color Color {
        get {
            return GetColorLibrary().GetColor(ColorStyleId);
        }
    }

    void Awake() {
        if (m_Target == null) {
            m_Target = gameObject;
        }
        ChangeColorStyle(ColorStyleId);
    }

    void OnEnable() {
        ChangeColorStyle(ColorStyleId);
    }

    public void ChangeColorStyle(string styleID) {
        // The id is stored before the library check, so it is kept even when nothing is applied.
        ColorStyleId = styleID;

        IColorLibrary cl = GetColorLibrary();

        if (cl == null) {
            Debug.LogError("No color library found for " + this);
            return;
        }

        AssignColorToComponents(cl.GetColor(ColorStyleId));
    }

    void AssignColorToComponents(Color color) {

        // Only values above zero replace alpha: 0.5 sets a to 0.5, while 0 or -1 keep the
        // library's alpha.
        if (m_AlphaOverride > 0.0f) {
            color.a = m_AlphaOverride;
        }

        Utils.AssignColorToComponents(color, m_IncludeChildren, m_Target, GetComponentsToIgnore(), m_ColorPropertyName);
    }

    List<Component> GetComponentsToIgnore() {
        if (m_IncludeChildren) {
            ColorStylerIgnore[] ignorers = m_Target.GetComponentsInChildren<ColorStylerIgnore>(true);
            List<Component> exclusionList = new List<Component>();
            foreach (ColorStylerIgnore ignorer in ignorers) {
                exclusionList.AddRange(ignorer.gameObject.GetComponentsInChildren<Component>(true));
            }
            return exclusionList;
        }

        return null;
    }

    public IColorLibrary GetColorLibrary() {
        return Manager.GetColorLibrary();
    }

    public int GetColorIdIndex() {
        IColorLibrary lib = GetColorLibrary();
        return lib != null ? lib.GetColorIdIndex(ColorStyleId) : -1;
    }
}
