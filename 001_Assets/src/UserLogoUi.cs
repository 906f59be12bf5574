/*
 * Shows the current user's logo sprite, tinted with the user color at alpha m_Alpha. The image is
 * hidden when there is no user or the user's configuration is incomplete. It refreshes on enable
 * and on SaveGame.OnCurrentUserChanged, and unsubscribes on disable unless the application is
 * quitting.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UserLogoUi : MonoBehaviour
{
    [Tooltip("Displays company logo, if not set will be set automatically")]
    public UnityEngine.UI.Image m_LogoImage;

    [Tooltip("Overrides the alpha in the company logo color")]
    public float m_Alpha = 1;

    void Awake()
    {
        if (m_LogoImage == null)
        {
            m_LogoImage = GetComponent<UnityEngine.UI.Image>();
        }
    }

    void OnEnable()
    {
        UpdateCompanyLogo();
        SaveGame.OnCurrentUserChanged += OnCurrentUserChanged;
    }

    void OnDisable()
    {
        if (Manager.ApplicationQuitting == false)
        {
            SaveGame.OnCurrentUserChanged -= OnCurrentUserChanged;
        }
    }

    void OnCurrentUserChanged()
    {
        UpdateCompanyLogo();
    }

    void UpdateCompanyLogo()
    {
        if (SaveGame.CurrentUser != null && SaveGame.CurrentUser.IsConfigurationComplete())
        {
            m_LogoImage.enabled = true;
            m_LogoImage.sprite = SaveGame.CurrentUser.UserConfiguration.LogoSprite;
            Color c = SaveGame.CurrentUser.UserConfiguration.UserColor;
            // The user color's own alpha is replaced. Example: color alpha 0.5 with m_Alpha 1
            // gives an opaque logo.
            c.a = m_Alpha;
            m_LogoImage.color = c;
        }
        else
        {
            // The sprite is cleared as well as the image disabled, so no stale logo comes back
            // when the image is enabled.
            m_LogoImage.sprite = null;
            m_LogoImage.enabled = false;
        }
    }
}
