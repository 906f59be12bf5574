using UnityEngine;
using Xunit;

// Abilities pressed as the HUD's ability button does (InputControl.ActivateAbility), in a game started as the host
// does, with the ability's record in the ability manager's list (scene 1's data) and the agent given it as an item
// gives abilities (Abilities.AddAbility).
public class AbilityTests : GameTest
{
    [Fact]
    public void PressingStealthCloaksTheAgentUntilItIsPressedAgain()
    {
        AgentAI agent = Game(new AbilityStealth.AbilityData { m_ID = 1, m_delay = AbilityDelayType.instant, m_ActiveTime = -1f });
        Ability stealth = agent.m_Abilities.GetAbility(1);

        Press(agent, 1);
        Frames(2);
        Assert.True(stealth.IsActive());
        Assert.True(agent.m_UID.m_IsCloaked && agent.m_UID.m_IgnoreMe);

        Frames(600);
        Assert.True(agent.m_UID.m_IsCloaked);
        Press(agent, 1);
        Frames(2);
        Assert.True(stealth.IsReady());
        Assert.False(agent.m_UID.m_IsCloaked);
        Assert.Empty(Thrown());
    }

    // The targets here carry no collider for the pointer's ray, so a click on one is given as the click handler
    // gives it (HandleMouseClickPrepped: AdvanceAbility with the clicked transform).
    static void Click(Ability ability, Transform target)
    {
        ability.AdvanceAbility(target);
    }

    [Fact]
    public void AMeleeBlowOnTheClickedCivilianLandsOnTheAnimationsEvent()
    {
        AgentAI agent = Game(new AbilityMeleeAttack.AbilityData { m_ID = 1, m_delay = AbilityDelayType.waitForTarget, m_Damage = 20f });
        CivilianAI civilian = UnityEngine.Object.FindObjectOfType<CivilianAI>();
        Ability melee = agent.m_Abilities.GetAbility(1);

        Press(agent, 1);
        Assert.True(melee.IsPrepped());
        Click(melee, civilian.transform);
        Frames(10);
        Assert.Equal(100f, civilian.m_Health.GetHealth());
        agent.AnimEvent("Melee");
        Assert.Equal(80f, civilian.m_Health.GetHealth());
    }

    [Fact]
    public void AHijackRefusesAnAllyAndHoldsTheClickedCivilianInItsTimeGivingItAbilitiesThatShowAndFreeIt()
    {
        AgentAI agent = Game(new AbilityHijack.AbilityData { m_ID = 1, m_delay = AbilityDelayType.waitForTarget, m_Range = 5f, m_HijackedAbilityIDs = { 2, 3 } },
            new AbilityUnHijack.AbilityData { m_ID = 2, m_delay = AbilityDelayType.instant },
            new AbilityShowInfo.AbilityData { m_ID = 3, m_delay = AbilityDelayType.instant, m_ActiveTime = -1f });
        CivilianAI civilian = UnityEngine.Object.FindObjectOfType<CivilianAI>();
        Ability hijack = agent.m_Abilities.GetAbility(1);

        Press(agent, 1);
        Click(hijack, agent.transform);
        Assert.True(hijack.IsReady());

        Press(agent, 1);
        Click(hijack, civilian.transform);
        // The hijack takes 3 s, and 2 s more for each level that the civilian needs above the soldier's.
        float time = AbilityHijack.GetHijackTime(civilian.HijackLevelRequired, agent.GetHijackerLevel());
        Frames((int)(time * 60f) - 30);
        Assert.Equal(Ability.AbilityState.activating, hijack.m_State);
        Assert.False(civilian.m_UID.m_IsHijacked);
        Frames(60);
        Assert.True(civilian.m_UID.m_IsHijacked);
        Assert.True(hijack.IsReady());

        // The civilian's own abilities, given by the hijack: its info, and its release.
        Press(civilian, 3);
        Assert.True(Manager.GetUIManager().EntityInfoController.IsPanelVisible());
        Assert.Equal(civilian.m_UID, Manager.GetUIManager().EntityInfoController.DisplayedEntity);
        Press(civilian, 2);
        Assert.False(civilian.m_UID.m_IsHijacked);
    }

    [Fact]
    public void APressCostsItsEnergyAndStartsItsCooldownAndNeedsBothAndTheWeaponItAsksFor()
    {
        AgentAI agent = Game(new AbilityShieldRecharge.AbilityData { m_ID = 1, m_delay = AbilityDelayType.instant, m_ActiveTime = 0.5f, m_EnergyCost = 30f, m_CooldownTime = 2f },
            new AbilitySuppression.AbilityData { m_ID = 2, m_delay = AbilityDelayType.waitForPosition, m_RequiresWeaponCheck = true, m_WeaponCheckMask = -1 });
        Ability recharge = agent.m_Abilities.GetAbility(1);
        Energy energy = agent.GetComponent<Energy>();
        energy.SetRegenRate(0f);

        Press(agent, 1);
        Assert.True(recharge.IsActive());
        Assert.Equal(70f, energy.EnergyValue);
        // The game's runner makes cooldowns 20 times faster: 0.1 s here.
        Until(() => recharge.IsCoolingDown(), 60);
        Assert.True(recharge.IsReady() && recharge.IsCoolingDown());
        Press(agent, 1);
        Assert.True(recharge.IsReady());
        Assert.Equal(70f, energy.EnergyValue);

        Frames(60);
        energy.SetEnergy(20f);
        Press(agent, 1);
        Assert.True(recharge.IsReady());
        energy.SetEnergy(30f);
        Press(agent, 1);
        Assert.True(recharge.IsActive());

        // The soldier holds no weapon, so the suppression that asks for one is not pressed.
        Press(agent, 2);
        Assert.True(agent.m_Abilities.GetAbility(2).IsReady());
    }

    [Fact]
    public void WhileSniperSetupIsUpOnlyTheAbilitiesItAllowsArePressed()
    {
        AgentAI agent = Game(new AbilitySniperSetup.AbilityData { m_ID = 1, m_delay = AbilityDelayType.toggle, m_ActiveTime = -1f, m_AbilitiesToAllow = new[] { 3 } },
            new AbilityStealth.AbilityData { m_ID = 2, m_delay = AbilityDelayType.instant, m_ActiveTime = -1f },
            new AbilityDrawFire.AbilityData { m_ID = 3, m_delay = AbilityDelayType.instant, m_ActiveTime = -1f });

        Press(agent, 1);
        Assert.True(agent.m_Abilities.GetAbility(1).IsActive());
        Press(agent, 2);
        Press(agent, 3);
        Assert.True(agent.m_Abilities.GetAbility(2).IsReady());
        Assert.True((agent.m_Flags & EntityFlags.DrawFire) != 0);

        Press(agent, 1);
        Assert.True(agent.m_Abilities.GetAbility(1).IsReady());
        Press(agent, 2);
        Frames(2);
        Assert.True(agent.m_UID.m_IsCloaked);
    }
}
