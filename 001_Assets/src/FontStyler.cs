/*
 * Applies a named font style from the shared font library to this object's components, or also to
 * those in its active children, by setting any writable public properties called font, fontSize
 * and fontStyle through reflection. The style is applied in Awake and whenever ChangeFontStyle is
 * called. Unlike ColorStyler, it has no OnEnable reapply and no ignore list.
 */
using System.Reflection;
using UnityEngine;

[ExecuteInEditMode]
public class FontStyler : MonoBehaviour {
    [Tooltip("Style all child objects with the same Font.")]
    public bool m_IncludeChildren = false;

    public string m_FontStyleId;
    public string FontStyleId { get { return m_FontStyleId; } set { m_FontStyleId = value; } }

    public static readonly string FontPropertyName = "font";
    public static readonly string FontSizePropertyName = "fontSize";
    public static readonly string FontStylePropertyName = "fontStyle";
    
    void Awake() {
        ChangeFontStyle(FontStyleId);
    }

    public void ChangeFontStyle(string styleID) {
        FontStyleId = styleID;

        IFontStyleLibrary cl = GetFontLibrary();

        // With no library the id is still stored, but nothing is styled.
        if (cl == null) {
            Debug.LogError("No Font library found for " + this);
            return;
        }

        AssignFontToComponents(cl.GetFontStyle(FontStyleId));
    }

    void AssignFontToComponents(FontStyleEntry fontStyleEntry) {
        if (fontStyleEntry != null) {

            // GetComponentsInChildren also returns this object's own components, so both branches
            // cover it.
            Component[] components = !m_IncludeChildren ? GetComponents<Component>() : GetComponentsInChildren<Component>();

            foreach (Component c in components) {
                if (c != null) {
                    // Will do nothing if property does not exist
                    SetProperty(fontStyleEntry.Font, c, FontPropertyName);
                    SetProperty(fontStyleEntry.FontSize, c, FontSizePropertyName);
                    SetProperty(fontStyleEntry.FontStyle, c, FontStylePropertyName);
                }
            }
        }
    }

    // NB: Will do nothing if property does not exist
    static void SetProperty(object propertyValue, Component component, string propertyName) {
        // The value is not type-checked, so a writable property with this name must accept the
        // given type, or SetValue throws.
        PropertyInfo prop = (component.GetType()).GetProperty(propertyName);
        if (prop != null) { // Ignore if property does not exist
            if (prop.CanWrite) {
                prop.SetValue(component, propertyValue, null);
            }
        }
    }

    public IFontStyleLibrary GetFontLibrary() {
        return Manager.GetFontStyleLibrary();
    }

    public int GetFontIdIndex() {
        IFontStyleLibrary lib = GetFontLibrary();
        return lib != null ? lib.GetFontStyleIdIndex(FontStyleId) : -1;
    }
}
