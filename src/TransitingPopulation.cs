/*
 * Holds a count of one population affinity carried by a ship, together with the traitor
 * populations it owns. The definition is resolved by name from the population database in the
 * constructor, SwitchAffinity, Unpack and the element serializer. Serialization version 1 adds the
 * traitor list. LoadGame binds each traitor to this owner and registers it with the entity
 * repository. Destroying removal and Dispose both unregister and release traitors, and they rely
 * on the repository service fetched in the constructor or in LoadGame. Pack and Unpack carry only
 * the affinity name and count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Data saved at version 0 has no traitor list, which SerializeElements checks before reading one.
/// </summary>
[SerializationVersion(1u)]
public class TransitingPopulation : IPopulation, IDisposable, ISerializable, ITraitorPopulationOwner
{
	private bool disposed;

	private List<TraitorPopulation> traitorPopulations = new List<TraitorPopulation>();

	private ReadOnlyCollection<TraitorPopulation> readOnlyTraitorPopulations;

	private IGameEntityRepositoryService entityRepositoryService;

	public ReadOnlyCollection<TraitorPopulation> TraitorPopulations
	{
		get
		{
			if (readOnlyTraitorPopulations == null)
			{
				readOnlyTraitorPopulations = traitorPopulations.AsReadOnly();
			}
			return readOnlyTraitorPopulations;
		}
	}

	/// <summary>
	/// Dereferences PopulationDefinition, which is null after the parameterless constructor until
	/// deserialization or Unpack sets it.
	/// </summary>
	public StaticString Affinity => PopulationDefinition.Name;

	public PopulationDefinition PopulationDefinition { get; private set; }

	public int Count { get; set; }

	public Ship Ship { get; set; }

	public TransitingPopulation()
	{
		Count = 0;
		PopulationDefinition = null;
	}

	public TransitingPopulation(int count, StaticString affinityName, bool ignoreUnmovable = false)
	{
		Count = count;
		IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>();
		Game.AssertNotNull(database);
		// On a failed lookup it returns early, leaving both PopulationDefinition and
		// entityRepositoryService unset.
		if (!database.TryGetValue(affinityName, out var value))
		{
			Game.LogError("Could not retrieve PopulationDefinition {0}", affinityName);
			return;
		}
		// An unmovable population is only logged; the definition is still assigned.
		if (!ignoreUnmovable && value.IsUnmovable)
		{
			Game.LogError("Population {0} is unmovable", affinityName);
		}
		PopulationDefinition = value;
		entityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(entityRepositoryService);
	}

	/// <summary>
	/// Same as the other constructor with the first two arguments swapped.
	/// </summary>
	public TransitingPopulation(StaticString affinityName, int count, bool ignoreUnmovable = false)
		: this(count, affinityName, ignoreUnmovable)
	{
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		Count = serializer.SerializeAttribute("Count", Count);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The definition is stored as a database reference and resolved through the database on
		// read.
		PopulationDefinition = (PopulationDefinition)serializer.SerializeElement("PopulationReference", new DatabaseElementSerializer<PopulationDefinition>(PopulationDefinition, Databases.GetDatabase<PopulationDefinition>()));
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1)
		{
			traitorPopulations = serializer.SerializeElement<TraitorPopulation>("TraitorPopulations", traitorPopulations);
		}
	}

	public void AddTraitorPopulation(TraitorPopulation population, bool silent = false)
	{
		traitorPopulations.Add(population);
		population.BindOwner(this);
		if (!silent)
		{
		}
	}

	public void RemoveTraitorPopulation(TraitorPopulation population, bool silent = false, bool destroy = false)
	{
		// The owner is unbound before the list removal, so a traitor not in this list still loses
		// its owner.
		population.BindOwner(null);
		traitorPopulations.Remove(population);
		if (!silent)
		{
		}
		// Destroying needs entityRepositoryService, which is only set by a successful constructor
		// lookup or LoadGame.
		if (destroy)
		{
			entityRepositoryService.Unregister(population);
			population.Release();
		}
	}

	/// <summary>
	/// Takes traitors from the front without destroying them and hands them to the caller; with
	/// count 3 and two traitors both move. The result reflects the whole list, so a list that
	/// already has entries gives true even when nothing moves.
	/// </summary>
	public bool RemoveTraitors(int count, List<TraitorPopulation> traitorsList, bool silent = false)
	{
		while (count > 0 && traitorPopulations.Count > 0)
		{
			TraitorPopulation traitorPopulation = traitorPopulations[0];
			RemoveTraitorPopulation(traitorPopulation, silent);
			traitorsList.Add(traitorPopulation);
			count--;
		}
		return traitorsList.Count > 0;
	}

	public bool HasTraitors(Empire empire)
	{
		for (int i = 0; i < traitorPopulations.Count; i++)
		{
			TraitorPopulation traitorPopulation = traitorPopulations[i];
			if (traitorPopulation.Empires.Contains(empire))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts traitor populations linked to the empire, not individual links.
	/// </summary>
	public int GetTraitorsCount(Empire empire)
	{
		int traitorsCount = 0;
		for (int i = 0; i < traitorPopulations.Count; i++)
		{
			TraitorPopulation traitorPopulation = traitorPopulations[i];
			if (traitorPopulation.Empires.Contains(empire))
			{
				traitorsCount++;
			}
		}
		return traitorsCount;
	}

	public TraitorPopulation GetTraitorPopulation(GameEntityGUID guid)
	{
		for (int i = 0; i < traitorPopulations.Count; i++)
		{
			TraitorPopulation traitorPopulation = traitorPopulations[i];
			if (traitorPopulation.GUID == guid)
			{
				return traitorPopulation;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first traitor not yet linked to the empire, or null when every one is linked or
	/// the list is empty.
	/// </summary>
	public TraitorPopulation GetTraitorPopulationSuitableForEmpire(Empire empire)
	{
		for (int i = 0; i < traitorPopulations.Count; i++)
		{
			TraitorPopulation traitorPopulation = traitorPopulations[i];
			if (!traitorPopulation.Empires.Contains(empire))
			{
				return traitorPopulation;
			}
		}
		return null;
	}

	public Empire GetEmpire()
	{
		if (Ship != null)
		{
			return Ship.GetEmpire();
		}
		return null;
	}

	public void Dispose()
	{
		Dispose(disposing: true);
	}

	public void SwitchAffinity(StaticString affinityName)
	{
		IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>();
		Game.AssertNotNull(database);
		if (!database.TryGetValue(affinityName, out var value))
		{
			Game.LogError("Could not retrieve PopulationDefinition {0}", affinityName);
		}
		else
		{
			PopulationDefinition = value;
		}
	}

	public void Pack(BinaryWriter writer)
	{
		// Affinity name first, then count; Unpack reads in the same order.
		writer.Write(((StaticString)Affinity).ToString());
		writer.Write(Count);
	}

	public void Unpack(BinaryReader reader)
	{
		string name = reader.ReadString();
		IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>();
		PopulationDefinition value = null;
		if (!database.TryGetValue((StaticString)name, out value))
		{
			// An unknown name is logged and leaves the definition null, but the count is still
			// read so the stream stays aligned.
			Diagnostics.LogError("The PopulationDefinitions.xml does not define a population linked to the affinity {0}", name);
		}
		PopulationDefinition = value;
		Count = reader.ReadInt32();
	}

	public void LoadGame(Game game)
	{
		entityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(entityRepositoryService);
		// Each traitor rebuilds its empire links before it is registered with the repository.
		for (int i = 0; i < traitorPopulations.Count; i++)
		{
			TraitorPopulation traitorPopulation = traitorPopulations[i];
			traitorPopulation.LoadGame(this, game);
			entityRepositoryService.Register(traitorPopulation);
		}
	}

	private void Dispose(bool disposing)
	{
		// Repeated calls do nothing once a disposing pass has set the flag.
		if (disposed)
		{
			return;
		}
		if (disposing)
		{
			PopulationDefinition = null;
			// Walks backwards, unregistering where a service exists and releasing each traitor,
			// then clears the list and drops the ship link.
			for (int i = traitorPopulations.Count - 1; i >= 0; i--)
			{
				TraitorPopulation traitorPopulation = traitorPopulations[i];
				if (entityRepositoryService != null)
				{
					entityRepositoryService.Unregister(traitorPopulation);
				}
				traitorPopulation.Release();
			}
			traitorPopulations.Clear();
			entityRepositoryService = null;
			Ship = null;
			disposed = true;
		}
	}
}
