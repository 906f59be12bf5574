/*
 * Loads localisation rows from an XML TextAsset into a token-keyed table and resolves tokens to
 * text in the current language, falling back to English and then to "###" markers. Awake stores
 * the singleton, picks a language from user options or the system locale, then loads the XML.
 * Static helpers reach the instance through Get, so most of them need Awake to have run first.
 * Changing language raises the shared LanguageChangedEvent. Resolved text can then be
 * post-processed to expand TRT tags, pick between inline gender options and turn HIGHLIGHT tags
 * into Unity colour markup.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

public class TextManager : MonoBehaviour {
	private const string	m_NotFoundPrefix		= "### ";
	private static TextManager _ptr					= null;
	public TextAsset		m_LocalisationXML;

	/// <summary>
	/// Converted to hex by Utils.ColorToHex to build the questTextHighlight opening tag.
	/// </summary>
	public static readonly Color TextHighlight = new Color(179/255.0f, 1, 219/255.0f);

	/// <summary>
	/// System languages missing from this map leave m_Language at whatever value it already holds.
	/// </summary>
	public static readonly Dictionary <SystemLanguage, Language> SystemLangaugeMap = new Dictionary <SystemLanguage, Language>() {
		{ SystemLanguage.English, Language.EN },
		{ SystemLanguage.Czech, Language.CZ },
		{ SystemLanguage.French, Language.FR },
		{ SystemLanguage.German, Language.GE },
		{ SystemLanguage.Italian, Language.IT },
		{ SystemLanguage.Russian, Language.RU },
		{ SystemLanguage.Spanish, Language.SP },
	};

	public static readonly CultureInfo DefaultCultureInfo = new CultureInfo("en-US");

	public static readonly Dictionary <Language, CultureInfo> LanguageCultureInfo = new Dictionary <Language, CultureInfo> {
		{ Language.EN, DefaultCultureInfo },
		{ Language.CZ, new CultureInfo("cs-CZ") },
		{ Language.FR, new CultureInfo("fr-FR") },
		{ Language.GE, new CultureInfo("de-DE") },
		{ Language.IT, new CultureInfo("it-IT") },
		{ Language.RU, new CultureInfo("ru-RU") },
		{ Language.SP, new CultureInfo("es-ES") }
	};

	public Language m_Language						= Language.EN;

	/// <summary>
	/// Enum entries left out of SupportedLanguages: id and NOTES still get translation slots, and
	/// MAX only sizes the arrays.
	/// </summary>
	protected static readonly Language[] NotLanguages = {
			Language.id, 
			Language.NOTES, 
			Language.MAX
	};

	public class LocElement {
		public string m_token;
		/// <summary>
		/// Indexed by (int)Language and sized by MAX, so every enum entry before MAX has a slot; a
		/// slot stays null when the row has no cell for it.
		/// </summary>
		public string[] m_Translations = new string[(int)Language.MAX];
	}

	/// <summary>
	/// When a token appears more than once, the first row is kept.
	/// </summary>
	private Dictionary <string, LocElement> m_FastLanguageLookup = new Dictionary <string, LocElement>();

	protected static List <Language> m_SupportedLanguages;

	protected static Action m_LanguageChangedEvent;

	/// <summary>
	/// Returns null with a warning before Awake; GetLocXML, HasToken and SetLanguage use the result
	/// directly.
	/// </summary>
	public static TextManager Get() {
		if(_ptr == null)
			Debug.LogWarning("TextManager has not been initialised yet.");
		return _ptr;
	}

    public static bool ShowMissing { get; set; }

	public static List <Language> SupportedLanguages {
		get {
			if(m_SupportedLanguages == null) {
				// Built once and cached: the enum values minus NotLanguages, which leaves EN
				// through SP.
				m_SupportedLanguages = Enum.GetValues(typeof(Language)).Cast <Language>().ToList();
				m_SupportedLanguages.RemoveAll(x => NotLanguages.Contains(x));
			}

			return m_SupportedLanguages;
		}
	}

	public Language CurrentLanguage {
		get { return m_Language; }
		set {
			// The event is raised only on an actual change, so setting the same language twice
			// notifies no one.
			if(CurrentLanguage != value) {
				m_Language = value;
				Utils.SafeInvoke(m_LanguageChangedEvent);
			}
		}
	}

	public CultureInfo CurrentCultureInfo {
		get {
			CultureInfo ret;
			// Returns the shared instance from the table, so changes made to it, such as
			// SetLanguage's currency symbol, persist for every later caller.
			return LanguageCultureInfo.TryGetValue(CurrentLanguage, out ret) ? ret : DefaultCultureInfo;
		}
	}

	public static Action LanguageChangedEvent {
		get {
			return m_LanguageChangedEvent;
		}
		set {
			// Assigning replaces every subscriber, while += reads and then writes back through
			// this pair.
			m_LanguageChangedEvent = value;
		}
	}

	public void Awake () {
		// Must come before InitLanguage, because SetLanguage reaches the instance through Get.
		_ptr = this;
		// DefaultCultureInfo is also the EN entry, so English short dates format as yyyy/MM/dd.
		DefaultCultureInfo.DateTimeFormat.ShortDatePattern = "yyyy/MM/dd";
		InitLanguage();
		LoadLocXML();
	}

	void InitLanguage() {
		var userOptions = DebugOptions.GetUser();
		// The saved code is used only when it is non-empty and the override flag is set; otherwise
		// the system locale decides.
		if(string.IsNullOrEmpty(userOptions.m_CurrentLanguage) || !userOptions.m_OverrideSystemLanguage) {
			Debug.LogFormat("Attempting to set language to system locale {0}", Application.systemLanguage);
			Language lang;
			if (SystemLangaugeMap.TryGetValue(Application.systemLanguage, out lang)) {
				SetLanguage(lang);
			}
		} else {
			SetLanguage(userOptions.m_CurrentLanguage);
		}
	}

	public void LoadLocXML() {
		var LangNames = System.Enum.GetValues(typeof(Language));
		var langNamesList = new List<string>();
		foreach(var lName in LangNames) {
			// Lower-cased so cell names match case-insensitively; position i in this list equals
			// (int)Language because the enum values run from 0 in order.
			langNamesList.Add(lName.ToString().ToLower());
		}

		// Clearing first lets this be called again to reload the table.
		m_FastLanguageLookup.Clear();
		var doc = new XmlDocument();
		doc.LoadXml(m_LocalisationXML.text);
		var rows = doc.GetElementsByTagName("row");
		foreach(XmlNode row in rows) {
			var newLocElement = new LocElement();
			newLocElement.m_token = row.Attributes["name"].Value;
			foreach(XmlNode cell in row.ChildNodes) {
				var lName = cell.Attributes["name"].Value.ToLower();
				var val = cell.InnerText;
				// For example, a cell named "fr" matches index 4, Language.FR, and cells with
				// unknown names are ignored.
				for(int i = 0; i < langNamesList.Count; i++) {
					if(langNamesList[i].Equals(lName)) {
						newLocElement.m_Translations[i] = val;
						break;
					}
				}			
			}

			if(m_FastLanguageLookup.ContainsKey(newLocElement.m_token)) {
				Debug.LogError(" duplicate key " + newLocElement.m_token + " found in localisation text");
				continue;
			}
			m_FastLanguageLookup.Add(newLocElement.m_token, newLocElement);
		}
	}

	public static void SetLanguage(Language l) {
		// The property raises the change event before the currency symbol below is set on that
		// language's culture.
		Get().CurrentLanguage = l;
		Get().CurrentCultureInfo.NumberFormat.CurrencySymbol = "$";
	}

	public static string GetLoc(string token, bool checkExists=true, bool allowBlank=false) {
		return GetLoc(token, GetLanguage(), checkExists, allowBlank);
	}

	public static string GetLoc(string token, Language lan, bool checkExists=true, bool allowBlanks=false) {
		var ret = GetLocXML(token, lan, checkExists, allowBlanks);
		// When the debug option is on, every result, markers included, is wrapped in the red bold
		// warning markup.
		if(DebugOptions.Get() != null && DebugOptions.Get().m_DisplayLocalisedText) {
			ret = (GetFormatOpen(FormatType.warning) + ret + GetFormatClose(FormatType.warning));
		}
		return ret;
	}

	public static Language GetLanguage() {
		var l = Language.EN;
		// Unlike the other static helpers, this returns EN when no instance exists; the local
		// shadows the static field.
		var _ptr = Get();
		if(_ptr != null) {
			l = _ptr.CurrentLanguage;
		}

		return l;
	}

	static Language GetFallBackLanguage() {
		// easy place to adapt to different fallback languages later on.
		return Language.EN;
	}

	static string GetLocXML(string token, Language lan, bool checkExists=true, bool allowBlanks=false) {
		var textManager = Get();
		return textManager.GetLocXMLpublic(token, lan, checkExists, allowBlanks);
	}

	/// <summary>
	/// With FR blank and EN "Hi", FR gives "Hi". With allowBlanks it gives "". With both blank and
	/// checkExists it gives "### tok". An unknown token gives "### TOKEN NOT FOUND: tok", or ""
	/// without checkExists.
	/// </summary>
	public string GetLocXMLpublic(string token, Language lan, bool checkExists=true, bool allowBlanks=false) {
		var ret = string.Empty;
		LocElement locEle;
		
		if(m_FastLanguageLookup.TryGetValue(token, out locEle)) {
			ret = locEle.m_Translations[(int)lan];
			if(string.IsNullOrEmpty(ret)) {			 
				if(allowBlanks)
					return string.Empty;

				// For English itself there is no further fallback.
				if(lan != GetFallBackLanguage()) { //then try the english version.
					ret = locEle.m_Translations[(int)GetFallBackLanguage()];
				}

				if(ret == null || ret.Length == 0) {
					ret = checkExists ? m_NotFoundPrefix + token : string.Empty;
				}
			}
		} else if(checkExists) {
			ret = GetTokenNotFound(token);
		}
		return ret;
	}

	static string GetTokenNotFound(string token) {
		return "### TOKEN NOT FOUND: " + token;
	}

	public enum FormatType {
		warning,
		questTextHighlight,
	}

	public static string FormatString(string str, FormatType f) {
		// For example, FormatString("x", warning) gives "<color=#dd1111ff><b>x</b></color>".
		return GetFormatOpen(f) + str + GetFormatClose(f);
	}

	public static string GetFormatOpen(FormatType f) {
		switch(f) {
			case FormatType.warning:
				return "<color=#dd1111ff><b>";
			case FormatType.questTextHighlight:
				return "<color=#" + Utils.ColorToHex(TextHighlight) + ">";
			default:
				return string.Empty;
		}
	}

	public static string GetFormatClose(FormatType f) {
		switch(f) {
			case FormatType.warning:
				return "</b></color>";
			case FormatType.questTextHighlight:
				return "</color>";
			default:
				return string.Empty;
		}
	}

	/// <summary>
	/// Each class tag takes that agent's current sex. GENDER tags are left for the overload that
	/// receives a sex.
	/// </summary>
	public static string GenericFiltering(string str) {
		str = DoAgentGenderInlineSwaps(str, AgentAI.AgentClass.Soldier);
		str = DoAgentGenderInlineSwaps(str, AgentAI.AgentClass.Support);
		str = DoAgentGenderInlineSwaps(str, AgentAI.AgentClass.Assassin);
		str = DoAgentGenderInlineSwaps(str, AgentAI.AgentClass.Hacker);
		str = str.Replace("<HIGHLIGHT>", GetFormatOpen(FormatType.questTextHighlight));
		str = str.Replace("</HIGHLIGHT>", GetFormatClose(FormatType.questTextHighlight));

		return str;
	}

	// Applying gender inline substitutions to locs
	public static string GenericFiltering(string str, WardrobeManager.Sex gender) {
		str = GenericFiltering(str);
		str = DoInlineGenderSwaps(str, gender);
		return str;
	}

	public static string GenericFiltering(string str, AgentAI.AgentClass agentClass) {
		return GenericFiltering(str, AgentAI.AgentGender(agentClass));
	}

	public static string GetLocAndFilter(string token, AgentAI.AgentClass agentClass, params object[] args) {
		var loc = GetLoc(token);
		// Formatting runs before filtering, so arguments may carry tags that are then filtered,
		// and braces in the localised text must be valid format items.
		var newLoc = string.Format(loc, args);
		return GenericFiltering(newLoc, agentClass);
	}

	/// <summary>
	/// Handles tags such as "&lt;HACKER?his:her&gt;", which gives "her" for a female hacker.
	/// Soldier and any unlisted class use SOLDIER, and Male is assumed when no agent is found.
	/// </summary>
	private static string DoAgentGenderInlineSwaps(string str, AgentAI.AgentClass c) {
		var style = "<SOLDIER?";
		var sex = WardrobeManager.Sex.Male;
		// default
		var ai = AgentAI.GetAgent(c);
		if(ai != null)
			sex = ai.m_Wardrobe.m_Sex;
		switch(c) {
			case AgentAI.AgentClass.Support:
				style = "<SUPPORT?";
				break;
			case AgentAI.AgentClass.Assassin:
				style = "<INFILTRATOR?";
				break;
			case AgentAI.AgentClass.Hacker:
				style = "<HACKER?";
				break;
		}

		while(str.Contains(style)) {
			var startIndex = str.IndexOf(style);
			if(startIndex > -1) {
				var endIndex = str.IndexOf(">", startIndex);
				// IndexOf returns -1 when no closing '>' exists, which is the only way endIndex
				// can fall below startIndex.
				if(endIndex < startIndex) {
					Debug.LogError("No end to " + style + " tag: " + str);
					return str;
				}
				var fullMatch = str.Substring(startIndex, endIndex - startIndex + 1);
				var replacement = str.Substring(startIndex + style.Length, endIndex - startIndex - style.Length);
				// On any malformed tag the string is returned with the tags before it already
				// swapped.
				if(!replacement.Contains(":")) {
					Debug.LogError("No end to \":\" in inline gender tag: " + str);
					return str;
				}
				// Exactly one colon is required, so "<GENDER?a:b:c>" is rejected.
				var subs = replacement.Split(new []{':'});
				if(subs.Length != 2) {
					Debug.LogError("Inline gender tag does not have 2 options: " + str);
					return str;
				}
				if(sex == WardrobeManager.Sex.Female) {
					replacement = subs[1];
				} else {
					replacement = subs[0];
				}
				// Replaces every identical copy of the tag at once, and the loop then looks for
				// the next different one.
				str = str.Replace(fullMatch, replacement);
			}
		}
		return str;
	}

	internal static bool HasToken(string token) {
		TextManager textManager = Get ();
		return textManager.m_FastLanguageLookup.ContainsKey (token);
	}

	public static void SetLanguage(string languageCode) {
		try {
			// Enum.Parse is case-sensitive here: "FR" works and "fr" throws. Numeric text such as
			// "2" also parses. id, NOTES and MAX parse but are rejected below.
			var lang = (Language)System.Enum.Parse(typeof(Language), languageCode);
			if(SupportedLanguages.Contains(lang)) {
				SetLanguage(lang);
			} else {
				Debug.LogError("Invalid language code specified " + languageCode);
			}
		} catch (ArgumentException) {
			Debug.LogError("Invalid language code specified " + languageCode);
		}
	}

	// transform input into output (maybe expanding loc tokens claptrap beep boop)
	public static string TranslateText(string input) {
		var str = input;
		var tagName = "TRT";
		// For example, "Go <TRT>MENU</TRT>!" becomes "Go " + GetLoc("MENU") + "!" in the current
		// language.
		return ProcessTags(str, tagName, x => GetLoc(x));
	}

	protected static string ProcessTags(string input, string tagName, Func<string, string> converter) {
		// match multiples of "<tagName>token</tagName>" and replace with GetLoc(token)
		var sb = new StringBuilder(input.Length);
		// surrounding regex with () brackets creates a capture group, which in this case means we can find the token.
		var pattern = string.Format("<{0}>(.*?)</{0}>", tagName);
		var matches = Regex.Matches(input, pattern);
		var nextStartIndex = 0;
		foreach(Match m in matches) {
			// Copies the text between the previous match and this one unchanged; the final Append
			// copies the tail.
			sb.Append(input.Substring(nextStartIndex, m.Index - nextStartIndex));
			var token = m.Groups[1].Value;
			var processed = converter(token);
			sb.Append(processed);
			nextStartIndex = m.Index + m.Length;
		}
		sb.Append(input.Substring(nextStartIndex, input.Length - nextStartIndex));
		return sb.ToString();
	}

	public static string DoInlineGenderSwaps(string str, WardrobeManager.Sex sex) {
		var style = "<GENDER?";

		while(str.Contains(style)) {
			var startIndex = str.IndexOf(style);
			if(startIndex > -1) {
				var endIndex = str.IndexOf(">", startIndex);
				if(endIndex < startIndex) {
					Debug.LogError("No end to <GENDER? tag: " + str);
					return str;
				}
				var fullMatch = str.Substring(startIndex, endIndex - startIndex + 1);
				var replacement = str.Substring(startIndex + style.Length, endIndex - startIndex - style.Length);
				if(!replacement.Contains(":")) {
					Debug.LogError("No end to \":\" in inline gender tag: " + str);
					return str;
				}
				var subs = replacement.Split(new []{':'});
				if(subs.Length != 2) {
					Debug.LogError("Inline gender tag does not have 2 options: " + str);
					return str;
				}
				// Any sex other than Female takes the first option.
				if(sex == WardrobeManager.Sex.Female) {
					replacement = subs[1];
				} else {
					replacement = subs[0];
				}
				str = str.Replace(fullMatch, replacement);
			}
		}
		return str;
	}

	/// <summary>
	/// The order matters: the values index m_Translations, LoadLocXML matches cells by position,
	/// and MAX must stay last as the array size.
	/// </summary>
	public enum Language {
		id,     //invalid language
		NOTES,  //NOTES
		EN, //English
		CZ, //Czech
		FR, //French
		GE, //German
		IT, //Italian
		RU, //Russian
		SP, //Spanish
		MAX
	};
}
