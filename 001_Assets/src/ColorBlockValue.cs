/*
 * Holds one color style id per button state, plus fade and multiplier settings, and turns them
 * into a UI ColorBlock by resolving each id through the shared color library. The enum values also
 * serve as indices into the id array.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorBlockValue : MonoBehaviour {

    public enum ColorNames {
        Normal = 0,
        Highlighted = 1,
        Pressed = 2,
        Disabled = 3
    };

    public float m_FadeDuration = 0.5f;
    public float m_ColorMultiplier = 1.0f;

    /// <summary>
    /// There is one slot per ColorNames value (four), indexed by the enum's int value; for example,
    /// Pressed reads slot 2.
    /// </summary>
    [SerializeField] [HideInInspector] protected string[] m_ColorStyleIds = new string[System.Enum.GetValues(typeof (ColorNames)).Length];

    public float FadeDuration { get { return m_FadeDuration; } set { m_FadeDuration = value; } }
    public float ColorMultiplier { get { return m_ColorMultiplier; } set { m_ColorMultiplier = value; } }

    public string GetColorStyleId(ColorNames colorName) {
        return m_ColorStyleIds[(int) colorName];
    }

    public void SetColorStyleId(ColorNames colorName, string colorId) {
        m_ColorStyleIds[(int) colorName] = colorId;
    }

    public IColorLibrary GetColorLibrary() {
        return Manager.GetColorLibrary();
    }

    /// <summary>
    /// Requires the library to exist; only GetColorIdIndex guards against its absence.
    /// </summary>
    public Color GetColor(ColorNames colorName) {
        return GetColorLibrary().GetColor(GetColorStyleId(colorName));
    }

    public int GetColorIdIndex(ColorNames colorName) {
        IColorLibrary lib = GetColorLibrary();
        return lib != null ? lib.GetColorIdIndex(GetColorStyleId(colorName)) : -1;
    }

    /// <summary>
    /// Each state color is looked up on its own, so with ColorLibrary an unknown id gives the
    /// default color for that state only.
    /// </summary>
    public ColorBlock GetColorBlock() {
        ColorBlock cb = new ColorBlock();
        cb.normalColor = GetColor(ColorNames.Normal);
        cb.disabledColor = GetColor(ColorNames.Disabled);
        cb.highlightedColor = GetColor(ColorNames.Highlighted);
        cb.pressedColor = GetColor(ColorNames.Pressed);
        cb.fadeDuration = m_FadeDuration;
        cb.colorMultiplier = m_ColorMultiplier;

        return cb;
    }
}
