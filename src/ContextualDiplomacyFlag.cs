using System;

/// <summary>
/// What changed between two empires, so that only the contextual terms depending on it are
/// updated. The values are bits of a byte (byte.MaxValue updates everything).
/// </summary>
[Flags]
public enum ContextualDiplomacyFlag : byte
{
	FleetInfluenceChanged = 1 << 0,
	FleetAttacked = 1 << 1,
	ColonizationChanged = 1 << 2,
	NodeRooted = 1 << 3,
	SystemLeeched = 1 << 4,
	TimeBubbleChanged = 1 << 5,
	HackTraced = 1 << 6
}
