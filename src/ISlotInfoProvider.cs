/// <summary>
/// Describes a slot: allowed module types, largeness, symmetry, marker display, multiplier and
/// special cost.
/// </summary>
public interface ISlotInfoProvider
{
	string[] ModuleTypeRestrictions { get; }

	bool IsLarge { get; }

	bool IsSymetrical { get; }

	bool ShowPositionMarker { get; }

	float Multiplier { get; }

	string SpecialCost { get; }
}
