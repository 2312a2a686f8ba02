/*
 * Wraps a planet terraformation definition as a constructible and reads what the terraformation
 * sets from its simulation descriptors, which are identified by descriptor type. GetFidsiDelta
 * sums one property's modifiers over those descriptors and, for a given planet, subtracts what the
 * planet's current descriptors of the same types contribute. GetPopulationDelta compares the
 * maximum population modifiers of the planet's current size and type with those of the target size
 * and type. For fleets, the cost string gets an estimated turn count appended here, which is why
 * CanAddTurnsToFinalCostsString turns the generic turn suffix off for them.
 */
using System;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;

public class GuiTerraformationConstructible : GuiConstructibleElement, ITerraformationConstructibleProvider, IFinalCostsProviderExtended, IFinalCostsProvider
{
	private static readonly StaticString ReadOnlyPlanetSize = "PlanetSize";

	private static readonly StaticString ReadOnlyPlanetType = "PlanetType";

	private static readonly StaticString ReadOnlyPlanetGameplayType = "PlanetGameplayType";

	/// <summary>
	/// Scratch buffer reused by GetFidsiDelta and cleared at the start of each call that has a
	/// context.
	/// </summary>
	private List<SimulationDescriptor> replacedDescriptors = new List<SimulationDescriptor>();

	public GuiTerraformationConstructible(PlanetTerraformationDefinition terraformationDefinition) : base(terraformationDefinition)
	{

	}

	public PlanetTerraformationDefinition TerraformationConstructible
	{
		get { return this.Constructible as PlanetTerraformationDefinition; }
	}

	public StaticString PlanetType
	{
		get
		{
			// Returns the name of the first descriptor typed as a planet type; GetPopulationDelta
			// treats Empty, meaning no such descriptor exists, as keeping the current type.
			for (int i = 0; i < this.TerraformationConstructible.Descriptors.Length; i++)
			{
				SimulationDescriptor simulationDescriptor = this.TerraformationConstructible.Descriptors[i];
				if (simulationDescriptor.Type == GuiTerraformationConstructible.ReadOnlyPlanetType)
				{
					return simulationDescriptor.Name;
				}
			}

			return StaticString.Empty;
		}
	}

	public StaticString PlanetSize
	{
		get
		{
			for (int i = 0; i < this.TerraformationConstructible.Descriptors.Length; i++)
			{
				SimulationDescriptor simulationDescriptor = this.TerraformationConstructible.Descriptors[i];
				if (simulationDescriptor.Type == GuiTerraformationConstructible.ReadOnlyPlanetSize)
				{
					return simulationDescriptor.Name;
				}
			}

			return StaticString.Empty;
		}
	}

	public List<StaticString> PlanetGameplayTypes
	{
		get
		{
			List<StaticString> gameplayTypeNames = new List<StaticString>();
			// Unlike type and size, every gameplay type descriptor is collected, not just the
			// first.
			for (int i = 0; i < this.TerraformationConstructible.Descriptors.Length; i++)
			{
				SimulationDescriptor simulationDescriptor = this.TerraformationConstructible.Descriptors[i];
				if (simulationDescriptor.Type == GuiTerraformationConstructible.ReadOnlyPlanetGameplayType)
				{
					gameplayTypeNames.Add(simulationDescriptor.Name);
				}
			}

			return gameplayTypeNames;
		}
	}

	public override bool DisplaySubCategoryString
	{
		get { return false; }
	}

