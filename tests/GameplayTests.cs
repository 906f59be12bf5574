/*
 * Drives the game's AI, damage, item, quest, faction and cover code directly, without the game
 * runner. Each test resets the engine loop, builds only the managers it needs (MakeWorld for the
 * AI ones, Make for any component whose fields must be set before it wakes) and places civilians
 * with Civ. Time moves only through Frames, which steps EngineLoop with a chosen frame length.
 * LogState writes every stack callback into one shared list, so a test can compare the exact order
 * of pushes, updates, pops and messages. The debug flag is saved when a test starts and restored
 * when it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The rules that the game's AI, damage, items, quests and factions rest on (the state stack, events, damage and
// modifiers, quests, squads, the cover grid), each driven with the few managers it needs, set up as a level's objects.
[Collection("Engine")]
public class GameplayTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so this holds the flag's value from
    /// before the constructor turns it off; Dispose puts it back.
    /// </summary>
    readonly bool m_Debug = DebugOptions.ms_DebugEnabled;

    public GameplayTests()
    {
        EngineLoop.Reset();
        // The debug pages need the scene's DebugOptions object; the game runs without them.
        DebugOptions.ms_DebugEnabled = false;
    }

    /// <summary>
    /// Resets the engine loop and the network server after every test, so a Listen left running by
    /// the blast test does not reach the next one.
    /// </summary>
    public void Dispose()
    {
        EngineLoop.Reset();
        NetworkServer.Reset();
        DebugOptions.ms_DebugEnabled = m_Debug;
    }

    // A state that writes what the stack does to it.
    class LogState : State
    {
        List<string> m_Log;
        string m_N;
        /// <summary>
        /// m_Keep is what Update returns: once it is false, the state is popped in the same frame.
        /// m_Handle is what HandleMessage returns. m_Veto makes CanPushState refuse every push onto
        /// this state.
        /// </summary>
        public bool m_Keep = true, m_Handle, m_Veto;
        /// <summary>
        /// The layer defaults to MOVEMENT. A state on UPPERBODY sits on its own layer and updates
        /// alongside the movement layer's top.
        /// </summary>
        public LogState(Transform _t, List<string> _log, string _n, StateLayer _layer = StateLayer.MOVEMENT) : base(_t)
        {
            m_Log = _log;
            m_N = _n;
            m_Layer = _layer;
        }
        /// <summary>
        /// Each override logs a fixed verb and the state's name ("pop", "covered", "push", "upd",
        /// "resume", "stop", "msg"). The tests' expected arrays are built from exactly these
        /// strings.
        /// </summary>
        protected override void DoPop() { m_Log.Add("pop " + m_N); }
        public override void OnReplaced(State _s) { m_Log.Add("covered " + m_N); }
        public override void OnPush() { m_Log.Add("push " + m_N); }
        public override bool Update() { m_Log.Add("upd " + m_N); return m_Keep; }
        public override bool OnResume(State _s) { m_Log.Add("resume " + m_N); return true; }
        public override void OnForceStop() { m_Log.Add("stop " + m_N); }
        public override bool CanPushState(State _s) { return !m_Veto; }
        public override bool HandleMessage(Message _m) { m_Log.Add("msg " + m_N); return m_Handle; }
    }

    /// <summary>
    /// Each frame lasts _dt seconds. Tests pass 1 second to step the regeneration and knock-out
    /// timers in whole seconds.
    /// </summary>
    static void Frames(int _n, float _dt = 1f / 60f)
    {
        for (int i = 0; i < _n; i++) EngineLoop.Frame(_dt);
    }

    // The managers an AI character needs in a level, set up as the level's objects would be.
    static AIWorld MakeWorld()
    {
        // AIWorld is built through Make, so its civilian and car templates are empty arrays before
        // it wakes.
        new GameObject("CallbackManager").AddComponent<CallbackManager>();
        new GameObject("FactionManager").AddComponent<FactionManager>();
        AIWorld world = Make<AIWorld>(w =>
        {
            w.m_AmmoBox = new GameObject("AmmoBox").transform;
            w.m_CivTemplate = new CivilianAI[0];
            w.m_CarTemplate = new CarAI[0];
        });
        WeaponManager weapons = new GameObject("WeaponManager").AddComponent<WeaponManager>();
        // There is one multiplier per ammo type: shields take double, armor half and flesh full
        // damage. The damage test's numbers follow from these values.
        int ammo = Enum.GetValues(typeof(WeaponAmmoType)).Length;
        weapons.m_BaseShieldDamageMultiplier = Enumerable.Repeat(2f, ammo).ToArray();
        weapons.m_BaseArmorDamageMultiplier = Enumerable.Repeat(0.5f, ammo).ToArray();
        WeaponManager.ListOfFloats flesh = new WeaponManager.ListOfFloats { m_Values = Enumerable.Repeat(1f, ammo).ToArray() };
        // Both entries of the base multiplier point to the same flesh list.
        weapons.m_BaseDamageMultiplier = new[] { flesh, flesh };
        return world;
    }

    // A level object whose fields are set before it wakes.
    static T Make<T>(Action<T> _setup) where T : Component
    {
        // The object stays inactive while the component is added and _setup runs, so the component
        // wakes only once its fields are set.
        GameObject go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T c = go.AddComponent<T>();
        _setup(c);
        go.SetActive(true);
        return c;
    }

    // Messages are only processed while a game is in progress.
    static void StartGame()
    {
        // The field is private, so it is set by reflection on the instance that Manager.Get
        // returns.
        typeof(Manager).GetField("m_GameInProgress", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Manager.Get(), true);
    }

    /// <summary>
    /// Builds a civilian with its group, nav agent, health, modifiers and AI. _setup runs while the
    /// object is still inactive, which lets callers change health settings or add Items before it
    /// wakes.
    /// </summary>
    static CivilianAI Civ(string _name, Vector3 _pos, GroupID _group = GroupID.Civs, Action<GameObject> _setup = null)
    {
        GameObject go = new GameObject(_name);
        go.SetActive(false);
        go.transform.position = _pos;
        UID uid = go.AddComponent<UID>();
        uid.m_Group = _group;
        go.AddComponent<NavMeshAgent>();
        go.AddComponent<Health>();
        go.AddComponent<Modifiers>();
        CivilianAI ai = go.AddComponent<CivilianAI>();
        _setup?.Invoke(go);
        go.SetActive(true);
        // Two frames let the new civilian run before the test touches its stack.
        Frames(2);
        return ai;
    }

    [Fact]
    public void StatesArePushedOnTheNextFrameAndAFinishedStateResumesTheOneBelow()
    {
        MakeWorld();
        CivilianAI ai = Civ("civ", Vector3.zero);
        StateStack stack = ai.m_Stack;
        List<string> log = new List<string>();
        LogState a = new LogState(ai.transform, log, "A");
        int popped = 0;
        // Push already makes A the top, as Peek shows, but nothing is logged: OnPush runs on the
        // next frame. The callback counts how many times A is popped.
        Assert.True(stack.Push(a, s => popped++));
        Assert.Same(a, stack.Peek(StateLayer.MOVEMENT));
        Assert.Empty(log);
        Frames(1);
        LogState b = new LogState(ai.transform, log, "B");
        LogState upper = new LogState(ai.transform, log, "U", StateLayer.UPPERBODY);
        stack.Push(b);
        stack.Push(upper);
        Frames(2);
        b.m_Keep = false;
        Frames(1);
        // Frame 1: A is pushed and updates. Frame 2: A is covered, then B and U are pushed and
        // both update. Frame 3: both update again. Frame 4: B returns false and is popped, A
        // resumes but is not updated that frame, and U on its own layer updates.
        Assert.Equal(new[] { "push A", "upd A", "covered A", "push B", "push U", "upd B", "upd U", "upd B", "upd U",
            "upd B", "pop B", "resume A", "upd U" }, log);
        Assert.Same(a, stack.Peek(StateLayer.MOVEMENT));
        // A state below the top runs too when it always updates; a top state can refuse a push.
        a.m_AlwaysUpdate = true;
        a.m_Veto = true;
        // A vetoes the push, so Push returns false and C logs nothing.
        Assert.False(stack.Push(new LogState(ai.transform, log, "C")));
        log.Clear();
        a.m_Keep = false;
        Frames(1);
        // A updates (it always updates), returns false and is popped. Its pop callback from the
        // first push has run just this once.
        Assert.Equal(new[] { "upd A", "pop A", "upd U" }, log);
        Assert.Equal(1, popped);
    }

    [Fact]
    public void AReplacedStateIsSwappedInPlaceAndAForceStopPopsDownToIt()
    {
        MakeWorld();
        CivilianAI ai = Civ("civ", Vector3.zero);
        StateStack stack = ai.m_Stack;
        // Without the civilian's base state (its patrol), so that the stack can empty.
        stack.Clear();
        List<string> log = new List<string>();
        LogState a = new LogState(ai.transform, log, "A");
        LogState b = new LogState(ai.transform, log, "B");
        stack.Push(a);
        Frames(1);
        stack.Push(b);
        Frames(1);
        log.Clear();
        LogState c = new LogState(ai.transform, log, "C");
        // The replacement happens on the next frame. B is popped and C pushed in B's place, with
        // no "covered" or "resume" for A and no update for C that frame.
        b.ReplaceState(c);
        Frames(1);
        Assert.Equal(new[] { "pop B", "push C" }, log);
        Assert.Same(c, stack.Peek(StateLayer.MOVEMENT));
        // A force stop below the top is seen only once the walk reaches it (both always update),
        // and then pops everything above it as well.
        log.Clear();
        bool emptied = false;
        // Records the moment the last state leaves the stack.
        stack.m_OnLastPopped = s => emptied = true;
        a.ForceStop();
        Frames(1);
        Assert.Equal(new[] { "upd C" }, log);
        log.Clear();
        c.m_AlwaysUpdate = true;
        a.m_AlwaysUpdate = true;
        Frames(1);
        // C updates first. The walk then reaches A's force stop, which stops A, pops C above it
        // and then pops A itself.
        Assert.Equal(new[] { "upd C", "stop A", "pop C", "pop A" }, log);
        Assert.True(stack.IsEmpty());
        Assert.True(emptied);
    }

    [Fact]
    public void AnEventReachesTheStatesOfTheAIsInRangeAndItsMessageReturnsToThePool()
    {
        AIWorld world = MakeWorld();
        StartGame();
        CivilianAI near = Civ("near", new Vector3(5f, 0f, 0f));
        CivilianAI far = Civ("far", new Vector3(60f, 0f, 0f));
        CivilianAI source = Civ("source", Vector3.zero);
        List<string> log = new List<string>();
        LogState lower = new LogState(near.transform, log, "near-lower");
        LogState top = new LogState(near.transform, log, "near-top");
        near.m_Stack.Push(lower);
        Frames(1);
        near.m_Stack.Push(top);
        far.m_Stack.Push(new LogState(far.transform, log, "far"));
        source.m_Stack.Push(new LogState(source.transform, log, "source"));
        Frames(1);
        log.Clear();
        top.m_Handle = true;
        // The source sits at the origin, near at 5 m and far at 60 m. Only near's top state is
        // expected to get the message, and the source's own state is not.
        Message msg = Message.CreateMessageCause(EventMessageType.SHOT_FIRED, source.transform, source.transform, 20f, 2f);
        world.AddMessage(msg);
        // The world holds one reference while the message is queued. Once it has been processed
        // the count drops to 0 and the message goes back to the pool, so the next CreateMessage
        // hands back the same object.
        Assert.Equal(1, msg.m_Ref);
        Frames(60);
        Assert.Equal(new[] { "msg near-top" }, log.FindAll(s => s.StartsWith("msg")));
        Assert.Equal(0, msg.m_Ref);
        Assert.Same(msg, Noise());
        // Not handled by the top, the message goes on to a lower state only if it always updates.
        log.Clear();
        top.m_Handle = false;
        lower.m_Handle = true;
        // The second argument is passed as true in both calls. Top is asked each time and
        // declines; the lower state is reached only after it is set to always update.
        Assert.False(near.m_Stack.HandleMessage(Noise(), true));
        lower.m_AlwaysUpdate = true;
        Assert.True(near.m_Stack.HandleMessage(Noise(), true));
        Assert.Equal(new[] { "msg near-top", "msg near-top", "msg near-lower" }, log);
    }

    static Message Noise()
    {
        // A message with no cause, at the origin, for all groups. It is used here to take an
        // object from the pool.
        return Message.CreateMessage(EventMessageType.SHOT_FIRED, null, Vector3.zero, 1f, 1f, Message.AllGroups);
    }

    /// <summary>
    /// Reads the current shield and armor through the save record that CreateSave builds.
    /// </summary>
    static Health.SaveStateHealth Numbers(Health _h)
    {
        return (Health.SaveStateHealth)_h.CreateSave();
    }

    /// <summary>
    /// A hit of _type worth _damage from _perp, with every other argument zero or null.
    /// </summary>
    static Damage_data Shot(float _damage, UID _perp = null, WeaponAmmoType _type = WeaponAmmoType.standard)
    {
        return new Damage_data(_type, _damage, 0f, null, 0f, 0f, Vector3.zero, _perp);
    }

    [Fact]
    public void DamageTakesShieldThenArmorThenHealthAndRegenerates()
    {
        MakeWorld();
        CivilianAI ai = Civ("civ", Vector3.zero);
        Health health = ai.GetComponent<Health>();
        // The asserts below expect shield and armor to start full at 10 each and health at 100
        // once SetShieldFull and Revive have run.
        health.m_baseShield = health.m_baseArmor = 10f;
        health.m_RegenRate = 4f;
        health.m_ShieldRegenRate = 5f;
        health.SetShieldFull();
        health.Revive(false);
        // The ally is in the same Civs group as the target.
        UID ally = Civ("ally", new Vector3(3f, 0f, 0f)).m_UID;
        // Shield takes double (10 of 30 used 5), armor half (10 used 20), the rest 5 hits health.
        Assert.Equal(WhatWasHit.Shield, Health.TryDoDamage(ai.transform, Shot(30f), true));
        Assert.Equal(0f, Numbers(health).m_Shield);
        Assert.Equal(0f, Numbers(health).m_Armor);
        Assert.Equal(95f, health.GetHealth(), 3);
        Assert.Equal(WhatWasHit.Organic, Health.TryDoDamage(ai.transform, Shot(5f), true));
        Assert.Equal(90f, health.GetHealth(), 3);
        // An ally's bullets do not hurt, its explosives do.
        Assert.Equal(WhatWasHit.Nothing, health.Do_damage(Shot(10f, ally), true));
        health.Do_damage(Shot(10f, ally, WeaponAmmoType.explosive), true);
        Assert.Equal(80f, health.GetHealth(), 3);
        // Health regenerates each second; the shield only after its delay without damage.
        Frames(2, 1f);
        Assert.Equal(88f, health.GetHealth(), 1);
        Assert.Equal(0f, Numbers(health).m_Shield);
        Frames(2, 1f);
        Assert.Equal(96f, health.GetHealth(), 1);
        Assert.True(Numbers(health).m_Shield > 0f);
    }

    [Fact]
    public void AKnockedOutCharacterDiesWhenHitAgainOrLeftLyingAndDeathReachesItsEntity()
    {
        MakeWorld();
        Action<GameObject> setup = go =>
        {
            Health h = go.GetComponent<Health>();
            // The character can be knocked out and dies after lying for 2 seconds.
            h.m_CanBeKnockedOut = true;
            h.m_KnockedOutTime = 2f;
        };
        CivilianAI first = Civ("first", Vector3.zero, GroupID.Civs, setup);
        CivilianAI second = Civ("second", new Vector3(10f, 0f, 0f), GroupID.Civs, setup);
        List<string> log = new List<string>();
        first.m_Stack.Push(new LogState(first.transform, log, "A"));
        Frames(1);
        // 500 damage knocks the first character out without killing it; a 1-point hit then kills
        // it, popping its states and leaving a Die state on the stack.
        Health.TryDoDamage(first.transform, Shot(500f), true);
        Assert.False(first.m_Concious);
        Assert.False(first.m_Dead);
        Health.TryDoDamage(first.transform, Shot(1f), true);
        Assert.True(first.m_Dead);
        Assert.False(first.GetComponent<Health>().is_alive);
        Assert.Contains("pop A", log);
        Assert.NotNull(first.m_Stack.Find<Die>(true));
        Health.TryDoDamage(second.transform, Shot(500f), true);
        // After 1 second the second character is still lying. By 3 seconds its 2-second knock-out
        // has run out and it is dead.
        Frames(1, 1f);
        Assert.False(second.m_Dead);
        Frames(2, 1f);
        Assert.True(second.m_Dead);
    }

    [Fact]
    public void ABlastHurtsEveryoneInItsRadiusByDistanceAndATeleportedEntityIsFoundWhereItLanded()
    {
        AIWorld world = MakeWorld();
        CivilianAI centre = Civ("centre", new Vector3(1f, 0f, 0f));
        CivilianAI edge = Civ("edge", new Vector3(5f, 0f, 0f));
        CivilianAI outside = Civ("outside", new Vector3(30f, 0f, 0f));
        // Listen makes the network server active for the blast, and it is reset again before the
        // teleport.
        NetworkServer.Listen(0);
        // Falloff 1 - (d/r)^2: at 5 of 10 three quarters of 40 hurts.
        AIWorld.ShockWaveDamage(Vector3.zero, new GameObject("grenade").transform, 40f, 0f, 0f, 0f, 10f, Message.AllGroups, true);
        // The centre civilian is 1 m from the blast: 1 - (1/10)^2 = 0.99, so 39.6 damage leaves
        // 60.4 health. The one at 30 m is outside the 10 m radius and untouched.
        Assert.Equal(100f - 40f * 0.99f, centre.GetComponent<Health>().GetHealth(), 2);
        Assert.Equal(70f, edge.GetComponent<Health>().GetHealth(), 2);
        Assert.Equal(100f, outside.GetComponent<Health>().GetHealth());
        NetworkServer.Reset();
        outside.Teleport(new Vector3(200f, 0f, 200f));
        Assert.Equal(new Vector3(200f, 0f, 200f), outside.transform.position);
        // After the teleport, the world's lookup finds the entity at its new position and no
        // longer at its old one.
        Assert.Contains(outside.m_UID, world.FindMask(Message.AllGroups, new Vector3(200f, 0f, 200f), 5f));
        Assert.DoesNotContain(outside.m_UID, world.FindMask(Message.AllGroups, new Vector3(30f, 0f, 0f), 5f));
    }

    [Fact]
    public void AStartedQuestWaitsThenItsCompleteStepCompletesItAndGetQuestBitFindsTheRunningCopy()
    {
        new GameObject("CallbackManager").AddComponent<CallbackManager>();
        // The game's network manager with its player manager (no players: a single player game).
        Manager.Get();
        Manager.GetNetworkManager().m_PlayerManager = new GameObject("Players").AddComponent<SrPlayerManager>();
        // The quest template stays inactive. It holds an inactive "Done" object listed as a
        // complete element, a 1-second wait step (id 2) and, under the wait, an inactive complete
        // step (id 3).
        GameObject template = new GameObject("Quest");
        template.SetActive(false);
        QuestElement quest = template.AddComponent<QuestElement>();
        quest.m_ID = 1;
        GameObject done = new GameObject("Done");
        done.SetActive(false);
        done.transform.SetParent(template.transform, false);
        quest.m_CompleteElements.Add(done.transform);
        QWait wait = GameTest.Step<QWait>("Wait", template.transform, 2, true);
        wait.m_WaitTime = 1f;
        GameTest.Step<QCompleteQuest>("Complete", wait.transform, 3, false);
        QuestManager manager = Make<QuestManager>(m => m.m_BaseQuestTemplate = quest);
        // The manager hands out a running copy, not the template itself. GetQuestBit searches that
        // copy by id and returns null for an id it does not have.
        QuestElement running = manager.GetQuestElement(1);
        Assert.NotSame(quest, running);
        Assert.Same(running.GetComponentInChildren<QCompleteQuest>(true), manager.GetQuestBit(3));
        Assert.Null(manager.GetQuestBit(99));
        running.gameObject.SetActive(true);
        // 30 frames of 1/60 s is half a second, short of the 1-second wait, so the complete step
        // is still inactive.
        Frames(30, 1f / 60f);
        Assert.False(running.IsCompleted());
        Assert.False(manager.GetQuestBit(3).gameObject.activeSelf);
        // After 40 more frames (about 1.17 s in all), the wait has ended and activated the
        // complete step. The quest is completed, and the copy's own Done object, not the
        // template's, is switched on.
        Frames(40, 1f / 60f);
        Assert.True(manager.GetQuestBit(3).gameObject.activeSelf);
        Assert.True(running.IsCompleted());
        Assert.True(running.m_CompleteElements[0].gameObject.activeSelf);
        Assert.Same(running.transform, running.m_CompleteElements[0].parent);
        Assert.False(done.activeSelf);
        Assert.Equal(new[] { running }, manager.CompletedQuests);
    }

    [Fact]
    public void EquippingAnItemAppliesItsModifiersByTheirStackingRules()
    {
        MakeWorld();
        Make<ItemManager>(m => m.m_ItemDefinitions = new List<ItemManager.ItemData>
        {
            new ItemManager.ItemData { m_ID = 7, m_Slot = ItemSlotTypes.Gear, m_AbilityIDs = new List<int>(),
                m_Modifiers = new[] { new ModifierData5L { m_Type = ModifierType.HealthOffset, m_Ammount = 50f } } },
        });
        CivilianAI ai = Civ("civ", Vector3.zero, GroupID.Civs, go => go.AddComponent<Items>());
        Items items = ai.GetComponent<Items>();
        Modifiers mods = ai.GetComponent<Modifiers>();
        Health health = ai.GetComponent<Health>();
        // Add returns the items it displaced, so the first add returns nothing. The 50-point
        // offset raises max health from 100 to 150.
        Assert.Empty(items.Add(7, -1, true, -1));
        Assert.Equal(150f, health.GetMaxHealth(mods));
        // Equipping it again in its slot replaces it: the modifier is not doubled.
        Assert.Equal(new[] { 7 }, items.Add(7, 0, true, -1));
        Assert.Equal(150f, health.GetMaxHealth(mods));
        Assert.Equal(new[] { 7 }, items.Remove(ItemSlotTypes.Gear, 0, true));
        Assert.Equal(100f, health.GetMaxHealth(mods));

        // The rules of modifiers: one owner's replace each other, others stack, timed ones run out.
        List<ModifierType> changed = new List<ModifierType>();
        mods.RegisterEventCallback(ModifierType.HealthModifier, t => changed.Add(t));
        // Both modifiers have owner 5, so the second (3) replaces the first. Modifiers without an
        // owner stack: the product is 3 × 2 × 0.5 = 3 and the sum is 3 + 2 + 0.5 = 5.5.
        mods.AddModifier(ModifierType.HealthModifier, 2f, 0f, 5);
        mods.AddModifier(ModifierType.HealthModifier, 3f, 0f, 5);
        Assert.Equal(3f, mods.GetModifier(ModifierType.HealthModifier));
        mods.AddModifier(ModifierType.HealthModifier, 2f, 0f);
        mods.AddModifier(ModifierType.HealthModifier, 0.5f, 1f);
        Assert.Equal(3f, mods.GetModifier(ModifierType.HealthModifier));
        Assert.Equal(5.5f, mods.GetModifierAdditive(ModifierType.HealthModifier));
        // A modifier scaled by another type takes that type's product.
        mods.AddModifier(ModifierType.HealthOffset, 10f, 0f, 9, ModifierType.HealthModifier);
        Assert.Equal(30f, mods.GetModifierAdditive(ModifierType.HealthOffset));
        // About 1.17 seconds pass, so the 1-second 0.5 modifier runs out and the product becomes 3
        // × 2 = 6. Removing owner 5's modifier then leaves 2.
        Frames(70, 1f / 60f);
        Assert.Equal(6f, mods.GetModifier(ModifierType.HealthModifier));
        mods.RemoveModifier(ModifierType.HealthModifier, 5);
        Assert.Equal(2f, mods.GetModifier(ModifierType.HealthModifier));
        // The callback counts one change for each HealthModifier event: four adds, the expiry and
        // the removal, which makes 6.
        Assert.Equal(6, changed.Count);
    }

    [Fact]
    public void FactionsJudgeEnemiesByRealGroupAlliesByDisguiseAndSquadsTalkToTheirMembers()
    {
        AIWorld world = MakeWorld();
        StartGame();
        CivilianAI police = Civ("police", Vector3.zero, GroupID.Police);
        CivilianAI rebel = Civ("rebel", new Vector3(3f, 0f, 0f), GroupID.Resistance);
        FactionManager factions = FactionManager.Get();
        // The police are enemies of the resistance, allies of civilians and neutral to the
        // corporate group.
        Assert.Equal(RelationshipType.Enemies, factions.GetRelationship(GroupID.Police, GroupID.Resistance));
        Assert.Equal(RelationshipType.Ally, factions.GetRelationship(GroupID.Police, GroupID.Civs));
        Assert.Equal(RelationshipType.Neutral, factions.GetRelationship(GroupID.Police, GroupID.Corporate));
        Assert.True(police.m_UID.IsEnemy(rebel.m_UID));
        Assert.False(police.m_UID.IsAlly(rebel.m_UID));
        // Disguised, the rebel still is an enemy but no longer looks like one; as a civilian it is
        // no ally (civilians only half like the police), as a policeman it is.
        rebel.m_UID.m_GroupLooksLike = GroupID.Civs;
        Assert.True(police.m_UID.IsEnemy(rebel.m_UID));
        Assert.False(police.m_UID.LooksLikeEnemy(rebel.m_UID));
        Assert.False(police.m_UID.IsAlly(rebel.m_UID));
        rebel.m_UID.m_GroupLooksLike = GroupID.Police;
        Assert.True(police.m_UID.IsAlly(rebel.m_UID));

        // A squad takes its faction's enemy, and a squad message reaches the other members only.
        CivilianAI a = Civ("a", Vector3.zero, GroupID.Police);
        CivilianAI b = Civ("b", new Vector3(50f, 0f, 0f), GroupID.Police);
        CivilianAI c = Civ("c", new Vector3(1f, 0f, 0f), GroupID.Police);
        SquadManager squads = SquadManager.Get();
        // A new police squad takes the resistance as its primary enemy.
        int squad = squads.CreateNewSquad(GroupID.Police, false);
        Assert.Equal(GroupID.Resistance, squads.GetSquadPrimaryEnemyGroup(squad));
        squads.AddSquadMember(squad, a.m_UID);
        squads.AddSquadMember(squad, b.m_UID);
        squads.AddSquadMember(squad, b.m_UID); // once only
        Assert.Equal(new[] { a.m_UID, b.m_UID }, squads.GetSquadMembers(squad));
        List<string> log = new List<string>();
        foreach (CivilianAI ai in new[] { a, b, c }) ai.m_Stack.Push(new LogState(ai.transform, log, ai.name));
        Frames(1);
        log.Clear();
        // b is 50 m away but in the squad, while c is 1 m away but not a member. Only b receives
        // the message, so delivery follows membership, not range, and the sender a is skipped.
        world.AddMessage(Message.CreateMessageToSquad(EventMessageType.SHOT_FIRED, a.transform, null, squad));
        Frames(60);
        Assert.Equal(new[] { "msg b" }, log.FindAll(s => s.StartsWith("msg")));
    }

    /// <summary>
    /// A cover node built with new, placed on the ground at (_x, _z).
    /// </summary>
    static CoverNode Cover(float _x, float _z)
    {
        CoverNode cn = new CoverNode();
        cn.transform.position = new Vector3(_x, 0f, _z);
        return cn;
    }

    [Fact]
    public void TheCoverGridFindsNodesBetweenMinimumDistanceAndRadiusAndForgetsDestroyedOnes()
    {
        CoverNode origin = Cover(0f, 0f);
        CoverNode near = Cover(5f, 0f);
        CoverNode nextCell = Cover(0f, 21f);
        CoverNode off = Cover(-5000f, 0f);
        Make<CoverManager>(m => m.m_CoverNodes = new List<CoverNode> { origin, near, nextCell, Cover(30f, 0f), off });
        Frames(1);
        // Find takes a position, a minimum distance and a radius. A minimum of 3 drops the origin
        // node, which is at distance 0. The node at x = 30 is never within range.
        Assert.Equal(new[] { origin, near }, CoverManager.m_Spatial.Find(Vector3.zero, 0f, 7f).OrderBy(n => n.GetPos().x));
        Assert.Equal(new[] { near }, CoverManager.m_Spatial.Find(Vector3.zero, 3f, 7f));
        // The node at z = 21 is 2 m from the query point at z = 19 and is found there. The node
        // far off at x = -5000 is found from a point next to it.
        Assert.Equal(new[] { nextCell }, CoverManager.m_Spatial.Find(new Vector3(0f, 0f, 19f), 0f, 3f));
        Assert.Equal(new[] { off }, CoverManager.m_Spatial.Find(new Vector3(-4999f, 0f, 0f), 0f, 3f));
        List<CoverNode> found = null;
        // This overload fills the list passed by ref and keeps only the nodes that pass the
        // predicate.
        CoverManager.m_Spatial.Find(ref found, Vector3.zero, 0f, 7f, n => n != origin);
        Assert.Equal(new[] { near }, found);
        // A destroyed node leaves the grid, and a repaired one comes back.
        near.BreakableDestroyed();
        Assert.Equal(new[] { origin }, CoverManager.m_Spatial.Find(Vector3.zero, 0f, 7f));
        near.BreakableRepaired();
        Assert.Equal(2, CoverManager.m_Spatial.Find(Vector3.zero, 0f, 7f).Count);
    }

    // Cover nodes that the server adds on a client and later removes are gone from the client's grid.
    [Fact]
    public void CoverNodesTheServerRemovesOnAClientAreGoneFromItsGrid()
    {
        // The only level node is at x = 30, outside the 7 m searched below, so any node found is
        // the one the client adds.
        Make<CoverManager>(m => m.m_CoverNodes = new List<CoverNode> { Cover(30f, 0f) });
        Frames(1);
        Client client = new GameObject("Client").AddComponent<Client>();
        // Adds a node with id 900 at (5, 0), which the search from the origin then finds; removing
        // id 900 takes it out of the grid again.
        client.RpcCreateNewCoverNode(new[] { 900 }, 7, new[] { Cover(5f, 0f).transform });
        Assert.Single(CoverManager.m_Spatial.Find(Vector3.zero, 0f, 7f));
        client.RpcRemoveCoverNodes(new[] { 900 });
        Assert.Empty(CoverManager.m_Spatial.Find(Vector3.zero, 0f, 7f));
    }
}
