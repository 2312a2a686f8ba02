/*
 * Base for actions that lower rebellion on a colonized star system. An action's name is its
 * runtime type name, which is used both to look up its simulation descriptor and to build the
 * senate property names for its suppression amount and duration. TriggerAction subtracts the
 * suppression from the system and, while positive, from the empire's interior rebellion. It
 * applies the descriptor only on the first trigger and then sets Duration to the senate value.
 * StopAction removes the descriptor and zeroes Duration. The senate and interior department are
 * cached from the empire, and Release drops them.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public abstract class RebellionSuppressionAction
{
	private static readonly StaticString SuppressionPropertySuffix = (StaticString)"SuppressionValue";

	private static readonly StaticString DescriptorDurationPropertySuffix = (StaticString)"Duration";

	private DepartmentOfTheInterior departmentOfTheInterior;

	private Senate senate;

	private SimulationDescriptor simulationDescriptor;

	public RebellionSuppressionAction(ColonizedStarSystem starSystem)
	{
		// For RebellionSuppressionAction_InvestLuxury this gives
		// "RebellionSuppressionAction_InvestLuxury", the prefix for the senate property names
		// below.
		Name = (StaticString)GetType().ToString();
		StarSystem = starSystem;
	}

	public abstract StaticString ResourceName { get; }

	public int Duration { get; set; }

	public StaticString Name { get; private set; }

	public ColonizedStarSystem StarSystem { get; private set; }

	public SimulationDescriptor SimulationDescriptor
	{
		get
		{
			if (simulationDescriptor == null)
			{
				IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
				// Cached only once a non-null value is found; a missing descriptor is looked up
				// again on the next read.
				simulationDescriptor = database.GetValue((StaticString)GetType().ToString());
			}
			return simulationDescriptor;
		}
	}

	protected Senate Senate
	{
		get
		{
			// Stays null while the system, empire or domestic affairs department is missing, and
			// is retried on every access until found.
			if (senate == null && StarSystem != null && StarSystem.Empire != null)
			{
				DepartmentOfDomesticAffairs departmentOfDomesticAffairs = StarSystem.Empire.GetAgency<DepartmentOfDomesticAffairs>();
				if (departmentOfDomesticAffairs != null)
				{
					senate = departmentOfDomesticAffairs.Senate;
				}
			}
			return senate;
		}
	}

	private DepartmentOfTheInterior DepartmentOfTheInterior
	{
		get
		{
			if (departmentOfTheInterior == null)
			{
				// Unlike Senate, this assumes StarSystem and its Empire are set.
				departmentOfTheInterior = StarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
			}
			return departmentOfTheInterior;
		}
	}

	public abstract bool CanAffordCost();

	public abstract float GetCost();

	public virtual bool CanTriggerAction()
	{
		// Checks are ordered so that CanAffordCost runs only once rebellion is positive, the node
		// is unlocked and a senate exists.
		return StarSystem.RebellionValue > 0f && !StarSystem.Node.IsLocked && Senate != null && CanAffordCost();
	}

	public virtual void TriggerAction()
	{
		if (Senate == null)
		{
			Diagnostics.LogError("Cannot trigger RebellionSuppressionAction on empires without a senate");
			return;
		}
		// For example, "RebellionSuppressionAction_InvestLuxury" plus "SuppressionValue".
		StaticString suppressionPropertyName = (StaticString)((string)Name + (string)SuppressionPropertySuffix);
		float value = Senate.GetPropertyValue(suppressionPropertyName);
		StarSystem.RebellionValue -= value;
		if (DepartmentOfTheInterior.RebellionValue > 0f)
		{
			value = Senate.GetPropertyValue(SimulationProperties.Senate.RebellionEmpireDecreasePerSuppressionAction);
			DepartmentOfTheInterior.RebellionValue -= value;
		}
		// Duration 0 marks the action as inactive, so the descriptor is added only once;
		// triggering again while active only resets Duration.
		if (Duration == 0)
		{
			StarSystem.AddDescriptor(SimulationDescriptor, false);
			StarSystem.Refresh(false);
		}
		Duration = GetTotalDuration();
	}

	public int GetTotalDuration()
	{
		StaticString durationPropertyName = (StaticString)((string)Name + (string)DescriptorDurationPropertySuffix);
		// Reads the senate property named from the type name plus "Duration" and rounds it, so 3.6
		// gives 4.
		return Mathf.RoundToInt(Senate.GetPropertyValue(durationPropertyName));
	}

	public virtual void StopAction()
	{
		// Removes and refreshes unconditionally, then zeroes Duration so the next TriggerAction
		// adds the descriptor again.
		StarSystem.RemoveDescriptor(SimulationDescriptor);
		StarSystem.Refresh(false);
		Duration = 0;
	}

	/// <summary>
	/// Clears the cached senate and department with the system; the cached descriptor is kept.
	/// </summary>
	public virtual void Release()
	{
		senate = null;
		departmentOfTheInterior = null;
		StarSystem = null;
	}
}
