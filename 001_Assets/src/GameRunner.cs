/*
 * Sets up a test session and, once play starts, optionally applies cheats. On enable,
 * StartGameRoutine waits until no game is running and the game-mode panel is ready, then copies
 * the inspector flags into DebugOptions. After waiting m_StartTurn frames, it chooses by
 * m_GameType: log in a dev user, host a LAN or Rs game, or join as a client. A client subscribes
 * OnServerFound to a discovery service, waits until m_TestMatch holds a match whose server name
 * contains TestHostName, unsubscribes and joins. ApplyCheatsRoutine runs alongside and, when the
 * instance is not a remote client, unlocks items, adds skills and disables jammers as configured.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameRunner : MonoBehaviour
{
	public enum GameType
	{
		SinglePlayer,
		MpLanHost,
		MpRsHost,
		MpLanClient,
		MpRsClient
	}

	public GameType m_GameType;

	public bool m_GodMode;

	public bool m_DisableJammers;

	[Tooltip("When running as client, keep reconnecting after 5 seconds of play")]
	public bool m_RepeateConnect;

	[Tooltip("Host name. If blank Environment.MachineName + -TEST-SERVER will be used. Do not use \"_\" or \",\" in name")]
	public string m_TestHostName;

	public float m_GameSpeed = 1f;

	public int m_StartTurn = 200;

	public bool m_AwardAllItems = true;

	public bool m_AwardAllSkills = true;

	public bool m_HideSplash = true;

	public bool m_FastCoolDowns = true;

	public bool m_SkipTutorial = true;

	public bool m_AutoAssignAgents = true;

	[AgentMask]
	public int m_AgentsToControl = AgentAI.AllAgentsMask;

	protected IGameMatch m_TestMatch;

	protected IGameDiscoveryService m_GameDiscoveryService;

	protected string TestClientPlayerName => TestHostName + "-CLIENT";

	protected string TestHostPlayerName => TestHostName + "-HOST";

	/// <summary>
	/// Server and player names all derive from this value, so a host and a client sharing
	/// m_TestHostName, or the same machine when it is blank, match each other. For example, machine
	/// BOX gives server BOX-TEST-SERVER and host player BOX-TEST-SERVER-HOST.
	/// </summary>
	protected string TestHostName
	{
		get
		{
			if (string.IsNullOrEmpty(m_TestHostName))
			{
				return global::System.Environment.MachineName + "-TEST-SERVER";
			}
			return m_TestHostName;
		}
	}

	private void OnEnable()
	{
		StartCoroutine(StartGameRoutine());
		StartCoroutine(ApplyCheatsRoutine());
	}

	private void OnDisable()
	{
		StopAllCoroutines();
		// While the application is quitting the discovery service is left alone; otherwise the
		// OnServerFound handler is detached.
		if (!Manager.ApplicationQuitting)
		{
			StopListening();
		}
	}

	private void StopListening()
	{
		if (m_GameDiscoveryService != null)
		{
			IGameDiscoveryService gameDiscoveryService = m_GameDiscoveryService;
			gameDiscoveryService.GameServerFound = (Action<IGameMatch>)Delegate.Remove(gameDiscoveryService.GameServerFound, new Action<IGameMatch>(OnServerFound));
			m_GameDiscoveryService = null;
		}
	}

	private IEnumerator StartGameRoutine()
	{
		// Waits for any running game to end first, so setup only begins while no game is in
		// progress.
		yield return this.WaitUntilFalse(() => Manager.Get().GameInProgress);

		DebugOptions.Get().m_HideSplashScreen = m_HideSplash;
		Manager.Get().m_AutoPauseTime = -1f;
		yield return Manager.Get().WaitForGameModePanel();
		DebugOptions.Get().m_HideIntro = true;
		DebugOptions.Get().m_DEBUG_GodMode = m_GodMode;
		DebugOptions.Get().m_DEBUG_FastCooldowns = m_FastCoolDowns;
		DebugOptions.GetUser().m_SkipTutorial = m_SkipTutorial;
		Debug.LogFormat("Waiting for {0} frames", m_StartTurn);
		// m_StartTurn counts frames, not turns: the default of 200 waits 200 end-of-frame points
		// before the game type is acted on.
		yield return this.WaitForEndOfFrame(m_StartTurn);
		DebugOptions.Get().SetGameSpeed(m_GameSpeed);
		switch (m_GameType)
		{
		case GameType.SinglePlayer:
			Manager.GetUIManager().GetMainMenuUi().UserLoginUi.SelectDevUser();
			break;
		case GameType.MpLanHost:
		case GameType.MpRsHost:
			yield return StartCoroutine(StartTestHostRoutine());
			break;
		case GameType.MpLanClient:
		case GameType.MpRsClient:
			yield return StartCoroutine(ClientTestRoutine());
			break;
		}
	}

	private IEnumerator ClientTestRoutine()
	{
		if (m_RepeateConnect)
		{
			yield return StartCoroutine(RepeatJoinRoutine());
		}
		else
		{
			yield return StartCoroutine(JoinTestHostRoutine());
		}
	}

	private IEnumerator StartTestHostRoutine()
	{
		DebugOptions.GetUser().m_MPPlayerName = TestHostPlayerName;
		DebugOptions.GetUser().m_MPServerName = TestHostName;
		if (m_GameType == GameType.MpLanHost)
		{
			Manager.GetUIManager().GetMainMenuUi().UserLoginUi.SelectHostLanDevUser();
		}
		else
		{
			Manager.GetUIManager().GetMainMenuUi().UserLoginUi.SelectHostRsDevUser();
		}
		Debug.Log("Waiting until local player has been assigned the default agent");
		// Agent assignment changes only after the host owns at least one agent, because both
		// helpers act on Manager.LocalPlayer.
		yield return this.WaitUntilTrue(() => Manager.LocalPlayer != null && Manager.LocalPlayer.GetOwnedAgents().Length > 0);
		if (m_AutoAssignAgents)
		{
			DropUndesiredAgents();
			ToggleDesiredAgents();
		}
	}

	/// <summary>
	/// Loops forever: join, wait for play, play five seconds, exit, then wait for the game-mode
	/// panel with a one-second pause on each side. It ends only when the runner's coroutines are
	/// stopped.
	/// </summary>
	private IEnumerator RepeatJoinRoutine()
	{
		while (true)
		{
			yield return StartCoroutine(JoinTestHostRoutine());
			yield return this.WaitUntilTrue(() => Manager.Get().GameInProgress);
			yield return new WaitForSeconds(5f);
			yield return Manager.Get().DoExitCurrentGame(false);
			yield return this.WaitForSeconds(1f, true);
			yield return Manager.Get().WaitForGameModePanel();
			yield return this.WaitForSeconds(1f, true);
		}
	}

	private IEnumerator JoinTestHostRoutine()
	{
		// Clearing m_TestMatch and any earlier subscription means each join waits for a fresh
		// discovery result and the handler is never attached twice.
		m_TestMatch = null;
		StopListening();
		// MpLanClient uses SimpleLan discovery, and any other client type uses the Unity service.
		GameDiscoveryServiceType gameDiscoverServiceType = ((m_GameType != GameType.MpLanClient) ? GameDiscoveryServiceType.Unity : GameDiscoveryServiceType.SimpleLan);
		m_GameDiscoveryService = Manager.GetNetworkManager().GetGameDiscoveryService(gameDiscoverServiceType);
		IGameDiscoveryService gameDiscoveryService = m_GameDiscoveryService;
		gameDiscoveryService.GameServerFound = (Action<IGameMatch>)Delegate.Combine(gameDiscoveryService.GameServerFound, new Action<IGameMatch>(OnServerFound));
		Debug.Log("Waiting for game match");
		yield return this.WaitUntilTrue(() => m_TestMatch != null);
		StopListening();
		DebugOptions.Get().m_MPPlayerName = TestClientPlayerName;
		yield return Manager.Get().DoJoinServerRoutine(m_TestMatch);
		// Agent requests are toggled only once the assignment panel is visible, and are then
		// confirmed with OnOk.
		yield return this.WaitUntilTrue(() => Manager.GetUIManager().GetMainMenuUi().AssignmentPanelUi.IsVisible());
		if (m_AutoAssignAgents)
		{
			ToggleDesiredAgents();
			Manager.GetUIManager().GetMainMenuUi().AssignmentPanelUi.OnOk();
		}
	}

	/// <summary>
	/// Releases every agent class outside m_AgentsToControl. For example, a mask selecting a single
	/// class drops all other classes.
	/// </summary>
	private void DropUndesiredAgents()
	{
		IEnumerable<AgentAI.AgentClass> agentsToControl = AgentAI.AgentClassesFromMask(m_AgentsToControl);
		foreach (AgentAI.AgentClass item in AgentAI.AgentClasses.Where((AgentAI.AgentClass _agentClass) => !agentsToControl.Contains(_agentClass)))
		{
			Manager.LocalPlayer.ClientDropControl(item);
		}
	}

	private void ToggleDesiredAgents()
	{
		foreach (AgentAI.AgentClass item in AgentAI.AgentClassesFromMask(m_AgentsToControl))
		{
			Manager.LocalPlayer.ClientToggleRequestedAgent(item);
		}
	}

	private void OnServerFound(IGameMatch _gameMatch)
	{
		// Matching is by substring, so a server name that contains TestHostName plus extra text
		// still counts. A later match overwrites an earlier one until the join routine stops
		// listening.
		if (_gameMatch.GetServerName().Contains(TestHostName))
		{
			Debug.LogFormat("Found game match {0}", _gameMatch.GetServerName());
			m_TestMatch = _gameMatch;
		}
	}

	private IEnumerator ApplyCheatsRoutine()
	{
		yield return this.WaitUntilTrue(() => Manager.Get().GameInProgress);
		// Cheats are applied only on an instance that is not a remote client.
		if (!SrNetworkManager.RemoteClient)
		{
			if (m_AwardAllItems)
			{
				Manager.GetItemManager().UnlockAllBlueprints(false);
			}
			if (m_AwardAllSkills)
			{
				Manager.GetSkillManager().AddAllSkills();
			}
			if (m_DisableJammers)
			{
				DisableAllJammers();
			}
		}
	}

	private void DisableAllJammers()
	{
		Jammer[] array = UnityEngine.Object.FindObjectsOfType<Jammer>();
		foreach (Jammer jammer in array)
		{
			jammer.gameObject.SetActive(false);
		}
	}
}
