using System;

/// <summary>
/// Bits of CoverNode.m_CoverFlags. The low four bits are not flags: they hold the player ID that
/// owns a fake node, so every flag starts above them. The values are those of CoverFlag.
/// </summary>
[Flags]
public enum CoverFlags
{
	HALFHEIGHT = (int)CoverFlag.HalfHeight,
	/// <summary>
	/// Cover stepped out of to the left; RIGHT to the right. A node with neither, and not half
	/// height, is for the player only.
	/// </summary>
	LEFT = (int)CoverFlag.LeftCover,
	RIGHT = (int)CoverFlag.RightCover,
	WALL = (int)CoverFlag.WallCover,
	/// <summary>
	/// A pooled copy of another node, handed out to one player at a time.
	/// </summary>
	FAKE = (int)CoverFlag.Fake,
	/// <summary>
	/// The node was set up for a client; CopyFrom keeps this bit with the owner ID.
	/// </summary>
	COVER_FROMCLIENT = (int)CoverFlag.LocalAlloc,
	COVER_FROMSERVER = 0x01000000,
}
