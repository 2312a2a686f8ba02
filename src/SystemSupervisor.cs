using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// The governor of one star system. It is bound to its system, saved with it by definition name,
/// and asked for its choices: a planet for a new population, what to do when the system builds or
/// is full. A choice it does not make (null, Result.NothingToDo) leaves the system's own rule.
/// </summary>
public class SystemSupervisor : ISerializable
{
	// For serialization
	public SystemSupervisor()
	{
	}

	public SystemSupervisor(SystemSupervisorDefinition definition)
	{
		this.Definition = definition;
	}

	public enum Result
	{
		NotBound,
		NothingToDo,
		Done
	}

	public SystemSupervisorDefinition Definition { get; private set; }

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public int TurnsInCharge { get; private set; }

	public void Bind(ColonizedStarSystem colonizedStarSystem)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public void Unbind()
	{
		this.ColonizedStarSystem = null;
	}

	public void LoadGame(Game game, ColonizedStarSystem colonizedStarSystem)
	{
		this.Bind(colonizedStarSystem);
	}

	/// <summary>
	/// The planet with room left that holds the fewest people, so populations spread out; null when
	/// unbound or every planet is full.
	/// </summary>
	public ColonizedPlanet GetBestPlanetForPopulation(Population population)
	{
		if (this.ColonizedStarSystem == null || population == null)
		{
			return null;
		}

		ColonizedPlanet best = null;
		foreach (ColonizedPlanet planet in this.ColonizedStarSystem.PlanetsColonized)
		{
			if (planet.PopulationCount >= planet.MaxPopulation)
			{
				continue;
			}

			if (best == null || planet.PopulationCount < best.PopulationCount)
			{
				best = planet;
			}
		}

		return best;
	}

	public SystemSupervisor.Result ProcessConstruction()
	{
		return (this.ColonizedStarSystem == null) ? SystemSupervisor.Result.NotBound : SystemSupervisor.Result.NothingToDo;
	}

	public SystemSupervisor.Result ProcessPopulationFull()
	{
		return (this.ColonizedStarSystem == null) ? SystemSupervisor.Result.NotBound : SystemSupervisor.Result.NothingToDo;
	}

	/// <summary>
	/// Called on the server at the end of each turn the supervisor is in charge.
	/// </summary>
	public void ServerEndTurn()
	{
		if (this.ColonizedStarSystem == null)
		{
			return;
		}

		this.TurnsInCharge++;
		this.ProcessConstruction();
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		string definitionName = (this.Definition != null) ? this.Definition.Name.ToString() : null;
		definitionName = serializer.SerializeAttribute<string>("DefinitionName", definitionName);
		this.TurnsInCharge = serializer.SerializeAttribute<int>("TurnsInCharge", this.TurnsInCharge);
		if (this.Definition == null && !string.IsNullOrEmpty(definitionName))
		{
			// Left null when the definition is gone; the system then drops its supervisor on load.
			IDatabase<SystemSupervisorDefinition> database = Databases.GetDatabase<SystemSupervisorDefinition>(false);
			SystemSupervisorDefinition definition;
			if (database != null && database.TryGetValue(definitionName, out definition))
			{
				this.Definition = definition;
			}
		}
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
