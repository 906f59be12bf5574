/*
 * Runs an ID checkpoint between an entry door and an exit door as a chain of coroutines. An agent
 * entering the trigger starts PeformScanRoutine: the exit closes, a countdown plays, the entry
 * closes and the scan runs. The progression manager's district bonus then decides between opening
 * both doors, or reopening only the entry and raising each scanned agent's wanted level. When the
 * last agent leaves, the chain is cancelled, an abort cue plays if a scan was still marked active,
 * and both doors open. m_Scanning and m_AgentsToScan are the shared state, and OnReset clears
 * both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CheckpointTrigger : MonoBehaviour
{
	[Tooltip("Enabled when scanner is inactive")]
	public GameObject m_Inactive;
	[Tooltip("Enabled when scan is initiating")]
	public GameObject m_Initiating;
	[Tooltip("Enabled when scan is in progress")]
	public GameObject m_ScanInProgress;
	[Tooltip("Enabled when scan failed")]
	public GameObject m_ScanFail;
	[Tooltip("Enabled when scan succeeded")]
	public GameObject m_ScanSuccess;
	[Tooltip("Played when agents leave scanner before scanning commences")]
	public SECTR_AudioCue m_OnAbortScan;
	[Tooltip("Played as soon as any agent walks into the scanner")]
	public SECTR_AudioCue m_OnEnterScanner;
	[Tooltip("Played when scan begins")]
	public SECTR_AudioCue m_OnScan;
	[Tooltip("Played when scan complete and access granted")]
	public SECTR_AudioCue m_OnAccessGranted;
	[Tooltip("Played when scan complete and access denied")]
	public SECTR_AudioCue m_OnAccessDenied;
	public Door m_Entry;
	public Door m_Exit;

	[Tooltip("District bonus type to determine if player has valid id (should be checkpointGate1 or checkpointGate2)")]
	public ProgressionManager.BonusType m_DistrictBonusType = ProgressionManager.BonusType.checkpointGate1;
	[Tooltip("Destination district on other side of checkpoint.")]
	public District m_DestinationDistrict = District.RedLight;
	[Tooltip("Countdown duration from time entered.")]
	public float m_ScanCountdownDuration = 5.0f;
	[Tooltip("How long it takes to scan.")]
	public float m_ScanDuration = 5.0f;
	[Tooltip("Time to wait after notifcations")]
	public float m_NotificationDelay = 2.0f;

	protected bool m_Scanning = false;
	protected readonly List<AgentAI> m_AgentsToScan = new List<AgentAI>();

	#region Initialization and cleanup.

	private void Awake()
	{
		SaveGame.OnReset += OnReset;
	}

	private void OnDestroy()
	{
		SaveGame.OnReset -= OnReset;
	}

	private void OnReset(int pass, bool lastPass)
	{
		// Only the final reset pass tears down the scan; earlier passes are ignored.
		if (lastPass)
		{
			StopAllCoroutines();
			m_Scanning = false;
			m_AgentsToScan.Clear();
			SetScannerInactive();
			
			// StartCoroutine fails on an inactive GameObject, so the door setup is skipped in that
			// case.
			if(gameObject.activeSelf)
				DoInitializeDoors();
		}
	}

	private void Start()
	{
		DoInitializeDoors();
	}

	private Coroutine DoInitializeDoors()
	{
		return StartCoroutine(InitializeDoors());
	}

	private IEnumerator InitializeDoors()
	{
		// Waits for each door in turn, so Open is called only on initialized doors.
		yield return StartCoroutine(m_Entry.WaitForInitialization());
		yield return StartCoroutine(m_Exit.WaitForInitialization());

		OpenEntryDoor();
		OpenExitDoor();
	}
	#endregion

	#region Scanner visuals

	/// <summary>
	/// Re-enabling shows the idle visual, whatever state the scanner was left in.
	/// </summary>
	private void OnEnable()
	{
		SetScannerInactive();
	}

	private void SetScannerInactive()
	{
		Utils.CheckedSetActive(m_Inactive, true);
		Utils.CheckedSetActive(m_Initiating, false);
		Utils.CheckedSetActive(m_ScanInProgress, false);
		Utils.CheckedSetActive(m_ScanFail, false);
		Utils.CheckedSetActive(m_ScanSuccess, false);
	}

	private void SetScanInitiating()
	{
		Utils.CheckedSetActive(m_Inactive, false);
		Utils.CheckedSetActive(m_Initiating, true);
		Utils.CheckedSetActive(m_ScanInProgress, false);
		Utils.CheckedSetActive(m_ScanFail, false);
		Utils.CheckedSetActive(m_ScanSuccess, false);
	}

	private void SetScanInProgress()
	{
		Utils.CheckedSetActive(m_Inactive, false);
		Utils.CheckedSetActive(m_Initiating, false);
		Utils.CheckedSetActive(m_ScanInProgress, true);
		Utils.CheckedSetActive(m_ScanFail, false);
		Utils.CheckedSetActive(m_ScanSuccess, false);
	}

	private void SetScanFail()
	{
		Utils.CheckedSetActive(m_Inactive, false);
		Utils.CheckedSetActive(m_Initiating, false);
		Utils.CheckedSetActive(m_ScanInProgress, false);
		Utils.CheckedSetActive(m_ScanFail, true);
		Utils.CheckedSetActive(m_ScanSuccess, false);
	}

	private void SetScanSuccess()
	{
		Utils.CheckedSetActive(m_Inactive, false);
		Utils.CheckedSetActive(m_Initiating, false);
		Utils.CheckedSetActive(m_ScanInProgress, false);
		Utils.CheckedSetActive(m_ScanFail, false);
		Utils.CheckedSetActive(m_ScanSuccess, true);
	}
	#endregion

	#region Trigger logic.

	private void OnTriggerEnter(Collider other)
	{
		var a = other.GetComponent<AgentAI>();
		if (a != null)
		{
			m_AgentsToScan.Add(a);
			// m_Scanning stays true until the grant or deny routine ends, so agents arriving
			// mid-scan only join the list and are included if access is denied.
			if (!m_Scanning)
				ActivateScanner();
		}
	}

	private void OnTriggerExit(Collider other)
	{
		// Non-agent colliders give null from GetComponent, and Remove ignores it.
		if (m_AgentsToScan.Count > 0)
		{
			m_AgentsToScan.Remove(other.GetComponent<AgentAI>());
			// Emptying the list mid-scan aborts the scan; after a finished scan it just reopens
			// both doors.
			if (m_AgentsToScan.Count == 0)
				DeactivateScanner();
		}
	}
	#endregion

	#region Scanner operation

	private void ActivateScanner()
	{
		// Stopping everything first keeps only one scan or teardown chain running.
		StopAllCoroutines();
		StartCoroutine(PeformScanRoutine());
	}

	private void DeactivateScanner()
	{
		StopAllCoroutines();
		StartCoroutine(DeactivateScannerRoutine());
	}

	private IEnumerator DeactivateScannerRoutine()
	{
		SetScannerInactive();
		// m_Scanning is false once PeformScanRoutine finishes, so leaving after a result plays no
		// abort cue.
		if (m_Scanning)
		{
			m_Scanning = false;
			yield return StartCoroutine(NotifyScanAborted());
		}

		OpenExitDoor();
		OpenEntryDoor();
	}

	private void OpenEntryDoor()
	{
		m_Entry.Open(false, null);
	}

	private void OpenExitDoor()
	{
		m_Exit.Open(false, null);
	}

	private void CloseExitDoor()
	{
		m_Exit.Close();
	}

	private void CloseEntryDoor()
	{
		m_Entry.Close();
	}

	private bool HasAccess()
	{
		return Manager.GetProgressionManager().HasDistrictBonus(m_DistrictBonusType, m_DestinationDistrict);
	}

	private IEnumerator PeformScanRoutine()
	{
		m_Scanning = true;
		// Each step is started and awaited in order, so StopAllCoroutines on this component
		// cancels the whole chain at whatever step it has reached.
		yield return StartCoroutine(InitiateScanRoutine());
		yield return StartCoroutine(ScanActiveRoutine());

		// Access is checked only after the full scan delay, against the bonus for
		// m_DistrictBonusType in m_DestinationDistrict.
		if (HasAccess())
			yield return StartCoroutine(GrantAccessRoutine());
		else 
			yield return StartCoroutine(DenyAccessRoutine());

		m_Scanning = false;
	}

	private IEnumerator ScanActiveRoutine()
	{
		Debug.Log("Id scan started");
		Manager.GetAudioManager().Play(m_OnScan, transform.position);
		SetScanInProgress();
		yield return new WaitForSeconds(m_ScanDuration);
		Debug.Log("Id scan finished");
	}

	private IEnumerator GrantAccessRoutine()
	{
		Debug.Log("Access granted");
		SetScanSuccess();
		yield return StartCoroutine(NotifyAccessGrantedRoutine());
		OpenEntryDoor();
		OpenExitDoor();
	}

	private IEnumerator DenyAccessRoutine()
	{
		Debug.Log("Access denied");
		SetScanFail();
		yield return StartCoroutine(NotifyAccessDeniedRoutine());
		// Only the entry reopens, so denied agents have to walk back out; the exit has stayed
		// closed since InitiateScanRoutine.
		OpenEntryDoor();

		// Every agent in the list at this moment gets a wanted level, including any who entered
		// during the scan.
		foreach (var agentAi in m_AgentsToScan)
			agentAi.AddWantedLevel();
	}

	private IEnumerator InitiateScanRoutine()
	{
		Debug.Log("Initiating scan procedure");
		// The exit closes at once, while the entry stays open through the countdown and others can
		// still walk in.
		CloseExitDoor();
		SetScanInitiating();

		yield return StartCoroutine(NotifyScanProcessInitiatedRoutine());
		CloseEntryDoor();
		// The scan begins only once the entry is fully shut.
		yield return StartCoroutine(m_Entry.WaitForFullyClosed());
	}
	#endregion

	#region Notifications and feedback

	private IEnumerator NotifyScanProcessInitiatedRoutine()
	{
		Debug.LogFormat("Notify scan process initiating in {0:0} seconds", m_ScanCountdownDuration);
		Manager.GetAudioManager().Play(m_OnEnterScanner, transform.position);
		yield return new WaitForSeconds(m_ScanCountdownDuration);
	}

	private IEnumerator NotifyAccessGrantedRoutine()
	{
		Debug.Log("Notifying access granted");
		Manager.GetAudioManager().Play(m_OnAccessGranted, transform.position);
		yield return new WaitForSeconds(m_NotificationDelay);
	}

	private IEnumerator NotifyAccessDeniedRoutine()
	{
		Debug.Log("Notifying access denied");
		Manager.GetAudioManager().Play(m_OnAccessDenied, transform.position);
		yield return new WaitForSeconds(m_NotificationDelay);
	}

	private IEnumerator NotifyScanAborted()
	{
		Debug.Log("Notifying scan aborted");
		Manager.GetAudioManager().Play(m_OnAbortScan, transform.position);
		yield return new WaitForSeconds(m_NotificationDelay);
	}
	#endregion
}
