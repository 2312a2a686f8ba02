/*
 * Mirrors one encounter group inside a battle simulation. Ignite builds a simulation flotilla for
 * each active reference flotilla and a citadel for each reference citadel, registers them with the
 * simulation and subscribes to flotilla status events. The simulation then drives PhaseStart,
 * PhaseUpdate and PhaseEnd, which the group forwards to its flotillas and citadels while adding
 * and removing the current phase's descriptors around each phase. Play status modifiers chosen by
 * the group's play status are switched on per phase for this group, for the other groups, or both,
 * and are tracked in a list so they can be switched off later. The group's own status is derived
 * from its flotillas through the event handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class BattleSimulationGroup : BattleSimulationEntity
{
    #region Fields
    /// <summary>
    /// Set only when Ignite has run to its end, and cleared in PhaseUpdate once the group is fully
    /// destroyed; while false, PhaseStart, PhaseUpdate and PhaseEnd return at once.
    /// </summary>
    private bool ignited = false;
    /// <summary>
    /// Modifiers currently applied to this group, whether started by this group or by another group
    /// with OtherGroups scope; ActivatePlayStatusModifier refuses duplicates, so each modifier
    /// appears at most once.
    /// </summary>
    private List<EncounterPlayStatusModifierDefinition> activePlayStatusModifiers = new List<EncounterPlayStatusModifierDefinition>();
    #endregion

    #region Constructors
    /// <summary>
    /// Both arrays stay null until Ignite fills them.
    /// </summary>
    public BattleSimulationGroup()
    {
        Flotillas = null;
        Citadels = null;
    }
    #endregion

    #region Properties
    public BattleSimulationCitadel[] Citadels { get; private set; }
    public BattleSimulationFlotilla[] Flotillas { get; private set; }
    public EncounterGroupRole Role { get; private set; }
    public EncounterPlayDefinition PlayDefinition { get; private set; }
    public EncounterPlayStatusTags PlayStatus { get; private set; }

	/// <summary>
	/// Only the flotillas are exposed as sub-entities; citadels are added as children through
	/// AddChild but are not listed here.
	/// </summary>
	public override IEnumerable<IEncounterEntity> SubEntities
	{
        get
        {
            return Flotillas;
        }
    }

    /// <summary>
    /// Set at the first phase from the fighter squadron count; the public setter lets code outside
    /// this class change it.
    /// </summary>
    public int FightersWithOffensiveStanceRemainingCount { get; set; }

    public int FightersWithDefensiveStanceRemainingCount { get; set; }
	#endregion

    #region Methods
    /// <summary>
    /// Because this is an iterator, the null check and every other step run only when the returned
    /// enumerator is advanced, not when Ignite is called. It yields each child's own Ignite
    /// enumerator, plus a null after each flotilla, so ignition can be spread over several steps.
    /// </summary>
    public IEnumerator Ignite(BattleSimulation simulation, EncounterGroup referenceGroup)
    {
        if (referenceGroup == null)
        {
            throw new ArgumentNullException("referenceGroup");
        }

        this.Initialize(simulation, referenceGroup);

        this.Role = referenceGroup.Role;
        this.PlayDefinition = referenceGroup.PlayDefinition;
        this.PlayStatus = referenceGroup.PlayStatus;

        #region Battle Actions
        this.BattleActions = new List<BattleActionDefinition>();
        foreach (BattleActionDefinition battleAction in referenceGroup.GetBattleActions())
        {
            AddBattleAction(battleAction);
        }
        #endregion

        #region Flotillas
        // The first pass counts active flotillas so the array is sized exactly; inactive reference
        // flotillas get no simulation counterpart, e.g. 5 reference flotillas with 2 inactive give
        // an array of 3.
        int flotillasCount = 0;
        for (int indexFlotilla = 0; indexFlotilla < referenceGroup.Flotillas.Length; indexFlotilla++)
        {
            if (!referenceGroup.Flotillas[indexFlotilla].IsActiveInEncounter)
            {
                continue;
            }

            flotillasCount++;
        }
        this.Flotillas = new BattleSimulationFlotilla[flotillasCount];

        // The second pass fills the array with its own index, so the simulation index and the
        // reference index differ once an inactive flotilla has been skipped.
        int flotillaIndex = 0;
        for (int indexFlotilla = 0; indexFlotilla < referenceGroup.Flotillas.Length; indexFlotilla++)
        {
            if (!referenceGroup.Flotillas[indexFlotilla].IsActiveInEncounter)
            {
                continue;
            }

            this.Flotillas[flotillaIndex] = new BattleSimulationFlotilla();
            yield return this.Flotillas[flotillaIndex].Ignite(simulation, referenceGroup.Flotillas[indexFlotilla], this);
            // Status and destruction events from every flotilla feed the group's own status;
            // Dispose detaches these handlers again.
            this.Flotillas[flotillaIndex].StatusChanged += new EventHandler<BattleSimulationEntityStatusChangedEventArgs>(BattleSimulationFlotilla_StatusChanged);
            this.Flotillas[flotillaIndex].DestructionComplete += new EventHandler<BattleSimulationEntityDestructionCompleteEventArgs>(BattleSimulationFlotilla_DestructionComplete);
            simulation.Register(this.Flotillas[flotillaIndex]);
            this.AddChild(this.Flotillas[flotillaIndex]);

            flotillaIndex++;
            yield return null;
        }
        #endregion

        #region Citadels
        // Citadels have no activity filter: every reference citadel becomes one, and unlike
        // flotillas there is no null yield between them.
        int citadelCount = referenceGroup.Citadels.Count;
        this.Citadels = new BattleSimulationCitadel[citadelCount];
        int indexCitadel = 0;
        while (indexCitadel < referenceGroup.Citadels.Count)
        {
            this.Citadels[indexCitadel] = new BattleSimulationCitadel();
            yield return this.Citadels[indexCitadel].Ignite(simulation, referenceGroup.Citadels[indexCitadel], this);
            this.AddChild(this.Citadels[indexCitadel]);
            simulation.Register(this.Citadels[indexCitadel]);

            ++indexCitadel;
        }
        #endregion

        // ignited is set only after Refresh and PostInitialize, so phase calls that arrive
        // mid-ignition are ignored.
        this.Refresh(false);
        this.PostInitialize();

        this.ignited = true;
        yield break;
    }

    /// <summary>
    /// Yields every ship of every flotilla in array order, with no status check; enumeration is
    /// lazy, so Flotillas is read only when the result is enumerated.
    /// </summary>
    public IEnumerable<BattleSimulationShip> GetActiveShips()
    {
        for (int flotillaIndex = 0; flotillaIndex < this.Flotillas.Length; flotillaIndex++)
        {
            BattleSimulationFlotilla flotilla = this.Flotillas[flotillaIndex];
            for (int shipIndex = 0; shipIndex < flotilla.Ships.Length; shipIndex++)
            {
                yield return flotilla.Ships[shipIndex];
            }
        }
    }

    public override void PhaseStart(BattleSimulation simulation)
    {
        if (!this.ignited)
        {
            return;
        }

        // Phase descriptors added here are removed again in PhaseEnd for the same
        // CurrentPhaseDefinition.
        foreach (SimulationDescriptor descriptor in simulation.CurrentPhaseDefinition.GetDescriptors())
        {
            this.AddDescriptor(descriptor, false);
        }

        // The fighter stance split is computed once, at the first phase. For example, 7 fighter
        // squadrons with an offensive ratio of 0.4 give RoundToInt(2.8) = 3 offensive and 7 - 3 =
        // 4 defensive, so the two counts always add up to the squadron count.
        if (simulation.CurrentPhaseIndex == 0)
        {
            int fightersCount = this.GetSquadronsCountFromType(SquadronModuleDefinition.SquadronType.Fighter);
            this.FightersWithOffensiveStanceRemainingCount = Mathf.RoundToInt((float)fightersCount * this.GetPropertyValue(SimulationProperties.EncounterGroup.FightersWithOffensiveStanceRatio));
            this.FightersWithDefensiveStanceRemainingCount = fightersCount - this.FightersWithOffensiveStanceRemainingCount;
        }

        this.Refresh(false);

        for (int indexFlotilla = 0; indexFlotilla < this.Flotillas.Length; indexFlotilla++)
        {
            this.Flotillas[indexFlotilla].PhaseStart(simulation);
        }

        for (int index = 0; index < this.Citadels.Length; index++)
        {
            this.Citadels[index].PhaseStart(simulation);
        }
    }

    public override void PhaseUpdate(BattleSimulation simulation)
    {
        if (this.ignited == false)
        {
            return;
        }

        for (int indexFlotilla = 0; indexFlotilla < this.Flotillas.Length; indexFlotilla++)
        {
            this.Flotillas[indexFlotilla].PhaseUpdate(simulation);
        }

        for (int index = 0; index < this.Citadels.Length; index++)
        {
            this.Citadels[index].PhaseUpdate(simulation);
        }

        // Checked after the children update, so the group stops on the same update in which its
        // destruction finishes; later phase calls then return early.
        if (this.HasBeenFullyDestroyed == true)
        {
            this.ignited = false;
        }
    }

    public override void PhaseEnd(BattleSimulation simulation)
    {
        if (!this.ignited)
        {
            return;
        }

        for (int childIndex = 0; childIndex < this.Flotillas.Length; childIndex++)
        {
            this.Flotillas[childIndex].PhaseEnd(simulation);
        }

        for (int index = 0; index < this.Citadels.Length; index++)
        {
            this.Citadels[index].PhaseEnd(simulation);
        }

        // Children end their phase first; only then are the phase descriptors added in PhaseStart
        // removed.
        foreach (SimulationDescriptor descriptor in simulation.CurrentPhaseDefinition.GetDescriptors())
        {
            this.RemoveDescriptor(descriptor);
        }

        this.Refresh(false);
    }

    /// <summary>
    /// Returns the largest value, among flotillas due to spawn in the next phase, of
    /// OrderOfAppearance × delayBetweenFlotillas plus the flotilla's own spawning duration. For
    /// example, orders 0 and 2 with a delay of 1.5 and durations 4 and 2 give 4 and 5, so 5 is
    /// returned; with no such flotilla it returns 0. Unlike SpawnFlotillas, it adds no
    /// arrivalDelay.
    /// </summary>
    public double GetSpawningDuration(BattleSimulation simulation, double delayBetweenFlotillas, BattleSimulation.ShipSpawnParameters shipSpawnParameters)
    {
        double maxDuration = 0d;

        for (int indexFlotilla = 0; indexFlotilla < this.Flotillas.Length; indexFlotilla++)
        {
            if (this.Flotillas[indexFlotilla].Status == EncounterEntityStatus.Inactive)
            {
                continue;
            }

            // Only flotillas whose SpawnPhaseIndex is the phase after the current one take part;
            // SpawnFlotillas uses the same filter, so both agree on which flotillas spawn.
            if (this.Flotillas[indexFlotilla].SpawnPhaseIndex != simulation.CurrentPhaseIndex + 1)
            {
                continue;
            }

            double delay = this.Flotillas[indexFlotilla].OrderOfAppearance * delayBetweenFlotillas;
            double duration = this.Flotillas[indexFlotilla].GetSpawningDuration(shipSpawnParameters);
            duration += delay;

            if (duration > maxDuration)
            {
                maxDuration = duration;
            }
        }

        return maxDuration;
    }

    public void SpawnFlotillas(BattleSimulation simulation, double arrivalDelay, double delayBetweenFlotillas, BattleSimulation.ShipSpawnParameters shipSpawnParameters, double spawnEndTime)
    {
        for (int indexFlotilla = 0; indexFlotilla < this.Flotillas.Length; indexFlotilla++)
        {
            if (this.Flotillas[indexFlotilla].Status == EncounterEntityStatus.Inactive)
            {
                continue;
            }

            if (this.Flotillas[indexFlotilla].SpawnPhaseIndex != simulation.CurrentPhaseIndex + 1)
            {
                continue;
            }

            // For example, OrderOfAppearance 2, delayBetweenFlotillas 1.5 and arrivalDelay 3 give
            // a globalDelay of 6.
            double globalDelay = this.Flotillas[indexFlotilla].OrderOfAppearance * delayBetweenFlotillas + arrivalDelay;
            // Defenders get an instruction end time of 0; other roles end at globalDelay plus
            // ShipArrivalDuration, and the same defender flag is passed on to SpawnShips.
            bool defendingFleet = this.Role == EncounterGroupRole.Defender;
            double endTime = 0d;
            if (!defendingFleet)
            {
                endTime = globalDelay + shipSpawnParameters.ShipArrivalDuration;
            }
            // The spawn instruction is recorded before the ships spawn and is stamped with the
            // current simulation time.
            EncounterReportInstruction_FlotillaSpawn spawnFlotillaInstruction = new EncounterReportInstruction_FlotillaSpawn(simulation.CurrentTime, this.Flotillas[indexFlotilla], endTime);
            simulation.AddInstruction(spawnFlotillaInstruction);

            this.Flotillas[indexFlotilla].SpawnShips(simulation, globalDelay, shipSpawnParameters, spawnEndTime, defendingFleet);
        }
    }

    /// <summary>
    /// Without a PlayDefinition nothing happens at all: no modifier is applied, nothing is
    /// forwarded to the flotillas and there is no refresh.
    /// </summary>
    public void ActivatePlayStatusModifierForPhase(BattleSimulation simulation, int phaseIndex)
    {
        if (this.PlayDefinition != null)
        {
            // Only modifiers listed for the group's current PlayStatus and due to start at
            // phaseIndex are applied; a modifier carrying both scope flags goes to this group and
            // to every other group.
            foreach (EncounterPlayStatusModifierDefinition modifier in this.PlayDefinition.GetModifiersByStatus(this.PlayStatus))
            {
                if (!modifier.MustBeStartedAtPhase(phaseIndex))
                {
                    continue;
                }

                if ((modifier.ScopeTags & EncounterPlayStatusModifierDefinition.ApplicationScopeTags.SameGroup) == EncounterPlayStatusModifierDefinition.ApplicationScopeTags.SameGroup)
                {
                    this.ActivatePlayStatusModifier(simulation, modifier);
                }

                if ((modifier.ScopeTags & EncounterPlayStatusModifierDefinition.ApplicationScopeTags.OtherGroups) == EncounterPlayStatusModifierDefinition.ApplicationScopeTags.OtherGroups)
                {
                    for (int indexGroup = 0; indexGroup < simulation.Groups.Length; indexGroup++)
                    {
                        // The reference comparison skips this group, so only the SameGroup flag
                        // decides whether the modifier applies here.
                        if (simulation.Groups[indexGroup] == this)
                        {
                            continue;
                        }

                        simulation.Groups[indexGroup].ActivatePlayStatusModifier(simulation, modifier);
                    }
                }
            }

            for (int indexFlotilla = 0; indexFlotilla < this.Flotillas.Length; indexFlotilla++)
            {
                // Flotillas receive the group's PlayStatus and choose their own modifiers for the
                // phase.
                this.Flotillas[indexFlotilla].ActivatePlayStatusModifierForPhase(simulation, phaseIndex, this.PlayStatus);
            }

            this.Refresh(false);
        }
    }

    /// <summary>
    /// Unlike activation there is no PlayDefinition check, because this works from the list of
    /// modifiers actually applied to this group.
    /// </summary>
    public void DeactivatePlayStatusModifierAfterPhase(BattleSimulation simulation, int phaseIndex)
    {
        // Walks backwards because DeactivatePlayStatusModifier removes the current entry, which
        // keeps the indices of entries not yet visited valid.
        for (int i = this.activePlayStatusModifiers.Count - 1; i >= 0; i--)
        {
            if (this.activePlayStatusModifiers[i].MustBeEndedAfterPhase(phaseIndex))
            {
                // Other groups drop the modifier from their own lists;
                // DeactivatePlayStatusModifier returns early for groups that do not hold it.
                if ((this.activePlayStatusModifiers[i].ScopeTags & EncounterPlayStatusModifierDefinition.ApplicationScopeTags.OtherGroups) == EncounterPlayStatusModifierDefinition.ApplicationScopeTags.OtherGroups)
                {
                    for (int indexGroup = 0; indexGroup < simulation.Groups.Length; indexGroup++)
                    {
                        if (simulation.Groups[indexGroup] == this)
                        {
                            continue;
                        }

                        simulation.Groups[indexGroup].DeactivatePlayStatusModifier(simulation, this.activePlayStatusModifiers[i]);
                    }
                }

                // Last, as it removes the element at i from the list.
                if ((this.activePlayStatusModifiers[i].ScopeTags & EncounterPlayStatusModifierDefinition.ApplicationScopeTags.SameGroup) == EncounterPlayStatusModifierDefinition.ApplicationScopeTags.SameGroup)
                {
                    this.DeactivatePlayStatusModifier(simulation, this.activePlayStatusModifiers[i]);
                }
            }
        }

        for (int indexFlotilla = 0; indexFlotilla < this.Flotillas.Length; indexFlotilla++)
        {
            this.Flotillas[indexFlotilla].DeactivatePlayStatusModifierAfterPhase(simulation, phaseIndex);
        }

        this.Refresh(false);
    }

    /// <summary>
    /// The instruction and the stored start time share the container's LastInstructionStartTime, so
    /// destruction begins at the start of the last recorded instruction.
    /// </summary>
    protected override void Destroy(IEncounterReportInstructionsContainer instructionsContainer)
    {
        // Création de l'instruction de destruction
        var destructionInstruction = new EncounterReportInstruction_Destruction(instructionsContainer.LastInstructionStartTime, this, DestructionDuration);
        instructionsContainer.AddInstruction(destructionInstruction);
        this.destructionStartTime = instructionsContainer.LastInstructionStartTime;

        this.SetStatus(EncounterEntityStatus.Destroyed, destructionInstruction, true);
    }

    /// <summary>
    /// Left empty: the group has no destruction of its own to advance, and completion is reported
    /// from BattleSimulationFlotilla_DestructionComplete instead.
    /// </summary>
    protected override void UpdateDestruction(BattleSimulation simulation)
    {
    }

    /// <summary>
    /// Handlers are removed before each flotilla is disposed, and the slots and arrays are nulled
    /// so the children can no longer be reached from this group.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (this.disposed == true)
        {
            return;
        }
        base.Dispose(disposing);

        if (disposing)
        {
            this.PlayDefinition = null;
            this.activePlayStatusModifiers.Clear();

            if (this.Flotillas != null)
            {
                for (int i = 0; i < this.Flotillas.Length; i++)
                {
                    this.Flotillas[i].StatusChanged -= this.BattleSimulationFlotilla_StatusChanged;
                    this.Flotillas[i].DestructionComplete -= this.BattleSimulationFlotilla_DestructionComplete;
                    this.Flotillas[i].Dispose();
                    this.Flotillas[i] = null;
                }

                this.Flotillas = null;
            }

            if (this.Citadels != null)
            {
                for (int index = 0; index < this.Citadels.Length; index++)
                {
                    this.Citadels[index].Dispose();
                    this.Citadels[index] = null;
                }

                this.Citadels = null;
            }

            this.disposed = true;
        }
    }

    /// <summary>
    /// Duplicate activations are ignored, so a modifier that reaches this group both through
    /// SameGroup and through another group's OtherGroups scope is applied once. One report
    /// instruction is recorded and passed with each descriptor, and the modifier's battle actions
    /// are registered for this group in the simulation.
    /// </summary>
    private void ActivatePlayStatusModifier(BattleSimulation simulation, EncounterPlayStatusModifierDefinition playModifier)
    {
        if (this.activePlayStatusModifiers.Contains(playModifier))
        {
            return;
        }

        this.activePlayStatusModifiers.Add(playModifier);

        EncounterReportInstruction_PlayStatusModifier instruction = new EncounterReportInstruction_PlayStatusModifier(simulation.CurrentTime, this, playModifier.StatusTags, EncounterReportInstruction_PlayStatusModifier.ModifierAction.Add);
        simulation.AddInstruction(instruction);

        foreach (SimulationDescriptor descriptor in playModifier.GetDescriptors())
        {
            this.AddDescriptor(descriptor, instruction);
        }

        foreach (BattleActionDefinition battleAction in playModifier.GetBattleActions())
        {
            simulation.RegisterBattleActionForEntity(this, battleAction);
        }
    }

    /// <summary>
    /// Returns early when the modifier is not active here, so descriptors and battle actions are
    /// undone only for modifiers this group actually holds; otherwise it mirrors
    /// ActivatePlayStatusModifier with a Remove instruction.
    /// </summary>
    private void DeactivatePlayStatusModifier(BattleSimulation simulation, EncounterPlayStatusModifierDefinition playModifier)
    {
        if (!this.activePlayStatusModifiers.Remove(playModifier))
        {
            return;
        }

        EncounterReportInstruction_PlayStatusModifier instruction = new EncounterReportInstruction_PlayStatusModifier(simulation.CurrentTime, this, playModifier.StatusTags, EncounterReportInstruction_PlayStatusModifier.ModifierAction.Remove);
        simulation.AddInstruction(instruction);

        foreach (SimulationDescriptor descriptor in playModifier.GetDescriptors())
        {
            this.RemoveDescriptor(descriptor, instruction);
        }

        foreach (BattleActionDefinition battleAction in playModifier.GetBattleActions())
        {
            simulation.UnregisterBattleActionForEntity(this, battleAction);
        }
    }

    /// <summary>
    /// Counts squadron modules of the given type across every module of every section of every ship
    /// in all flotillas; the as cast skips modules that are not BattleSimulationModule_Squadron.
    /// </summary>
    private int GetSquadronsCountFromType(SquadronModuleDefinition.SquadronType type)
    {
        int squadronsCount = 0;

        for (int indexFlotilla = 0; indexFlotilla < this.Flotillas.Length; indexFlotilla++)
        {
            BattleSimulationFlotilla flotilla = this.Flotillas[indexFlotilla];
            for (int indexShip = 0; indexShip < flotilla.Ships.Length; indexShip++)
            {
                BattleSimulationShip ship = flotilla.Ships[indexShip];
                for (int indexSection = 0; indexSection < ship.Sections.Length; indexSection++)
                {
                    BattleSimulationShipSection section = ship.Sections[indexSection];
                    for (int indexModule = 0; indexModule < section.Modules.Length; indexModule++)
                    {
                        BattleSimulationModule_Squadron module = section.Modules[indexModule] as BattleSimulationModule_Squadron;
                        if (module == null)
                        {
                            continue;
                        }

                        if (module.SquadronModuleDefinition.Type == type)
                        {
                            squadronsCount++;
                        }
                    }
                }
            }
        }

        return squadronsCount;
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Recomputes the group status from all flotillas rather than from the sender. Starting at
    /// Destroyed, it keeps the lowest status value found, so the group is destroyed only when no
    /// flotilla reports a value below Destroyed; otherwise the group takes that lowest value.
    /// </summary>
    private void BattleSimulationFlotilla_StatusChanged(object sender, BattleSimulationEntityStatusChangedEventArgs args)
    {
        EncounterEntityStatus status = EncounterEntityStatus.Destroyed;
        for (int flotillaIndex = 0; flotillaIndex < this.Flotillas.Length; flotillaIndex++)
        {
            if (this.Flotillas[flotillaIndex].Status < status)
            {
                status = this.Flotillas[flotillaIndex].Status;
            }
        }

        if (status == EncounterEntityStatus.Destroyed)
        {
            this.Destroy(args.InstructionsContainer);
        }
        else
        {
            this.SetStatus(status, args.InstructionsContainer, args.RaisedEvent);
        }
    }

    /// <summary>
    /// Inactive flotillas are ignored. Group destruction completes only when every other flotilla
    /// reports HasBeenFullyDestroyed, so the last one to finish triggers OnDestructionComplete.
    /// </summary>
    private void BattleSimulationFlotilla_DestructionComplete(object sender, BattleSimulationEntityDestructionCompleteEventArgs args)
    {
        bool hasFlotillaBeingDestroyed = false;
        for (int flotillaIndex = 0; flotillaIndex < this.Flotillas.Length; flotillaIndex++)
        {
            if (this.Flotillas[flotillaIndex].Status == EncounterEntityStatus.Inactive)
            {
                continue;
            }

            if (!this.Flotillas[flotillaIndex].HasBeenFullyDestroyed)
            {
                hasFlotillaBeingDestroyed = true;
                break;
            }
        }

        if (!hasFlotillaBeingDestroyed)
        {
            this.OnDestructionComplete(args.InstructionsContainer);
        }
    }
    #endregion
}
