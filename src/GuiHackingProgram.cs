/*
 * Presents a hacking program for the GUI, either as a preview made from a HackingProgramDefinition
 * alone or as a running HackingProgram along with its definition. Most members branch on that:
 * without a program the wrapper is a preview, reports no failures or cost change and takes its
 * cost from the definition; with one it reads final and base processing power allocation from the
 * program. Timed definitions add durations scaled by the player's game speed multiplier. Category
 * comes from the definition's type or name, and Cancel posts a cancel order only after the player
 * confirms.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuiHackingProgram : GuiUnlock, IHackingProgramCostsProvider, IDurationProvider, IDescriptorEffectProvider, IDescriptorEffectSetProvider, IFailureInfosProvider, IProcessingPowerAllocationProvider, IFinalCostsProvider
{
	/// <summary>
	/// Null when the wrapper was built from a definition alone.
	/// </summary>
	public HackingProgram Program;

	public HackingProgramDefinition ProgramDefinition;

	/// <summary>
	/// Reused by FailureInfos, which clears it on each read.
	/// </summary>
	private List<FailureInfo> failureInfosCache = new List<FailureInfo>();

	public int DurationTurns
	{
		get
		{
			TimedHackingProgramDefinition programDefinition = this.ProgramDefinition as TimedHackingProgramDefinition;
			if (programDefinition != null)
			{
				// Example: a 5-turn duration with a speed multiplier of 1.5 gives 7.5, rounded up
				// to 8; non-timed definitions report 0.
				return Mathf.CeilToInt(Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier) * (float)programDefinition.Duration);
			}
			return 0;
		}
	}

	public int RemainingTurns
	{
		get
		{
			TimedHackingProgram program = this.Program as TimedHackingProgram;
			if (program != null)
			{
				return program.RemainingTurns;
			}
			// Without a running timed program the full scaled duration is reported as remaining.
			return this.DurationTurns;
		}
	}

	public StaticString DurationLocalizationKey
	{
		get
		{
			if (!(this.ProgramDefinition is TimedHackingProgramDefinition))
			{
				return StaticString.Empty;
			}
			return PanelFeatureDuration.DurationLocalization;
		}
	}

	public StaticString RemainingTurnsLocalizationKey
	{
		get
		{
			if (!(this.ProgramDefinition is TimedHackingProgramDefinition))
			{
				return StaticString.Empty;
			}
			return PanelFeatureDuration.RemainingTurnsLocalization;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "HackingProgram";
		}
	}

	public string TooltipContent
	{
		get
		{
			string localize = string.Empty;
			// A program that exists but is not yet allocated gets the pre-allocated line first.
			if (this.Program != null && !this.Program.IsAllocated)
			{
				localize = string.Concat(localize, Gui.Localize("%HackingProgramPreAllocatedDescription"));
			}
			// Previews offer no cancel hint, since there is no program yet that could be
			// cancelled.
			if (this.Program != null && this.Program.CanBeCancelled(null))
			{
				// The newline is added only when both lines are present.
				if (!string.IsNullOrEmpty(localize))
				{
					localize = string.Concat(localize, "\n");
				}
				localize = string.Concat(localize, Gui.Localize("%HackingProgramClickToCancelDescription"));
			}
			return localize;
		}
	}

	public override string Category
	{
		get
		{
			if (this.ProgramDefinition is DefenseHackingProgramDefinition)
			{
				return "CategoryDefensiveHackingProgram";
			}
			if (this.ProgramDefinition is OffenseHackingProgramDefinition)
			{
				return "CategoryOffensiveHackingProgram";
			}
			// Checked after the defense and offense types, so a definition of either type keeps
			// that category whatever its name.
			if (this.ProgramDefinition.Name == TimedHackingProgram.OperationCancellationMalusReference)
			{
				return "CategoryOperationCancellationMalus";
			}
			return "CategoryHackingProgram";
		}
	}

	public override string SubCategory
	{
		get
		{
			if (this.ProgramDefinition is DefenseHackingProgramDefinition)
			{
				return "CategoryDefensiveHackingProgram";
			}
			if (this.ProgramDefinition is OffenseHackingProgramDefinition)
			{
				return "CategoryOffensiveHackingProgram";
			}
			if (this.ProgramDefinition.Name == TimedHackingProgram.OperationCancellationMalusReference)
			{
				return "CategoryOperationCancellationMalus";
			}
			// Matches Category except that the fallback is empty; Color uses this value as its
			// color key.
			return string.Empty;
		}
	}

	public override bool DisplaySubCategoryString
	{
		get
		{
			return false;
		}
	}

	public StaticString DefaultClass
	{
		get
		{
			return this.ProgramDefinition.DefaultClass;
		}
	}

	public float ProcessingPowerAllocation
	{
		get
		{
			return this.ProgramDefinition.ProcessingPowerAllocation;
		}
	}

	public bool IsPreview
	{
		get
		{
			if (this.Program == null)
			{
				return true;
			}
			// A program that exists but is not allocated still counts as a preview.
			return !this.Program.IsAllocated;
		}
	}

	public override Color Color
	{
		get
		{
			// Unallocated programs are drawn grey; all others use the subcategory's color.
			if (this.Program != null && !this.Program.IsAllocated)
			{
				return Gui.GetColor(Gui.Colors.ColorCellGrey, false);
			}
			return Gui.GetColor(this.SubCategory, false);
		}
	}

	public GalaxyPosition GalaxyPosition
	{
		get
		{
			if (this.Program == null || this.Program.Target == null || !(this.Program.Target is IGameEntityWithGalaxyPosition))
			{
				// Zero when there is no program, no target, or a target without a galaxy position.
				return GalaxyPosition.Zero;
			}
			return (this.Program.Target as IGameEntityWithGalaxyPosition).GalaxyPosition;
		}
	}

	public List<FailureInfo> FailureInfos
	{
		get
		{
			this.failureInfosCache.Clear();
			if (this.Program == null)
			{
				return this.failureInfosCache;
			}
			// Only the program's cancellation failures are reported; the returned bool is ignored.
			this.Program.CanBeCancelled(this.failureInfosCache);
			return this.failureInfosCache;
		}
	}

	/// <summary>
	/// Chains to the definition constructor first, so ProgramDefinition is always the program's own
	/// Definition.
	/// </summary>
	public GuiHackingProgram(HackingProgram program) : this(program.Definition)
	{
		this.Program = program;
	}

	public GuiHackingProgram(HackingProgramDefinition programDefinition) : base(programDefinition)
	{
		this.ProgramDefinition = programDefinition;
	}

	public bool IsValid(Empire initiator, List<FailureInfo> failureInfos)
	{
		// Only the initiator and the failure list are given; the other arguments are null and
		// false.
		return this.ProgramDefinition.CanBeLaunched(initiator, null, null, false, failureInfos);
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.ProgramDefinition.GetDescriptors();
	}

	public List<DescriptorEffectSet> GetDescriptorSet(PanelFeatureEffectsSets.EffectSet demandedSet)
	{
		// Only the HackingProgram effect set is served; any other request logs an error and
		// returns null.
		if (demandedSet != PanelFeatureEffectsSets.EffectSet.HackingProgram)
		{
			Gui.LogError("A HackingProgramDefinition cannot provide '{0}' descriptor sets.", new object[] { demandedSet });
			return null;
		}
		return this.ProgramDefinition.GetDescriptorSet(demandedSet);
	}

	public float GetCostAlteration(ICostResolutionContext costResolutionContext)
	{
		if (this.Program == null)
		{
			return 0f;
		}
		float propertyValue = this.Program.GetPropertyValue(SimulationProperties.HackingProgram.FinalProcessingPowerAllocation);
		float single = this.Program.GetPropertyValue(SimulationProperties.HackingProgram.BaseProcessingPowerAllocation);
		// Final minus base allocation, 0 without a program. Example: base 4 and final 3 give -1, a
		// reduction.
		return propertyValue - single;
	}

	public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		float propertyValue = 0f;
		Color labelVariable;
		if (this.Program != null)
		{
			float costAlteration = this.GetCostAlteration(costResolutionContext);
			// Zero keeps the label color, a reduction shows green and an increase red; the -1
			// above would be green.
			if (costAlteration == 0f)
			{
				labelVariable = Gui.GetColor(Gui.Colors.LabelVariable, false);
			}
			else if (costAlteration <= 0f)
			{
				labelVariable = Gui.ColorPositiveGreen;
			}
			else
			{
				labelVariable = Gui.ColorNegativeRed;
			}
			propertyValue = this.Program.GetPropertyValue(SimulationProperties.HackingProgram.FinalProcessingPowerAllocation);
		}
		else
		{
			// A preview whose definition has no positive allocation shows no cost text at all.
			if (this.ProgramDefinition.ProcessingPowerAllocation <= 0f)
			{
				return string.Empty;
			}
			labelVariable = Gui.GetColor(Gui.Colors.LabelVariable, false);
			propertyValue = this.ProgramDefinition.ProcessingPowerAllocation;
		}
		// The amount is rounded up (Ceil) and colored before the [processingPower] tag is added.
		return string.Format("{0}[processingPower]", Gui.ColorizeText(Gui.FormatAmount(propertyValue, true, Gui.Rounding.Ceil, false, 1), labelVariable));
	}

	public void Cancel()
	{
		// Program must not be null here; when it cannot be cancelled nothing is shown.
		if (this.Program.CanBeCancelled(null))
		{
			Gui.GuiService.ShowMessage(Gui.Localize("%CancelHackingProgramConfirmation"), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmCancel), "%MessageBoxConfirmationTitle", "%MessageBoxOkTitle", "%MessageBoxCancelTitle", null);
		}
	}

	private void OnConfirmCancel(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			// Posted only on Ok; the order names the program by GUID.
			OrderCancelHackingProgram orderCancelHackingProgram = new OrderCancelHackingProgram(this.Program.GUID, false);
			Gui.GetActivePlayerController().PostOrder(orderCancelHackingProgram);
		}
	}
}
