/*
 * Wraps a technology definition for the technology tree GUI, exposing its position, costs,
 * construction progress, political impact, unlocks, failure reasons and affinity names. The
 * constructor sets TechnologyDefinition before building the sorted unlock list, which reads it,
 * and then takes the tree position from the technology GUI element. Cost and stock figures come
 * from a Construction assigned from outside. Status and failure details query the player empire's
 * DepartmentOfScience each time they are read.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuiTechnology2 : GuiWrapper, IFinalCostsProvider, IDescriptorEffectProviderExtended, IStatusProvider, IPoliticalImpactProvider, ITechnologyUnlocksProvider, IFailureInfosProvider, IDescriptorEffectProvider
{
	public GuiTechnology2(TechnologyDefinition technologyDefinition) : base(technologyDefinition.Name)
	{
		this.TechnologyDefinition = technologyDefinition;
		this.BuildListOfUnlockedGuiUnlocks();
		TechnologyGuiElement = guiElement as TechnologyGuiElement2;
		if (TechnologyGuiElement != null)
		{
			PositionX = TechnologyGuiElement.X;
			PositionY = TechnologyGuiElement.Y;
		}
		else
		{
			// A technology without a TechnologyGuiElement2 is placed at the origin. A warning is
			// logged only for a technology whose visibility is not Hidden.
			if (technologyDefinition.Visibility != ScienceConstructibleElement.DisplayedVisibility.Hidden)
			{
				Gui.LogWarning("Missing TechnologyGuiElement for non-hidden technology '{0}'", new object[]
				{
					Name
				});
			}
			PositionX = 0f;
			PositionY = 0f;
		}
	}

	public GuiTechnologyStage GuiTechnologyStage { get; set; }

	public TechnologyGuiElement2 TechnologyGuiElement { get; private set; }

	public override string TooltipClass
	{
		get
		{
			return "Technology";
		}
	}

	public override string Title
	{
		get
		{
			// The localized title is cached on first read. An empty result is not cached, so
			// localization is tried again on the next read.
			if (string.IsNullOrEmpty(this.title))
			{
				this.title = Gui.Localize(this.guiElement.Title);
			}
			return this.title;
		}
	}

	public override string Category
	{
		get
		{
			return TechnologyDefinition.ReadOnlyCategory;
		}
	}

	public override string SubCategory
	{
		get
		{
			return this.TechnologyDefinition.Category;
		}
	}

	public override Color Color
	{
		get
		{
			return Gui.GetColor(this.TechnologyDefinition.TechnologyStage.TechnologyQuadrant.Name, false);
		}
	}

	public TechnologyDefinition TechnologyDefinition { get; private set; }

	public Construction Construction { get; set; }

	public List<GuiUnlock> TechnologyUnlocks { get; private set; }
	
	public int NumberOfEmpiresHavingUnlockedIt 
	{get
		{
		// Queries DepartmentOfScience statically on every read, keyed by the technology name.
		return DepartmentOfScience.GetEmpiresTechnologyUnlocks(this.TechnologyDefinition.Name);
		}
	}
	
	
	public float PositionX { get; set; }

	public float PositionY { get; set; }

	public ICost[] Costs
	{
		get
		{
			return this.TechnologyDefinition.Costs;
		}
	}

	public IStock[] CurrentStocks
	{
		get
		{
			// With no construction, or when its element has no costs, an empty array is returned
			// rather than null.
			if (this.Construction == null || this.Construction.ConstructibleElement.Costs == null)
			{
				return new IStock[0];
			}
			return this.Construction.CurrentStocks;
		}
	}

	public CostReduction[] CostReductions
	{
		get 
		{
			return this.TechnologyDefinition.CostReductions;
		}
	}

	public float BuyoutCostModifier
	{
		get
		{
			return this.TechnologyDefinition.BuyoutCostModifier;
		}
	}

	public string Status
	{
		get
		{
			DepartmentOfScience agency = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
			if (agency != null)
			{
				return agency.GetTechnologyState(this.TechnologyDefinition).ToString();
			}
			return string.Empty;
		}
	}

	public StaticString ImpactedPoliticsName
	{
		get
		{
			StaticString result = StaticString.Empty;
			float highestPower = 0f;
			// Picks the political event with the highest power. The comparison is strict, so ties
			// keep the earlier event, and powers of zero or less leave the result empty. For
			// example, powers 2, 5 and 5 select the first 5.
			foreach (PopulationEventDefinition populationEventDefinition in this.TechnologyDefinition.PopulationEventDefinitions)
			{
				PopulationPoliticalEventDefinition populationPoliticalEventDefinition = populationEventDefinition as PopulationPoliticalEventDefinition;
				if (populationPoliticalEventDefinition == null)
				{
					continue;
				}
				if (populationPoliticalEventDefinition.Power > highestPower)
				{
					highestPower = populationPoliticalEventDefinition.Power;
					result = populationPoliticalEventDefinition.PoliticsDefinition.Name;
				}
			}
			return result;
		}
	}

	public Tags IgnoreContextTags
	{
		get
		{
			return this.TechnologyDefinition.IgnoreContextTags;
		}
	}

	public StaticString DefaultClass
	{
		get
		{
			return this.TechnologyDefinition.DefaultClass;
		}
	}

	public List<FailureInfo> FailureInfos
	{
		get
		{
			// Both caches are reused and cleared on every read, so the same list instance is
			// returned each time. A reference kept across reads shows the contents of the latest
			// read.
			this.failureInfosCache.Clear();
			this.failureFlagsCache.Clear();
			if (Gui.PlayerEmpire != null)
			{
				DepartmentOfScience agency = Gui.PlayerEmpire.GetAgency<DepartmentOfScience>();
				if (agency != null)
				{
					ScienceConstructibleElement.State technologyState = agency.GetTechnologyState(this.TechnologyDefinition);
					// Failure reasons are gathered only when the player's technology state is
					// Disabled; every other state gives an empty list.
					if (technologyState == ScienceConstructibleElement.State.Disabled)
					{
						PrerequisiteHelper.CheckPrerequisites(Gui.PlayerEmpire, this.TechnologyDefinition, ref this.failureFlagsCache, ConstructionFlags.Disable);
						for (int i = 0; i < this.failureFlagsCache.Count; i++)
						{
							this.failureInfosCache.Add(new FailureInfo(this.failureFlagsCache[i]));
						}
					}
				}
			}
			return this.failureInfosCache;
		}
	}

	public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		return Gui.FormatCosts(this.TechnologyDefinition, costResolutionContext, null, null, 1f, null, Gui.Rounding.None);
	}

	public void GetCostAndStock(out float cost, out float stock)
	{
		cost = 0f;
		stock = 0f;
		// Sums only the costs that are neither instant nor instant on completion, pairing each
		// cost with the current stock at the same index. For example, a non-instant cost of 100
		// with a stock of 30, plus an instant cost of 20 with a stock of 20, gives the
		// bonus-adjusted 100 and a stock of 30.
		if (this.Construction == null || this.Construction.ConstructibleElement.Costs == null)
		{
			return;
		}
		for (int i = 0; i < this.Construction.ConstructibleElement.Costs.Length; i++)
		{
			ICost elementCost = this.Construction.ConstructibleElement.Costs[i];
			IStock constructionStock = this.Construction.CurrentStocks[i];
			if (!elementCost.Instant && !elementCost.InstantOnCompletion)
			{
				cost += DepartmentOfTheTreasury.GetProductionCostWithBonus(this.Construction.ConstructionContext, this.Construction.ConstructibleElement, elementCost);
				stock += constructionStock.Stock;
			}
		}
	}

	public override Texture2D GetImage(StaticString size)
	{
		// For small images, the common default small technology texture is looked up through
		// AgeManager and passed to Gui.GetTexture. Other sizes, or a missing element, use the base
		// lookup.
		if (this.guiElement != null && size == Gui.ImageSize.Small)
		{
			return Gui.GetTexture(this.guiElement, size, AgeManager.Instance.FindDynamicTexture(GuiTechnology2.TechnologyDefaultSmall, false, false));
		}
		return base.GetImage(size);
	}

	public override string ToString()
	{
		return string.Format("GuiTechnology - {0}", this.Name);
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		foreach (SimulationDescriptor descriptor in this.TechnologyDefinition.GetDescriptors())
		{
			yield return descriptor;
		}
		yield break;
	}

	/// <summary>
	/// Appends affinity flags to the list without clearing it or removing duplicates. It takes them
	/// first from the technology's own prerequisites and then from those of each available unlock
	/// that provides prerequisites.
	/// </summary>
	public void FillAffinityNames(List<GuiUnlock> availableUnlocks, List<string> affinityNames)
	{
		if (this.TechnologyDefinition.Prerequisites != null)
		{
			for (int i = 0; i < this.TechnologyDefinition.Prerequisites.Length; i++)
			{
				string prerequisiteAffinityFlag;
				if (this.TryGetAffinityFlagFromPrerequisite(this.TechnologyDefinition.Prerequisites[i], out prerequisiteAffinityFlag))
				{
					affinityNames.Add(prerequisiteAffinityFlag);
				}
			}
		}
		if (availableUnlocks != null && availableUnlocks.Count > 0)
		{
			for (int j = 0; j < availableUnlocks.Count; j++)
			{
				GuiUnlock guiUnlock = availableUnlocks[j];
				if (guiUnlock != null && guiUnlock.Unlock != null && guiUnlock.Unlock is IPrerequisiteProvider)
				{
					IPrerequisiteProvider prerequisiteProvider = (IPrerequisiteProvider)guiUnlock.Unlock;
					if (prerequisiteProvider.Prerequisites != null)
					{
						for (int k = 0; k < prerequisiteProvider.Prerequisites.Length; k++)
						{
							string prerequisiteAffinityFlag;
							if (this.TryGetAffinityFlagFromPrerequisite(prerequisiteProvider.Prerequisites[k], out prerequisiteAffinityFlag))
							{
								affinityNames.Add(prerequisiteAffinityFlag);
							}
						}
					}
				}
			}
		}
	}

	private bool TryGetAffinityFlagFromPrerequisite(Prerequisite prerequisite, out string affinityFlag)
	{
		affinityFlag = string.Empty;
		// Inverted prerequisites are ignored. A prerequisite must carry a Faction flag, and the
		// first of its flags that contains the Affinity prefix anywhere in its text is returned
		// whole.
		if (!prerequisite.Inverted && prerequisite.HasFlag("Faction"))
		{
			for (int i = 0; i < prerequisite.Flags.Length; i++)
			{
				string prerequisiteFlag = (string)prerequisite.Flags[i];
				if (prerequisiteFlag.Contains(GuiTechnology2.affinityPrerequisitePrefix))
				{
					affinityFlag = prerequisiteFlag;
					return true;
				}
			}
		}
		return false;
	}

	private void BuildListOfUnlockedGuiUnlocks()
	{
		this.TechnologyUnlocks = new List<GuiUnlock>();
		List<ScienceConstructibleElement.Unlockable> unlocksByTechnology = this.TechnologyDefinition.GetUnlocksByTechnology();
		if (unlocksByTechnology == null)
		{
			return;
		}
		for (int i = 0; i < unlocksByTechnology.Count; i++)
		{
			// Hidden unlocks are left out, as are unlocks for which the provider service returns
			// no GUI wrapper.
			if (!unlocksByTechnology[i].Hidden)
			{
				GuiUnlock guiUnlock = Gui.GuiWrapperProviderService.GetGuiUnlock(unlocksByTechnology[i].Element);
				if (guiUnlock != null)
				{
					this.TechnologyUnlocks.Add(guiUnlock);
				}
			}
		}
		// The comparer is created once and shared by every instance through the static field, so
		// its sorter is looked up in the database only on first use.
		if (GuiTechnology2.technologyUnlockComparer == null)
		{
			GuiTechnology2.technologyUnlockComparer = new GuiTechnology2.TechnologyUnlockComparer();
		}
		this.TechnologyUnlocks.Sort(GuiTechnology2.technologyUnlockComparer);
	}

	private static readonly string TechnologyDefaultSmall = "Bitmaps/Dynamic/Technology/Common/TechnologyDefaultSmall";
	private static GuiTechnology2.TechnologyUnlockComparer technologyUnlockComparer;
	private string title;
	private List<StaticString> failureFlagsCache = new List<StaticString>();
	private List<FailureInfo> failureInfosCache = new List<FailureInfo>();
	private static string affinityPrerequisitePrefix = "Affinity";

	public class TechnologyUnlockComparer : IComparer<GuiUnlock>
	{
		public TechnologyUnlockComparer()
		{
			IDatabase<GuiSorter> database = Databases.GetDatabase<GuiSorter>(true);
			this.categoryGuiSortingElement = database.GetValue("Constructible_Category", null);
		}

		public int Compare(GuiUnlock x, GuiUnlock y)
		{
			// Unlocks are ordered by the category sorter when one was found, with the name
			// breaking ties. Without a sorter, only the names decide.
			if (this.categoryGuiSortingElement != null)
			{
				int categoryComparison = this.categoryGuiSortingElement.Compare(x.Category, y.Category);
				if (categoryComparison != 0)
				{
					return categoryComparison;
				}
			}
			return x.Name.CompareTo(y.Name);
		}

		private GuiSorter categoryGuiSortingElement;
	}
}
