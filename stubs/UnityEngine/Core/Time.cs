// Part of the engine stand-in: UnityEngine.Time, advanced by the frame loop (EngineLoop.Frame).
using System.Diagnostics;

namespace UnityEngine
{
	/// <summary>
	/// Frame and fixed-step clocks advanced by the frame loop.
	/// </summary>
	public static class Time
	{
		static readonly Stopwatch ms_clock = Stopwatch.StartNew();
		static float ms_deltaTime;
		static float ms_unscaledDeltaTime;
		static float ms_fixedTime;
		internal static bool ms_inFixedStep;

		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		const float maximumDeltaTime = 1f / 3f;
		public static float deltaTime => ms_inFixedStep ? fixedDeltaTime : ms_deltaTime;
		public static float unscaledDeltaTime => ms_inFixedStep ? fixedDeltaTime : ms_unscaledDeltaTime;
		public static float timeSinceLevelLoad => time;
		public static float realtimeSinceStartup => (float)ms_clock.Elapsed.TotalSeconds;
		public static int captureFramerate { get; set; }

		internal static void BeginFrame(float unscaledDelta)
		{
			frameCount++;
			ms_unscaledDeltaTime = unscaledDelta;
			// The engine caps deltaTime at maximumDeltaTime; here a long frame keeps its whole
			// delta.
			ms_deltaTime = unscaledDelta * timeScale;
			unscaledTime += unscaledDelta;
			time += ms_deltaTime;
		}

		// The next fixed step, if one is due; a long frame gives at most maximumDeltaTime of steps.
		internal static bool NextFixedStep()
		{
			if (fixedDeltaTime <= 0f)
				return false;
			if (time - ms_fixedTime > maximumDeltaTime)
				ms_fixedTime = time - maximumDeltaTime;
			if (ms_fixedTime + fixedDeltaTime > time)
				return false;
			ms_fixedTime += fixedDeltaTime;
			return true;
		}

		internal static void ResetClock()
		{
			time = unscaledTime = ms_fixedTime = ms_deltaTime = ms_unscaledDeltaTime = 0f;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			ms_inFixedStep = false;
		}
	}
}
