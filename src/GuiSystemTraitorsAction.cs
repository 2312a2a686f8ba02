/*
 * Wraps a star system traitors action for the GUI. It supplies duration localization keys,
 * formatted parameters for the effect text and the simulation descriptors its entity filters would
 * apply. The parameters depend on which definition subtype backs the action.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;


public class GuiSystemTraitorsAction : GuiEntityAction, IDescriptorEffectProviderWithParameters, IDurationProvider, IDescriptorEffectProvider
{
	public GuiSystemTraitorsAction(SystemTraitorsActionDefinition entityActionDefinition) : base(entityActionDefinition, GuiEntityAction.ActionCategory.CategoryStarSystemAction)
	{
	}

	public StaticString DefaultClass
	{
		get
		{
			return "ClassStarSystem";
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "SystemTraitorsAction";
		}
	}

	public int DurationTurns
	{
		get { return 0; }
	}

	public int RemainingTurns { get; set; }

	public StaticString DurationLocalizationKey
	{
		get
		{
			// A negative RemainingTurns returns an empty key, so no duration label is chosen.
			if (this.RemainingTurns < 0)
			{
				return StaticString.Empty;
			}
			return PanelFeatureDuration.DurationLocalization;
		}
	}

	public StaticString RemainingTurnsLocalizationKey
	{
		get
		{
			return PanelFeatureDuration.RemainingTurnsLocalization;
		}
	}

	public object[] GetParameters(SimulationObject context)
	{
		object[] result = null;
		// Only the first matching subtype fills the array, and other definitions return null.
		// Clearing actions give the traitors removed per tick and a scaled duration; timed actions
		// give only the scaled duration.
		if (this.EntityActionDefinition is ClearPopulationTraitorStatusSystemActionDefinition)
		{
			ClearPopulationTraitorStatusSystemActionDefinition definition = this.EntityActionDefinition as ClearPopulationTraitorStatusSystemActionDefinition;
			result = new object[2];
			result[0] = definition.TraitorsRemovedPerTick;
			// The duration is multiplied by the context's game speed multiplier and rounded up, so
			// 5 turns at 1.5 becomes 8.
			result[1] = (int)Math.Ceiling((double)(definition.Duration * context.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier)));
		}
		else if (this.EntityActionDefinition is TimedSystemTraitorsActionDefinition)
		{
			TimedSystemTraitorsActionDefinition definition = this.EntityActionDefinition as TimedSystemTraitorsActionDefinition;
			result = new object[1];
			result[0] = (int)Math.Ceiling((double)(definition.Duration * context.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier)));
		}
		return result;
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		for (int i = 0; i < this.EntityActionDefinition.EntityFilters.Length; i++)
		{
			// Filters without alterations are skipped, as are alterations that are not
			// SimulationEntityAlterationDefinition. The rest are yielded lazily, in filter order
			// and then alteration order.
			if (this.EntityActionDefinition.EntityFilters[i].AlterationDefinitions == null)
			{
				continue;
			}
			for (int j = 0; j < this.EntityActionDefinition.EntityFilters[i].AlterationDefinitions.Length; j++)
			{
				SimulationEntityAlterationDefinition alteration = this.EntityActionDefinition.EntityFilters[i].AlterationDefinitions[j] as SimulationEntityAlterationDefinition;
				if (alteration == null)
				{
					continue;
				}
				yield return alteration.SimulationDescriptor;
			}
		}
		yield break;
	}
}
