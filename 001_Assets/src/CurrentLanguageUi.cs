/*
 * Shows the current language's sprite in an Image, refreshing on enable and whenever the
 * language-changed event fires, which it listens to from Awake until destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrentLanguageUi : MonoBehaviour
{
    public Image m_Image;

    private void Awake()
    {
        TextManager.LanguageChangedEvent += OnLanguageChange;
    }

    private void OnDestroy()
    {
        TextManager.LanguageChangedEvent -= OnLanguageChange;
    }

    private void OnLanguageChange()
    {
        UpdateUi();
    }

    private void UpdateUi()
    {
        m_Image.sprite = Manager.GetUIManager().GetLanguageSprite(TextManager.GetLanguage());
    }

    void OnEnable()
    {
        UpdateUi();
    }
}
