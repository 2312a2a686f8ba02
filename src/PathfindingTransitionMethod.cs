/*
 * Bit flags for path transition methods, one bit each, so several can be combined.
 */
using System;

[Flags]
public enum PathfindingTransitionMethod
{
	None = 0x0,
	Warp = 0x1,
	Wormhole = 0x2,
	FreeMovement = 0x4,
	Portal = 0x8
}
