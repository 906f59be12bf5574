// Part of the engine stand-in: the UnityEngine.Networking attributes that mark sync vars, commands,
// client RPCs, server-only and client-only methods and a behaviour's network settings. The engine's
// weaver acted on them at build time; the code it generated is in the project's files, so here they
// only carry their values.
using System;

namespace UnityEngine.Networking
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute
	{
		public string hook;
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ClientRpcAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ServerAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ClientAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class NetworkSettingsAttribute : Attribute
	{
		public int channel = Channels.DefaultReliable;
		public float sendInterval = 0.1f;
	}
}
