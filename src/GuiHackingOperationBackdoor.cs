/*
 * Wraps a HackingOperationBackdoor for the GUI. Title, description and color depend on whether the
 * backdoor belongs to the player's empire: owned backdoors use the base text with the node name
 * and the category color, others use localization keys with an Unowned suffix, filled with the
 * owner's leader and faction, and the owner's own color. It also reports the processing power
 * allocation, the turns before destruction as a duration, and per-empire visibility, and Cancel
 * posts a destroy order only after an Ok confirmation.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuiHackingOperationBackdoor : GuiWrapper, IDurationProvider, IDescriptorEffectProvider, IProcessingPowerAllocationProvider, IFinalCostsProvider
{
	/// <summary>
	/// Appended to the element's title and description keys to pick the text shown for a backdoor
	/// owned by another empire.
	/// </summary>
	private static readonly StaticString UnownedSuffix;

	private static readonly StaticString DestructionFailure;

	private static readonly StaticString DestructionDurationLocalization;

	public HackingOperationBackdoor OperationBackdoor;

	public override string Title
	{
		get
		{
			if (this.OperationBackdoor.Empire == Gui.PlayerEmpire)
			{
				// Owned backdoors show the base title, then the localized "%On" word and the node
				// name.
				return string.Concat(base.Title, string.Format(" {0} {1}", Gui.Localize("%On"), this.OperationBackdoor.GameNode.LocalizedName));
			}
			GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.OperationBackdoor.Empire);
			// Example: a title key K is localized as K followed by Unowned, with the owner's
			// leader and faction as its single argument.
			return Gui.Localize(this.guiElement.Title + GuiHackingOperationBackdoor.UnownedSuffix, new object[] { guiEmpire.GetLeaderAndFaction(this.OperationBackdoor.Empire, false, true) });
		}
	}

	public override string Description
	{
		get
		{
			string description;
			if (this.OperationBackdoor.Empire == Gui.PlayerEmpire)
			{
				description = base.Description;
			}
			else
			{
				GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.OperationBackdoor.Empire);
				// Same rule as Title: the Unowned key variant with the owner's leader and faction
				// as argument.
				description = Gui.Localize(this.guiElement.Description + GuiHackingOperationBackdoor.UnownedSuffix, new object[] { guiEmpire.GetLeaderAndFaction(this.OperationBackdoor.Empire, false, true) });
			}
			return description;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "HackingOperationBackdoor";
		}
	}

	public string TooltipContent
	{
		get
		{
			return Gui.Localize("%HackingBackdoorClickToCancelDescription");
		}
	}

	public override string Category
	{
		get
		{
			return "CategoryHackingOperationBackdoor";
		}
	}

	public override Color Color
	{
		get
		{
			if (this.OperationBackdoor.Empire == Gui.PlayerEmpire)
			{
				// The player's own backdoors take the color registered for this category; others
				// use the owning empire's color.
				return Gui.GetColor(this.Category, false);
			}
			return this.OperationBackdoor.Empire.Color;
		}
	}

	public bool IsPreview
	{
		get
		{
			return false;
		}
	}

	public float ProcessingPowerAllocation
	{
		get
		{
			return this.OperationBackdoor.GetPropertyValue(SimulationProperties.HackingOperationBackdoor.ProcessingPowerAllocation);
		}
	}

	public int DurationTurns
	{
		get
		{
			// Turns before destruction serve as the duration; RemainingTurns returns -1 in every
			// case and its localization key is always empty.
			return this.OperationBackdoor.TurnsBeforeDestruction;
		}
	}

	public int RemainingTurns
	{
		get
		{
			return -1;
		}
	}

	public StaticString DurationLocalizationKey
	{
		get
		{
			// A negative count yields an empty key; zero or more uses the turns-before-destruction
			// title.
			if (this.OperationBackdoor.TurnsBeforeDestruction < 0)
			{
				return StaticString.Empty;
			}
			return GuiHackingOperationBackdoor.DestructionDurationLocalization;
		}
	}

	public StaticString RemainingTurnsLocalizationKey
	{
		get
		{
			return StaticString.Empty;
		}
	}

	public StaticString DefaultClass
	{
		get
		{
			return HackingOperationBackdoor.ClassDescriptorName;
		}
	}

	public GalaxyPosition GalaxyPosition
	{
		get
		{
			return this.OperationBackdoor.GameNode.GalaxyPosition;
		}
	}

	static GuiHackingOperationBackdoor()
	{
		GuiHackingOperationBackdoor.UnownedSuffix = "Unowned";
		GuiHackingOperationBackdoor.DestructionFailure = "BackdoorIsBeingDestroyedByOtherEmpire";
		GuiHackingOperationBackdoor.DestructionDurationLocalization = "%PanelFeatureTurnsBeforeBackdoorDestructionTitle";
	}

	public GuiHackingOperationBackdoor(HackingOperationBackdoor operationBackdoor) : base("HackingOperationBackdoor")
	{
		this.OperationBackdoor = operationBackdoor;
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		// Yields only the shared class descriptor of HackingOperationBackdoor, not one built from
		// this instance.
		yield return HackingOperationBackdoor.ClassDescriptor;
	}

	public bool IsVisible(Empire empire)
	{
		// Looks up visibility by the empire's Index, so the empire must not be null.
		return this.OperationBackdoor.Visibility[empire.Index];
	}

	public void Cancel()
	{
		Gui.GuiService.ShowMessage(Gui.Localize("%CancelHackingBackdoorConfirmation", new object[] { Gui.HighlightText(this.OperationBackdoor.GameNode.LocalizedName) }), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmCancel), "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
	}

	public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		// The allocation is looked up by its string name and rounded up (Ceil) before the
		// [processingPower] tag is added.
		float propertyValue = this.OperationBackdoor.GetPropertyValue("ProcessingPowerAllocation");
		return string.Format("{0}[processingPower]", Gui.FormatAmount(propertyValue, true, Gui.Rounding.Ceil, false, 1));
	}

	private void OnConfirmCancel(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			// The order names the backdoor by GUID and by its owner's empire index.
			OrderDestroyHackingOperationBackdoor orderDestroyHackingOperationBackdoor = new OrderDestroyHackingOperationBackdoor(this.OperationBackdoor.GUID, this.OperationBackdoor.Empire.Index, true);
			Gui.GetActivePlayerController().PostOrder(orderDestroyHackingOperationBackdoor);
		}
	}
}
