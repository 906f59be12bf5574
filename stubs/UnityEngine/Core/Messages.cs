// Part of the engine stand-in: finds the engine's messages (Awake, Start, Update, ...) on a script by name, public or not.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), MethodInfo> ms_cache = new Dictionary<(Type, string), MethodInfo>();

		// The most derived method of that name with no parameters, declared below MonoBehaviour.
		internal static MethodInfo Find(Type type, string name)
		{
			if (ms_cache.TryGetValue((type, name), out MethodInfo found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
					if (m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition)
					{
						found = m;
						break;
					}
				if (found != null)
					break;
			}
			ms_cache[(type, name)] = found;
			return found;
		}

		// For SendMessage: a method of that name taking nothing or the one value given.
		internal static MethodInfo FindWithArgument(Type type, string name, object value)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
						continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 || (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))))
						return m;
				}
			return null;
		}

		internal static bool Send(MonoBehaviour target, string name)
		{
			MethodInfo m = Find(target.GetType(), name);
			if (m == null)
				return false;
			Invoke(target, m, null);
			return true;
		}

		// Calls the method; an exception is logged and the frame goes on, as in the engine.
		internal static void Invoke(MonoBehaviour target, MethodInfo m, object[] args)
		{
			try
			{
				m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}
	}
}
