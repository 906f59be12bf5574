/*
 * Runs an endless coroutine that creates random FakeGameMatch listings and passes each one whose
 * name passes the filter to the GameServerFound callback. Assigning the callback starts the loop,
 * and assigning null stops it. Disabling the component stops the loop, and enabling it resumes the
 * loop if a callback is set. Pings are simulated with a random delay and result.
 */
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;

public class FakeMatchMakerService :  MonoBehaviour, IGameDiscoveryService
{
    private CoroutineBehaviour m_GetServersRoutine;
    private System.Action<IGameMatch> m_GameServerFound;
    private string m_ServerNameFilter;
    protected bool m_Local = true;
    /// <summary>
    /// The loop waits Random.value divided by this between listings, so each gap is 0 to 0.2 s.
    /// </summary>
    private float m_AvgServersFoundPerSecond = 5f;

    // Factory

    public static FakeMatchMakerService Construct ()
    {
        // AddComponent runs Awake at once, so the coroutine wrapper exists before any caller sets
        // GameServerFound. OnEnable also runs here, but with no listener yet it starts nothing.
        FakeMatchMakerService serv = new GameObject(typeof(FakeMatchMakerService).ToString()).AddComponent<FakeMatchMakerService>();
        return serv;
    }

    /// <summary>
    /// Stops the search; OnEnable restarts it if a listener is still assigned.
    /// </summary>
    void OnDisable()
    {
        m_GetServersRoutine.Stop();
    }

    void OnEnable()
    {
        if (m_GameServerFound != null)
            StartSearching();
    }
    
    void Awake()
    {
        // Every start, stop and running check in this class goes through this wrapper, so it must
        // be created before the others are used.
        m_GetServersRoutine = CoroutineBehaviour.Add(gameObject, GetServersCoroutine);
    }

    public System.Action<IGameMatch> GameServerFound
    {
        get { return m_GameServerFound; }
        set
        {
            m_GameServerFound = value;
            // The assignment takes effect immediately: a non-null callback starts the search and
            // null stops it.
            OnListenerChanged();
        }
    }

    private void OnListenerChanged()
    {
        if (m_GameServerFound == null)
            StopSearching();
        else if (m_GameServerFound != null)
            StartSearching();
    }

    private void StartSearching()
    {
        // This guard keeps a repeated assignment of the listener from starting a second copy of
        // the loop.
        if (!m_GetServersRoutine.Running())
            m_GetServersRoutine.Invoke();
    }

    private void StopSearching()
    {
        m_GetServersRoutine.Stop();
    }

    public void AddMatch(string matchName, uint maxPlayers, bool isPublic, string password)
    {
        Debug.Log ("FakeMatchMakerService add match");
    }

    public void SetServerNameFilter(string serverName)
    {
        // A null or empty value disables filtering. Otherwise, a listing's name must contain this
        // text, ignoring case.
        m_ServerNameFilter = serverName;
    }

    /// //////////////////////////////////////////////////////////////////////////////////////////
    // Interface
    /// 
    public Coroutine DoGetPing(IGameMatch gameMatch, int timeoutMs, ValueWrapper<int> pingResult)
    {
        // The routine runs on this component, so it ends if the component's GameObject is disabled
        // or destroyed.
        return StartCoroutine(GetPingRoutine(gameMatch, timeoutMs, pingResult));
    }

    public bool IsListening()
    {
        return m_GetServersRoutine.Running();
    }

    public void Refresh()
    {
    }


    /// /////////////////////////////////////////////////////////////////////////////////////////
    /// Coroutine
    /// 
    System.Collections.IEnumerator GetPingRoutine(IGameMatch gameMatch, int timeoutMs, ValueWrapper<int> pingResult)
    {
        // The ping is 10 to 1999 ms, and the wait is capped at the timeout. With a 500 ms timeout,
        // a 1200 ms ping waits 0.5 s and writes -1, while a 300 ms ping waits 0.3 s and writes
        // 300.
        int pingTime = UnityEngine.Random.Range(10, 2000);
        float waitTime = System.Math.Min(timeoutMs, pingTime) / 1000f;
        yield return this.WaitForSeconds(waitTime, true);
        if (pingTime > timeoutMs)
        {
            pingResult.Value = -1;
        }
        else
        {
            pingResult.Value = pingTime;
        }
    }

	/// <summary>
	/// Something has joined the server
	/// </summary>
	/// <param name="gameMatch"></param>
	public void OnJoinGame(IGameMatch gameMatch)
	{
	}

	/// <summary>
	/// Something has disconnected from the server
	/// </summary>
	/// <param name="gameMatch">Game match.</param>
	public void OnDisconnectGame(IGameMatch gameMatch){
	}

    System.Collections.IEnumerator GetServersCoroutine ()
    {
        // The loop never ends by itself and is ended only by Stop.
        while (true)
        {
			FakeGameMatch fakeGameServerListing = new FakeGameMatch ();
			// Every listing gets the same dotted address, built from four constant parts.
			fakeGameServerListing.m_ServerAddress = string.Format ("{0}.{1}.{2}.{3}", 8, 8, 8, 8);
			if (string.IsNullOrEmpty (m_ServerNameFilter) || fakeGameServerListing.GetServerName ().ContainsIgnoreCase (m_ServerNameFilter)) {
				// This reads the property, so it uses whichever listener is current when each
				// listing is produced.
				Utils.SafeInvoke (GameServerFound, fakeGameServerListing);
			}
			yield return this.WaitForSeconds (Random.value / m_AvgServersFoundPerSecond, true);
        }
    }
}
