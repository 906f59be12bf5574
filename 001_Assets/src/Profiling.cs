/*
 * Turns Unity's profiler and its binary log to sr_profile.log on or off together; turning it off
 * also clears the log file path.
 */
using UnityEngine;

public class Profiling : MonoBehaviour
{
	public static string m_ProfileLogPath = "sr_profile.log";
	
	public static void ToggleProfiling(bool enableProfiling)
	{
		Profiler.logFile = enableProfiling ? m_ProfileLogPath : null;
		Profiler.enabled = enableProfiling;
		Profiler.enableBinaryLog = enableProfiling;
	
		if(enableProfiling)
		{
			Debug.Log("Logging binary profiling data to " + Profiler.logFile);
		}
	}
}
