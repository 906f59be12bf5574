/*
 * Gives a character a name and gendered wording, and fills quest and info text with them. The name
 * number is picked lazily: the first call that needs it (GetNameID, GetSummary, GetFullName or
 * FilterText) runs SetRandomIdentity. That draws a number for the sex reported by the Wardrobe
 * component, fetches first and last name from IdentityManager, and then has Localise fill the
 * title and pronoun strings. Respawned clears all of this, and a save stores only the name number.
 */
using UnityEngine;
using System;

[SelectionBase]
public class Identity : MonoBehaviour, IRespawnable, ILoadSave, UIEntityInfo.IInfoProvider
{
    public class SaveIdentity : SaveComponentBase
    {
        public int m_NameID;
        public SaveIdentity()
        {
        }
        public SaveIdentity(Identity _identity)
        {
            m_NameID = _identity.NameID;
        }
    }
    public SaveComponentBase CreateSave()
    {
        return new SaveIdentity(this);
    }
    /// <summary>
    /// Restores only the name number, through the NameID setter, so NameIDChanged fires when it
    /// differs from the current one. The names and pronoun strings are not rebuilt here, and
    /// m_HasPickedIdentity is left as it was.
    /// </summary>
    public void FromSave(SaveComponentBase _parent)
    {
        SaveIdentity data = _parent as SaveIdentity;
        NameID = data.m_NameID;
        if (NameID >= 0)
        {
        }
    }

    /// <summary>
    /// Localised title, pronoun and gender strings plus the name parts. SetIdentity and Localise
    /// fill them, FilterText substitutes them into text, and Respawned empties them.
    /// </summary>
    string          m_MrMs;
    string          m_HeShe;
    string          m_HimHer;
    string          m_HisHer;
    string          m_FirstName;
    string          m_LastName;
    string          m_Gender;
    
    private int m_NameID = -1;

    private System.Action<int> m_NameIDChanged;

    /// <summary>
    /// Only SetIdentity sets this and only Respawned clears it; the name accessors pick a random
    /// identity whenever it is false.
    /// </summary>
    private bool m_HasPickedIdentity = false;

    private void Awake()
    {
        // Re-runs Localise whenever the language changes, so titles and pronouns follow it; the
        // names from IdentityManager are not fetched again.
        TextManager.LanguageChangedEvent += new System.Action(OnLanguageChange);
    }

    private void OnDestroy()
    {
        TextManager.LanguageChangedEvent -= new System.Action(OnLanguageChange);
    }

    void OnLanguageChange()
    {
        Localise();
    }
    
    WardrobeManager.Sex m_Sex { get { return GetComponent<Wardrobe>().GetGender(); } }

    /// <summary>
    /// Picks a random identity first if none has been chosen. For the fixed-name object SetIdentity
    /// does not store a number, so this can still return the previous value, such as -1.
    /// </summary>
    public int GetNameID()
    {
        if (!m_HasPickedIdentity)
        {
            SetRandomIdentity();
        }
        return NameID;
    }

    bool m_HasBeenScanned { get { return GetComponent<AIEntity>().HasBeenScanned; } }
    
    public int NameID
    {
        get { return m_NameID; }
        set
        {
            // The event fires only on an actual change: setting 7 when the value is already 7 does
            // nothing, while going from -1 to 7 passes 7 to NameIDChanged.
            if (m_NameID != value)
            {
                m_NameID = value;
                Utils.SafeInvoke<int>(NameIDChanged, m_NameID);
            }
        }
    }

    public System.Action<int> NameIDChanged
    {
        get
        {
            return m_NameIDChanged;
        }
        set
        {
            m_NameIDChanged = value;
        }
    }

    /// <summary>
    /// Clears every derived string and the picked flag. A network respawn sets NameID to -1,
    /// raising NameIDChanged if it was set, and leaves the pick to the next accessor; a local
    /// respawn draws a new random identity at once.
    /// </summary>
    public void Respawned(bool _fromNetwork)
    {
        m_MrMs              = string.Empty;
        m_HeShe             = string.Empty;
        m_HimHer            = string.Empty;
        m_HisHer            = string.Empty;
        m_FirstName         = string.Empty;
        m_LastName          = string.Empty;
        m_Gender            = string.Empty;
        m_HasPickedIdentity = false;

        if (_fromNetwork)
        {
            NameID = -1;
        }
        else
        {
            SetRandomIdentity();
        }
    }
    