	public string GetFidsiDelta(SimulationObject context, GuiSimulationProperty simulationProperty)
	{
		float totalValue = 0f;
		for (int i = 0; i < this.TerraformationConstructible.Descriptors.Length; i++)
		{
			SimulationDescriptor descriptor = this.TerraformationConstructible.Descriptors[i];
			totalValue += this.GetValueFromDescriptor(descriptor, simulationProperty);
		}

		// Without a context only the raw sum is returned, uncoloured.
		if (context != null)
		{
			float netDelta = totalValue;
			// The planet's current descriptors of the same types are the ones the terraformation
			// replaces, so their share is removed: adding 5 while replacing a descriptor worth 2
			// gives a net delta of 3.
			this.replacedDescriptors.Clear();
			this.GetReplacedDescriptors(context, this.replacedDescriptors);
			for (int j = 0; j < this.replacedDescriptors.Count; j++)
			{
				SimulationDescriptor replacedDescriptor = this.replacedDescriptors[j];
				netDelta -= this.GetValueFromDescriptor(replacedDescriptor, simulationProperty);
			}

			string value = Gui.FormatAmount(netDelta, true, true, true);
			string colorTag = string.Empty;
			// The colour follows the rounded delta. Math.Round uses banker's rounding, so 0.4 and
			// 0.5 both round to 0 and show in the neutral colour, while 0.6 shows as positive.
			if (Math.Round((double)netDelta) == 0.0)
			{
				colorTag = AgeUtils.ColorToHexaKey(Gui.GetColor("ColorNonInteractiveText", false));
			}
			else if (netDelta > 0f)
			{
				colorTag = AgeUtils.ColorToHexaKey(Gui.GetColor("ColorGrowthPositive", false));
			}
			else
			{
				colorTag = AgeUtils.ColorToHexaKey(Gui.GetColor("ColorGrowthNegative", false));
			}

			return colorTag + value + Gui.RevertString;
		}
		else
		{
			return Gui.FormatAmount(totalValue, true, true, false);
		}
	}

	public string GetPopulationDelta(SimulationObject context)
	{
		float populationDelta = 0f;
		// The context is used directly, so it must be non-null and carry planet size and type
		// descriptors, which are asserted below.
		float maximumPopulation = context.GetPropertyValue(SimulationProperties.Planet.RawMaximumPopulation);
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptorFromType = context.GetDescriptorFromType(GuiTerraformationConstructible.ReadOnlyPlanetSize);
		Gui.AssertNotNull(descriptorFromType);
		SimulationDescriptor simulationDescriptor = context.GetDescriptorFromType(GuiTerraformationConstructible.ReadOnlyPlanetType);
		Gui.AssertNotNull(simulationDescriptor);
		StaticString name = descriptorFromType.Name;
		StaticString targetPlanetSize = this.PlanetSize;
		// A missing target size or type falls back to the current one, so a type-only
		// terraformation compares the same size under two types.
		if (StaticString.IsNullOrEmpty(targetPlanetSize))
			targetPlanetSize = name;

		StaticString currentPlanetType = simulationDescriptor.Name;
		StaticString targetPlanetType = this.PlanetType;
		if (StaticString.IsNullOrEmpty(targetPlanetType))
			targetPlanetType = currentPlanetType;

		// The target size descriptor is looked up by name in the descriptor database and must
		// exist.
		SimulationDescriptor value = database.GetValue(targetPlanetSize);
		Gui.AssertNotNull(value);

		for (int i = 0; i < descriptorFromType.SimulationModifierDescriptors.Length; i++)
		{
			SingleSimulationModifierDescriptor singleSimulationModifierDescriptor = descriptorFromType.SimulationModifierDescriptors[i] as SingleSimulationModifierDescriptor;
			if (singleSimulationModifierDescriptor == null)
				continue;
			if (singleSimulationModifierDescriptor.TargetPropertyName != SimulationProperties.Planet.RawMaximumPopulation)
				continue;
			float modifierValue;
			if (!float.TryParse(singleSimulationModifierDescriptor.Value, out modifierValue))
				continue;
			string modifierPath = singleSimulationModifierDescriptor.Path.ToString();
			// A current-size modifier counts if its path names the current planet type or names no
			// planet type at all; modifiers tied to other types are ignored.
			if (modifierPath.Contains(currentPlanetType) || !modifierPath.Contains(GuiTerraformationConstructible.ReadOnlyPlanetType))
			{
				populationDelta -= modifierValue;
			}
		}

		for (int i = 0; i < value.SimulationModifierDescriptors.Length; i++)
		{
			SingleSimulationModifierDescriptor singleSimulationModifierDescriptor = value.SimulationModifierDescriptors[i] as SingleSimulationModifierDescriptor;
			if (singleSimulationModifierDescriptor == null)
				continue;
			if (singleSimulationModifierDescriptor.TargetPropertyName != SimulationProperties.Planet.RawMaximumPopulation)
				continue;
			float modifierValue;
			if (!float.TryParse(singleSimulationModifierDescriptor.Value, out modifierValue))
				continue;
			string modifierPath = singleSimulationModifierDescriptor.Path.ToString();
			// Example: the current size gives +4 generic and +2 for the current type, and the
			// target size gives +6 generic and +3 for the target type. The delta is -(4+2)+(6+3) =
			// +3, and the shown maximum is the raw maximum plus 3.
			if (modifierPath.Contains(targetPlanetType) || !modifierPath.Contains(GuiTerraformationConstructible.ReadOnlyPlanetType))
			{
				populationDelta += modifierValue;
			}
		}

		maximumPopulation += populationDelta;

		String colorTag = string.Empty;
		// Uses the same banker's-rounding colour rule as GetFidsiDelta.
		if (Math.Round((double)populationDelta) == 0.0)
		{
			colorTag = AgeUtils.ColorToHexaKey(Gui.GetColor("ColorNonInteractiveText", false));
		}
		else if (populationDelta > 0f)
		{
			colorTag = AgeUtils.ColorToHexaKey(Gui.GetColor("ColorGrowthPositive", false));
		}
		else
		{
			colorTag = AgeUtils.ColorToHexaKey(Gui.GetColor("ColorGrowthNegative", false));
		}

		return string.Format("{0} [Population] {1}({2}){3}", new object[]
		{
			Gui.FormatAmount(maximumPopulation, true, true, false),
			colorTag,
			Gui.FormatAmount(populationDelta, true, true, true),
			Gui.RevertString
		});
	}

