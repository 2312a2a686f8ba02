/*
 * Exposes the data that describes one ship: role, size and level names, experience and probe
 * figures, per-weapon-type power, fighter and bomber counts, absorption values and display flags.
 * It also offers lookups of properties, stats, images and titles by name.
 */
using Cyrotor;
using UnityEngine;

public interface IShipInfoProvider
{
	StaticString Role { get; }

	StaticString Size { get; }

	StaticString Level { get; }

	float CurrentExperience { get; }

	float ExperiencePerTurn { get; }

	float NextLevelExperience { get; }

	float CurrentProbeStock { get; }

	float MaximumProbeStock { get; }

	string ExpeditionPower { get; }

	string AutomatedShipCargo { get; }

	bool IsMercenary { get; }

	float KineticPower { get; }

	float MissilePower { get; }

	float LaserPower { get; }

	float BeamPower { get; }

	float FighterUnitsCount { get; }

	float BomberUnitsCount { get; }

	float PlatingAbsorption { get; }

	float ShieldAbsorption { get; }

	bool HasFakeMilitaryPower { get; }

	bool HasFakeHealth { get; }

	bool ShowIsKamikaze { get; }

	bool ShowHonorFleetBonuses { get; }

	float GetPropertyValue(StaticString propertyName);

	string GetStatValue(StaticString statName, bool formatHighAmount = false);

	/// <summary>
	/// The size argument is a StaticString name, not a pixel size.
	/// </summary>
	Texture2D GetImage(StaticString size);

	string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false);
}
