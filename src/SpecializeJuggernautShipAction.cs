/*
 * Base for juggernaut specialization actions built on the garrison-locking ship action.
 * ServerInitialize reserves a new entity GUID from the repository and fails when the GUID is
 * invalid. That GUID is saved in binary form and as the FleetGUID attribute, and subclasses use it
 * for the fleet or citadel they create when the action ends. ClientInitialize moves the ship from
 * its fleet into the hangar given by the garrison context.
 */
using System.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public abstract class SpecializeJuggernautShipAction : LockInGarrisonShipAction
{
	protected GameEntityGUID newEntityGUID;

	public SpecializeJuggernautShipAction(ulong entityActionID, SpecializeJuggernautShipActionDefinition definition, Ship ship, EntityActionContext_Garrison context)
		: base(entityActionID, definition, ship, context)
	{
	}

	protected SpecializeJuggernautShipAction()
	{
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		writer.Write(this.newEntityGUID);
	}

	public override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		this.newEntityGUID = reader.ReadUInt64();
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The attribute keeps the name FleetGUID even when a subclass uses the GUID for a citadel
		// rather than a fleet.
		this.newEntityGUID = serializer.SerializeAttribute("FleetGUID", this.newEntityGUID);
	}

	public override bool ServerInitialize()
	{
		if (!base.ServerInitialize())
		{
			return false;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(service);
		this.newEntityGUID = service.GenerateGUID();
		if (!this.newEntityGUID.IsValid)
		{
			Game.LogError("GUID generation failed.");
			return false;
		}
		return true;
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		EntityActionContext_Garrison entityActionContext_Garrison = base.Context as EntityActionContext_Garrison;
		Game.AssertNotNull(entityActionContext_Garrison);
		Hangar hangar = entityActionContext_Garrison.Garrison as Hangar;
		Game.AssertNotNull(hangar);
		Fleet fleet = base.Ship.Garrison as Fleet;
		Game.AssertNotNull(fleet);
		fleet.RemoveShip(base.Ship);
		// An emptied fleet is reported to its empire's defense department before the ship joins
		// the hangar.
		if (fleet.IsEmpty)
		{
			DepartmentOfDefense agency = fleet.Empire.GetAgency<DepartmentOfDefense>();
			agency.OnFleetEmptied(fleet);
		}
		hangar.AddShip(base.Ship);
	}
}
