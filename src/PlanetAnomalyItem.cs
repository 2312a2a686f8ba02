/*
 * Shows a planet anomaly as a tinted icon and title with sub-category tooltips, plus a full
 * anomaly tooltip in the planet's context. When a hint button, a planet and a reduction database
 * are all present, it collects which reduction prerequisites the player's colonized planet fails
 * and formats those failures onto the hint button.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class PlanetAnomalyItem : GuiIconAndTitle
{
	public AgeControlButton HintButton;

	private List<FailureInfo> failureInfos = new List<FailureInfo>();

	public GuiAnomaly GuiAnomaly { get; private set; }

	public void Bind(AnomalyDefinition anomalyDefinition, Planet planet, IDatabase<AnomalyReductionDefinition> anomalyReductionDefinitionDatabase, GuiValueController valueController = null)
	{
		Bind(valueController);
		GuiAnomaly = new GuiAnomaly(anomalyDefinition, planet);
		if (Icon != null)
		{
			Icon.Image = Gui.GetTexture(GuiAnomaly.Category, Gui.ImageSize.Small);
			Icon.TintColor = GuiAnomaly.Color;
			if (Icon.AgeTransform.AgeTooltip != null)
			{
				Icon.AgeTransform.AgeTooltip.Content = Gui.GetDescription(GuiAnomaly.SubCategory);
			}
		}
		if (Title != null)
		{
			Title.TintColor = GuiAnomaly.Color;
			Title.Text = GuiAnomaly.Title;
			if (Title.AgeTransform.AgeTooltip != null)
			{
				Title.AgeTransform.AgeTooltip.Content = Gui.GetDescription(GuiAnomaly.SubCategory);
			}
		}
		if (Tooltip != null)
		{
			Tooltip.Class = GuiAnomaly.TooltipClass;
			Tooltip.Target = GuiAnomaly;
			Tooltip.Context = planet;
			Tooltip.Content = string.Empty;
		}
		// If any of these three is missing, the hint button is left untouched.
		if (!(HintButton != null) || !(planet != null) || anomalyReductionDefinitionDatabase == null)
		{
			return;
		}
		failureInfos.Clear();
		// With no colonized planet the failure list stays empty, but the hint is still formatted
		// from that empty list.
		ColonizedPlanet colonizedPlanet = planet.GetColonizedPlanet(Gui.PlayerEmpire, fallbackOnMain: true, Gui.PlayerEmpire);
		if (colonizedPlanet != null)
		{
			foreach (AnomalyReductionDefinition item in anomalyReductionDefinitionDatabase)
			{
				if ((StaticString)item.SourceAnomalyReference != anomalyDefinition.Name)
				{
					continue;
				}
				Prerequisite[] prerequisites = item.Prerequisites;
				for (int i = 0; i < prerequisites.Length; i++)
				{
					Prerequisite prerequisite = prerequisites[i];
					if (!PrerequisiteHelper.CheckPrerequisite(colonizedPlanet.SimulationObject, prerequisite, ConstructionFlags.Discard))
					{
						// Every failing prerequisite is recorded, not only the first one.
						FailureInfo.Add(prerequisite, failureInfos);
					}
				}
				// Only the first reduction whose source anomaly matches is checked, because the
				// loop stops after it.
				break;
			}
		}
		Gui.FormatButtonHint(HintButton.AgeTransform, failureInfos);
	}

	public override void Unbind()
	{
		Tooltip.ReleaseData();
		base.Unbind();
	}

	public void OnHintCb()
	{
		if (Gui.IsHintActive(HintButton.AgeTransform))
		{
			Gui.ActivateHint(HintButton.AgeTransform);
		}
	}
}
