/*
 * Localises the text of components on a target GameObject, or on all its descendants, by reading
 * and writing a string property by name through reflection. The first text found on each component
 * is stored as its key, so later passes translate from the key rather than from text already
 * translated. Localise runs on enable and again whenever TextManager raises LanguageChangedEvent
 * while the component is enabled. The result comes from either a key lookup or tag translation,
 * and can be upper-cased.
 */
using UnityEngine;
using System.Collections.Generic;

class AutoLocalise : MonoBehaviour
{
    [Tooltip("Attemp to localise all child objects.")]
    public bool m_IncludeChildren = false;

    [Tooltip("Explicitly localise target, otherwise the current object is used.")]
    public GameObject m_Target;

    public string m_TextPropertyName = "text";
    public static readonly string ColorPropertyName = "color";
    public static readonly Color FailColor = Color.red;
    /// <summary>
    /// Source text for each component, used as its localisation key. It is filled in Awake, or on
    /// first use for components seen later, and translations never replace it.
    /// </summary>
    protected Dictionary<Component, string> m_OriginalText = new Dictionary<Component, string>();

    [Tooltip("Force string to be all upper case.")]
    public bool m_AutoCapitalize = false;

    [Tooltip("Translate by searching for <TRT>token</TRT> tags.")]
    public bool m_TagTranslate;

    protected bool m_Initialized = false;

    void Awake()
    {
        // The target must be set before GetTargets is used.
        SetTarget();
        SaveOriginalText();
    }

    void OnLanguageChanged()
    {
        Localise();
    }

    void OnEnable()
    {
        // Localises at once and then subscribes; OnDisable removes the handler, so a disabled
        // object ignores language changes.
        Localise();
        TextManager.LanguageChangedEvent += OnLanguageChanged;
    }

    void OnDisable()
    {
        TextManager.LanguageChangedEvent -= OnLanguageChanged;
    }

    void SetTarget()
    {
        if ( m_Target == null )
        {
            m_Target = gameObject;
        }
    }

    void SaveOriginalText()
    {
        MonoBehaviour[] monoBehaviours = GetTargets();
        foreach (MonoBehaviour monoBehaviour in monoBehaviours)
        {
            if (monoBehaviour != null)
            {
                System.Reflection.PropertyInfo propertyInfo = monoBehaviour.GetType().GetProperty(m_TextPropertyName);
                // Only components with a writable property of that name are recorded, such as a UI
                // Text's text property.
                if (propertyInfo != null && propertyInfo.CanWrite)
                {
                    m_OriginalText[monoBehaviour] = (propertyInfo.GetValue(monoBehaviour, null) as string);
                }
            }
        }

        m_Initialized = true;
    }

    void Localise()
    {
        MonoBehaviour[] monoBehaviours = GetTargets();
        foreach (MonoBehaviour monoBehaviour in monoBehaviours)
        {
            if (monoBehaviour != null)
            {
                System.Reflection.PropertyInfo propertyInfo = monoBehaviour.GetType().GetProperty(m_TextPropertyName);
                if (propertyInfo != null && propertyInfo.CanWrite)
                {
                    string str = Localise(monoBehaviour);
                    if (m_AutoCapitalize)
                    {
                        // ToUpper uses the current culture.
                        str = str.ToUpper();
                    }

                    propertyInfo.SetValue(monoBehaviour, str, null);
                }
            }
        }
    }

    string Localise(MonoBehaviour monoBehaviour)
    {
        string str;
        // A component not recorded in Awake has its current text captured as its key on first use.
        if (!m_OriginalText.TryGetValue(monoBehaviour, out str))
        {
            str = monoBehaviour.GetType().GetProperty(m_TextPropertyName).GetValue(monoBehaviour, null) as string;
            m_OriginalText[monoBehaviour] = str;
        }
        // Tag mode translates the tokens inside TRT tags; otherwise the whole string is treated as
        // one key.
        return m_TagTranslate ? TextManager.TranslateText(str) : TextManager.GetLoc(str);
    }

    MonoBehaviour[] GetTargets()
    {
        // The children search includes inactive objects; the other form looks only at the target
        // itself.
        return m_IncludeChildren ?
            m_Target.GetComponentsInChildren<MonoBehaviour>(true) :
            m_Target.GetComponents<MonoBehaviour>();
    }
}
