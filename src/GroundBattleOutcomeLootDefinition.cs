/*
 * Resolves a ground battle outcome that loots the defending system. Formulas configured in XML
 * give resource amounts and a population count. The client side moves resources from the defender
 * to the attacker. The server side sends looted populations away by automated ship.
 * ServerApplyEffects, ClientApplyEffects and GetDescription each begin with FillLoot, which clears
 * and refills the two loot caches, so those caches only ever hold the latest evaluation. Formulas
 * are tokenized once when XML sets their text, then run against the shared prerequisite
 * interpreter context while it is locked. GetDescription reuses that evaluation and adds text for
 * traitor capture, manpower refill and the base-class loss lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GroundBattleOutcomeLootDefinition : GroundBattleOutcomeDefinition
{
	/// <summary>
	/// FillLoot refills this on each call. It holds only items whose evaluated amount exceeds
	/// float.Epsilon, in ResourceLootItems order.
	/// </summary>
	private List<GroundBattleOutcomeLootDefinition.EvaluatedLootItem> resourcesLootCache = new List<GroundBattleOutcomeLootDefinition.EvaluatedLootItem>();

	/// <summary>
	/// Maps population affinity to the number of units looted. FillLoot rebuilds it, and it stays
	/// empty when PopulationLootItem is null or its formula fails.
	/// </summary>
	private Dictionary<StaticString, int> populationsLootCache = new Dictionary<StaticString, int>();

	/// <summary>
	/// Only GetDescription uses this, for resources gained from traitors that could not be
	/// captured. It is cleared just before each fill.
	/// </summary>
	private Dictionary<StaticString, float> resourcesGainCache = new Dictionary<StaticString, float>();

	/// <summary>
	/// Zero or more ResourceLoot elements. PostDeserialization turns a missing list into an empty
	/// array, so FillLoot can index it without a null check.
	/// </summary>
	[XmlElement("ResourceLoot")]
	public GroundBattleOutcomeLootDefinition.LootableResource[] ResourceLootItems { get; private set; }

	/// <summary>
	/// At most one PopulationLoot element. When it is null, FillLoot loots no population.
	/// </summary>
	[XmlElement("PopulationLoot")]
	public GroundBattleOutcomeLootDefinition.LootablePopulation PopulationLootItem { get; private set; }

	/// <summary>
	/// When true, client effects turn traitors into super population, and the description reports
	/// how many are captured.
	/// </summary>
	[XmlAttribute]
	[DefaultValue(false)]
	public bool CaptureTraitors { get; private set; }

	public override int PriorityInGui
	{
		get
		{
			return 1;
		}
	}

	/// <summary>
	/// Only looted population is handled here; resources move in ClientApplyEffects. When there is
	/// no destination system, nothing is sent and the population loot has no effect on the server.
	/// </summary>
	public override void ServerApplyEffects(GroundBattle groundBattle, PlayerController serverPlayerController)
	{
		this.FillLoot(groundBattle, this.resourcesLootCache, this.populationsLootCache);
		if (this.populationsLootCache.Count > 0)
		{
			ColonizedStarSystem populationLootDestination = this.GetPopulationLootDestination(groundBattle);
			if (populationLootDestination != null)
			{
				// Every affinity in the cache becomes one TransitingPopulation, in dictionary
				// enumeration order.
				TransitingPopulation[] transitingPopulations = new TransitingPopulation[this.populationsLootCache.Count];
				int populationIndex = 0;
				foreach (KeyValuePair<StaticString, int> item in this.populationsLootCache)
				{
					transitingPopulations[populationIndex] = new TransitingPopulation(item.Key, item.Value, false);
					populationIndex++;
				}
				// The ship is ordered on behalf of the attacker empire, from the defender system
				// to the destination, with the SystemPopulation cost type.
				Order order = new OrderSendAutomatedShip(groundBattle.AttackerEmpire.Index, groundBattle.DefenderColonizedStarSystem.GUID, populationLootDestination.GUID, transitingPopulations, OrderSendAutomatedShip.AutomatedShipCostType.SystemPopulation);
				serverPlayerController.PostOrder(order);
			}
		}
	}

	/// <summary>
	/// The base effects run first, then loot is evaluated again. Every item credits the attacker.
	/// It debits the defender system only when StealFromOtherEmpire is set, so a non-stealing item
	/// adds resources without costing the defender anything. Each item also goes into finalLoot for
	/// the caller.
	/// </summary>
	public override void ClientApplyEffects(GroundBattle groundBattle, ref int finalPopulationLoss, ref int finalImprovementsLoss, List<ResourceStock> finalLoot)
	{
		base.ClientApplyEffects(groundBattle, ref finalPopulationLoss, ref finalImprovementsLoss, finalLoot);
		DepartmentOfTheTreasury attackerTreasury = groundBattle.AttackerEmpire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(attackerTreasury);
		DepartmentOfTheTreasury defenderTreasury = groundBattle.DefenderEmpire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(defenderTreasury);
		this.FillLoot(groundBattle, this.resourcesLootCache, this.populationsLootCache);
		for (int i = 0; i < this.resourcesLootCache.Count; i++)
		{
			GroundBattleOutcomeLootDefinition.EvaluatedLootItem evaluatedLootItem = this.resourcesLootCache[i];
			// The credit goes to the attacker treasury's own empire, not to a system.
			attackerTreasury.TryTransferResources(attackerTreasury.Empire, evaluatedLootItem.ResourceName, evaluatedLootItem.Amount);
			if (evaluatedLootItem.StealFromOtherEmpire)
			{
				// The amount is negated to withdraw the same quantity from the defender system.
				defenderTreasury.TryTransferResources(groundBattle.DefenderColonizedStarSystem, evaluatedLootItem.ResourceName, -evaluatedLootItem.Amount);
			}
			finalLoot.Add(new ResourceStock(evaluatedLootItem.ResourceName, evaluatedLootItem.Amount));
		}
		// The defender system's pillage counter is reset to zero.
		groundBattle.DefenderColonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.TurnsSinceLastPillage, 0f);
		float manpowerStock = groundBattle.DefenderColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
		float manpowerRecoveredAfterLoot = groundBattle.DefenderColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleManpowerRecoveredAfterLoot);
		// If the recovery level is above the current stock, the stock is topped up by the
		// difference. For example, stock 30 and recovery 50 transfers 20. Otherwise the system is
		// only refreshed.
		if (manpowerRecoveredAfterLoot > 0f && manpowerRecoveredAfterLoot > manpowerStock)
		{
			float amount = manpowerRecoveredAfterLoot - manpowerStock;
			defenderTreasury.TryTransferResources(groundBattle.DefenderColonizedStarSystem, DepartmentOfTheTreasury.Resources.SystemManpower, amount);
		}
		else
		{
			groundBattle.DefenderColonizedStarSystem.Refresh(false);
		}
		if (this.CaptureTraitors)
		{
			IHackingService service = Services.GetService<IHackingService>();
			Game.AssertNotNull(service);
			service.TransformTraitorsIntoSuperPopulation(groundBattle.DefenderColonizedStarSystem, groundBattle.AttackerEmpire, 2147483647);
		}
	}

	/// <summary>
	/// Builds a multi-line text: the loot line first, then optional population, traitor, base-class
	/// loss and manpower lines, each added only when it has content.
	/// </summary>
	public override string GetDescription(GroundBattle groundBattle)
	{
		this.FillLoot(groundBattle, this.resourcesLootCache, this.populationsLootCache);
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < this.resourcesLootCache.Count; i++)
		{
			GroundBattleOutcomeLootDefinition.EvaluatedLootItem evaluatedLootItem = this.resourcesLootCache[i];
			// Amounts below 0.1 are hidden. Amounts under 10 show one decimal, floored, so 4.37
			// becomes 4.3 and 12.8 becomes 12.
			if ((double)evaluatedLootItem.Amount >= 0.1)
			{
				string formattedAmount = Gui.HighlightText(Gui.FormatAmount(evaluatedLootItem.Amount, true, Gui.Rounding.Floor, false, ((double)evaluatedLootItem.Amount < 10.0) ? 1 : 0));
				// Entries are separated by two spaces. The non-breaking space keeps each amount
				// next to its resource symbol.
				if (stringBuilder.Length > 0)
				{
					stringBuilder.AppendFormat("  {0}\u00A0{1}", formattedAmount, Gui.GetSymbolString(evaluatedLootItem.ResourceName, true, false));
				}
				else
				{
					stringBuilder.AppendFormat("{0}\u00A0{1}", formattedAmount, Gui.GetSymbolString(evaluatedLootItem.ResourceName, true, false));
				}
			}
		}
		// A dash stands in when no amount is shown, so the localized template never gets an empty
		// loot argument.
		if (stringBuilder.Length == 0)
		{
			stringBuilder.Append("-");
		}
		// The outcome's description template gets its localized title and the loot list as
		// arguments.
		string outcomeDescription = Gui.Localize(Gui.GetDescription(this.Name), new object[]
		{
			Gui.GetLocalizedTitle(this.Name, false),
			stringBuilder.ToString()
		});
		string populationLootText = string.Empty;
		if (this.populationsLootCache.Count > 0)
		{
			// Population text needs the same destination check as ServerApplyEffects, so it is
			// shown only when population can really be sent.
			ColonizedStarSystem populationLootDestination = this.GetPopulationLootDestination(groundBattle);
			if (populationLootDestination != null)
			{
				StringBuilder populationLootBuilder = new StringBuilder();
				foreach (KeyValuePair<StaticString, int> keyValuePair in this.populationsLootCache)
				{
					if (populationLootBuilder.Length > 0)
					{
						populationLootBuilder.AppendFormat("  ", new object[0]);
					}
					populationLootBuilder.AppendFormat("{0}\u00A0{1}", Gui.HighlightText(Gui.FormatAmount((float)keyValuePair.Value, true, Gui.Rounding.Floor, false, 0)), Gui.GetSymbolString(keyValuePair.Key, false, false));
				}
				populationLootText = Gui.Localize("%GroundBattleOutcomePopulationLootDescription", new object[]
				{
					Gui.HighlightText(populationLootDestination.LocalizedName),
					populationLootBuilder.ToString()
				});
			}
		}
		if (!string.IsNullOrEmpty(populationLootText))
		{
			outcomeDescription = outcomeDescription + "\n" + populationLootText;
		}
		if (this.CaptureTraitors)
		{
			// The captured count is capped by how many of the attacker's major affinity the best
			// system holds. For example, 5 traitors against 3 gives 3 captured and 2 left over.
			int traitorsCount = groundBattle.DefenderColonizedStarSystem.GetTraitorsCount(groundBattle.AttackerEmpire);
			DepartmentOfTheInterior agency = groundBattle.AttackerEmpire.GetAgency<DepartmentOfTheInterior>();
			Game.AssertNotNull(agency);
			// Without a best system, all traitor text is left out.
			if (agency.BestSystem != null)
			{
				int populationCountByAffinity = agency.BestSystem.GetPopulationCountByAffinity(groundBattle.AttackerEmpire.Faction.MajorPopulationAffinity.Affinity);
				int capturedTraitorsCount = Math.Min(traitorsCount, populationCountByAffinity);
				outcomeDescription = outcomeDescription + "\n" + Gui.Localize("%GroundBattleOutcomeCaptureTraitorsDescription", new object[]
				{
					traitorsCount,
					capturedTraitorsCount,
					agency.BestSystem.LocalizedName
				});
				int convertedTraitorsCount = traitorsCount - capturedTraitorsCount;
				if (convertedTraitorsCount > 0)
				{
					IHackingService service = Services.GetService<IHackingService>();
					Game.AssertNotNull(service);
					this.resourcesGainCache.Clear();
					// Resource gains for the leftover traitors are appended on the same line,
					// after a space.
					agency.FillResourcesGainFromPopulationLoss(convertedTraitorsCount, this.resourcesGainCache);
					if (this.resourcesGainCache.Count > 0)
					{
						StringBuilder resourcesGainBuilder = new StringBuilder();
						foreach (KeyValuePair<StaticString, float> resourceGain in this.resourcesGainCache)
						{
							// Each gain entry starts with a space. Unlike the loot amounts, these
							// are not highlighted.
							resourcesGainBuilder.AppendFormat(" {0}\u00A0{1}", Gui.FormatAmount(resourceGain.Value, true, Gui.Rounding.Floor, false, ((double)resourceGain.Value < 10.0) ? 1 : 0), Gui.GetSymbolString(resourceGain.Key, true, false));
						}
						outcomeDescription = outcomeDescription + " " + Gui.Localize("%GroundBattleOutcomeCaptureTraitorsResourcesGainDescription", new object[]
						{
							resourcesGainBuilder
						});
					}
				}
			}
		}
		// Base-class lines are appended in a fixed order: losses, ownership loss, temporary
		// effect, movement loss.
		string formattedLosses = this.GetFormattedLosses(groundBattle);
		if (!string.IsNullOrEmpty(formattedLosses))
		{
			outcomeDescription = outcomeDescription + "\n" + formattedLosses;
		}
		string formattedOwnershipLoss = this.GetFormattedOwnershipLoss(groundBattle);
		if (!string.IsNullOrEmpty(formattedOwnershipLoss))
		{
			outcomeDescription = outcomeDescription + "\n" + formattedOwnershipLoss;
		}
		string formattedTemporaryEffect = this.GetFormattedTemporaryEffect(groundBattle);
		if (!string.IsNullOrEmpty(formattedTemporaryEffect))
		{
			outcomeDescription = outcomeDescription + "\n" + formattedTemporaryEffect;
		}
		string formattedMovementLoss = this.GetFormattedMovementLoss(groundBattle);
		if (!string.IsNullOrEmpty(formattedMovementLoss))
		{
			outcomeDescription = outcomeDescription + "\n" + formattedMovementLoss;
		}
		float manpowerStock = groundBattle.DefenderColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
		float manpowerRecoveredAfterLoot = groundBattle.DefenderColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleManpowerRecoveredAfterLoot);
		float maximumManpower = groundBattle.DefenderColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower);
		// The check on maximum manpower prevents dividing by zero. For example, recovery 50
		// against a maximum of 200 gives a ratio of 0.25.
		if (manpowerRecoveredAfterLoot > 0f && manpowerRecoveredAfterLoot > manpowerStock && maximumManpower > 0f)
		{
			float manpowerRefillRatio = manpowerRecoveredAfterLoot / maximumManpower;
			outcomeDescription = outcomeDescription + "\n" + Gui.Localize("%GroundBattleOutcomeManpowerRefillDescription", new object[]
			{
				manpowerRefillRatio.ToString(0, true, false)
			});
		}
		return outcomeDescription;
	}

	/// <summary>
	/// Makes sure ResourceLootItems is never null once loaded.
	/// </summary>
	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.ResourceLootItems == null)
		{
			this.ResourceLootItems = new GroundBattleOutcomeLootDefinition.LootableResource[0];
		}
	}

	/// <summary>
	/// Evaluates every configured formula for this battle into the two output collections, after
	/// clearing them. A resource is evaluated only when the defender treasury reports a stock and
	/// net for it on the defender system. An exception in one formula is logged and skips only that
	/// item or the population loot.
	/// </summary>
	private void FillLoot(GroundBattle groundBattle, List<GroundBattleOutcomeLootDefinition.EvaluatedLootItem> loot, Dictionary<StaticString, int> populationsLoot)
	{
		loot.Clear();
		populationsLoot.Clear();
		DepartmentOfTheTreasury agency = groundBattle.DefenderEmpire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(agency);
		// PrerequisiteContext is static and shared. Registering variables, running the formulas
		// and the final Clear all happen inside this lock, so no other evaluation sees these
		// values.
		lock (GroundBattleOutcomeDefinition.PrerequisiteContext)
		{
			ColonizedStarSystem defenderColonizedStarSystem = groundBattle.DefenderColonizedStarSystem;
			// For an ExploitedStarSystem, PopulationCount is the mothership's population.
			// Otherwise it equals MovablePopulationCount, which is also registered separately.
			int populationCount = (defenderColonizedStarSystem is ExploitedStarSystem) ? ((ExploitedStarSystem)defenderColonizedStarSystem).Mothership.PopulationCount : defenderColonizedStarSystem.MovablePopulationCount;
			InterpreterContext interpreterContext = GroundBattleOutcomeDefinition.PrerequisiteContext.InterpreterContext;
			interpreterContext.Register("DefenderColonizedStarSystem", defenderColonizedStarSystem.SimulationObject);
			interpreterContext.Register("DestructibleImprovementsCount", defenderColonizedStarSystem.GetDestructibleImprovementsCount());
			interpreterContext.Register("PopulationCount", populationCount);
			interpreterContext.Register("MovablePopulationCount", defenderColonizedStarSystem.MovablePopulationCount);
			interpreterContext.Register("AttackerEmpire", groundBattle.AttackerEmpire.SimulationObject);
			interpreterContext.Register("DefenderEmpire", groundBattle.DefenderEmpire.SimulationObject);
			for (int i = 0; i < this.ResourceLootItems.Length; i++)
			{
				GroundBattleOutcomeLootDefinition.LootableResource lootableResource = this.ResourceLootItems[i];
				float resourceStock;
				float resourceNet;
				if (agency.TryGetResourceStockAndNet(defenderColonizedStarSystem, lootableResource.ResourceName, out resourceStock, out resourceNet))
				{
					// Stock and net are registered again for each resource, so a formula always
					// sees the values for its own resource.
					interpreterContext.Register("DefenderResourceStock", resourceStock);
					interpreterContext.Register("DefenderResourceNet", resourceNet);
					try
					{
						float lootAmount = (float)Interpreter.Execute(lootableResource.FormulaTokens, interpreterContext);
						Game.Assert(lootAmount >= 0f, "{0} is trying to give {1} to {2}.", new object[]
						{
							this.Name,
							lootableResource.ResourceName,
							defenderColonizedStarSystem.Empire
						});
						if (lootableResource.StealFromOtherEmpire)
						{
							Game.Assert(lootAmount <= resourceStock, "{0} is trying to steal more {1} than what {2} owns.", new object[]
							{
								this.Name,
								lootableResource.ResourceName,
								defenderColonizedStarSystem.Empire
							});
						}
						// Zero and near-zero amounts are dropped, so they never reach the cache,
						// the treasury or the description.
						if (lootAmount > float.Epsilon)
						{
							loot.Add(new GroundBattleOutcomeLootDefinition.EvaluatedLootItem(lootableResource.ResourceName, lootAmount, lootableResource.StealFromOtherEmpire));
						}
					}
					catch (Exception e)
					{
						Game.LogException(e);
					}
				}
			}
			if (this.PopulationLootItem != null)
			{
				try
				{
					// The formula result is rounded to the nearest whole number of population
					// units.
					int populationLeftToLoot = Mathf.RoundToInt((float)Interpreter.Execute(this.PopulationLootItem.FormulaTokens, interpreterContext));
					Game.Assert(populationLeftToLoot >= 0, "{0} is trying to take negative populations from {1}.", new object[]
					{
						this.Name,
						defenderColonizedStarSystem
					});
					Game.Assert(populationLeftToLoot <= defenderColonizedStarSystem.MovablePopulationCount, "{0} is trying to take too many populations from {1}.", new object[]
					{
						this.Name,
						defenderColonizedStarSystem
					});
					List<Population> lootedPopulations = new List<Population>();
					// Loot is taken greedily. Each pass picks a population not yet looted and
					// takes as much of it as is still needed. Asking for 5 against counts 3 then 4
					// takes 3, then 2. The loop stops early when no population with a positive
					// count remains, so fewer units than asked may be looted.
					while (populationLeftToLoot > 0)
					{
						Population populationWithLowestScoreOrHighestCount = DepartmentOfTheInterior.GetPopulationWithLowestScoreOrHighestCount<Population>(defenderColonizedStarSystem, lootedPopulations);
						if (populationWithLowestScoreOrHighestCount == null || populationWithLowestScoreOrHighestCount.Count <= 0)
						{
							break;
						}
						int lootedPopulationCount = Math.Min(populationLeftToLoot, populationWithLowestScoreOrHighestCount.Count);
						populationsLoot[populationWithLowestScoreOrHighestCount.Affinity] = lootedPopulationCount;
						populationLeftToLoot -= lootedPopulationCount;
						lootedPopulations.Add(populationWithLowestScoreOrHighestCount);
					}
				}
				catch (Exception e2)
				{
					Game.LogException(e2);
				}
			}
			// Clearing the context keeps these registrations from leaking into the next evaluation
			// that uses it.
			GroundBattleOutcomeDefinition.PrerequisiteContext.InterpreterContext.Clear();
		}
	}

	/// <summary>
	/// One evaluated resource amount, carrying its steal flag forward from the LootableResource it
	/// came from.
	/// </summary>
	public struct EvaluatedLootItem
	{
		public EvaluatedLootItem(StaticString resourceName, float amount, bool stealFromOtherEmpire)
		{
			this.ResourceName = resourceName;
			this.Amount = amount;
			this.StealFromOtherEmpire = stealFromOtherEmpire;
		}

		public StaticString ResourceName;

		public float Amount;

		public bool StealFromOtherEmpire;
	}

	/// <summary>
	/// One ResourceLoot XML element. Its Name attribute names the resource and its text holds the
	/// amount formula.
	/// </summary>
	public class LootableResource
	{
		private string formula;

		/// <summary>
		/// The constructor sets StealFromOtherEmpire to true, because DefaultValue only affects XML
		/// output and does not assign a value when the attribute is absent on load.
		/// </summary>
		public LootableResource()
		{
			this.StealFromOtherEmpire = true;
		}

		/// <summary>
		/// Bridges the string XML attribute to the StaticString ResourceName.
		/// </summary>
		[XmlAttribute("Name")]
		public string XmlSerializableResourceName
		{
			get
			{
				return this.ResourceName;
			}
			private set
			{
				this.ResourceName = value;
			}
		}

		[XmlIgnore]
		public StaticString ResourceName { get; private set; }

		[XmlText]
		public string Formula
		{
			get
			{
				return this.formula;
			}
			// Setting the text also converts it to reverse Polish tokens, which FillLoot runs
			// directly.
			private set
			{
				this.formula = value;
				this.FormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
			}
		}

		[XmlAttribute]
		[DefaultValue(true)]
		public bool StealFromOtherEmpire { get; private set; }

		public object[] FormulaTokens { get; private set; }
	}

	/// <summary>
	/// One PopulationLoot XML element. FillLoot reads only its formula, whose result is the number
	/// of population units to take.
	/// </summary>
	public class LootablePopulation
	{
		private string formula;

		public LootablePopulation()
		{
		}

		[XmlIgnore]
		public StaticString ResourceName { get; private set; }

		[XmlText]
		public string Formula
		{
			get
			{
				return this.formula;
			}
			// Tokenizes the formula as soon as the XML text is assigned, just like
			// LootableResource.
			private set
			{
				this.formula = value;
				this.FormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
			}
		}

		public object[] FormulaTokens { get; private set; }
	}
}
