// Part of the engine stand-in: UnityEngine.Events, events that scripts add listeners to and invoke, and the calls
// that the inspector sets on them (persistent calls).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// The listeners added at run time, called in the order they were added; a listener may remove itself while called.
	// The calls that the inspector set come first; they are serialized with the event, so a copy of the object that holds
	// it calls the copy of their target.
	[Serializable]
	public abstract class UnityEventBase
	{
		[Serializable]
		internal class PersistentCall
		{
			[SerializeField] internal Object m_Target;
			[SerializeField] internal string m_MethodName;
			[SerializeField] internal int m_IntArgument;
			[SerializeField] internal bool m_HasIntArgument;
		}

		[SerializeField]
		internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		[NonSerialized]
		List<Delegate> m_listeners = new List<Delegate>();

		internal void InvokePersistent()
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
				if (call.m_Target != null)
					call.m_Target.GetType().GetMethod(call.m_MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, call.m_HasIntArgument ? new[] { typeof(int) } : Type.EmptyTypes, null).Invoke(call.m_Target, call.m_HasIntArgument ? new object[] { call.m_IntArgument } : null);
		}

		List<Delegate> Listeners => m_listeners ?? (m_listeners = new List<Delegate>());

		internal void Add(Delegate d)
		{
			if (d != null)
				Listeners.Add(d);
		}

		internal void Remove(Delegate d) => Listeners.Remove(d);

		internal Delegate[] Current => Listeners.ToArray();
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);

		public void Invoke()
		{
			InvokePersistent();
			foreach (Delegate d in Current)
				((UnityAction)d)();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);

		public void Invoke(T0 arg0)
		{
			foreach (Delegate d in Current)
				((UnityAction<T0>)d)(arg0);
		}
	}
}
