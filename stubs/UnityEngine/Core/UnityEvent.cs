// Part of the engine stand-in: UnityEngine.Events, events that scripts add listeners to and invoke, with the calls that
// the inspector sets (UnityEditor.Events.UnityEventTools), which are serialized with their event.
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

		// The inspector's calls: an object and the name of its method, called before the listeners added at run time.
		[SerializeField]
		internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		internal void InvokePersistent()
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
				if (call.m_Target != null)
					((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), call.m_Target, call.m_MethodName))();
		}
	}

	[Serializable]
	internal class PersistentCall
	{
		public Object m_Target;
		public string m_MethodName;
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

namespace UnityEditor.Events
{
	// The editor's setting of an event's inspector calls.
	public static class UnityEventTools
	{
		public static void AddPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction call)
		{
			unityEvent.m_PersistentCalls.Add(new UnityEngine.Events.PersistentCall { m_Target = (UnityEngine.Object)call.Target, m_MethodName = call.Method.Name });
		}
	}
}
