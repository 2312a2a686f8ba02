/*
 * Runs a star system action for a fixed number of turns, scaled by the owning empire's game speed
 * multiplier. On initialization it fixes EndTurn and reveals the system's traitors if the system
 * sees them. At each turn start it terminates once EndTurn is reached. EndTurn is saved as an
 * attribute, and the action cannot be cancelled.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class TimedSystemTraitorsAction : StarSystemAction
{
    public TimedSystemTraitorsAction(ulong entityActionID, TimedSystemTraitorsActionDefinition definition, ColonizedStarSystem initiator)
        : base(entityActionID, definition, initiator, null)
    {
    }

    public TimedSystemTraitorsAction()
        : base()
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

        // EndTurn is stored under the "EndTurn" attribute so a loaded action keeps its deadline.
        this.EndTurn = serializer.SerializeAttribute("EndTurn", this.EndTurn);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
    }

    public int EndTurn { get; private set; }

    /// <summary>
    /// Turns left until EndTurn, counted from the current turn; it is 0 when no end-turn service is
    /// available.
    /// </summary>
    public int RemainingTurns
    {
        get
        {
            IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
            if (endTurnService == null)
            {
                return 0;
            }

            return this.EndTurn - endTurnService.Turn;
        }
    }

    public TimedSystemTraitorsActionDefinition TimedSystemTraitorsSystemActionDefinition
    {
        get
        {
            return this.Definition as TimedSystemTraitorsActionDefinition;
        }
    }

    public override void ClientBeginTurn()
    {
        base.ClientBeginTurn();

        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        Game.AssertNotNull(endTurnService);
        int turn = endTurnService.Turn;

        // Termination happens on the turn equal to EndTurn or on any later turn.
        if (turn < this.EndTurn)
        {
            return;
        }

        this.TerminateAction();
    }

    public override bool CanBeCancelled()
    {
        return false;
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();

        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        Game.AssertNotNull(endTurnService);

        float gameSpeedModifier = this.ColonizedStarSystem.Empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        // The duration is scaled by game speed and rounded up: a duration of 5 with multiplier 1.5
        // gives 8, so an action started on turn 10 ends at turn 18.
        int durationModified = Mathf.CeilToInt((float)this.TimedSystemTraitorsSystemActionDefinition.Duration * gameSpeedModifier);

        this.EndTurn = endTurnService.Turn + durationModified;

        // Traitors are revealed only when the system's SeesTraitors property is at least 1.
        if (this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SeesTraitors) >= 1)
        {
            this.ColonizedStarSystem.RevealAllTraitors(false);
        }
    }
}
