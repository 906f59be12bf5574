using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveLoadTests : GameTest
{
    // The saves go to a folder of this test, not to the user's own data folder.
    readonly DirectoryInfo m_DataHome = Directory.CreateTempSubdirectory("testsave-");
    readonly string m_OldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    public SaveLoadTests()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_DataHome.FullName);
    }

    public override void Dispose()
    {
        base.Dispose();
        SaveGame.CurrentUser = null;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_OldDataHome);
        m_DataHome.Delete(true);
    }

    static SaveGameListElementUi Row(LoadSavePanelUi page, int slot)
    {
        for (int i = 0; i < page.SaveGameListUi.ItemCount; i++)
        {
            SaveGameListElementUi row = page.SaveGameListUi.GetListElement(i).GetComponent<SaveGameListElementUi>();
            if (row.GetItemData().SlotId == slot)
                return row;
        }
        return null;
    }

    [Fact]
    public void TheGameSavedToASlotOnTheSavePageComesBackFromTheLoadPage()
    {
        Scenes.Runner = GameRunner.GameType.SinglePlayer;
        Scenes.Run(3000, GameUp);
        Assert.True(GameUp());
        // The runner's cheats (every skill level) come in first.
        Frames(3);
        SystemMenuPanelUi system = Manager.GetUIManager().GetMainMenuUi().SystemPanelUi;
        LoadSavePanelUi savePage = (LoadSavePanelUi)system.m_SaveGameMenuPanelUi;
        LoadSavePanelUi loadPage = (LoadSavePanelUi)system.m_LoadGameMenuPanelUi;

        MoneyManager money = Manager.GetMoneyManager();
        ProgressionManager progression = ProgressionManager.Get();
        // Scene 1's item to research.
        ItemManager items = Manager.GetItemManager();
        int research = items.GetAllItems().Single(i => i.CanBeResearch()).m_ID;
        SkillManager skills = SkillManager.Get();
        CloneManager clones = CloneManager.Get();

        money.SetCurrentFunds(5000);
        progression.AddKey(SecurityKey.Checkpoint_to_GRID);
        items.AddResearcher(research);
        Assert.True(skills.SpendSkillPoints(AgentAI.AgentClass.Soldier, 3));
        int skillPoints = skills.GetAgentSkillData(AgentAI.AgentClass.Soldier).m_AvailableSkillPoints;
        // A clone in the clone manager's list.
        clones.m_Cloneables.Add(new CloneableData(7));
        RelayBeacon beacon = Place("RelayBeacon", Vector3.zero, go => Beacon(go, 0), typeof(UID), typeof(Animation), typeof(RelayBeacon)).GetComponent<RelayBeacon>();
        Frames(1);
        beacon.InteractionEnd(null);
        Assert.True(beacon.IsActive());

        // Saving waits until the tutorial is finished, as a step of the level's story finishes it.
        Manager.GetUIManager().ShowSaveGames();
        Frames(3);
        Assert.True(savePage.IsVisible());
        string save = Path.Combine(SaveGame.GetUserFolder(SaveGame.CurrentUser.UserName), "save2.xml");
        Click(Row(savePage, 2).m_Button);
        Click(savePage.LoadSaveButton);
        Frames(3);
        Assert.False(File.Exists(save));
        Place("TutorialDone", Vector3.zero, go => go.GetComponent<AwardProgression>().m_ProgressionDataElement = ProgressionManager.TutorialElement, typeof(AwardProgression));
        Click(savePage.LoadSaveButton);
        Frames(3);
        Assert.True(File.Exists(save));

        Assert.True(money.OffsetFunds(-1000));
        progression.RemoveKey(SecurityKey.Checkpoint_to_GRID);
        items.StopResearch(research);
        Assert.True(skills.SpendSkillPoints(AgentAI.AgentClass.Soldier, 1));
        clones.DeleteCloneable(clones.GetCloneableData(7));

        Manager.GetUIManager().ShowLoadGames();
        Frames(3);
        Assert.True(loadPage.IsVisible());
        Assert.False(Row(loadPage, 5).m_Button.interactable);
        Click(Row(loadPage, 2).m_Button);
        Click(loadPage.LoadSaveButton);
        Frames(10);
        Assert.False(Manager.ptr.IsLoading());
        Assert.Equal(5000, money.GetCurrentFunds());
        Assert.True(progression.HasKey(SecurityKey.Checkpoint_to_GRID));
        Assert.True(progression.HasFinishedTutorial());
        Assert.True(items.IsResearchingItem(research));
        Assert.Equal(skillPoints, skills.GetAgentSkillData(AgentAI.AgentClass.Soldier).m_AvailableSkillPoints);
        Assert.Equal(7, clones.GetCloneableData(7).Id);
        Assert.True(beacon.IsActive());

        // An empty slot loads nothing and the game goes on.
        Manager.ptr.DoLoadGame(5);
        Frames(10);
        Assert.True(GameUp());
        Assert.False(Manager.ptr.IsLoading());
        Assert.True(progression.HasKey(SecurityKey.Checkpoint_to_GRID));
    }

    // Scene 1's skill, bought after the save (its one level adds 25 to the soldier's health), is gone after the load,
    // and so is its health.
    [Fact]
    public void ASkillLevelBoughtAfterTheSaveIsGoneWithItsHealthAfterTheLoad()
    {
        AgentAI agent = Game(b => UnityEngine.Object.FindObjectOfType<GameRunner>().m_AwardAllSkills = false);
        SkillManager skills = Manager.GetSkillManager();
        Assert.True(Manager.GetInputControl().DoSaveGame(2));
        agent.GetComponent<Skills>().AddXP(skills.GetXPRequired(0));
        Frames(5);
        Assert.True(skills.AddLevel(1));
        Assert.Equal(125f, agent.m_Health.GetMaxHealth(agent.m_Modifiers));

        Manager.ptr.DoLoadGame(2);
        Assert.True(Until(() => !Manager.ptr.IsLoading()));
        Assert.Equal(0, skills.GetSkillData(1).CurrentLevel);
        Assert.Equal(100f, agent.m_Health.GetMaxHealth(agent.m_Modifiers));
    }

    // Scene 1's drone gear (item 4) gives the agent a drone, docked on its back, which the save leaves out: the gear comes
    // back from the save and the drone from the gear, as the game makes it, also when the drone was gone before the load.
    [Fact]
    public void AnAgentSavedWithItsDroneDockedComesBackWithItsDroneGearAndADockedDrone()
    {
        AgentAI agent = Game();
        Items items = agent.GetItems();
        items.Add(4, -1, true, -1);
        Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<FlyingSimpleDroneAI>()?.transform.parent != null, 900), "the drone doesn't dock");
        Assert.True(Manager.GetInputControl().DoSaveGame(2));
        items.Remove(ItemSlotTypes.Gear, 0, true);
        Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<FlyingSimpleDroneAI>() == null, 600));

        Manager.ptr.DoLoadGame(2);
        Assert.True(Until(() => !Manager.ptr.IsLoading()));
        Assert.Equal(4, items.GetEquippedItem(ItemSlotTypes.Gear, 0)?.m_ID);
        Assert.True(Until(() => UnityEngine.Object.FindObjectsOfType<FlyingSimpleDroneAI>().SingleOrDefault()?.GetComponentInParent<AgentAI>() == agent, 900), "no drone docks on the agent");
        Assert.DoesNotContain("Error: SaveGame", m_Log.ToString());
        Assert.DoesNotContain("failed to find UID", m_Log.ToString());
    }

    // The last bonus type sits at the flags' top bit; a game saved with it earned has it again after the load.
    [Fact]
    public void TheLastBonusTypeEarnedBeforeTheSaveIsThereAfterTheLoad()
    {
        Game();
        ProgressionManager progression = ProgressionManager.Get();
        progression.SetGlobalBonus(ProgressionManager.BonusType.ShutDownPoisonGas);
        Assert.True(Manager.GetInputControl().DoSaveGame(2));

        Manager.ptr.DoLoadGame(2);
        Assert.True(Until(() => !Manager.ptr.IsLoading()));
        Assert.True(progression.HasGlobalBonus(ProgressionManager.BonusType.ShutDownPoisonGas));
    }

    // Leaving a game resets it: the district, faction and compound bonuses earned in it are gone.
    [Fact]
    public void BonusesEarnedInAGameAreGoneOnceThePlayerLeavesIt()
    {
        Game();
        ProgressionManager progression = ProgressionManager.Get();
        progression.SetDistrictBonus(ProgressionManager.BonusType.atmLocations, District.Industrial);
        progression.SetFactionBonus(ProgressionManager.BonusType.atmLocations, GroupID.Police);
        progression.SetCompoundBonus(ProgressionManager.BonusType.atmLocations, District.Industrial, Compound.CompoundType.Other);

        Manager.ptr.DoExitCurrentGame(false);
        Assert.True(Until(() => Menu.UserLoginUi.GameModePanelUi.IsVisible(), 3000));
        Assert.False(progression.HasDistrictBonus(ProgressionManager.BonusType.atmLocations, District.Industrial));
        Assert.False(progression.HasFactionBonus(ProgressionManager.BonusType.atmLocations, GroupID.Police));
        Assert.False(progression.HasCompoundBonus(ProgressionManager.BonusType.atmLocations, District.Industrial, Compound.CompoundType.Other));
    }
}
