/*
 * Colonizes a planet with a super-colonizer fleet, and on the client marks every other planet in
 * the same star system as being colonized by the fleet's empire while the action runs.
 * ColonizePlanet founds a home system when the empire's DepartmentOfTheInterior has no
 * HomeSystemNode yet, and otherwise performs ordinary fleet colonization. Both paths can start a
 * temporary effect on the new system, with a turn count read from an empire property. After a
 * successful colonization it may zero one empire property, then moves the fleet's first
 * super-colonizer ship into the hangar garrison and asks the server to lock it in place there.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;

public class SuperColonizeFleetAction : ColonizeFleetAction
{
    public SuperColonizeFleetAction(ulong entityActionID, SuperColonizeFleetActionDefinition definition, Fleet initiator, EntityActionContext_Planet context)
        : base(entityActionID, definition, initiator, context)
    {
    }

#region Protected Constructors and Destructors

    protected SuperColonizeFleetAction()
    {
    }

#endregion

#region Protected Properties

    /// <summary>
    /// Overrides the base value so this action reports Colony as the star system state.
    /// </summary>
    protected override StarSystemState StarSystemState
    {
        get
        {
            return global::StarSystemState.Colony;
        }
    }

#endregion

#region Protected Methods

    /// <summary>
    /// Tags the sibling planets of the target with the fleet's empire before the base
    /// initialization runs.
    /// </summary>
    protected override void ClientInitialize()
    {
        Planet colonizedPlanet = this.Context_Planet.Planet;
        StarSystemNode colonizedStarSystemNode = colonizedPlanet.StarSystemNode;
        for (int i = 0; i < colonizedStarSystemNode.Planets.Count; ++i)
        {
            Planet planet = colonizedStarSystemNode.Planets[i];
            // The target planet itself is skipped, so only the other planets in its system are
            // tagged.
            if (planet != colonizedPlanet)
            {
                planet.MarkAsBeingColonized(this.Fleet.Empire);
            }
        }
        base.ClientInitialize();
    }

    /// <summary>
    /// Mirrors ClientInitialize by clearing the mark with null. It reaches the same planets only
    /// while the context planet still belongs to the same star system node.
    /// </summary>
    protected override void ClientTerminate()
    {
        Planet colonizedPlanet = this.Context_Planet.Planet;
        StarSystemNode colonizedStarSystemNode = colonizedPlanet.StarSystemNode;
        for (int i = 0; i < colonizedStarSystemNode.Planets.Count; ++i)
        {
            Planet planet = colonizedStarSystemNode.Planets[i];
            if (planet != colonizedPlanet)
            {
                planet.MarkAsBeingColonized(null);
            }
        }

        base.ClientTerminate();
    }

    /// <summary>
    /// Returns false as soon as either colonization path fails, and in that case skips the property
    /// reset and the ship transfer.
    /// </summary>
    protected override bool ColonizePlanet(Planet planet)
    {
        int temporaryEffectDuration = 0;
        SuperColonizeFleetActionDefinition superColonizeFleetActionDefinition = this.Definition as SuperColonizeFleetActionDefinition;
        Game.AssertNotNull(superColonizeFleetActionDefinition);
        SuperColonizeFleetActionDefinition.ColonizationTemporaryEffectReference temporaryEffectRef = superColonizeFleetActionDefinition.ColonizationTemporaryEffect;
        if (temporaryEffectRef != null)
        {
            // The empire property is floored to whole turns: a value of 3.7 gives 3. With no
            // effect reference the duration stays 0, and StartTemporaryEffect then does nothing.
            temporaryEffectDuration = (int) System.Math.Floor(this.Fleet.Empire.GetPropertyValue(temporaryEffectRef.DurationProperty));
        }

        DepartmentOfTheInterior departmentOfTheInterior = this.Fleet.Empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);
        DepartmentOfDefense departmentOfDefense = this.Fleet.Empire.GetAgency<DepartmentOfDefense>();
        Game.AssertNotNull(departmentOfDefense);

        // A null HomeSystemNode means the empire has no home system yet, so this colonization
        // founds it through ColonizeHome.
        if (departmentOfTheInterior.HomeSystemNode == null)
        {
            if (!this.ColonizeHome(planet, temporaryEffectDuration))
            {
                return false;
            }
        }
        else if (!this.Colonize(planet, temporaryEffectDuration))
        {
            return false;
        }

        // When the definition names a property, its base value is set to 0 and the empire is
        // refreshed so the new value takes effect.
        if (!StaticString.IsNullOrEmpty(superColonizeFleetActionDefinition.PropertyToReset))
        {
            this.Fleet.Empire.SetPropertyBaseValue(superColonizeFleetActionDefinition.PropertyToReset, 0f);
            this.Fleet.Empire.Refresh(false);
        }

        Garrison hangarGarrison = null;
        // If the repository service is missing, the ship stays in the fleet but colonization still
        // counts as successful.
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService != null)
        {
            Ship superColonizerShip = null;
            // Only the first ship flagged IsSuperColonizer is moved, even if the fleet holds
            // several.
            for (int i = 0; i < Fleet.Ships.Count; i++)
            {
                Ship ship = Fleet.Ships[i];
                if (ship.IsSuperColonizer)
                {
                    superColonizerShip = ship;
                    break;
                }
            }
            // The transfer happens only when such a ship exists and a garrison is registered under
            // HangarGUID.
            if (superColonizerShip != null && gameEntityRepositoryService.TryGetValue(this.HangarGUID, out hangarGarrison))
            {
                // The ship is taken out of the fleet before it is added to the hangar. A fleet
                // left empty is then reported to DepartmentOfDefense.
                Fleet.RemoveShip(superColonizerShip, true, false);
                hangarGarrison.AddShip(superColonizerShip, false);
                if (Fleet.IsEmpty)
                {
                    departmentOfDefense.OnFleetEmptied(Fleet);
                }
                // The lock-in order is posted only when the ship's empire has a server controller.
                if (superColonizerShip.Empire.PlayerControllers.Server != null)
                {
                    Order order = new OrderForceEntityAction(superColonizerShip.Empire.Index, LockInGarrisonShipAction.LockInGarrisonAfterColonizationActionName, superColonizerShip, new EntityActionContext_Garrison(hangarGarrison));
                    superColonizerShip.Empire.PlayerControllers.Server.PostOrder(order);
                }
            }
        }

        return true;
    }

#endregion

#region Private Constants

    /// <summary>
    /// Both tags are used as keys in the SimulationDescriptor database during ColonizeHome.
    /// </summary>
    private static readonly StaticString MajorHomeSystemTag = "MajorHomeSystem";

    private static readonly StaticString HomeSystemTag = "HomeSystem";

#endregion

#region Private Methods

    /// <summary>
    /// Founds the empire's home system. It looks up the home-planet, major-home-system and
    /// home-system descriptors, applies them to the planet and its star system, records the empire
    /// as the owner of the home system, and then asks DepartmentOfTheInterior to colonize the home
    /// with ManualHome context. Returns false if a descriptor is missing or the department's
    /// colonization fails.
    /// </summary>
    private bool ColonizeHome(Planet planet, int temporaryEffectDuration)
    {
        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        SimulationDescriptor homePlanetDescriptor;
        if (!simulationDescriptorDatabase.TryGetValue(StarSystemNode.HomePlanetTag, out homePlanetDescriptor))
        {
            Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[]
			{
				StarSystemNode.HomePlanetTag
			});
            return false;
        }

        // This descriptor is added before the other two lookups, so the planet keeps it if a later
        // lookup fails and the method returns false.
        planet.AddDescriptor(homePlanetDescriptor, false);

        SimulationDescriptor majorHomeSystemDescriptor;
        if (!simulationDescriptorDatabase.TryGetValue(SuperColonizeFleetAction.MajorHomeSystemTag, out majorHomeSystemDescriptor))
        {
            Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[]
			{
				SuperColonizeFleetAction.MajorHomeSystemTag
			});

            return false;
        }

        SimulationDescriptor homeSystemDescriptor;
        if (!simulationDescriptorDatabase.TryGetValue(SuperColonizeFleetAction.HomeSystemTag, out homeSystemDescriptor))
        {
            Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[]
			{
				SuperColonizeFleetAction.HomeSystemTag
			});

            return false;
        }

        StarSystemNode starSystemNode = planet.StarSystemNode;
        starSystemNode.SimulationObject.AddDescriptor(majorHomeSystemDescriptor);
        starSystemNode.SimulationObject.AddDescriptor(homeSystemDescriptor);
        // Stamps the star system node with this fleet's empire index as its home-system owner.
        starSystemNode.HomeSystemEmpireIndex = this.FleetEmpireIndex;

        DepartmentOfTheInterior departmentOfTheInterior = this.Fleet.Empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);

        if (!departmentOfTheInterior.ColonizeHome(planet, this.ColonizedStarSystemGUID, this.ColonizedPlanetGUID, this.HangarGUID, ColonizationContext.ManualHome))
        {
            return false;
        }

        Game.AssertNotNull(departmentOfTheInterior.HomeSystem);
        // Runs after the department's ColonizeHome succeeds, because the temporary effect and the
        // event both target the HomeSystem created by that call.
        this.StartTemporaryEffect(departmentOfTheInterior.HomeSystem, temporaryEffectDuration);
        IEventService eventService = Services.GetService<IEventService>();
        eventService.Notify(new EventColonyEstablished(this.Fleet.Empire, departmentOfTheInterior.HomeSystem));
        DepartmentOfDefense departmentOfDefense = this.Fleet.Empire.GetAgency<DepartmentOfDefense>();
        Game.AssertNotNull(departmentOfDefense);
        // Sets the blocking flag on this empire's defense department, and posts an order carrying
        // false when a server controller exists.
        departmentOfDefense.BlockManpowerEmptyEvents = true;
        if (this.Fleet.Empire.PlayerControllers.Server != null)
        {
            Order order = new OrderBlockManpowerEmptyEvents(this.Fleet.Empire.Index, false);
            this.Fleet.Empire.PlayerControllers.Server.PostOrder(order);
        }
        return true;
    }

    /// <summary>
    /// Colonizes a non-home planet and its star system with a single transiting population entry
    /// built from the faction's major population affinity, using Colony state and
    /// ColonizationByFleet context. The new colonized system is then found by node position, given
    /// SetFullOwnership(false) and the optional temporary effect.
    /// </summary>
    private bool Colonize(Planet planet, int temporaryEffectDuration)
    {
        DepartmentOfTheInterior departmentOfTheInterior = this.Fleet.Empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);
        TransitingPopulation[] transitingPopulations = new TransitingPopulation[]
		{
			new TransitingPopulation(this.Fleet.Empire.Faction.MajorPopulationAffinity.Affinity, 1, false)
		};

        if (!departmentOfTheInterior.ColonizePlanetAndStarSystem(planet, this.ColonizedStarSystemGUID, this.ColonizedPlanetGUID, this.HangarGUID, transitingPopulations, global::StarSystemState.Colony, null, ColonizationContext.ColonizationByFleet, false))
        {
            return false;
        }

        ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.GetStarSystem(planet.StarSystemNode.NodePosition, false);
        Game.AssertNotNull(colonizedStarSystem);
        colonizedStarSystem.SetFullOwnership(false);
        this.StartTemporaryEffect(colonizedStarSystem, temporaryEffectDuration);
        return true;
    }

    /// <summary>
    /// Starts the definition's temporary effect on the given system. It returns without doing
    /// anything when the duration is 0 or less, when the definition has no effect reference, or
    /// when the named TemporaryEffectDefinition cannot be found (that case is logged).
    /// </summary>
    private void StartTemporaryEffect(ColonizedStarSystem colonizedStarSystem, int temporaryEffectDuration)
    {
        if (temporaryEffectDuration <= 0)
        {
            return;
        }

        SuperColonizeFleetActionDefinition superColonizeFleetActionDefinition = this.Definition as SuperColonizeFleetActionDefinition;
        Game.AssertNotNull(superColonizeFleetActionDefinition);
        SuperColonizeFleetActionDefinition.ColonizationTemporaryEffectReference temporaryEffectRef = superColonizeFleetActionDefinition.ColonizationTemporaryEffect;
        if (temporaryEffectRef == null)
        {
            return;
        }

        DepartmentOfDevelopment departmentOfDevelopment = this.Fleet.Empire.GetAgency<DepartmentOfDevelopment>();
        Game.AssertNotNull(departmentOfDevelopment);
        float empireGameSpeedModifier = this.Fleet.Empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier);
        IDatabase<TemporaryEffectDefinition> temporaryEffectDefinitionDatabase = Databases.GetDatabase<TemporaryEffectDefinition>(false);
        Game.AssertNotNull(temporaryEffectDefinitionDatabase);
        TemporaryEffectDefinition temporaryEffectDefinition;
        if (!temporaryEffectDefinitionDatabase.TryGetValue(temporaryEffectRef.Name, out temporaryEffectDefinition))
        {
            Data.LogError("Could not retrieve TemporaryEffectDefinition '{0}", new object[]
			{
				temporaryEffectRef.Name
			});
            return;
        }

        // The effect is created with the empire's game speed multiplier, then its remaining turns
        // are replaced by the computed duration. A duration of 3 therefore lasts 3 turns whatever
        // the multiplier.
        TemporaryEffect temporaryEffect = temporaryEffectDefinition.CreateTemporaryEffect(colonizedStarSystem, empireGameSpeedModifier, new object[0]);
        if (temporaryEffectDuration > 0)
        {
            temporaryEffect.OverrideRemainingTurns(temporaryEffectDuration);
        }
        departmentOfDevelopment.StartTemporaryEffect(temporaryEffect);
    }

#endregion

    /// <summary>
    /// Name under which this action's definition is referenced.
    /// </summary>
    public static readonly StaticString ActionDefinitionReference = "SuperColonizeFleetAction";
}
