using System;

/// <summary>
/// Bits of CoverNode.m_CoverFlags. The low four bits are not flags: they hold the player ID that
/// owns a fake node, so every flag starts above them.
/// </summary>
[Flags]
public enum CoverFlags
{
	HALFHEIGHT = 0x10,
	/// <summary>
	/// Cover stepped out of to the left; RIGHT to the right. A node with neither, and not half
	/// height, is for the player only.
	/// </summary>
	LEFT = 0x20,
	RIGHT = 0x40,
	WALL = 0x80,
	/// <summary>
	/// A pooled copy of another node, handed out to one player at a time.
	/// </summary>
	FAKE = 0x01000000,
	/// <summary>
	/// The node was set up for a client; CopyFrom keeps this bit with the owner ID.
	/// </summary>
	COVER_FROMCLIENT = 0x02000000,
	COVER_FROMSERVER = 0x04000000,
}
