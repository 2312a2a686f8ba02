/*
 * Defines a ground battle outcome that applies only when the defending colonized star system is in
 * the Ghost state. On the server it turns part of that system's population into loot and then
 * orders the system decolonized. The capture bounds come from two formulas, which are tokenized
 * into reverse Polish notation during deserialization, evaluated under a lock on the shared
 * prerequisite context, and clamped to the system's population. The first population
 * transformation whose prerequisites the attacker empire meets converts the captured count into
 * resource transfers; if none matches, the population is shipped to a destination system instead.
 * GetDescription repeats the same selection to build preview text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Utilities;
using UnityEngine;

public class GroundBattleOutcomeRazeGhostDefinition : GroundBattleOutcomeDefinition
{
	/// <summary>
	/// A set of prerequisites paired with resources to grant; the attacker empire is checked
	/// against it through IPrerequisiteProvider.
	/// </summary>
	public class PopulationTransformation : IPrerequisiteProvider
	{
		[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
		public Prerequisite[] Prerequisites
		{
			get;
			private set;
		}

		[XmlElement("Resource")]
		public PopulationTransformationResource[] PopulationTransformationResources
		{
			get;
			private set;
		}

		/// <summary>
		/// Replaces a missing Resource list with an empty array so callers can read Length without
		/// a null check; Prerequisites is left as deserialized.
		/// </summary>
		public void PostDeserialization()
		{
			if (PopulationTransformationResources == null)
			{
				PopulationTransformationResources = new PopulationTransformationResource[0];
			}
		}
	}

	public class PopulationTransformationResource
	{
		private string formula;

		[XmlAttribute("Name")]
		public string XmlSerializableResourceName
		{
			get
			{
				return ResourceName;
			}
			private set
			{
				ResourceName = (StaticString)value;
			}
		}

		[XmlIgnore]
		public StaticString ResourceName
		{
			get;
			private set;
		}

		[XmlText]
		public string Formula
		{
			get
			{
				return formula;
			}
			// Tokenizing in the setter means deserialization produces FormulaTokens once, and
			// every later evaluation reuses them.
			private set
			{
				formula = value;
				FormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
			}
		}

		public object[] FormulaTokens
		{
			get;
			private set;
		}
	}

	public static readonly StaticString LostSystemEffectsDescriptorType = "LostSystemEffect";

	public static readonly StaticString MinorRazeEffectsDescription = "%GroundBattleOutcomeMinorRazeDescription";

	private string minimumPopulationCaptureFormula;

	private string maximumPopulationCaptureFormula;

	private object[] minimumPopulationCaptureFormulaTokens;

	private object[] maximumPopulationCaptureFormulaTokens;

	public override int PriorityInGui => 2;

	[XmlElement]
	public string MinimumPopulationCaptureFormula
	{
		get
		{
			return minimumPopulationCaptureFormula;
		}
		// The raw text is kept for reading back, while the cached tokens are what ExecuteFormula
		// evaluates.
		private set
		{
			minimumPopulationCaptureFormula = value;
			minimumPopulationCaptureFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
		}
	}

	[XmlElement]
	public string MaximumPopulationCaptureFormula
	{
		get
		{
			return maximumPopulationCaptureFormula;
		}
		private set
		{
			maximumPopulationCaptureFormula = value;
			maximumPopulationCaptureFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
		}
	}

	[XmlElement]
	public PopulationTransformation[] PopulationTransformations
	{
		get;
		private set;
	}

	/// <summary>
	/// Valid only when the base checks pass and the defending system is a Ghost; otherwise a
	/// Discard failure is added to the list, if one was given.
	/// </summary>
	public override bool IsValid(GroundBattle groundBattle, List<FailureInfo> failureInfos = null)
	{
		if (!base.IsValid(groundBattle, failureInfos))
		{
			return false;
		}
		if (groundBattle.DefenderColonizedStarSystem.State != StarSystemState.Ghost)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		return true;
	}

	public override void ServerApplyEffects(GroundBattle groundBattle, PlayerController serverPlayerController)
	{
		int minimumCapturedPopulation = 0;
		int maximumCapturedPopulation = 0;
		// The prerequisite context is static and shared, so the lock keeps bind, evaluate and
		// Clear from interleaving with other users of it.
		lock (GroundBattleOutcomeDefinition.PrerequisiteContext)
		{
			InterpreterContext interpreterContext = GroundBattleOutcomeDefinition.PrerequisiteContext.InterpreterContext;
			BindInterpreterContext(interpreterContext, groundBattle);
			// The upper bound cannot exceed the current population: a formula result of 7.6 rounds
			// to 8, and with 5 population the maximum becomes 5.
			maximumCapturedPopulation = Math.Min(Mathf.RoundToInt(ExecuteFormula(maximumPopulationCaptureFormulaTokens, interpreterContext)), groundBattle.DefenderColonizedStarSystem.PopulationCount);
			// With a maximum of zero or less nothing is captured, and the flow goes straight to
			// Clear and the decolonize order.
			if (maximumCapturedPopulation > 0)
			{
				// The minimum is clamped to the maximum, since Random.Next expects min <= max + 1.
				minimumCapturedPopulation = Math.Min(Mathf.RoundToInt(ExecuteFormula(minimumPopulationCaptureFormulaTokens, interpreterContext)), maximumCapturedPopulation);
				Game game = Game.GetGame();
				Game.AssertNotNull(game);
				// Seeding with the battle GUID plus the turn makes the roll repeatable for the
				// same battle within the same turn.
				Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)(ulong)groundBattle.GUID + game.Turn);
				// The upper bound is exclusive, hence the +1: with a minimum of 2 and a maximum of
				// 5, the roll is 2, 3, 4 or 5.
				int capturedPopulation = random.Next(minimumCapturedPopulation, maximumCapturedPopulation + 1);
				// The minimum is only clamped from above, so a negative minimum formula can roll
				// zero or less, and then no loot is handed out.
				if (capturedPopulation > 0)
				{
					bool transformationApplied = false;
					// Order matters: only the first transformation whose prerequisites pass is
					// applied, and break ends the search.
					for (int i = 0; i < PopulationTransformations.Length; i++)
					{
						PopulationTransformation populationTransformation = PopulationTransformations[i];
						if (PrerequisiteHelper.CheckPrerequisites((SimulationObject)(SimulationObjectWrapper)groundBattle.AttackerEmpire, populationTransformation))
						{
							for (int j = 0; j < populationTransformation.PopulationTransformationResources.Length; j++)
							{
								PopulationTransformationResource populationTransformationResource = populationTransformation.PopulationTransformationResources[j];
								float resourcePerPopulation = ExecuteFormula(populationTransformationResource.FormulaTokens, interpreterContext);
								// The total is the per-unit formula times the captured count; 1.5
								// per unit with 4 captured transfers 6.
								OrderTransferResource transferResourceOrder = new OrderTransferResource(groundBattle.AttackerEmpire.Index, populationTransformationResource.ResourceName, resourcePerPopulation * (float)capturedPopulation);
								serverPlayerController.PostOrder(transferResourceOrder);
							}
							transformationApplied = true;
							break;
						}
					}
					// Fallback when no transformation matched, which includes an empty
					// transformation array.
					if (!transformationApplied)
					{
						// Without a destination, the captured population is dropped and only
						// decolonization follows.
						ColonizedStarSystem populationLootDestination = GetPopulationLootDestination(groundBattle);
						if (populationLootDestination != null)
						{
							StaticString staticString = null;
							// Takes the first affinity key the dictionary enumerates; if the
							// system has no populations, the key stays null.
							foreach (KeyValuePair<StaticString, Population> item in groundBattle.DefenderColonizedStarSystem.PopulationsByAffinity)
							{
								staticString = item.Key;
								break;
							}
							TransitingPopulation[] fleetPopulations = new TransitingPopulation[1]
							{
								new TransitingPopulation(staticString, capturedPopulation, ignoreUnmovable: false)
							};
							OrderSendAutomatedShip sendAutomatedShipOrder = new OrderSendAutomatedShip(groundBattle.AttackerEmpire.Index, groundBattle.DefenderColonizedStarSystemGUID, populationLootDestination.GUID, fleetPopulations, OrderSendAutomatedShip.AutomatedShipCostType.SystemPopulation);
							serverPlayerController.PostOrder(sendAutomatedShipOrder);
						}
					}
				}
			}
			// Clear runs before the lock is released so the next user of the shared context does
			// not see this battle's bindings.
			GroundBattleOutcomeDefinition.PrerequisiteContext.Clear();
		}
		// Posted outside the lock whether or not anything was captured; it is issued for the
		// defender empire and keeps existing structures.
		OrderDecolonize decolonizeOrder = new OrderDecolonize(groundBattle.DefenderEmpire.Index, groundBattle.DefenderColonizedStarSystemGUID, groupWithSourceOrder: false, destroyAllStructures: false);
		serverPlayerController.PostOrder(decolonizeOrder);
	}

	/// <summary>
	/// Mirrors ServerApplyEffects without rolling or posting orders. It shows the
	/// minimum-to-maximum range for whichever branch would apply, then appends the loss texts.
	/// </summary>
	public override string GetDescription(GroundBattle groundBattle)
	{
		string descriptionText = Gui.GetLocalizedDescription(Name);
		int minimumCapturedPopulation = 0;
		int maximumCapturedPopulation = 0;
		lock (GroundBattleOutcomeDefinition.PrerequisiteContext)
		{
			InterpreterContext interpreterContext = GroundBattleOutcomeDefinition.PrerequisiteContext.InterpreterContext;
			BindInterpreterContext(interpreterContext, groundBattle);
			maximumCapturedPopulation = Math.Min(Mathf.RoundToInt(ExecuteFormula(maximumPopulationCaptureFormulaTokens, interpreterContext)), groundBattle.DefenderColonizedStarSystem.PopulationCount);
			if (maximumCapturedPopulation > 0)
			{
				// There is no clamp to zero here, so a negative minimum formula shows a negative
				// lower bound in the text.
				minimumCapturedPopulation = Math.Min(Mathf.RoundToInt(ExecuteFormula(minimumPopulationCaptureFormulaTokens, interpreterContext)), maximumCapturedPopulation);
				bool transformationApplied = false;
				for (int i = 0; i < PopulationTransformations.Length; i++)
				{
					PopulationTransformation populationTransformation = PopulationTransformations[i];
					if (PrerequisiteHelper.CheckPrerequisites((SimulationObject)(SimulationObjectWrapper)groundBattle.AttackerEmpire, populationTransformation))
					{
						descriptionText += "\nReceive additional resources:";
						for (int j = 0; j < populationTransformation.PopulationTransformationResources.Length; j++)
						{
							PopulationTransformationResource populationTransformationResource = populationTransformation.PopulationTransformationResources[j];
							float result = ExecuteFormula(populationTransformationResource.FormulaTokens, interpreterContext);
							// Amounts are truncated by the int cast: 3 to 5 population at 1.5 per
							// unit shows 4-7, while the applied transfer multiplies by the rolled
							// count as a float.
							descriptionText += $" {(int)((float)minimumCapturedPopulation * result)}-{(int)((float)maximumCapturedPopulation * result)}\u00a0{Gui.GetSymbolString(populationTransformationResource.ResourceName, true, false)}";
						}
						transformationApplied = true;
						break;
					}
				}
				if (!transformationApplied)
				{
					ColonizedStarSystem populationLootDestination = GetPopulationLootDestination(groundBattle);
					if (populationLootDestination != null)
					{
						StaticString staticString = null;
						foreach (KeyValuePair<StaticString, Population> item in groundBattle.DefenderColonizedStarSystem.PopulationsByAffinity)
						{
							staticString = item.Key;
							break;
						}
						// The arguments are already strings, and string does not implement
						// IFormattable, so the text after each colon is ignored and serves only as
						// a label.
						descriptionText += string.Format("\n{0:Minimum}-{1:Maximum} {2:PopulationIcon} will be sent to {3:SystemName}", minimumCapturedPopulation.ToString(), maximumCapturedPopulation.ToString(), Gui.GetSymbolString(staticString, true, false), Gui.HighlightText(populationLootDestination.LocalizedName));
					}
				}
			}
			GroundBattleOutcomeDefinition.PrerequisiteContext.Clear();
		}
		// Each extra section is appended on its own line only when its helper returns non-empty
		// text.
		string formattedLosses = GetFormattedLosses(groundBattle);
		if (!string.IsNullOrEmpty(formattedLosses))
		{
			descriptionText = descriptionText + "\n" + formattedLosses;
		}
		string formattedOwnershipLoss = GetFormattedOwnershipLoss(groundBattle);
		if (!string.IsNullOrEmpty(formattedOwnershipLoss))
		{
			descriptionText = descriptionText + "\n" + formattedOwnershipLoss;
		}
		string formattedTemporaryEffect = GetFormattedTemporaryEffect(groundBattle);
		if (!string.IsNullOrEmpty(formattedTemporaryEffect))
		{
			descriptionText = descriptionText + "\n" + formattedTemporaryEffect;
		}
		string formattedMovementLoss = GetFormattedMovementLoss(groundBattle);
		if (!string.IsNullOrEmpty(formattedMovementLoss))
		{
			descriptionText = descriptionText + "\n" + formattedMovementLoss;
		}
		if (groundBattle.DefenderEmpire is MinorEmpire)
		{
			descriptionText = descriptionText + "\n" + Gui.Localize(GroundBattleOutcomeRazeDefinition.MinorRazeEffectsDescription);
		}
		return descriptionText;
	}

	/// <summary>
	/// Calls the base first, then turns a missing PopulationTransformations list into an empty
	/// array; otherwise each entry runs its own PostDeserialization so that its resource list is
	/// non-null too.
	/// </summary>
	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (PopulationTransformations == null)
		{
			PopulationTransformations = new PopulationTransformation[0];
			return;
		}
		for (int i = 0; i < PopulationTransformations.Length; i++)
		{
			PopulationTransformations[i].PostDeserialization();
		}
	}
}
