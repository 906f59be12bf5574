/// <summary>
/// Two kinds where Connection is 0, the default value, and ModifyNode is 1.
/// </summary>
public enum ConnectionType
{
	Connection,
	ModifyNode,
}
