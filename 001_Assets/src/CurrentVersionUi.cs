/*
 * Shows the version string, followed by the connection type when one is set and the network
 * protocol version when it differs from the game version. The text is rebuilt on start, on enable
 * and whenever the network manager raises MultiplayerActive.
 */
using UnityEngine.UI;

[UnityEngine.RequireComponent(typeof(Text))]
public class CurrentVersionUi : UnityEngine.MonoBehaviour
{
	private void Start()
	{
		SetVersionText();
	}

	private void OnEnable()
	{
		SetVersionText();

		Manager.GetNetworkManager().MultiplayerActive += OnMultiplayerActiveChanged;
	}

	private void OnMultiplayerActiveChanged( bool _enabled )
	{
		SetVersionText();
	}

	private void OnDisable()
	{
		// Unity's null check skips the unsubscribe when the network manager is missing or
		// destroyed.
		if( Manager.GetNetworkManager() )
		{
			Manager.GetNetworkManager().MultiplayerActive -= OnMultiplayerActiveChanged;
		}
	}

	private void SetVersionText()
	{
		Text lText = GetComponent<Text>();

		lText.text = Manager.VersionString;

        var lConnectionType = Manager.GetNetworkManager().ClientConnectionType;
        if (lConnectionType != ClientConnectionType.None) // Don't show connection type when we are offline
        {
            lText.text = lText.text + " " + Manager.GetNetworkManager().GetCurrentConnectionTypeTxt();
        }
        if (SrNetworkManager.GetProtocolVersion() != Manager.Version)
		{
			lText.text += string.Format( " network ver: {0}", SrNetworkManager.GetProtocolVersion() );
		}
	}
}
