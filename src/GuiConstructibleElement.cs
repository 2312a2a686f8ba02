/*
 * Adapts a constructible for build menus, tooltips and cost displays. Members for costs, stocks,
 * cost reductions and buyout modifier read from Construction when one is set and otherwise from
 * the constructible's definition. Upkeep figures come only from descriptors of type
 * StarSystemImprovementUpkeep and are rebuilt on each access. Empire-point gain passes each cost
 * through the treasury's production-cost and conversion helpers. FailureInfos starts as an empty
 * list.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiConstructibleElement : GuiUnlock, IGuiConstructible, IPoliticalImpactProvider, IEmpirePointGainProvider, IResourceSurplusConsumer, IFailureInfosProvider, IGuiCategoryProvider, IDescriptorEffectProviderExtended, ICostProvider, IFinalCostsProvider, IPrerequisiteProvider, IMetaPrerequisiteProvider, IDescriptorEffectInQueueProvider, IUpkeepProvider, IDescriptorEffectProvider
{
	/// <summary>
	/// Descriptor type whose SystemMoneyUpkeep property supplies the upkeep values.
	/// </summary>
	public static readonly StaticString ReadOnlyUpkeepDescriptorType = new StaticString("StarSystemImprovementUpkeep");

	public Cyrotor.StaticString DefaultClass
	{
		get
		{
			return this.Constructible.DefaultClass;
		}
	}

	public Cyrotor.StaticString DefaultClassInQueue
	{
		get
		{
			return this.Constructible.DefaultClassInQueue;
		}
	}

	public Tags IgnoreContextTags
	{
		get
		{
			return this.Constructible.IgnoreContextTags;
		}
	}

	public IConstructible Constructible
	{
		get;
		private set;
	}

	public ConstructibleElement ConstructibleElement
	{
		get
		{
			return this.Constructible as ConstructibleElement;
		}
	}

	public Construction Construction
	{
		get;
		set;
	}

	public bool ConsumeResourceSurplus
	{
		get
		{
			return this.ConstructibleElement != null && this.ConstructibleElement.ConsumeResourceSurplus;
		}
	}

	public override string Category
	{
		get
		{
			return this.Constructible.Category;
		}
	}

	/// <summary>
	/// The approval subcategory is reported as honor when an inspected property filter provider
	/// exists and allows honor. Every other subcategory passes through unchanged.
	/// </summary>
	public override string SubCategory
	{
		get
		{
			if (this.Constructible.SubCategory == GuiUnlock.SubCategoryApproval && Gui.InspectedPropertyFilterProvider != null && Gui.InspectedPropertyFilterProvider.CanUseHonor)
			{
				return GuiUnlock.SubCategoryHonor;
			}
			return this.Constructible.SubCategory;
		}
	}

	/// <summary>
	/// The PlanetColonization subcategory never shows its string, whatever the base class would
	/// return.
	/// </summary>
	public override bool DisplaySubCategoryString
	{
		get
		{
			return !(this.Constructible.SubCategory == new StaticString("PlanetColonization")) && base.DisplaySubCategoryString;
		}
	}

	public override string Title
	{
		get
		{
			return Gui.GetLocalizedTitle(this.Name, false);
		}
	}

	public override string Description
	{
		get
		{
			return Gui.GetDescription(this.Name);
		}
	}

	/// <summary>
	/// The type checks run in order and the first match wins. Example: a HullDefinition gets
	/// GuiHull.TooltipClassName, and anything unmatched gets "Constructible".
	/// </summary>
	public override string TooltipClass
	{
		get
		{
			if (this.Constructible is PlanetTerraformationDefinition)
			{
				return "TerraformationConstructible";
			}
			if (this.Constructible is StarSystemResourceImprovementDefinition)
			{
				return "StarSystemResourceConstructible";
			}
			if (this.Constructible is HullDefinition)
			{
				return GuiHull.TooltipClassName;
			}
			return "Constructible";
		}
	}

	/// <summary>
	/// Shows "-" when there are no upkeep entries. Otherwise it shows only the money upkeep, which
	/// stays 0 when that key is absent, followed by the upkeep tag.
	/// </summary>
	public string Upkeep
	{
		get
		{
			Dictionary<StaticString, float> upkeepValues = this.UpkeepValues;
			if (upkeepValues == null || upkeepValues.Count == 0)
			{
				return "-";
			}
			float moneyUpkeep = 0f;
			upkeepValues.TryGetValue(SimulationProperties.StarSystem.SystemMoneyUpkeep, out moneyUpkeep);
			return FloatExtensions.ToString(moneyUpkeep, 0, false, false) + " [upkeepColored]";
		}
	}

	/// <summary>
	/// Sums every entry. UpkeepValues builds a new dictionary on each access.
	/// </summary>
	public float UpkeepTotalValue
	{
		get
		{
			float totalUpkeep = 0f;
			foreach (KeyValuePair<StaticString, float> upkeepEntry in this.UpkeepValues)
			{
				totalUpkeep += upkeepEntry.Value;
			}
			return totalUpkeep;
		}
	}

	/// <summary>
	/// For each upkeep descriptor, takes the base value of the first SystemMoneyUpkeep property
	/// found and stops scanning that descriptor. At most one upkeep descriptor may carry that
	/// property, because Dictionary.Add throws on a repeated key.
	/// </summary>
	public virtual Dictionary<StaticString, float> UpkeepValues
	{
		get
		{
			Dictionary<StaticString, float> dictionary = new Dictionary<StaticString, float>();
			StaticString systemMoneyUpkeep = SimulationProperties.StarSystem.SystemMoneyUpkeep;
			foreach (SimulationDescriptor constructibleDescriptor in this.Constructible.GetDescriptors())
			{
				if (constructibleDescriptor.Type == GuiConstructibleElement.ReadOnlyUpkeepDescriptorType)
				{
					for (int i = 0; i < constructibleDescriptor.SimulationPropertyDescriptors.Length; i++)
					{
						if (systemMoneyUpkeep.CompareHandleTo(constructibleDescriptor.SimulationPropertyDescriptors[i].NameHandle) == 0)
						{
							dictionary.Add(systemMoneyUpkeep, constructibleDescriptor.SimulationPropertyDescriptors[i].BaseValue);
							break;
						}
					}
				}
			}
			return dictionary;
		}
	}

	/// <summary>
	/// Picks the political event with the strictly highest power, so on ties the earlier event is
	/// kept. Powers of zero or below are never chosen, which leaves the result empty. Example:
	/// powers 2, 5 and 5 select the first 5.
	/// </summary>
	public StaticString ImpactedPoliticsName
	{
		get
		{
			StaticString strongestPoliticsName = StaticString.Empty;
			IEnumerable<PopulationEventDefinition> populationEventDefinitions = this.Constructible.PopulationEventDefinitions;
			if (populationEventDefinitions != null)
			{
				float highestPower = 0f;
				foreach (PopulationEventDefinition populationEventDefinition in populationEventDefinitions)
				{
					PopulationPoliticalEventDefinition populationPoliticalEventDefinition = populationEventDefinition as PopulationPoliticalEventDefinition;
					if (populationPoliticalEventDefinition != null)
					{
						if (populationPoliticalEventDefinition.Power > highestPower)
						{
							highestPower = populationPoliticalEventDefinition.Power;
							strongestPoliticsName = populationPoliticalEventDefinition.PoliticsDefinition.Name;
						}
					}
				}
			}
			return strongestPoliticsName;
		}
	}

	/// <summary>
	/// A set Construction means the item is queued, and its costs take precedence over the
	/// definition's. The three members below follow the same rule.
	/// </summary>
	public ICost[] Costs
	{
		get
		{
			if (this.Construction != null)
			{
				return this.Construction.Costs;
			}
			return this.Constructible.Costs;
		}
	}

	public IStock[] CurrentStocks
	{
		get
		{
			if (this.Construction != null)
			{
				return this.Construction.CurrentStocks;
			}
			return this.Constructible.CurrentStocks;
		}
	}

	public CostReduction[] CostReductions
	{
		get
		{
			if (this.Construction != null)
			{
				return this.Construction.CostReductions;
			}
			return this.Constructible.CostReductions;
		}
	}

	public float BuyoutCostModifier
	{
		get
		{
			if (this.Construction != null)
			{
				return this.Construction.BuyoutCostModifier;
			}
			return this.Constructible.BuyoutCostModifier;
		}
	}

	public Prerequisite[] Prerequisites
	{
		get
		{
			return this.Constructible.Prerequisites;
		}
	}

	public MetaPrerequisite[] MetaPrerequisites
	{
		get
		{
			return this.Constructible.MetaPrerequisites;
		}
	}

	public List<FailureInfo> FailureInfos
	{
		get;
		private set;
	}

	public GuiConstructibleElement(ConstructibleElement constructible) : base(constructible)
	{
		this.Constructible = constructible;
		this.FailureInfos = new List<FailureInfo>();
	}

	public override Texture2D GetImage(StaticString size)
	{
		return Gui.GetTexture(this.Name, size, null);
	}

	public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.Constructible.GetDescriptors();
	}

	/// <summary>
	/// For each cost, computes the production cost with bonus and converts it through the
	/// empire-point converter, adding it only when the conversion succeeds. Costs that cannot be
	/// converted add nothing, and no costs gives 0.
	/// </summary>
	public float GetEmpirePointGain(ICostResolutionContext costResolutionContext)
	{
		float empirePointGain = 0f;
		if (this.Constructible.Costs != null)
		{
			for (int i = 0; i < this.Constructible.Costs.Length; i++)
			{
				float systemProduction = DepartmentOfTheTreasury.GetProductionCostWithBonus(costResolutionContext, this.Constructible, this.Constructible.Costs[i], null);
				float convertedGain;
				if (DepartmentOfTheTreasury.TryConvertCostTo(DepartmentOfTheTreasury.EmpirePointGainOnConstructionConverterName, this.Constructible.Costs[i].ResourceName, systemProduction, costResolutionContext, out convertedGain))
				{
					empirePointGain += convertedGain;
				}
			}
		}
		return empirePointGain;
	}

	/// <summary>
	/// Rounds to the nearest integer and always adds a "+" sign, so a zero gain shows as "+0".
	/// </summary>
	public string GetEmpirePointGainString(ICostResolutionContext costResolutionContext)
	{
		float empirePointGain = this.GetEmpirePointGain(costResolutionContext);
		return "+" + Mathf.RoundToInt(empirePointGain) + " [prestigeColored]";
	}

	/// <summary>
	/// Colonization items show no cost for empires that have motherships.
	/// </summary>
	public virtual string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		if (costResolutionContext.Empire.HasMotherships && this.Category == PlanetColonizationConstructibleElement.ReadOnlyCategory)
		{
			return string.Empty;
		}
		return Gui.FormatCosts(this.Constructible, costResolutionContext, null, null, 1f, null, Gui.Rounding.None);
	}

	/// <summary>
	/// Sums only SystemProduction costs, and uses GetProductionCost without the bonus that
	/// GetEmpirePointGain applies.
	/// </summary>
	public float GetIndustryCost(ICostResolutionContext context)
	{
		float industryCost = 0f;
		if (this.Constructible.Costs != null)
		{
			for (int i = 0; i < this.Constructible.Costs.Length; i++)
			{
				if (this.Constructible.Costs[i].ResourceName == DepartmentOfTheTreasury.Resources.SystemProduction)
				{
					industryCost += DepartmentOfTheTreasury.GetProductionCost(context, this.Constructible.Costs[i], null);
				}
			}
		}
		return industryCost;
	}

	public IEnumerable<SimulationDescriptor> GetDescriptorsInQueue()
	{
		return this.Constructible.GetDescriptorsInQueue();
	}
}
