/// <summary>
/// How important a line of an entity's debug log is; passed on as the log's level number.
/// </summary>
public enum DebugLogLevel
{
    INFO = 0,
}
