/*
 * Shows one logo in the logo list, tinted with the current user's color and refreshed every frame
 * so color changes appear at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogoListElementUi : ListElementUi<LogoData>
{
    public Image m_Logo = null;

    private LogoData m_LogoData = null;

    public override void SetListElementData(LogoData listElementData)
    {
        m_LogoData = listElementData;
        UpdateContent();
    }

    private void UpdateContent()
    {
        if (m_LogoData == null)
        {
            m_Logo.sprite = null;
            return;
        }

        m_Logo.sprite = m_LogoData.Sprite;
        // Without a current user, or with a clear color, the logo is drawn white rather than
        // invisible.
        Color logo_color = SaveGame.CurrentUser != null ? SaveGame.CurrentUser.UserConfiguration.UserColor : Color.clear;
        if(logo_color != Color.clear) {
            m_Logo.color = logo_color;
        }
        else {
            m_Logo.color = Color.white;
        }
    }

    private void Update()
    {
        UpdateContent();
    }

    public override LogoData GetItemData()
    {
        return m_LogoData;
    }
}
