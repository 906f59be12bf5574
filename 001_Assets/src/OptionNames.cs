/*
 * Holds option field-name constants, per-group lists of those names and dictionaries of
 * localisation token prefixes used to build titles and tooltips. A variable title is looked up
 * first in Titles. Otherwise a token is built from the group's prefix and the name with a leading
 * "m_" removed, and that token is resolved through TextManager.GetLoc. Tooltips follow the same
 * path with "_TOOLTIP" appended. Group headers and group tooltips use OptionGroupTitleTokens and
 * fall back to the enum member's name. Static initialisers run in textual order, and
 * OptionGroupTitleTokens reads OptionGroupPrefix, so the prefix dictionary must stay above it.
 */
using System;
using System.Collections.Generic;


public static class OptionNames
{
    /// <summary>
    /// These strings match option field names with their "m_" prefix, which GetVarTitleToken strips
    /// when building tokens.
    /// </summary>
    public const string BrightnessSetting = "m_Brightness";
    public const string SupportTeamOption = "m_SupportTeam";
    public const string MultiplayerHostOption = "m_MPHost";
    public const string MulitplayerMatchMakerOption = "m_MPEnableMatchmaker";
    public const string MultiplayerServerName = "m_MPServerName";
    public const string MultiplayerHostPassword = "m_MPHostPassword";
    public const string MultiplayerServerPort = "m_MPPort";
    public const string SkipTutorialOption = "m_SkipTutorial";

    /// <summary>
    /// Passed to GetLoc in GetVarTitle; while it is true, the fallback that returns the raw token
    /// is not taken.
    /// </summary>
    public static readonly bool m_ShowMissingTokens = true;

    /// <summary>
    /// Several groups share a prefix. A group missing here gets its enum name as the prefix from
    /// GetOptionGroupPrefix.
    /// </summary>
    public static readonly Dictionary<OptionGroup, string> OptionGroupPrefix = new Dictionary<OptionGroup, string>()
    {
        {OptionGroup.Video, "MENU_VIDEO_"},
        {OptionGroup.VideoResolution, "MENU_VIDEO_"},
        {OptionGroup.VideoQuality, "MENU_VIDEO_"},
        {OptionGroup.VideoSsao, "MENU_VIDEO_"},
        {OptionGroup.VideoSsr, "MENU_VIDEO_"},
        {OptionGroup.VideoAntiAliasing, "MENU_VIDEO_AntiAlias"},
        {OptionGroup.CivPopulation, "MENU_OPTIONS_"},
        {OptionGroup.Dev, "MENU_OPTIONS_"},
        {OptionGroup.General, "MENU_OPTIONS_"},
        {OptionGroup.Audio, "MENU_AUDIO_"},
        {OptionGroup.GamePlay, "MENU_OPTIONS_" },
        { OptionGroup.MultiplayerOptions, "MENU_MULTIPLAYER_" },
        { OptionGroup.Subtitles, "MENU_OPTIONS_" },
    };
    /// <summary>
    /// The indexer throws if a group has no prefix, which would fail the whole static
    /// initialisation. Groups absent here, such as Video, General, Audio and GamePlay, get their
    /// enum name as the header.
    /// </summary>
    public static readonly Dictionary<OptionGroup, string> OptionGroupTitleTokens = new Dictionary<OptionGroup, string>()
    {
        {OptionGroup.VideoResolution, OptionGroupPrefix[OptionGroup.VideoResolution] + "Resolution"},
        {OptionGroup.VideoQuality, OptionGroupPrefix[OptionGroup.VideoQuality] + "Quality"},
        {OptionGroup.VideoAntiAliasing, OptionGroupPrefix[OptionGroup.VideoAntiAliasing]},
        {OptionGroup.VideoSsao, OptionGroupPrefix[OptionGroup.VideoSsao] + "SSAO"},
        {OptionGroup.VideoSsr, OptionGroupPrefix[OptionGroup.VideoSsr] + "SSR"},
        {OptionGroup.CivPopulation, OptionGroupPrefix[OptionGroup.CivPopulation] + "CivPopulation"},
        {OptionGroup.Dev, OptionGroupPrefix[OptionGroup.Dev] + "DevOptions"},
        {OptionGroup.MultiplayerOptions, OptionGroupPrefix[OptionGroup.MultiplayerOptions] + "Multiplayer"},
        {OptionGroup.Subtitles, OptionGroupPrefix[OptionGroup.Subtitles] + "Subtitles"},
    };
    /// <summary>
    /// Keys run from 0 to 6 with no gaps.
    /// </summary>
    public static readonly Dictionary<int, string> AntialiasingValueToName = new Dictionary<int, string>()
    {
        {0, "FXAA2" },
        {1, "FXAA3Console" },
        {2, "FXAA1PresetA" },
        {3, "FXAA1PresetB" },
        {4, "NFAA" },
        {5, "SSAA" },
        {6, "DLAA" },
    };
    /// <summary>
    /// Each array holds "m_"-prefixed field names and is resolved through GetVarTitle and
    /// GetToolTipText with the matching group.
    /// </summary>
    public static readonly string[] AudioOptions =
    {
        "m_MusicVolumeNew",
        "m_SfxVolumeNew",
    };

    public static readonly string[] VideoOptions =
    {
        //grouped     
        BrightnessSetting,
        "m_ResFullScreen",
        "m_VSyncEnabled",
        "m_BloomAndDirtyLens",
        "m_AnamorphicFlare",
        "m_ShadowCastersEnabled",
    };

