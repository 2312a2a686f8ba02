/*
 * Models a projectile owned by an empire that travels from a galaxy position toward a target star
 * system node at a stored speed, and takes part in the vision, visibility and fog-of-war systems
 * through fixed radii and flags. The constructor sets both the current and previous position to
 * the origin. Saving stores only the destination's NodePosition, so after loading, Load must be
 * called to restore the empire, visibility and the StarSystemNode reference, and to subscribe to
 * the node's TimeBubbleChanged event; Release undoes each of these. When a locked projectile's
 * destination stops being locked, the handler unlocks it and asks the empire's
 * DepartmentOfTransportation to move it, except during the turn-end and pre-resource-collection
 * client states.
 */
using System;
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;






public class ObliteratorProjectile : ISerializable, IGalaxyEntityMappingOverride, IEntityActionInitiator, IMovableGameEntityWithVision, IVisibleMovableGameEntityWithVision
{
    /// <summary>
    /// Builds a live projectile; no handler can be attached to PositionChanged yet, so the
    /// SetPosition call here only assigns the position.
    /// </summary>
    public ObliteratorProjectile(GameEntityGUID guid, Empire empire, GalaxyPosition origin, StarSystemNode destination, float speed)
    {
        this.Empire = empire;
        this.GUID = guid;

        Game game = Game.GetGame();
        Game.AssertNotNull(game);

        // Visibility keeps one slot per empire, so it is sized from the running game's empire
        // count; the game must already exist.
        this.Visibility = new EntityVisibility(game.EmpiresCount);

        // The previous position is forced before SetPosition so both start at the origin and the
        // first move has no stale previous position.
        this.ForcePreviousGalaxyPosition(origin);
        this.SetPosition(origin);
        // Going through the property setter also fills destinationPosition, which is the value
        // that gets saved.
        this.Destination = destination;
        this.Speed = speed;
    }

    /// <summary>
    /// Leaves every member unset; Visibility stays null until SerializeElements assigns it.
    /// </summary>
    protected ObliteratorProjectile()
    {
    }

    #region IAttributes implementation

