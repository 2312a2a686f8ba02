/*
 * Builds the sub-panel list for a provider's garrisons, with at most five garrison entries.
 * Defender fleets come first under a defender heading, then the remaining garrisons under a
 * reinforcement heading. Automated fleets use the automated-fleet layout. Other garrisons use the
 * full layout when the list has three or fewer garrisons and the compact layout otherwise. The
 * parameter list is cleared before any check, so a failed bind leaves no entries.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui;

public class PanelFeatureGarrisonsList : GuiPanelFeatureContainer
{
	public PanelFeatureGarrisonsList()
	{
	}

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		this.subPanelFeaturesParams.Clear();
		if (target == null)
		{
			this.FailAndHide("Target is null.");
			return;
		}
		if (context == null)
		{
			this.FailAndHide("Context is null.");
			return;
		}
		IGarrisonsListProvider garrisonsListProvider = this.target as IGarrisonsListProvider;
		if (garrisonsListProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IGarrisonsListProvider.", this.target);
			return;
		}
		if (garrisonsListProvider.Garrisons.Count == 0)
		{
			this.AgeTransform.Visible = false;
		}
		else
		{
			// The count includes non-fleet garrisons, so 4 garrisons of any kind switch to the
			// compact layout.
			string infoTooltipName = (garrisonsListProvider.Garrisons.Count <= 3) ? "GarrisonInfoEmbedded" : "GarrisonCompactInfoEmbedded";
			var friendlyFleets = new List<Fleet>(garrisonsListProvider.Garrisons.Count);
			for (int i = 0; i < garrisonsListProvider.Garrisons.Count; i++)
			{
				var fleet = garrisonsListProvider.Garrisons[i] as Fleet;
				if (fleet != null)
				{
					friendlyFleets.Add(fleet);
				}
			}
		
			// After this call friendlyFleets is read as the defender set: its fleets are listed
			// first and skipped in the second pass.
			DepartmentOfDefense.FilterDefenderFleets(null, friendlyFleets, garrisonsListProvider.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumCommandPoints));
			int displayedGarrisonCount = 0;
			// Headings are added only when the first garrison has a game node. Heading sub-panels
			// carry a null target.
			if (garrisonsListProvider.Garrisons[0].GetGameNode() != null)
			{
				this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue("GarrisonListTitle"), "%DefenderFleetsTitle", null, this.context));
			}
			for (int i = 0; i < friendlyFleets.Count; i++)
			{
				Fleet fleet = friendlyFleets[i];
				if (displayedGarrisonCount >= 5)
				{
					break;
				}
				var guiFleet = new GuiGarrison(fleet);
				if (fleet.IsAutomated)
				{
					this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue("GarrisonInfoAutomatedFleet"), guiFleet.Name, guiFleet, this.context));
				}
				else
				{
					this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue(infoTooltipName), guiFleet.Name, guiFleet, this.context));
				}
				displayedGarrisonCount++;
			}
			// Example: 7 garrisons with 2 defender fleets give 2 defender entries, the
			// reinforcement heading, then up to 3 more entries.
			if (garrisonsListProvider.Garrisons[0].GetGameNode() != null && displayedGarrisonCount < 5 && garrisonsListProvider.Garrisons.Count > friendlyFleets.Count)
			{
				this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue("GarrisonListTitle"), "%ReinforcementFleetsTitle", null, this.context));
			}
			for (int i = 0; i < garrisonsListProvider.Garrisons.Count; i++)
			{
				Fleet fleet = garrisonsListProvider.Garrisons[i] as Fleet;
				// Garrisons already listed as defenders are skipped. Non-fleet garrisons always
				// fall through to this pass.
				if (fleet != null && friendlyFleets.Contains(fleet))
				{
					continue;
				}
				if (displayedGarrisonCount >= 5)
				{
					break;
				}

				var guiGarrison = new GuiGarrison(garrisonsListProvider.Garrisons[i]);
				if (fleet != null && fleet.IsAutomated)
				{
					this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue("GarrisonInfoAutomatedFleet"), guiGarrison.Name, guiGarrison, this.context));
				}
				else
				{
					this.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue(infoTooltipName), guiGarrison.Name, guiGarrison, this.context));
				}
				displayedGarrisonCount++;
			}
		}
	}

	public const int CompactDisplayThreshold = 3;
	public const int MaxDisplayedGarrisons = 5;
}
