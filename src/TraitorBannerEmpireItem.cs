/*
 * Builds the traitor banner entry for one empire: icon and tint, a tooltip with the traitor count
 * and any per-resource gains, a row of bonus thresholds, and a button that steps through the
 * systems and fleets holding traitors. Refresh fills three caches (thresholds, systems, fleets)
 * that the threshold callback and the cycle button read later, so Refresh must run before either.
 * Threshold items are built one after another, and each one takes the previous item's count as its
 * lower bound through a shared field.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;
using UnityEngine;

public class TraitorBannerEmpireItem : GuiBehaviour
{
	/// <summary>
	/// Property names matched against threshold modifiers to sum the money, strategic and luxury
	/// ratios lost to traitors.
	/// </summary>
	public static readonly StaticString MoneyRatioLostFromTraitorsPropertyName = "MoneyRatioLostFromTraitors";

	public static readonly StaticString StrategicRatioLostFromTraitorsPropertyName = "StrategicRatioLostFromTraitors";

	public static readonly StaticString LuxuryRatioLostFromTraitorsPropertyName = "LuxuryRatioLostFromTraitors";

	public AgePrimitiveImage EmpireIcon;

	public AgeTooltip EmpireTooltip;

	public Transform ThresholdItemPrefab;

	public AgeTransform ThresholdsTable;

	public AgeTransform CycleLocationButton;

	/// <summary>
	/// Lower bound handed to the next threshold item; Refresh resets it to 0 and each
	/// RefreshThresholdItem call advances it.
	/// </summary>
	private float previousThreshold;

	private float currentTraitorCount;

	/// <summary>
	/// Index into the systems followed by the fleets; Refresh does not reset it, and
	/// OnCycleLocationCb wraps it.
	/// </summary>
	private int currentLocationIndex;

	private List<TraitorBonusThresholdDefinition> thresholdsCache = new List<TraitorBonusThresholdDefinition>();

	private List<ColonizedStarSystem> systemsCache = new List<ColonizedStarSystem>();

	private List<Fleet> fleetsCache = new List<Fleet>();

	public void Refresh(DepartmentOfIntelligence departmentOfIntelligence, Empire empire)
	{
		IHackingService service = Services.GetService<IHackingService>();
		Gui.AssertNotNull(service);
		thresholdsCache.Clear();
		IEnumerable<TraitorBonusThresholdDefinition> traitorBonusThresholds = service.GetTraitorBonusThresholds();
		foreach (TraitorBonusThresholdDefinition traitorBonusThresholdDefinition in traitorBonusThresholds)
		{
			thresholdsCache.Add(traitorBonusThresholdDefinition);
		}
		GuiEmpire guiEmpire = new GuiEmpire(empire);
		EmpireIcon.Image = guiEmpire.GetImageTexture(Gui.ImageSize.Small, Gui.PlayerEmpire);
		EmpireIcon.TintColor = guiEmpire.Color;
		currentTraitorCount = departmentOfIntelligence.GetTraitorsCount(empire);
		string description = Gui.Localize("%TraitorsBannerEmpireItemDescription", Gui.HighlightText(currentTraitorCount.ToString()), guiEmpire.GetLeaderName(Gui.PlayerEmpire, useYou: false, true, true, centeredIconPrefix: false, "%EmpireYouTitle"));
		// Gains are looked up by the observing department's empire index and the target empire's
		// index.
		Dictionary<StaticString, float> traitorsGains = service.GetTraitorsGains(departmentOfIntelligence.Empire.Index, empire.Index);
		if (traitorsGains != null && traitorsGains.Count > 0)
		{
			string revenues = string.Empty;
			foreach (KeyValuePair<StaticString, float> traitorsGain in traitorsGains)
			{
				// Gains under 0.1 are left out. The last format argument is 1 under 10 and 0 from
				// 10 up, with floor rounding, so 4.37 is passed with 1 and 12.8 with 0.
				if (!(traitorsGain.Value < 0.1f))
				{
					revenues = revenues + " " + Gui.FormatAmount(traitorsGain.Value, handleHighAmount: true, Gui.Rounding.Floor, signed: false, (traitorsGain.Value < 10f) ? 1 : 0) + " " + Gui.GetSymbolString(traitorsGain.Key);
				}
			}
			description = description + " " + Gui.Localize("%TraitorsBannerEmpireItemRevenueDescription", revenues);
		}
		else if (thresholdsCache.Count > 0 && currentTraitorCount >= (float)thresholdsCache[0].Count)
		{
			description = description + " " + Gui.Localize("%TraitorsBannerEmpireItemNoRevenueDescription");
		}
		EmpireTooltip.Content = description;
		// Reset before the table is refreshed so that the first threshold item starts from zero.
		previousThreshold = 0f;
		ThresholdsTable.ReserveChildren(thresholdsCache.Count, ThresholdItemPrefab, "TraitorBonusThreshold");
		ThresholdsTable.RefreshChildrenIList(thresholdsCache, RefreshThresholdItem);
		ThresholdsTable.ArrangeChildren();
		systemsCache.Clear();
		fleetsCache.Clear();
		departmentOfIntelligence.FillLocationsWithTraitors(empire, systemsCache, fleetsCache);
		// The button is enabled only when at least one system or fleet holds traitors. Its tooltip
		// then lists systems first and fleets after, or shows the localized none text.
		CycleLocationButton.Enable = systemsCache.Count > 0 || fleetsCache.Count > 0;
		string locations = string.Empty;
		if (CycleLocationButton.Enable)
		{
			for (int j = 0; j < systemsCache.Count; j++)
			{
				locations += Gui.HighlightText("\n[starSystem] " + systemsCache[j].LocalizedName);
			}
			for (int k = 0; k < fleetsCache.Count; k++)
			{
				locations += Gui.HighlightText("\n[ship] " + fleetsCache[k].LocalizedName);
			}
		}
		else
		{
			locations = "\n" + Gui.HighlightText(Gui.Localize("%None"));
		}
		CycleLocationButton.AgeTooltip.Content = Gui.Localize("%TraitorsBannerEmpireItemCycleLocationDescription") + locations;
	}

	private void RefreshThresholdItem(AgeTransform item, TraitorBonusThresholdDefinition traitorBonusThreshold, int index)
	{
		// Each item gets an equal floored share of the table width; for example, 4 thresholds in a
		// 302-wide table give 75 each.
		item.Width = Mathf.Floor(ThresholdsTable.Width / (float)thresholdsCache.Count);
		ThresholdItem thresholdItem = item.GetComponent<ThresholdItem>();
		thresholdItem.Bind(null, previousThreshold, traitorBonusThreshold.Count, currentTraitorCount, thresholdItem.Circle.Width);
		((AgePrimitive)thresholdItem.ThresholdMaxValue).AgeTransform.PixelMarginBottom = 1f;
		float moneyRatio = 0f;
		float strategicRatio = 0f;
		float luxuryRatio = 0f;
		// Sums the values of single modifiers that target the three ratio properties, across every
		// descriptor of this threshold; other modifier kinds are skipped.
		for (int i = 0; i < traitorBonusThreshold.Descriptors.Length; i++)
		{
			SimulationDescriptor simulationDescriptor = traitorBonusThreshold.Descriptors[i];
			for (int j = 0; j < simulationDescriptor.SimulationModifierDescriptors.Length; j++)
			{
				if (!(simulationDescriptor.SimulationModifierDescriptors[j] is SingleSimulationModifierDescriptor singleSimulationModifierDescriptor))
				{
					continue;
				}
				if (singleSimulationModifierDescriptor.TargetPropertyName == MoneyRatioLostFromTraitorsPropertyName)
				{
					moneyRatio += singleSimulationModifierDescriptor.ValueAsFloat;
				}
				else if (singleSimulationModifierDescriptor.TargetPropertyName == StrategicRatioLostFromTraitorsPropertyName)
				{
					strategicRatio += singleSimulationModifierDescriptor.ValueAsFloat;
				}
				else if (singleSimulationModifierDescriptor.TargetPropertyName == LuxuryRatioLostFromTraitorsPropertyName)
				{
					luxuryRatio += singleSimulationModifierDescriptor.ValueAsFloat;
				}
			}
		}
		thresholdItem.CircleTooltip.Content = Gui.Localize("%TraitorsBannerEmpireItemThresholdDescription", Gui.HighlightText(traitorBonusThreshold.Count.ToString()), Gui.HighlightText(moneyRatio.ToString(0, raw: true)), Gui.HighlightText(strategicRatio.ToString(0, raw: true)), Gui.HighlightText(luxuryRatio.ToString(0, raw: true)));
		previousThreshold = traitorBonusThreshold.Count;
	}

	private void OnCycleLocationCb(GameObject obj = null)
	{
		// Indices below systemsCache.Count pick a system, the next fleetsCache.Count indices pick
		// a fleet, and anything past that wraps to the first location. With 2 systems and 1 fleet,
		// clicks visit system 0, system 1 and fleet 0; then index 3 wraps to system 0 and the
		// index becomes 1.
		if (fleetsCache.Count == 0 && systemsCache.Count == 0)
		{
			return;
		}
		if (currentLocationIndex < systemsCache.Count)
		{
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(systemsCache[currentLocationIndex]);
		}
		else if (currentLocationIndex < systemsCache.Count + fleetsCache.Count)
		{
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(fleetsCache[currentLocationIndex - systemsCache.Count]);
		}
		else
		{
			currentLocationIndex = 0;
			if (systemsCache.Count > 0)
			{
				Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(systemsCache[0]);
			}
			else
			{
				Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(fleetsCache[0]);
			}
		}
		currentLocationIndex++;
	}
}
