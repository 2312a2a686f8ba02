/*
 * Describes the consequences of a diplomatic term for tooltips, using the GUI element named after
 * the term plus "Consequences". A non-empty custom description replaces the element's description.
 * For a faction pact term with an empire, the effects are the empire's faction pact descriptors on
 * the target. These are shown under a "max effects" title and scaled by the bonus property's
 * maximum over its base. Other terms, or a null empire, get a multiplier of 1 and null
 * descriptors.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiDiplomaticConsequences : GuiWrapper, IDescriptorEffectProviderDynamicTitle, IDescriptorEffectMultiplierProvider, IDescriptorEffectProvider
{
	public static StaticString GuiElementSuffix = "Consequences";

	public static StaticString IsWarAttackerDescriptorName = "IsWarAttacker";

	public static StaticString DeclareWarHonorConsequencesName = "DeclareWarHonor";

	private string customDescription = string.Empty;

	/// <summary>
	/// For example, a term named "War" maps to the element "WarConsequences".
	/// </summary>
	public GuiDiplomaticConsequences(StaticString termName, Empire empire, string description = "") : base(termName + GuiDiplomaticConsequences.GuiElementSuffix)
	{
		this.TermName = termName;
		this.Empire = empire;
		this.customDescription = description;
	}

	public StaticString TermName { get; private set; }

	public Empire Empire { get; private set; }

	public StaticString DefaultClass
	{
		get
		{
			return "Empire";
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "DiplomaticConsequences";
		}
	}

	public override string Description
	{
		get
		{
			return string.IsNullOrEmpty(this.customDescription) ? base.Description : this.customDescription;
		}
	}

	public string EffectsTitle
	{
		get
		{
			if (this.TermName == DiplomaticTermDefinition.Names.FactionPact)
			{
				return "%PanelFeatureEffectsMaxEffectsTitle";
			}
			return "%PanelFeatureEffectsTitle";
		}
	}

	public float ValueMultiplier
	{
		get
		{
			if (this.Empire == null)
			{
				return 1f;
			}
			if (this.TermName != DiplomaticTermDefinition.Names.FactionPact)
			{
				return 1f;
			}
			DiplomaticFactionPactEffectDefinition factionPactEffectDefinitionFromEmpire = DepartmentOfForeignAffairs.GetFactionPactEffectDefinitionFromEmpire(this.Empire);
			if (factionPactEffectDefinitionFromEmpire == null || factionPactEffectDefinitionFromEmpire.DescriptorsOnTarget.Length == 0)
			{
				return 1f;
			}
			// Descriptors and then properties are scanned in order, and the first bonus property
			// with a positive base decides the result.
			for (int i = 0; i < factionPactEffectDefinitionFromEmpire.DescriptorsOnTarget.Length; i++)
			{
				SimulationDescriptor simulationDescriptor = factionPactEffectDefinitionFromEmpire.DescriptorsOnTarget[i];
				for (int j = 0; j < simulationDescriptor.SimulationPropertyDescriptors.Length; j++)
				{
					SimulationPropertyDescriptor simulationPropertyDescriptor = simulationDescriptor.SimulationPropertyDescriptors[j];
					if (simulationPropertyDescriptor != null && GuiDiplomaticAbility.FactionPactBonusValuePropertyName.CompareHandleTo(simulationPropertyDescriptor.NameHandle) == 0 && simulationPropertyDescriptor.BaseValue > 0f)
					{
						// For example, a base of 5 and a maximum of 15 give 3, so values display
						// at full pact strength.
						return simulationPropertyDescriptor.MaxValue / simulationPropertyDescriptor.BaseValue;
					}
				}
			}
			return 1f;
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		if (this.Empire == null)
		{
			// Null rather than an empty sequence is returned here and when no pact definition
			// exists.
			return null;
		}
		if (this.TermName == DiplomaticTermDefinition.Names.FactionPact)
		{
			DiplomaticFactionPactEffectDefinition factionPactEffectDefinitionFromEmpire = DepartmentOfForeignAffairs.GetFactionPactEffectDefinitionFromEmpire(this.Empire);
			if (factionPactEffectDefinitionFromEmpire != null)
			{
				return factionPactEffectDefinitionFromEmpire.DescriptorsOnTarget;
			}
		}
		return null;
	}
}
