/*
 * Displays one language as a list row: its localized name, plus a flag sprite if an Image is
 * assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LanguageListElementUi : ListElementUi<TextManager.Language>
{
    protected TextManager.Language m_Language;

    public Image m_Image;
    public Text m_Text;

    public override void SetListElementData(TextManager.Language listElementData)
    {
        m_Language = listElementData;
        UpdateUi();
    }

    public override TextManager.Language GetItemData()
    {
        return m_Language;
    }

    string GetLanguageNameToken()
    {
        // Appends the enum value's name, so a value X gives the token LANGUAGE_X.
        return "LANGUAGE_" + m_Language;
    }

    void UpdateUi()
    {
        // Passes the row's own language along with the token to the lookup.
        m_Text.text = TextManager.GetLoc(GetLanguageNameToken(), m_Language);

        if (m_Image)
        {
            m_Image.sprite = Manager.GetUIManager().GetLanguageSprite(m_Language);
        }
    }
}
