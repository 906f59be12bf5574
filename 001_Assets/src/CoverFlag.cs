/*
 * Single-bit values at bits 25 through 30, with LeftRightHalf ORing the top three together.
 */
using System;

[Serializable]
enum CoverFlag
{
	LocalAlloc = 0x2000000,
	WallCover = 0x4000000,
	Fake = 0x8000000,
	LeftCover = 0x10000000,
	RightCover = 0x20000000,
	HalfHeight = 0x40000000,
	LeftRightHalf = (0x10000000 | 0x20000000 | 0x40000000),
}
