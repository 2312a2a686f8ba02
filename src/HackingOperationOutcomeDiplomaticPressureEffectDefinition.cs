/*
 * Implements a system-targeting hacking outcome that applies a turn-based diplomatic pressure
 * effect between the hacking empire and the owner of the colony on the target node, and renders
 * that effect as text. The effect definition is looked up lazily from its XML reference and
 * cached. On the client, the effect goes through the hacker's foreign-affairs agency. Both empires
 * are then refreshed and the hacker's visibility is force-refreshed before the base effects run.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using UnityEngine;

public class HackingOperationOutcomeDiplomaticPressureEffectDefinition : HackingOperationOutcomeSystemDefinition, IDiplomaticPressureEffectProvider
{
	/// <summary>
	/// Scratch list held in static storage and shared by all instances.
	/// GetFormattedDiplomaticEffect fills it and clears it within each call.
	/// </summary>
	private static List<EffectDescription> effectDescriptions = new List<EffectDescription>();

	private DiplomaticPressureEffectDefinition_Turns diplomaticPressureEffectDefinition;

	[XmlElement]
	public XmlNamedReference DiplomaticEffectReference { get; private set; }

	[XmlIgnore]
	public DiplomaticPressureEffectDefinition DiplomaticPressureEffectDefinition
	{
		get
		{
			// Resolved on first access. A failed lookup, or a definition that isn't the Turns
			// subtype, leaves the field null. The lookup is then retried on each later access and
			// callers get null.
			if (diplomaticPressureEffectDefinition == null)
			{
				IDatabase<DiplomaticPressureEffectDefinition> database = Databases.GetDatabase<DiplomaticPressureEffectDefinition>();
				Game.AssertNotNull(database);
				if (!database.TryGetValue(DiplomaticEffectReference, out var value))
				{
					Data.LogError("Could not retrieve DiplomaticPressureEffectDefinition '{0}'", DiplomaticEffectReference.Name);
				}
				diplomaticPressureEffectDefinition = value as DiplomaticPressureEffectDefinition_Turns;
				Data.AssertNotNull(diplomaticPressureEffectDefinition);
			}
			return diplomaticPressureEffectDefinition;
		}
	}

	public override void ClientApplyEffects(HackingOperation hackingOperation, StaticString parameter)
	{
		// With no resolved definition, the pressure step is skipped and only the base effects run.
		if (DiplomaticPressureEffectDefinition != null)
		{
			ColonizedStarSystem colonyOnTargetNode = hackingOperation.GetColonyOnTargetNode();
			Game.AssertNotNull(colonyOnTargetNode);
			DepartmentOfForeignAffairs agency = hackingOperation.Start.Empire.GetAgency<DepartmentOfForeignAffairs>();
			Game.AssertNotNull(agency);
			agency.ApplyDiplomaticPressureEffect(this, hackingOperation.Start.Empire, colonyOnTargetNode.Empire);
			hackingOperation.Start.Empire.Refresh();
			colonyOnTargetNode.Empire.Refresh();
			IVisibilityService service = Services.GetService<IVisibilityService>();
			Game.AssertNotNull(service);
			service.ForceRefresh(hackingOperation.Start.Empire.Bits);
		}
		base.ClientApplyEffects(hackingOperation, parameter);
	}

	public override string GetDescription(HackingOperation hackingOperation)
	{
		string formattedDiplomaticEffect = GetFormattedDiplomaticEffect(hackingOperation);
		if (formattedDiplomaticEffect != null)
		{
			return Gui.HighlightText(formattedDiplomaticEffect);
		}
		return string.Empty;
	}

	protected string GetFormattedDiplomaticEffect(HackingOperation hackingOperation)
	{
		if (DiplomaticPressureEffectDefinition == null)
		{
			return null;
		}
		ColonizedStarSystem colonyOnTargetNode = hackingOperation.GetColonyOnTargetNode();
		Game.AssertNotNull(colonyOnTargetNode);
		// The duration scales by the hacking empire's game-speed multiplier and rounds up. For
		// example, 10 turns at 1.5 gives 15, and 10 turns at 1.25 gives 13 (12.5 rounded up).
		int effectDuration = Mathf.CeilToInt(hackingOperation.Start.Empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier) * (float)diplomaticPressureEffectDefinition.Duration);
		// Initiator descriptors are parsed against the hacker and target descriptors against the
		// colony owner. Both go into the same list, so initiator lines come first.
		SimulationEffectParser.ParseSimulationDescriptors(DiplomaticPressureEffectDefinition.DescriptorsOnInitiator, ref effectDescriptions, "ClassDiplomaticEmpire", null, hackingOperation.Start.Empire, false, false, effectDuration);
		SimulationEffectParser.ParseSimulationDescriptors(DiplomaticPressureEffectDefinition.DescriptorsOnTarget, ref effectDescriptions, "ClassDiplomaticEmpire", null, colonyOnTargetNode.Empire, false, false, effectDuration);
		PropertyFilteringHelpers.FilterOutEffectDescriptions(Gui.InspectedPropertyFilterProvider, effectDescriptions);
		// If filtering leaves nothing, null is returned, and GetDescription turns that into an
		// empty string.
		if (effectDescriptions.Count <= 0)
		{
			return null;
		}
		string effectsText = effectDescriptions[0].ToString();
		// Entries are joined with newlines, with none before the first or after the last.
		for (int i = 1; i < effectDescriptions.Count; i++)
		{
			effectsText = effectsText + "\n" + effectDescriptions[i].ToString();
		}
		effectDescriptions.Clear();
		return effectsText;
	}
}
