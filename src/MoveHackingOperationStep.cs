/*
 * A hacking step that moves from a start node to a goal node. The goal is the base step's node, so
 * Position holds the end position. The distance between the two nodes, and whether a warp link
 * joins them, are cached either in LoadGame or in the two-node Bind. GetRequiredProgress returns
 * that distance. GetSpeedMultiplier reads the empire's warp or non-warp hacking speed according to
 * the cached link type.
 */
#region Using Directives

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Simulation;

#endregion

/// <summary>
/// Describes a move hacking operation step from <see cref="Start"/> to <see cref="Goal"/>.
/// </summary>
public class MoveHackingOperationStep : HackingOperationStep, ISerializable
{
    #region Fields

    /// <summary>
    /// Neither cached value is serialized. Both stay zero or false until LoadGame or Bind computes
    /// them from Start and Goal.
    /// </summary>
    private float distance;
    private bool hasWarp;

    #endregion

    #region Constructors

    /// <summary>
    /// The end position goes to the base class, so the base Position and GameNode describe the
    /// goal.
    /// </summary>
    public MoveHackingOperationStep(NodePosition startPosition, NodePosition endPosition)
        : base(endPosition)
    {
        this.StartPosition = startPosition;
    }

    public MoveHackingOperationStep()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Resolved from StartPosition in LoadGame, or set directly by Bind.
    /// </summary>
    private GameNode Start { get; set; }

    /// <summary>
    /// The goal is the base class GameNode.
    /// </summary>
    private GameNode Goal { get { return GameNode; } }

    public NodePosition StartPosition { get; private set; }

    #endregion

    #region Methods

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        // StartPosition is stored next to the base attributes. The Start node itself is rebuilt on
        // load.
        this.StartPosition = serializer.SerializeAttribute<NodePosition>("StartPosition", this.StartPosition);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
    }

    public override void LoadGame(Game game)
    {
        // The base call resolves Goal first, and the distance and link checks below depend on it.
        base.LoadGame(game);
        this.Start = game.Galaxy.GetGameNode(this.StartPosition);
        Game.AssertNotNull(this.Start);

        this.distance = this.Start.GetDistance(this.Goal);
        var link = this.Start.GetLink(this.Goal);
        // A missing link is not a WarpLink, so it counts as non-warp.
        this.hasWarp = link is WarpLink;
    }

    public void Bind(GameNode start, GameNode goal)
    {
        // Binds the base to the goal before the start node is set, so Goal is available for the
        // distance and link lookups.
        this.Bind(goal);
        this.StartPosition = start.NodePosition;
        this.Start = start;

        distance = this.Start.GetDistance(this.Goal);
        var link = this.Start.GetLink(this.Goal);
        this.hasWarp = link is WarpLink;
    }

    public override float GetSpeedMultiplier(Empire empire)
    {
        if (hasWarp)
        {
            // Warp and non-warp moves read different empire properties, so the same distance can
            // take different times.
            return empire.GetPropertyValue(SimulationProperties.Empire.HackingWarpSpeed);
        }

        return empire.GetPropertyValue(SimulationProperties.Empire.HackingNonWarpSpeed);
    }

    public override float GetRequiredProgress(Empire empire)
    {
        // The distance alone sets the required progress, whatever the empire.
        return distance;
    }

    public override string ToString()
    {
        // Formats the Start and Goal nodes, which are null before LoadGame or Bind.
        return string.Format("MoveHackingStep({0}->{1})", Start, Goal);
    }

    #endregion
}
