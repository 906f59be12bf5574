/*
 * Computes an agent's effective stats under sets of modifiers and builds a text summary comparing
 * the selected clone source with the agent's current state. AiStats.GetAppliedStats builds a
 * temporary Modifiers object from the agent's default modifiers plus any extras. It reads six
 * stats from Health, Energy, the agent and weapon accuracy, then destroys that object.
 * CloneableInfoUi holds the selected cloneable id and the agent; changing either rebuilds the name
 * and summary, and a new id also scrolls the view to the top. The FormatDelta helpers emit one
 * line per stat that differs and nothing for a stat that is unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plain snapshot of six derived stats, holding no reference back to the agent.
/// </summary>
public class AiStats
{
    public float m_Health;
    public float m_Speed;
    public float m_HealthRegen;
    public float m_Accuracy;
    public float m_Energy;
    public float m_EnergyRegen;
    
    public static AiStats GetAppliedStats(AgentAI agentAi, System.Collections.Generic.List<ModifierData5L> modifierDatas = null)
    {
        Modifiers modifiers = Modifiers.InstantiateModifiers();
        modifiers.AddModifiers(agentAi.m_Modifiers.m_DefaultModifiers, 0);

        // With no extra list, the stats reflect only the agent's default modifiers.
        if (modifierDatas != null)
        {
            modifiers.AddModifiers(modifierDatas.ToArray(), 0);
        }

        Health health = agentAi.GetComponent<Health>();
        Energy energy = agentAi.GetComponent<Energy>();
        var actualStats = new AiStats
        {
            m_Health = health.GetMaxHealth(modifiers),
            m_Speed = agentAi.GetSpeedAdjust(modifiers),
            m_HealthRegen = health.GetRegenerateAmount(modifiers),
            m_Accuracy = Weapon.GetAccuracy(modifiers, 1f),
            m_Energy = energy.GetMaxEnergy(modifiers),
            m_EnergyRegen = energy.GetEnergyRegenRate(modifiers, true, true)
        };

        // The Modifiers object exists only for this calculation and is destroyed once the float
        // values have been copied out.
        Manager.Destroy(modifiers.gameObject);
        return actualStats;
    }
}

public class CloneableInfoUi:MonoBehaviour
{
    public UnityEngine.UI.Text m_CloneableName;
    public AutoTyper m_CloneableDetail;
    public ScrollRect m_ScrollRect;

    public PrefabButton m_AssignButton;

    private AgentAI m_AgentAi;

    /// <summary>
    /// -1 means no cloneable is selected; UpdateDetails then blanks both the name and the detail
    /// text.
    /// </summary>
    private int m_SelectedClonableId = -1;

    public ScrollRect ScrollRect
    {
        // Unity's overloaded != makes a destroyed reference count as missing too, which triggers a
        // new lookup among children, including inactive ones.
        get { return m_ScrollRect != null ? m_ScrollRect : m_ScrollRect = gameObject.GetComponentInChildren<ScrollRect>(true); }
    }

    public Button AssignButton => m_AssignButton.Button;

    public void SetSelectedCloneId(int selectedCloneId)
    {
        // Selecting the same id again causes neither a scroll reset nor a rebuild.
        if (!Equals(selectedCloneId, m_SelectedClonableId))
        {
            m_SelectedClonableId = selectedCloneId;
            OnDataChanged();
        }
    }

    private void OnDataChanged()
    {
        if (ScrollRect != null)
        {
            ScrollRect.verticalNormalizedPosition = 1;
        }

        UpdateDetails();
    }

    public void SetAgent(AgentAI agentAi)
    {
        m_AgentAi = agentAi;
        // Changing the agent rebuilds the text but leaves the scroll position where it is.
        UpdateDetails();
    }

    /// <summary>
    /// Fetched from the clone manager on each access rather than cached.
    /// </summary>
    public CloneableData SelectedClonableData => CloneManager.Get().GetCloneableData(m_SelectedClonableId);

    public void UpdateDetails()
    {
        if (m_SelectedClonableId == -1)
        {
            m_CloneableName.text = string.Empty;
            m_CloneableDetail.Text = string.Empty;
        }
        else
        {
            m_CloneableName.text = CloneManager.GetCloneName(SelectedClonableData);
            m_CloneableDetail.Text = GetCloneSummary();
        }
    }

    private static string FormatDelta(ModifierTypes.ModifierTypeInfo modifierTypeInfo, string valueFormat, float value, float otherValue)
    {
        // Equal values produce no line, which lets GetCloneSummary detect that nothing changed.
        if (value == otherValue)
        {
            return string.Empty;
        }

        var formattedDiff = string.Format(valueFormat, modifierTypeInfo.FormatDelta(value, otherValue, false));
        // Every stat line has the form "> text" followed by a newline, so lines can be
        // concatenated directly.
        return string.Format("> {0}\n", formattedDiff);
    }

    private static string FormatDelta(ModifierType modifierType, string valueFormat, float value, float otherValue)
    {
        if (ModifierTypes.FormatSpecs.TryGetValue(modifierType, out var typeInfo))
        {
            return FormatDelta(typeInfo, valueFormat, value, otherValue);
        }

        // Without a format spec for the type, the raw current value is returned with no prefix, no
        // newline and no equality check.
        return value.ToString();
    }

    private static string FormatDeltaComparison(ModifierType modifierType, string deltaFormatString, string valueFormatString, float value, float compValue1, float compValue2)
    {
        if (ModifierTypes.FormatSpecs.TryGetValue(modifierType, out var typeInfo))
        {
            return FormatDeltaComparison(typeInfo, deltaFormatString, valueFormatString, value, compValue1, compValue2);
        }

        return value.ToString();
    }

    /// <summary>
    /// For example, a candidate max health of 120 against current 100 and applied 110 gives one
    /// line with both deltas. A candidate of 110 against 100 and 110 gives a plain delta against
    /// 100, and 100 against 100 and 100 gives nothing.
    /// </summary>
    private static string FormatDeltaComparison(ModifierTypes.ModifierTypeInfo modifierTypeInfo, string deltaFormatString, string valueFormatString, float value, float compValue1, float compValue2)
    {
        // Nothing is shown when the candidate matches both the base stats and the currently
        // applied clone stats.
        if (value == compValue1 && value == compValue2)
        {
            return string.Empty;
        }

        // When only the base value differs, the single-delta path and plain format are used
        // instead of the with-delta format.
        if (value == compValue2)
        {
            // no change relative to compValue2
            return FormatDelta(modifierTypeInfo, valueFormatString, value, compValue1);
        }

        // The first delta is measured against the base stats and the second against the applied
        // clone; only the second passes true to FormatDelta.
        var formattedDiff = string.Format(deltaFormatString,
            modifierTypeInfo.FormatDelta(value, compValue1, false),
            modifierTypeInfo.FormatDelta(value, compValue2, true)
        );
        return string.Format("> {0}\n", formattedDiff);
    }

    private string GetCloneSummary()
    {
        var summary = string.Empty;

        // With no agent set, only the filtered empty string is returned.
        if (m_AgentAi != null)
        {
            string currentChangesSummary = string.Empty;

            // Get various stats
            AiStats actualStats = AiStats.GetAppliedStats(m_AgentAi);
            // actualStats uses the default modifiers only, while appliedCloneStats adds the
            // agent's CloneModifiers, so their difference is what the assigned clone contributes.
            AiStats appliedCloneStats = AiStats.GetAppliedStats(m_AgentAi, m_AgentAi.CloneModifiers);

            // If the selected cloneable is already the agent's next clone, each line shows what it
            // adds over the base stats. Otherwise each line compares it with both the base stats
            // and the currently assigned clone.
            if (m_AgentAi.NextCloneableId == m_SelectedClonableId)
            {
                // currently applied
                summary += TextManager.GetLoc("CURRENT_STATS");
                summary += "\n";

                currentChangesSummary += FormatDelta(ModifierType.HealthOffset,
                    TextManager.GetLoc("STAT_MAX_HEALTH"),
                    appliedCloneStats.m_Health, actualStats.m_Health
                );
                currentChangesSummary += FormatDelta(ModifierTypes.SpeedAdjustAsBonus,
                    TextManager.GetLoc("STAT_SPEED"),
                    appliedCloneStats.m_Speed, actualStats.m_Speed
                );
                currentChangesSummary += FormatDelta(ModifierType.HealthRegenRate,
                    TextManager.GetLoc("STAT_HEALTH_REGEN"),
                    appliedCloneStats.m_HealthRegen, actualStats.m_HealthRegen
                );
                currentChangesSummary += FormatDelta(ModifierType.AccuracyModifier,
                    TextManager.GetLoc("STAT_ACCURACY"),
                    appliedCloneStats.m_Accuracy, actualStats.m_Accuracy
                );
                currentChangesSummary += FormatDelta(ModifierType.EnergyMaxOffset,
                    TextManager.GetLoc("STAT_ENERGY"),
                    appliedCloneStats.m_Energy, actualStats.m_Energy
                );
                currentChangesSummary += FormatDelta(ModifierType.EnergyRegenRate,
                    TextManager.GetLoc("STAT_ENERGY_REGEN"),
                    appliedCloneStats.m_EnergyRegen, actualStats.m_EnergyRegen
                );
            }
            else
            {
                // A third stat set is computed from the selected cloneable's copied modifiers on
                // top of the defaults.
                AiStats selectedCloneStats = AiStats.GetAppliedStats(m_AgentAi, SelectedClonableData.CopyModifiers());

                // currently selected clone can be applied
                summary += TextManager.GetLoc("APPLIED_STATS");
                summary += "\n";

                currentChangesSummary += FormatDeltaComparison(ModifierType.HealthOffset,
                    TextManager.GetLoc("STAT_MAX_HEALTH_WITH_DELTA"),
                    TextManager.GetLoc("STAT_MAX_HEALTH"),
                    selectedCloneStats.m_Health, actualStats.m_Health, appliedCloneStats.m_Health);
                currentChangesSummary += FormatDeltaComparison(ModifierTypes.SpeedAdjustAsBonus,
                    TextManager.GetLoc("STAT_SPEED_WITH_DELTA"),
                    TextManager.GetLoc("STAT_SPEED"),
                    selectedCloneStats.m_Speed, actualStats.m_Speed, appliedCloneStats.m_Speed);
                currentChangesSummary += FormatDeltaComparison(ModifierType.HealthRegenRate,
                    TextManager.GetLoc("STAT_HEALTH_REGEN_WITH_DELTA"),
                    TextManager.GetLoc("STAT_HEALTH_REGEN"),
                    selectedCloneStats.m_HealthRegen, actualStats.m_HealthRegen, appliedCloneStats.m_HealthRegen);
                currentChangesSummary += FormatDeltaComparison(ModifierType.AccuracyModifier,
                    TextManager.GetLoc("STAT_ACCURACY_WITH_DELTA"),
                    TextManager.GetLoc("STAT_ACCURACY"),
                    selectedCloneStats.m_Accuracy, actualStats.m_Accuracy, appliedCloneStats.m_Accuracy);
                currentChangesSummary += FormatDeltaComparison(ModifierType.EnergyMaxOffset,
                    TextManager.GetLoc("STAT_ENERGY_WITH_DELTA"),
                    TextManager.GetLoc("STAT_ENERGY"), selectedCloneStats.m_Energy,
                    actualStats.m_Energy, appliedCloneStats.m_Energy);
                currentChangesSummary += FormatDeltaComparison(ModifierType.EnergyRegenRate,
                    TextManager.GetLoc("STAT_ENERGY_REGEN_WITH_DELTA"),
                    TextManager.GetLoc("STAT_ENERGY_REGEN"),
                    selectedCloneStats.m_EnergyRegen, actualStats.m_EnergyRegen, appliedCloneStats.m_EnergyRegen);
            }

            // Every stat matched, so the localized NONE text stands in for the list.
            if (currentChangesSummary.Length == 0)
            {
                // no changes in various stats
                summary += TextManager.GetLoc("NONE");
            }
            else
            {
                summary += currentChangesSummary;
            }

            // The degrading warning, set apart by blank lines, is added only for a cloneable that
            // is not yet the agent's next clone.
            if (m_AgentAi.NextCloneableId != m_SelectedClonableId)
            {
                summary += "\n\n\n\n" + TextManager.FormatString(
                               TextManager.GetLoc("CLONE_WARNING_DEGRADING"),
                               TextManager.FormatType.warning);
            }
        }

        return TextManager.GenericFiltering(summary);
    }

    private void OnEnable()
    {
        // Rebuilds on every enable, so the text reflects changes made while the panel was
        // inactive.
        UpdateDetails();
    }
}
