/*
 * Moves a probe along a straight line from where it stands on the client to a target galaxy
 * position over a scheduled departure and arrival time, in the same way as the projectile flight.
 * When the flight ends, the probe is placed at the target and one unit of its remaining lifetime
 * is used. If the lifetime is used up, visibility is refreshed and the probe is destroyed.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class MoveToProbeAction : EntityAction, ISerializable
{
    //this is the departure position
    private GalaxyPosition departure;

    public MoveToProbeAction(ulong entityActionID, MoveToProbeActionDefinition definition, Probe probe, EntityActionContext_GalaxyPosition context)
        : base(entityActionID, definition, probe, context)
    {
    }

    protected MoveToProbeAction()
    {
    }

    public override bool SkipSerialization
    {
        get
        {
            return false;
        }
    }

    public Probe Probe
    {
        get
        {
            return this.Initiator as Probe;
        }
    }

    /// <summary>
    /// The time at which the probe starts to move.
    /// </summary>
    public double DepartureTime { get; set; }

    /// <summary>
    /// The expected time of arrival of the probe.
    /// </summary>
    public double ArrivalTime { get; set; }

    public MoveToProbeActionDefinition MoveToProbeActionDefinition
    {
        get
        {
            return this.Definition as MoveToProbeActionDefinition;
        }
    }

    public EntityActionContext_GalaxyPosition Context_GalaxyPosition
    {
        get
        {
            return this.Context as EntityActionContext_GalaxyPosition;
        }
    }

    public static readonly StaticString ActionDefinitionReference = "MoveToProbeAction";

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        writer.Write(this.DepartureTime);
        writer.Write(this.ArrivalTime);
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        this.DepartureTime = reader.ReadDouble();
        this.ArrivalTime = reader.ReadDouble();
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.departure = serializer.SerializeAttribute<GalaxyPosition>("Departure", this.departure);
        // After a load, ArrivalTime is set just behind the current game time, so the next update
        // finalizes the probe at its target.
        if (serializer.Mode == Serializer.SerializationMode.LoadGame)
        {
            this.ArrivalTime = Game.Time - 1;
        }
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
    }

    /// <summary>
    /// Example: Game.Time 10, delay 1, Start true, duration 4 gives DepartureTime 11 and
    /// ArrivalTime 15. A non-Start context also adds the turn-begin estimate to both times.
    /// </summary>
    public override bool ServerInitialize()
    {
        if (!base.ServerInitialize())
        {
            return false;
        }

        this.DepartureTime = Game.Time + this.MoveToProbeActionDefinition.DepartureDelayInSecondsWithModifier;
        if (!this.Context_GalaxyPosition.Start)
        {
            this.DepartureTime += this.MoveToProbeActionDefinition.TurnBeginEstimatedDurationInSeconds;
        }

        this.ArrivalTime = this.DepartureTime + this.MoveToProbeActionDefinition.DurationInSecondsWithModifier;
        return true;
    }

    /// <summary>
    /// The flight is cut short at the end of the turn, so finalize always places the probe on its
    /// target.
    /// </summary>
    public override void ClientEndTurn()
    {
        base.ClientEndTurn();
        this.TerminateAction();
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();
        this.departure = this.Probe.GalaxyPosition;

        this.Probe.OnStartMove();
    }

    /// <summary>
    /// The probe is moved to the target before its lifetime is checked, so even a probe about to be
    /// destroyed ends at the target.
    /// </summary>
    protected override void ClientFinalize()
    {
        // unity object management
        this.Probe.UpdateMove(this.Context_GalaxyPosition.Position);
        this.Probe.OnStopMove();

        // Pre-decrement: the value drops before it is compared, so a probe with a lifetime of 2
        // survives one arrival and is destroyed on the second.
        if (--this.Probe.RemainingLifetime <= 0)
        {
            IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
            // Visibility is refreshed before the probe is destroyed.
            visibilityService.ForceRefresh(0, false);

            DepartmentOfDefense departementOfDefense = this.Probe.Empire.GetAgency<DepartmentOfDefense>();
            Game.AssertNotNull(departementOfDefense);
            departementOfDefense.DestroyProbe(this.Probe);
        }
        base.ClientFinalize();
    }

    /// <summary>
    /// Arrival is tested first, which also stops a zero-duration flight from dividing by zero.
    /// Example: departure 11, arrival 15, Game.Time 12 gives ratio 0.25, a quarter of the way to
    /// the target.
    /// </summary>
    protected override void ClientUpdate()
    {
        base.ClientUpdate();
        if (this.ArrivalTime <= Game.Time)
        {
            this.TerminateAction();
        }
        else if (this.DepartureTime > Game.Time)
        {
            return;
        }
        else
        {
            float ratio = (float)((Game.Time - this.DepartureTime) / (this.ArrivalTime - this.DepartureTime));
            this.Probe.UpdateMove(this.departure + (this.Context_GalaxyPosition.Position - this.departure) * ratio);
        }
    }
}
