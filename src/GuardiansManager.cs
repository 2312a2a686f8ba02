/*
 * Provides the guardians service: a guardian count saved with the game, and the war state of each
 * major empire toward guardians. UpdateGlobalGuardianCount adds to the count and writes the total
 * into every major empire's GlobalGuardiansCount base value. UpdateGuardiansDiplomacyDescriptors
 * walks the planets an empire has colonized. For each guardian or super guardian population on
 * them, it adds or removes the GuardiansAtWar descriptor, depending on the empire's
 * AtWarWithGuardians tag. IsReady becomes true only after the base game loading has finished.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Keeps the count of guardian populations in the galaxy (the empires' GlobalGuardiansCount) and
/// the war descriptors of guardian populations: an empire is at war with the guardians while its
/// simulation object carries the AtWarWithGuardians tag.
/// </summary>
public class GuardiansManager : GameAncillary, IGuardiansService
{
	public static readonly StaticString GuardianAffinityName = new StaticString("AffinityGuardians");

	public static readonly StaticString SuperGuardianAffinityName = new StaticString("AffinitySuperGuardians");

	public static readonly StaticString GuardianAnomalyDescriptorName = new StaticString("AnomalyGuardians");

	public static readonly StaticString GuardianCuriosityType = new StaticString("CuriosityGuardians");

	public static readonly StaticString AtWarWithGuardiansTag = new StaticString("AtWarWithGuardians");

	public static readonly StaticString GuardiansAtWarDescriptorName = new StaticString("GuardiansAtWar");

	private int globalGuardianCount;

	public bool IsReady { get; private set; }

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IGuardiansService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IGuardiansService>();
		base.UnbindServices(serviceContainer);
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		this.IsReady = true;
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The serializer's result is assigned back to the field, so a loaded game restores the
		// count.
		this.globalGuardianCount = serializer.SerializeAttribute<int>("GlobalGuardianCount", this.globalGuardianCount);
	}

	public void UpdateGlobalGuardianCount(int addedCount)
	{
		// The delta is applied even when there is no game, so a later call still pushes the full
		// total. For example, a count of 3 plus 2 writes 5 to every major empire.
		this.globalGuardianCount += addedCount;
		if (this.Game == null)
		{
			return;
		}

		foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
		{
			majorEmpire.SetPropertyBaseValue(SimulationProperties.Empire.GlobalGuardiansCount, (float)this.globalGuardianCount);
			// Each empire is refreshed right after its base value is set.
			majorEmpire.Refresh(false);
		}
	}

	public bool IsAtWarWithGuardians(MajorEmpire empire)
	{
		// A null empire or a null simulation object counts as not at war.
		return empire != null && empire.SimulationObject != null && empire.SimulationObject.Tags.Contains(GuardiansManager.AtWarWithGuardiansTag);
	}

	public void UpdateGuardiansDiplomacyDescriptors(MajorEmpire empire)
	{
		DepartmentOfTheInterior departmentOfTheInterior = (empire != null) ? empire.GetAgency<DepartmentOfTheInterior>() : null;
		if (departmentOfTheInterior == null)
		{
			return;
		}

		bool isAtWar = this.IsAtWarWithGuardians(empire);
		foreach (ColonizedStarSystem colonizedStarSystem in departmentOfTheInterior.ColonizedStarSystems)
		{
			for (int index = 0; index < colonizedStarSystem.PlanetsColonized.Count; index++)
			{
				foreach (KeyValuePair<StaticString, Population> population in colonizedStarSystem.PlanetsColonized[index].PopulationsByAffinity)
				{
					// Guardian and super guardian affinities are both handled as guardians.
					if (population.Key == GuardiansManager.GuardianAffinityName || population.Key == GuardiansManager.SuperGuardianAffinityName)
					{
						this.UpdatePopulationDiplomacyDescriptor(population.Value, isAtWar);
					}
				}
			}
		}
	}

	public void UpdatePopulationDiplomacyDescriptor(Population population, bool isAtWar)
	{
		if (population == null)
		{
			return;
		}

		if (!isAtWar)
		{
			// Peace only removes the descriptor; the database is not consulted.
			population.RemoveDescriptorByName(GuardiansManager.GuardiansAtWarDescriptorName);
			return;
		}

		SimulationDescriptor descriptor;
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		// If the database or the descriptor is missing, the population is left unchanged.
		if (database != null && database.TryGetValue(GuardiansManager.GuardiansAtWarDescriptorName, out descriptor))
		{
			population.AddDescriptor(descriptor, false);
		}
	}
}
