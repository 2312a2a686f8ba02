/*
 * Runs the arena as a simulation entity that owns extra effect areas created from the encounter
 * arena's additional entities. Ignite is a coroutine that copies the obstacles, initializes the
 * base entity, builds and registers the areas, loads battle actions and only then sets ignited.
 * The phase methods forward to the areas only while ignited is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public class BattleSimulationArena : BattleSimulationEntity
{
	#region Fields

	/// <summary>
	/// Gates the phase forwarding; it is set at the end of Ignite and cleared in PhaseEnd once
	/// Status is no longer Normal.
	/// </summary>
	protected bool ignited;

	private List<BattleSimulationEntity> additionalEntities = new List<BattleSimulationEntity>();

	#endregion

	#region Properties

	public List<EncounterObstacleDefinition> Obstacles { get; private set; }

	#endregion

	#region Methods

	public IEnumerator Ignite(BattleSimulation simulation, EncounterArena referenceArena)
	{
		if (referenceArena == null)
		{
			throw new ArgumentNullException("referenceArena");
		}

		this.Obstacles = referenceArena.ArenaDefinition.Obstacles;

		base.Initialize(simulation, referenceArena);

		// The nested enumerator is yielded, so the caller's coroutine runner must drive it to
		// completion before the battle actions are added.
		yield return this.BuildAdditionalSimulationEntities(simulation, referenceArena.AdditionalEntities);

		this.BattleActions = new List<BattleActionDefinition>(); 

		var battleActions = referenceArena.GetBattleActions();
		foreach(var battleAction in battleActions)
		{
			this.AddBattleAction(battleAction);
		}

		base.PostInitialize();

		this.ignited = true;
		yield break;
	}

    public override void PhaseStart(BattleSimulation simulation)
    {
        if (!this.ignited)
        {
            return;
        }

        for (int i = 0; i < this.additionalEntities.Count; i++)
        {
            this.additionalEntities[i].PhaseStart(simulation);
        }
    }

    public override void PhaseUpdate(BattleSimulation simulation)
    {
        // Destruction is updated before the ignited check, so it still runs after PhaseEnd has
        // cleared ignited.
        if (this.Status == EncounterEntityStatus.Destroyed)
        {
            base.UpdateDestruction(simulation);
        }

        if (!this.ignited)
        {
            return;
        }
		
		for (int i = 0; i < this.additionalEntities.Count; i++)
		{
			this.additionalEntities[i].PhaseUpdate(simulation);
		}
	}

    public override void PhaseEnd(BattleSimulation simulation)
    {
        if (!this.ignited)
        {
            return;
        }

        for (int i = 0; i < this.additionalEntities.Count; i++)
		{
            this.additionalEntities[i].PhaseEnd(simulation);
		}

		if (this.Status != EncounterEntityStatus.Normal)
		{
			this.ignited = false;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}

		// The child areas are disposed and the list emptied only when disposing is true, and
		// disposed is set only on that path as well.
		base.Dispose(disposing);
		if (disposing)
		{
			for (int i = 0; i < this.additionalEntities.Count; i++)
			{
                this.additionalEntities[i].Dispose();
			}

            this.additionalEntities.Clear();
            this.disposed = true;
		}
	}

	private IEnumerator BuildAdditionalSimulationEntities(BattleSimulation simulation, ReadOnlyCollection<EncounterEntity> entities)
	{
		for (int i = 0; i < entities.Count; i++)
		{
			// Only EncounterEffectArea entries become simulation areas; any other entity type is
			// skipped. Each area is fully ignited before it is added, parented and registered.
			var additionalEffectArea = entities[i] as EncounterEffectArea;
			if (additionalEffectArea != null)
			{
				var simulationArea = new BattleSimulationEffectArea();
				yield return simulationArea.Ignite(simulation, additionalEffectArea);
				this.additionalEntities.Add(simulationArea);

                this.AddChild(simulationArea);
				simulation.Register(simulationArea);
			}
		}

        this.Refresh(false);
    }

	#endregion
}
