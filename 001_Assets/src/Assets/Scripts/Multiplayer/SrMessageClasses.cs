using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Multiplayer
{
	/// <summary>
	/// Per-channel counters: running byte total, largest single send, and the busiest frame seen.
	/// </summary>
	public class SrChannelStats
	{
		private readonly int m_ChannelId;
		private int m_BytesSent;
		private int m_LargestSend;

		private int m_BytesSentThisFrame;
		private int m_CurrentFrame;
	    private int m_MaxBytesPerFrame;
		private int m_MaxBytesPerFrameCount;

		//
		// Constructor
		//
		public SrChannelStats(int _channelId)
		{
			m_ChannelId						= _channelId;
		}

		public int BytesSent
		{
			get
			{
				return m_BytesSent;
			}
		}

		public void RecordStats(byte[] _bytes, int _numBytes)
		{
			// Save the total number of bytes sent
			m_BytesSent						= BytesSent + _numBytes;

			// Save the largest number of bytes sent
			if (_numBytes > m_LargestSend)
			{
				m_LargestSend				= _numBytes;
			}

			// Check if the current time is in this 'frame'
			if (m_CurrentFrame == Time.frameCount)
			{
				// Record bytes sent as part of _this_ frame
				m_BytesSentThisFrame		+= _numBytes;
			}
			else
			{
				// check if total of _this_ frame is larger than the largest
				if (m_BytesSentThisFrame > m_MaxBytesPerFrame)
				{
					// Save the largest value and frame#
					m_MaxBytesPerFrame		= m_BytesSentThisFrame;
					m_MaxBytesPerFrameCount	= m_CurrentFrame;

					if (DebugOptions.ms_DebugNetEnabled)
					{
						Debug.LogFormat("Max bytes per frame {0} channel {1} = {2} bytes", m_MaxBytesPerFrameCount, m_ChannelId, m_MaxBytesPerFrame);
					}
				}

				// setup a new frame to record values
				m_CurrentFrame				= Time.frameCount;
				m_BytesSentThisFrame		= 0;
			}
		}
	}

	public class SrConnectionStats
	{
		public Dictionary<int, SrChannelStats> m_ChannelStats = new Dictionary<int, SrChannelStats>();

		//
		// Properties
		//
		public int TotalBytesOut
		{
			get
			{
				int totalBytesOut			= 0;
				// Sums every channel seen so far; 0 when nothing has been sent.
				foreach (KeyValuePair<int, SrChannelStats> channelstat in m_ChannelStats)
				{
					totalBytesOut			+= channelstat.Value.BytesSent;
				}
				return totalBytesOut;
			}
		}

		//
		// General Functions
		//
		public void RecordStats(byte[] _bytes, int _numBytes, int _channelId)
		{
			RecordChannelStats(_bytes, _numBytes, _channelId);
		}

		private void RecordChannelStats(byte[] _bytes, int _numBytes, int _channelId)
		{
			// Channel stats are created on the first send on that channel.
			if (!m_ChannelStats.ContainsKey(_channelId))
			{
				m_ChannelStats.Add(_channelId, new SrChannelStats(_channelId));
			}

			m_ChannelStats[_channelId].RecordStats(_bytes, _numBytes);			
		}
	}
}
