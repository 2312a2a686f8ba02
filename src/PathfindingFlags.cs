/*
 * Bit flags for path searches, with Default as zero. IgnoreAll sets only the first four ignore
 * bits and leaves IgnoreCitadels out.
 */
using System;

[Flags]
public enum PathfindingFlags
{
	IgnoreVision = 0x10,
	IgnoreCloseBorder = 0x20,
	IgnoreInvisibleNodes = 0x40,
	IgnoreMovementSpeed = 0x80,
	FreeMovementOnly = 0x100,
	NoPortals = 0x200,
	IgnoreCitadels = 0x400,
	UseWormholeLength = 0x800,
	Default = 0x0,
	IgnoreAll = IgnoreVision | IgnoreCloseBorder | IgnoreInvisibleNodes | IgnoreMovementSpeed,
	TradeRoutes = 656,
	Hacking = 3616
}
