/*
 * Shared base for juggernaut specialization actions on a ship held in a garrison at a node. The
 * initiator check requires a valid garrison node that holds one of the ship empire's colonized
 * star systems, and every system prerequisite must pass against that system. GetAvailableContext
 * finds the empire's hangar at the ship's node and wraps it as a garrison context. It returns that
 * context only if CheckContext accepts it, and CheckContext requires the hangar to sit at the
 * ship's node.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.Xml.Serialization;
public abstract class SpecializeJuggernautShipActionDefinition : LockInGarrisonShipActionDefinition
{
	/// <summary>
	/// One instance is reused for every prerequisite check. It is locked while filled so that
	/// concurrent checks on the same definition cannot swap each other's system.
	/// </summary>
	private PrerequisiteContext prerequisiteContext = new PrerequisiteContext();
	public static StaticString SpecializingDescriptorName = "ShipActionSpecializing";

	protected SpecializeJuggernautShipActionDefinition()
	{
	}

	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "SystemPathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "SystemInterpreterPrerequisite")]
	public Prerequisite[] SystemPrerequisites { get; private set; }

	public override bool IsAbleToFindAvailableContexts
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Replaces a missing SystemPrerequisites element with an empty array, so CheckInitiator can
	/// read Length without a null test.
	/// </summary>
	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.SystemPrerequisites == null)
		{
			this.SystemPrerequisites = new Prerequisite[0];
		}
	}

	public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
	{
		Ship ship = initiator as Ship;
		Game.AssertNotNull(ship);
		Game.AssertNotNull(ship.Garrison);
		DepartmentOfDefense agency = ship.Empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(agency);
		// If there is no hangar at the node there is no context, and no failure is recorded.
		Hangar hangar = agency.GetHangar(ship.Garrison.NodePosition);
		if (hangar == null)
		{
			return null;
		}
		EntityActionContext entityActionContext = new EntityActionContext_Garrison(hangar);
		if (this.CheckContext(ship, entityActionContext, failureInfos))
		{
			return entityActionContext;
		}
		return null;
	}

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos, flag))
		{
			return false;
		}
		Ship ship = initiator as Ship;
		Game.AssertNotNull(ship);
		Game.AssertNotNull(ship.Garrison);
		// An invalid garrison node is reported with the FleetNotInOrbit flag.
		if (!ship.Garrison.NodePosition.IsValid)
		{
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
			return false;
		}
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service);
		ColonizedStarSystem colonizedStarSystem;
		// The system at the node must be colonized by the ship's own empire. Otherwise the check
		// fails with FleetNotInFriendlyOrbit.
		if (!service.TryGetValue(ship.Empire, ship.Garrison.NodePosition, out colonizedStarSystem))
		{
			FailureInfo.Add(FailureFlags.FleetNotInFriendlyOrbit, failureInfos);
			return false;
		}
		lock (this.prerequisiteContext)
		{
			this.prerequisiteContext.SimulationObject = colonizedStarSystem.SimulationObject;
			// Exposes the system's simulation object to interpreter prerequisites under the
			// context name.
			this.prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, colonizedStarSystem.SimulationObject);
			for (int i = 0; i < this.SystemPrerequisites.Length; i++)
			{
				// Stops at the first prerequisite that fails.
				if (!PrerequisiteHelper.CheckPrerequisite(this.prerequisiteContext, this.SystemPrerequisites[i], failureInfos, new string[0]))
				{
					// The shared context is emptied on both the failure and the success path, so
					// no system object carries over into the next check.
					this.prerequisiteContext.SimulationObject = null;
					this.prerequisiteContext.InterpreterContext.Clear();
					return false;
				}
			}
			this.prerequisiteContext.SimulationObject = null;
			this.prerequisiteContext.InterpreterContext.Clear();
		}
		return true;
	}

	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
	{
		if (!base.CheckContext(initiator, context, failureInfos))
		{
			return false;
		}
		Ship ship = initiator as Ship;
		Game.AssertNotNull(ship);
		Game.AssertNotNull(ship.Garrison);
		EntityActionContext_Garrison entityActionContext_Garrison = context as EntityActionContext_Garrison;
		if (entityActionContext_Garrison == null)
		{
			return false;
		}
		// A garrison context holding anything other than a Hangar is rejected without adding a
		// failure.
		Hangar hangar = entityActionContext_Garrison.Garrison as Hangar;
		if (hangar == null)
		{
			return false;
		}
		return hangar.NodePosition == ship.Garrison.NodePosition;
	}
}