	public override string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		string label = base.GetFinalCostsString(costResolutionContext);
		Fleet fleet = costResolutionContext as Fleet;
		if (fleet != null)
		{
			// Only fleets standing on a valid node get a turn estimate; the action used is the one
			// whose CheckConstructible accepts this constructible for the fleet's empire.
			if (fleet.NodePosition.IsValid)
			{
				InitiateTerraformationEmpireActionFleetActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition<InitiateTerraformationEmpireActionFleetActionDefinition>((EntityActionDefinition action) => ((InitiateTerraformationEmpireActionFleetActionDefinition)(object)action).CheckConstructible(fleet.Empire, this.Constructible, null, null));
				Gui.AssertNotNull(entityActionDefinition);
				int estimatedTurns = entityActionDefinition.GetEstimatedTurns(fleet, this.Constructible);
				// Estimates outside 1 to 1000 leave the label without turns.
				if (estimatedTurns > 0 && estimatedTurns <= 1000)
				{
					label = string.Format(PanelFeatureCosts.CostWithTurnsFormat, label, estimatedTurns.ToString());
				}
			}
		}

		return label;
	}

	public bool CanAddTurnsToFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		// Fleets get their turns from GetFinalCostsString, so the generic suffix is suppressed for
		// them.
		return !(costResolutionContext is Fleet);
	}

	// Private Functions

	private void GetReplacedDescriptors(SimulationObject context, List<SimulationDescriptor> descriptors)
	{
		for (int i = 0; i < this.TerraformationConstructible.Descriptors.Length; i++)
		{
			// Each descriptor type the terraformation sets maps to the planet's current descriptor
			// of that type; types the planet lacks and repeats are skipped.
			SimulationDescriptor descriptorFromType = context.GetDescriptorFromType(this.TerraformationConstructible.Descriptors[i].Type);
			if (descriptorFromType != null && !descriptors.Contains(descriptorFromType))
			{
				descriptors.Add(descriptorFromType);
			}
		}
	}

	private float GetValueFromDescriptor(SimulationDescriptor descriptor, GuiSimulationProperty simulationProperty)
	{
		// A descriptor without modifiers contributes 0.
		if (descriptor.SimulationModifierDescriptors == null)
			return 0f;

		float totalValue = 0f;
		for (int i = 0; i < descriptor.SimulationModifierDescriptors.Length; i++)
		{
			SingleSimulationModifierDescriptor singleSimulationModifierDescriptor = descriptor.SimulationModifierDescriptors[i] as SingleSimulationModifierDescriptor;
			if (singleSimulationModifierDescriptor == null || singleSimulationModifierDescriptor.TargetPropertyName != simulationProperty.Name)
				continue;

			float modifierValue;
			if (!float.TryParse(singleSimulationModifierDescriptor.Value, out modifierValue))
				continue;

			// Addition modifiers add their value, multiplication modifiers are left out, and any
			// other operation subtracts its value; values that don't parse as floats are ignored.
			if (singleSimulationModifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.Addition)
			{
				totalValue += modifierValue;
			}
			else if (singleSimulationModifierDescriptor.Operation != SimulationModifierDescriptor.ModifierOperation.Multiplication)
			{
				totalValue -= modifierValue;
			}
		}

		return totalValue;
	}
}
