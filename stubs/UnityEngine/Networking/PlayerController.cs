// Part of the engine stand-in: UnityEngine.Networking.PlayerController, a player object of a
// connection under its player controller id.
namespace UnityEngine.Networking
{
	public class PlayerController
	{
		public short playerControllerId = -1;
		public NetworkIdentity unetView;
		public GameObject gameObject;

		public PlayerController()
		{
		}

		internal PlayerController(GameObject go, short playerControllerId)
		{
			gameObject = go;
			unetView = go.GetComponent<NetworkIdentity>();
			this.playerControllerId = playerControllerId;
		}
	}
}
