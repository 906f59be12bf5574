// Part of the engine stand-in: Profiler and SystemLanguage (plain: no profiling is recorded).
namespace UnityEngine
{
	public static class Profiler
	{
		public static bool enabled { get; set; }
		public static string logFile { get; set; }
		public static bool enableBinaryLog { get; set; }
		public static uint GetTotalAllocatedMemory() => (uint)System.Math.Min(System.GC.GetTotalMemory(false), uint.MaxValue);
	}

	public enum SystemLanguage { Czech = 7, English = 10, French = 14, German = 15, Italian = 21, Russian = 30, Spanish = 34 }
}
