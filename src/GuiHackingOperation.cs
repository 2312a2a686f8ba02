/*
 * Wraps a HackingOperation for the GUI, exposing its failure reasons, remaining turns and two
 * progress ratios. Both ratios divide by the same total of required progress, summed over the
 * steps, with a step's share divided by its speed multiplier for the starting empire when that
 * multiplier is positive. DurationTurns mirrors RemainingTurns, and cancellability is passed
 * through to the operation.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;

public class GuiHackingOperation : GuiWrapper, IDurationProvider, IFailureInfosProvider
{
	/// <summary>
	/// A single reused list: each read of FailureInfos clears and refills it, so a list a caller
	/// kept from an earlier read changes on the next one.
	/// </summary>
	private List<FailureInfo> failureInfos = new List<FailureInfo>();

	public HackingOperation HackingOperation
	{
		get;
		private set;
	}

	public List<FailureInfo> FailureInfos
	{
		get
		{
			this.failureInfos.Clear();
			if (this.HackingOperation.IsOtherActionDelayingOutcome)
			{
				FailureInfo.Add(FailureFlags.AnotherHackingOutcomeIsBeingSelected, this.failureInfos);
			}
			if (this.HackingOperation.IsTraceDelayingOutcome)
			{
				FailureInfo.Add(FailureFlags.TraceOutcomeIsBeingSelectedAgainstThisOperation, this.failureInfos);
			}
			if (this.HackingOperation.IsTargetingInvalidMothership)
			{
				FailureInfo.Add(FailureFlags.TargetMothershipIsUnreachable, this.failureInfos);
			}
			// The operation's own cancellation failures are appended after the delaying and
			// targeting flags; the returned bool is ignored.
			this.HackingOperation.IsCancellable(this.failureInfos);
			return this.failureInfos;
		}
	}

	public int RemainingTurns
	{
		get
		{
			return this.HackingOperation.GetRemainingTurns();
		}
	}

	public float ProgressRatio
	{
		get
		{
			float stock = 0f;
			float requiredProgress = 0f;
			// Example: a step with stock 10 and required 20 at multiplier 2 adds 5 and 10, a step
			// with stock 5 and required 10 at multiplier 0 adds 5 and 10 unscaled, giving 10 / 20
			// = 0.5.
			for (int i = 0; i < this.HackingOperation.Steps.Length; i++)
			{
				HackingOperationStep hackingOperationStep = this.HackingOperation.Steps[i];
				float speedMultiplier = hackingOperationStep.GetSpeedMultiplier(this.HackingOperation.Start.Empire);
				// A zero or negative multiplier leaves the step unscaled, as if it were 1, so no
				// division by zero happens.
				if (speedMultiplier > 0f)
				{
					stock = stock + hackingOperationStep.Stock / speedMultiplier;
					requiredProgress = requiredProgress + hackingOperationStep.GetRequiredProgress(this.HackingOperation.Start.Empire) / speedMultiplier;
				}
				else
				{
					stock = stock + hackingOperationStep.Stock;
					requiredProgress = requiredProgress + hackingOperationStep.GetRequiredProgress(this.HackingOperation.Start.Empire);
				}
			}
			return stock / requiredProgress;
		}
	}

	public float NetProgress
	{
		get
		{
			float requiredProgress = 0f;
			for (int i = 0; i < this.HackingOperation.Steps.Length; i++)
			{
				HackingOperationStep hackingOperationStep = this.HackingOperation.Steps[i];
				float speedMultiplier = hackingOperationStep.GetSpeedMultiplier(this.HackingOperation.Start.Empire);
				if (speedMultiplier > 0f)
				{
					requiredProgress = requiredProgress + hackingOperationStep.GetRequiredProgress(this.HackingOperation.Start.Empire) / speedMultiplier;
				}
				else
				{
					requiredProgress = requiredProgress + hackingOperationStep.GetRequiredProgress(this.HackingOperation.Start.Empire);
				}
			}
			// The numerator comes from the empire at EmpireIndex, read through the property named
			// by NetProgressProperty, not from the step stocks; only the denominator matches
			// ProgressRatio.
			Empire empires = Gui.Game.Empires[this.HackingOperation.EmpireIndex];
			return empires.GetPropertyValue(this.HackingOperation.NetProgressProperty) / requiredProgress;
		}
	}

	public int DurationTurns
	{
		get
		{
			return this.RemainingTurns;
		}
	}

	public StaticString DurationLocalizationKey
	{
		get
		{
			return PanelFeatureDuration.DurationLocalization;
		}
	}

	public StaticString RemainingTurnsLocalizationKey
	{
		get
		{
			return PanelFeatureDuration.RemainingTurnsLocalization;
		}
	}

	public GuiHackingOperation(HackingOperation hackingOperation) : base("HackingOperation")
	{
		this.HackingOperation = hackingOperation;
	}

	/// <summary>
	/// The optional list is passed through unchanged, so callers that only need the answer can omit
	/// it.
	/// </summary>
	public bool IsCancellable(List<FailureInfo> failureInfos = null)
	{
		return this.HackingOperation.IsCancellable(failureInfos);
	}
}
