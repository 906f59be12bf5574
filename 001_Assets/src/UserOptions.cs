/*
 * Holds the player's settings as one serializable object covering graphics effects, display mode,
 * gameplay toggles, key remaps, audio and brightness levels, language, and multiplayer details.
 * Many flags start at true through field initializers, so a new instance begins with most effects
 * on. Three multiplayer flags are kept out of binary and XML serialization, so they are never
 * stored and come back as false. Attributes from AdvancedInspector mark each field for inspector
 * display, some with value ranges or string lengths.
 */
using AdvancedInspector;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

[Serializable]
[AdvancedInspector]
[Expandable]
public class UserOptions
{
    public int m_Version;

    [Inspect]
    public bool m_SSAOSecondPassEnabled;

    [Inspect]
    public bool m_SSRR_LowRes;

    [Inspect]
    public int m_ResWidth;

    [Inspect]
    public int m_ResHeight;

    [Inspect]
    public bool m_ResFullScreen;

    [Inspect]
    public bool m_VSyncEnabled;

    [Inspect]
    public bool m_BigHeadMode; // do not use

    [Inspect]
    public bool m_ShowHitText;

    [Inspect]
    public bool m_IronmanMode;

    [Inspect]
    public bool m_UberDamage;

    [Inspect]
    public bool m_RealtimeWithPause;

    [Inspect]
    public bool m_SupportTeam;

    [Inspect]
    public bool m_ShowNavEdges;

    [Inspect]
    public int m_PopCount;

    [Inspect]
    public bool m_SyncGameCameraToMap;

    [Inspect]
    public int m_AntiAliasMode;

    [InspectAttribute]
    public bool m_InvertCameraPan;

    [InspectAttribute]
    public bool m_SkipTutorial;

    [InspectAttribute]
    public bool m_OverrideSystemLanguage;
    
    [Inspect]
    public bool m_SSREnabled = true;

    [Inspect]
    public bool m_SSAOEnabled = true;

    [Inspect]
    public bool m_HDR = true;

    [Inspect]
    public bool m_HDRToneMapping = true;

    [Inspect]
    public bool m_BloomAndDirtyLens = true;

    [Inspect]
    public bool m_AnamorphicFlare = true;

    [Inspect]
    public bool m_AmplifyColourEffect = true;

    [Inspect]
    public bool m_AntiAlias = true;

    [Inspect]
    public bool m_ShowFPS = true;

    [Inspect]
    public bool m_RainEnabled = true;

    [Inspect]
    public bool m_ShadowCastersEnabled = true;

    [Inspect]
    public bool m_MMapEnabled = true;

    [Inspect]
    public bool m_GlobalFog = true;

    [Inspect]
    public bool m_DamageEnabled = true;

    [Inspect]
    public bool m_EnableAutoYaw = true;

    [Inspect]
    public bool m_XrayEnabled = true;

    [Inspect]
    public bool m_LightAlphaEffects = true;

    [Inspect]
    public bool m_ScrollWithMouseAtEdge = true;

    [Inspect]
    public List<KeyRemap> m_Keys = new List<KeyRemap>();

    /// <summary>
    /// The 0 to 1 range applies to the music level, sound effects level and brightness alike.
    /// </summary>
    [Inspect, RangeValue(0, 1)]
    public float m_MusicVolumeNew = 1f;

    [Inspect, RangeValue(0, 1)]
    public float m_SfxVolumeNew = 1f;

    [Inspect]
    public bool m_ShowFPSDetail = true;

    [Inspect]
    public bool m_ShowAbilityShortcuts = true;

    [Inspect, RangeValue(0, 1)]
    public float m_Brightness = 0.5f;

    /// <summary>
    /// Stored as the enum name text rather than the enum value.
    /// </summary>
    [Inspect]
    public string m_CurrentLanguage = TextManager.Language.EN.ToString();
    
    #region Multiplayer Settings

    [Inspect]
    [StringLength(Length = 16)]
    public string m_MPHostPassword = string.Empty;

    /// <summary>
    /// NonSerialized and XmlIgnore keep this flag out of saved data, and the same holds for the two
    /// flags below.
    /// </summary>
    [Inspect]
    [NonSerialized, XmlIgnore]
    public bool m_MPPublic = false;

    [Inspect]
    [NonSerialized, XmlIgnore]
    public bool m_MPHost = false;

    [Inspect]
    [NonSerialized, XmlIgnore]
    public bool m_MPEnableMatchmaker = false;

    [Inspect]
    [StringLength(Length = 64)]
    public string m_MPPlayerName = null;

    /// <summary>
    /// Defaults to the machine's name when an instance is created.
    /// </summary>
    [StringLength(Length = 32)]
    [Inspect]
    public string m_MPServerName = System.Environment.MachineName;

    /// <summary>
    /// Held as text, not as a number.
    /// </summary>
    [Inspect]
    [StringLength(Length = 6)]
    public string m_MPPort = null;

    [Inspect]
    public bool m_MPShowPlayerNames = true;

    [Inspect]
    public int m_Subtitles = 2;

    #endregion // Multiplayer Settings
}
