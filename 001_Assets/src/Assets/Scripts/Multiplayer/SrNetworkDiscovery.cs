/*
 * Advertises and discovers LAN game servers over UDP broadcast on top of Unity's NetworkDiscovery,
 * using one component that switches between listening as a client and broadcasting as a server.
 * Assigning a non-null GameServerFound callback starts listening. Each received message is parsed
 * into a TcpIpGameMatch, filtered by server name and passed to that callback. StartServerBroadcast
 * instead advertises the hosted match as a comma-delimited string starting with "SR". A coroutine
 * then rebuilds that string every broadcast interval and restarts the broadcast when it changes.
 */
using System;
using System.Collections;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Multiplayer
{
	/// <summary>
	///     Search for a game on LAN in Spellraid format
	///     All communication with the lobby are done over UDP broadcast
	/// </summary>
	internal class SrNetworkDiscovery : NetworkDiscovery, IGameDiscoveryService, IGameBroadcastService
	{
		private const char Delim = ',';
		private const char DelimReplacement = '_';
		private const string Prefix = "SR";
		/// <summary>
		/// Read by every GetBroadcastData() call, so StartServerBroadcast must store it before
		/// building the first broadcast.
		/// </summary>
		private IGameMatch m_HostMatchDetails;
		private Action<IGameMatch> m_GameServerFound;
		/// <summary>
		/// A null or empty value lets every parsed server through. Otherwise the server name must
		/// contain it, ignoring case.
		/// </summary>
		private string m_ServerNameFilter;

		private float DataUpdateIntervalSec
		{
			get
			{
				// broadcastInterval is in milliseconds, so 1000 gives a wait of 1 second.
				return broadcastInterval/1000f;
			}
		}

		public Action<IGameMatch> GameServerFound
		{
			get
			{
				return m_GameServerFound;
			}
			set
			{
				m_GameServerFound = value;
				// Assigning the callback restarts listening when it is non-null and stops
				// listening when it is null.
				OnListenerChanged();
			}
		}

		public void SetServerNameFilter(string serverName)
		{
			m_ServerNameFilter = serverName;
		}

		public Coroutine DoGetPing(IGameMatch gameMatch, int timeoutMs, ValueWrapper<int> pingResult)
		{
			return Manager.GetNetworkManager().DoGetPing(gameMatch, timeoutMs, pingResult);
		}

		public bool IsListening()
		{
			return m_GameServerFound != null;
		}

		public void Refresh()
		{
		}

		private void OnListenerChanged()
		{
			if (m_GameServerFound == null)
			{
				StopListening();
			}
			if (m_GameServerFound != null)
			{
				StartListening();
			}
		}

		private void OnReceiveServerBroadcast(TcpIpGameMatch gameMatch)
		{
			GameServerFound.SafeInvoke(gameMatch);
		}

		public override void OnReceivedBroadcast(string fromAddress, string data)
		{
			TcpIpGameMatch matchOrNull;
			TryParseServerInfo(fromAddress, data, out matchOrNull);
			// The name filter is checked only after a successful parse, because matchOrNull is
			// null on failure.
			if (matchOrNull != null && (string.IsNullOrEmpty(m_ServerNameFilter) || matchOrNull.GetServerName().ContainsIgnoreCase(m_ServerNameFilter)))
			{
				OnReceiveServerBroadcast(matchOrNull);
			}
		}

		protected static string GetBroadcastData(string serverName, int currentPlayers, uint maxPlayers, int port, int gameServerFlags, string serverVersion)
		{
			// Fields go in the order prefix, port, current players, max players, name, flags,
			// version, matching indices 0 to 6 in TryParseServerInfo, e.g.
			// "SR,7777,2,4,Arena,0,1.2".
			return NetworkUtils.ToDelimitedString(Delim, DelimReplacement, Prefix, port.ToString(), currentPlayers.ToString(), maxPlayers.ToString(), serverName, gameServerFlags.ToString(), serverVersion);
		}

		protected static bool TryParseServerInfo(string fromAddress, string inputData, out TcpIpGameMatch tcpIpGame)
		{
			string[] splitResult = inputData.Split(new[]
			{
				Delim
			});
			// Messages with fewer than seven fields or another prefix are rejected. Fields after
			// index 6 are ignored.
			if (splitResult.Length >= 7 && splitResult[0] == Prefix)
			{
				try
				{
					Version version;
					Utils.TryParseVersion(splitResult[6], out version, Manager.VersionNone);

					// int.Parse throws on non-numeric or out-of-range fields. The catch logs the
					// error, and the code falls through to return null and false.
					tcpIpGame = new TcpIpGameMatch(fromAddress, int.Parse(splitResult[1]), int.Parse(splitResult[2]), int.Parse(splitResult[3]), splitResult[4], int.Parse(splitResult[5]), version);
					return true;
				}
				catch (Exception ex)
				{
					UnityEngine.Debug.LogWarningFormat("Failed parsing broadcast data {0}", ex);
				}
			}
			tcpIpGame = null;
			return false;
		}

		private void StartListening()
		{
			// Stops whichever role is active before Initialize and StartAsClient run again.
			if (isServer)
			{
				StopServerBroadcast();
			}
			if (isClient)
			{
				StopListening();
			}
			// Construct and the stop methods leave the object inactive, so it is reactivated here.
			gameObject.SetActive(true);
			Initialize();
			UnityEngine.Debug.Log("Start listening");
			StartAsClient();
		}

		private void StopListening()
		{
			if (isClient)
			{
				gameObject.SetActive(false);
				UnityEngine.Debug.Log("Stop listening");
				StopBroadcast();
			}
		}

		public void StartServerBroadcast(IGameMatch matchDetails)
		{
			m_HostMatchDetails = matchDetails;
			if (isServer)
			{
				StopServerBroadcast();
			}
			if (isClient)
			{
				StopListening();
			}
			gameObject.SetActive(true);
			StartAsServer(GetBroadcastData());
			// Deactivating the GameObject in StopServerBroadcast also ends this coroutine.
			StartCoroutine(UpdateDataRoutine());
		}

		private void StartAsServer(string data)
		{
			broadcastData = data;
			Initialize();
			UnityEngine.Debug.Log("Start broadcasting");
			StartAsServer();
		}

		private IEnumerator UpdateDataRoutine()
		{
			while (true)
			{
				var newBroadcastData = GetBroadcastData();
				// On a change the old broadcast stops, then one interval passes before the new
				// data is broadcast.
				if (newBroadcastData != broadcastData)
				{
					UnityEngine.Debug.LogWarning("Broadcast data changed, StopBroadcast");
					StopBroadcast();
					yield return new WaitForSeconds(DataUpdateIntervalSec);
					UnityEngine.Debug.LogWarningFormat("StartAsServer({0})", newBroadcastData);
					StartAsServer(newBroadcastData);
				}
				yield return new WaitForSeconds(DataUpdateIntervalSec);
			}
		}

		private string GetBroadcastData()
		{
			// The port comes from NetworkManager.singleton rather than from the match details.
			return GetBroadcastData(m_HostMatchDetails.GetServerName(), (int)m_HostMatchDetails.GetCurrentPlayers(), m_HostMatchDetails.GetMaxPlayers(),
				NetworkManager.singleton.networkPort, m_HostMatchDetails.GetServerFlags(), m_HostMatchDetails.GetServerVersion().ToString());
		}

		public void StopServerBroadcast()
		{
			// Does nothing while listening as a client, so a listener is never stopped here.
			if (isServer)
			{
				UnityEngine.Debug.Log("Stop broadcasting");
				StopBroadcast();
				gameObject.SetActive(false);
			}
		}

		public static SrNetworkDiscovery Construct()
		{
			var goDiscovery = new GameObject(typeof(SrNetworkDiscovery).Name);
			var discovery = goDiscovery.AddComponent<SrNetworkDiscovery>();
			discovery.gameObject.SetActive(false);
			discovery.showGUI = false;
			// Prevents the broadcast being driven by NetworkManager, so broadcastData carries the
			// SR string set in StartAsServer.
			discovery.useNetworkManager = false;
			return discovery;
		}
	}
}
