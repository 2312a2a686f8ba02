/*
 * Wraps a diplomatic ability between my empire and another for tooltips, named by the diplomatic
 * ability prefix plus the definition name. Faction pact abilities take their effects from the
 * "FactionPactEffect" descriptor on my foreign affairs department's simulation object for the
 * other empire. ValueMultiplier scales displayed values by the bonus property's current value over
 * its base. The truce description includes the current status duration from the tribute service.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiDiplomaticAbility : GuiWrapper, IDescriptorEffectProvider, IDescriptorEffectMultiplierProvider
{
	public static readonly StaticString FactionPactEffectType = "FactionPactEffect";

	public static readonly StaticString FactionPactBonusValuePropertyName = "FactionPactBonusValue";

	public static readonly StaticString FactionPactAbilityName = "FactionPact";

	public static readonly StaticString TruceAbilityName = "Truce";

	private DepartmentOfForeignAffairs myDepartmentOfForeignAffairs;

	public GuiDiplomaticAbility(DiplomaticAbility diplomaticAbility, Empire myEmpire, Empire otherEmpire) : base(GuiEmpire.DiplomaticAbilityPrefix + diplomaticAbility.Definition.Name)
	{
		this.DiplomaticAbility = diplomaticAbility;
		this.MyEmpire = myEmpire;
		this.OtherEmpire = otherEmpire;
		// The department is fetched once here, and ValueMultiplier and GetDescriptors both read
		// it.
		this.myDepartmentOfForeignAffairs = this.MyEmpire.GetAgency<DepartmentOfForeignAffairs>();
	}

	public DiplomaticAbility DiplomaticAbility { get; private set; }

	public Empire MyEmpire { get; private set; }

	public Empire OtherEmpire { get; private set; }

	public override string TooltipClass
	{
		get
		{
			return "DiplomaticAbility";
		}
	}

	public StaticString DefaultClass
	{
		get
		{
			return "ClassEmpire";
		}
	}

	public float ValueMultiplier
	{
		get
		{
			// Abilities other than the faction pact always report a multiplier of 1.
			if (this.DiplomaticAbility.Definition.Name != GuiDiplomaticAbility.FactionPactAbilityName)
			{
				return 1f;
			}
			SimulationObjectWrapper diplomaticEmpireSimulationObject = this.myDepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(this.OtherEmpire.Index);
			if (diplomaticEmpireSimulationObject == null)
			{
				return 1f;
			}
			SimulationDescriptor descriptorFromType = diplomaticEmpireSimulationObject.GetDescriptorFromType("FactionPactEffect");
			if (descriptorFromType == null)
			{
				return 1f;
			}
			for (int i = 0; i < descriptorFromType.SimulationPropertyDescriptors.Length; i++)
			{
				SimulationPropertyDescriptor simulationPropertyDescriptor = descriptorFromType.SimulationPropertyDescriptors[i];
				// The bonus property is matched by comparing name handles.
				if (simulationPropertyDescriptor != null && GuiDiplomaticAbility.FactionPactBonusValuePropertyName.CompareHandleTo(simulationPropertyDescriptor.NameHandle) == 0)
				{
					float baseValue = simulationPropertyDescriptor.BaseValue;
					// A non-positive base ends the search and yields 1, so no division by zero or
					// negative scaling occurs.
					if (baseValue <= 0f)
					{
						break;
					}
					float propertyValue = diplomaticEmpireSimulationObject.GetPropertyValue(GuiDiplomaticAbility.FactionPactBonusValuePropertyName);
					// For example, a base of 10 and a current value of 15 give a multiplier of
					// 1.5.
					return propertyValue / baseValue;
				}
			}
			return 1f;
		}
	}

	public override string Description
	{
		get
		{
			if (this.DiplomaticAbility.Definition.Name == GuiDiplomaticAbility.TruceAbilityName)
			{
				IDiplomaticTributeService service = Cyrotor.Unity.Framework.Services.GetService<IDiplomaticTributeService>();
				// The duration is for the player empire against the other empire. A negative value
				// falls back to the base description.
				int currentStatusDuration = service.GetCurrentStatusDuration(Gui.PlayerEmpire, this.OtherEmpire);
				if (currentStatusDuration >= 0)
				{
					return Gui.Localize(this.guiElement.Description, new object[]
					{
						currentStatusDuration.ToString()
					});
				}
			}
			return base.Description;
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		if (this.DiplomaticAbility.Definition.Name == GuiDiplomaticAbility.FactionPactAbilityName)
		{
			SimulationObjectWrapper simulationObject = this.myDepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(this.OtherEmpire.Index);
			// Yields the pact effect descriptor when the simulation object carries one, and
			// nothing otherwise.
			SimulationDescriptor factionPactSimulationDescriptor = simulationObject.GetDescriptorFromType(GuiDiplomaticAbility.FactionPactEffectType);
			if (factionPactSimulationDescriptor != null)
			{
				yield return factionPactSimulationDescriptor;
			}
		}
		yield break;
	}
}
