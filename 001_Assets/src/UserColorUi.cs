/*
 * While enabled, applies the current user's color to m_Target, or to this object when no target is
 * set. It applies the color again whenever UserConfiguration.LogoChangedEvent fires. The
 * configuration is read on enable, and subscribe and unsubscribe are both guarded by whether it
 * was found.
 */
using UnityEngine;

public class UserColorUi : MonoBehaviour
{
    [Tooltip("Explicitly set target of color styler, otherwise the current object is used.")]
    public GameObject m_Target;

    protected UserConfiguration m_UserConfiguration;

    void Awake()
    {
        if (m_Target == null)
        {
            m_Target = gameObject;
        }
    }

    void UpdateUserColor()
    {
        if(m_UserConfiguration != null)
        {
            Utils.AssignColorToComponents(m_UserConfiguration.UserColor, false, m_Target, null, "color");
        }
    }

    void OnEnable()
    {
        // Read only on enable, so a change of user while enabled is not seen until the next
        // enable.
        m_UserConfiguration = SaveGame.CurrentUser != null ? SaveGame.CurrentUser.UserConfiguration : null;
        if (m_UserConfiguration != null)
        {
            UserConfiguration.LogoChangedEvent += UpdateUserColor;
            UpdateUserColor();
        }
    }

    void OnDisable()
    {
        if (m_UserConfiguration != null)
        {
            UserConfiguration.LogoChangedEvent -= UpdateUserColor;
        }
    }
}
