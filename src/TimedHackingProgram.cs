/*
 * Hacking program that runs for a fixed number of turns and cannot be cancelled. ClientInitialize
 * turns the definition's Duration into an absolute target turn, scaled by the initiator's game
 * speed. ClientBeginTurn terminates the program through the hacking service once that turn is
 * reached. The target turn is saved, and the end-turn service obtained in LoadGame is needed by
 * RemainingTurns and ClientBeginTurn.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class TimedHackingProgram : HackingProgram
{
    public static readonly StaticString OperationCancellationMalusReference = "OperationCancellationMalusProgram";

    private IEndTurnService endTurnService;

    /// <summary>
    /// Absolute turn at which the program ends; it stays -1 until ClientInitialize sets it or a
    /// saved value is restored.
    /// </summary>
    private int targetTurn = -1;

    public TimedHackingProgram(GameEntityGUID guid, TimedHackingProgramDefinition definition, Empire initiator, IHackingProgramTarget target, HackingProgramContext context)
        : base(guid, definition, initiator, target, context)
    {
    }

    protected TimedHackingProgram()
    {
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.targetTurn = serializer.SerializeAttribute("TargetTurn", this.targetTurn);
    }

    public int RemainingTurns
    {
        // Becomes zero or negative once the target turn is reached.
        get { return this.targetTurn - this.endTurnService.Turn; }
    }

    public override bool LoadGame(Game game)
    {
        if (!base.LoadGame(game))
        {
            return false;
        }

        this.endTurnService = Services.GetService<IEndTurnService>();
        Game.AssertNotNull(this.endTurnService);
        return true;
    }

    public override bool CanBeCancelled(List<FailureInfo> failureInfos = null)
    {
        // Always refuses, and records CannotCancelTimedProgram for callers that pass a list.
        FailureInfo.Add(FailureFlags.CannotCancelTimedProgram, failureInfos);
        return false;
    }

    protected override void Dispose(bool disposing)
    {
        if (this.endTurnService != null)
            this.endTurnService = null;
        base.Dispose(disposing);
    }

    public override void ClientInitialize()
    {
        base.ClientInitialize();
        TimedHackingProgramDefinition timedHackingProgramDefinition = this.Definition as TimedHackingProgramDefinition;
        Game.AssertNotNull(timedHackingProgramDefinition);
        Game.AssertNotNull(this.Initiator);
        float gameSpeedMultiplicator = this.Initiator.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        Game.AssertNotNull(this.endTurnService);
        // Example: Duration 3 with a multiplier of 1.5 gives CeilToInt(4.5) = 5, so a program
        // started at turn 10 ends at turn 15.
        this.targetTurn = this.endTurnService.Turn + Mathf.CeilToInt(timedHackingProgramDefinition.Duration * gameSpeedMultiplicator);
    }

    public override void ClientBeginTurn()
    {
        base.ClientBeginTurn();
        if (this.endTurnService.Turn >= this.targetTurn)
        {
            HackingService.TerminateHackingProgram(this);
        }
    }
}
