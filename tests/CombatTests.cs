using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// Combat in a single-player game started as the host does, with the level's beacon where the soldier spawns: the
// soldier takes the rifle of scene 1's data through the loadout's call; enemies come from their prefabs through the
// spawn manager (alone, or as a compound's squad), a turret from a level's turret spawner on a powered network.
public class CombatTests : GameTest
{
    // The soldier, once dressed, takes the rifle.
    internal static AgentAI Armed(AgentAI _agent)
    {
        Assert.True(Until(() => _agent.m_Wardrobe.IsBuilt()));
        Manager.LocalPlayer.ClientAquireItem(_agent.GetClass(), Manager.GetItemManager().GetItemIDFromWeaponType(0), 0);
        return _agent;
    }

    // An enemy spawned from its prefab, facing the way given, once dressed.
    internal static AIEntity Enemy(string _prefab, Vector3 _pos, Vector3 _facing)
    {
        AIEntity enemy = SpawnManager.SpawnFromPrefab(Manager.GetNetworkManager().spawnPrefabs.First(p => p.name == _prefab).transform, _pos, null, 0);
        enemy.transform.rotation = Quaternion.LookRotation(_facing);
        Assert.True(Until(() => enemy.m_Wardrobe.IsBuilt()));
        return enemy;
    }

    // Runs frames until the agent's health has dipped below its full health (it regenerates; the runner's cheat gives the
    // soldier scene 1's skill, which adds to it).
    static bool Hurt(AgentAI _agent) => Until(() => _agent.m_Health.GetHealth() < _agent.m_Health.GetMaxHealth(_agent.m_Modifiers));

    // The clip runs out mid-order: the agent reloads it, and the weapon, its target gone with the order, stays quiet
    // after the reload (a target of "none" is none). Ordered again clip after clip, the agent shoots the guard down.
    [Fact]
    public void AnAgentOrderedToAttackAGuardReloadsItsEmptiedClipAndShootsTheGuardDownClipByClip()
    {
        AgentAI agent = Armed(StartWithTheLevel(null));
        AIEntity guard = Enemy("GuardPrefab", agent.transform.position + Vector3.forward * 8f, Vector3.forward);
        Manager.GetInputControl().SendShootCommand(guard.m_UID, agent.m_UID);
        Assert.True(Until(() => agent.m_Stack.Find<StateReload>() != null));
        Weapon rifle = agent.GetWeapon();
        Assert.Equal(0, rifle.Get_current_bullets());
        Assert.True(guard.m_Health.GetHealth() < 100f);
        // The reload animation's end.
        agent.AnimEvent("ReloadFinished");
        Frames(60);
        Assert.True(agent.m_Stack.IsEmpty());
        Assert.Equal(rifle.Get_max_bullets(), rifle.Get_current_bullets());
        Assert.False(rifle.IsShooting());

        for (int clip = 1; clip < 15 && guard.m_Health.is_alive; clip++)
        {
            Manager.GetInputControl().SendShootCommand(guard.m_UID, agent.m_UID);
            Assert.True(Until(() => agent.m_Stack.Find<StateReload>() != null || !guard.m_Health.is_alive));
            agent.AnimEvent("ReloadFinished");
            Assert.True(Until(() => agent.m_Stack.IsEmpty()));
        }
        Assert.False(guard.m_Health.is_alive);
        Assert.Empty(Thrown());
    }

    // A guard told to shoot at a point high above him, where his rifle can't aim, gives up after a second or so of
    // aiming badly: the order times out.
    [Fact]
    public void AGuardThatCannotAimAtAPointHighAboveHimTimesOutShootingAtIt()
    {
        AgentAI agent = StartWithTheLevel(null);
        AIEntity guard = Enemy("GuardPrefab", agent.transform.position + Vector3.back * 30f, Vector3.back);
        Shoot shoot = new Shoot(guard.transform, guard.transform.position + Vector3.up * 20f);
        guard.PushState(shoot);
        Assert.True(Until(() => guard.m_Stack.Find<Shoot>() == null, 120));
        Assert.True(shoot.m_TimedOut);
        Assert.Empty(Thrown());
    }

