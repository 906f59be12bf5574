using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets the scale of its sprite renderer to a percentage of a given "max value".
/// To scale a value use properties values and MaxValue, and not fillamount.
/// Displays a sprite image that is scaled horizontally along the local X axis,
/// between an origin and a parameterized distance. Scales sprite on that dimension
/// dimension only. This class is different to the Unity UI Slider or FillSlider classes.
/// This is not a WIdget because it is not a UI component itself.
/// </summary>
public class SliderSprite : MonoBehaviour
{
    public SpriteRenderer m_Sprite;

    /// <summary>
    /// The maximum value 100%.
    /// </summary>
    public float m_MaxValue;

    public float fillAmount
    {
        // Divides by the max value, so a max of zero gives no finite result.
        get { return value / m_MaxValue; }
        // Input is treated as a 0 to 1 share and clamped to the range of the max value.
        set { this.value = Mathf.Clamp(value * m_MaxValue, 0, m_MaxValue); }
    }

    /// <summary>
    /// 0 when not visible/non filled, MaxValue when entirely displayed.
    /// Manipulates the localScale x member directly and modifies sprite percentage contribution to the scene.
    /// </summary>
    public float value
    {
        get
        {
            // The value is stored only as the x scale, so x scale 1 means full.
            return m_Sprite.transform.localScale.x * m_MaxValue;
        }

        set
        {
            Vector3 scale = m_Sprite.transform.localScale;

            // A max of zero or less gives scale 0 instead of dividing by it.
            scale.x = m_MaxValue > 0 ? value / m_MaxValue : 0;
            m_Sprite.transform.localScale = scale;
        }
    }
}
