/*
 * Models a probe that an empire places on a galaxy node to give it vision and fog-of-war reveal
 * around that node, backed by a simulation object whose properties supply its vision range and
 * strength. The main constructor builds it directly from a node. The parameterless constructor and
 * the Serialize methods rebuild it from saved GUIDs, and Load must then run to re-link the live
 * node and empire. Node and probe refer to each other: Load registers the probe in the node's
 * per-empire probe table and Dispose removes it. The dirty flags and FogOfWarDiffData are set here
 * for the visibility system to consume.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;

/// <summary>
/// Represents a single sensor drone in space, which can detect other entities in the galaxy.
/// </summary>
[SerializationVersion(1)]
public class DetectionProbe : SimulationObjectWrapper, IGalaxyEntityMappingOverride, IVisibleEntity, IGameEntityWithVision, IGameEntityWithGalaxyPosition, IGameEntity, IVisionEntity, IFogOfWarProviderEntity, IEmpireProvider
{
    #region Private Fields
    /// <summary>
    /// Used both as the descriptor key in BuildSimulationObject and as the mapping name returned by
    /// TryResolve, so the two stay in step.
    /// </summary>
    private static readonly StaticString SimulationClass = "ClassDetectionProbe";
    /// <summary>
    /// Kept apart from Node because only the GUID is serialized; Load turns it back into a
    /// GameNode.
    /// </summary>
    private GameEntityGUID nodeGUID;
    #endregion

    #region Constructors

    public DetectionProbe(GameEntityGUID guid, Empire empire, GameNode node)
        : base(string.Format("DetectionProbe#{0}", (object)guid))
    {
        this.Empire = empire;
        this.GUID = guid;
        this.Node = node;
        this.nodeGUID = node.GUID;

        Game game = (Game)Game.GetGame();
        Game.AssertNotNull(game);
        int empiresCount = game.EmpiresCount;
        // The visibility state is sized by the game's empire count at creation time.
        this.Visibility = new EntityVisibility(empiresCount);

        this.BuildSimulationObject();
    }

    /// <summary>
    /// Leaves every field unset; serialization and then Load must fill them before use.
    /// </summary>
    protected DetectionProbe()
    {
    }

    #endregion

    #region ISerializable Overrides

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        // Only the node GUID is written, not the node itself, which Load resolves later.
        this.nodeGUID = serializer.SerializeAttribute<GameEntityGUID>("NodeGUID", this.nodeGUID);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        this.GalaxyPosition = serializer.SerializeElement<GalaxyPosition>("GalaxyPosition", this.GalaxyPosition);
        this.Visibility = serializer.SerializeElement<EntityVisibility>("Visibility", this.Visibility);
        this.VisionActive = serializer.SerializeElement<bool>("VisionActive", this.VisionActive);
        this.FogOfWarActive = serializer.SerializeElement<bool>("FogOfWarActive", this.FogOfWarActive);

        uint versionNumber = versionProvider.GetVersionNumber();
        // Saves older than version 1 lack these properties, so their base values are set to 0 to
        // give them a defined starting value.
        if (versionNumber < 1)
        {
            // New properties introduced in this serialization version
            this.SimulationObject.SetPropertyBaseValue(SimulationProperties.DetectionProbe.VisionRange, 0);
            this.SimulationObject.SetPropertyBaseValue(SimulationProperties.DetectionProbe.VisionStrength, 0);
        }
    }

    #endregion

    #region IEmpireProvider Members

    public Empire Empire { get; private set; }

    public int EmpireIndex
    {
        get
        {
            if (this.Empire == null)
            {
                // -1 marks a probe with no empire, which happens after Dispose clears Empire.
                return -1;
            }

            return this.Empire.Index;
        }
    }

    #endregion

    #region IGameEntity Members

    public GameEntityGUID GUID { get; private set; }

    #endregion

    #region IGameEntityWithGalaxyPosition Members

    public GalaxyPosition GalaxyPosition { get; set; }

    #endregion

    #region IVisibleEntity Members

    public EntityVisibility Visibility { get; set; }

    public bool VisibilityActive
    {
        // A probe is always subject to visibility checks but has no radius or anti-vision of its
        // own, so both values below are 0.
        get { return true; }
    }

    public bool VisibilityDirty { get; set; }

    public float VisibilityRadius
    {
        get { return 0.0f; }
    }

    public float AntiVisionStrength
    {
        get { return 0.0f; }
    }

    #endregion

    #region IGameEntityWithPosition Members



    public GameNode Node { get; private set; }

    #endregion

    #region IGameEntityWithVision Members

    public bool VisionActive { get; set; }

    public bool VisionDirty { get; set; }

    public float VisionRange
    {
        get { return this.GetPropertyValue(SimulationProperties.DetectionProbe.VisionRange); }
    }

    public float VisionStrength
    {
        get { return this.GetPropertyValue(SimulationProperties.DetectionProbe.VisionStrength); }
    }

    public bool CanShareVision
    {
        get { return true; }
    }

    #endregion

    #region IVisionEntity Members

    #region IFogOfWarProviderEntity Members

    public bool FogOfWarActive { get; set; }

    public bool FogOfWarDirty { get; set; }

    public float FogOfWarRadius
    {
        // Fog is revealed over the same distance the probe can see, taken from the VisionRange
        // simulation property.
        get { return this.GetPropertyValue(SimulationProperties.DetectionProbe.VisionRange); }
    }

    #endregion

    public VisibilityController.FogOfWarDiff FogOfWarDiffData { get; private set; }

    #endregion

    #region Public Methods

    public void Load(Empire empire)
    {
        this.Empire = empire;

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        GameNode gameNode;
        // If the node is not found, the error is logged and Node and GalaxyPosition keep their
        // earlier values, yet visibility is still loaded below.
        if (!gameEntityRepositoryService.TryGetValue<GameNode>(this.nodeGUID, out gameNode))
        {
            Game.LogError("Could not retrieve entity #{0}", (object)this.nodeGUID);
        }
        else
        {
            this.Node = gameNode;
            // Registers the probe under its empire's index, the same slot that Dispose removes.
            this.Node.DetectionProbes[empire.EmpireIndex] = this;
            this.GalaxyPosition = this.Node.GalaxyPosition;
        }
        this.Visibility.Load((IVisibleEntity)this);
        // Marks the probe as exposed to its owning empire.
        this.Visibility.SetLayer(this.Empire, EntityVisibility.Layer.Exposed, false,
            false);
    }

    public bool TryResolve(out string mappingName)
    {
        mappingName = SimulationClass;
        return true;
    }

    public bool TryResolve(out InterpreterContext context)
    {
        context = new InterpreterContext();
        context.Register("GUID", GUID);
        context.Register("EmpireIndex", EmpireIndex);
        return true;
    }

    public Empire GetEmpire()
    {
        return this.Empire;
    }

    public int GetNodeIndex()
    {
        return this.Node.NodePosition.NodeIndex;
    }

    public override string ToString()
    {
        return "DetectionProbe#" + this.GUID;
    }

    #endregion

    #region Protected Methods

    protected override void Dispose(bool disposing)
    {
        if (Node != null)
        {
            // This must run before Empire is cleared, since EmpireIndex becomes -1 once Empire is
            // null.
            Node.DetectionProbes.Remove(this.EmpireIndex);
            Node = null;
        }
        Visibility.Release();
        this.Empire = null;
        base.Dispose(disposing);
    }

    #endregion

    #region Private Methods

    private void BuildSimulationObject()
    {
        IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
        SimulationDescriptor simulationDescriptor;
        // If no descriptor has this class name, the simulation object gets no descriptor, but
        // Refresh still runs.
        if (database.TryGetValue(SimulationClass, out simulationDescriptor))
        {
            this.SimulationObject.AddDescriptor(simulationDescriptor);
        }

        this.Refresh(true);
    }

    public void SetVisionActive(bool visionActive, bool fogOfWarProviderActive)
    {
        this.VisionActive = visionActive;
        this.FogOfWarActive = fogOfWarProviderActive;
    }

    public void SetVisionAndFogOfWarDirty()
    {
        this.VisionDirty = true;
        this.SetFogOfWarDirty();
    }

    public void SetFogOfWarDirty()
    {
        // Queues a fog update at the current range and position, using the two-argument overload
        // below.
        this.SetFogOfWarDirty(this.FogOfWarRadius, this.GalaxyPosition);
    }

    public void OnServerSeeEntity(IVisibleEntity entity, bool canSendOrders)
    {
    }

    public void SetFogOfWarDirty(VisibilityController.FogOfWarDiff fogOfWarDiff)
    {
        // Replaces the whole pending diff with the given one, whether or not an update was already
        // pending.
        this.FogOfWarDiffData = fogOfWarDiff;
        this.FogOfWarDirty = true;
    }

    public void SetFogOfWarDirty(float newRadius, GalaxyPosition newGalaxyPosition)
    {
        // On the first change since the last update, the previous new values become the last ones.
        // While already dirty, the original last values are kept and only the new ones move.
        // Example: with radius 5 applied, a change to 8 queues 5→8, and a later change to 10
        // before the update turns it into 5→10.
        if (!this.FogOfWarDirty)
        {
            this.FogOfWarDiffData = new VisibilityController.FogOfWarDiff(
                this.FogOfWarDiffData.NewFogOfWarRadius, newRadius,
                this.FogOfWarDiffData.NewGalaxyPosition, newGalaxyPosition);
            this.FogOfWarDirty = true;
        }
        else
        {
            this.FogOfWarDiffData = new VisibilityController.FogOfWarDiff(
                this.FogOfWarDiffData.LastFogOfWarRadius, newRadius,
                this.FogOfWarDiffData.LastGalaxyPosition, newGalaxyPosition);
        }
    }

    #endregion
}
