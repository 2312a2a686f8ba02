/*
 * Wraps one anomaly definition and reads its name, indestructible flag and encounter arrays
 * through it. Every member falls back to an empty name, false or an empty sequence when the
 * definition is null. The two enumerators skip null entries in the definition's arrays.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// An anomaly on a planet, an instance of its definition.
/// </summary>
public class Anomaly
{
	public Anomaly(AnomalyDefinition anomalyDefinition)
	{
		this.AnomalyDefinition = anomalyDefinition;
	}

	public AnomalyDefinition AnomalyDefinition { get; private set; }

	public StaticString AnomalyName
	{
		get
		{
			// StaticString.Empty stands in for the name when there is no definition, so callers
			// never get null here.
			return (this.AnomalyDefinition != null) ? this.AnomalyDefinition.Name : StaticString.Empty;
		}
	}

	public bool Indestructible
	{
		get
		{
			return this.AnomalyDefinition != null && this.AnomalyDefinition.Indestructible;
		}
	}

	public IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
	{
		if (this.AnomalyDefinition == null)
		{
			yield break;
		}
		// The iterator body runs only when enumerated, so the array is read from the definition as
		// it is then, not when the method is called.
		for (int index = 0; index < this.AnomalyDefinition.EncounterEntities.Length; index++)
		{
			if (this.AnomalyDefinition.EncounterEntities[index] != null)
			{
				yield return this.AnomalyDefinition.EncounterEntities[index];
			}
		}
	}

	public IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
	{
		if (this.AnomalyDefinition == null)
		{
			yield break;
		}
		for (int index = 0; index < this.AnomalyDefinition.EncounterGlobalEffectDescriptors.Length; index++)
		{
			if (this.AnomalyDefinition.EncounterGlobalEffectDescriptors[index] != null)
			{
				yield return this.AnomalyDefinition.EncounterGlobalEffectDescriptors[index];
			}
		}
	}
}
