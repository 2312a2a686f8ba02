/*
 * Moves a colonized star system to a special node. On server initialization, fresh GUIDs are
 * generated for the new system and for each node planet and colonized planet. These reach clients
 * through Serialize and Deserialize in that order. When the action terminates on the client, a
 * target node with planets makes the move fail with an event. An empty node receives the system,
 * which then loses a seeded share of improvements and population and may get a timed displacement
 * effect. Either way, the empire's hacking beacons are destroyed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using Cyrotor.Utilities;
using UnityEngine;

public class DisplacementSystemAction : StarSystemAction
{
	/// <summary>
	/// Pairs an affinity with a count that first holds the affinity's size and is later overwritten
	/// with its share of the loss.
	/// </summary>
	private class PopulationCount
	{
		public StaticString Affinity;
		public int Count;

		public PopulationCount(StaticString affinity, int count)
		{
			this.Affinity = affinity;
			this.Count = count;
		}
	}

	public DisplacementSystemActionDefinition DisplacementSystemActionDefinition
	{
		get
		{
			return base.Definition as DisplacementSystemActionDefinition;
		}
	}

	public EntityActionContext_GameNode Context_GameNode
	{
		get
		{
			return base.Context as EntityActionContext_GameNode;
		}
	}

	public GameEntityGUID NewColonizedStarSystemGUID { get; private set; }

	public GameEntityGUID NewHangarGUID { get; private set; }

	/// <summary>
	/// One GUID per planet of the source node and one per colonized planet, sized at server
	/// initialization and handed to DisplaceSystem.
	/// </summary>
	public GameEntityGUID[] NewPlanetGUIDs { get; private set; }

	public GameEntityGUID[] NewColonizedPlanetGUIDs { get; private set; }

	public DisplacementSystemAction(ulong entityActionID, EntityActionDefinition definition, ColonizedStarSystem initiator, EntityActionContext_GameNode context) : base(entityActionID, definition, initiator, context)
	{
	}

	public DisplacementSystemAction()
	{
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(service);
		this.NewColonizedStarSystemGUID = service.GenerateGUID();
		this.NewPlanetGUIDs = new GameEntityGUID[base.ColonizedStarSystem.Node.Planets.Count];
		for (int i = 0; i < this.NewPlanetGUIDs.Length; i++)
		{
			this.NewPlanetGUIDs[i] = service.GenerateGUID();
		}
		this.NewColonizedPlanetGUIDs = new GameEntityGUID[base.ColonizedStarSystem.PlanetsColonized.Count];
		for (int j = 0; j < this.NewColonizedPlanetGUIDs.Length; j++)
		{
			this.NewColonizedPlanetGUIDs[j] = service.GenerateGUID();
		}
		return true;
	}

	/// <summary>
	/// Drops the arrays; Serialize reads their lengths, so it needs them set.
	/// </summary>
	public override void Release()
	{
		this.NewPlanetGUIDs = null;
		this.NewColonizedPlanetGUIDs = null;
		base.Release();
	}

	/// <summary>
	/// Writes the system GUID, then each array as an int count followed by its GUIDs; Deserialize
	/// reads back in the same order, taking each GUID as a 64-bit value.
	/// </summary>
	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write(this.NewColonizedStarSystemGUID);
		writer.Write(this.NewPlanetGUIDs.Length);
		for (int i = 0; i < this.NewPlanetGUIDs.Length; i++)
		{
			writer.Write(this.NewPlanetGUIDs[i]);
		}
		writer.Write(this.NewColonizedPlanetGUIDs.Length);
		for (int j = 0; j < this.NewColonizedPlanetGUIDs.Length; j++)
		{
			writer.Write(this.NewColonizedPlanetGUIDs[j]);
		}
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		this.NewColonizedStarSystemGUID = reader.ReadUInt64();
		int guidCount = DisplacementSystemAction.ReadGUIDCount(reader);
		this.NewPlanetGUIDs = new GameEntityGUID[guidCount];
		for (int i = 0; i < this.NewPlanetGUIDs.Length; i++)
		{
			this.NewPlanetGUIDs[i] = reader.ReadUInt64();
		}
		guidCount = DisplacementSystemAction.ReadGUIDCount(reader);
		this.NewColonizedPlanetGUIDs = new GameEntityGUID[guidCount];
		for (int j = 0; j < this.NewColonizedPlanetGUIDs.Length; j++)
		{
			this.NewColonizedPlanetGUIDs[j] = reader.ReadUInt64();
		}
	}

	/// <summary>
	/// Rejects a negative count and, on a seekable stream, a count larger than the 8-byte values
	/// left to read; e.g. 40 bytes remaining allow at most 5. Non-seekable streams are checked only
	/// for negatives.
	/// </summary>
	private static int ReadGUIDCount(BinaryReader reader)
	{
		int count = reader.ReadInt32();
		if (count < 0 || (reader.BaseStream.CanSeek && (long)count > (reader.BaseStream.Length - reader.BaseStream.Position) / sizeof(ulong)))
		{
			throw new InvalidDataException("Invalid GUID count: " + count);
		}
		return count;
	}

	protected override void ClientTerminate()
	{
		Empire empire = base.ColonizedStarSystem.Empire;
		if (empire != null)
		{
			SpecialNode specialNode = this.Context_GameNode.GameNode as SpecialNode;
			Game.AssertNotNull(specialNode);
			DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
			Game.AssertNotNull(agency);
			if (agency != null)
			{
				// The source node is told the system is leaving before the planet check, so this
				// happens on both the failed and the successful path.
				base.ColonizedStarSystem.Node.NotifySystemDisplacedOut(base.ColonizedStarSystem);
				HackingBeacon hackingBeacon = specialNode.GetHackingBeacon(empire);
				if (specialNode.Planets.Count > 0)
				{
					IColonizedStarSystemRepositoryService colonyRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
					Game.AssertNotNull(colonyRepositoryService);
					ColonizedStarSystem occupyingColony;
					// On failure, the colony occupying the target is raised to at least Known for
					// the displacing empire before the failure event is sent.
					if (colonyRepositoryService.TryGetColony(specialNode.NodePosition, out occupyingColony) && occupyingColony.Visibility[empire] < EntityVisibility.Layer.Known)
					{
						occupyingColony.Visibility.SetLayer(empire, EntityVisibility.Layer.Known, false, false);
					}
					IEventService eventService = Services.GetService<IEventService>();
					if (eventService != null)
					{
						eventService.Notify(new EventDisplacementFailed(empire, base.ColonizedStarSystem, specialNode));
					}
				}
				else
				{
					specialNode.NotifySystemDisplacedIn(base.ColonizedStarSystem);
					// The beacon read before the move is used both by DisplaceSystem and to scale
					// the damage.
					ColonizedStarSystem displacedSystem = agency.DisplaceSystem(base.ColonizedStarSystem, specialNode, hackingBeacon, this.NewColonizedStarSystemGUID, this.NewPlanetGUIDs, this.NewColonizedPlanetGUIDs);
					this.ApplyDisplacementDamage(displacedSystem, hackingBeacon);
					this.ApplyDisplacementEffect(displacedSystem);
				}
				// Beacons are destroyed whether the displacement succeeded or failed.
				IHackingService hackingService = Services.GetService<IHackingService>();
				if (hackingService != null)
				{
					hackingService.DestroyAllHackingBeacons(empire);
				}
			}
		}
		base.ClientTerminate();
	}

	private void ApplyDisplacementDamage(ColonizedStarSystem colonizedStarSystem, HackingBeacon beacon)
	{
		Empire empire = colonizedStarSystem.Empire;
		Game.AssertNotNull(empire);
		Game game = Game.GetGame();
		// Seeded from the galaxy seed plus the turn, so the same galaxy and turn give the same
		// shuffle of improvements.
		Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)(game.Galaxy.Seed + (uint)game.Turn));
		float destructionPercentage = this.DisplacementSystemActionDefinition.GetDestructionPercentage(colonizedStarSystem.Empire, beacon);
		List<StarSystemImprovementDefinition> destroyedImprovements = new List<StarSystemImprovementDefinition>();
		Dictionary<StaticString, int> lostPopulations = new Dictionary<StaticString, int>();
		// Floored; e.g. 10 improvements at 0.25 give 2.
		int destroyedImprovementCount = Mathf.FloorToInt((float)colonizedStarSystem.StarSystemImprovements.Count * destructionPercentage);
		if (destroyedImprovementCount > 0)
		{
			List<StarSystemImprovement> destructibleImprovements = new List<StarSystemImprovement>(colonizedStarSystem.StarSystemImprovements);
			destructibleImprovements.Shuffle(random);
			// Walks backwards so removals don't skip entries. Indestructible improvements are
			// dropped, and those with unique tags are moved to the end so they are destroyed last.
			// An entry moved to the end lands at an index already visited.
			for (int i = destructibleImprovements.Count - 1; i >= 0; i--)
			{
				StarSystemImprovement starSystemImprovement = destructibleImprovements[i];
				if (starSystemImprovement.StarSystemImprovementDefinition.Tags.Contains(StarSystemImprovementDefinition.Indestructible))
				{
					destructibleImprovements.RemoveAt(i);
				}
				else if (starSystemImprovement.StarSystemImprovementDefinition.HasUniqueTags)
				{
					destructibleImprovements.RemoveAt(i);
					destructibleImprovements.Add(starSystemImprovement);
				}
			}
			// Capped at the number left once indestructible ones are dropped.
			destroyedImprovementCount = Mathf.Min(destroyedImprovementCount, destructibleImprovements.Count);
			for (int j = 0; j < destroyedImprovementCount; j++)
			{
				StarSystemImprovement destroyedImprovement = destructibleImprovements[j];
				destroyedImprovements.Add(destroyedImprovement.StarSystemImprovementDefinition);
				colonizedStarSystem.RemoveStarSystemImprovement(destroyedImprovement, true);
			}
		}
		// Taken from the whole population, then capped at the movable total, which leaves out
		// invincible and unmovable affinities.
		int populationLoss = Mathf.FloorToInt((float)colonizedStarSystem.PopulationCount * destructionPercentage);
		if (populationLoss > 0)
		{
			int movablePopulationCount = 0;
			List<DisplacementSystemAction.PopulationCount> populationCounts = new List<DisplacementSystemAction.PopulationCount>();
			foreach (KeyValuePair<StaticString, Population> item in colonizedStarSystem.PopulationsByAffinity)
			{
				PopulationDefinition populationDefinition = item.Value.PopulationDefinition;
				if (!populationDefinition.IsInvincible && !populationDefinition.IsUnmovable)
				{
					movablePopulationCount += item.Value.Count;
					populationCounts.Add(new DisplacementSystemAction.PopulationCount(item.Key, Mathf.FloorToInt((float)item.Value.Count)));
				}
			}
			populationLoss = Mathf.Min(populationLoss, movablePopulationCount);
			if (populationLoss > 0)
			{
				// Each movable affinity first loses floor(size × ratio), and the round robin below
				// hands out the remainder. E.g. two affinities of 3 with a loss of 3 give a ratio
				// of 0.5, so 1 and 1; then the first takes one more, for 2 and 1.
				float lossRatio = (float)populationLoss / (float)movablePopulationCount;
				int assignedLoss = 0;
				for (int k = 0; k < populationCounts.Count; k++)
				{
					DisplacementSystemAction.PopulationCount populationCount = populationCounts[k];
					populationCount.Count = Mathf.FloorToInt((float)populationCount.Count * lossRatio);
					assignedLoss += populationCount.Count;
				}
				int roundRobinIndex = 0;
				// Ends because the loss never exceeds the movable total, and an affinity takes
				// another unit only while its share is below its current size.
				while (assignedLoss < populationLoss)
				{
					int count = colonizedStarSystem.PopulationsByAffinity[populationCounts[roundRobinIndex].Affinity].Count;
					if (populationCounts[roundRobinIndex].Count < count)
					{
						populationCounts[roundRobinIndex].Count++;
						assignedLoss++;
					}
					roundRobinIndex++;
					roundRobinIndex %= populationCounts.Count;
				}
				DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
				Game.AssertNotNull(agency);
				for (int l = 0; l < populationCounts.Count; l++)
				{
					DisplacementSystemAction.PopulationCount affinityLoss = populationCounts[l];
					if (affinityLoss.Count > 0)
					{
						// A negative transfer removes the affinity's share from the system; only
						// non-zero losses are recorded in the report.
						agency.TransferPopulationOnStarSystem(colonizedStarSystem, affinityLoss.Affinity, -affinityLoss.Count, null, false, null);
						lostPopulations.Add(affinityLoss.Affinity, affinityLoss.Count);
					}
				}
			}
		}
		// The report is sent even when nothing was destroyed, with empty collections.
		IEventService service = Services.GetService<IEventService>();
		if (service != null)
		{
			service.Notify(new EventDisplacementReport(empire, colonizedStarSystem, destroyedImprovements, lostPopulations));
		}
	}

	private void ApplyDisplacementEffect(ColonizedStarSystem colonizedStarSystem)
	{
		if (this.DisplacementSystemActionDefinition.DisplacementEffectDefinition != null)
		{
			Empire empire = colonizedStarSystem.Empire;
			Game.AssertNotNull(empire);
			DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
			if (agency != null)
			{
				// Applied through the empire's interior agency with a duration computed for this
				// system; nothing happens without an effect definition or an agency.
				int displacementEffectDuration = this.DisplacementSystemActionDefinition.GetDisplacementEffectDuration(colonizedStarSystem);
				agency.AddDisplacementEffect(this.DisplacementSystemActionDefinition.DisplacementEffectDefinition, displacementEffectDuration);
			}
		}
	}
}
