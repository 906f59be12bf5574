/*
 * Builds the rows of an options menu list, choosing which rows to show by the current option
 * group. Each row is one of three kinds: a reflection-bound UserOptions field (FieldPropertyData
 * on DebugOptions.GetUser()), a DelegatedOption whose closures read and write a user setting, or a
 * submenu row that opens another group and shows that group's current value in braces. RefreshData
 * replaces m_OptionsList for the current group, and OptionsList builds it on first access; Count
 * and the indexer read through it to serve the list as an IListDataSource. The quality,
 * antialiasing, population and subtitle lists are built once and cached, while the other groups
 * are rebuilt on every refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The list both displays OptionData rows and supplies them to itself as their data source.
/// </summary>
public class OptionDataListUi : ItemScrollListUi<OptionData>, IListDataSource<OptionData>
{
	/// <summary>
	/// Setting this field directly does not rebuild the rows, while the OptionsGroup property
	/// setter does.
	/// </summary>
	[Tooltip("Which group of options this list displays")]
	public OptionGroup m_OptionsGroup = OptionGroup.General;

	[Tooltip("Contains apply button")]
	public PrefabButton m_ApplyButton;

	/// <summary>
	/// Read through ForceMpOn together with whether a server is running, and it stops
	/// CycleHostOption from turning hosting off.
	/// </summary>
	[Tooltip("Multiplayer hosting option is forced on")]
	public bool m_ForceMpOn;

	/// <summary>
	/// Stays null until the first RefreshData and is then replaced as a whole, so it is never
	/// edited in place.
	/// </summary>
	protected List<OptionData> m_OptionsList;

	/// <summary>
	/// Filled on first request and kept for later refreshes, so its labels stay in the language
	/// active when it was built.
	/// </summary>
	protected List<OptionData> m_VideoQualityOptions;

	protected List<OptionData> m_VideoAntialiasingOptions;

	protected List<OptionData> m_CivPopulationOptions;

	protected List<OptionData> m_SubtitleOptions;

	/// <summary>
	/// Written only by OnResolutionSelected and the setter. Nothing here applies it to the screen.
	/// </summary>
	protected Resolution m_SelectedResolution = default(Resolution);

	private INetworkManager NetworkManager
	{
		get
		{
			return Manager.ptr.NetworkManager;
		}
	}

	public OptionGroup OptionsGroup
	{
		get
		{
			return m_OptionsGroup;
		}
		set
		{
			// The field is assigned before RefreshData, because RefreshData chooses the group from
			// the field.
			m_OptionsGroup = value;
			RefreshData();
		}
	}

	protected override void ListAwake()
	{
		base.ListAwake();
		// Uses Unity's object-to-bool conversion, so the label is set only when a live apply
		// button with text exists.
		if ((bool)ApplyButtonText)
		{
			ApplyButtonText.text = TextManager.GetLoc("APPLY");
		}
	}

	public Button ApplyButton
	{
		get
		{
			// Returns null when no apply button prefab is assigned, so callers must check the
			// result.
			return (!(m_ApplyButton == null)) ? m_ApplyButton.Button : null;
		}
	}

	public Text ApplyButtonText
	{
		get
		{
			return (!(m_ApplyButton == null)) ? m_ApplyButton.ButtonText : null;
		}
	}

	public void ShowApplyButton(bool show)
	{
		// Unlike the two getters, this dereferences m_ApplyButton directly, so the button must be
		// assigned before calling it.
		m_ApplyButton.gameObject.SetActive(show);
	}

	public Resolution SelectedResolution
	{
		get
		{
			return m_SelectedResolution;
		}
		set
		{
			m_SelectedResolution = value;
		}
	}

	public List<OptionData> OptionsList
	{
		get
		{
			// Builds the rows on first access, so Count and the indexer work even if RefreshData
			// was never called.
			if (m_OptionsList == null)
			{
				RefreshData();
			}
			return m_OptionsList;
		}
	}

	public int Count
	{
		get
		{
			return OptionsList.Count;
		}
	}

	public bool ForceMpOn
	{
		get
		{
			// Hosting also counts as forced while a server is active, so a running server cannot
			// be switched off through the host cycle.
			return m_ForceMpOn || NetworkManager.IsServerActive();
		}
	}

	public OptionData this[int _index]
	{
		get
		{
			return OptionsList[_index];
		}
	}

	public void RefreshData()
	{
		// A group with no case here keeps the previous contents of m_OptionsList.
		switch (m_OptionsGroup)
		{
		case OptionGroup.Audio:
			m_OptionsList = GetAudioOptions();
			break;
		case OptionGroup.General:
			m_OptionsList = GetGeneralOptions();
			break;
		case OptionGroup.Video:
			m_OptionsList = GetVideoOptions();
			break;
		case OptionGroup.VideoResolution:
			m_OptionsList = GetVideoResolutionOptions();
			break;
		case OptionGroup.VideoAntiAliasing:
			m_OptionsList = GetVideoAntialiasingOptions();
			break;
		case OptionGroup.VideoQuality:
			m_OptionsList = GetVideoQualityOptions();
			break;
		case OptionGroup.CivPopulation:
			m_OptionsList = GetCivPopulationOptions();
			break;
		case OptionGroup.Dev:
			m_OptionsList = GetDevOptions();
			break;
		case OptionGroup.VideoSsao:
			m_OptionsList = GetSsaoOptions();
			break;
		case OptionGroup.VideoSsr:
			m_OptionsList = GetSsrOptions();
			break;
		case OptionGroup.GamePlay:
			m_OptionsList = GetGamePlayOptions();
			break;
		case OptionGroup.MultiplayerOptions:
			m_OptionsList = GetMultiplayerOptions();
			break;
		case OptionGroup.Subtitles:
			m_OptionsList = GetSubtitleOptions();
			break;
		}
	}

	private FieldInfo GetField(string fieldName)
	{
		// Type.GetField(string) finds only public fields, so a name that is non-public or
		// misspelled gives null and a warning.
		FieldInfo field = typeof(UserOptions).GetField(fieldName);
		if (field == null)
		{
			Debug.LogWarning("Could not find field info for field " + fieldName);
		}
		return field;
	}

	/// <summary>
	/// Names with no matching field are dropped, so the result can be shorter than the name array.
	/// </summary>
	private List<OptionData> GetUserOptionsFromNames(string[] optionFieldNames, OptionGroup optionGroup, FieldPropertyData.ValueChanged valueChanged = null)
	{
		List<OptionData> list = new List<OptionData>();
		foreach (string fieldName in optionFieldNames)
		{
			OptionData fieldOptionData = GetFieldOptionData(fieldName, optionGroup, valueChanged);
			if (fieldOptionData != null)
			{
				list.Add(fieldOptionData);
			}
		}
		return list;
	}

	private OptionData GetFieldOptionData(string optionFieldName, OptionGroup optionGroup, FieldPropertyData.ValueChanged valueChanged = null)
	{
		FieldInfo field = GetField(optionFieldName);
		if (field != null)
		{
			// The title and tooltip are looked up by field name and group, and the row reads and
			// writes the field on the live user options object.
			FieldPropertyData fieldPropertyData = new FieldPropertyData(OptionNames.GetVarTitle(field.Name, optionGroup), OptionNames.GetToolTipText(field.Name, optionGroup), field, DebugOptions.GetUser(), valueChanged);
			return fieldPropertyData;
		}
		return null;
	}

	public List<OptionData> GetAudioOptions()
	{
		return GetUserOptionsFromNames(OptionNames.AudioOptions, OptionGroup.Audio);
	}

	public List<OptionData> GetGeneralOptions()
	{
		List<OptionData> list = new List<OptionData>();
		// Submenu rows come first, then every displayable UserOptions field that no other group
		// claims.
		list.Add(NewSubMenuOption(OptionGroup.CivPopulation, GetCivPopulationTitleValue));
		list.Add(NewSubMenuOption(OptionGroup.Subtitles, GetSubtitleValue));
		if (Debug.isDebugBuild)
		{
			list.Add(NewSubMenuOption(OptionGroup.Dev));
		}
		FieldInfo[] fields = typeof(UserOptions).GetFields();
		foreach (FieldInfo fieldInfo in fields)
		{
			if (IsGeneralOption(fieldInfo))
			{
				list.Add(new FieldPropertyData(OptionNames.GetVarTitle(fieldInfo.Name, OptionGroup.General), OptionNames.GetToolTipText(fieldInfo.Name, OptionGroup.General), fieldInfo, DebugOptions.GetUser()));
			}
		}
		return list;
	}

	protected SubMenuOptionData NewSubMenuOption(OptionGroup optionGroup, DelegatedOption.GetterDelegate valueDelegate = null, DelegatedOption.TitleGetter titleDelegate = null)
	{
		// The value type comes from the delegate's return type, so GetCivPopulationTitleValue
		// gives string. The Dev row has no delegate, so its type is null.
		Type type = ((valueDelegate != null) ? valueDelegate.Method.ReturnType : null);
		return new SubMenuOptionData(optionGroup, OptionNames.GetOptionGroupName(optionGroup), OptionNames.GetOptionGroupToolTipText(optionGroup), valueDelegate, null, type, titleDelegate);
	}

	public List<OptionData> GetVideoOptions()
	{
		List<OptionData> list = new List<OptionData>();
		// Four submenu rows are followed by the plain video fields.
		list.Add(NewSubMenuOption(OptionGroup.VideoResolution, GetCurrentResolutionTitle));
		list.Add(NewSubMenuOption(OptionGroup.VideoQuality, GetVideoQualityTitleValue));
		list.Add(NewSubMenuOption(OptionGroup.VideoSsao, GetCurrentSsaoTitleValue));
		list.Add(NewSubMenuOption(OptionGroup.VideoAntiAliasing, GetCurrentAntialisingTitle));
		list.AddRange(GetUserOptionsFromNames(OptionNames.VideoOptions, OptionGroup.Video));
		return list;
	}

	public List<OptionData> GetVideoResolutionOptions()
	{
		List<OptionData> list = new List<OptionData>();
		Resolution[] resolutions = Screen.resolutions;
		// Each row is a bool toggle whose context is the Resolution itself, and
		// OnResolutionSelected receives that context back.
		for (int i = 0; i < resolutions.Length; i++)
		{
			Resolution resolution = resolutions[i];
			string resolutionString = GetResolutionString(resolution);
			list.Add(new DelegatedOption(resolutionString, null, IsResolutionSelected, OnResolutionSelected, typeof(bool), null, null, resolution));
		}
		// The rows appear in the reverse of the order of Screen.resolutions.
		list.Reverse();
		return list;
	}

	private List<OptionData> GetVideoQualityOptions()
	{
		if (m_VideoQualityOptions == null)
		{
			// A row is checked when the configured quality level equals its index. Its context
			// passes that same index to OnQualitySelected, and GetVideoQualityTitleValue depends
			// on index and level being equal.
			m_VideoQualityOptions = new List<OptionData>
			{
				new DelegatedOption(TextManager.GetLoc("MENU_VIDEO_QualityFastest"), null, (object x) => DebugOptions.GetConfiguredQualityLevel() == 0, OnQualitySelected, typeof(bool), null, () => TextManager.GetLoc("MENU_VIDEO_QualityFastest"), 0),
				new DelegatedOption(TextManager.GetLoc("MENU_VIDEO_QualityMedium"), null, (object x) => DebugOptions.GetConfiguredQualityLevel() == 1, OnQualitySelected, typeof(bool), null, () => TextManager.GetLoc("MENU_VIDEO_QualityMedium"), 1),
				new DelegatedOption(TextManager.GetLoc("MENU_VIDEO_QualityFantastic"), null, (object x) => DebugOptions.GetConfiguredQualityLevel() == 2, OnQualitySelected, typeof(bool), null, () => TextManager.GetLoc("MENU_VIDEO_QualityFantastic"), 2),
				new DelegatedOption(TextManager.GetLoc("MENU_VIDEO_QualityUltra"), null, (object x) => DebugOptions.GetConfiguredQualityLevel() == 3, OnQualitySelected, typeof(bool), null, () => TextManager.GetLoc("MENU_VIDEO_QualityUltra"), 3)
			};
		}
		return m_VideoQualityOptions;
	}

	private DelegatedOption GetAntialisingOption(int modeValue)
	{
		// The lambda captures modeValue, so each row is checked only when the user's
		// m_AntiAliasMode equals its own mode.
		return new DelegatedOption(GetAntialisingModeTitle(modeValue), null, (object x) => DebugOptions.GetUser().m_AntiAliasMode == modeValue, OnAntialiasingOptionSelected, typeof(bool), null, null, modeValue);
	}

	private static string GetAntialisingModeTitle(int modeValue)
	{
		// modeValue is used as an index into AntialiasingValueToName, so it must lie inside that
		// table.
		return OptionNames.GetVarTitle(OptionNames.AntialiasingValueToName[modeValue], OptionGroup.VideoAntiAliasing);
	}

	private List<OptionData> GetVideoAntialiasingOptions()
	{
		if (m_VideoAntialiasingOptions == null)
		{
			// Field rows are listed first, then the seven mode rows 0 to 6 are appended, once only
			// because of the cache check.
			m_VideoAntialiasingOptions = GetUserOptionsFromNames(OptionNames.VideoAntiAliasingOptions, OptionGroup.VideoAntiAliasing);
			m_VideoAntialiasingOptions.AddRange(new List<OptionData>
			{
				GetAntialisingOption(0),
				GetAntialisingOption(1),
				GetAntialisingOption(2),
				GetAntialisingOption(3),
				GetAntialisingOption(4),
				GetAntialisingOption(5),
				GetAntialisingOption(6)
			});
		}
		return m_VideoAntialiasingOptions;
	}

	private void OnAntialiasingOptionSelected(object value, object context)
	{
		// Only a toggle to true writes the mode, and clearing a row changes nothing. Context must
		// be the boxed int given when the row was built.
		if ((bool)value)
		{
			DebugOptions.Get().m_UserOptions.m_AntiAliasMode = (int)context;
		}
	}

	public List<OptionData> GetCivPopulationOptions()
	{
		if (m_CivPopulationOptions == null)
		{
			// The list order must equal m_PopCount values 0 to 3, because
			// GetCivPopulationTitleValue indexes this list with m_PopCount.
			m_CivPopulationOptions = new List<OptionData>
			{
				new DelegatedOption(TextManager.GetLoc("MENU_OPTIONS_CivPopulationLow"), null, (object x) => DebugOptions.Get().m_UserOptions.m_PopCount == 0, OnCivPopulationSelected, typeof(bool), null, () => TextManager.GetLoc("MENU_OPTIONS_CivPopulationLow"), 0),
				new DelegatedOption(TextManager.GetLoc("MENU_OPTIONS_CivPopulationMedium"), null, (object x) => DebugOptions.Get().m_UserOptions.m_PopCount == 1, OnCivPopulationSelected, typeof(bool), null, () => TextManager.GetLoc("MENU_OPTIONS_CivPopulationMedium"), 1),
				new DelegatedOption(TextManager.GetLoc("MENU_OPTIONS_CivPopulationHigh"), null, (object x) => DebugOptions.Get().m_UserOptions.m_PopCount == 2, OnCivPopulationSelected, typeof(bool), null, () => TextManager.GetLoc("MENU_OPTIONS_CivPopulationHigh"), 2),
				new DelegatedOption(TextManager.GetLoc("MENU_OPTIONS_CivPopulationVeryHigh"), null, (object x) => DebugOptions.Get().m_UserOptions.m_PopCount == 3, OnCivPopulationSelected, typeof(bool), null, () => TextManager.GetLoc("MENU_OPTIONS_CivPopulationVeryHigh"), 3)
			};
		}
		return m_CivPopulationOptions;
	}

	public List<OptionData> GetSubtitleOptions()
	{
		if (m_SubtitleOptions == null)
		{
			// The same index-equals-value rule applies to m_Subtitles 0 to 2, which
			// GetSubtitleValue relies on.
			m_SubtitleOptions = new List<OptionData>
			{
				new DelegatedOption(TextManager.GetLoc("MENU_OPTIONS_SubtitlesOff"), null, (object x) => DebugOptions.Get().m_UserOptions.m_Subtitles == 0, OnSubtitlesSelected, typeof(bool), null, () => TextManager.GetLoc("MENU_OPTIONS_SubtitlesOff"), 0),
				new DelegatedOption(TextManager.GetLoc("MENU_OPTIONS_SubtitlesOn"), null, (object x) => DebugOptions.Get().m_UserOptions.m_Subtitles == 1, OnSubtitlesSelected, typeof(bool), null, () => TextManager.GetLoc("MENU_OPTIONS_SubtitlesOn"), 1),
				new DelegatedOption(TextManager.GetLoc("MENU_OPTIONS_SubtitlesAuto"), null, (object x) => DebugOptions.Get().m_UserOptions.m_Subtitles == 2, OnSubtitlesSelected, typeof(bool), null, () => TextManager.GetLoc("MENU_OPTIONS_SubtitlesAuto"), 2)
			};
		}
		return m_SubtitleOptions;
	}

	private List<OptionData> GetDevOptions()
	{
		return GetUserOptionsFromNames(OptionNames.DevOptions, OptionGroup.Dev);
	}

	private List<OptionData> GetSsaoOptions()
	{
		return GetUserOptionsFromNames(OptionNames.VideoSsaoOptions, OptionGroup.VideoSsao);
	}

	private List<OptionData> GetSsrOptions()
	{
		return GetUserOptionsFromNames(OptionNames.VideoSsrOptions, OptionGroup.VideoSsr);
	}

	private List<OptionData> GetGamePlayOptions()
	{
		// The names are copied into a list so removals do not change the shared OptionNames array.
		List<string> list = OptionNames.GamePlayOptions.ToList();
		if (!Manager.ptr.BackerSupportAvailable())
		{
			// The support team option is hidden when backer support is not available.
			list.RemoveAll((string oName) => oName == "m_SupportTeam");
		}
		if (SrNetworkManager.EnableHost)
		{
			// The skip tutorial option is hidden whenever hosting is enabled.
			list.RemoveAll((string oName) => oName == "m_SkipTutorial");
		}
		return GetUserOptionsFromNames(list.ToArray(), OptionGroup.GamePlay);
	}

	private List<OptionData> GetMultiplayerOptions()
	{
		List<OptionData> list = new List<OptionData>();
		// The player name always appears. Its setter goes through the network manager instead of
		// writing the user field.
		list.Add(new DelegatedOption(TextManager.GetLoc("MULTIPLAYER_PLAYER_NAME"), TextManager.GetLoc("MULTIPLAYER_PLAYER_NAME_TOOLTIP"), (object x) => DebugOptions.GetUser().m_MPPlayerName, delegate(object value, object context)
		{
			Manager.GetNetworkManager().SetPlayerName(value as string);
		}, typeof(string)));
		// Host mode can be cycled only outside a running session.
		if (!NetworkManager.IsMultiplayerActive())
		{
			list.Add(GetCycleHostOption());
		}
		// For example, when not in a session with hosting on, the server name shows whatever the
		// matchmaker setting is. During a running server session it shows only when the matchmaker
		// is off.
		if ((!NetworkManager.IsMultiplayerActive() && DebugOptions.GetUser().m_MPHost) || (NetworkManager.IsMultiplayerServer() && !DebugOptions.GetUser().m_MPEnableMatchmaker))
		{
			list.Add(GetFieldOptionData("m_MPServerName", OptionGroup.MultiplayerOptions));
		}
		// The port is editable only before hosting, and only for local hosting without the
		// matchmaker.
		if (!NetworkManager.IsMultiplayerActive() && DebugOptions.GetUser().m_MPHost && !DebugOptions.GetUser().m_MPEnableMatchmaker)
		{
			list.Add(GetFieldOptionData("m_MPPort", OptionGroup.MultiplayerOptions));
		}
		// The password shows when preparing to host or while running a server, whatever the
		// matchmaker setting is.
		if ((!NetworkManager.IsMultiplayerActive() && DebugOptions.GetUser().m_MPHost) || NetworkManager.IsMultiplayerServer())
		{
			list.Add(GetFieldOptionData("m_MPHostPassword", OptionGroup.MultiplayerOptions));
		}
		if (NetworkManager.IsMultiplayerActive())
		{
			// Action row with no value: activating it opens the agent assignment panel.
			list.Add(new DelegatedOption(TextManager.GetLoc("AGENT_ASSIGNMENT"), null, null, null, null, delegate
			{
				Manager.GetUIManager().GetMainMenuUi().ShowAgentsAssignmentPanel();
			}));
		}
		return list;
	}

	private OptionData GetCycleHostOption()
	{
		string loc = TextManager.GetLoc("MENU_MULTIPLAYER_MPHost");
		string loc2 = TextManager.GetLoc("MENU_MULTIPLAYER_MPHost_TOOLTIP");
		// The value shows as text from GetMpHostValue, and activating the row runs CycleHostOption
		// instead of a setter.
		return new DelegatedOption(loc, loc2, GetMpHostValue, null, typeof(string), CycleHostOption);
	}

	/// <summary>
	/// Maps the host and matchmaker flags to three labels: matchmaker hosting, local hosting, or
	/// hosting disabled.
	/// </summary>
	private string GetMpHostValue(object context)
	{
		if (DebugOptions.GetUser().m_MPHost)
		{
			return ((!DebugOptions.GetUser().m_MPEnableMatchmaker) ? TextManager.GetLoc("SERVER_LIST_LOCAL") : TextManager.GetLoc("SERVER_LIST_INTERNET"));
		}
		return TextManager.GetLoc("MULTIPLAYER_HOST_DISABLED");
	}

	/// <summary>
	/// The cycle runs from off to matchmaker hosting, then local hosting, then off. With ForceMpOn,
	/// local hosting goes back to matchmaker hosting, so hosting never turns off.
	/// </summary>
	private void CycleHostOption(DelegatedOption option)
	{
		if (DebugOptions.GetUser().m_MPHost)
		{
			if (DebugOptions.GetUser().m_MPEnableMatchmaker)
			{
				DebugOptions.GetUser().m_MPEnableMatchmaker = false;
			}
			else if (ForceMpOn)
			{
				DebugOptions.GetUser().m_MPEnableMatchmaker = true;
			}
			else
			{
				DebugOptions.GetUser().m_MPHost = false;
			}
		}
		else
		{
			DebugOptions.GetUser().m_MPHost = true;
			DebugOptions.GetUser().m_MPEnableMatchmaker = true;
		}
		// A refresh is needed because the server name, port and password rows depend on the flags
		// just changed.
		RefreshData();
	}

	public void OnListModified()
	{
	}

	protected static bool CanDisplay(FieldInfo fieldInfo)
	{
		// The field must also have a type that the row element can render.
		return fieldInfo.Attributes != FieldAttributes.Static && fieldInfo.Attributes != FieldAttributes.Private && OptionDataListElementUi.CanDisplay(fieldInfo.FieldType);
	}

	protected bool IsAudioOption(FieldInfo fieldInfo)
	{
		return CanDisplay(fieldInfo) && OptionNames.AudioOptions.Contains(fieldInfo.Name);
	}

	protected bool IsGeneralOption(FieldInfo fieldInfo)
	{
		// A field counts as general when it appears in none of the named group lists and is not
		// excluded.
		return CanDisplay(fieldInfo) && !OptionNames.AudioOptions.Contains(fieldInfo.Name) && !OptionNames.VideoOptions.Contains(fieldInfo.Name) && !OptionNames.DevOptions.Contains(fieldInfo.Name) && !OptionNames.VideoSsaoOptions.Contains(fieldInfo.Name) && !OptionNames.VideoSsrOptions.Contains(fieldInfo.Name) && !OptionNames.VideoAntiAliasingOptions.Contains(fieldInfo.Name) && !OptionNames.GamePlayOptions.Contains(fieldInfo.Name) && !OptionNames.MultiplayerOptions.Contains(fieldInfo.Name) && !OptionNames.ExcludedOptions.Contains(fieldInfo.Name);
	}

	public void OnCivPopulationSelected(object value, object context)
	{
		// Only a toggle to true stores the population level taken from the row's int context.
		if ((bool)value)
		{
			DebugOptions.Get().m_UserOptions.m_PopCount = (int)context;
		}
	}

	private void OnSubtitlesSelected(object value, object context)
	{
		if ((bool)value)
		{
			DebugOptions.Get().m_UserOptions.m_Subtitles = (int)context;
		}
	}

	public void OnQualitySelected(object _value, object _context)
	{
		if ((bool)_value)
		{
			// The level is applied through DebugOptions, which the quality rows then read back
			// through GetConfiguredQualityLevel.
			DebugOptions.DoSetQualityLevel((int)_context);
		}
	}

	private string GetCurrentResolutionTitle(object context)
	{
		// Shows the selected resolution, which may differ from the current screen mode until it is
		// applied elsewhere.
		return Utils.WrapBraces(GetResolutionString(SelectedResolution));
	}

	private string GetCivPopulationTitleValue(object context)
	{
		string text;
		int popCount = DebugOptions.Get().m_UserOptions.m_PopCount;
		// The stored level indexes the option list. For example, 2 shows the High label, while a
		// value past the list, such as 7, shows "7" in braces.
		if (popCount < GetCivPopulationOptions().Count)
		{
			text = GetCivPopulationOptions()[popCount].OptionName;
		}
		else
		{
			text = popCount.ToString();
		}
		return Utils.WrapBraces(text);
	}

	private string GetSubtitleValue(object context)
	{
		string text;
		int subtitles = DebugOptions.Get().m_UserOptions.m_Subtitles;
		if (subtitles < GetSubtitleOptions().Count)
		{
			text = GetSubtitleOptions()[subtitles].OptionName;
		}
		else
		{
			text = subtitles.ToString();
		}
		return Utils.WrapBraces(text);
	}

	private string GetVideoQualityTitleValue(object context)
	{
		// Reads Unity's live quality level, while the rows check the configured level, so the two
		// can differ.
		int qualityLevel = QualitySettings.GetQualityLevel();
		if (qualityLevel < GetVideoQualityOptions().Count)
		{
			return Utils.WrapBraces(GetVideoQualityOptions()[qualityLevel].OptionName);
		}
		return Utils.WrapBraces(qualityLevel.ToString());
	}

	private string GetCurrentSsrTitleValue(object context)
	{
		if (DebugOptions.GetUser().m_SSREnabled)
		{
			string text = TextManager.GetLoc("MENU_VIDEO_SSREnabled");
			if (DebugOptions.GetUser().m_SSRR_LowRes)
			{
				text = text + " " + TextManager.GetLoc("MENU_VIDEO_SSRR_LowRes");
			}
			return Utils.WrapBraces(text);
		}
		return Utils.WrapBraces(TextManager.GetLoc("MENU_VIDEO_SSRDisabled"));
	}

	private string GetCurrentAntialisingTitle(object context)
	{
		// Shows the mode title only when antialiasing is on, and otherwise shows the disabled
		// label.
		if (DebugOptions.GetUser().m_AntiAlias)
		{
			return Utils.WrapBraces(GetAntialisingModeTitle(DebugOptions.GetUser().m_AntiAliasMode));
		}
		return Utils.WrapBraces(TextManager.GetLoc("MENU_VIDEO_AntiAliasDisabled"));
	}

	private string GetCurrentSsaoTitleValue(object context)
	{
		if (DebugOptions.GetUser().m_SSAOEnabled)
		{
			// When the second pass is enabled, its label is shown in place of the plain enabled
			// label.
			if (DebugOptions.GetUser().m_SSAOSecondPassEnabled)
			{
				return Utils.WrapBraces(TextManager.GetLoc("MENU_VIDEO_SSAOSecondPassEnabled"));
			}
			return Utils.WrapBraces(TextManager.GetLoc("MENU_VIDEO_SSAOEnabled"));
		}
		return Utils.WrapBraces(TextManager.GetLoc("MENU_VIDEO_SSAODisabled"));
	}

	private static string GetAspectAsString(Resolution resolution)
	{
		float num = (float)resolution.width / (float)resolution.height;
		// Matches within 0.01, in the order listed. For example, 1680x1050 gives 1.6 and returns
		// 16:10, 1920x1080 gives 1.777 and returns 16:9, and 2560x1080 gives 2.37, which falls
		// through to "2.4:1".
		if (Mathf.Abs(num - 1.6f) < 0.01f)
		{
			return "16:10";
		}
		if (Mathf.Abs(num - 1.25f) < 0.01f)
		{
			return "5:4";
		}
		if (Mathf.Abs(num - 5f / 3f) < 0.01f)
		{
			return "5:3";
		}
		if (Mathf.Abs(num - 4f / 3f) < 0.01f)
		{
			return "4:3";
		}
		if (Mathf.Abs(num - 16f / 9f) < 0.01f)
		{
			return "16:9";
		}
		return $"{num:0.0}:1";
	}

	private static string GetResolutionString(Resolution resolution)
	{
		// For example, 1920x1080 at 60 Hz gives "1920 x 1080 / 60Hz / 16:9".
		return $"{resolution.width} x {resolution.height} / {resolution.refreshRate}Hz / {GetAspectAsString(resolution)}";
	}

	public object IsResolutionSelected(object context)
	{
		Resolution resolution = (Resolution)context;
		// Returns a boxed bool, because the row getter delegate returns object.
		return Same(m_SelectedResolution, resolution);
	}

	public void OnResolutionSelected(object value, object context)
	{
		Resolution resolution = (Resolution)context;
		// Clearing a row leaves the selection unchanged, so some resolution always stays selected
		// once one has been chosen.
		if ((bool)value)
		{
			m_SelectedResolution = resolution;
		}
	}

	public static bool Same(Resolution res1, Resolution res2)
	{
		// Refresh rate is ignored, so every row with the same width and height shows as selected.
		return res1.width == res2.width && res1.height == res2.height;
	}
}
