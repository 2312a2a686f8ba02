/*
 * Runs a queued construction on a colonized star system that adds a score modifier to one politics
 * of the system's council populations. The value comes from a formula in the definition, evaluated
 * with the number of turns the action has run. That count is saved and goes up at each client end
 * turn, and the modifier is recomputed at load and at end turn, then forced to zero at finalize.
 * At each turn start a failed cancel-prerequisite check cancels the queued construction. A
 * termination request from the department of industry for the same construction terminates and
 * executes the action.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

  public class PropagandaSystemAction : StarSystemAction
  {
    private static readonly StaticString ReadOnlyPoliticsScoreModifierFormat = (StaticString) "PopulationPoliticalAction{0}";
    private static readonly StaticString ReadOnlyPoliticsScoreModifierCategory = (StaticString) "PopulationPoliticalAction";
    /// <summary>
    /// One interpreter context is shared by all instances and cleared before each evaluation, so no
    /// variable carries over between calls.
    /// </summary>
    private static InterpreterContext politicalScoreGainInterpreterContext;
    private DepartmentOfIndustry departmentOfIndustry;
    private int duration;

    public PropagandaSystemAction(ulong entityActionID, EntityActionDefinition definition, ColonizedStarSystem initiator, EntityActionContext_ConstructionInQueue context)
      : base(entityActionID, definition, initiator, (EntityActionContext) context)
    {
    }

    public PropagandaSystemAction()
    {
    }

    public override bool SkipSerialization
    {
      get
      {
        return false;
      }
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
      base.SerializeAttributes(serializer, versionProvider);
      this.duration = serializer.SerializeAttribute<int>("Duration", this.duration);
    }

    /// <summary>
    /// Registers the duration as the formula's Duration variable and returns the formula's result;
    /// if evaluation throws, the error is logged and 0 is returned.
    /// </summary>
    public static float ComputePoliticalScoreGain(PropagandaSystemActionDefinition definition, int duration)
    {
      if (PropagandaSystemAction.politicalScoreGainInterpreterContext == null)
        PropagandaSystemAction.politicalScoreGainInterpreterContext = new InterpreterContext();
      else
        PropagandaSystemAction.politicalScoreGainInterpreterContext.Clear();
      lock (PropagandaSystemAction.politicalScoreGainInterpreterContext)
      {
          PropagandaSystemAction.politicalScoreGainInterpreterContext.Register((StaticString) "Duration", (object) duration);
          try
          {
              return (float)Interpreter.Execute(definition.PoliticsScoreGainFormulaTokens, PropagandaSystemAction.politicalScoreGainInterpreterContext);
          }
          catch (Exception ex)
          {
              Diagnostics.LogError("An exception has been raised while executing the PoliticsUnlockThreshold formula : {0}", new object[]
              {
                    ex.ToString()
              });
          }
      }

      return 0f;
    }

    public PropagandaSystemActionDefinition PropagandaSystemActionDefinition
    {
      get
      {
        return this.Definition as PropagandaSystemActionDefinition;
      }
    }

    public EntityActionContext_ConstructionInQueue Context_ConstructionInQueue
    {
      get
      {
        return this.Context as EntityActionContext_ConstructionInQueue;
      }
    }

    private bool NeedToBeInterrupted
    {
      get
      {
        var prerequisiteProvider = (IPrerequisiteProvider)this.Definition;
        // True when the definition's prerequisites fail under the Cancel flag for this system,
        // which triggers cancellation at the next turn start.
        return !PrerequisiteHelper.CheckPrerequisites(this.ColonizedStarSystem, prerequisiteProvider, ConstructionFlags.Cancel);
      }
    }

    public override bool Load()
    {
      if (!base.Load())
        return false;
      this.departmentOfIndustry = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
      // The handler is attached only when the empire has a department of industry, and Release
      // detaches it under the same condition.
      if (this.departmentOfIndustry != null)
        this.departmentOfIndustry.RequestConstructionQueueEntityActionsTermination += new DepartmentOfIndustry.ConstructionEventHandler(this.DepartmentOfIndustry_RequestConstructionQueueEntityActionsTermination);
      this.RefreshPoliticalScoreGain(new float?());
      return true;
    }

    public override void Release()
    {
      if (this.departmentOfIndustry != null)
      {
        this.departmentOfIndustry.RequestConstructionQueueEntityActionsTermination -= new DepartmentOfIndustry.ConstructionEventHandler(this.DepartmentOfIndustry_RequestConstructionQueueEntityActionsTermination);
        this.departmentOfIndustry = (DepartmentOfIndustry) null;
      }
      base.Release();
    }

    public override void ClientEndTurn()
    {
      base.ClientEndTurn();
      // Refresh runs before the increment and evaluates duration + 1; a fresh action at 0
      // evaluates Duration 1 at Load and at its first end turn, then 2 at the next end turn.
      this.RefreshPoliticalScoreGain(new float?());
      ++this.duration;
    }

    public override void ClientBeginTurn()
    {
      base.ClientBeginTurn();
      if (!this.NeedToBeInterrupted)
        return;
      this.departmentOfIndustry.ClientCancelConstruction(this.Context_ConstructionInQueue.Construction, this.Context_ConstructionInQueue.Construction.ConstructionContext.StockLocation);
    }

    protected override void ClientFinalize()
    {
      // Forcing 0 sets this action's modifier to zero before finalization proceeds.
      this.RefreshPoliticalScoreGain(new float?(0.0f));
      base.ClientFinalize();
    }

    private void RefreshPoliticalScoreGain(float? forceValue = new float?())
    {
      // Without a politics definition no population is touched, whatever the formula gives.
      if (this.PropagandaSystemActionDefinition.PoliticsDefinition == null)
        return;
      float politicalScoreGain = forceValue.HasValue ? forceValue.Value : PropagandaSystemAction.ComputePoliticalScoreGain(this.PropagandaSystemActionDefinition, this.duration + 1);
      foreach (KeyValuePair<StaticString, global::Population> keyValuePair in this.ColonizedStarSystem.CouncilPopulationsByAffinity)
      {
        var populationStarSystem = keyValuePair.Value as PopulationStarSystem;
        Diagnostics.Assert(populationStarSystem != null);
        for (int index = 0; index < populationStarSystem.ActivePolitics.Count; ++index)
        {
          global::PopulationActivePolitics populationActivePolitics = populationStarSystem.ActivePolitics[index];
          // The modifier key is built from the definition name, so repeated refreshes by the same
          // definition write to the same key.
          if (populationActivePolitics.Politics == this.PropagandaSystemActionDefinition.PoliticsDefinition)
            populationActivePolitics.SetScoreModifier((StaticString) string.Format((string) PropagandaSystemAction.ReadOnlyPoliticsScoreModifierFormat, (object) this.Definition.Name), PropagandaSystemAction.ReadOnlyPoliticsScoreModifierCategory, politicalScoreGain, true);
        }
      }
    }

    private void DepartmentOfIndustry_RequestConstructionQueueEntityActionsTermination(object sender, Construction construction)
    {
      // Requests for other constructions are ignored; only the construction this action was queued
      // for ends it.
      if (!(construction.GUID == this.Context_ConstructionInQueue.Construction.GUID))
        return;
      this.TerminateAction();
      this.ClientExecute();
    }
  }
