/*
 * Presents a faction to the interface, supplying its title, description, symbol, image, model,
 * movie, trait list, preview hulls and property filters, with fallbacks when display elements are
 * missing. Visual, population and trait elements are looked up lazily and cached in private
 * fields. GetPropertyFiltersFromAffinity clears and refills a single static prerequisite context.
 * FindDisplayedHull checks downloadable content prerequisites against whatever that context then
 * holds. Trait rows are filled through a callback that reads tooltip fields EnumerateTraits sets
 * only while its refresh runs, and the nested comparer orders factions for listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiFaction : GuiWrapper, IPropertyFilterProvider
{
	public GuiFaction(Faction faction) : base((string)faction.Name)
	{
		this.Faction = faction;
		// Null when the faction's element is missing or is not an extended element; SymbolString
		// and GetKnownImage then fall back to other sources.
		this.extGuiElement = (this.guiElement as ExtendedGuiElement);
		// Fetched up front so random factions can show generic art outside a game.
		this.randomFactionGuiElement = Gui.GetExtendedGuiElement(Faction.RandomFaction);
		// Random is tested before custom, so a faction that is both sorts as Random.
		if (faction.IsRandom)
		{
			this.SortOrder = GuiFaction.SortOrderEnum.Random;
		}
		else if (faction.IsCustom)
		{
			this.SortOrder = GuiFaction.SortOrderEnum.Custom;
		}
		else
		{
			this.SortOrder = GuiFaction.SortOrderEnum.Standard;
		}
	}

	public override string Title
	{
		get
		{
			// Without a display element the faction's own localized text is used; Description
			// follows the same rule.
			if (this.guiElement != null)
			{
				return base.Title;
			}
			return this.Faction.LocalizedName;
		}
	}

	public override string Description
	{
		get
		{
			if (this.guiElement != null)
			{
				return base.Description;
			}
			return this.Faction.LocalizedDescription;
		}
	}

	public override string SymbolString
	{
		get
		{
			// Falls back from the extended element to the major population's symbol, then to the
			// affinity visual element's symbol.
			if (this.extGuiElement != null)
			{
				return this.extGuiElement.SymbolString;
			}
			if (this.MajorGuiPopulation != null)
			{
				return this.MajorGuiPopulation.SymbolString;
			}
			return Gui.GetSymbolString((ExtendedGuiElement)this.AffinityVisualGuiElement, false);
		}
	}

	public Faction Faction { get; private set; }

	public AffinityGuiElement AffinityVisualGuiElement
	{
		get
		{
			// A missing element is not cached, so the lookup and assertion repeat on each read
			// until one is found.
			if (this.affinityGuiElement == null)
			{
				this.affinityGuiElement = Gui.GetGuiElement<AffinityGuiElement>((StaticString)GuiFaction.FactionToGuiElementName(this.Faction));
				Gui.Assert(this.affinityGuiElement != null, "No AffinityGuiElement for {0}", new object[]
				{
					GuiFaction.FactionToGuiElementName(this.Faction)
				});
			}
			return this.affinityGuiElement;
		}
	}

	public GuiPopulationDefinition MajorGuiPopulation
	{
		get
		{
			// Stays null for factions without a major population affinity.
			if (this.guiPopulation == null && this.Faction.MajorPopulationAffinity != null)
			{
				this.guiPopulation = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition((StaticString)this.Faction.MajorPopulationAffinity.Affinity);
			}
			return this.guiPopulation;
		}
	}

	public GuiFactionTrait AffinityGameplayTrait
	{
		get
		{
			if (this.affinityGameplayTrait == null)
			{
				// The trait is looked up by the faction's affinity name and kept once found.
				this.affinityGameplayTrait = Gui.GuiWrapperProviderService.GetGuiFactionTrait((StaticString)this.Faction.Affinity);
				Gui.Assert(this.affinityGameplayTrait != null, "No GuiFactionTrait for {0}", new object[]
				{
					this.Faction.Affinity
				});
			}
			return this.affinityGameplayTrait;
		}
	}

	public bool IsMajor
	{
		get
		{
			return this.Faction is MajorFaction;
		}
	}

	public bool IsHidden
	{
		get
		{
			return this.Faction.IsHidden;
		}
	}

	public bool IsStandard
	{
		get
		{
			return this.Faction.IsStandard;
		}
	}

	public bool IsCustom
	{
		get
		{
			return this.Faction.IsCustom;
		}
	}

	public bool IsRandom
	{
		get
		{
			return this.Faction.IsRandom;
		}
	}

	public string LocalizedName
	{
		get
		{
			return this.Faction.LocalizedName;
		}
	}

	public string AffinityNameSimple
	{
		get
		{
			// Strips the mapping prefix from the mapping name, so AffinityMappingFoo becomes Foo.
			return this.Faction.AffinityMapping.Name.ToString().Replace("AffinityMapping", string.Empty);
		}
	}

	public StaticString[] PropertyFilters { get; private set; }

	public StaticString[] PathTagFilters { get; private set; }

	public bool CanUseHonor { get; private set; }

	/// <summary>
	/// Chooses the visual element name: balancing and random factions prefix their own name with
	/// Affinity, the pirate faction uses a fixed mapping, and all others use their affinity mapping
	/// name.
	/// </summary>
	private static string FactionToGuiElementName(Faction faction)
	{
		if (faction.Name == Faction.BalancingFaction || faction.IsRandom)
		{
			return "Affinity" + faction.Name.ToString();
		}
		if (faction.Name == Faction.PirateFaction)
		{
			return "AffinityMappingMinorFactionPirates";
		}
		return (string)faction.AffinityMapping.Name;
	}

	private void RefreshTrait(AgeTransform tableItem, FactionTrait factionTrait, int index)
	{
		// Row callback for EnumerateTraits; the tooltip anchor and context it passes are only set
		// while that refresh runs.
		GuiFactionTrait guiFactionTrait = Gui.GuiWrapperProviderService.GetGuiFactionTrait(factionTrait.Name);
		GuiFaction.CommonRefreshFactionTrait(tableItem, guiFactionTrait, index, this.traitTooltipAnchor, this.traitTooltipContext);
	}

	public static void CommonRefreshFactionTrait(AgeTransform tableItem, GuiFactionTrait guiFactionTrait, int index, AgeTransform tooltipAnchor, object tooltipContext = null)
	{
		ValueDuplet component = tableItem.GetComponent<ValueDuplet>();
		GuiElement guiElement = Gui.GetGuiElement(guiFactionTrait.Name);
		tableItem.AgeTooltip.Class = guiFactionTrait.TooltipClass;
		tableItem.AgeTooltip.Target = guiFactionTrait;
		tableItem.AgeTooltip.Content = string.Empty;
		tableItem.AgeTooltip.Context = tooltipContext;
		// Without an element the row shows the raw trait name and its symbol image is left as it
		// was, which on a reused row is the previous image.
		if (guiElement != null)
		{
			component.Symbol.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);
			component.Value.Text = guiElement.Title;
		}
		else
		{
			component.Value.Text = (string)guiFactionTrait.Name;
		}
		tableItem.AgeTooltip.Anchor = tooltipAnchor;
	}

	public static void GetPropertyFiltersFromAffinity(FactionTrait affinityTrait, out bool canUseHonor, out StaticString[] propertiesToFilterArray, out StaticString[] pathTagsToFilterArray)
	{
		IDatabase<PropertyFilteringRuleDefinition> database = Databases.GetDatabase<PropertyFilteringRuleDefinition>(false);
		Gui.AssertNotNull(database);
		List<StaticString> filteredPropertyNames = new List<StaticString>();
		List<StaticString> pathTags = new List<StaticString>();
		// With a null trait, honor stays false and both output arrays come back empty.
		canUseHonor = false;
		if (affinityTrait != null)
		{
			// The static context is cleared so only the honor value registered below is visible to
			// the rule prerequisites.
			GuiFaction.prerequisiteContext.Clear();
			float honorBaseValue = 0f;
			if (affinityTrait.Descriptors != null)
			{
				bool foundHonorDescriptor = false;
				foreach (SimulationDescriptor simulationDescriptor in affinityTrait.Descriptors)
				{
					if (simulationDescriptor.SimulationPropertyDescriptors != null)
					{
						foreach (SimulationPropertyDescriptor simulationPropertyDescriptor in simulationDescriptor.SimulationPropertyDescriptors)
						{
							// Stops at the first CanUseHonor property across all descriptors; its
							// base value decides honor, so 1 gives true, while 0 or no such
							// property gives false and 0 is registered.
							if ((StaticString)simulationPropertyDescriptor.XmlSerializableName == SimulationProperties.Empire.CanUseHonor)
							{
								foundHonorDescriptor = true;
								honorBaseValue = simulationPropertyDescriptor.BaseValue;
								break;
							}
						}
					}
					if (foundHonorDescriptor)
					{
						break;
					}
				}
			}
			canUseHonor = (honorBaseValue > 0f);
			GuiFaction.prerequisiteContext.Register(SimulationProperties.Empire.CanUseHonor, honorBaseValue);
			foreach (PropertyFilteringRuleDefinition propertyFilteringRuleDefinition in database)
			{
				// Only affinity category rules apply, and only when every prerequisite passes;
				// their names and tags are appended without removing duplicates.
				if (!(propertyFilteringRuleDefinition.Category != PropertyFilteringRuleDefinition.CategoryAffinity))
				{
					bool prerequisitesMet = true;
					for (int i = 0; i < propertyFilteringRuleDefinition.Prerequisites.Length; i++)
					{
						if (!propertyFilteringRuleDefinition.Prerequisites[i].Check(GuiFaction.prerequisiteContext))
						{
							prerequisitesMet = false;
							break;
						}
					}
					if (prerequisitesMet)
					{
						if (propertyFilteringRuleDefinition.PropertyNames != null)
						{
							for (int i = 0; i < propertyFilteringRuleDefinition.PropertyNames.Length; i++)
							{
								filteredPropertyNames.Add(propertyFilteringRuleDefinition.PropertyNames[i]);
							}
						}
						if (propertyFilteringRuleDefinition.PathTags != null)
						{
							for (int i = 0; i < propertyFilteringRuleDefinition.PathTags.Length; i++)
							{
								pathTags.Add(propertyFilteringRuleDefinition.PathTags[i]);
							}
						}
					}
				}
			}
		}
		propertiesToFilterArray = filteredPropertyNames.ToArray();
		pathTagsToFilterArray = pathTags.ToArray();
	}

	public override Texture2D GetImage(StaticString size)
	{
		// Outside a game a random faction shows the generic random art instead of its own image.
		if (!Gui.IsInGame && this.Faction.IsRandom)
		{
			return Gui.GetTexture(this.randomFactionGuiElement, size, null);
		}
		return this.GetKnownImage(size);
	}

	public Texture2D GetKnownImage(StaticString size)
	{
		// The white texture stands for no image found; each later source is tried only while the
		// result is still white.
		Texture2D texture2D = Texture2D.whiteTexture;
		if (this.extGuiElement != null)
		{
			texture2D = Gui.GetTexture(this.extGuiElement, size, null);
		}
		if (texture2D == Texture2D.whiteTexture && this.MajorGuiPopulation != null)
		{
			texture2D = this.MajorGuiPopulation.GetImage(size);
		}
		if (texture2D == Texture2D.whiteTexture && this.AffinityVisualGuiElement != null)
		{
			texture2D = Gui.GetTexture(this.AffinityVisualGuiElement, size, null);
		}
		return texture2D;
	}

	public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
	{
		return this.Title;
	}

	public override string ToString()
	{
		return "GuiFaction  - " + this.Name;
	}

	public string GetSymbolString(bool colorized)
	{
		if (!Gui.IsInGame && this.Faction.IsRandom)
		{
			return Gui.GetSymbolString(this.randomFactionGuiElement, colorized);
		}
		return this.SymbolString;
	}

	/// <summary>
	/// Lists visible non-affinity traits that pass downloadable content restrictions into a table,
	/// reusing or creating rows from the prefab.
	/// </summary>
	public void EnumerateTraits(AgeTransform table, Transform itemPrefab, AgeTransform anchor, object traitTooltipContext)
	{
		IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
		List<FactionTrait> list = new List<FactionTrait>();
		foreach (FactionTrait factionTrait in this.Faction.Traits)
		{
			if (factionTrait != null && !factionTrait.IsHidden && !(factionTrait is FactionAffinity))
			{
				bool flag;
				// A trait is kept only when the restriction check sets the flag to true.
				service.TryCheckAgainstRestrictions(DownloadableContentRestrictionCategory.FactionTrait, (string)factionTrait.Name, out flag);
				if (flag)
				{
					list.Add(factionTrait);
				}
			}
		}
		// These fields feed RefreshTrait during the refresh and are cleared afterwards so no
		// anchor or context outlives it.
		this.traitTooltipAnchor = anchor;
		this.traitTooltipContext = traitTooltipContext;
		table.ReserveChildren(list.Count, itemPrefab, "FactionTraitItem");
		table.RefreshChildrenIList<FactionTrait>(list, new AgeTransform.RefreshTableItem<FactionTrait>(this.RefreshTrait));
		this.traitTooltipAnchor = null;
		this.traitTooltipContext = null;
	}

	public void FindDisplayedHull(List<HullDefinition> hulls)
	{
		hulls.Clear();
		IDatabase<ShipDesignDefinition> database = Databases.GetDatabase<ShipDesignDefinition>(false);
		// Ordering on a bool puts non-affinity traits first and affinity traits last, keeping the
		// existing order within each group.
		var source =
			from trait in this.Faction.EnumerableTraits()
			orderby trait.GetType() == typeof(FactionAffinity)
			select trait;
		foreach (FactionTrait factionTrait in source)
		{
			if (factionTrait.UnlockedAbstractShipDesigns != null)
			{
				for (int i = 0; i < factionTrait.UnlockedAbstractShipDesigns.Length; i++)
				{
					StaticString key;
					// Abstract designs map to the faction's concrete design, whose hull is added
					// once, unless it is tagged hidden in preview or blocked by a failing
					// downloadable content prerequisite.
					if (this.Faction.AbstractToShipDesignDictionary.TryGetValue(factionTrait.UnlockedAbstractShipDesigns[i], out key))
					{
						ShipDesignDefinition shipDesignDefinition;
						if (database.TryGetValue((StaticString)key, out shipDesignDefinition))
						{
							HullDefinition hullDefinition = shipDesignDefinition.GetHullDefinition();
							if (!hulls.Contains(shipDesignDefinition.GetHullDefinition()) && !hullDefinition.Tags.Contains(GuiFaction.HiddenInFactionPreview))
							{
								bool flag = false;
								if (hullDefinition.Prerequisites != null)
								{
									for (int j = 0; j < hullDefinition.Prerequisites.Length; j++)
									{
										DownloadableContentPrerequisite downloadableContentPrerequisite = hullDefinition.Prerequisites[j] as DownloadableContentPrerequisite;
										// Checked against the shared static context, which holds
										// whatever GetPropertyFiltersFromAffinity last registered.
										if (downloadableContentPrerequisite != null && !downloadableContentPrerequisite.Check(GuiFaction.prerequisiteContext))
										{
											flag = true;
											break;
										}
									}
								}
								if (!flag)
								{
									hulls.Add(hullDefinition);
								}
							}
						}
					}
				}
			}
		}
	}

	public GameObject LoadModel(bool eliminated = false)
	{
		return (this.AffinityVisualGuiElement != null) ? this.AffinityVisualGuiElement.LoadModel() : null;
	}

	public GameObject LoadUnkownModel()
	{
		// Uses the fixed unknown-affinity element, independent of this faction.
		AffinityGuiElement guiElement = Gui.GetGuiElement<AffinityGuiElement>(GuiFaction.AffinityMappingUnknown);
		Game.AssertNotNull(guiElement);
		return (guiElement != null) ? guiElement.LoadModel() : null;
	}

	public string GetMovie(StaticString type)
	{
		return this.AffinityVisualGuiElement.Movies[type];
	}

	public void RefreshPropertyFiltering()
	{
		bool honorUsable;
		StaticString[] propertiesToFilter;
		StaticString[] pathTagsToFilter;
		// Recomputes the filters and the honor flag from the affinity gameplay trait's faction
		// trait and stores all three results.
		GuiFaction.GetPropertyFiltersFromAffinity(this.AffinityGameplayTrait.FactionTrait, out honorUsable, out propertiesToFilter, out pathTagsToFilter);
		this.PropertyFilters = propertiesToFilter;
		this.PathTagFilters = pathTagsToFilter;
		this.CanUseHonor = honorUsable;
	}

	public enum SortOrderEnum
	{
		Standard,
		Random,
		Custom
	}

	public static readonly StaticString AffinityMappingUnknown = (StaticString)"AffinityMappingUnknown";

	public static readonly StaticString HiddenInFactionPreview = (StaticString)"HiddenInFactionPreview";

	/// <summary>
	/// Shared by all instances and static calls; see GetPropertyFiltersFromAffinity and
	/// FindDisplayedHull.
	/// </summary>
	private static PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

	private AffinityGuiElement affinityGuiElement;

	private GuiPopulationDefinition guiPopulation;

	private GuiFactionTrait affinityGameplayTrait;

	private ExtendedGuiElement extGuiElement;

	private ExtendedGuiElement randomFactionGuiElement;

	private AgeTransform traitTooltipAnchor;

	private object traitTooltipContext;

	/// <summary>
	/// Set once in the constructor from the faction's random and custom flags.
	/// </summary>
	public GuiFaction.SortOrderEnum SortOrder;

	public class Comparer : System.Collections.Generic.Comparer<GuiFaction>
	{
		public Comparer()
		{
		}

		/// <summary>
		/// Orders non-custom factions before custom ones, and fully valid customs before other
		/// customs, with valid customs sorted by name; the remaining pairs, two non-custom or two
		/// invalid customs, compare by faction priority. For example, a valid custom sorts after
		/// any standard faction but before an invalid custom.
		/// </summary>
		public override int Compare(GuiFaction x, GuiFaction y)
		{
			bool xIsCustom = x.IsCustom;
			bool yIsCustom = y.IsCustom;
			if (xIsCustom && yIsCustom)
			{
				bool isXValidCustomFaction = x.Faction.IsFullyValidCustomFaction(true);
				bool isYValidCustomFaction = y.Faction.IsFullyValidCustomFaction(true);
				if (isXValidCustomFaction && isYValidCustomFaction)
				{
					return x.Faction.Name.CompareTo(y.Faction.Name);
				}
				if (isXValidCustomFaction)
				{
					return -1;
				}
				if (isYValidCustomFaction)
				{
					return 1;
				}
			}
			else
			{
				if (xIsCustom)
				{
					return 1;
				}
				if (yIsCustom)
				{
					return -1;
				}
			}
			return x.Faction.Priority.CompareTo(y.Faction.Priority);
		}
	}
}
