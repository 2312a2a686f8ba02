/*
 * Shows the first politics-experience prerequisite of a target: the required experience title with
 * the politics symbol, colored as failed when the context does not meet it, plus a gauge comparing
 * required and current experience. Bind takes the target as an IPrerequisiteProvider and the
 * context as a SimulationObjectWrapper. When no such prerequisite exists, it falls back to the
 * minimal experience title for neutral politics, with an empty gauge. OnClickGaugeCb works only in
 * god mode and posts an experience order for PoliticsName.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PanelFeaturePoliticsExperiencePrerequisite : GuiPanelFeature
{
	public AgePrimitiveLabel PoliticsExperienceValue;

	public AgeTransform PoliticsExperienceGauge;

	public AgeTransform ExperienceMarkersGroup;

	public Transform ExperienceMarkerPrefab;

	public AgeTransform PoliticsCurrentExperienceMarker;

	/// <summary>
	/// Bind never assigns this property, yet the gauge click asserts that it is non-null.
	/// </summary>
	public StaticString PoliticsName { get; set; }

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IPrerequisiteProvider prerequisiteProvider = target as IPrerequisiteProvider;
		if (prerequisiteProvider == null)
		{
			FailAndHide("Target '{0}' is not a Cyrotor.Unity.Framework.IPrerequisiteProvider.", this.target);
			return;
		}
		SimulationObjectWrapper simulationObjectWrapper = context as SimulationObjectWrapper;
		if (simulationObjectWrapper == null)
		{
			FailAndHide("Context '{0}' is not a Cyrotor.Unity.Simulation.SimulationObjectWrapper.", content);
			return;
		}
		// A null array hides the panel. An empty array falls through to the neutral fallback
		// below.
		if (prerequisiteProvider.Prerequisites == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		string experienceText = string.Empty;
		for (int i = 0; i < prerequisiteProvider.Prerequisites.Length; i++)
		{
			// Prerequisites of any other type are skipped.
			PoliticsExperiencePrerequisite politicsExperiencePrerequisite = prerequisiteProvider.Prerequisites[i] as PoliticsExperiencePrerequisite;
			if (politicsExperiencePrerequisite != null)
			{
				GuiPolitics guiPolitics = Gui.GuiWrapperProviderService.GetGuiPolitics(politicsExperiencePrerequisite.PoliticsName);
				float politicsExperience = 0f;
				float experienceToReachMaximum = 0f;
				string experienceStatus = string.Empty;
				guiPolitics.FindExperienceInformation(out politicsExperience, out experienceToReachMaximum, out experienceStatus);
				// The title is chosen from the required experience as a fraction of the maximum.
				// For example, 30 of 120 gives 0.25.
				string requirementText = Gui.Localize(GuiPolitics.FindExperienceTitle(politicsExperiencePrerequisite.PoliticsExperienceRequired / experienceToReachMaximum)) + " " + guiPolitics.SymbolString;
				if (!PrerequisiteHelper.CheckPrerequisite(simulationObjectWrapper, politicsExperiencePrerequisite))
				{
					experienceText += Gui.ColorizeText(requirementText, Gui.GetColor("FailedPrerequisite"));
				}
				else
				{
					experienceText += requirementText;
				}
				Gui.Assert(experienceToReachMaximum > 0f);
				if (experienceToReachMaximum > 0f)
				{
					SenatorBaseCard.FormatExperienceMarkers(guiPolitics, ExperienceMarkersGroup, ExperienceMarkerPrefab);
					// Both gauge values are percentages of the maximum. For example, required 60
					// and current 30 out of 120 give 50 and 25, and the current marker shows only
					// while it is below the requirement.
					float percentRight = politicsExperiencePrerequisite.PoliticsExperienceRequired / experienceToReachMaximum * 100f;
					float currentPercentRight = politicsExperience / experienceToReachMaximum * 100f;
					PoliticsExperienceGauge.PercentRight = percentRight;
					PoliticsCurrentExperienceMarker.PercentRight = currentPercentRight;
					PoliticsCurrentExperienceMarker.Visible = percentRight > currentPercentRight;
				}
				// Stops at the first matching prerequisite, so later ones are never shown.
				break;
			}
		}
		// Reached when no politics-experience prerequisite was found, or when its title text came
		// out empty.
		if (string.IsNullOrEmpty(experienceText))
		{
			experienceText = Gui.Localize(Gui.GetTitle(PoliticsExperienceStatusDefinition.MinimalExperienceName)) + " " + Gui.GetSymbolString(PoliticsDefinition.NeutralPolitics, true);
			PoliticsExperienceGauge.PercentRight = 0f;
			PoliticsCurrentExperienceMarker.Visible = false;
		}
		PoliticsExperienceValue.Text = experienceText;
		// Visibility follows whether the label text ended up non-empty.
		base.AgeTransform.Visible = !string.IsNullOrEmpty(PoliticsExperienceValue.Text);
	}

	public void OnClickGaugeCb(GameObject obj = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			Gui.AssertNotNull(PoliticsName);
			// Holding Control sends -1, and otherwise 1, for the player empire's index.
			Order order = new OrderAddPoliticsExperience(Gui.PlayerEmpire.Index, PoliticsName, (!Input.IsControlKeyDown()) ? 1 : (-1));
			Gui.GetActivePlayerController().PostOrder(order);
		}
	}
}
