/*
 * Checks an experience threshold. Check resolves the empire that owns the checked simulation
 * object through FindEmpire, takes that empire's senate, looks the politics up in the politics
 * database, and compares the senate's experience against the requirement.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Passes when the empire's senate has gathered at least the required experience in the named
/// politics. The empire is the one whose simulation object holds the checked object.
/// </summary>
public class PoliticsExperiencePrerequisite : Prerequisite
{
	[XmlIgnore]
	public StaticString PoliticsName { get; private set; }

	/// <summary>
	/// The XML holds the politics as a plain string, and this property converts it to and from the
	/// StaticString.
	/// </summary>
	[XmlAttribute("PoliticsName")]
	public string XmlSerializablePoliticsName
	{
		get
		{
			return (this.PoliticsName == null) ? null : this.PoliticsName.ToString();
		}

		set
		{
			this.PoliticsName = (value == null) ? null : new StaticString(value);
		}
	}

	[XmlAttribute("PoliticsExperienceRequired")]
	public float PoliticsExperienceRequired { get; set; }

	public override bool Check(PrerequisiteContext context)
	{
		bool met = false;
		Empire empire = (context != null) ? PoliticsExperiencePrerequisite.FindEmpire(context.SimulationObject) : null;
		Senate senate = (empire != null) ? empire.GetSenat() : null;
		IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>(false);
		PoliticsDefinition politics;
		// If the context, empire, senate, database, name or politics is missing, met stays false.
		if (senate != null && database != null && !StaticString.IsNullOrEmpty(this.PoliticsName) && database.TryGetValue(this.PoliticsName, out politics))
		{
			met = senate.GetPoliticsExperience(politics) >= this.PoliticsExperienceRequired;
		}

		// Inverted flips the outcome, so with Inverted set, any failed lookup makes Check pass.
		return met != this.Inverted;
	}

	private static Empire FindEmpire(SimulationObject simulationObject)
	{
		IGameService service = Services.GetService<IGameService>();
		Game game = (service != null) ? service.Game as Game : null;
		if (simulationObject == null || game == null || game.Empires == null)
		{
			return null;
		}

		// Climbs from the object through its parents and returns the empire whose simulation
		// object is the nearest match; no match returns null.
		for (SimulationObject current = simulationObject; current != null; current = current.Parent)
		{
			for (int i = 0; i < game.Empires.Length; i++)
			{
				if (game.Empires[i] != null && game.Empires[i].SimulationObject == current)
				{
					return game.Empires[i];
				}
			}
		}

		return null;
	}
}
