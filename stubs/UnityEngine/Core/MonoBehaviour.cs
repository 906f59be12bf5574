// Part of the engine stand-in: UnityEngine.MonoBehaviour, the base of the scripts; the engine calls their messages by name.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_enableSent;
		internal bool m_started;
		internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

		internal override void OnHierarchyActiveChanged(bool active)
		{
			if (active)
			{
				if (!m_awoken)
				{
					m_awoken = true;
					EngineLoop.Register(this);
					Messages.Send(this, "Awake");
				}
				RefreshEnabled();
			}
			else
			{
				RefreshEnabled();
				StopAllCoroutines();
			}
		}

		internal override void OnEnabledChanged()
		{
			if (m_awoken)
				RefreshEnabled();
		}

		// Sends OnEnable or OnDisable when the script's state changes.
		void RefreshEnabled()
		{
			bool on = isActiveAndEnabled;
			if (on == m_enableSent)
				return;
			m_enableSent = on;
			Messages.Send(this, on ? "OnEnable" : "OnDisable");
		}

		internal override void SendDestroyMessages()
		{
			if (m_enableSent)
			{
				m_enableSent = false;
				Messages.Send(this, "OnDisable");
			}
			StopAllCoroutines();
			EngineLoop.CancelInvokes(this);
			if (m_awoken)
			{
				m_awoken = false;
				EngineLoop.Unregister(this);
				Messages.Send(this, "OnDestroy");
			}
		}

		// Coroutines.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new System.NullReferenceException("routine is null");
			if (m_gameObject == null || !m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutine.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.FindWithArgument(GetType(), methodName, value);
			if (m == null || !(m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }) is IEnumerator routine))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return StartCoroutine(routine);
		}

		public void StopCoroutine(Coroutine routine) => routine?.Stop();

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in m_coroutines.ToArray())
				if (c.m_routine == routine)
					c.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_coroutines.ToArray())
				c.Stop();
		}

		// Invoke: the method runs by name after the delay, in the frame loop.
		public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time);
	}
}
