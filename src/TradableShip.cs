/*
 * Market item that wraps one Ship. A real tradable attaches the ship as its child; when the item
 * is bought, the ship moves into a new fleet of the buying empire and receives the MercenaryShip
 * descriptor if it lacks that tag. A fake tradable is built from an index, later bound to a
 * definition and ship with BindFakeTradable, and released with UnbindFakeTradable, which must
 * follow a bind because it asserts that a ship is present. Only the Ship element is serialized,
 * and Load re-attaches and loads it.
 */
using System;
using System.ComponentModel.Design;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;


public class TradableShip : Tradable
{
    #region Static Readonly
    /// <summary>
    /// Used both as the tag checked on the ship and as the descriptor name looked up when the tag
    /// is missing.
    /// </summary>
    public static readonly StaticString MercenaryShipTag = "MercenaryShip";
    #endregion

    #region Constructor

    public TradableShip(ulong uid, TradableShipDefinition tradableDefinition, Ship ship)
        : base(uid, 1, tradableDefinition)
    {
        this.Ship = ship;
        this.AddChild(ship);
    }

    /// <summary>
    /// Creates a fake tradable to report the stock of ships
    /// </summary>
    public TradableShip(int fakeTradableShipIndex)
        : base(new StaticString(string.Format("FakeTradableShip#{0}", fakeTradableShipIndex)))
    {
    }

    protected TradableShip()
    { }

    #endregion

    #region ISerializable

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        // This only logs; serialization continues without a ship.
        if (serializer.Mode == Serializer.SerializationMode.Write && this.Ship == null)
        {
            Diagnostics.LogError("Tradable ship should not have no Ship");
        }

        this.Ship = serializer.SerializeElement<Ship>("Ship", this.Ship);
    }

    #endregion

    #region Propeties

    public Ship Ship { get; private set; }

    /// <summary>
    /// Throws NullReferenceException when Ship is null, as it is after allocation or unbinding.
    /// </summary>
    public ulong ShipDesignGuid { get { return (ulong)this.Ship.ShipDesign.GUID; } }

    #endregion

    #region Methods

    public override void InitializeValue()
    {
        var value = this.Definition.GetTradableBaseValue(this.Ship);
        this.BaseValue = value;

        if (this.ValueLastTurn <= 0)
            this.ValueLastTurn = value;

        this.Refresh(false);
    }


    public override bool TryAllocateTo(Empire empire, int quantity, GameEntityGUID generatedGUID, NodePosition contextPosition)
    {
        var departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();

        if (departmentOfDefense != null)
        {
            // The ship is detached from this tradable and registered as a game entity before it
            // joins the new fleet at the purchase position.
            this.RemoveChild(this.Ship);

            var gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
            Diagnostics.Assert(gameEntityRepository != null);

            gameEntityRepository.Register(this.Ship);

            var fleet = departmentOfDefense.CreateFleet(generatedGUID, contextPosition, false);

            fleet.AddShip(this.Ship);

            if (this.Ship.GetTags().Contains(MercenaryShipTag) == false)
            {
                var simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
                Diagnostics.Assert(simulationDescriptorDatabase != null);

                SimulationDescriptor mercenaryShipDescriptor;
                // When the descriptor is missing the method returns false, with the ship already
                // added to the new fleet.
                if (simulationDescriptorDatabase.TryGetValue(MercenaryShipTag, out mercenaryShipDescriptor) == false)
                {
                    Diagnostics.LogError("Could not retrieve SimulationDescriptor {0}", MercenaryShipTag);
                    return false;
                }
                this.Ship.AddDescriptor(mercenaryShipDescriptor);
            }

            // Ship is cleared here and below, so Dispose will not dispose a ship that now belongs
            // to a fleet.
            this.Ship = null;
            return true;
        }

        this.Ship = null;
        return false;
    }

    public override string GetReferenceName()
    {
        return this.Ship.ShipDesign.LocalizedName;
    }

    public override bool Load(Game game)
    {
        if (!base.Load(game))
            return false;

        // A saved tradable without its ship fails to load.
        if (this.Ship == null)
        {
            Diagnostics.LogError("Tradable ship without ship in it: {0}", this.Definition.Name);
            return false;
        }

        this.AddChild(this.Ship);

        this.Ship.Load();
        this.Ship.LoadGame(game);

        return true;
    }

    public void BindFakeTradable(TradableShipDefinition definition, Ship ship)
    {
        this.Ship = ship;
        this.AddChild(ship);

        // The simulation object is rebuilt only when the definition changes, so rebinding with the
        // same definition keeps its descriptors.
        if (this.Definition != definition)
        {
            this.Definition = definition;
            this.SimulationObject.RemoveAllDescriptors();
            this.BuildSimulationObject();
        }
    }

    public void UnbindFakeTradable()
    {
        Diagnostics.Assert(this.Ship != null);
        // A ship with a garrison is given back to that garrison as its child; otherwise it is only
        // detached from this tradable.
        if (this.Ship.Garrison != null)
        {
            this.Ship.Garrison.AddChild(this.Ship);
        }
        else
        {
            this.RemoveChild(this.Ship);
        }
        this.Ship = null;
    }
    
    #endregion

    #region Disposable

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing)
        {
            if (this.Ship != null)
            {
                this.Ship.Dispose();
                this.Ship = null;
            }
        }
    }

    #endregion
}
