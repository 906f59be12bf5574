/*
 * Plugin entry point that creates a StressTestRunner object on initialization. It starts the
 * combat test at once when -run_stress_test is on the command line.
 */
using UnityEngine;

public class StressTestPlugin : ISrPlugin
{
	public void Initialize()
	{
		StressTestRunner component = new GameObject(typeof(StressTestRunner).ToString()).AddComponent<StressTestRunner>();
		if (Utils.IsOnCommandLine("-run_stress_test"))
		{
			component.StartTest();
		}
	}

	public void Update()
	{
	}

	public string GetName()
	{
		return "StressTest";
	}
}
