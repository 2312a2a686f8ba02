/*
 * Defines a pirate lair's loot table and rolls it. GetLoot draws up to Picks distinct entries by
 * weight, without replacement. It uses a random stream seeded from the galaxy seed, the lair GUID
 * and the current turn, so repeat calls for one lair on one turn replay the same draws. Entries
 * the empire cannot pick are thrown away without using up a pick. PostDeserialization replaces a
 * missing resource array with an empty one and logs Picks values that are out of range.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Utilities;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;

public class PirateDroplist
{
	[XmlAttribute("Picks")]
	public int Picks { get; private set; }

	[XmlElement("DroppableResource")]
	public DroppableResource[] DroppableResources { get; private set; }

	public PirateDroplist()
	{
	}

	public Dictionary<StaticString, float> GetLoot(PirateLair lair, Empire empire)
	{
		SimulationObjectWrapper wrapper = empire;
		float wrapperMultiplier = wrapper.GetPropertyValue(SimulationProperties.Empire.PirateLairLootMultiplier);
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		// The casts truncate to int, and the sum can wrap in unchecked arithmetic, which still
		// gives a usable seed.
		int seed = (int)game.Galaxy.Seed + (int)(ulong)lair.GUID + game.Turn;
		Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(seed);
		Dictionary<StaticString, float> result = new Dictionary<StaticString, float>();
		List<DroppableResource> futureDroppablesList = new List<DroppableResource>(DroppableResources.Length);
		futureDroppablesList.AddRange(DroppableResources);
		// i only advances on an accepted entry, and the loop also ends once the list is empty, so
		// fewer than Picks resources can come back.
		for (int i = 0; i < Picks && futureDroppablesList.Count > 0;)
		{
			int weightTotal = 0;
			for (int k = 0; k < futureDroppablesList.Count; k++)
			{
				weightTotal += futureDroppablesList[k].Weight;
			}
			DroppableResource validDroppableResource = null;
			// pick is reduced by each weight until it falls below one. With weights 3 and 1, a
			// pick of 3 skips the first entry (3 is not below 3), drops to 0 and lands on the
			// second.
			int pick = random.Next(0, weightTotal);
			for (int j = 0; j < futureDroppablesList.Count; j++)
			{
				if (pick < futureDroppablesList[j].Weight)
				{
					validDroppableResource = futureDroppablesList[j];
					break;
				}
				pick -= futureDroppablesList[j].Weight;
			}
			Game.AssertNotNull(validDroppableResource);
			// Removing the drawn entry, even when it is rejected next, means each entry can be
			// drawn at most once per call.
			futureDroppablesList.Remove(validDroppableResource);
			if (!validDroppableResource.CanBePicked(empire))
			{
				continue;
			}
			if (!result.ContainsKey(validDroppableResource.ResourceName))
			{
				result.Add(validDroppableResource.ResourceName, 0f);
			}
			// Entries that share a ResourceName add together, each scaled by the empire's loot
			// multiplier.
			result[validDroppableResource.ResourceName] += (float)validDroppableResource.Quantity * wrapperMultiplier;
			i++;
		}
		return result;
	}

	public void PostDeserialization(PiratePowerLevelDefinition parent)
	{
		if (DroppableResources == null)
		{
			DroppableResources = new DroppableResource[0];
		}
		// These checks only log errors and leave Picks and the array unchanged.
		if (Picks < 0)
		{
			Data.LogError("{0} {1} has an invalid Picks value.", new object[2] { parent.GetType(), parent.Name });
		}
		else if (Picks > DroppableResources.Length)
		{
			Data.LogError("{0} {1} has not enough droppable resources. Must be greater or equal to Picks value.", new object[2] { parent.GetType(), parent.Name });
		}
	}
}
