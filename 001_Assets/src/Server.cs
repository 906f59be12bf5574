/// <summary>
/// The game's own connection point for clients, made once when the game starts (InputControl).
/// Connect hands each client the next connection id and tells it through Client.Connected.
/// </summary>
public class Server
{
	private static Server ms_Instance;

	private int m_NextConnectionId;

	public Server()
	{
		ms_Instance = this;
	}

	public static Server Get()
	{
		return ms_Instance;
	}

	public void Connect(Client _client)
	{
		_client.Connected(m_NextConnectionId++);
	}
}
