// Part of the engine stand-in: UnityEngine.Events, events that scripts add listeners to and invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// The listeners added at run time, called in the order they were added; a listener may remove itself while called.
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized]
		List<Delegate> m_listeners = new List<Delegate>();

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
