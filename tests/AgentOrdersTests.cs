using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The soldier's orders in a single-player game started as the host does, with a level's beacon where it spawns.
public class AgentOrdersTests : GameTest
{
    // _level places what else the level holds, once scene 1 is in.
    static AgentAI StartWithSoldier(Action _level = null)
    {
        int idle = 0;
        return StartWithTheLevel(beacon => _level?.Invoke(), agent => ++idle > 30);
    }

    // An order as the game's input sends it.
    static void Order(CommandData _command)
    {
        Manager.GetInputControl().m_Client.IssueNewCommand(_command);
    }

    // The player clicks the soldier, then right-clicks the ground where the camera looks (the pointer rests in the middle
    // of the screen), as the scene's pointer events reach the input control.
    [Fact]
    public void AGotoOrderRunsTheAgentThereWithTheCameraFollowingAndLeavesItIdle()
    {
        AgentAI agent = StartWithSoldier(PlaceGround);
        Vector3 to = new Vector3(20f, 0f, 10f);
        ClickAt(agent.transform.position);
        ClickAt(to, PointerEventData.InputButton.Right);
        // The camera then follows the agent.
        Manager.GetCamera().Follow(agent.transform);
        Frames(10);
        Assert.True(agent.transform.position.x > 12.3f);
        Frames(300);
        Assert.InRange(Vector3.Distance(agent.transform.position, to), 0f, agent.m_StoppingDistanceRun + 0.5f);
        Assert.True(agent.m_Stack.IsEmpty());
        Assert.True(Manager.GetCamera().IsFollowing(agent.transform));
        // The camera's target sits on the ground, the agent a little above it.
        Assert.Equal((agent.transform.position.x, agent.transform.position.z), (Manager.GetCamera().GetTargetPos().x, Manager.GetCamera().GetTargetPos().z));
        Assert.Empty(Thrown());
    }

    // On screen (the engine's visibility call), the agent walks by its navigation, not the unseen character's cheap
    // movement. Sent off on a goto but held where it stands (blocked), it counts as stuck for whoever asks, once held for
    // over a second past its nav's start.
    [Fact]
    public void AnAgentHeldInPlaceOnItsWayCountsAsStuck()
    {
        AgentAI agent = StartWithSoldier(PlaceGround);
        Vector3 at = agent.transform.position;
        agent.IOnBecameVisible();
        Order(new CommandData(agent.m_UID.GetID(), CommandID.GOTO, at + new Vector3(60f, 0f, 0f)));
        Assert.True(Until(() => { agent.transform.position = at; return agent.m_Locomotion.IsStuck(); }, 300));
    }

    [Fact]
    public void AUseCoverOrderTakesTheAgentIntoThePlacedCover()
    {
        CoverNode node = new CoverNode { m_CoverID = 1, transform = new FakeTransform { position = new Vector3(16f, 0f, 12f), forward = Vector3.forward, right = Vector3.right } };
        AgentAI agent = StartWithSoldier(() =>
        {
            GameObject go = new GameObject("CoverManager");
            go.SetActive(false);
            CoverManager covers = go.AddComponent<CoverManager>();
            covers.m_CoverNodes.Add(node);
            // The bake leaves the next free ID in the manager.
            typeof(CoverManager).GetField("m_CoverID", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(covers, 2);
            go.SetActive(true);
        });
        Order(new CommandData(agent.m_UID.GetID(), CommandID.USE_COVER, (uint)node.m_CoverID, CommandFlags.TARGET_IS_INDEX));
        Frames(200);
        Assert.True(agent.IsInCover());
        Assert.IsType<StateInCover>(agent.m_Stack.Peek(StateLayer.MOVEMENT));
        Assert.DoesNotContain("goto origin", m_Log.ToString());
    }

    // Leaving cover, the agent turns by a fixed rotation to face out (here one degree, less than a frame's turn): it ends
    // facing that way, not turned past it.
    [Fact]
    public void AFixedRotationTurnsTheAgentByItsAngleAndNoFurther()
    {
        AgentAI agent = StartWithSoldier();
        Vector3 dir = Quaternion.AngleAxis(1f, Vector3.up) * agent.transform.forward;
        agent.SetFixedRotationTo(dir);
        Frames(10);
        Assert.InRange(Vector3.Angle(agent.transform.forward, dir), 0f, 0.1f);
    }

    [Fact]
    public void ARiderIsCarriedAlongTheZipwireToItsBottom()
    {
        zipwire zip = null;
        AgentAI agent = StartWithSoldier(() =>
        {
            GameObject go = new GameObject("Zipwire");
            go.SetActive(false);
            go.AddComponent<UID>();
            zip = go.AddComponent<zipwire>();
            zip.m_Top = new GameObject("Top").transform;
            zip.m_Top.position = new Vector3(12f, 8f, 12f);
            zip.m_Bottom = new GameObject("Bottom").transform;
            zip.m_Bottom.position = new Vector3(32f, 2f, 12f);
            zip.m_Wire = go.AddComponent<MegaWire>();
            zip.m_Wire.poles.AddRange(new[] { zip.m_Top, zip.m_Bottom });
            go.SetActive(true);
        });
        agent.PushStateZipWire(zip, false, false, false);
        Frames(60);
        float halfway = agent.transform.position.x;
        Assert.InRange(halfway, 12.5f, 31f);
        Frames(300);
        Assert.InRange(Vector3.Distance(zip.m_Bottom.position + new Vector3(0f, AIWorld.Get().m_ZipWireOffset, 0f), agent.transform.position), 0f, 0.01f);
        Assert.Null(agent.m_Stack.Find<StateZipwire>());
    }

    [Fact]
    public void XpFromTheAgentGivesAPointThatASkillBoughtOnTheSkillsPageSpendsOnItsHealthModifier()
    {
        // The runner's cheat would award every skill: here the player earns them.
        AgentAI agent = StartWithSoldier(() => UnityEngine.Object.FindObjectOfType<GameRunner>().m_AwardAllSkills = false);
        SkillManager skills = Manager.GetSkillManager();
        Assert.Equal(100f, agent.m_Health.GetMaxHealth(agent.m_Modifiers));
        agent.GetComponent<Skills>().AddXP(skills.GetXPRequired(0));
        Frames(5);
        Assert.Equal(1, skills.GetAgentSkillData(AgentAI.AgentClass.Soldier).m_AvailableSkillPoints);

        ScreensMoreTests.OpenLoadout();
        Menu.MainLoadOutMenuUi.ShowSkills();
        Assets.Scripts.ui.LoadOut.Skills.SkillsPanelUi page = Menu.MainLoadOutMenuUi.m_SkillsPanelUi;
        ListElementUi<SkillManager.SkillData> row = null;
        Assert.True(Until(() => (row = page.GetComponentInChildren<ListElementUi<SkillManager.SkillData>>()) != null));
        Click(row.m_Button);
        Click(page.AssignButton);
        Frames(1);
        Assert.Equal(1, skills.GetSkillData(1).CurrentLevel);
        Assert.Equal(0, skills.GetAgentSkillData(AgentAI.AgentClass.Soldier).m_AvailableSkillPoints);
        Assert.Equal(125f, agent.m_Health.GetMaxHealth(agent.m_Modifiers));
        Assert.Empty(Thrown());
    }
}
