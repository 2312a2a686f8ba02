/*
 * Shows the politics support prerequisites of an IPrerequisiteProvider target, checked against a
 * SimulationObjectWrapper context. Each SupportPrerequisite whose level maps to a support status
 * definition adds one line of status title and politics symbol. A line is colored as failed when
 * the prerequisite check fails. A support gauge is positioned from the Senate screen's thresholds,
 * and the panel stays visible only when some line was produced.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;
using UnityEngine;

public class PanelFeatureSupportPrerequisite : GuiPanelFeature
{
	public AgePrimitiveLabel SupportValue;

	public AgeTransform PoliticsSupportGauge;

	public AgeTransform[] SupportMarkers;

	private IDatabase<PoliticsSupportStatusDefinition> politicsSupportStatusDefinitionDatabase;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			base.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IPrerequisiteProvider prerequisiteProvider = this.target as IPrerequisiteProvider;
		if (prerequisiteProvider == null)
		{
			base.FailAndHide("Target '{0}' is not a Cyrotor.Unity.Framework.IPrerequisiteProvider.", new object[]
			{
				this.target
			});
			return;
		}
		SimulationObjectWrapper simulationObjectWrapper = context as SimulationObjectWrapper;
		if (simulationObjectWrapper == null)
		{
			base.FailAndHide("Context '{0}' is not a Cyrotor.Unity.Simulation.SimulationObjectWrapper.", new object[]
			{
				this.context
			});
			return;
		}
		// A null prerequisite array hides the panel, while a non-null array that yields no lines
		// is hidden at the end.
		if (prerequisiteProvider.Prerequisites == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// Loaded before the loop because GetPoliticsSupportStatusDefinition reads this field.
		this.politicsSupportStatusDefinitionDatabase = Databases.GetDatabase<PoliticsSupportStatusDefinition>(true);
		string supportText = string.Empty;
		for (int i = 0; i < prerequisiteProvider.Prerequisites.Length; i++)
		{
			SupportPrerequisite supportPrerequisite = prerequisiteProvider.Prerequisites[i] as SupportPrerequisite;
			if (supportPrerequisite != null)
			{
				PoliticsSupportStatusDefinition politicsSupportStatusDefinition = this.GetPoliticsSupportStatusDefinition(supportPrerequisite.SupportLevel);
				if (politicsSupportStatusDefinition != null)
				{
					// Lines are joined with CRLF, so no separator comes before the first line.
					if (!string.IsNullOrEmpty(supportText))
					{
						supportText += "\r\n";
					}
					string lineText = Gui.Localize(Gui.GetTitle(politicsSupportStatusDefinition.Name)) + " " + Gui.GetSymbolString(supportPrerequisite.PoliticsName, true, false);
					if (!PrerequisiteHelper.CheckPrerequisite((SimulationObject)simulationObjectWrapper, supportPrerequisite))
					{
						supportText += Gui.ColorizeText(lineText, Gui.GetColor("FailedPrerequisite", false));
					}
					else
					{
						supportText += lineText;
					}
				}
				// Markers and gauge are updated for each support prerequisite, so the last one in
				// the array decides the gauge state.
				SenatorBaseCard.FormatSupportMarkers(this.SupportMarkers);
				// Levels below 2 hide the gauge. Level n reads threshold n − 2, so level 3 uses
				// the second entry, and the asserts require the array to hold at least n entries.
				if (supportPrerequisite.SupportLevel < 2)
				{
					this.PoliticsSupportGauge.Visible = false;
				}
				else
				{
					this.PoliticsSupportGauge.Visible = true;
					SenateScreen window = Gui.GuiService.GetWindow<SenateScreen>(true);
					float[] supportThresholds = window.SupportThresholds;
					Gui.Assert(supportThresholds != null);
					Gui.Assert(supportThresholds.Length >= supportPrerequisite.SupportLevel);
					this.PoliticsSupportGauge.PercentRight = supportThresholds[supportPrerequisite.SupportLevel - 2];
				}
			}
		}
		this.SupportValue.Text = supportText;
		// Visibility follows the final text: no matching status definition means no line, and the
		// panel hides.
		base.AgeTransform.Visible = !string.IsNullOrEmpty(this.SupportValue.Text);
	}

	/// <summary>
	/// Searches linearly for the first status definition with a SupportLevel modifier whose single
	/// value equals the level as text, so level 2 matches the value "2". It returns null when none
	/// match. It reads the database field that Bind loads, so it needs that load first.
	/// </summary>
	public PoliticsSupportStatusDefinition GetPoliticsSupportStatusDefinition(int supportLevel)
	{
		string supportLevelText = supportLevel.ToString();
		foreach (PoliticsSupportStatusDefinition statusDefinition in this.politicsSupportStatusDefinitionDatabase)
		{
			foreach (SimulationDescriptor simulationDescriptor in statusDefinition.GetDescriptors())
			{
				if (simulationDescriptor.SimulationModifierDescriptors != null)
				{
					for (int i = 0; i < simulationDescriptor.SimulationModifierDescriptors.Length; i++)
					{
						if (simulationDescriptor.SimulationModifierDescriptors[i].TargetPropertyName == "SupportLevel")
						{
							SingleSimulationModifierDescriptor singleSimulationModifierDescriptor = simulationDescriptor.SimulationModifierDescriptors[i] as SingleSimulationModifierDescriptor;
							if (singleSimulationModifierDescriptor != null && singleSimulationModifierDescriptor.Value == supportLevelText)
							{
								return statusDefinition;
							}
						}
					}
				}
			}
		}
		return null;
	}
}
