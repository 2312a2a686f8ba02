/*
 * Moves an obliterator projectile from where it stands toward a target galaxy position over a
 * scheduled time window, then strikes the destination star system when the flight ends.
 * ServerInitialize fixes DepartureTime and ArrivalTime. ClientInitialize records the start point
 * in the departure field, and ClientUpdate interpolates along that line until the arrival time
 * passes. ClientFinalize snaps the projectile to the target. If the context says it arrived, it
 * destroys the projectile and picks one of three damage routines from the destination colony's
 * defenses: super shield, shield, or none. Each routine fills an attacker report and per-empire
 * victim reports, which are then sent as events and registered with the attacker's department of
 * defense.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class MoveToObliteratorProjectileAction : EntityAction, ISerializable
{
    //this is the departure position
    private GalaxyPosition departure;

    public MoveToObliteratorProjectileAction(ulong entityActionID, MoveToObliteratorProjectileActionDefinition definition, ObliteratorProjectile obliteratorProjectile, EntityActionContext_ObliteratorProjectileMovement context)
        : base(entityActionID, definition, obliteratorProjectile, context)
    {
    }

    protected MoveToObliteratorProjectileAction()
    {
    }

    /// <summary>
    /// Returning false keeps this action in serialization, so the flight times and departure point
    /// are saved with it.
    /// </summary>
    public override bool SkipSerialization
    {
        get
        {
            return false;
        }
    }

    public ObliteratorProjectile ObliteratorProjectile
    {
        get
        {
            return this.Initiator as ObliteratorProjectile;
        }
    }

    /// <summary>
    /// The time at which the obliterator projectile starts to move.
    /// </summary>
    public double DepartureTime { get; set; }

    /// <summary>
    /// The expected time of arrival of the obliterator projectile.
    /// </summary>
    public double ArrivalTime { get; set; }

    public MoveToObliteratorProjectileActionDefinition MoveToObliteratorProjectileActionDefinition
    {
        get
        {
            return this.Definition as MoveToObliteratorProjectileActionDefinition;
        }
    }

    public EntityActionContext_ObliteratorProjectileMovement Context_ObliteratorProjectileMovement
    {
        get
        {
            return this.Context as EntityActionContext_ObliteratorProjectileMovement;
        }
    }

    /// <summary>
    /// Key under which this action's definition is registered.
    /// </summary>
    public static readonly StaticString ActionDefinitionReference = "MoveToObliteratorProjectileAction";

    /// <summary>
    /// The two times are written after the base data and must be read back in the same order by
    /// Deserialize.
    /// </summary>
    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);
        writer.Write(this.DepartureTime);
        writer.Write(this.ArrivalTime);
    }

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);
        this.DepartureTime = reader.ReadDouble();
        this.ArrivalTime = reader.ReadDouble();
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // On load, the saved departure point is restored so the finalize step can still compute
        // the strike direction.
        this.departure = serializer.SerializeAttribute<GalaxyPosition>("Departure", this.departure);
        if (serializer.Mode == Serializer.SerializationMode.LoadGame)
        {
            // Putting ArrivalTime one unit behind the current game time makes the next
            // ClientUpdate see ArrivalTime <= Game.Time and terminate at once. A loaded projectile
            // is finalized at its target instead of resuming its flight.
            this.ArrivalTime = Game.Time - 1;
        }
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
    }

    /// <summary>
    /// If the base initialization fails, false is returned and neither time is set. Example:
    /// Game.Time 10, departure delay 0.5, Start false, turn-begin estimate 2, duration 3 gives
    /// DepartureTime 12.5 and ArrivalTime 15.5.
    /// </summary>
    public override bool ServerInitialize()
    {
        if (!base.ServerInitialize())
        {
            return false;
        }

        this.DepartureTime = Game.Time + this.MoveToObliteratorProjectileActionDefinition.DepartureDelayInSecondsWithModifier;
        // When the context is not flagged as Start, departure is pushed back by the estimated
        // length of the turn-begin phase, and arrival moves back with it.
        if (!this.Context_ObliteratorProjectileMovement.Start)
        {
            this.DepartureTime += this.MoveToObliteratorProjectileActionDefinition.TurnBeginEstimatedDurationInSeconds;
        }

        this.ArrivalTime = this.DepartureTime + this.MoveToObliteratorProjectileActionDefinition.DurationInSecondsWithModifier;
        return true;
    }

    /// <summary>
    /// Ending the turn terminates the flight even if ArrivalTime has not been reached, so the
    /// finalize step with its snap to target and strike still runs.
    /// </summary>
    public override void ClientEndTurn()
    {
        base.ClientEndTurn();
        this.TerminateAction();
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();
        // The departure point must be captured here, before any ClientUpdate interpolates from it.
        this.departure = this.ObliteratorProjectile.GalaxyPosition;
        this.ObliteratorProjectile.OnStartMove();
    }

    /// <summary>
    /// Arrival is checked first, so a zero-length flight (ArrivalTime equal to DepartureTime)
    /// terminates before the ratio would divide by zero. Before departure the projectile stays put.
    /// Example: departure 12.5, arrival 15.5, Game.Time 14 gives ratio 0.5, the midpoint between
    /// departure and target.
    /// </summary>
    protected override void ClientUpdate()
    {
        base.ClientUpdate();
        if (this.ArrivalTime <= Game.Time)
        {
            this.TerminateAction();
        }
        else if (this.DepartureTime > Game.Time)
        {
            return;
        }
        else
        {
            //update position
            float ratio = (float)((Game.Time - this.DepartureTime) / (this.ArrivalTime - this.DepartureTime));
            this.ObliteratorProjectile.SetPosition(this.departure + (this.Context_ObliteratorProjectileMovement.Position - this.departure) * ratio);
        }
    }

    /// <summary>
    /// Strike on a system with no obliterator defense. If the star type has no
    /// StarDestructionDefinition, it returns with empty reports and nothing destroyed. Otherwise it
    /// runs these steps in order: strip each colony, destroy the planets, swap the node's
    /// descriptor, destroy the docked fleets, decay the roots and remove the detection probes.
    /// Unlike the shielded routines, colonies of lesser empires are not skipped here.
    /// </summary>
    private void DestroyWholeSystem(Empire obliteratorEmpire, StarSystemNode starSystemNode, int seed, out ObliteratorAttackReport attackReport, out Dictionary<int, ObliteratorVictimReport> victimReports)
    {
        attackReport = new ObliteratorAttackReport(starSystemNode, ObliterationDefense.None);
        victimReports = new Dictionary<int, ObliteratorVictimReport>();
        IDatabase<StarDestructionDefinition> database = Databases.GetDatabase<StarDestructionDefinition>(false);
        Game.AssertNotNull(database);

        StarDestructionDefinition starDestructionDefinition;
        // This early return happens before anything is changed.
        if (!database.TryGetValue(starSystemNode.Type, out starDestructionDefinition))
        {
            return;
        }

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        IEnumerable<ColonizedStarSystem> iterable = colonizedStarSystemRepositoryService.GetValues(starSystemNode.NodePosition);
        // The query result is copied into a list before the loop, which removes colonies through
        // the department of the interior as it goes.
        List<ColonizedStarSystem> victimStarSystems = new List<ColonizedStarSystem>(iterable);


        for (int i = 0; i < victimStarSystems.Count; i++)
        {
            ColonizedStarSystem victimStarSystem = victimStarSystems[i];

            int victimEmpireIndex = victimStarSystem.Empire.Index;

            ExploitedStarSystem exploitedStarSystem = victimStarSystem as ExploitedStarSystem;

            ObliteratorVictimReport victimReport = this.GetOrCreateReport(starSystemNode, ObliterationDefense.None, victimReports, victimStarSystem.Empire.Index);

            // The assigned hero is injured unconditionally, unlike the shield path where this
            // depends on a chance roll.
            if (victimStarSystem.AssignedHero != null)
            {
                victimStarSystem.AssignedHero.Injure();
            }

            // Walks backwards because removing an improvement shifts the ones after it. Any
            // improvement with a positive obliteration weight is destroyed.
            for (int index = victimStarSystem.StarSystemImprovements.Count - 1; index >= 0; index--)
            {
                StarSystemImprovement improvement = victimStarSystem.StarSystemImprovements[index];

                if (improvement.GetPropertyValue(SimulationProperties.StarSystem.ObliterationImprovementWeight) > 0f)
                {
                    attackReport.AddDestroyedImprovement(improvement);

                    victimReport.AddDestroyedImprovement(improvement);

                    victimStarSystem.RemoveStarSystemImprovement(improvement, true);
                }
            }

            if (exploitedStarSystem != null)
            {
                // kill population
                for (int pairIndex = exploitedStarSystem.Mothership.PopulationCount - 1, j = 0; j < pairIndex; ++j)
                {
                    foreach (KeyValuePair<StaticString, Population> pair in exploitedStarSystem.Mothership.PopulationsByAffinity)
                    {
                        if (pair.Value.Count > 0)
                        {
                            attackReport.AddKilledPopulation(pair.Key);

                            victimReport.AddKilledPopulation(pair.Key);

                            exploitedStarSystem.RemovePopulation(pair.Value.AffinityName, 1, null, true, true, false);

                            break;
                        }
                    }
                }
            }
            else
            {
                // kill population
                foreach (KeyValuePair<StaticString, Population> pair in victimStarSystem.CouncilPopulationsByAffinity)
                {
                    for (int pairIndex = pair.Value.Count, j = 0; j < pairIndex; ++j)
                    {
                        attackReport.AddKilledPopulation(pair.Key);

                        victimReport.AddKilledPopulation(pair.Key);
                    }
                }

                // remove other non-council populations (bio traps, prisoners, ...)
                victimStarSystem.RemoveAllPopulations();

                // After its pops are gone, the colony and its planets are removed from the owning
                // empire through that empire's department of the interior.
                DepartmentOfTheInterior doi = victimStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
                Game.AssertNotNull(doi);
                doi.RemoveColonizedStarSystemAndPlanets(victimStarSystem);
            }

            // Reports with nothing in them are dropped, so only empires that lost something
            // receive a victim event.
            if (victimReport.IsEmpty)
            {
                victimReports.Remove(victimEmpireIndex);
            }
        }

        // destructing planets (in order to destroy pops and infrastructure)
        for (int index = 0; index < starSystemNode.Planets.Count; index++)
        {
            this.DestroyPlanet(starSystemNode.Planets[index]);
        }

        // transform node
        StaticString destroyedStarSystemReference = starDestructionDefinition.Pick(seed);

        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        Game.AssertNotNull(simulationDescriptorDatabase);
        SimulationDescriptor simulationDescriptor;
        // If the descriptor is missing, the node is refreshed and the method returns before
        // fleets, roots and probes are handled.
        if (!simulationDescriptorDatabase.TryGetValue(destroyedStarSystemReference, out simulationDescriptor))
        {
            Data.LogError("Could not retrieve SimulationDescriptor '{0}", new object[] { destroyedStarSystemReference });
            starSystemNode.Refresh(false);
            return;
        }
        // Existing descriptors of the same type are removed first, so the node keeps only the new
        // one of that type.
        starSystemNode.SimulationObject.RemoveDescriptorsByType(simulationDescriptor.Type);
        starSystemNode.SimulationObject.AddDescriptor(simulationDescriptor);
        starSystemNode.Refresh(false);
        

        // destroy star system fleets
        for (int index = starSystemNode.DockedEntities.Count - 1; index >= 0; index--)
        {
            Fleet fleet = starSystemNode.DockedEntities[index];
            if (fleet.Empire is LesserEmpire)
            {
                continue;
            }

            DepartmentOfDefense victimDepartmentOfDefense = fleet.Empire.GetAgency<DepartmentOfDefense>();
            Game.AssertNotNull(victimDepartmentOfDefense);

            ObliteratorVictimReport victimReport = this.GetOrCreateReport(starSystemNode, ObliterationDefense.None, victimReports, fleet.Empire.Index);

            if (fleet.AssignedHero != null)
            {
                attackReport.AddDestroyedShip(fleet.HeroShip);

                victimReport.AddDestroyedShip(fleet.HeroShip);

                fleet.HeroShip.SetHealth(0f);

                fleet.AssignedHero.Injure();
            }

            if (fleet.IsDestroyed == false)
            {
                for (int shipIndex = fleet.Ships.Count - 1; shipIndex >= 0; shipIndex--)
                {
                    Ship ship = fleet.Ships[shipIndex];

                    attackReport.AddDestroyedShip(ship);

                    victimReport.AddDestroyedShip(ship);

                    // Motherships have their health set to zero before DestroyShip is called.
                    if (ship is Mothership)
                    {
                        ship.SetHealth(0f);
                    }

                    victimDepartmentOfDefense.DestroyShip(ship, true, true, true, obliteratorEmpire.Index);
                }
            }
        }

        // Destroy roots and soil
        if (starSystemNode.Roots != null && starSystemNode.Roots.RootingValue >= 1f)
        {
            starSystemNode.Roots.SetRootingValue(0.99f);
            starSystemNode.Roots.EmpireWhoCausedDecay = (Empire)obliteratorEmpire;
        }

        if (starSystemNode.DetectionProbes.Count > 0)
        {
            // Probes are copied into a list first, so the loop does not walk the node's probe
            // collection while probes are being destroyed through each owner's department of
            // intelligence.
            List<DetectionProbe> detectionProbes = new List<DetectionProbe>(starSystemNode.DetectionProbes.Values);
            for (int index = 0; index < detectionProbes.Count; index++)
            {
                DetectionProbe detectionProbe = detectionProbes[index];

                Empire empire = detectionProbe.Empire;

                DepartmentOfIntelligence doi = empire.GetAgency<DepartmentOfIntelligence>();
                Game.AssertNotNull(doi);

                doi.DestroyDetectionProbe(detectionProbe);
            }
        }
    }

    /// <summary>
    /// Strike on a shielded system. Random draws come from a generator seeded with the given seed.
    /// For each colony of a non-lesser empire, it may injure the hero, kills pops and destroys
    /// improvements by property-driven amounts, then refreshes the colony. Fleets not attached to
    /// the system lose a fraction of their health.
    /// </summary>
    private void DestroyPartOfSystem(Empire obliteratorEmpire, StarSystemNode starSystemNode, int seed, out ObliteratorAttackReport attackReport, out Dictionary<int, ObliteratorVictimReport> victimReports)
    {
        attackReport = new ObliteratorAttackReport(starSystemNode, ObliterationDefense.Shield);
        victimReports = new Dictionary<int, ObliteratorVictimReport>();
        Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(seed);

        //destroy colonized system
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);

        foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(starSystemNode.NodePosition))
        {
            if (colonizedStarSystem.Empire is LesserEmpire)
            {
                continue;
            }

            ObliteratorVictimReport victimReport = this.GetOrCreateReport(starSystemNode, ObliterationDefense.Shield, victimReports, colonizedStarSystem.Empire.Index);
            float chanceToLoseHero = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.HeroLossChanceOnObliteration);
            // The loss chance is a fraction scaled to a 0–100 draw: a chance of 0.25 is compared
            // against 25.
            if (colonizedStarSystem.AssignedHero != null && random.Next(100) < (chanceToLoseHero * 100))
            {
                colonizedStarSystem.AssignedHero.Injure();
            }

            int populationLost = (int)colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.PopulationLostOnObliteration);
            int populationCount = colonizedStarSystem.PopulationCount;
            // Each lost pop is picked uniformly by subtracting affinity counts from a random
            // index. Example: counts A 3 and B 2, pick 3 gives 3−3=0 (A is skipped), then 0−2=−2,
            // so B loses a pop. populationCount is decremented so the next draw spans only the
            // pops still present.
            while (populationLost > 0)
            {
                int pick = random.Next(populationCount);
                foreach (KeyValuePair<StaticString, Population> pair in colonizedStarSystem.PopulationsByAffinity)
                {
                    pick -= pair.Value.Count;
                    if (pick < 0)
                    {
                        attackReport.AddKilledPopulation(pair.Value.AffinityName);

                        victimReport.AddKilledPopulation(pair.Value.AffinityName);

                        colonizedStarSystem.RemovePopulation(pair.Value.AffinityName, 1, null, false, true, false);

                        populationCount--;
                        break;
                    }
                }
                populationLost--;
            }

            // At most one improvement with weight 100 or more is destroyed, the last one in the
            // list, because of the break.
            for (int index = colonizedStarSystem.StarSystemImprovements.Count - 1; index >= 0; index--)
            {
                StarSystemImprovement improvement = colonizedStarSystem.StarSystemImprovements[index];
                if (improvement.GetPropertyValue(SimulationProperties.StarSystem.ObliterationImprovementWeight) >= 100)
                {
                    attackReport.AddDestroyedImprovement(improvement);

                    victimReport.AddDestroyedImprovement(improvement);

                    colonizedStarSystem.RemoveStarSystemImprovement(improvement, true);
                    break;
                }
            }

            // Each extra improvement loss is a weighted draw whose range is the system's
            // ObliterationImprovementWeight. Example: system weight 40 and improvements weighing
            // 10 and 30, pick 25 gives 25−10=15, then 15−30=−15, so the second improvement is
            // destroyed.
            int improvementLost = (int)colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.ImprovementsLostOnObliteration);
            while (improvementLost > 0)
            {
                int weight = (int)colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.ObliterationImprovementWeight);
                int pick = random.Next(weight);
                for (int i = 0; i < colonizedStarSystem.StarSystemImprovements.Count; i++)
                {
                    StarSystemImprovement improvement = colonizedStarSystem.StarSystemImprovements[i];
                    pick -= ((int)improvement.GetPropertyValue(SimulationProperties.StarSystem.ObliterationImprovementWeight));
                    if (pick < 0)
                    {
                        attackReport.AddDestroyedImprovement(improvement);

                        victimReport.AddDestroyedImprovement(improvement);

                        colonizedStarSystem.RemoveStarSystemImprovement(improvement, true);
                        break;
                    }
                }
                improvementLost--;
            }
            colonizedStarSystem.Refresh(false);

            if (victimReport.IsEmpty)
            {
                victimReports.Remove(colonizedStarSystem.Empire.Index);
            }
        }

        //destroy system fleets
        float shipHealthLost = obliteratorEmpire.GetPropertyValue(SimulationProperties.Empire.EnemyShipHealthLostOnObliteration);
        for (int index = starSystemNode.DockedEntities.Count - 1; index >= 0; index--)
        {
            Fleet fleet = starSystemNode.DockedEntities[index];
            if (fleet.Empire is LesserEmpire)
            {
                continue;
            }

            // Fleets attached to the system are skipped by this damage pass.
            if (fleet.IsAttachedToSystem)
            {
                continue;
            }

            DepartmentOfDefense departmentOfDefense = fleet.Empire.GetAgency<DepartmentOfDefense>();
            Game.AssertNotNull(departmentOfDefense);

            ObliteratorVictimReport victimReport = this.GetOrCreateReport(starSystemNode, ObliterationDefense.Shield, victimReports, fleet.Empire.Index);

            if (fleet.HeroShip != null)
            {
                Ship heroShip = fleet.HeroShip;
                // Guards against dividing by a non-positive maximum health. The continue here
                // moves on to the next fleet, leaving this fleet's other ships untouched.
                if (heroShip.MaximumHealth <= 0)
                {
                    continue;
                }
                float normalizedHealth = (heroShip.Health / heroShip.MaximumHealth);
                if (normalizedHealth <= shipHealthLost)
                {
                    attackReport.AddDestroyedShip(heroShip);

                    victimReport.AddDestroyedShip(heroShip);

                    heroShip.SetHealth(0f);
                    fleet.AssignedHero.Injure();
                }
                else
                {
                    attackReport.AddDamagedShip(heroShip);

                    victimReport.AddDamagedShip(heroShip);

                    heroShip.SetHealth(normalizedHealth - shipHealthLost);
                }
            }

            for (int shipIndex = fleet.Ships.Count - 1; shipIndex >= 0; shipIndex--)
            {
                Ship ship = fleet.Ships[shipIndex];

                if (ship.MaximumHealth <= 0)
                {
                    continue;
                }
                float normalizedHealth = (ship.Health / ship.MaximumHealth);
                if (normalizedHealth <= shipHealthLost)
                {
                    attackReport.AddDestroyedShip(ship);

                    victimReport.AddDestroyedShip(ship);

                    // Destroyed here with −1 as the killer index, whereas the unshielded path
                    // passes the obliterator empire's index.
                    departmentOfDefense.DestroyShip(ship, true, true, true, -1);
                }
                else
                {
                    attackReport.AddDamagedShip(ship);

                    victimReport.AddDamagedShip(ship);

                    ship.SetHealth(normalizedHealth - shipHealthLost);
                }
            }
            // Only fleets that survived are refreshed.
            if (!fleet.IsDestroyed)
            {
                fleet.Refresh(false);
            }
        }
    }

    /// <summary>
    /// Strike on a super-shielded system. For each colony of a non-lesser empire, at most one
    /// improvement with weight 100 or more is destroyed. Fleets and pops are left alone.
    /// </summary>
    private void DestroyObliteratorShields(Empire obliteratorEmpire, StarSystemNode starSystemNode, int seed, out ObliteratorAttackReport attackReport, out Dictionary<int, ObliteratorVictimReport> victimReports)
    {
        attackReport = new ObliteratorAttackReport(starSystemNode, ObliterationDefense.SuperShield);
        victimReports = new Dictionary<int, ObliteratorVictimReport>();
        Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(seed);

        //destroy colonized system
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);

        foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(starSystemNode.NodePosition))
        {
            if (colonizedStarSystem.Empire is LesserEmpire)
            {
                continue;
            }

            ObliteratorVictimReport victimReport = this.GetOrCreateReport(starSystemNode, ObliterationDefense.SuperShield, victimReports, colonizedStarSystem.Empire.Index);
            for (int index = colonizedStarSystem.StarSystemImprovements.Count - 1; index >= 0; index--)
            {
                StarSystemImprovement improvement = colonizedStarSystem.StarSystemImprovements[index];
                if (improvement.GetPropertyValue(SimulationProperties.StarSystem.ObliterationImprovementWeight) >= 100)
                {
                    attackReport.AddDestroyedImprovement(improvement);

                    victimReport.AddDestroyedImprovement(improvement);

                    colonizedStarSystem.RemoveStarSystemImprovement(improvement, true);
                    break;
                }
            }

            if (victimReport.IsEmpty)
            {
                victimReports.Remove(colonizedStarSystem.Empire.Index);
            }
        }
    }

    /// <summary>
    /// Applies the planet-destruction action's descriptor sets in order and stops at the first one
    /// whose ApplyEffects returns true. It then refreshes the planet and signals that destruction
    /// was applied.
    /// </summary>
    private void DestroyPlanet(Planet planet)
    {
        DestroyPlanetFleetActionDefinition actionDefinition = EntityActionDefinition.GetEntityActionDefinition(DestroyPlanetFleetActionDefinition.ActionDefinitionReference) as DestroyPlanetFleetActionDefinition;
        Game.AssertNotNull(actionDefinition);
        for (int index = 0; index < actionDefinition.DescriptorSets.Length; index++)
        {
            if (actionDefinition.DescriptorSets[index].ApplyEffects(planet))
            {
                break;
            }
        }

        planet.Refresh(false);

        planet.OnDestructionApplied(true);
    }

    /// <summary>
    /// Keeps one report per empire index. The defense value is used only when the report is first
    /// created.
    /// </summary>
    private ObliteratorVictimReport GetOrCreateReport(StarSystemNode starSystemNode, ObliterationDefense defense, Dictionary<int, ObliteratorVictimReport> victimReports, int empireIndex)
    {
        if (!victimReports.ContainsKey(empireIndex))
        {
            victimReports.Add(empireIndex, new ObliteratorVictimReport(starSystemNode, defense));
        }
        return victimReports[empireIndex];
    }

    /// <summary>
    /// The snap to the context position and the stop-move notification happen whether or not the
    /// projectile arrived. A frozen context locks the projectile first.
    /// </summary>
    protected override void ClientFinalize()
    {
        if (this.Context_ObliteratorProjectileMovement.Frozen)
        {
            this.ObliteratorProjectile.IsLocked = true;
        }

        // unity object management
        this.ObliteratorProjectile.OnStopMove();
        this.ObliteratorProjectile.SetPosition(this.Context_ObliteratorProjectileMovement.Position);

        // cast obliteration
        if (this.Context_ObliteratorProjectileMovement.Arrive)
        {
            StarSystemNode destinationStarSystemNode = this.ObliteratorProjectile.Destination;
            Empire empire = this.ObliteratorProjectile.Empire;
            Game.AssertNotNull(empire);
            DepartmentOfDefense departementOfDefense = empire.GetAgency<DepartmentOfDefense>();
            Game.AssertNotNull(departementOfDefense);

            // The projectile is destroyed before the damage routines run. Its empire and
            // destination were read into locals above.
            departementOfDefense.DestroyObliteratorProjectile(this.ObliteratorProjectile);

            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            Game.AssertNotNull(colonizedStarSystemRepositoryService);
            ColonizedStarSystem colonizedStarSystem;
            // The super defense is checked only when a colony exists and has the basic defense, so
            // a super shield always implies a shield. An empty node takes the whole-system strike.
            bool hasObliteratorDefense = colonizedStarSystemRepositoryService.TryGetColony(destinationStarSystemNode.NodePosition, out colonizedStarSystem) && colonizedStarSystem.HasObliteratorDefense;
            bool hasObliteratorSuperDefense = hasObliteratorDefense && colonizedStarSystem.HasObliteratorSuperDefense;

            ObliteratorAttackReport attackReport;
            Dictionary<int, ObliteratorVictimReport> victimReports;

            if (hasObliteratorSuperDefense)
            {
                // The seed is the sum of the projectile and node GUIDs, wrapped as ulong and
                // truncated to int, so it depends only on those two identifiers.
                this.DestroyObliteratorShields((Empire)departementOfDefense.Empire, destinationStarSystemNode, (int)((ulong)this.ObliteratorProjectile.GUID + (ulong)destinationStarSystemNode.GUID), out attackReport, out victimReports);
            }
            else if (hasObliteratorDefense)
            {
                this.DestroyPartOfSystem((Empire)departementOfDefense.Empire, destinationStarSystemNode, (int)((ulong)this.ObliteratorProjectile.GUID + (ulong)destinationStarSystemNode.GUID), out attackReport, out victimReports);
            }
            else
            {
                this.DestroyWholeSystem((Empire)departementOfDefense.Empire, destinationStarSystemNode, (int)((ulong)this.ObliteratorProjectile.GUID + (ulong)destinationStarSystemNode.GUID), out attackReport, out victimReports);
            }
            // The attacker receives one event holding every victim report. Each victim empire,
            // looked up by its index key, gets its own event. All reports are registered with the
            // attacker's department of defense.
            IEventService eventService = Services.GetService<IEventService>();
            Game.AssertNotNull(eventService);
            eventService.Notify(new EventObliteratorAttackReport(empire, empire, attackReport, victimReports));
            departementOfDefense.RegisterDamageReport(attackReport);
            Game game = Game.GetGame();
            Game.AssertNotNull(game);
            foreach (KeyValuePair<int, ObliteratorVictimReport> pair in victimReports)
            {
                eventService.Notify(new EventObliteratorVictimReport(game.Empires[pair.Key], empire, pair.Value));
                departementOfDefense.RegisterDamageReport(pair.Value);
            }

            // The strike direction runs from the departure point to the target, mapped onto the
            // X/Z plane with Y set to 0.
            GalaxyPosition delta = this.Context_ObliteratorProjectileMovement.Position - this.departure;
            Vector3 obliterationDirection = new Vector3(delta.X, 0f, delta.Y);
            destinationStarSystemNode.NotifyStarObliterated(hasObliteratorDefense, hasObliteratorSuperDefense, obliterationDirection);

        }
        // Base finalization runs last, after the strike has been applied.
        base.ClientFinalize();
    }
}
