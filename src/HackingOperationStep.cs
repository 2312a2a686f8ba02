/*
 * Base for a hacking operation step tied to one galaxy node position. It persists the position, a
 * finished flag and a stock value. After loading, LoadGame resolves the position to the game node
 * and fetches the hacking service. A newly created step can instead be given its node directly
 * through Bind. Release drops those references. Subclasses report, per empire, the progress a step
 * needs and the speed at which progress is made.
 */
#region Using Directives

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

#endregion

public abstract class HackingOperationStep : ISerializable
{
    #region Fields

    /// <summary>
    /// Set in LoadGame and cleared in Release. The members shown here do not read it otherwise.
    /// </summary>
    private IHackingService hackingService;

    #endregion

    #region Constructors

    /// <summary>
    /// Only the position is stored. GameNode stays null until LoadGame or Bind runs.
    /// </summary>
    public HackingOperationStep(NodePosition position)
    {
        this.Position = position;
    }

    /// <summary>
    /// Leaves Position at its default, so serialization or Bind must supply it.
    /// </summary>
    public HackingOperationStep()
    {
    }

    #endregion

    #region Properties

    public NodePosition Position { get; private set; }

    /// <summary>
    /// Not serialized: rebuilt from Position by LoadGame, or set by Bind.
    /// </summary>
    public GameNode GameNode { get; private set; }

    public bool IsFinished { get; set; }

    public float Stock { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Each SerializeAttribute call returns the value to keep, so the same code both writes and
    /// reads these three values.
    /// </summary>
    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.Position = serializer.SerializeAttribute<NodePosition>("Position", this.Position);
        this.IsFinished = serializer.SerializeAttribute<bool>("IsFinished", this.IsFinished);
        this.Stock = serializer.SerializeAttribute<float>("Stock", this.Stock);
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }

    /// <summary>
    /// Performs things after serialization is complete.
    /// </summary>
    /// <param name="game">
    /// The game.
    /// </param>
    public virtual void LoadGame(Game game)
    {
        hackingService = Services.GetService<IHackingService>();
        Game.AssertNotNull(hackingService);

        // Binds the game node with our internals.
        this.GameNode = game.Galaxy.GetGameNode(this.Position);
        // A position that no longer maps to a galaxy node trips this assertion.
        Game.AssertNotNull(this.GameNode);
    }

    /// <summary>
    /// Sets Position and GameNode together without a galaxy lookup, so the two stay consistent.
    /// </summary>
    public void Bind(GameNode gameNode)
    {
        this.Position = gameNode.NodePosition;
        this.GameNode = gameNode;
    }

    public virtual void Release()
    {
        hackingService = null;
        this.GameNode = null;
    }

    /// <summary>
    /// The empire-specific speed at which this step's required progress is covered.
    /// </summary>
    public abstract float GetSpeedMultiplier(Empire empire);

    /// <summary>
    /// Total progress this step needs. In the move step this is the node distance.
    /// </summary>
    public abstract float GetRequiredProgress(Empire empire);
    #endregion
}
