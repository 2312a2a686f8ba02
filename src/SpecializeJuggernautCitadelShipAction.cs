/*
 * Turns a juggernaut into a citadel when the action ends. It finds the colonized star system that
 * the ship's empire owns at the ship's garrison node position and the citadel definition named by
 * the action definition. A Citadel built with the GUID reserved by the base class is then bound to
 * that system. When either lookup fails, an error is logged and no citadel is built, yet the event
 * is still raised and the ship is still destroyed.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class SpecializeJuggernautCitadelShipAction : SpecializeJuggernautShipAction
{
	public SpecializeJuggernautCitadelShipActionDefinition CitadelShipActionDefinition
	{
		get
		{
			return base.Definition as SpecializeJuggernautCitadelShipActionDefinition;
		}
	}

	public SpecializeJuggernautCitadelShipAction(ulong entityActionID, SpecializeJuggernautCitadelShipActionDefinition definition, Ship ship, EntityActionContext_Garrison context)
		: base(entityActionID, definition, ship, context)
	{
	}

	protected SpecializeJuggernautCitadelShipAction()
	{
	}

	protected override void ClientTerminate()
	{
		IDatabase<CitadelDefinition> database = Databases.GetDatabase<CitadelDefinition>();
		Game.AssertNotNull(database);
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service);
		Game.AssertNotNull(base.Ship.Empire);
		Game.AssertNotNull(base.Ship.Garrison);
		ColonizedStarSystem colonizedStarSystem;
		if (service.TryGetValue(base.Ship.Empire, base.Ship.Garrison.NodePosition, out colonizedStarSystem))
		{
			CitadelDefinition citadelDefinition;
			if (database.TryGetValue(CitadelShipActionDefinition.CitadelDefinitionName, out citadelDefinition))
			{
				Citadel entity = new Citadel(newEntityGUID, citadelDefinition);
				colonizedStarSystem.BindCitadel(entity);
			}
			else
			{
				Game.LogError("Could not find CitadelDefinition {0} in the database", CitadelShipActionDefinition);
			}
		}
		else
		{
			Game.LogError("Could not find a colonized star system on which to build the citadel for empire {0} on node position {1}", base.Ship.Empire, base.Ship.Garrison.NodePosition);
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			// The event is skipped when no event service is registered, and the ship destruction
			// below still runs.
			eventService.Notify(new EventJuggernautSpecialized(base.Ship.Empire, base.Ship, EventJuggernautSpecialized.SpecializationType.Citadel));
		}
		DepartmentOfDefense agency = base.Ship.Empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(agency);
		// The ship is consumed whether or not a citadel was bound, and its fleet is disposed with
		// it.
		agency.DestroyShip(base.Ship, dispose: true, wreckMotherships: true, disposeFleet: true);
		base.ClientTerminate();
	}
}
