/*
 * A read-only contract for the figures a garrison shows: its GUID and assigned hero; current and
 * maximum health, manpower and movement points; military power, unit counts, cargo and destination
 * text; and status flags. GetGuiShips is its only method.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IGarrisonInfoProvider
{
	GameEntityGUID GUID
	{
		get;
	}

	float CommandPoints
	{
		get;
	}

	Hero AssignedHero
	{
		get;
	}

	float ExpeditionPower
	{
		get;
	}

	float Health
	{
		get;
	}

	float HealthRegenPercentage
	{
		get;
	}

	float MaximumHealth
	{
		get;
	}

	float Manpower
	{
		get;
	}

	float MaximumManpower
	{
		get;
	}

	float ManpowerRegen
	{
		get;
	}

	float MovementPoints
	{
		get;
	}

	float MaximumMovementPoints
	{
		get;
	}

	float OffensiveMilitaryPower
	{
		get;
	}

	float DefensiveMilitaryPower
	{
		get;
	}

	float ActionPoints
	{
		get;
	}

	float FighterUnitsCount
	{
		get;
	}

	float BomberUnitsCount
	{
		get;
	}

	string AutomatedFleetCargo
	{
		get;
	}

	string Destination
	{
		get;
	}

	bool HasFakeMilitaryPower
	{
		get;
	}

	bool HasFakeHealth
	{
		get;
	}

	bool ShowIsKamikaze
	{
		get;
	}

	bool ShowHonorFleetBonuses
	{
		get;
	}

	bool IsInvisible
	{
		get;
	}

	bool InvisibilityDetected
	{
		get;
	}

	/// <summary>
	/// includeHero defaults to false, so a caller that omits it asks for the list without the hero.
	/// </summary>
	IEnumerable<GuiShip> GetGuiShips(bool includeHero = false);
}