    public static readonly string[] VideoAntiAliasingOptions =
    {
        //grouped             
        "m_AntiAlias",
    };

    public static readonly string[] VideoSsaoOptions =
    {
        //grouped
        "m_SSAOEnabled",
        "m_SSAOSecondPassEnabled",
    };

    public static readonly string[] VideoSsrOptions =
    {
        //Grouped
        "m_SSREnabled",
        "m_SSRR_LowRes",
    };

    public static readonly string[] DevOptions =
    {
        //GFX Framerate //Grouped
        "m_ShowFPS",
        "m_ShowFPSDetail",
        "m_AmplifyColourEffect",

        //GFX Effects //Grouped
        "m_RainEnabled",
        "m_GlobalFog",

                //Grouped //GFX X Ray Settings
        "m_XrayEnabled",

        //Debug colors //Grouped
        "m_ShowNavEdges",
        "m_LightAlphaEffects",

                //GFX Cheats
        "m_BigHeadMode",

                //HDR options
        "m_HDR",
        "m_HDRToneMapping",
        
    };

    public static readonly string[] GamePlayOptions =
    {
        SkipTutorialOption,
        "m_IronmanMode",
        "m_UberDamage",
        "m_RealtimeWithPause",
        SupportTeamOption
    };

    /// <summary>
    /// Related to Multiplayer
    /// </summary>
    public static readonly string[] MultiplayerOptions =
{
        MultiplayerServerName,
        MultiplayerHostPassword,
        MultiplayerServerPort
    };

    public static readonly string[] ExcludedOptions =
{
        MulitplayerMatchMakerOption,
        MultiplayerHostOption,
        "m_ShowSubtitles",
        "m_OverrideSystemLanguage",
        "m_MPPublic",
        "m_MPSteamLobbyId",
        "m_DamageEnabled",
    };

    /// <summary>
    /// Both override maps are empty as shown, so every lookup falls through to the token path. Any
    /// entry added here bypasses localisation for that name.
    /// </summary>
    public static readonly Dictionary<string, string> Titles = new Dictionary<string, string>()
    {
    };
    public static readonly Dictionary<string, string> ToolTips = new Dictionary<string, string>()
    {
    };


    /// <summary>
    /// returns a title that becomes a header like "Command Overlays" or "General"
    /// </summary>
    /// <param name="optionGroup">the group whose title is wanted</param>
    /// <returns></returns>
    public static string GetOptionGroupName(OptionGroup optionGroup)
    {
        string titleToken;
        if (OptionGroupTitleTokens.TryGetValue(optionGroup, out titleToken))
        {
            // For example, Dev resolves the token "MENU_OPTIONS_DevOptions".
            return TextManager.GetLoc(titleToken);
        }

        //No explicit expected title? Guess
        return optionGroup.ToString();
    }

    public static string GetOptionGroupToolTipText(OptionGroup optionGroup)
    {
        string titleToken;
        if (OptionGroupTitleTokens.TryGetValue(optionGroup, out titleToken))
        {
            // For example, Subtitles looks up "MENU_OPTIONS_Subtitles_TOOLTIP". Without a title
            // token the group name itself is used as the tooltip.
            return TextManager.GetLoc(titleToken + "_TOOLTIP");
        }

        //No explicit expected title? Guess
        return optionGroup.ToString();
    }

    public static string GetOptionGroupPrefix(OptionGroup optionGroup)
    {
        string prefixToken;
        if (OptionGroupPrefix.TryGetValue(optionGroup, out prefixToken))
        {
            // A group without a prefix uses its enum name, joined directly to the variable name
            // with no separator.
            return prefixToken;
        }

        //No explicit expected title? Guess
        return optionGroup.ToString();
    }

    private static string GetVarTitleToken(string variableName, OptionGroup optionGroup)
    {
        //Remove the m_ for neatness
        if (variableName.StartsWith("m_"))
        {
            // Only a single leading "m_" is removed. For example, "m_ShowFPS" in Dev becomes
            // "ShowFPS" and then "MENU_OPTIONS_ShowFPS".
            variableName = variableName.Remove(0, "m_".Length);
        }

        var prefixToken = GetOptionGroupPrefix(optionGroup);

        var titleToken = prefixToken + variableName;

        return titleToken;
    }

    public static string GetVarTitle(string _variableName, OptionGroup _optionGroup)
    {
        string title;
        if (Titles.TryGetValue(_variableName, out title))
        {
            return title;
        }

        //else  test for an existing token
        var titleToken = GetVarTitleToken(_variableName, _optionGroup);
        title = TextManager.GetLoc(titleToken, m_ShowMissingTokens);
        // The raw token is returned only when missing tokens are hidden and the lookup comes back
        // null or empty.
        if (!m_ShowMissingTokens && string.IsNullOrEmpty(title))
        {
            return titleToken;
        }

        return title;
    }

    public static string GetToolTipText(string _variableName, OptionGroup _optionGroup)
    {
        string toolTipText;
        if (ToolTips.TryGetValue(_variableName, out toolTipText))
        {
            return toolTipText;
        }

        //else  test for an existing token
        var titleToken = GetVarTitleToken(_variableName, _optionGroup) + "_TOOLTIP";

        return TextManager.GetLoc(titleToken);
    }
}
