// Part of the engine stand-in: UnityEngine.YieldInstruction and the waits that coroutines yield.
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// Waits the given seconds of unscaled time (the frame loop's); a coroutine runs it as a nested routine.
	public class WaitForSecondsRealtime : IEnumerator
	{
		readonly float m_Seconds;
		float m_WaitUntilTime = -1f;

		public WaitForSecondsRealtime(float time) { m_Seconds = time; }

		public object Current => null;

		public bool MoveNext()
		{
			if (m_WaitUntilTime < 0f)
				m_WaitUntilTime = Time.unscaledTime + m_Seconds;
			return Time.unscaledTime < m_WaitUntilTime;
		}

		public void Reset() { m_WaitUntilTime = -1f; }
	}
}
