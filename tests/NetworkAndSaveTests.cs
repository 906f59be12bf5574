/*
 * Checks the network layer's generated readers and writers, its address and list-string helpers,
 * and the files of users, options and saves, mostly by writing a value and reading it back. Each
 * test starts on a reset engine with XDG_DATA_HOME pointed at a folder of its own, so the users,
 * options and save slots it makes land there and are deleted when it ends. Serialization tests
 * write into one NetworkWriter, read back in the same order from a reader over its bytes, and
 * check that both stopped at the same position. Save tests build a bare AIWorld first, then save,
 * change the scene's objects and restore through RestoreFromSave's phases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using Unity;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>
/// Sharing the collection with the other engine tests makes xUnit run them one at a time, as they
/// all touch the engine's statics.
/// </summary>
[Collection("Engine")]
public class NetworkAndSaveTests : IDisposable
{
    /// <summary>
    /// A new folder name per test instance, so no two tests share saves or users; it exists only
    /// once something writes there, hence the check before deleting it.
    /// </summary>
    readonly string m_DataHome = Path.Combine(Path.GetTempPath(), "testnet-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Read by the field initializer, before the constructor changes the variable; if it was unset,
    /// restoring null unsets it again.
    /// </summary>
    readonly string m_OldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    public NetworkAndSaveTests()
    {
        // Clears whatever an earlier test left in the engine's loop before this test makes
        // anything.
        EngineLoop.Reset();
        // The saves and users go to a folder of this test, not to the user's own data folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_DataHome);
        // No user carried over from an earlier test: saves go to the user-less slot until a test
        // sets one.
        SaveGame.CurrentUser = null;
    }

    public void Dispose()
    {
        // The server, the user and the engine are reset first; only then is the data folder given
        // back and deleted.
        NetworkServer.Reset();
        SaveGame.CurrentUser = null;
        EngineLoop.Reset();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_OldDataHome);
        if (Directory.Exists(m_DataHome))
            Directory.Delete(m_DataHome, true);
    }

    /// <summary>
    /// The reader starts at byte 0 of what was written, so its Position after reading can be
    /// compared with the writer's to show that nothing was left over or overread.
    /// </summary>
    static NetworkReader ReaderOf(NetworkWriter writer)
    {
        return new NetworkReader(writer.ToArray());
    }

    // ---- the weaver's generated readers and writers ----

    [Fact]
    public void GeneratedStructPairsReadBackEveryFieldInOrder()
    {
        // An unsigned id above int.MaxValue, a negative index and two flags together: a field
        // written with the wrong width or sign would not come back equal.
        CommandData command = new CommandData(4000000000u, CommandID.FOLLOW, 12u, new Vector3(1, -2, 3), -5, CommandFlags.QUEUED | CommandFlags.PROTECT) { m_TargetSUID = 77, m_Extra = 2.5f };
        StateBasicInteraction.NetworkData interaction = new StateBasicInteraction.NetworkData
        {
            m_TimeInteractionStarted = 1.5f, m_TimeInteractionStartedSetByServer = true, m_InteractionTimeMax = 9f,
            m_AnimFinishedTimer = 0.25f, m_Timer = 3f, m_TimerInteraction = 4f, m_LocalRand = 0.75f,
            m_State = StateBasicInteraction.InteractionState.exiting, m_DataIndex = -3, m_AnimNormalisedTime = 0.5f, m_AnimHash = -123456789,
        };
        ModifierData5L._ModifierData5L modifier = new ModifierData5L._ModifierData5L { m_Type = 200, m_AmountModifier = 3, m_Amount = -1.5f, m_TimeoutBytes = new byte[] { 1, 2, 255 } };
        // The modifier travels nested in the clone's array, so reading the clone also runs the
        // modifier's reader.
        CloneableData._CloneableData clone = new CloneableData._CloneableData
        {
            m_ID = -9, m_Sex = 1, m_WardrobeType = 255, m_IdentityID = 42, m_RandomSeed = int.MinValue,
            m_Modifiers = new[] { new CloneableModifier._CloneableModifier { m_ModifierData = modifier } },
        };

        // All five values share one writer and are read in the order written: a reader that took
        // too few or too many bytes would shift every value after it.
        NetworkWriter writer = new NetworkWriter();
        GeneratedNetworkCode._WriteCommandData_None(writer, command);
        GeneratedNetworkCode._WriteNetworkData_StateBasicInteraction(writer, interaction);
        GeneratedNetworkCode._Write_CloneableData_CloneableData(writer, clone);
        GeneratedNetworkCode._WriteDoorState_None(writer, new DoorState { m_Flags = unchecked((int)0x80000005) });
        GeneratedNetworkCode._WriteVector3Compressed5cm_None(writer, new Vector3Compressed5cm(new Vector3(1.27f, -1.27f, -300f)));

        NetworkReader reader = ReaderOf(writer);
        CommandData commandBack = GeneratedNetworkCode._ReadCommandData_None(reader);
        Assert.Equal((4000000000u, CommandID.FOLLOW, 12u, 77u, new Vector3(1, -2, 3), -5, 2.5f, CommandFlags.QUEUED | CommandFlags.PROTECT),
            (commandBack.m_UID, commandBack.m_Command, commandBack.m_TargetUID, commandBack.m_TargetSUID, commandBack.m_Pos, commandBack.m_Index, commandBack.m_Extra, commandBack.m_Flags));
        // The goto icon is not among the fields written, so it comes back null.
        Assert.Null(commandBack.m_GotoIcon);

        StateBasicInteraction.NetworkData interactionBack = GeneratedNetworkCode._ReadNetworkData_StateBasicInteraction(reader);
        Assert.Equal(new[] { 1.5f, 9f, 0.25f, 3f, 4f, 0.75f, 0.5f }, new[] { interactionBack.m_TimeInteractionStarted, interactionBack.m_InteractionTimeMax, interactionBack.m_AnimFinishedTimer, interactionBack.m_Timer, interactionBack.m_TimerInteraction, interactionBack.m_LocalRand, interactionBack.m_AnimNormalisedTime });
        Assert.True(interactionBack.m_TimeInteractionStartedSetByServer);
        Assert.Equal(StateBasicInteraction.InteractionState.exiting, interactionBack.m_State);
        Assert.Equal(new[] { -3, -123456789 }, new[] { interactionBack.m_DataIndex, interactionBack.m_AnimHash });

        CloneableData._CloneableData cloneBack = GeneratedNetworkCode._Read_CloneableData_CloneableData(reader);
        Assert.Equal(new[] { -9, 1, 255, 42, int.MinValue }, new[] { cloneBack.m_ID, cloneBack.m_Sex, cloneBack.m_WardrobeType, cloneBack.m_IdentityID, cloneBack.m_RandomSeed });
        // Assert.Single also checks that the array came back with exactly its one element.
        ModifierData5L._ModifierData5L modifierBack = Assert.Single(cloneBack.m_Modifiers).m_ModifierData;
        Assert.Equal(new[] { 200, 3 }, new[] { (int)modifierBack.m_Type, modifierBack.m_AmountModifier });
        Assert.Equal(-1.5f, modifierBack.m_Amount);
        Assert.Equal(new byte[] { 1, 2, 255 }, modifierBack.m_TimeoutBytes);

        Assert.Equal(unchecked((int)0x80000005), GeneratedNetworkCode._ReadDoorState_None(reader).m_Flags);
        // One unit is 5 cm, cut toward zero: 1.27 comes back as 1.25 and -1.27 as -1.25.
        Vector3 compressed = GeneratedNetworkCode._ReadVector3Compressed5cm_None(reader);
        Assert.Equal(new Vector3(1.25f, -1.25f, -300f), compressed);
        // Equal positions: the last reader stopped exactly at the end of the buffer.
        Assert.Equal(writer.Position, reader.Position);
    }

    [Fact]
    public void DamageTravelsCompressedWithItsFlagsKnockbackAndSign()
    {
        // A null damage becomes a wrapper flagged IsNull, with no DamageData to rebuild.
        Damage_dataNet damage = Damage_dataNet.ValueOf(null);
        Assert.True(damage.IsNull);
        Assert.Null(damage.DamageData);

        // Made real damage and given values the compressed form must cut: a fraction past
        // thousandths, a radius between tenths, and knockback beyond its range.
        damage.IsNull = false;
        damage.Damage = -1.2345f;
        damage.Emp = 2.5f;
        damage.Radius = 2.35f;
        damage.m_Kills = 3;
        damage.m_NetPerp = -11;
        damage.PerfectShot = true;
        damage.SendMessage = false;
        damage.Knockback = new Vector3(2.5f, -20f, 0f);

        NetworkWriter writer = new NetworkWriter();
        GeneratedNetworkCode._WriteDamage_dataNet_None(writer, damage);
        NetworkReader reader = ReaderOf(writer);
        Damage_dataNet back = GeneratedNetworkCode._ReadDamage_dataNet_None(reader);
        Assert.Equal(writer.Position, reader.Position);

        // Damage comes back as -1.234 and the radius as 2.3, while Emp's 2.5 is exact; rounding to
        // four places only hides float noise.
        Assert.Equal((-1.234f, 2.5f, 2.3f), ((float)Math.Round(back.Damage, 4), back.Emp, (float)Math.Round(back.Radius, 4)));
        // m_NetPerp is compared as a long: -11 keeps its sign.
        Assert.Equal((3, -11L), (back.m_Kills, back.m_NetPerp));
        // RicochetAndDecals was never set, so it reads false; for knockback, x of 2.5 gives (2.5 +
        // 10) * 51 = 637.5, kept as 637 and read as 637/51 - 10, y of -20 is cut to -10, and z of
        // 0 stays 0.
        Assert.Equal((true, false, false, false), (back.PerfectShot, back.SendMessage, back.IsNull, back.RicochetAndDecals));
        // Each knockback axis is cut to [-10, 10] in steps of 1/51.
        Assert.Equal(new Vector3(637f / 51f - 10f, -10f, 0f), back.Knockback);

        // Under the step formula a packed 0 would read as -10 on each axis; here a zero knockback
        // packs to 0 and still reads back as zero.
        back.Knockback = Vector3.zero;
        Assert.Equal(0u, back.m_KnockBackValue);
        Assert.Equal(Vector3.zero, back.Knockback);
    }

    // Damage sent with its message flag on (the default) keeps it when the receiver rebuilds it.
    [Fact]
    public void DamageRebuiltFromTheNetworkKeepsItsSendMessageFlag()
    {
        NewAIWorld();
        // Five points of standard damage, everything else zero or null, with the message flag left
        // at its default.
        Damage_data sent = new Damage_data(WeaponAmmoType.standard, 5f, 0f, null, 0f, 0f, Vector3.zero, null);
        NetworkWriter writer = new NetworkWriter();
        GeneratedNetworkCode._WriteDamage_dataNet_None(writer, Damage_dataNet.ValueOf(sent));
        // DamageData rebuilds a Damage_data from the wire form that was just written and read.
        Damage_data back = GeneratedNetworkCode._ReadDamage_dataNet_None(ReaderOf(writer)).DamageData;
        Assert.True(back.m_SendMessage);
    }

    [Fact]
    public void ASyncVarChangeIsDirtyAndOnSerializeCarriesItToAnotherInstance()
    {
        // Two components of one type stand for the two ends: only the server's is written, the
        // others are filled from its bytes.
        NetworkGameManager server = new GameObject("Server").AddComponent<NetworkGameManager>();
        NetworkGameManager client = new GameObject("Client").AddComponent<NetworkGameManager>();

        // What the server writes, the other instance reads to the last byte.
        bool Carry(NetworkGameManager to, bool initialState)
        {
            NetworkWriter writer = new NetworkWriter();
            // OnSerialize's result says whether anything was dirty; the bytes are read back even
            // when it is false.
            bool wrote = server.OnSerialize(writer, initialState);
            NetworkReader reader = ReaderOf(writer);
            to.OnDeserialize(reader, initialState);
            Assert.Equal(writer.Position, reader.Position);
            return wrote;
        }

        // Nothing changed: nothing to send, but the zero mask is still written and read.
        Assert.False(Carry(client, false));

        // Two changes: one mask, then each value in the order of its bit.
        SaveGame.CurrentUser = new UserData("player");
        // Two synced values change; GameComplete is left alone, so the client's stays false.
        server.GodMode = true;
        server.Networkm_LogoName = "logo_7";
        Assert.True(Carry(client, false));
        Assert.True(client.GodMode);
        Assert.False(client.GameComplete);
        Assert.Equal("logo_7", client.Networkm_LogoName);

        // The full state of a new client carries every value, without a mask.
        server.GameComplete = true;
        // A fresh instance that never read the earlier delta, so only the initial-state pass can
        // give it GodMode.
        NetworkGameManager late = new GameObject("Late").AddComponent<NetworkGameManager>();
        Assert.True(Carry(late, true));
        Assert.True(late.GodMode);
        Assert.True(late.GameComplete);
    }

    // ---- addresses ----

    static (string, int) Parse(string address, int defaultPort)
    {
        string ip;
        int port;
        NetworkUtils.ParseNetworkAddress(address, out ip, out port, defaultPort);
        return (ip, port);
    }

    [Fact]
    public void NetworkAddressesAreSplitIntoHostAndPort()
    {
        // A number after the last colon is the port; without one the default is used.
        Assert.Equal(("127.0.0.2", 8000), Parse("127.0.0.2:8000", 7777));
        Assert.Equal(("example.org", 7777), Parse("example.org", 7777));
        // Bracketed IPv6 hosts lose their brackets; the port follows the closing bracket.
        Assert.Equal(("::1", 9000), Parse("[::1]:9000", 7777));
        Assert.Equal(("fe80::2", 7777), Parse("[fe80::2]", 7777));
        // Text after the last colon that is no number is not a port.
        Assert.Equal(("a:b", 1), Parse("a:b", 1));
        // A hybrid address keeps only its IPv4 part.
        Assert.Equal(("127.0.1.5", 7000), Parse("[::ffff:127.0.1.5]:7000", 7777));
        // A bracketed port that is no number throws.
        Assert.ThrowsAny<FormatException>(() => Parse("[::1]:9x", 7777));

        // What ToNetworkString writes parses back to the same host and port.
        Assert.Equal("[fe80::1]:1", NetworkUtils.ToNetworkString("fe80::1", 1));
        // Both an IPv6 and an IPv4 host survive the round trip, with a default port of 0 that
        // would show if the written port were lost.
        Assert.Equal(("fe80::1", 4242), Parse(NetworkUtils.ToNetworkString("fe80::1", 4242), 0));
        Assert.Equal(("127.0.0.9", 4242), Parse(NetworkUtils.ToNetworkString("127.0.0.9", 4242), 0));
    }

    [Fact]
    public void DelimitedStringsReplaceTheDelimiterInsideItems()
    {
        // Inside items the ',' delimiter becomes ';', and a null item stands as an empty one
        // between two delimiters.
        Assert.Equal("a;b,,c", NetworkUtils.ToDelimitedString(',', ';', "a,b", null, "c"));
        Assert.Equal("", NetworkUtils.ToDelimitedString(',', ';'));
        // The replacement lets the joined string split on ',' into exactly its three items.
        string[] fields = NetworkUtils.ToDelimitedString(',', ';', "SR", "7777", "My, server").Split(',');
        Assert.Equal(new[] { "SR", "7777", "My; server" }, fields);
    }

    // ---- users and saves ----

    static AIWorld NewAIWorld()
    {
        // Inactive while its fields are set, so the component wakes on SetActive(true) with an
        // ammo box and an empty civilian list already in place.
        GameObject go = new GameObject("AIWorld");
        go.SetActive(false);
        AIWorld world = go.AddComponent<AIWorld>();
        world.m_AmmoBox = new GameObject("AmmoBox").transform;
        world.m_CivTemplate = new CivilianAI[0];
        go.SetActive(true);
        return world;
    }

    [Fact]
    public void UsersNeedAFolderNameAndKeepTheirConfiguration()
    {
        // Only "Bob Two" passes: an empty name, a leading space, a slash and ".." are all refused.
        Assert.Equal(new[] { false, false, false, false, true }, Array.ConvertAll(new[] { "", " bob", "a/b", "..", "Bob Two" }, SaveGame.ValidUserName));
        Assert.Null(SaveGame.GetUser("nobody"));

        // Counts raisings of the static event; it is unsubscribed before the assert so later tests
        // cannot bump the count.
        int changes = 0;
        Action changed = () => changes++;
        UserConfiguration.LogoChangedEvent += changed;
        UserData user = SaveGame.CreateUser("bob");
        Assert.True(user.Persistent);
        user.UserConfiguration.UserColor = Color.red;
        // A colour alone leaves the configuration incomplete; once the logo and Ironman mode are
        // set as well it is complete.
        Assert.False(user.IsConfigurationComplete());
        user.UserConfiguration.Logo = "logo_3";
        user.UserConfiguration.IronmanMode = true;
        UserConfiguration.LogoChangedEvent -= changed;
        Assert.Equal(2, changes);
        Assert.True(user.IsConfigurationComplete());
        Assert.True(user.Save());

        // Read back from the user's folder with all five values as saved, and it is the only user
        // listed.
        UserData loaded = SaveGame.GetUser("bob");
        Assert.Equal(("bob", true, Color.red, "logo_3", true), (loaded.UserName, loaded.Persistent, loaded.UserConfiguration.UserColor, loaded.UserConfiguration.Logo, loaded.UserConfiguration.IronmanMode));
        Assert.Equal(new[] { "bob" }, SaveGame.GetUsers().ConvertAll(u => u.UserName));
        // A user built directly rather than through CreateUser is not persistent.
        Assert.False(new UserData("dev").Persistent);
    }

    [Fact]
    public void LoadedOptionsAreCutToTheirStringLengthsAndGetAUsablePort()
    {
        // Same inactive-then-activate order as NewAIWorld, so the options exist when the component
        // wakes.
        GameObject go = new GameObject("DebugOptions");
        go.SetActive(false);
        DebugOptions options = go.AddComponent<DebugOptions>();
        options.m_UserOptions = new UserOptions();
        go.SetActive(true);

        // Each value breaks a limit: a 70-character name, a 19-character password and a port above
        // 65535.
        UserOptions saved = new UserOptions { m_MPPlayerName = new string('p', 70), m_MPServerName = "short", m_MPHostPassword = "0123456789abcdefXYZ", m_MPPort = "99999", m_Version = 1 };
        // The options file lies beside the game's own folder of the local application data, which
        // XDG_DATA_HOME makes this test's temporary folder.
        Directory.CreateDirectory(m_DataHome);
        using (FileStream stream = new FileStream(Path.Combine(m_DataHome, "options-test.xml"), FileMode.Create))
            new System.Xml.Serialization.XmlSerializer(typeof(UserOptions)).Serialize(stream, saved);
        // The path is relative to the game's own folder, so ".." reaches the file written straight
        // into m_DataHome.
        DebugOptions.Load(".." + Path.DirectorySeparatorChar + "options-test.xml");

        UserOptions loaded = DebugOptions.GetUser();
        // The name is cut to 64 characters and the password to its first 16, the short server name
        // stays, and the unusable port becomes 7777.
        Assert.Equal((new string('p', 64), "short", "0123456789abcdef", "7777"), (loaded.m_MPPlayerName, loaded.m_MPServerName, loaded.m_MPHostPassword, loaded.m_MPPort));
    }

    [Fact]
    public void ASaveInTheUsersSlotRestoresTheObjectsComponents()
    {
        NewAIWorld();
        GameObject agent = new GameObject("Agent");
        UID uid = agent.AddComponent<UID>();
        Energy energy = agent.AddComponent<Energy>();
        // The value the save must bring back after it is changed to 7 below.
        energy.SetRawEnergy(42f);

        // Without a user every slot is the one save file from before user folders.
        Assert.True(new SaveGame(new List<InputControl.PlayerEntity>(), 0f, 0, 0).Save(5));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "savegame.xml")));
        // A game without a user lists its one save as the legacy slot.
        Assert.Equal(SaveGame.LegacySlot, Assert.Single(SaveGame.GetSaveSlots()).SlotId);

        SaveGame.CurrentUser = SaveGame.CreateUser("alice");
        // A new user's folder: slot 3 holds nothing and no slot is active until a save.
        Assert.Null(SaveGame.Load(3));
        Assert.False(SaveGame.HasActiveSave());
        // The three numbers are stored as the save's checksums and checked after loading.
        Assert.True(new SaveGame(new List<InputControl.PlayerEntity>(), 12.5f, 3, 4).Save(3));
        Assert.True(File.Exists(Path.Combine(SaveGame.GetUserFolder("alice"), "save3.xml")));
        Assert.True(SaveGame.IsActive(3));
        Assert.True(new SaveGame(new List<InputControl.PlayerEntity>(), 1f, 0, 0).SaveAuto());
        // An autosave does not take the active slot from slot 3.
        Assert.True(SaveGame.IsActive(3));
        List<SaveSlotInfo> slots = SaveGame.GetSaveSlots();
        // One entry per slot plus the autosave slot; slot 0 was never saved, slots 3 and the
        // autosave were.
        Assert.Equal(SaveGame.SaveSlotCount + 1, slots.Count);
        Assert.Equal((true, false, false), (slots[0].Empty, slots[3].Empty, slots[SaveGame.AutoSaveSlot].Empty));

        energy.SetRawEnergy(7f);
        SaveGame loaded = SaveGame.Load(3);
        Assert.Equal((3, 4, 12.5f), (loaded.m_CheckSum1, loaded.m_CheckSum2, loaded.m_CheckSum3));
        List<string> events = new List<string>();
        Action<int, bool> onReset = (pass, last) => events.Add(pass + " " + last);
        Action onComplete = () => events.Add("complete");
        SaveGame.OnReset += onReset;
        SaveGame.OnLoadComplete += onComplete;
        // Restoring runs in phases: each call returns the next phase, 0 when done; the cap of ten
        // calls keeps a phase that never ends from hanging the test.
        int phase = loaded.RestoreFromSave(0);
        for (int i = 0; phase != 0 && i < 10; i++)
            phase = loaded.RestoreFromSave(phase);
        SaveGame.OnReset -= onReset;
        SaveGame.OnLoadComplete -= onComplete;
        Assert.Equal(0, phase);
        // OnReset fires once per pass with whether that pass is the last, then OnLoadComplete
        // once.
        Assert.Equal(new[] { "0 False", "1 True", "complete" }, events);
        Assert.Equal(42f, energy.EnergyValue);
        // The restored UID is registered in the world again under its own id.
        Assert.Same(uid, AIWorld.Get().GetUID(uid.GetID()));

        // Another user has other slots; changing the user forgets the active slot.
        SaveGame.CurrentUser = SaveGame.CreateUser("carol");
        Assert.False(SaveGame.HasActiveSave());
        Assert.Null(SaveGame.Load(3));
        // -1: this user has no save slot in use.
        Assert.Equal(-1, SaveGame.GetFirstUserSaveSlot());
        // A save that can't be read loads as none and does not become the active one.
        File.WriteAllText(Path.Combine(SaveGame.GetUserFolder("carol"), "save7.xml"), "<SaveGame><m_CheckSum1>x");
        Assert.Null(SaveGame.Load(7));
        Assert.False(SaveGame.IsActive(7));
        // The unreadable file still occupies slot 7, so it counts as this user's first used slot.
        Assert.Equal(7, SaveGame.GetFirstUserSaveSlot());
    }

    // A compound's debuffs, switched on when it was saved, are on again once the save is loaded.
    [Fact]
    public void ACompoundsDebuffsComeBackFromASave()
    {
        NewAIWorld();
        GameObject go = new GameObject("Compound");
        go.AddComponent<UID>();
        Compound compound = go.AddComponent<Compound>();
        compound.m_HealthDebuffEnabled = true;
        // Saved with the debuff on, then switched off, so only the restore can turn it on again.
        Assert.True(new SaveGame(new List<InputControl.PlayerEntity>(), 0f, 0, 0).Save(1));
        compound.m_HealthDebuffEnabled = false;

        SaveGame loaded = SaveGame.Load(1);
        // Same capped phase loop as the save-slot test: restore until a call returns 0.
        for (int phase = loaded.RestoreFromSave(0), i = 0; phase != 0 && i < 10; i++)
            phase = loaded.RestoreFromSave(phase);
        Assert.True(compound.m_HealthDebuffEnabled);
    }
}
