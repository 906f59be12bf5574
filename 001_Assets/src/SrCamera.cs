using UnityEngine;

/// <summary>
/// The game's camera effects component; tells whether its effects carry the brightness option.
/// </summary>
public class SrCamera : MonoBehaviour
{
    [Tooltip("True if this camera's effects apply the brightness option")]
    public bool m_BrightnessControl;

    public bool SupportsBrightnessControl()
    {
        return m_BrightnessControl && enabled;
    }
}