    /// <summary>
    /// Each value is assigned back from the serializer's return value so one method covers saving
    /// and loading; Empire and Destination are not stored here and come back through Load.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        this.Speed = serializer.SerializeAttribute("Speed", this.Speed);
        this.IsMoving = serializer.SerializeAttribute("IsMoving", this.IsMoving);
        this.VisionActive = serializer.SerializeAttribute("VisionActive", this.VisionActive);
        this.IsLocked = serializer.SerializeAttribute("IsLocked", this.IsLocked);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.GalaxyPosition = serializer.SerializeElement<GalaxyPosition>("GalaxyPosition", this.GalaxyPosition);
        // Only the destination's node position is written, under the element name "Direction";
        // Load turns it back into a StarSystemNode.
        this.destinationPosition = serializer.SerializeElement<NodePosition>("Direction", this.destinationPosition);
        this.Visibility = serializer.SerializeElement<EntityVisibility>("Visibility", this.Visibility);
    }

    #endregion

    #region IVisionEntity implementation

    public GalaxyPosition PreviousGalaxyPosition { get; set; }

    public bool VisionActive { get; set; }

    public bool VisionDirty { get; set; }

    public float VisionRange => 0.01f;

    #endregion

    #region IVisibilityEntity implementation

    public EntityVisibility Visibility { get; set; }

    public bool VisibilityActive => true;

    public bool VisibilityDirty { get; set; }

    public float VisibilityRadius => 0.01f;

    #endregion

    #region IFogOfWarProviderEntity implementation

    public bool FogOfWarActive { get; set; }

    public bool FogOfWarDirty { get; set; }

    public float FogOfWarRadius => 0f;

    public VisibilityController.FogOfWarDiff FogOfWarDiffData { get; private set; }

    #endregion

    #region IGameEntity implementation

    public Empire Empire { get; private set; }

    /// <summary>
    /// Gives -1 while no empire is attached, as after Release.
    /// </summary>
    public int EmpireIndex => this.Empire != null ? this.Empire.Index : -1;

    public GameEntityGUID GUID { get; private set; }

    #endregion

    #region IGameEntityWithGalaxyPosition

    public GalaxyPosition GalaxyPosition { get; set; }

    public float AntiVisionStrength => 0f;

    public float VisionStrength => 0f;

    public bool CanShareVision => false;

    public void ForcePreviousGalaxyPosition(GalaxyPosition galaxyPosition)
    {
        this.PreviousGalaxyPosition = galaxyPosition;
    }

    public void SetVisionActive(bool visionActive, bool fogOfWarProviderActive)
    {
        this.VisionActive = visionActive;
    }

    public void SetVisionAndFogOfWarDirty()
    {
        this.VisionDirty = true;
        this.VisibilityDirty = true;
    }

    public void SetFogOfWarDirty(VisibilityController.FogOfWarDiff fogOfWarDiff) {}

    public void SetFogOfWarDirty(float newRadius, GalaxyPosition newGalaxyPosition) {}

    public void OnServerSeeEntity(IVisibleEntity entity, bool canSendOrders) {}

    #endregion

    /// <summary>
    /// Raised by SetPosition after every position assignment.
    /// </summary>
    public event EventHandler PositionChanged;

    #region IObliteratorProjectile implementation

    /// <summary>
    /// The setter keeps destinationPosition in step with the node, using NodePosition.Invalid for
    /// null.
    /// </summary>
    public StarSystemNode Destination
    {
        get
        {
            return this.destination;
        }
        private set
        {
            this.destination = value;
            this.destinationPosition = (value != null) ? value.NodePosition : NodePosition.Invalid;
        }
    }

    public float Speed { get; private set; }
    public bool IsMoving { get; private set; }
    /// <summary>
    /// Static, so one value is shared by every projectile.
    /// </summary>
    public static float SpeedMultiplier = 1.0f;

    public bool IsLocked { get; set; }

    /// <summary>
    /// Reattaches runtime links after creation or loading. The empire is assigned first because the
    /// visibility layer call casts it to MajorEmpire, which throws InvalidCastException for any
    /// other empire type. The node is written to the backing field so destinationPosition keeps its
    /// loaded value. Each call adds one TimeBubbleChanged handler, so pair every Load with one
    /// Release.
    /// </summary>
    public void Load(Empire empire)
    {
        this.Empire = empire;

        // Setup the visibility
        this.Visibility.Load(this);
        this.Visibility.SetLayer((MajorEmpire)this.Empire, EntityVisibility.Layer.Exposed, false, false);

        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(positioningService);
        // The cast gives null if the node at that position is not a StarSystemNode, which the
        // following assertion catches.
        this.destination = positioningService.GetGameNode(this.destinationPosition) as StarSystemNode;
        Game.AssertNotNull(this.Destination);
        this.Destination.TimeBubbleChanged += this.Destination_TimeBubbleChanged;
    }

    /// <summary>
    /// Going through the Destination setter to clear the node also resets destinationPosition to
    /// NodePosition.Invalid.
    /// </summary>
    public void Release()
    {
        this.Empire = null;
        this.Visibility.Release();

        if (this.Destination != null)
        {
            this.Destination.TimeBubbleChanged -= this.Destination_TimeBubbleChanged;
            this.Destination = null;
        }
    }

    /// <summary>
    /// Always succeeds with the fixed mapping name.
    /// </summary>
    public bool TryResolve(out string mappingName)
    {
        mappingName = (string)MappingName;
        return true;
    }

    /// <summary>
    /// Exposes GUID and EmpireIndex to the interpreter; EmpireIndex is -1 when no empire is
    /// attached.
    /// </summary>
    public bool TryResolve(out InterpreterContext context)
    {
        context = new InterpreterContext();
        context.Register((StaticString)"GUID", this.GUID);
        context.Register((StaticString)"EmpireIndex", this.EmpireIndex);
        return true;
    }

    /// <summary>
    /// OnStartMove and OnStopMove assert the opposite state, so calls must alternate start, stop,
    /// start.
    /// </summary>
    public void OnStartMove()
    {
        Game.Assert(!this.IsMoving);
        this.IsMoving = true;
    }

    public void OnStopMove()
    {
        Game.Assert(this.IsMoving);
        this.IsMoving = false;
    }

    /// <summary>
    /// Does not touch PreviousGalaxyPosition; callers that need it updated use
    /// ForcePreviousGalaxyPosition.
    /// </summary>
    public void SetPosition(GalaxyPosition galaxyPosition)
    {
        this.GalaxyPosition = galaxyPosition;
        if (this.PositionChanged != null)
        {
            this.PositionChanged(this, new EventArgs());
        }
    }

    public Empire GetEmpire()
    {
        return this.Empire;
    }

    public override string ToString()
    {
        return "ObliteratorProjectile#" + this.GUID;
    }

    /// <summary>
    /// Unnormalized offset from here to the destination, with galaxy X and Y mapped to Unity X and
    /// Z: at (1,2) heading to (4,6) it returns (3,0,4). Destination must be set.
    /// </summary>
    public Vector3 GetDirection()
    {
        GalaxyPosition direction = this.Destination.GalaxyPosition - this.GalaxyPosition;
        return new Vector3(direction.X, 0, direction.Y);
    }
    
    /// <summary>
    /// Acts only when this projectile is locked and its destination no longer is.
    /// </summary>
    private void Destination_TimeBubbleChanged(object sender, EventArgs e)
    {
        if (this.IsLocked && !this.Destination.IsLocked)
        {
            // Destination is in a valid time bubble again
            this.IsLocked = false;
            
            IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
            Game.AssertNotNull(endTurnService);
            IEndTurnControl endTurnServiceControl = endTurnService as IEndTurnControl;
            Game.AssertNotNull(endTurnServiceControl);
            // During these two states the projectile stays unlocked but is not moved here.
            if (endTurnServiceControl.LastGameClientState is GameClientState_Turn_End || endTurnServiceControl.LastGameClientState is GameClientState_Turn_PreResourceCollection)
            {
                return;
            }

            DepartmentOfTransportation department = this.Empire.GetAgency<DepartmentOfTransportation>();
            Game.AssertNotNull(department);
            department.MoveObliteratorProjectile(this, false);
        }
    }

    private StarSystemNode destination;
    private NodePosition destinationPosition;

    /// <summary>
    /// Returned by TryResolve as the mapping name.
    /// </summary>
    private static readonly StaticString MappingName = (StaticString)"ClassObliteratorProjectile";

    #endregion
}
