/*
 * Wraps an outpost action definition for display, optionally tied to a running action and the
 * colonized star system that owns it. Duration and costs are evaluated against the player empire
 * or a given cost context. Failure reasons come from asking the definition whether the system can
 * execute it. Remaining turns exist only when a running action was supplied.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiOutpostAction : GuiWrapper, IFinalCostsProvider, IDescriptorEffectProvider, IDurationProvider, IFailureInfosProvider
{
	public GuiOutpostAction(OutpostActionDefinition definition, ColonizedStarSystem system) : base(definition.Name)
	{
		this.Definition = definition;
		this.ColonizedStarSystem = system;
	}

	/// <summary>
	/// Built from a running action; the initiator becomes the system only when it is a
	/// ColonizedStarSystem, otherwise the system is null.
	/// </summary>
	public GuiOutpostAction(OutpostAction action) : this(action.OutpostActionDefinition, action.Initiator as ColonizedStarSystem)
	{
		this.Action = action;
	}

	public override string Category
	{
		get
		{
			return "CategoryOutpostAction";
		}
	}

	public override string TooltipClass
	{
		get
		{
			return "OutpostAction";
		}
	}

	public Cyrotor.StaticString DefaultClass
	{
		get
		{
			return OutpostActionDefinition.ReadOnlyDefaultClass;
		}
	}

	public int DurationTurns
	{
		get
		{
			return this.Definition.GetDuration(Gui.PlayerEmpire);
		}
	}

	public Cyrotor.StaticString DurationLocalizationKey
	{
		get
		{
			return PanelFeatureDuration.DurationLocalization;
		}
	}

	public Cyrotor.StaticString RemainingTurnsLocalizationKey
	{
		get
		{
			return PanelFeatureDuration.RemainingTurnsLocalization;
		}
	}

	public int RemainingTurns
	{
		get
		{
            // Turns left are the action's end turn minus the current turn, e.g. end 12 at turn 9
            // gives 3; a wrapper made from a bare definition has no action and reports -1.
            if (this.Action != null)
			{
                IEndTurnService service = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
                return this.Action.EndTurn - service.Turn;
			}
            else
            {
                return -1;
            }
			
		}
	}

	public List<FailureInfo> FailureInfos
	{
		get
		{
			// A new list is built on every read and filled by CanBeExecuted, so an empty list
			// means no failure was reported.
			var results = new List<FailureInfo>();
			this.Definition.CanBeExecuted(this.ColonizedStarSystem, results, null);
			return results;
		}
	}

	protected OutpostActionDefinition Definition { get; set; }

	protected OutpostAction Action { get; set; }

	protected ColonizedStarSystem ColonizedStarSystem { get; set; }

	public virtual string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		// The cast yields null when the context is not a star system; that null still goes to the
		// interpreter-variable generation, while the full context goes to the cost formatter.
		ColonizedStarSystem colonizedStarSystem = costResolutionContext as ColonizedStarSystem;
		return Gui.FormatCosts(this.Definition, costResolutionContext, this.Definition.GenerateInterpreterVariablesForCostEvaluation(colonizedStarSystem), null, 1f, null, Gui.Rounding.None);
	}

    public System.Collections.Generic.IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.Definition.GetDescriptors();
    }

}