    // The police's squad comes out of its compound to look into the agent's place (the level's civilian, whom the police
    // count on, far away), where the agent opens fire on a guard before it: the officer answers the agent's shooting by
    // attacking it, and calls reinforcements (once the police's last call is old enough, a minute or so into the game),
    // at the end of which the agent is wanted.
    [Fact]
    public void APoliceOfficerOfASquadWhoSeesTheAgentFightAttacksItWithItsOwnRifleAndCallsReinforcements()
    {
        AgentAI agent = Armed(StartWithTheLevel(_ =>
        {
            CityAiTests.PlaceCompound(GroupID.Police);
            GameObject.Find("CivilianSpawn").transform.position = new Vector3(-80f, 0f, -80f);
            // The runner's cheat would give every skill level, a progression far past the whole that makes the police wait.
            UnityEngine.Object.FindObjectOfType<GameRunner>().m_AwardAllSkills = false;
        }));
        SquadManager.Get().RequestSquadsToLocation(agent.transform.position, 0.9f, 40f, 1f, GroupID.Police, true, true);
        Assert.True(Until(() => CityAiTests.Reinforcements() != null && CityAiTests.Reinforcements().GetLeader().m_Stack.Find<StateBasicInteraction>() == null));
        AIEntity officer = CityAiTests.Reinforcements().GetLeader();
        Assert.NotNull(officer.GetBestWeapon());
        Manager.GetInputControl().SendShootCommand(Enemy("GuardPrefab", agent.transform.position + Vector3.forward * 8f, Vector3.forward).m_UID, agent.m_UID);
        // The guard fires back too: the officer's own rounds are the ones that count.
        Assert.True(Until(() => officer.GetBestWeapon().BulletsHit > 0));
        Assert.True(Hurt(agent));
        Assert.True(Until(() => officer.m_Stack.Find<StateCall>(true) != null, 6000));
        Assert.True(Until(() => agent.IsWanted()));
        Assert.Empty(Thrown());
    }

    [Fact]
    public void APoweredTurretShootsBackAtAnAgentThatFiresAtItAndReloads()
    {
        AgentAI agent = Armed(StartWithTheLevel(_ =>
        {
            CityAiTests.PlaceCompound(GroupID.Corporate);
            GameObject generator = new GameObject("Generator");
            generator.AddComponent<NetworkedNode>();
            generator.AddComponent<PowerNetwork>().m_GeneratesPower = true;
            GameObject go = new GameObject("TurretSpawner");
            go.SetActive(false);
            go.transform.position = new Vector3(12f, 0f, 22f);
            go.transform.rotation = Quaternion.LookRotation(Vector3.back);
            // The spawner's id, saved with the level, is how its turret finds it.
            UID uid = go.AddComponent<UID>();
            uid.m_Group = GroupID.Corporate;
            uid.m_StaticUniqueID = 900;
            generator.GetComponent<NetworkedNode>().m_Children.Add(go.AddComponent<NetworkedNode>());
            go.GetComponent<NetworkedNode>().m_Parents.Add(generator.GetComponent<NetworkedNode>());
            go.AddComponent<TurretSpawner>().m_TurretPrefab = Manager.GetNetworkManager().spawnPrefabs.Select(p => p.GetComponent<TurretAI>()).Single(t => t != null);
            go.SetActive(true);
        }));
        TurretAI turret = UnityEngine.Object.FindObjectOfType<TurretAI>();
        Assert.True(turret.IsWorking());
        Manager.GetInputControl().SendShootCommand(turret.m_UID, agent.m_UID);
        Assert.True(Hurt(agent));
        Assert.Same(agent, turret.m_Stack.Find<StateTurretGunManager>().m_Target);
        Weapon gun = turret.GetWeapon();
        Assert.True(Until(() => gun.Get_current_bullets() == 0));
        Assert.True(Until(() => gun.HasFullClip()));
    }

    // The rifle's change-ammo ability, pressed with the rifle drawn, loads it with explosive rounds: the next hit on a
    // guard takes at least the ten points of an explosive round (a standard one takes two at the most).
    [Fact]
    public void AChangeAmmoPressLoadsTheDrawnRifleWithExplosiveRoundsThatHitHarder()
    {
        AgentAI agent = Armed(StartWithTheLevel(null));
        Manager.LocalPlayer.ClientToggleWeapon(agent.GetNID());
        Assert.True(Until(() => agent.GetWeapon() != null && agent.GetWeapon().IsOut));
        AIEntity guard = Enemy("GuardPrefab", agent.transform.position + Vector3.forward * 8f, Vector3.forward);
        Press(agent, Manager.GetAbilityManager().m_AbilityChangeAmmo[0].m_ID);
        Assert.Equal(WeaponAmmoType.explosive, agent.GetWeapon().GetAmmoType());
        Manager.GetInputControl().SendShootCommand(guard.m_UID, agent.m_UID);
        Assert.True(Until(() => guard.m_Health.GetHealth() < 100f));
        Assert.True(guard.m_Health.GetHealth() <= 90f);
        Assert.Empty(Thrown());
    }

