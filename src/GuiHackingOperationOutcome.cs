/*
 * Presents one hacking outcome definition for the GUI while it is bound to a HackingOperation.
 * Bind attaches an operation and settles SelectedParameter, and Unbind clears the operation again.
 * CheckOutcomeStatus decides validity and visibility from the definition's Hidden flag, the target
 * type and whether the operation is finalized, refilling a failure cache that Description then
 * formats. Description also adds the outcome level, the definition's own text, and warnings for a
 * blackout on the player's system and for an unknown minor relation.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuiHackingOperationOutcome : GuiWrapper
{
	/// <summary>
	/// Compared with this wrapper's Name, which the constructor takes from the definition, to
	/// detect the blackout outcome.
	/// </summary>
	public static readonly StaticString HackingOperationOutcomeBlackout;

	private HackingOperation hackingOperation;

	private HackingOperationOutcomeDefinition outcomeDefinition;

	/// <summary>
	/// Set by Bind; null when the definition offers no parameters at all. CheckOutcomeStatus uses
	/// it, and IsValid falls back to it when no parameter is given.
	/// </summary>
	public StaticString SelectedParameter;

	/// <summary>
	/// Cleared and refilled by every CheckOutcomeStatus call, including the one Description makes.
	/// </summary>
	private List<FailureInfo> failureInfosCache = new List<FailureInfo>();

	private List<StaticString> parametersCache = new List<StaticString>();

	public HackingOperation HackingOperation
	{
		get
		{
			return this.hackingOperation;
		}
	}

	public override string Description
	{
		get
		{
			string description = base.Description;
			Gui.AssertNotNull(this.hackingOperation);
			Gui.AssertNotNull(this.outcomeDefinition);
			// Levels are stored from zero and shown from one, so Level 0 displays as 1.
			description = string.Concat(description, string.Format("\n{0}: {1}", Gui.Localize("%ShipStatLevelTitle"), Gui.HighlightText((this.outcomeDefinition.Level + 1).ToString())));
			string outcomeDescription = this.outcomeDefinition.GetDescription(this.hackingOperation);
			if (!string.IsNullOrEmpty(outcomeDescription))
			{
				description = string.Concat(description, "\n", outcomeDescription);
			}
			bool unusedIsValid = false;
			bool unusedIsVisible = false;
			// Called only to refresh failureInfosCache for the formatting below; both results are
			// discarded.
			this.CheckOutcomeStatus(out unusedIsValid, out unusedIsVisible, true);
			// Set definitions get no failure lines appended.
			if (!(this.outcomeDefinition is HackingOperationOutcomeSetDefinition))
			{
				description = Gui.FormatFailureInfos(description, this.failureInfosCache, Gui.Rounding.None);
			}
			if (this.Name == GuiHackingOperationOutcome.HackingOperationOutcomeBlackout)
			{
				IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
				Game.AssertNotNull(service);
				ColonizedStarSystem colonizedStarSystem = null;
				// The warning appears only if the starting empire has a colonized system at the
				// target node's position and that system is not in the Lost state.
				if (service.TryGetValue(this.hackingOperation.Start.Empire, this.hackingOperation.TargetNode.NodePosition, out colonizedStarSystem) && colonizedStarSystem.State != StarSystemState.Lost)
				{
					description = string.Concat(description, "\n\n", Gui.HighlightText(Gui.Localize(string.Concat("%Failure", FailureFlags.ActionWillCauseBlackoutOnYourSystem, "Description"))));
				}
			}
			HackingOperationOutcomeMinorRelationTemporaryEffectDefinition hackingOperationOutcomeMinorRelationTemporaryEffectDefinition = this.outcomeDefinition as HackingOperationOutcomeMinorRelationTemporaryEffectDefinition;
			if (hackingOperationOutcomeMinorRelationTemporaryEffectDefinition != null && hackingOperationOutcomeMinorRelationTemporaryEffectDefinition.WarnIfMinorUnknown)
			{
				ColonizedStarSystem targetSystem = this.HackingOperation.Target as ColonizedStarSystem;
				if (targetSystem != null && targetSystem.Empire is MinorEmpire)
				{
					// The relation is read from the minor empire's side towards the player's
					// empire.
					MinorDiplomaticRelation diplomaticRelation = targetSystem.Empire.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(Gui.PlayerEmpire) as MinorDiplomaticRelation;
					if (diplomaticRelation != null && diplomaticRelation.State.Name == DiplomaticRelationState.Names.Minor.Unknown)
					{
						description = string.Concat(description, "\n\n", Gui.ColorizeText(Gui.Localize("%HackingOperationOutcomeMinorRelationUnknownWarningDescription"), Gui.GetColor("Warning", false)));
					}
				}
			}
			return description;
		}
	}

	public StaticString ParameterTooltipClass
	{
		get
		{
			return this.outcomeDefinition.ParameterTooltipClass;
		}
	}

	static GuiHackingOperationOutcome()
	{
		GuiHackingOperationOutcome.HackingOperationOutcomeBlackout = "HackingOperationOutcomeBlackout";
	}

	public GuiHackingOperationOutcome(HackingOperationOutcomeDefinition outcomeDefinition) : base(outcomeDefinition.Name)
	{
		this.outcomeDefinition = outcomeDefinition;
	}

	public void Bind(HackingOperation hackingOperation)
	{
		this.hackingOperation = hackingOperation;
		// Definitions that never use a parameter leave SelectedParameter as it was.
		if (this.outcomeDefinition.MayUseParameter)
		{
			this.parametersCache.Clear();
			this.outcomeDefinition.FillAvailableParameters(hackingOperation.Start.Empire, hackingOperation.GetColonyOrTarget(), this.parametersCache);
			// The operation's stored parameter is kept only if it is still offered and still
			// valid. Example: stored B with [A, C] offered falls to GetFirstValidParameter over
			// [A, C]; with nothing offered the selection becomes null.
			if (!this.parametersCache.Contains(hackingOperation.SelectedOutcomeParameter) || !this.outcomeDefinition.IsValid(hackingOperation, hackingOperation.SelectedOutcomeParameter, null))
			{
				if (this.parametersCache.Count <= 0)
				{
					this.SelectedParameter = null;
				}
				else
				{
					this.SelectedParameter = this.outcomeDefinition.GetFirstValidParameter(hackingOperation, this.parametersCache);
				}
			}
			else
			{
				this.SelectedParameter = hackingOperation.SelectedOutcomeParameter;
			}
		}
	}

	public void CheckOutcomeStatus(out bool isValid, out bool isVisible, bool checkParameter = true)
	{
		this.failureInfosCache.Clear();
		// Checks run in a fixed order: hidden definition, unsuitable or missing target, then
		// finalized or not.
		if (this.outcomeDefinition.Hidden)
		{
			isValid = false;
			isVisible = false;
		}
		else if (!this.IsOperationTargetValid())
		{
			isValid = false;
			isVisible = false;
		}
		else if (!this.hackingOperation.IsFinalized)
		{
			// With checkParameter false the definition is validated with a null parameter instead
			// of the selected one.
			isValid = this.outcomeDefinition.IsValid(this.hackingOperation, (checkParameter ? this.SelectedParameter : null), this.failureInfosCache);
			// An invalid outcome stays visible unless its failures include the Discard flag.
			isVisible = !FailureInfo.ContainsFlag(ConstructionFlags.Discard, this.failureInfosCache);
		}
		else
		{
			// Once finalized, only the outcome the operation selected is valid and visible; every
			// other outcome is hidden.
			isValid = (this.hackingOperation.SelectedOutcomeDefinitionName != this.outcomeDefinition.Name ? false : true);
			isVisible = isValid;
		}
	}

	public void FillAvailableParameters(List<StaticString> parameters, out StaticString tooltipClass)
	{
		Gui.AssertNotNull(this.outcomeDefinition);
		if (!this.outcomeDefinition.MayUseParameter)
		{
			tooltipClass = null;
			return;
		}
		Gui.AssertNotNull(this.hackingOperation);
		if (!this.IsOperationTargetValid())
		{
			tooltipClass = null;
			return;
		}
		tooltipClass = this.ParameterTooltipClass;
		// The error is logged but the method still fills the parameters and returns the empty
		// class.
		if (StaticString.IsNullOrEmpty(tooltipClass))
		{
			Game.LogError("Could not resolve type '{0}'", new object[] { this.outcomeDefinition.GetType() });
		}
		this.outcomeDefinition.FillAvailableParameters(this.hackingOperation.Start.Empire, this.hackingOperation.GetColonyOrTarget(), parameters);
	}

	/// <summary>
	/// A null bound operation counts as invalid. The StarSystemNode rule skips SpecialNode targets,
	/// which are governed only by CanTargetSpecialNodes.
	/// </summary>
	private bool IsOperationTargetValid()
	{
		if (this.HackingOperation == null)
		{
			return false;
		}
		IHackingOperationTarget colonyOrTarget = this.hackingOperation.GetColonyOrTarget();
		if (!this.outcomeDefinition.CanTargetColonizedStarSystems && colonyOrTarget is ColonizedStarSystem)
		{
			return false;
		}
		if (!this.outcomeDefinition.CanTargetSpecialNodes && colonyOrTarget is SpecialNode)
		{
			return false;
		}
		if (!this.outcomeDefinition.CanTargetStarSystemNodes && colonyOrTarget is StarSystemNode && !(colonyOrTarget is SpecialNode))
		{
			return false;
		}
		if (!this.outcomeDefinition.CanTargetBackdoors && colonyOrTarget is HackingOperationBackdoor)
		{
			return false;
		}
		return true;
	}

	public void Unbind()
	{
		this.hackingOperation = null;
	}

	public bool IsValid(StaticString parameter = null, List<FailureInfo> failureInfos = null)
	{
		// An unbound or finalized operation is rejected with the Discard flag added to the
		// failures.
		if (this.hackingOperation == null || this.hackingOperation.IsFinalized)
		{
			FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
			return false;
		}
		Gui.AssertNotNull(this.outcomeDefinition);
		// An explicit parameter takes precedence; null falls back to SelectedParameter.
		return this.outcomeDefinition.IsValid(this.hackingOperation, parameter ?? this.SelectedParameter, failureInfos);
	}
}
