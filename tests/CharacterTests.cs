using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Scene 1's characters doing what their kind does, in a single-player game started as the host does with the level's
// beacon where the soldier spawns and, where a test needs one, a police compound (the level's ground and its tile map's
// areas).
public class CharacterTests : GameTest
{
    // The corporation's drone before the soldier, at its flying height (the stand-in's physics, which would lift an idle
    // drone, is not simulated), is shot at and shoots back with its rifle.
    [Fact]
    public void ADroneShotAtByAnAgentShootsBack()
    {
        AgentAI agent = CombatTests.Armed(StartWithTheLevel(_ => CityAiTests.PlaceCompound(GroupID.Police)));
        AIEntity drone = CombatTests.Enemy("DronePrefab", agent.transform.position + Vector3.forward * 16f, Vector3.back);
        drone.transform.position += Vector3.up * 3f;
        Manager.GetInputControl().SendShootCommand(drone.m_UID, agent.m_UID);
        Assert.True(Until(() => agent.m_Health.GetHealth() < agent.m_Health.GetMaxHealth(agent.m_Modifiers)));
        Assert.True(drone.GetWeapon().BulletsHit > 0);
        Assert.Empty(Thrown());
    }

    // A second agent brought to the beacon revives the soldier, knocked out by a blow past its health: the player selects
    // it with a click and right-clicks the soldier.
    [Fact]
    public void AnAgentKnockedOutIsRevivedByAnotherOnARightClick()
    {
        RelayBeacon beacon = null;
        AgentAI agent = StartWithTheLevel(b => beacon = b);
        AIWorld.Get().SpawnAgentsAt(new[] { AgentAI.AgentClass.Support }, beacon);
        AgentAI support = AgentAI.GetAgent(AgentAI.AgentClass.Support);
        // It joins the network in the next frames (the player's commands name it by its network id).
        Frames(2);
        agent.m_Health.Do_damage(new Damage_data(WeaponAmmoType.standard, 500f, 0f, null, 0f, 0f, Vector3.zero, null), true);
        Assert.True(agent.m_Health.is_alive && !agent.m_Health.is_concious);
        ClickAt(support.transform.position);
        ClickAt(agent.transform.position, PointerEventData.InputButton.Right);
        Assert.NotNull(support.m_Stack.Find<StateReviveTarget>());
        Assert.True(Until(() => agent.m_Health.is_concious));
        Assert.Empty(Thrown());
    }

    // The soldier goes out of view and back while its interface is switched off and on again: it shows its tracker.
    [Fact]
    public void AnAgentBackInViewAfterItsInterfaceWasSwitchedOffAndOnShowsItsTracker()
    {
        AgentAI agent = StartWithTheLevel(null);
        UIEntityInterface ui = agent.GetComponent<UIEntityInterface>();
        Frames(30);
        ui.enabled = false;
        ui.IOnBecameInvisible();
        ui.enabled = true;
        ui.IOnBecameVisible();
        Frames(2);
        Assert.Contains(Object.FindObjectsOfType<EntityTrackerUi>(), t => t.name.EndsWith("_" + agent.name));
        Assert.Empty(Thrown());
    }

    // The player selects the drawn-rifled soldier, looks at a guard and right-clicks it, as the pointer events reach the
    // input control: the soldier is ordered to shoot the guard.
    [Fact]
    public void ARightClickOnAGuardOrdersTheSelectedAgentToAttackIt()
    {
        AgentAI agent = CombatTests.Armed(StartWithTheLevel(_ => CityAiTests.PlaceCompound(GroupID.Police)));
        Manager.LocalPlayer.ClientToggleWeapon(agent.GetNID());
        Assert.True(Until(() => agent.GetWeapon() != null && agent.GetWeapon().IsOut));
        AIEntity guard = CombatTests.Enemy("GuardPrefab", agent.transform.position + Vector3.forward * 10f, Vector3.forward);
        ClickAt(agent.transform.position);
        ClickAt(guard.transform.position, PointerEventData.InputButton.Right);
        Assert.True(Until(() => guard.m_Health.GetHealth() < 100f, 300));
        Assert.Empty(Thrown());
    }

    // Given a shoulder torch, an agent whose rig has no torch nodes loses it: the torch removes itself and leaves no
    // despawn callback on the agent.
    [Fact]
    public void AShoulderTorchWithoutTorchNodesLeavesNoDespawnCallbackOnItsAgent()
    {
        AgentAI agent = StartWithTheLevel(_ => { foreach (AgentAI a in Manager.ptr.m_Agents) a.gameObject.AddComponent<SholderTorch>(); });
        Frames(2);
        SholderTorch torch = agent.m_ShoulderTorch;
        Assert.True(torch is object && torch == null);
        Assert.False(agent.IsEventCallbackRegistered(AIEventNotification.Despawn, torch.AIEntityEventCallback));
    }
}