    // The rifle's abilities: the HUD's press, then the player's click on the ground or on a character.
    static AIEntity DrawnRifleBefore(AgentAI _agent, string _enemy, float _distance)
    {
        Armed(_agent);
        Manager.LocalPlayer.ClientToggleWeapon(_agent.GetNID());
        Assert.True(Until(() => _agent.GetWeapon() != null && _agent.GetWeapon().IsOut));
        return Enemy(_enemy, _agent.transform.position + Vector3.forward * _distance, Vector3.forward);
    }

    [Fact]
    public void SuppressionFiresIntoTheClickedAreaAndSuppressesTheEnemiesThere()
    {
        AgentAI agent = Game(_ => PlaceGround());
        AIEntity officer = DrawnRifleBefore(agent, "PolicePrefab", 10f);
        int id = Manager.GetAbilityManager().m_AbilitySuppression[0].m_ID;
        Ability suppression = agent.m_Abilities.GetAbility(id);
        Press(agent, id);
        Assert.True(suppression.IsPrepped());
        ClickAt(officer.transform.position + Vector3.right * 2f);
        Assert.True(Until(() => officer.IsSuppressed()));
        Assert.True(suppression.IsActive() && agent.GetWeapon().IsShooting());
        Assert.NotNull(agent.m_Stack.Find<StateSuppress>());
        Assert.Empty(Thrown());
    }

    // A guard attacking the agent walks up from afar over the level's ground until the agent is in his reach.
    [Fact]
    public void AWeaponModificationClickedOnAGuardClosingInFiresItsOneShotAtHimAndIsDone()
    {
        AgentAI agent = Game(_ => PlaceGround());
        AIEntity guard = DrawnRifleBefore(agent, "GuardPrefab", 60f);
        guard.AIAttack(agent);
        Assert.True(Until(() => Vector3.Distance(guard.transform.position, agent.transform.position) < 27f));
        int id = Manager.GetAbilityManager().m_AbilityWeaponModification[0].m_ID;
        Ability modification = agent.m_Abilities.GetAbility(id);
        Press(agent, id);
        ClickAt(guard.transform.position);
        Assert.True(Until(() => modification.IsReady() && agent.m_Stack.IsEmpty()));
        Assert.Equal(agent.GetWeapon().Get_max_bullets() - 1, agent.GetWeapon().Get_current_bullets());
        Assert.True(guard.m_Health.GetHealth() < 100f);
        Assert.Empty(Thrown());
    }

    // What hurt a guard: a damage mod of his that changes nothing and notes each hit's source.
    class HitBy : MonoBehaviour, Health.IDamageReceivedMod
    {
        public readonly System.Collections.Generic.List<UID> m_Sources = new System.Collections.Generic.List<UID>();
        public void ModDamage(Damage_data _dd) => m_Sources.Add(_dd.m_Perp);
        public bool IsValid(Transform _perp) => false;
    }

    // The soldier's drone gear gives it its support drone, which comes with the rifle. Docked on the soldier's back, then
    // deployed by the HUD's press, it fires with the soldier, its rifle drawn, at the guard that the player attacks:
    // selects the soldier by a click and right-clicks the guard.
    [Fact]
    public void ADeployedSupportDroneFiresItsRifleAtTheGuardThatItsAgentAttacks()
    {
        AgentAI agent = Game(_ => PlaceGround());
        agent.GetItems().Add(Manager.GetItemManager().GetAllItems().Single(i => i.m_GearSubCategory == ItemSubCategories.Drone).m_ID, -1, true, -1);
        AIEntity guard = DrawnRifleBefore(agent, "GuardPrefab", 10f);
        FlyingSimpleDroneAI drone = UnityEngine.Object.FindObjectOfType<FlyingSimpleDroneAI>();
        Assert.True(Until(() => !drone.IsDeployed));
        Press(agent, 1399);
        Assert.True(Until(() => drone.GetWeapon() != null && drone.GetWeapon().IsOut, 300));
        HitBy hits = guard.gameObject.AddComponent<HitBy>();
        guard.m_Health.UpdateDamageReceivedMods();
        ClickAt(agent.transform.position);
        ClickAt(guard.transform.position, PointerEventData.InputButton.Right);
        // Round after round, not one parting shot: the drone stays out through the player's clicks.
        Assert.True(Until(() => hits.m_Sources.Count(s => s == drone.m_UID) >= 3, 300));
        Assert.Contains(agent.m_UID, hits.m_Sources);
        Assert.DoesNotContain("cant get weapon out", m_Log.ToString());
        Assert.Empty(Thrown());
    }
}
