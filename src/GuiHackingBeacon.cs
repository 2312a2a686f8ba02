/*
 * Wraps a HackingBeacon for the GUI, building its title, description and tooltip text from the
 * beacon's game node name and reporting its final processing power allocation and charge progress.
 * ComputeDisplacementVariables formats the displacement figures from the displacement action
 * definition, which the constructor resolves once. Cancel opens a confirmation box, and only an Ok
 * result posts an order to destroy the beacon through the active player controller.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuiHackingBeacon : GuiWrapper, IFinalCostsProvider, IProcessingPowerAllocationProvider, IFailureInfosProvider
{
	public HackingBeacon Beacon { get; private set; }

	public DisplacementSystemActionDefinition DisplacementActionDefinition { get; private set; }

	/// <summary>
	/// The constructor sets this to null and nothing in this type fills it, so readers get null
	/// unless a caller assigns a list.
	/// </summary>
	public List<FailureInfo> FailureInfos { get; set; }

	public float ProcessingPowerAllocation
	{
		get
		{
			return this.Beacon.GetPropertyValue(SimulationProperties.HackingBeacon.FinalProcessingPowerAllocation);
		}
	}

	public float ChargeProgressRatio
	{
		get
		{
			// A zero maximum gives 1 instead of dividing by zero; otherwise the result is elapsed
			// over maximum charge time, e.g. 3 of 4 gives 0.75.
			if (this.Beacon.MaxChargeTime == 0)
			{
				return 1f;
			}
			return (float)this.Beacon.GetCurrentChargeTime() / (float)this.Beacon.MaxChargeTime;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "HackingBeacon";
		}
	}

	public string TooltipContent
	{
		get
		{
			return Gui.Localize("%HackingBeaconClickToCancelDescription");
		}
	}

	public override string Category
	{
		get
		{
			return "CategoryHackingBeacon";
		}
	}

	public override string SubCategory
	{
		get
		{
			return string.Empty;
		}
	}

	public bool IsPreview
	{
		get
		{
			return false;
		}
	}

	public override string Title
	{
		get
		{
			return Gui.Localize("%HackingBeaconTitle", new object[] { this.Beacon.GameNode.LocalizedName });
		}
	}

	public override string Description
	{
		get
		{
			return Gui.Localize("%HackingBeaconDescription", new object[] { Gui.HighlightText(this.Beacon.GameNode.LocalizedName) });
		}
	}

	public GalaxyPosition GalaxyPosition
	{
		get
		{
			return this.Beacon.GameNode.GalaxyPosition;
		}
	}

	public GuiHackingBeacon(HackingBeacon beacon) : base("CategoryHackingBeacon")
	{
		this.Beacon = beacon;
		// The definition is looked up by name, and the as cast yields null if it has another type,
		// which the assert below reports.
		this.DisplacementActionDefinition = EntityActionDefinition.GetEntityActionDefinition(PanelFeatureBeaconDisplacement.DisplacementSystemActionName) as DisplacementSystemActionDefinition;
		Game.AssertNotNull(this.DisplacementActionDefinition);
		this.FailureInfos = null;
	}

	/// <summary>
	/// Each output is either highlighted text or empty. penaltyValue and penaltyPercent stay empty
	/// when no modifier targets the maximum processing power stock, and destructionPercent is empty
	/// when no charge time remains.
	/// </summary>
	public void ComputeDisplacementVariables(out string penaltyValue, out string penaltyPercent, out string penaltyDuration, out string destructionPercent)
	{
		penaltyValue = string.Empty;
		penaltyPercent = string.Empty;
		bool foundModifier = false;
		// Only the first modifier that targets the maximum processing power stock is used; the
		// foundModifier stops the outer loop once it is found.
		IEnumerator<SimulationDescriptor> enumerator = this.DisplacementActionDefinition.DisplacementEffectDefinition.GetDescriptors().GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				foreach (SimulationModifierDescriptor simulationModifierDescriptor in enumerator.Current.SimulationModifierDescriptors)
				{
					if (simulationModifierDescriptor.TargetPropertyName != SimulationProperties.Empire.MaximumEmpireProcessingPowerStock)
					{
						continue;
					}
					// The absolute value is used, so -0.2 and 0.2 give the same figures; with a
					// maximum stock of 500 the penalty value is 500 × 0.2 = 100.
					float penaltyFraction = Mathf.Abs((simulationModifierDescriptor as Cyrotor.Unity.Simulation.SimulationModifierDescriptors.SingleSimulationModifierDescriptor).ValueAsFloat);
					penaltyValue = Gui.HighlightText((this.Beacon.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireProcessingPowerStock) * penaltyFraction).ToString(0, false, false));
					penaltyPercent = penaltyFraction.ToString(0, true, false);
					foundModifier = true;
					break;
				}
				if (!foundModifier)
				{
					continue;
				}
				break;
			}
		}
		finally
		{
			// Disposing in finally releases the enumerator even if a lookup in the loop throws.
			enumerator.Dispose();
		}
		DepartmentOfTheInterior beaconOwnerInterior = this.Beacon.Empire.GetAgency<DepartmentOfTheInterior>();
		// The effect duration depends on the best system of the beacon owner, as reported by that
		// empire's DepartmentOfTheInterior agency.
		penaltyDuration = Gui.HighlightText(this.DisplacementActionDefinition.GetDisplacementEffectDuration(beaconOwnerInterior.BestSystem).ToString());
		// This is the charge time still to go, maximum minus elapsed; at zero or below the
		// destruction percentage is left empty.
		int maxChargeTime = this.Beacon.MaxChargeTime - this.Beacon.GetCurrentChargeTime();
		destructionPercent = (maxChargeTime <= 0 ? string.Empty : Gui.HighlightText(this.DisplacementActionDefinition.GetDestructionPercentage(this.Beacon.Empire, this.Beacon).ToString(0, true, false)));
	}

	public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		// The raw float is formatted with no rounding or color, followed by the [processingPower]
		// tag.
		return string.Format("{0}[processingPower]", this.ProcessingPowerAllocation);
	}

	public void Cancel()
	{
		// Nothing changes here; the destroy order is posted from OnConfirmCancel once the player
		// answers.
		Gui.GuiService.ShowMessage(Gui.Localize("%CancelHackingBeaconConfirmation"), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmCancel), "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
	}

	private void OnConfirmCancel(object sender, MessageBoxResultEventArgs e)
	{
		// Any other result leaves the beacon in place.
		if (e.Result == MessageBoxResult.Ok)
		{
			OrderDestroyHackingBeacon orderDestroyHackingBeacon = new OrderDestroyHackingBeacon(this.Beacon.GUID);
			Gui.GetActivePlayerController().PostOrder(orderDestroyHackingBeacon);
		}
	}
}
