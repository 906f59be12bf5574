/// <summary>
/// Whether the game can use more than the 2 GB of memory a plain 32-bit process gets.
/// </summary>
public static class LargeMemory
{
	/// <summary>
	/// True for a 64-bit process. A 32-bit process counts as low on memory.
	/// </summary>
	public static bool Enabled()
	{
		return System.Environment.Is64BitProcess;
	}
}
