public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
    /// <summary>
    /// Checks whether the given ships can be repaired and what it would cost. It edits the caller's
    /// list in place, removing every ship that fails CanRepairShip, so afterwards the list holds
    /// only the ships the cost was computed for. The returned cost is zero on early failures but
    /// keeps the computed amount when the treasury cannot cover it.
    /// </summary>
    public static bool CanRepairShips(Empire empire, System.Collections.Generic.List<Ship> ships, out float cost, System.Collections.Generic.List<FailureInfo> failureInfos = null)
    {
        // A null or empty list and a missing empire are all reported the same way, as
        // NoShipsSelected.
        if (ships == null || ships.Count == 0 || empire == null)
        {
            FailureInfo.Add(FailureFlags.NoShipsSelected, failureInfos);
            cost = 0f;
            return false;
        }
        // Remove all non-repairable ships
        for (int index = ships.Count - 1; index >= 0; index--)
        {
            // A single ship that is still being specialized as a juggernaut rejects the whole
            // selection at once. Ships removed earlier in the loop stay removed from the caller's
            // list.
            if (ships[index].GetTags().Contains(SpecializeJuggernautShipActionDefinition.SpecializingDescriptorName))
            {
                FailureInfo.Add(FailureFlags.JuggernautSpecializationOngoing, failureInfos);
                cost = 0f;
                return false;
            }

            if (!CanRepairShip(ships[index], failureInfos))
            {
                ships.RemoveAt(index);
            }
        }
        // Reaching zero here means every ship was filtered out as not repairable, which is
        // reported as AllShipsAreHealthy.
        if (ships.Count == 0)
        {
            FailureInfo.Add(FailureFlags.AllShipsAreHealthy, failureInfos);
            cost = 0f;
            return false;
        }
        // The cost covers only the ships left after filtering.
        cost = DepartmentOfTheTreasury.GetRepairCost(empire, ships);
        // The cost is negated because the check is for money leaving the empire. It is passed by
        // ref, and whatever value the treasury writes back is not used afterwards.
        float transferAmount = -cost;
        DepartmentOfTheTreasury treasuryDepartment = empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(treasuryDepartment);
        if (!treasuryDepartment.IsTransferOfResourcePossible(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, ref transferAmount))
        {
            if (failureInfos != null)
            {
                FailureInfo.Add(FailureFlags.CannotAffordRepair, cost, failureInfos);
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks only where the ship is, not its state. A ship with no garrison, or in an encounter,
    /// fails. Fleets must be alive, in orbit and in an orbit whose influence is Owner or Friendly.
    /// A garrison that is not a Fleet, such as a hangar, passes once the encounter check is done.
    /// </summary>
    public static bool IsShipAvailableForRepair(Ship ship, System.Collections.Generic.List<FailureInfo> failureInfos = null)
    {
        if (ship.Garrison == null)
        {
            FailureInfo.Add(FailureFlags.FleetIsEmpty, failureInfos);
            return false;
        }
        if (ship.Garrison.IsInEncounter)
        {
            FailureInfo.Add(FailureFlags.EncounterInProgress, failureInfos);
            return false;
        }
        Fleet fleet = ship.Garrison as Fleet;
        if (fleet != null)
        {
            // A destroyed fleet fails without adding any failure info.
            if (fleet.IsDestroyed)
            {
                return false;
            }
            if (!fleet.Position.IsInOrbit)
            {
                FailureInfo.Add(FailureFlags.ShipsArentDocked, failureInfos);
                return false;
            }
            if (fleet.InfluenceState != Fleet.InfluenceStates.Owner && fleet.InfluenceState != Fleet.InfluenceStates.Friendly)
            {
                FailureInfo.Add(FailureFlags.FleetNotInFriendlyOrbit, failureInfos);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Checks whether a selection can be upgraded to current designs and returns the per-resource
    /// costs. Hero ships and ongoing juggernaut specialization reject the whole selection.
    /// Mercenaries are dropped silently. Privateer ships are dropped with a FleetIsPrivateers
    /// entry, so failureInfos can hold that flag even when the method returns true.
    /// </summary>
    public static bool CanRetrofitShips(Empire empire, System.Collections.Generic.List<Ship> initialShips, out System.Collections.Generic.List<RetrofitCost> costs, System.Collections.Generic.List<FailureInfo> failureInfos = null)
    {
        if (initialShips == null || initialShips.Count == 0)
        {
            FailureInfo.Add(FailureFlags.NoShipsSelected, failureInfos);
            costs = null;
            return false;
        }
        if (initialShips.Find((Ship ship) => { return ship is HeroShip; }) != null)
        {
            FailureInfo.Add(FailureFlags.CannotRetrofitHeroShip, failureInfos);
            costs = null;
            return false;
        }
        DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
        Game.AssertNotNull(departmentOfDefense);
        // GetRetrofittableShips builds a new list from the selection, so the caller's initialShips
        // is not edited by the removals below.
        System.Collections.Generic.List<Ship> retrofittableShips = departmentOfDefense.GetRetrofittableShips(initialShips);
        if (retrofittableShips.Count == 0)
        {
            FailureInfo.Add(FailureFlags.AllShipsUpToDate, failureInfos);
            costs = null;
            return false;
        }
        for (int k = retrofittableShips.Count - 1; k >= 0; k--)
        {
            Ship ship = retrofittableShips[k];
            if (ship.IsMercenary)
            {
                retrofittableShips.RemoveAt(k);
                continue;
            }
            if (retrofittableShips[k].GetTags().Contains(SpecializeJuggernautShipActionDefinition.SpecializingDescriptorName))
            {
                FailureInfo.Add(FailureFlags.JuggernautSpecializationOngoing, failureInfos);
                costs = null;
                return false;
            }
            Fleet fleet = ship.Garrison as Fleet;
            if (fleet != null && fleet.IsPrivateering)
            {
                FailureInfo.Add(FailureFlags.FleetIsPrivateers, failureInfos);
                retrofittableShips.RemoveAt(k);
                continue;
            }
        }
        // Zero here means every outdated ship was a mercenary or a privateer.
        if (retrofittableShips.Count == 0)
        {
            FailureInfo.Add(FailureFlags.CannotRetrofitShip, failureInfos);
            costs = null;
            return false;
        }
        // Without a treasury, costs stays null and affordability is not checked at all.
        DepartmentOfTheTreasury treasuryDepartment = empire.GetAgency<DepartmentOfTheTreasury>();
        if (treasuryDepartment != null)
        {
            costs = DepartmentOfTheTreasury.GetRetrofitCosts(empire, retrofittableShips);
            // Each resource is checked on its own. The first one that cannot be paid fails the
            // call, and the failure carries the full cost list so every cost can be shown.
            for (int l = 0; l < costs.Count; l++)
            {
                RetrofitCost retrofitCost = costs[l];
                float transferAmount = -retrofitCost.Value;
                if (!treasuryDepartment.IsTransferOfResourcePossible(empire.SimulationObject, retrofitCost.ResourceName, ref transferAmount))
                {
                    FailureInfo.Add(FailureFlags.CannotAffordRetrofit, costs.ToArray(), empire, failureInfos);
                    return false;
                }
            }
        }
        else
        {
            costs = null;
        }
        // Availability is checked after the costs are computed. On an availability failure, costs
        // is still filled in. One unavailable ship fails the whole selection.
        for (int m = 0; m < retrofittableShips.Count; m++)
        {
            if (!IsShipAvailableForRepair(retrofittableShips[m], failureInfos))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Single-ship version for a chosen target design. The checks run in a fixed order and the
    /// first failure is the only one reported. costs is reset first, so every early return leaves
    /// it null.
    /// </summary>
    public static bool CanRetrofitShip(Empire empire, Ship ship, ShipDesign shipDesign, out System.Collections.Generic.List<RetrofitCost> costs, System.Collections.Generic.List<FailureInfo> failureInfos = null)
    {
        Game.AssertNotNull(empire);
        Game.AssertNotNull(ship);
        Game.AssertNotNull(shipDesign);
        costs = null;
        if (ship.IsMercenary)
        {
            FailureInfo.Add(FailureFlags.CannotRetrofitShip, failureInfos);
            return false;
        }
        Fleet fleet = ship.Garrison as Fleet;
        if (fleet != null && fleet.IsPrivateering)
        {
            FailureInfo.Add(FailureFlags.FleetIsPrivateers, failureInfos);
            return false;
        }
        // A ship that already uses the target design counts as up to date.
        if (ship.ShipDesign == shipDesign)
        {
            FailureInfo.Add(FailureFlags.AllShipsUpToDate, failureInfos);
            return false;
        }
        // A locked garrison is reported as the system being frozen.
        if (ship.Garrison.IsLocked)
        {
            FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
            return false;
        }
        if (ship.GetTags().Contains(SpecializeJuggernautShipActionDefinition.SpecializingDescriptorName))
        {
            FailureInfo.Add(FailureFlags.JuggernautSpecializationOngoing, failureInfos);
            return false;
        }
        DepartmentOfTheTreasury treasuryDepartment = empire.GetAgency<DepartmentOfTheTreasury>();
        if (treasuryDepartment != null)
        {
            costs = DepartmentOfTheTreasury.GetRetrofitCosts(empire, ship, shipDesign);
            for (int i = 0; i < costs.Count; i++)
            {
                RetrofitCost retrofitCost = costs[i];
                float transferAmount = -retrofitCost.Value;
                if (!treasuryDepartment.IsTransferOfResourcePossible(empire.SimulationObject, retrofitCost.ResourceName, ref transferAmount))
                {
                    // The cost failure entry is only built when a list was supplied.
                    if (failureInfos != null)
                    {
                        FailureInfo.Add(FailureFlags.CannotAffordRetrofit, costs.ToArray(), empire, failureInfos);
                    }
                    return false;
                }
            }
        }
        else
        {
            costs = null;
        }
        if (!IsShipAvailableForRepair(ship, failureInfos))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// A null or invalid design is ignored without any report. The ship then keeps whatever design
    /// it had, which for a newly created ship means none.
    /// </summary>
    public static void ApplyShipDesignToShip(Ship ship, ShipDesign shipDesign)
    {
        if (shipDesign == null || !shipDesign.IsValid)
        {
            return;
        }
        ship.BindShipDesign(shipDesign, true);
    }

    /// <summary>
    /// Narrows fleets in place to the ones that join a battle together with mainFleet. The steps
    /// run in order and return as soon as a single fleet is left. The main fleet is moved to the
    /// front, and fleets[0] is never removed by the cap or role passes.
    /// </summary>
    public static void FilterDefenderFleets(Fleet mainFleet, System.Collections.Generic.List<Fleet> fleets, float commandPointsMax)
    {
        // Nothing to filter when there are no candidates and no main fleet.
        if (fleets.Count <= 0 && mainFleet == null)
        {
            return;
        }
        // A main fleet that does not belong to a major empire fights alone; every other candidate
        // is discarded.
        if (mainFleet != null && !(mainFleet.DisplayedEmpire is MajorEmpire))
        {
            fleets.Clear();
            fleets.Add(mainFleet);
            return;
        }
        DepartmentOfDefense.FilterAutomatedFleets(mainFleet, fleets);
        if (fleets.Count == 1)
        {
            return;
        }
        DepartmentOfDefense.FilterPrivateers(mainFleet, fleets);
        if (fleets.Count == 1)
        {
            return;
        }
        // The sort decides precedence: fleets earlier in the order claim command points first, so
        // later ones are the ones cut by the cap.
        fleets.Sort((Fleet left, Fleet right) => { return left.CompareForAutoMergeInBattleTo(right); });
        int mainFleetIndex = fleets.IndexOf(mainFleet);
        // IndexOf gives -1 when mainFleet is absent and 0 when it is already first; only a later
        // position needs the move.
        if (mainFleetIndex > 0)
        {
            fleets.RemoveAt(mainFleetIndex);
            fleets.Insert(0, mainFleet);
        }
        // The running total starts from the main fleet's points. Example with a maximum of 10, a
        // main fleet of 4 and candidates of 3, 3 and 2: 4+3=7 is kept, 7+3=10 is dropped because
        // reaching the maximum exactly counts as too many, and 7+2=9 is kept.
        float commandPointsTotal = (mainFleet != null) ? mainFleet.CommandPoints : 0f;
        for (int i = 1; i < fleets.Count; i++)
        {
            Fleet candidateFleet = fleets[i];
            float newCommandPointsTotal = candidateFleet.CommandPoints + commandPointsTotal;
            if (newCommandPointsTotal >= commandPointsMax)
            {
                fleets.RemoveAt(i);
                // Stepping i back keeps the next fleet from being skipped after RemoveAt.
                i--;
            }
            else
            {
                commandPointsTotal = newCommandPointsTotal;
            }
        }
        // A fleet is dropped when one of its ships is marked one-per-role and shares its role name
        // with any ship in any other fleet still in the list. The other ship does not need the
        // flag. Because later fleets are compared too, with fleets [A, B, C] where B and C both
        // carry such a role, B is removed first and C then survives.
        for (int j = 1; j < fleets.Count; j++)
        {
            Fleet checkedFleet = fleets[j];
            bool hasDuplicateRole = false;
            for (int k = 0; k < checkedFleet.Ships.Count; k++)
            {
                Ship uniqueRoleShip = checkedFleet.Ships[k];
                if (uniqueRoleShip.OnlyOneOfRolePerEncounterGroup)
                {
                    for (int l = 0; l < fleets.Count; l++)
                    {
                        if (j != l)
                        {
                            Fleet otherFleet = fleets[l];
                            for (int m = 0; m < otherFleet.Ships.Count; m++)
                            {
                                Ship otherShip = otherFleet.Ships[m];
                                if (uniqueRoleShip.ShipDesign.Role.Name == otherShip.ShipDesign.Role.Name)
                                {
                                    hasDuplicateRole = true;
                                    break;
                                }
                            }
                            if (hasDuplicateRole)
                            {
                                break;
                            }
                        }
                    }
                    if (hasDuplicateRole)
                    {
                        break;
                    }
                }
            }
            if (hasDuplicateRole)
            {
                fleets.RemoveAt(j);
                j--;
            }
        }
    }

    /// <summary>
    /// Keeps only fleets whose automation matches mainFleet's. Without a main fleet, automated
    /// fleets are kept only when every candidate is automated; otherwise the manual ones stay. An
    /// empty list stays empty.
    /// </summary>
    public static void FilterAutomatedFleets(Fleet mainFleet, System.Collections.Generic.List<Fleet> fleets)
    {
        bool keepAutomated = true;
        if (mainFleet != null)
        {
            keepAutomated = mainFleet.IsAutomated;
        }
        else
        {
            for (int i = 0; i < fleets.Count; i++)
            {
                if (!fleets[i].IsAutomated)
                {
                    keepAutomated = false;
                    break;
                }
            }
        }
        for (int j = fleets.Count - 1; j >= 0; j--)
        {
            if (fleets[j].IsAutomated != keepAutomated)
            {
                fleets.RemoveAt(j);
            }
        }
    }

    /// <summary>
    /// When no candidate belongs to a major empire, the list is cut to mainFleet or, failing that,
    /// to the candidate with the most command points. Because the comparison is strict, the first
    /// such fleet wins a tie. An empty list with no main fleet becomes a list holding one null.
    /// Otherwise, only the fleets of major empires are kept.
    /// </summary>
    public static void FilterPrivateers(Fleet mainFleet, System.Collections.Generic.List<Fleet> fleets)
    {
        bool hasNoMajorEmpireFleet = true;
        for (int i = 0; i < fleets.Count; i++)
        {
            if (fleets[i].DisplayedEmpire is MajorEmpire)
            {
                hasNoMajorEmpireFleet = false;
                break;
            }
        }
        if (hasNoMajorEmpireFleet)
        {
            Fleet fleet = null;
            if (mainFleet != null)
            {
                fleet = mainFleet;
            }
            else
            {
                float bestCommandPoints = float.MinValue;
                for (int j = 0; j < fleets.Count; j++)
                {
                    if (fleets[j].CommandPoints > bestCommandPoints)
                    {
                        fleet = fleets[j];
                        bestCommandPoints = fleets[j].CommandPoints;
                    }
                }
            }
            fleets.Clear();
            fleets.Add(fleet);
            return;
        }
        for (int k = fleets.Count - 1; k >= 0; k--)
        {
            if (!(fleets[k].DisplayedEmpire is MajorEmpire))
            {
                fleets.RemoveAt(k);
            }
        }
    }

    /// <summary>
    /// Reacts only when the eliminated empire is this department's own. The authorized path wrecks
    /// the motherships; the other path destroys every entity except them.
    /// </summary>
    public void OnEmpireEliminated(Empire empire, bool authorized)
    {
        if (empire.Index != base.Empire.Index)
        {
            return;
        }
        if (authorized)
        {
            this.ServerWreckAllMotherships();
        }
        else
        {
            this.ClientDestroyAllEntitiesButMotherships();
        }
    }

    /// <summary>
    /// Checks whether the fleet can be disbanded into the hangar of the star system it orbits and
    /// returns the first failure found. The fleet must be in orbit, modifiable, out of encounters
    /// and unlocked. It may not be a lone hero, and none of its ships may be bound to staying in a
    /// fleet. The orbit must be a colony of the fleet's empire that has a hangar.
    /// </summary>
    public bool CanDisbandFleet(Fleet fleet, out FailureInfo failureInfo)
    {
        if (!fleet.Position.IsInOrbit)
        {
            failureInfo = new FailureInfo(FailureFlags.FleetNotInOrbit);
            return false;
        }
        if (fleet.IsReadOnly)
        {
            failureInfo = new FailureInfo(FailureFlags.OneOfFleetsCannotBeModified, fleet.LocalizedName);
            return false;
        }
        if (fleet.IsInEncounter)
        {
            failureInfo = new FailureInfo(FailureFlags.EncounterInProgress);
            return false;
        }
        if (fleet.ShipsCount == 0 && fleet.AssignedHero != null)
        {
            failureInfo = new FailureInfo(FailureFlags.FleetCannotDisbandLoneHero);
            return false;
        }
        if (fleet.IsLocked)
        {
            failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
            return false;
        }
        for (int i = 0; i < fleet.ShipsCount; i++)
        {
            if (fleet.Ships[i].AlwaysInSameFleet || fleet.Ships[i].AlwaysInAFleet)
            {
                failureInfo = new FailureInfo(FailureFlags.ShipCannotBeInHangar, fleet.Ships[i].ShipDesign.LocalizedName);
                return false;
            }
        }
        GameNode orbit = fleet.Position.GetOrbit();
        ColonizedStarSystem colonizedStarSystem;
        // The colony is looked up for the fleet's own empire, while the hangar below comes from
        // this department's dictionary.
        if (!this.colonizedStarSystemRepositoryService.Target.TryGetValue(fleet.Empire, orbit.NodePosition, out colonizedStarSystem))
        {
            failureInfo = new FailureInfo(FailureFlags.FleetNotInFriendlyOrbit);
            return false;
        }
        if (colonizedStarSystem.State != StarSystemState.Colony)
        {
            failureInfo = new FailureInfo(FailureFlags.StarSystemStateIsntColony);
            return false;
        }
        Garrison hangar = this.GetHangar<ColonizedStarSystem>(colonizedStarSystem);
        if (hangar == null)
        {
            failureInfo = new FailureInfo(FailureFlags.SystemHasNoHangar);
            return false;
        }
        StarSystemNode starSystemNode = orbit as StarSystemNode;
        // A blacked-out system blocks the disband only when it yields a non-empty failure flag for
        // this empire.
        if (starSystemNode != null && starSystemNode.IsBlackedOut)
        {
            StaticString blackoutFailureFlag = starSystemNode.GetBlackoutFailureFlag(fleet.Empire);
            if (!StaticString.IsNullOrEmpty(blackoutFailureFlag))
            {
                failureInfo = new FailureInfo(blackoutFailureFlag);
                return false;
            }
        }
        failureInfo = null;
        return true;
    }

    /// <summary>
    /// Gives a context at most one hangar, keyed by the context's GUID. A null context, a context
    /// that already has a hangar, or an invalid GUID is ignored without effect. The hangar is
    /// registered only while the repository service is alive, then attached as a child and the
    /// context is refreshed.
    /// </summary>
    public void AddHangarTo<T>(T context, GameEntityGUID hangarGUID) where T : SimulationObjectWrapper, IGameEntityWithPosition
    {
        if (context == null)
        {
            return;
        }
        if (this.hangarsByGameEntityGUID.ContainsKey(context.GUID))
        {
            return;
        }
        if (!hangarGUID.IsValid)
        {
            return;
        }
        Hangar hangar = new Hangar(hangarGUID);
        this.hangarsByGameEntityGUID.Add(context.GUID, hangar);
        hangar.Empire = this.empire;
        hangar.OwnerEntity = context;
        if (this.gameEntityRepositoryService.IsAlive)
        {
            this.gameEntityRepositoryService.Target.Register(hangar);
        }
        context.AddChild(hangar);
        context.Refresh(false);
    }

    /// <summary>
    /// Tears down the context's hangar. The hangar is unregistered and every ship in it is
    /// destroyed. It is then detached and the context refreshed, and the hangar is disposed last,
    /// because the earlier steps still use it.
    /// </summary>
    public void RemoveHangarFrom<T>(T context) where T : SimulationObjectWrapper, IGameEntity
    {
        if (context == null)
        {
            return;
        }
        if (!this.hangarsByGameEntityGUID.ContainsKey(context.GUID))
        {
            return;
        }
        Hangar hangar = this.hangarsByGameEntityGUID[context.GUID];
        this.hangarsByGameEntityGUID.Remove(context.GUID);
        if (this.gameEntityRepositoryService.IsAlive)
        {
            this.gameEntityRepositoryService.Target.Unregister(hangar);
        }
        // Ships are destroyed from the back. Every destruction passes isDecoupledByDestruction
        // true except the last one, at index 0, which passes false.
        for (int i = hangar.Ships.Count - 1; i >= 0; i--)
        {
            bool isLastDestroyed = i == 0;
            Ship ship = hangar.Ships[i];
            bool isDecoupledByDestruction = !isLastDestroyed;
            this.DestroyShip(ship, true, true, true, -1, isDecoupledByDestruction);
        }
        hangar.OnDestroyed();
        hangar.Empire = null;
        hangar.OwnerEntity = null;
        context.RemoveChild(hangar);
        context.Refresh(false);
        hangar.Dispose();
    }

    /// <summary>
    /// Moves the source's hangar, with its ships, onto the destination. The destination's existing
    /// hangar is removed first, which destroys its ships. The hangar is unregistered while its key
    /// and parent change and registered again afterwards. Manpower refill is then flagged dirty.
    /// </summary>
    public void TransferHangar<T>(T sourceContext, T destinationContext) where T : SimulationObjectWrapper, IGameEntityWithPosition
    {
        if (sourceContext == null || destinationContext == null)
        {
            return;
        }
        if (!this.hangarsByGameEntityGUID.ContainsKey(sourceContext.GUID))
        {
            return;
        }
        this.RemoveHangarFrom<T>(destinationContext);
        Hangar hangar = this.hangarsByGameEntityGUID[sourceContext.GUID];
        Game.AssertNotNull(hangar);
        // The repository service is fetched here rather than read from the department's field, and
        // is used without an IsAlive check.
        IGameEntityRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        service.Unregister(hangar);
        this.hangarsByGameEntityGUID.Remove(sourceContext.GUID);
        sourceContext.RemoveChild(hangar);
        sourceContext.Refresh(false);
        this.hangarsByGameEntityGUID.Add(destinationContext.GUID, hangar);
        hangar.OwnerEntity = destinationContext;
        destinationContext.AddChild(hangar);
        destinationContext.Refresh(false);
        service.Register(hangar);
        this.ManpowerRefillDirty = true;
    }

    /// <summary>
    /// Finds this empire's colonized system at the position and returns its hangar, or null when
    /// there is no such system or it has no hangar.
    /// </summary>
    public Hangar GetHangar(NodePosition nodePosition)
    {
        ColonizedStarSystem hangarSystem = this.colonizedStarSystemRepositoryService.Target.GetValue(this.empire, nodePosition);
        if (hangarSystem == null)
        {
            return null;
        }
        return this.GetHangar<ColonizedStarSystem>(hangarSystem);
    }

    public Hangar GetHangar<T>(T context) where T : SimulationObjectWrapper, IGameEntityWithGalaxyPosition
    {
        if (!this.hangarsByGameEntityGUID.ContainsKey(context.GUID))
        {
            return null;
        }
        return this.hangarsByGameEntityGUID[context.GUID];
    }

    /// <summary>
    /// Mothership designs get a mothership body, with its council and populations; all others get a
    /// plain ship. Null is returned only when the GUID is invalid. The design is then bound through
    /// ApplyShipDesignToShip.
    /// </summary>
    public Ship CreateShip(GameEntityGUID shipGUID, ShipDesign shipDesign)
    {
        Ship ship;
        if (shipDesign.IsMothershipDesign)
        {
            ship = this.CreateEmptyMothership(shipGUID);
        }
        else
        {
            ship = this.CreateEmptyShip(shipGUID);
        }
        if (ship == null)
        {
            return null;
        }
        DepartmentOfDefense.ApplyShipDesignToShip(ship, shipDesign);
        return ship;
    }

    public HeroShip CreateHeroShip(GameEntityGUID shipGUID, ShipDesign shipDesign)
    {
        HeroShip heroShip = this.CreateEmptyHeroShip(shipGUID);
        if (heroShip == null)
        {
            return null;
        }
        DepartmentOfDefense.ApplyShipDesignToShip(heroShip, shipDesign);
        return heroShip;
    }

    /// <summary>
    /// Creates a ship and places it in a garrison. Construction effects of a colony apply only when
    /// the garrison is a hangar owned by a colonized star system. Experience is added after the
    /// ship joins the garrison, and properties are reset after both steps. Manpower is refilled
    /// after the reset, unless fillManpower is false, and the empire is refreshed last.
    /// </summary>
    public Ship CreateShipInGarrison(GameEntityGUID shipGUID, ShipDesign shipDesign, Garrison garrison, bool discreet = false, bool fillManpower = true)
    {
        Ship ship = this.CreateShip(shipGUID, shipDesign);
        if (ship == null)
        {
            return null;
        }
        Hangar hangar = garrison as Hangar;
        if (hangar != null)
        {
            ColonizedStarSystem colonizedStarSystem = hangar.OwnerEntity as ColonizedStarSystem;
            if (colonizedStarSystem != null)
            {
                this.ApplyShipConditionalConstructionEffects(ship, colonizedStarSystem);
            }
        }
        garrison.AddShip(ship, discreet);
        ship.AddExperience(garrison.ExperienceAtShipCreation);
        ship.ResetProperties(true);
        if (fillManpower)
        {
            ship.RefillManpower();
        }
        this.Empire.Refresh(false);
        return ship;
    }

    /// <summary>
    /// Only factions with a major population affinity get anything: a single boarded population of
    /// that affinity with a count of zero, replacing what the ship had on board.
    /// </summary>
    public void BoardPopulationOnShip(Ship ship, Garrison garrison)
    {
        if (ship.Empire.Faction.MajorPopulationAffinity != null)
        {
            TransitingPopulation[] boardedPopulations = new TransitingPopulation[1];
            boardedPopulations[0] = new TransitingPopulation(ship.Empire.Faction.MajorPopulationAffinity.Affinity, 0, false);
            ship.SetPopulationOnBoard(boardedPopulations);
        }
    }

    /// <summary>
    /// Builds and loads a bare ship with no design, registering it when the repository service is
    /// alive. An invalid GUID gives null.
    /// </summary>
    public Ship CreateEmptyShip(GameEntityGUID shipGUID)
    {
        if (!shipGUID.IsValid)
        {
            return null;
        }
        Ship ship = new Ship(shipGUID, default(Cyrotor.Path.ModifierForwardType));
        ship.Load();
        if (this.gameEntityRepositoryService.IsAlive)
        {
            this.gameEntityRepositoryService.Target.Register(ship);
        }
        return ship;
    }

    public HeroShip CreateEmptyHeroShip(GameEntityGUID shipGUID)
    {
        if (!shipGUID.IsValid)
        {
            return null;
        }
        HeroShip heroShip = new HeroShip(shipGUID);
        heroShip.Load();
        if (this.gameEntityRepositoryService.IsAlive)
        {
            this.gameEntityRepositoryService.Target.Register(heroShip);
        }
        return heroShip;
    }

    /// <summary>
    /// Unlike the other empty ships, a mothership gets a council and the current game before
    /// registration. It then receives the faction's major population and each minor starting
    /// population with their counts.
    /// </summary>
    public Mothership CreateEmptyMothership(GameEntityGUID shipGUID)
    {
        if (!shipGUID.IsValid)
        {
            return null;
        }
        Mothership mothership = new Mothership(shipGUID, this.empire);
        mothership.Load();
        base.Empire.GetAgency<DepartmentOfDomesticAffairs>().AddCouncilTo<Mothership>(mothership);
        Game game = Game.GetGame();
        Game.AssertNotNull(game);
        mothership.LoadGame(game);
        if (this.gameEntityRepositoryService.IsAlive)
        {
            this.gameEntityRepositoryService.Target.Register(mothership);
        }
        if (this.empire.Faction.MajorPopulationAffinity != null)
        {
            mothership.AddPopulation(this.empire.Faction.MajorPopulationAffinity.Affinity, this.empire.Faction.MajorPopulationAffinity.Count, true);
        }
        if (this.empire.Faction.MinorPopulationAffinities != null)
        {
            for (int i = 0; i < this.empire.Faction.MinorPopulationAffinities.Length; i++)
            {
                Faction.StartingPopulation startingPopulation = this.empire.Faction.MinorPopulationAffinities[i];
                mothership.AddPopulation(startingPopulation.Affinity, startingPopulation.Count, true);
            }
        }
        return mothership;
    }

    /// <summary>
    /// Builds a fleet for this empire at a position. The descriptor is applied after the fleet is
    /// added to the department, and then minigame teams are found. Invisible spawning is used when
    /// asked or when the empire's FleetsSpawnInvisible property is at least 1. The fleet is queued
    /// as waiting to be docked and is registered last.
    /// </summary>
    public Fleet CreateFleet(GameEntityGUID fleetGUID, NodePosition position, bool ignoreSurrogate = false, SimulationDescriptor descriptorToApplyOnFleet = null, bool handleInvisibleFleet = false)
    {
        Fleet fleet = new Fleet(fleetGUID);
        fleet.Load();
        fleet.BaseEmpire = this.empire;
        fleet.Empire = this.empire;
        this.AddFleet(fleet);
        if (descriptorToApplyOnFleet != null)
        {
            fleet.AddDescriptor(descriptorToApplyOnFleet, false);
        }
        fleet.FindNewMinigameTeams();
        if (handleInvisibleFleet || this.empire.GetPropertyValue(SimulationProperties.Empire.FleetsSpawnInvisible) >= 1f)
        {
            this.HandleInvisibleFleetSpawn(fleet, position);
        }
        fleet.PresetPosition(position);
        // Setting the previous galaxy position to the current one makes the new fleet start with
        // no prior position of its own.
        fleet.ForcePreviousGalaxyPosition(fleet.GalaxyPosition);
        fleet.RefreshInfluence(false);
        this.fleetsWaitingToBeDocked.Add(fleet.GUID);
        fleet.LocalizedName = this.fleetNameGenerator.GenerateLocalizedFleetName();
        fleet.PrivateerName = string.Empty;
        if (this.empire is MajorEmpire)
        {
            Cyrotor.Unity.Game.IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
            Game.AssertNotNull(gameService);
            Game game = gameService.Game as Game;
            Game.AssertNotNull(game);
            // Only the first pirate empire is used, because of the break. With no pirate empires
            // the privateer name stays empty.
            foreach (PirateEmpire pirateEmpire in game.EnumerablePirateEmpires)
            {
                DepartmentOfDefense pirateDefense = pirateEmpire.GetAgency<DepartmentOfDefense>();
                Game.AssertNotNull(pirateDefense);
                fleet.PrivateerName = pirateDefense.fleetNameGenerator.GenerateLocalizedFleetName();
                break;
            }
        }
        if (this.gameEntityRepositoryService.IsAlive)
        {
            this.gameEntityRepositoryService.Target.Register(fleet);
        }
        return fleet;
    }

    /// <summary>
    /// Moves ships out of a garrison into the new fleets the descriptions list. Each description's
    /// ships are all looked up before anything moves, so a missing ship stops before that fleet is
    /// made. Fleets from earlier descriptions remain created and filled.
    /// </summary>
    public void CreateFleetsFromDescriptions(Garrison sourceGarrison, OrderCreateFleetsFromGarrison.FleetDescription[] fleetDescriptions, NodePosition nodePosition)
    {
        int movedShipCount = 0;
        System.Collections.Generic.List<Ship> descriptionShips = new System.Collections.Generic.List<Ship>();
        for (int i = 0; i < fleetDescriptions.Length; i++)
        {
            OrderCreateFleetsFromGarrison.FleetDescription fleetDescription = fleetDescriptions[i];
            descriptionShips.Clear();
            for (int j = 0; j < fleetDescription.ShipGUIDs.Length; j++)
            {
                Ship shipByGUID = sourceGarrison.GetShipByGUID(fleetDescription.ShipGUIDs[j]);
                if (shipByGUID == null)
                {
                    Game.LogError("CreateFleetsFromDescriptions failed: Ship not found in source garrison.", new object[0]);
                    return;
                }
                descriptionShips.Add(shipByGUID);
            }
            Fleet fleet = this.CreateFleet(fleetDescription.FleetGUID, nodePosition, false, null, false);
            for (int k = 0; k < descriptionShips.Count; k++)
            {
                // Only the very last removal overall passes false as the third RemoveShip
                // argument, and only each fleet's final addition passes false to AddShip. For
                // descriptions of 3 and 2 ships, RemoveShip gets true, true, true, true, false and
                // AddShip gets true, true, false and then true, false.
                bool isLastShipOverall = i == fleetDescriptions.Length - 1 && k == descriptionShips.Count - 1;
                sourceGarrison.RemoveShip(descriptionShips[k], true, !isLastShipOverall);
                bool isLastShipOfFleet = k == descriptionShips.Count - 1;
                fleet.AddShip(descriptionShips[k], !isLastShipOfFleet);
            }
            movedShipCount += descriptionShips.Count;
        }
        Game.Log("[Fleets] Moved {0} ships from {1} to {2} new garrison(s)", new object[]
        {
            movedShipCount,
            sourceGarrison,
            fleetDescriptions.Length
        });
    }

    /// <summary>
    /// Splits the ships into groups, in the order given, by command points. A group is closed when
    /// the next ship would push it strictly above the empire's maximum, so a group may reach the
    /// maximum exactly. With a maximum of 10 and ships of 4, 4, 3 and 5, the groups are [4, 4] and
    /// [3, 5]. A GUID failure returns null and discards every group built so far.
    /// </summary>
    public OrderCreateFleetsFromGarrison.FleetDescription[] CreateFleetDescriptions(Garrison sourceGarrison, GameEntityGUID[] shipGUIDs)
    {
        float maximumCommandPoints = (float)this.MaximumCommandPoints;
        float fleetCommandPoints = 0f;
        System.Collections.Generic.List<OrderCreateFleetsFromGarrison.FleetDescription> splitDescriptions = new System.Collections.Generic.List<OrderCreateFleetsFromGarrison.FleetDescription>();
        System.Collections.Generic.List<GameEntityGUID> fleetShipGUIDs = new System.Collections.Generic.List<GameEntityGUID>();
        for (int i = 0; i < shipGUIDs.Length; i++)
        {
            Ship shipByGUID = sourceGarrison.GetShipByGUID(shipGUIDs[i]);
            Game.AssertNotNull(shipByGUID);
            float shipCommandPoints = shipByGUID.GetPropertyValue(SimulationProperties.Garrison.CommandPoints);
            // A ship worth more than the maximum on its own, met while the current group is empty,
            // first closes a group with no ships.
            if (fleetCommandPoints + shipCommandPoints > maximumCommandPoints)
            {
                GameEntityGUID fullFleetGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
                if (!fullFleetGUID.IsValid)
                {
                    Game.LogWarning("CreateFleetDescriptions failed: GUID generation failed.", new object[0]);
                    return null;
                }
                splitDescriptions.Add(new OrderCreateFleetsFromGarrison.FleetDescription(fullFleetGUID, fleetShipGUIDs.ToArray()));
                fleetShipGUIDs.Clear();
                fleetCommandPoints = 0f;
            }
            fleetCommandPoints += shipCommandPoints;
            fleetShipGUIDs.Add(shipByGUID.GUID);
        }
        // The ships still collected after the loop form the last group.
        if (fleetShipGUIDs.Count > 0)
        {
            GameEntityGUID lastFleetGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
            if (!lastFleetGUID.IsValid)
            {
                Game.LogError("CreateFleetDescriptions failed because the generated GUID is not valid.", new object[0]);
                return null;
            }
            splitDescriptions.Add(new OrderCreateFleetsFromGarrison.FleetDescription(lastFleetGUID, fleetShipGUIDs.ToArray()));
            fleetShipGUIDs.Clear();
        }
        return splitDescriptions.ToArray();
    }
}