    void CheckForIdentity()
    {
        if (!m_HasPickedIdentity)
            SetRandomIdentity();
    }

    public string GetDescription()
    {
        return "";
    }

    /// <summary>
    /// After CheckForIdentity the picked flag is set, so both lines are built. The
    /// IDENTITY_INFO_NAME format receives title, first and last name as arguments 0, 1 and 2, and
    /// the gender label follows after a newline.
    /// </summary>
    public string GetSummary()
    {
        string sReturn = "";
        CheckForIdentity();

        if (m_HasPickedIdentity)
        {
            sReturn += string.Format(TextManager.GetLoc("IDENTITY_INFO_NAME"), m_MrMs, m_FirstName, m_LastName) + "\n";
            sReturn += TextManager.GetLoc("IDENTITY_INFO_GENDER") + m_Gender;
        }

        return sReturn;
    }

    public string GetFullName()
    {
        CheckForIdentity();
        return (string.Format("{0} {1}", m_FirstName, m_LastName));
    }

    public int GetOrderOffset()
    {
        return 0;
    }


    /// <summary>
    /// Marks the identity as picked first. A normal object stores the number through NameID,
    /// raising NameIDChanged, and loads the names from IdentityManager. The object with the special
    /// AI component keeps a fixed name and leaves NameID untouched. Localise always runs last.
    /// </summary>
    public void SetIdentity(int id)
    {
        m_HasPickedIdentity = true;

        if (gameObject.GetComponent<ValrafenAI>())
        {
            //Use hardcoded name so we don't disturb the random sequence
            m_FirstName = "Marcus";
            m_LastName = "Valrafen";
        }
        else
        {

            NameID = id;
            IdentityManager.Get().GetName(id, out m_FirstName, out m_LastName);
        }

        Localise();


    }

    void Localise()
    {

        if (m_Sex == WardrobeManager.Sex.Male)
        {
            m_MrMs = TextManager.GetLoc("GEN_MRMS_M");
            m_Gender = TextManager.GetLoc("GEN_GENDER_M");
            m_HeShe = TextManager.GetLoc("GEN_HE_SHE_M");
            m_HimHer = TextManager.GetLoc("GEN_HIM_HER_M");
            m_HisHer = TextManager.GetLoc("GEN_HIS_HER_M");
        }
        else
        {
            m_MrMs = TextManager.GetLoc("GEN_MRMS_F");
            m_Gender = TextManager.GetLoc("GEN_GENDER_F");
            m_HeShe = TextManager.GetLoc("GEN_HE_SHE_F");
            m_HimHer = TextManager.GetLoc("GEN_HIM_HER_F");
            m_HisHer = TextManager.GetLoc("GEN_HIS_HER_F");
        }
    }

    public void SetRandomIdentity()
    {
        SetIdentity(IdentityManager.GetRandomNameID(m_Sex));
    }

    /// <summary>
    /// Replaces tokens in s with this character's strings, first making sure an identity exists.
    /// With highlightName only the title and name parts are wrapped in the questTextHighlight
    /// format. Each &lt;L_...&gt; token takes the lower-cased form, so "He" gives "he". The plain
    /// tokens cannot match inside the &lt;L_...&gt; forms, because those have L_ right after the
    /// bracket. Inline gender swaps run last.
    /// </summary>
    public string FilterText(string s, bool highlightName = false)
    {
        if (! m_HasPickedIdentity)
            SetRandomIdentity();

        if (highlightName)
        {
            s = s.Replace("<MRMS>", TextManager.GetFormatOpen(TextManager.FormatType.questTextHighlight) + m_MrMs + TextManager.GetFormatClose(TextManager.FormatType.questTextHighlight));
            s = s.Replace("<FIRSTNAME>", TextManager.GetFormatOpen(TextManager.FormatType.questTextHighlight) + m_FirstName + TextManager.GetFormatClose(TextManager.FormatType.questTextHighlight));
            s = s.Replace("<LASTNAME>", TextManager.GetFormatOpen(TextManager.FormatType.questTextHighlight) + m_LastName + TextManager.GetFormatClose(TextManager.FormatType.questTextHighlight));
        }
        else
        {
            s = s.Replace("<MRMS>", m_MrMs);
            s = s.Replace("<FIRSTNAME>", m_FirstName);
            s = s.Replace("<LASTNAME>", m_LastName);
        }

        s = s.Replace("<HE_SHE>", m_HeShe);
        s = s.Replace("<L_HE_SHE>", m_HeShe.ToLower());

        s = s.Replace("<GENDER>", m_Gender);
        s = s.Replace("<L_GENDER>", m_Gender.ToLower());

        s = s.Replace("<HIM_HER>", m_HimHer);
        s = s.Replace("<L_HIM_HER>", m_HimHer.ToLower());

        s = s.Replace("<HIS_HER>", m_HisHer);
        s = s.Replace("<L_HIS_HER>", m_HisHer.ToLower());

        s = TextManager.DoInlineGenderSwaps(s, m_Sex);

        return s;
    }

