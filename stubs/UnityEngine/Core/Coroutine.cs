// Part of the engine stand-in: UnityEngine.Coroutine, a running IEnumerator of a script; the frame loop resumes it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal object m_wait;
		internal int m_stamp;
		internal float m_until;
		internal bool m_done;
		internal Coroutine m_child;
		internal readonly List<Coroutine> m_waiters = new List<Coroutine>();

		Coroutine() { }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, Coroutine parent)
		{
			Coroutine c = new Coroutine { m_owner = owner, m_routine = routine };
			owner.m_coroutines.Add(c);
			EngineLoop.ms_coroutines.Add(c);
			if (parent != null)
			{
				parent.m_child = c;
				c.m_waiters.Add(parent);
			}
			c.Step();
			return c;
		}

		internal void Stop()
		{
			if (m_done)
				return;
			m_done = true;
			m_owner.m_coroutines.Remove(this);
			EngineLoop.ms_coroutines.Remove(this);
			m_child?.Stop();
		}

		// Runs the routine up to its next yield and notes what it waits for.
		internal void Step()
		{
			while (!m_done)
			{
				m_wait = null;
				bool more;
				try
				{
					more = m_routine.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
				}
				// A routine that ran to its end has finished, also when its object was deactivated in that last step.
				if (!more)
				{
					Finish();
					return;
				}
				if (m_done)
					return;
				object y = m_routine.Current;
				if (y is IEnumerator nested)
				{
					Coroutine child = Start(m_owner, nested, this);
					if (child.m_done)
						continue;
					m_wait = child;
					return;
				}
				if (y is Coroutine other)
				{
					if (other.m_done)
						continue;
					other.m_waiters.Add(this);
					m_wait = other;
					return;
				}
				m_wait = y;
				m_stamp = y is WaitForEndOfFrame ? EngineLoop.ms_endOfFrames : Time.frameCount;
				if (y is WaitForSeconds w)
					m_until = Time.time + w.m_Seconds;
				return;
			}
		}

		void Finish()
		{
			Stop();
			foreach (Coroutine w in m_waiters)
				if (!w.m_done && w.m_wait == this)
				{
					if (w.m_child == this)
						w.m_child = null;
					w.Step();
				}
		}

		// Whether the routine is due after Update (endOfFrame false) or at the end of the frame (true): a routine
		// resumes in the part of a later frame that its yield names (WaitForSeconds once the time has come).
		internal bool IsDue(bool endOfFrame)
		{
			if (m_done || m_wait is Coroutine)
				return false;
			if (m_owner.m_destroyed)
			{
				Stop();
				return false;
			}
			if (m_wait is WaitForEndOfFrame)
				return endOfFrame && m_stamp < EngineLoop.ms_endOfFrames;
			if (endOfFrame || m_stamp >= Time.frameCount)
				return false;
			return !(m_wait is WaitForSeconds) || Time.time >= m_until;
		}
	}
}
