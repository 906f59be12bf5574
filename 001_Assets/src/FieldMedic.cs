/*
 * Turns the Field Medic and Leadership skill levels into stat modifiers on the same GameObject's
 * Modifiers. Awake caches Modifiers and Start creates this component's id. Start also subscribes
 * to both skills' OnSkillIncrease, so a level-up re-applies that skill's modifiers. Respawned
 * re-applies both skills. Every modifier is added under the one id from Start.
 */
using UnityEngine;

public class FieldMedic : MonoBehaviour, IRespawnable
{
    protected const int FieldMedicSkillId = 16;
    protected const int LeadershipSkillId = 31;

    private Modifiers m_Modifiers;

    private uint m_id = 0;

    // Use this for initialization
    void Start()
    {

        // The id is created in Start, so a Respawned call that arrives before Start adds modifiers
        // under 0.
        m_id = UID.CreateUniqueID();

        SkillManager.Get().GetSkillData(FieldMedicSkillId).OnSkillIncrease += OnSkillIncrease;
        SkillManager.Get().GetSkillData(LeadershipSkillId).OnSkillIncrease += OnSkillIncrease;
    }

    void Awake()
    {
        m_Modifiers = GetComponent<Modifiers>();
    }

    void OnDestroy()
    {
        // Unsubscribing is skipped while the application is quitting or when SkillManager.Get()
        // returns nothing.
        if (!Manager.ApplicationQuitting && SkillManager.Get())
        {
            SkillManager.Get().GetSkillData(FieldMedicSkillId).OnSkillIncrease -= OnSkillIncrease;
            SkillManager.Get().GetSkillData(LeadershipSkillId).OnSkillIncrease -= OnSkillIncrease;
        }
    }

    void OnSkillIncrease(SkillManager.SkillData _sData)
    {
        AssignMods(_sData.m_ID);
    }

    void UpdateMods()
    {
        AssignMods(FieldMedicSkillId);
        AssignMods(LeadershipSkillId);
    }

    /// <summary>
    /// Reads the modifiers for the skill's current level and maps each skill-specific type onto the
    /// general stat type it affects, passing 0f as the third argument. Types not listed are
    /// ignored, and without a Modifiers component nothing is added.
    /// </summary>
    void AssignMods(int _skillId)
    {
        if (m_Modifiers == null)
        {
            return;
        }

        SkillManager.SkillData skilldata = SkillManager.Get().GetSkillData(_skillId);

        ModifierData5L[] mods = skilldata.GetModifiers(skilldata.CurrentLevel);

        foreach (ModifierData5L md in mods)
        {
            switch (md.m_Type)
            {
                case ModifierType.FieldMedic_HealthOffset:
                    m_Modifiers.AddModifier(ModifierType.HealthOffset, md.m_Ammount, 0f, m_id);
                    break;
                case ModifierType.FieldMedic_HealthRegenOffset:
                    m_Modifiers.AddModifier(ModifierType.HealthRegenRate, md.m_Ammount, 0f, m_id);
                    break;
                case ModifierType.LeadershipAbilityCooldownMultiplier:
                    m_Modifiers.AddModifier(ModifierType.AbilityCooldownSpeedMultiplier, md.m_Ammount, 0f, m_id);
                    break;
                case ModifierType.LeadershipEnergyMaxOffset:
                    m_Modifiers.AddModifier(ModifierType.EnergyMaxOffset, md.m_Ammount, 0f, m_id);
                    break;
                case ModifierType.LeadershipEnergyRegenMultiplier:
                    m_Modifiers.AddModifier(ModifierType.EnergyRegenRateMultiplier, md.m_Ammount, 0f, m_id);
                    break;
            }
        }
    }

    #region IRespawnable implementation
    public void Respawned(bool _fromNetwork)
    {
        UpdateMods();
    }
    #endregion
}
