// Part of the engine stand-in: the editor's UnityEditor.Events.UnityEventTools, with which a scene's composer (the host)
// sets an event's calls as the inspector does.
using UnityEngine.Events;

namespace UnityEditor.Events
{
	public static class UnityEventTools
	{
		// A call of the target's method.
		public static void AddPersistentListener(UnityEventBase unityEvent, UnityAction call)
		{
			unityEvent.m_PersistentCalls.Add(new UnityEventBase.PersistentCall { m_Target = (UnityEngine.Object)call.Target, m_MethodName = call.Method.Name });
		}

		// A call of the target's method with an int argument.
		public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
		{
			unityEvent.m_PersistentCalls.Add(new UnityEventBase.PersistentCall { m_Target = (UnityEngine.Object)call.Target, m_MethodName = call.Method.Name, m_IntArgument = argument, m_HasIntArgument = true });
		}
	}
}
