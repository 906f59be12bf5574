/*
 * Extends a Unity networking connection so object-spawn messages are measured before sending and
 * moved to a separate channel when they exceed a byte threshold. Initialize raises the
 * pending-buffer limit on the default reliable channel and on the large-spawn channel, so both
 * static channel ids must be set before any connection initializes. Every outgoing byte batch
 * passes through SendBytes, which records per-channel statistics before handing it to the base
 * class.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Multiplayer
{
	internal class SRNetworkConnection : NetworkConnection
	{
		public static int m_DefaultReliable;
		public static int LargeObjectSpawnChannel { get; set; }
		protected NetworkWriter m_TmpNetworkWriter = new NetworkWriter();
		public SrConnectionStats m_SrConnectionStats = new SrConnectionStats();

		//
		// Statics
		//
		public static int DefaultReliable
		{
			get { return m_DefaultReliable; }
			set { m_DefaultReliable = value; }
		}
	
		private static int _largeMessageThreshold					= 1400;
		public static int LargeMessageThreshold
		{
			get { return _largeMessageThreshold; }
			set { _largeMessageThreshold = value; }
		}

		/// <summary>
		/// While this holds any non-empty value, Send logs an error naming the hook for each
		/// message, but the message is still sent.
		/// </summary>
		public static string ms_ProcessingHook						= string.Empty;

		public static readonly int MaxPendingBuffers = 32;

		//
		// General Functions
		//
		public override void Initialize(string networkAddress, int networkHostId, int networkConnectionId, HostTopology hostTopology)
		{
			base.Initialize(networkAddress, networkHostId, networkConnectionId, hostTopology);

			SetChannelOption(DefaultReliable, ChannelOption.MaxPendingBuffers, MaxPendingBuffers);
			SetChannelOption(LargeObjectSpawnChannel, ChannelOption.MaxPendingBuffers, MaxPendingBuffers);
		}

		public override bool Send(short msgType, MessageBase msg)
		{
			if (ms_ProcessingHook != string.Empty)
			{
				VelleZo.LogErrorSQL(" Send Message During Hook:: " + ms_ProcessingHook);
			}

			if (msgType == MsgType.ObjectSpawn)
			{
				return RouteSpawnMessage(msg);
			}

			return base.Send(msgType, msg);
		}


		private bool RouteSpawnMessage(MessageBase msg)
		{
			// The scratch writer is reused, so it is rewound first; Position then equals the
			// serialized size. For example, 1500 bytes exceeds the default 1400 and goes out on
			// the large-object channel.
			m_TmpNetworkWriter.SeekZero();
			msg.Serialize(m_TmpNetworkWriter);
			if (m_TmpNetworkWriter.Position > LargeMessageThreshold)
			{
				Debug.LogErrorFormat("Sending MsgType.ObjectSpawn for large object {0}({1} bytes) via channel {2}", GetMessageObjectName(msg), m_TmpNetworkWriter.Position, LargeObjectSpawnChannel);
				return SendByChannel(MsgType.ObjectSpawn, msg, LargeObjectSpawnChannel);
			}

			return base.Send(MsgType.ObjectSpawn, msg);
		}

		private string GetMessageObjectName(MessageBase msg)
		{
			// Reflection finds a public instance field named netId, so a message type without one
			// yields Unknown; a name is returned only for objects already present in the client
			// scene.
			FieldInfo fieldNize = msg.GetType().GetField("netId", BindingFlags.Instance | BindingFlags.Public);
			if (fieldNize != null)
			{
				NetworkInstanceId netid = (NetworkInstanceId)fieldNize.GetValue(msg);
				NetworkIdentity foundIdentity;
				if (ClientScene.objects.TryGetValue(netid, out foundIdentity))
				{
					return foundIdentity.name;
				}
			}
			return "Unknown";
		}

		public override bool SendBytes(byte[] bytes, int numBytes, int channelId)
		{
			// Stats are recorded before the send, so failed sends still count toward the totals.
			m_SrConnectionStats.RecordStats(bytes, numBytes, channelId);
			bool value = base.SendBytes(bytes, numBytes, channelId);
			if (!value)    
			{
				Debug.LogErrorFormat("Failed sending bytes on channel {0} numBytes = {1} bytes", channelId, numBytes);
			}
			return value;
		}	
	}
}