    /// <summary>
    /// Same substitution as the instance version, but built from a bare name number: names and sex
    /// come from IdentityManager for id. Any sex other than Male gets the female strings. It reads
    /// no component state, so it needs no character.
    /// </summary>
    static public string FilterText(string s, int id, bool highlightName = false)
    {
        string firstName;
        string  lastName;
        
        IdentityManager.Get().GetName(id, out firstName, out lastName);

        string  mrMs        = TextManager.GetLoc("GEN_MRMS_M");
        string  gender      = TextManager.GetLoc("GEN_GENDER_M");
        string  heShe       = TextManager.GetLoc("GEN_HE_SHE_M");
        string  himHer      = TextManager.GetLoc("GEN_HIM_HER_M");
        string  hisHer      = TextManager.GetLoc("GEN_HIS_HER_M");
        WardrobeManager.Sex sex        = IdentityManager.GetGender(id);

        if (sex == WardrobeManager.Sex.Male)
        {
            mrMs = TextManager.GetLoc("GEN_MRMS_M");
            gender = TextManager.GetLoc("GEN_GENDER_M");
            heShe = TextManager.GetLoc("GEN_HE_SHE_M");
            himHer = TextManager.GetLoc("GEN_HIM_HER_M");
            hisHer = TextManager.GetLoc("GEN_HIS_HER_M");
        }
        else
        {
            mrMs = TextManager.GetLoc("GEN_MRMS_F");
            gender = TextManager.GetLoc("GEN_GENDER_F");
            heShe = TextManager.GetLoc("GEN_HE_SHE_F");
            himHer = TextManager.GetLoc("GEN_HIM_HER_F");
            hisHer = TextManager.GetLoc("GEN_HIS_HER_F");
        }

        if (highlightName)
        {
            s = s.Replace("<MRMS>", TextManager.GetFormatOpen(TextManager.FormatType.questTextHighlight) + mrMs      + TextManager.GetFormatClose(TextManager.FormatType.questTextHighlight));
            s = s.Replace("<FIRSTNAME>", TextManager.GetFormatOpen(TextManager.FormatType.questTextHighlight) + firstName + TextManager.GetFormatClose(TextManager.FormatType.questTextHighlight));
            s = s.Replace("<LASTNAME>", TextManager.GetFormatOpen(TextManager.FormatType.questTextHighlight) + lastName  + TextManager.GetFormatClose(TextManager.FormatType.questTextHighlight));
        }
        else
        {
            s = s.Replace("<MRMS>", mrMs);
            s = s.Replace("<FIRSTNAME>", firstName);
            s = s.Replace("<LASTNAME>", lastName);
        }

        s = s.Replace("<HE_SHE>", heShe);
        s = s.Replace("<L_HE_SHE>", heShe.ToLower());

        s = s.Replace("<GENDER>", gender);
        s = s.Replace("<L_GENDER>", gender.ToLower());

        s = s.Replace("<HIM_HER>", himHer);
        s = s.Replace("<L_HIM_HER>", himHer.ToLower());

        s = s.Replace("<HIS_HER>", hisHer);
        s = s.Replace("<L_HIS_HER>", hisHer.ToLower());

        s = TextManager.DoInlineGenderSwaps(s, sex);

        return s;
    }
}
