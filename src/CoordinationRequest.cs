/*
 * Represents a coordination request (attack, defend or information) that an empire places at a
 * galaxy position; it is shown only to players allied with its owner. The owner is kept as an
 * index for serialization. LoadGame must run before OwnerEmpire is set or alliance checks can
 * succeed, and Release drops those references again. Message and position setters raise change
 * events only on a real change, and UpdateVisiblity raises VisibilityChanged when visibility
 * differs from its previous result. GUID, type, message and owner index serialize as attributes,
 * and the position as an element.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using System.Xml.Serialization;

public class CoordinationRequest : ISerializable, IGameEntity, IGalaxyEntityMappingOverride , IGameEntityWithGalaxyPosition
{
    public enum CoordinationRequestType
    {
        Undefined = 0,
        Attack,
        Defend,
        Information
    };

    public event EventHandler PositionChanged;
    public event EventHandler MessageChanged;
    public event EventHandler VisibilityChanged;

    /// <summary>
    /// Index into game.Empires that is persisted; LoadGame resolves it into OwnerEmpire.
    /// </summary>
    private int ownerEmpireIndex = 0;

    private IAllianceRepositoryService allianceService = null;

    /// <summary>
    /// Last result computed by UpdateVisiblity. Because it starts false, the first call on a
    /// visible request raises VisibilityChanged.
    /// </summary>
    private bool wasVisible = false;

    /// <summary>
    /// Hides the request whatever its alliances are. SetForceHidden raises no event itself; the
    /// next UpdateVisiblity call does.
    /// </summary>
    private bool forceHidden = false;

    private Cyrotor.StaticString name = null;

    public GameEntityGUID GUID { get; private set; }

    public Cyrotor.StaticString Name
    {
        get
        {
            // Built once and cached, for example Attack plus the type name gives
            // "AttackCoordinationRequest". A later change to RequestType, such as from
            // deserialization, does not update the cached name.
            if (null == this.name)
            {
                this.name = this.RequestType.ToString() + this.GetType().ToString();
            }
            return this.name;

        }
    }

    public string Message { get; private set; }

    public CoordinationRequestType RequestType { get; private set; }

    public Empire OwnerEmpire { get; private set; }

    public GalaxyPosition GalaxyPosition { get; private set; }

    public bool IsSurplus { get; set; }

    public CoordinationRequest()
    {
    }

    public CoordinationRequest(GameEntityGUID guid, int ownerEmpireIndex,GalaxyPosition galaxyPosition, CoordinationRequestType requestType, string message)
    {
        this.GUID = guid;

        this.ownerEmpireIndex = ownerEmpireIndex;

        this.RequestType = requestType;

        string usedMessage = message;
        // usedMessage holds whatever TryLocalize writes to its out argument; the assignment above
        // does not survive the call.
        Gui.TryLocalize(message, out usedMessage);
        // Goes through SetMessage, so the message is set only when it differs from the current
        // one.
        this.SetMessage(usedMessage);
        this.GalaxyPosition = galaxyPosition;
    }

    public void LoadGame(Game game)
    {
        this.allianceService = Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
        Game.AssertNotNull(this.allianceService);

        // Needs ownerEmpireIndex to have been set already by the constructor or by
        // SerializeAttributes.
        this.OwnerEmpire = game.Empires[this.ownerEmpireIndex];
    }

    public void Release()
    {
        this.OwnerEmpire = null;
        this.allianceService = null;
    }

    public override string ToString()
    {
        return string.Format("CoordinationRequest: {0} (GUID: {1})", this.Name, this.GUID);
    }

    public bool IsPlayerInAlliance(Empire playerEmpire)
    {
        // Returns false before LoadGame or after Release, because the service is null then, and
        // also for a null player.
        if (this.allianceService != null && playerEmpire != null)
        {
            Alliance alliance = this.allianceService.FindAllianceOf(playerEmpire);
            return alliance != null;
        }

        return false;

    }

    public bool IsPlayerInSameAllianceWithOwner(Empire playerEmpire)
    {
        if(this.allianceService!=null && playerEmpire!=null && this.OwnerEmpire!=null)
        {

            Alliance alliance = this.allianceService.FindAllianceOf(playerEmpire);
            Alliance ownerAlliance = this.allianceService.FindAllianceOf(this.OwnerEmpire);
            // Two empires without alliances are not treated as sharing one; both alliances must be
            // non-null and equal.
            if (alliance != null && ownerAlliance!=null)
            {
                return alliance == ownerAlliance;
            }

        }
        return false;
    }

    public bool IsVisible(Empire empire)
    {
        return this.forceHidden == false && CanShowRequestBasedOnAlliances(empire);
    }

    public bool SetMessage(string message)
    {
        // No change means no MessageChanged event and a false result, so callers can tell whether
        // anything was updated.
        if (this.Message == message)
        {
            return false;
        }

        this.Message = message;

        if (this.MessageChanged != null)
        {
            this.MessageChanged(this, null);
        }

        return true;
    }

    public bool SetGalaxyPosition(GalaxyPosition galaxyPosition)
    {
        // The same no-change rule as SetMessage applies, here using GalaxyPosition's equality
        // operator.
        if(this.GalaxyPosition == galaxyPosition)
        {
            return false;
        }

        this.GalaxyPosition = galaxyPosition;

        if (this.PositionChanged != null)
        {
            this.PositionChanged(this, null);
        }

        return true;
    }

    public void UpdateVisiblity(Empire playerEmpire)
    {
        bool isVisible = this.forceHidden==false && CanShowRequestBasedOnAlliances(playerEmpire);
        if(isVisible != this.wasVisible)
        {
            this.wasVisible = isVisible;

            if(this.VisibilityChanged!=null)
            {
                this.VisibilityChanged(this, null);
            }
        }

    }

    public void SetForceHidden(bool value)
    {
        this.forceHidden = value;
    }

    private bool CanShowRequestBasedOnAlliances(Empire playerEmpire)
    {
        // True only when the player and the owner belong to the same non-null alliance.
        return IsPlayerInAlliance(playerEmpire) && IsPlayerInSameAllianceWithOwner(playerEmpire);
    }

    bool IGalaxyEntityMappingOverride.TryResolve(out string mappingName)
    {
        // Every request maps to the same galaxy entity class name.
        mappingName = "ClassCoordinationRequest";
        return true;
    }

    bool IGalaxyEntityMappingOverride.TryResolve(out InterpreterContext context)
    {
        // Exposes the GUID, type and owner index to interpreted mapping code.
        context = new InterpreterContext();
        context.Register("GUID", this.GUID);
        context.Register("RequestType", this.RequestType);
        context.Register("EmpireIndex", this.ownerEmpireIndex);
        return true;
    }

    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // Each call returns the value to assign back, so this one method both reads and writes.
        // The owner is persisted as its index rather than as OwnerEmpire, so LoadGame must follow
        // a load.
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        this.RequestType = serializer.SerializeAttribute<CoordinationRequestType>("RequestType", this.RequestType);
        this.Message = serializer.SerializeAttribute<string>("Message", this.Message);
        this.ownerEmpireIndex = serializer.SerializeAttribute<int>("OwnerEmpireIndex", this.ownerEmpireIndex);
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.GalaxyPosition = serializer.SerializeElement<GalaxyPosition>("Position", this.GalaxyPosition);
    }

}
