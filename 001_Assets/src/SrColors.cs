/*
 * Publishes a fixed set of UI colors as static properties, so any code can read them without
 * holding a styler reference. Each field points at a ColorStyler whose style id names the color.
 * Awake copies each styler's current library color into the matching static property once, along
 * with the company color array. The statics are snapshots: changing a styler's style later does
 * not update them, and when several SrColors exist, the last one to wake sets the values.
 */
using UnityEngine;

public class SrColors : MonoBehaviour {
    /// <summary>
    /// Every styler field must be assigned in the inspector, since InitializeColors reads .Color on
    /// each one without a null check.
    /// </summary>
    public ColorStyler m_PrimaryColor;
    public ColorStyler m_SecondaryColor;
    public ColorStyler m_TertiaryColor;
    public ColorStyler m_PingOffScreenEntityTrackerColor;
    public ColorStyler m_AllyOffScreenEntityTrackerColor;
    public ColorStyler m_VIPColor;
    public ColorStyler m_WeaponOutPrimary;
    public ColorStyler m_WeaponOutSecondary;
    public ColorStyler m_WeaponHolstered;
    public ColorStyler m_WeaponOutUnselected;
    public ColorStyler m_TrackerIcon;
    public ColorStyler m_CanAfford;
    public ColorStyler m_CantAfford;
    public ColorStyler m_AbilityDisabled;
    public ColorStyler m_AbilityActive;
    public ColorStyler m_AbilityCoolingDown;
    public ColorStyler m_Equippable;
    public ColorStyler m_NotEquippable;
    public ColorStyler m_ResearchInProgress;
    public ColorStyler m_ResearchPaused;
    public ColorStyler m_ResearchComplete;

    public ColorStyler m_NonControlledAgentPrimary;
    public ColorStyler m_NonControlledAgentTertiary;
    public ColorStyler m_NonControlledAgentWeaponOutPrimary;

    /// <summary>
    /// Handed over as the same array reference, so later changes to its elements show through
    /// CompanyColors.
    /// </summary>
    public Color[] m_CompanyColors;

    /// <summary>
    /// The Color properties start as (0,0,0,0), and CompanyColors starts as null, until some
    /// SrColors has woken.
    /// </summary>
    public static Color Primary { get; set; }
    public static Color Secondary { get; set; }
    public static Color Tertiary { get; set; }
    public static Color PingOffScreenEntityTrackerColor { get; set; }
    public static Color AllyOffScreenEntityTrackerColor { get; set; }
    public static Color VIP { get; set; }
    public static Color WeaponOutPrimary { get; set; }
    public static Color WeaponOutSecondary { get; set; }
    public static Color WeaponHolstered { get; set; }
    public static Color WeaponOutUnselected { get; set; }
    public static Color TrackerIcon { get; set; }
    public static Color CanAfford { get; set; }
    public static Color CantAfford { get; set; }
    public static Color AbilityDisabled { get; set; }
    public static Color AbilityActive { get; set; }
    public static Color AbilityCoolingDown { get; set; }
    public static Color Equippable { get; set; }
    public static Color NotEquippable { get; set; }
    public static Color ResearchInProgress { get; set; }
    public static Color ResearchPaused { get; set; }
    public static Color ResearchComplete { get; set; }
    public static Color[] CompanyColors { get; set; }

    public static Color NonControlledAgentPrimary { get; set; }

    public static Color NonControlledAgentTertiary { get; set; }

    public static Color NonControlledAgentWeaponOutPrimary { get; set; }

    private void Awake() {
        InitializeColors();
    }

    void InitializeColors() {
        // ColorStyler.Color queries the library with the serialized id directly, so it does not
        // depend on the stylers having run their own Awake first. It does need the color library
        // to be reachable at this point, and it ignores each styler's alpha override.
        Primary = m_PrimaryColor.Color;
        Secondary = m_SecondaryColor.Color;
        Tertiary = m_TertiaryColor.Color;
        CanAfford = m_CanAfford.Color;
        CantAfford = m_CantAfford.Color;
        PingOffScreenEntityTrackerColor = m_PingOffScreenEntityTrackerColor.Color;
        AllyOffScreenEntityTrackerColor = m_AllyOffScreenEntityTrackerColor.Color;
        VIP = m_VIPColor.Color;
        WeaponOutPrimary = m_WeaponOutPrimary.Color;
        WeaponOutSecondary = m_WeaponOutSecondary.Color;
        WeaponHolstered = m_WeaponHolstered.Color;
        WeaponOutUnselected = m_WeaponOutUnselected.Color;
        TrackerIcon = m_TrackerIcon.Color;
        AbilityActive = m_AbilityActive.Color;
        AbilityDisabled = m_AbilityDisabled.Color;
        AbilityCoolingDown = m_AbilityCoolingDown.Color;
        Equippable = m_Equippable.Color;
        NotEquippable = m_NotEquippable.Color;
        ResearchInProgress = m_ResearchInProgress.Color;
        ResearchPaused = m_ResearchPaused.Color;
        ResearchComplete = m_ResearchComplete.Color;
        CompanyColors = m_CompanyColors;

        // The colors for agents that are not controlled follow the same copy rule.
        NonControlledAgentPrimary = m_NonControlledAgentPrimary.Color;
        NonControlledAgentTertiary = m_NonControlledAgentTertiary.Color;
        NonControlledAgentWeaponOutPrimary = m_NonControlledAgentWeaponOutPrimary.Color;
    }
}
