/*
 * Reclaims a wrecked mothership for a fleet's empire over several turns. Server initialize picks
 * the empire's latest mothership design, adds its retrofit costs to the action's costs and
 * reserves a GUID for the fleet that will carry the mothership. ElapsedTurns grows at each client
 * end turn, and once RemainingTurns drops to 1 or less the server end turn posts a terminate
 * order. Client terminate binds the new design to the mothership, creates a fleet with the
 * reserved GUID at the wreck's node, moves the mothership into it, removes the wreck and raises an
 * event. Load and Release hold one usage count on the chosen design.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;


  public class ReclaimMothershipFleetAction : FleetAction
  {
    /// <summary>
    /// Held between Load and Release, with one UsageCount held on it for that span.
    /// </summary>
    private ShipDesign shipDesign;

    public int ElapsedTurns { get; private set; }

    public int RemainingTurns
    {
      get
      {
        // The definition's duration for the empire minus elapsed turns; e.g. a duration of 5 after
        // 4 end turns gives 1, which lets ServerEndTurn finish the action.
        return ((ReclaimMothershipFleetActionDefinition) this.FleetActionDefinition).GetDuration((Empire) this.Fleet.Empire) - this.ElapsedTurns;
      }
    }

    public EntityActionContext_WreckedMothership Context_WreckedMothership
    {
      get
      {
        return this.Context as EntityActionContext_WreckedMothership;
      }
    }

    public ReclaimMothershipFleetActionDefinition ReclaimMothershipFleetActionDefinition
    {
      get
      {
        return this.Definition as ReclaimMothershipFleetActionDefinition;
      }
    }

    public GameEntityGUID MothershipFleetGUID { get; set; }

    private GameEntityGUID NewShipDesignGUID { get; set; }

    public ReclaimMothershipFleetAction(ulong entityActionID, ReclaimMothershipFleetActionDefinition definition, Fleet initiator, EntityActionContext_WreckedMothership context)
      : base(entityActionID, (FleetActionDefinition) definition, initiator, (EntityActionContext) context)
    {
    }

    protected ReclaimMothershipFleetAction()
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
      this.MothershipFleetGUID = (GameEntityGUID) serializer.SerializeAttribute<GameEntityGUID>("MothershipFleetGUID", (GameEntityGUID) this.MothershipFleetGUID);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
      base.SerializeElements(serializer, versionProvider);
      // ElapsedTurns and the design GUID go out as elements and the fleet GUID as an attribute;
      // all three are needed to resume after a reload.
      this.ElapsedTurns = (int) serializer.SerializeElement<int>("ElapsedTurns", (int) this.ElapsedTurns);
      this.NewShipDesignGUID = (GameEntityGUID) serializer.SerializeElement<GameEntityGUID>("NewShipDesignGUID", (GameEntityGUID) this.NewShipDesignGUID);
    }

    public override bool Load()
    {
      if (!base.Load())
        return false;
      IShipDesignRepositoryService service = Services.GetService<IShipDesignRepositoryService>();
      Diagnostics.Assert(service != null);
      // If the saved design cannot be found, the empire's latest mothership design is used and its
      // GUID replaces the saved one.
      if (!service.TryGetValue(this.NewShipDesignGUID, out this.shipDesign))
      {
        Diagnostics.LogWarning("Failed to retrieve ShipDesign #{0}. Fetching a new one.", new object[1]
        {
          (object) this.NewShipDesignGUID
        });
        this.shipDesign = Mothership.GetLatestMothershipShipDesign((Empire) this.Fleet.Empire);
        Diagnostics.Assert(this.shipDesign != null);
        this.NewShipDesignGUID = this.shipDesign.GUID;
      }
      // Paired with the decrement in Release, so each successful Load adds exactly one usage.
      ++this.shipDesign.UsageCount;
      return true;
    }

    public override void Release()
    {
      if (this.shipDesign != null)
      {
        --this.shipDesign.UsageCount;
        this.shipDesign = (ShipDesign) null;
      }
      base.Release();
    }

    public override void Serialize(BinaryWriter writer)
    {
      base.Serialize(writer);
      // The binary form carries only the two GUIDs, and Deserialize must read them back in this
      // same order.
      writer.Write((ulong) this.NewShipDesignGUID);
      writer.Write((ulong) this.MothershipFleetGUID);
    }

    public override void Deserialize(BinaryReader reader)
    {
      base.Deserialize(reader);
      this.NewShipDesignGUID = (GameEntityGUID) reader.ReadUInt64();
      this.MothershipFleetGUID = (GameEntityGUID) reader.ReadUInt64();
    }

    public override bool ServerInitialize()
    {
      if (!base.ServerInitialize())
        return false;
      ShipDesign mothershipShipDesign = Mothership.GetLatestMothershipShipDesign((Empire) this.Fleet.Empire);
      Diagnostics.Assert(mothershipShipDesign != null);
      this.NewShipDesignGUID = mothershipShipDesign.GUID;
      // Existing computed costs are copied into a list, the retrofit costs from the wreck's
      // current ship to the new design are appended, and the combined array replaces the original.
      List<EntityActionComputedCost> entityActionComputedCostList = new List<EntityActionComputedCost>((IEnumerable<EntityActionComputedCost>) this.computedCosts);
      var mothership = this.Context_WreckedMothership.WreckedMothership.Mothership;
      List<RetrofitCost> retrofitCosts = DepartmentOfTheTreasury.GetRetrofitCosts((Empire) this.Fleet.Empire, (Ship) mothership, mothershipShipDesign);
      for (int index = 0; index < retrofitCosts.Count; ++index)
        entityActionComputedCostList.Add(new EntityActionComputedCost(retrofitCosts[index].ResourceName, retrofitCosts[index].Value));
      this.computedCosts = entityActionComputedCostList.ToArray();
      IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
      Diagnostics.Assert(service != null);
      // The fleet GUID is reserved now so every client creates the reclaimed fleet with the same
      // GUID in ClientTerminate; if generation fails, initialization fails.
      this.MothershipFleetGUID = service.GenerateGUID();
      if (!this.MothershipFleetGUID.IsValid)
      {
        Diagnostics.LogError("GUID generation failed.");
        return false;
      }
      return true;
    }

    public override void ServerEndTurn()
    {
      base.ServerEndTurn();
      // Nothing happens until at most one turn remains; then the action waits for the termination
      // signal.
      if (this.RemainingTurns > 1)
        return;
      this.SetAsWaitingForTerminationSignal();
      // With no valid fleet GUID a fix order goes out first, before the terminate order is posted.
      if (!this.MothershipFleetGUID.IsValid)
      {
        Order order = (Order) new OrderFixReclaimMothershipFleetAction(this.Fleet.Empire.Index, this.Id);
        this.Fleet.Empire.PlayerControllers.Server.PostOrder(order);
      }
      Order terminateOrder = (Order) new OrderTerminateEntityAction((int) this.FleetEmpireIndex, this.Id);
      this.Fleet.Empire.PlayerControllers.Server.PostOrder(terminateOrder);
    }

    public override void ClientEndTurn()
    {
      base.ClientEndTurn();

      ++this.ElapsedTurns;
    }

    public override void DoCancelAction(bool refund = false)
    {
      // The base always runs with refund set to true, whatever the caller passed, and each extra
      // cost is then paid again with its value negated, so a cost of 30 is paid as -30.
      base.DoCancelAction(true);
      if (this.computedExtraCosts == null)
        return;
      for (int index = 0; index < this.computedExtraCosts.Length; ++index)
      {
        FleetAction.ComputedExtraCost computedExtraCost = this.computedExtraCosts[index];
        FleetAction.ComputedExtraCost refundedExtraCost = new FleetAction.ComputedExtraCost(computedExtraCost.ResourceName, -computedExtraCost.Value, computedExtraCost.Location);
        this.FleetActionDefinition.TryPayExtraCost(this.Fleet, refundedExtraCost, null);
      }
    }

    protected override void ClientInitialize()
    {
      base.ClientInitialize();
      // The wreck is flagged in progress here and cleared in ClientFinalize.
      this.Context_WreckedMothership.WreckedMothership.MarkAsInProgress();
      this.Fleet.OnMothershipReclaimStarted(this.Context_WreckedMothership.WreckedMothership, Game.Time, Game.Time + 5.0);
    }

    protected override void ClientFinalize()
    {
      this.Context_WreckedMothership.WreckedMothership.MarkAsNoLongerInProgress();
      base.ClientFinalize();
    }

    protected override void ClientTerminate()
    {
      WreckedMothership wreckedMothership = this.Context_WreckedMothership.WreckedMothership;
      Diagnostics.Assert(wreckedMothership != null);
      // The wreck is marked completed even when the design lookup below fails and no fleet is
      // created.
      wreckedMothership.MarkAsCompleted();

      IShipDesignRepositoryService shipDesignRepositoryService = Services.GetService<IShipDesignRepositoryService>();
      Diagnostics.Assert(shipDesignRepositoryService != null);
      ShipDesign shipDesign;
      if (shipDesignRepositoryService.TryGetValue(this.NewShipDesignGUID, out shipDesign))
      {
        var mothership = wreckedMothership.Mothership;
        Diagnostics.Assert(mothership != null);
        GameNode gameNode = wreckedMothership.GameNode;
        Diagnostics.Assert(gameNode != null);

        mothership.BindShipDesign(shipDesign);
        DepartmentOfDefense agency = this.Fleet.Empire.GetAgency<DepartmentOfDefense>();
        Diagnostics.Assert(agency != null);

        // The new fleet uses the GUID reserved in ServerInitialize and is placed at the wreck's
        // node position.
        Fleet fleet = agency.CreateFleet(this.MothershipFleetGUID, gameNode.NodePosition, false, (SimulationDescriptor) null, false);
        fleet.AddShip(mothership);
        // The mothership's populations are all replaced with the reclaiming faction's major
        // population affinity.
        mothership.ReplaceAllPopulations((StaticString) this.Fleet.Empire.Faction.MajorPopulationAffinity.Affinity);
        gameNode.RemoveWreckedMothership(wreckedMothership);
        mothership.OnMothershipReclaimed(gameNode, this.Fleet.Empire);
        IEventService eventService = Services.GetService<IEventService>();

        eventService.Notify((GameEvent) new EventMothershipReclaimed((Empire) this.Fleet.Empire, gameNode, mothership));
        // The wrecking-empire index is reset to -1 only after the event has been raised with the
        // mothership.
        mothership.EmpireWhichWreckedIndex = -1;
      }
      else
        Diagnostics.LogError("Could not retrieve ShipDesign #{0}", new object[1]
        {
          (object) this.NewShipDesignGUID
        });
      base.ClientTerminate();
    }
  }
