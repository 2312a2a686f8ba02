using System;

/// <summary>
/// How an encounter entity relates to a reference entity (itself, same ship, other flotilla, ...)
/// and its status; entities combine them.
/// </summary>
[Flags]
public enum EncounterEntityTags
{
	None = 0,
	Me = 1 << 0,
	Other = 1 << 1,
	SameShip = 1 << 2,
	OtherShip = 1 << 3,
	SameModule = 1 << 4,
	OtherModule = 1 << 5,
	SameFlotilla = 1 << 6,
	OtherFlotilla = 1 << 7,
	SameGroup = 1 << 8,
	OtherGroup = 1 << 9,
	SameCitadel = 1 << 10,
	OtherCitadel = 1 << 11,
	SameCitadelModule = 1 << 12,
	OtherCitadelModule = 1 << 13,
	Alive = 1 << 14,
	Inactive = 1 << 15,
	Deactivated = 1 << 16,
	Destroyed = 1 << 17
}
