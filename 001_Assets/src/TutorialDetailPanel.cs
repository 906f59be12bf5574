/*
 * Shows a tutorial message through the AutoTyper, either as a fixed string or as a function that
 * is re-run when the language changes while the panel is enabled; hiding deactivates the object
 * and so stops those updates.
 */
using UnityEngine;

public class TutorialDetailPanel : MonoBehaviour
{
    public AutoTyper    m_AutoTyper;
    public GameObject   m_PulsingOutline;
    
    public RectTransform RectTransform => transform as RectTransform;
    
    public void MoveToTop()
    {
        // Last sibling is drawn over the other UI siblings.
        transform.SetAsLastSibling();
    }

    public void Show(string text, bool pulse = true)
    {
        // Clearing the function keeps a later language change from overwriting this fixed text.
        m_TextFunction = null;
        
        SetText(text, pulse);
    }
    
    public void Show(System.Func<string> textFunction, bool pulse = true)
    {
        m_TextFunction = textFunction;
        
        SetText(m_TextFunction(), pulse);
    }
    
    System.Func<string>     m_TextFunction;         //If a function is used to generate the text, the function is called when the language changes

    private void SetText(string text, bool pulse)
    {
        // Null or empty text leaves the panel's visibility and text unchanged.
        if( string.IsNullOrEmpty(text) == false )
        {
            // Activating first runs OnEnable, subscribing to language changes before the text is
            // set.
            gameObject.SetActive(true);
            m_AutoTyper.Text = text;

            if (m_PulsingOutline != null)
            {
                m_PulsingOutline.SetActive(pulse);
            }
        }
    }

    private void OnEnable()
    {
        TextManager.LanguageChangedEvent += OnLanguageChanged;
    }
    private void OnDisable()
    {
        TextManager.LanguageChangedEvent -= OnLanguageChanged;
    }
    private void OnLanguageChanged()
    {
        if( m_TextFunction != null )
        {
            // Only the text is refreshed; the outline keeps its current state.
            m_AutoTyper.Text = m_TextFunction();
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

}
