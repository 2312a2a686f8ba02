/*
 * Retrofits a juggernaut to a new ship design and moves it into a fresh fleet. ServerInitialize
 * asks the definition for the design, records its GUID and adds the retrofit costs to the action's
 * costs. The GUID is carried through binary and attribute serialization, and Load resolves it
 * through the ship design repository, raising the design's UsageCount; Release lowers it again. On
 * termination the ship gets the design and moves from its garrison into a new fleet built with the
 * base class's reserved GUID, and only the Obliterator and Battleship roles raise a specialization
 * event.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class SpecializeJuggernautRetrofitShipAction : SpecializeJuggernautShipAction
{
	private static readonly StaticString ObliteratorRole = "ShipRoleObliterator";

	private static readonly StaticString BattleshipRole = "ShipRoleBattleship";

	private GameEntityGUID shipDesignGUID;

	public ShipDesign ShipDesign { get; private set; }

	public SpecializeJuggernautRetrofitShipAction(ulong entityActionID, SpecializeJuggernautRetrofitShipActionDefinition definition, Ship ship, EntityActionContext_Garrison context)
		: base(entityActionID, definition, ship, context)
	{
	}

	protected SpecializeJuggernautRetrofitShipAction()
	{
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write(this.shipDesignGUID);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		// Read in the same order Serialize writes: base data first, then the design GUID.
		this.shipDesignGUID = reader.ReadUInt64();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.shipDesignGUID = serializer.SerializeAttribute("ShipDesignGUID", this.shipDesignGUID);
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		SpecializeJuggernautRetrofitShipActionDefinition specializeJuggernautRetrofitShipActionDefinition = base.Definition as SpecializeJuggernautRetrofitShipActionDefinition;
		Game.AssertNotNull(specializeJuggernautRetrofitShipActionDefinition);
		ShipDesign shipDesign = specializeJuggernautRetrofitShipActionDefinition.GetShipDesign(base.Ship);
		// Without a design for this ship the action cannot start, and the costs are left
		// untouched.
		if (shipDesign == null)
		{
			return false;
		}
		this.ShipDesign = shipDesign;
		this.shipDesignGUID = shipDesign.GUID;
		// Copies the existing costs and appends one entry per retrofit cost; for example, one base
		// cost plus two retrofit costs gives an array of three.
		System.Collections.Generic.List<EntityActionComputedCost> list = new System.Collections.Generic.List<EntityActionComputedCost>(this.computedCosts);
		System.Collections.Generic.List<RetrofitCost> retrofitCosts = DepartmentOfTheTreasury.GetRetrofitCosts(base.Ship.Empire, base.Ship, shipDesign);
		for (int i = 0; i < retrofitCosts.Count; i++)
		{
			list.Add(new EntityActionComputedCost(retrofitCosts[i].ResourceName, retrofitCosts[i].Value));
		}
		this.computedCosts = list.ToArray();
		return true;
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		IShipDesignRepositoryService service = Services.GetService<IShipDesignRepositoryService>();
		Game.AssertNotNull(service);
		ShipDesign value;
		// A saved GUID that no longer resolves makes Load fail and leaves ShipDesign unset, so
		// Release does not decrement anything.
		if (!service.TryGetValue(this.shipDesignGUID, out value))
		{
			Game.LogError("Could not retrieve ShipDesign#{0}", this.shipDesignGUID);
			return false;
		}
		this.ShipDesign = value;
		// Counted while this action holds the design; Release undoes the increment only if
		// ShipDesign is still set.
		this.ShipDesign.UsageCount++;
		return true;
	}

	public override void Release()
	{
		if (this.ShipDesign != null)
		{
			this.ShipDesign.UsageCount--;
			this.ShipDesign = null;
		}
		base.Release();
	}

	protected override void ClientTerminate()
	{
		Game.AssertNotNull(this.ShipDesign);
		base.Ship.BindShipDesign(this.ShipDesign);
		DepartmentOfDefense agency = base.Ship.Empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(agency);
		// Created before the ship leaves its garrison so that the NodePosition read here is still
		// the ship's current one.
		Fleet fleet = agency.CreateFleet(this.newEntityGUID, base.Ship.Garrison.NodePosition);
		base.Ship.Garrison.RemoveShip(base.Ship);
		fleet.AddShip(base.Ship);
		IEventService service = Services.GetService<IEventService>();
		if (service != null)
		{
			// Roles other than these two get no specialization event.
			StaticString name = this.ShipDesign.Role.Name;
			if (name == ObliteratorRole)
			{
				service.Notify(new EventJuggernautSpecialized(base.Ship.Empire, base.Ship, EventJuggernautSpecialized.SpecializationType.Obliterator));
			}
			else if (name == BattleshipRole)
			{
				service.Notify(new EventJuggernautSpecialized(base.Ship.Empire, base.Ship, EventJuggernautSpecialized.SpecializationType.Battleship));
			}
		}
		base.ClientTerminate();
	}
}
