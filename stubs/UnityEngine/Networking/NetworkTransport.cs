// Part of the engine stand-in: UnityEngine.Networking.NetworkTransport, the low-level transport. There
// is no transport here; only the asset id look-up is used.
namespace UnityEngine.Networking
{
	public class NetworkTransport
	{
		// The asset id a networked prefab is registered under, as text.
		public static string GetAssetId(GameObject go)
		{
			NetworkIdentity identity = go.GetComponent<NetworkIdentity>();
			return identity != null ? identity.assetId.ToString() : string.Empty;
		}
	}
}
