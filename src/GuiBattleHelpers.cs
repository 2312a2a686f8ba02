using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// What several battle windows show the same way: where the battle is, and how well ships fight at
/// a range.
/// </summary>
public static class GuiBattleHelpers
{
	/// <summary>
	/// The mean efficiency of the ships at the named range (0 to 1); 0 with no ship.
	/// </summary>
	public static float GetAverageRangeEfficiency(IEnumerable<IEncounterShipRequestedData> shipsData, string rangeName)
	{
		Dictionary<StaticString, float> efficiencies = new Dictionary<StaticString, float>();
		StaticString rangeKey = new StaticString(rangeName);
		float total = 0f;
		int count = 0;
		foreach (IEncounterShipRequestedData shipData in shipsData)
		{
			if (shipData == null || shipData.Ship == null)
			{
				continue;
			}

			shipData.Ship.ComputeRangeEfficiencies(efficiencies);
			float efficiency;
			total += efficiencies.TryGetValue(rangeKey, out efficiency) ? efficiency : 0f;
			count++;
		}

		return (count > 0) ? (total / (float)count) : 0f;
	}

	/// <summary>
	/// Names the battle's place and its arena; a label or tooltip given as null is left out.
	/// </summary>
	public static void RefreshLocationAndArena(Encounter encounter, AgePrimitiveLabel locationLabel, AgeTooltip locationTooltip, AgePrimitiveLabel arenaNameLabel, AgeTooltip arenaTooltip)
	{
		if (encounter == null)
		{
			return;
		}

		string locationName = (encounter.Orbit != null) ? encounter.Orbit.LocalizedName : string.Empty;
		if (locationLabel != null)
		{
			locationLabel.Text = locationName;
		}

		if (locationTooltip != null)
		{
			locationTooltip.Content = locationName;
		}

		EncounterArenaDefinition arenaDefinition = (encounter.Arena != null) ? encounter.Arena.ArenaDefinition : null;
		if (arenaDefinition == null)
		{
			return;
		}

		if (arenaNameLabel != null)
		{
			arenaNameLabel.Text = Gui.GetLocalizedTitle(arenaDefinition.Name, false);
		}

		if (arenaTooltip != null)
		{
			arenaTooltip.Content = Gui.GetLocalizedDescription(arenaDefinition.Name);
		}
	}
}
