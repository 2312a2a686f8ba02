/*
 * Wraps a faction trait for display, choosing its tooltip class, category and title, formatting
 * its level and cost, and linking it to the technology unlocks or starting population definition
 * it names. The constructor scans the trait database once to find the highest level among related
 * traits. The starting population definition is looked up lazily and cached.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiFactionTrait : GuiWrapper, IDescriptorEffectProvider, ITechnologyUnlocksProvider, IPopulationDefinitionProvider
{
	public static readonly string FactionTraitSubCategoryPrefix = "FactionTrait";

	public static readonly StaticString TraitCategoryStartingTechnology = (StaticString)"TraitCategoryStartingTechnology";

	public static readonly StaticString TraitCategoryPopulation = (StaticString)"TraitCategoryPopulation";

	/// <summary>
	/// Color codes that FormatCost wraps around cost text: negative for costs at or below zero,
	/// positive otherwise.
	/// </summary>
	public static readonly string NegativeCostColor = "#E06236#";

	public static readonly string PositiveCostColor = "#86D379#";

	private float maxFamilyLevel;

	private GuiPopulationDefinition startingMinor;

	public GuiFactionTrait(FactionTrait trait) : base((string)trait.Name)
	{
		this.FactionTrait = trait;
		this.FindHighestLevel();
	}

	public FactionTrait FactionTrait { get; private set; }

	public override string TooltipClass
	{
		get
		{
			// Starting technology and population categories get their own tooltip classes; a null
			// category or any other category uses the default.
			if (this.FactionTrait.TraitCategory != null)
			{
				if (this.FactionTrait.TraitCategory.Name == GuiFactionTrait.TraitCategoryStartingTechnology)
				{
					return "FactionTraitStartingTechnology";
				}
				if (this.FactionTrait.TraitCategory.Name == GuiFactionTrait.TraitCategoryPopulation)
				{
					return "FactionTraitPopulation";
				}
			}
			return "FactionTrait";
		}
	}

	public override string Title
	{
		get
		{
			if (this.guiElement == null)
			{
				// A missing element is shown as the trait name with a colored suffix rather than
				// failing.
				return Gui.ColorizeText(this.Name + " (missing GuiElement)", Gui.ColorFrom255Based(byte.MaxValue, 160, byte.MaxValue, byte.MaxValue));
			}
			return base.Title;
		}
	}

	public override string Category
	{
		get
		{
			if (this.FactionTrait is FactionAffinity)
			{
				return "CategoryFactionAffinity";
			}
			return "CategoryFactionTrait";
		}
	}

	public bool ShowInCustom
	{
		get
		{
			return !this.FactionTrait.IsHidden && this.FactionTrait.IsCustom;
		}
	}

	public string FormattedLevel
	{
		get
		{
			// Leveled traits show level over family maximum, so level 2 in a family whose highest
			// is 3 reads 2/3; an unleveled trait shows a dash.
			if (this.FactionTrait.Level > 0f)
			{
				return string.Format("{0}/{1}", this.FactionTrait.Level.ToString(0, false, false), this.maxFamilyLevel.ToString(0, false, false));
			}
			return "-";
		}
	}

	public float Cost
	{
		get
		{
			return this.FactionTrait.Cost;
		}
	}

	public StaticString DefaultClass
	{
		get
		{
			return (StaticString)"ClassTrait";
		}
	}

	public List<GuiUnlock> TechnologyUnlocks
	{
		get
		{
			// The technology name is the trait's subcategory with the FactionTrait prefix removed;
			// null when no technology matches.
			GuiTechnology2 guiTechnology = Gui.GuiWrapperProviderService.GetGuiTechnology2((StaticString)this.FactionTrait.SubCategory.ConvertToString().Replace(GuiFactionTrait.FactionTraitSubCategoryPrefix, string.Empty), false);
			if (guiTechnology != null)
			{
				return guiTechnology.TechnologyUnlocks;
			}
			return null;
		}
	}

	GuiPopulationDefinition IPopulationDefinitionProvider.GuiPopulationDefinition
	{
		get
		{
			// Only population category traits derive a definition, by replacing FactionTraitMinor
			// with Affinity in the trait name; other traits return null.
			if (this.FactionTrait.TraitCategory.Name == GuiFactionTrait.TraitCategoryPopulation && this.startingMinor == null)
			{
				StaticString affinityMapping = (StaticString)this.FactionTrait.Name.ToString().Replace("FactionTraitMinor", "Affinity");
				this.startingMinor = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(affinityMapping);
			}
			return this.startingMinor;
		}
	}

	public static string FormatCost(float cost)
	{
		// Values within float epsilon of zero are printed uncolored; for example -2 gets the
		// negative color and 3 the positive one.
		if (Math.Abs(cost) < float.Epsilon)
		{
			return cost.ToString(0, false, false);
		}
		return Gui.ColorizeText(cost.ToString(0, false, false), (cost <= 0f) ? GuiFactionTrait.NegativeCostColor : GuiFactionTrait.PositiveCostColor);
	}

	public virtual IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.FactionTrait.Descriptors;
	}

	public string GetFullTitle(bool withCost = false, bool coloredCost = false)
	{
		string text = Gui.Localize(this.Title);
		if (withCost)
		{
			// Appends the cost in brackets, colored through FormatCost only when asked.
			text += string.Format(" [{0}]", (!coloredCost) ? this.Cost.ToString() : GuiFactionTrait.FormatCost(this.Cost));
		}
		return text;
	}

	public override string ToString()
	{
		return "GuiFactionTrait  - " + this.Name;
	}

	private void FindHighestLevel()
	{
		// maxFamilyLevel starts at zero and is raised only for leveled traits, taking the highest
		// level among level-related database entries.
		if (this.FactionTrait.Level > 0f)
		{
			IDatabase<FactionTrait> database = Databases.GetDatabase<FactionTrait>(false);
			foreach (FactionTrait factionTrait in database)
			{
				if (FactionTrait.AreLevelRelated(this.FactionTrait, factionTrait))
				{
					this.maxFamilyLevel = Mathf.Max(this.maxFamilyLevel, factionTrait.Level);
				}
			}
		}
	}
}
