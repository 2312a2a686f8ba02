/*
 * Defines the fleet-attack action: which fleets may attack, which fleets docked at the same orbit
 * may be targeted, and what per-ship costs an attack needs. A target context wraps a Garrison,
 * built from the object or from its GUID. CheckInitiator screens the attacker: it must not be
 * docking, must be able to fight, must be in orbit, no other empire may be preparing an encounter
 * there, and it must not be under a protecting empire's influence. CheckContext screens each
 * target and finishes with the attacking-ship cost for every ship. GetAvailableContext returns the
 * first docked fleet that passes, while BuildTargetsList collects every visible passing target and
 * sorts them.
 */
#region Using Directives

using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;

#endregion

[XmlRoot("AttackFleetAction")]
[XmlType("AttackFleetAction")]
public class AttackFleetActionDefinition : FleetActionDefinition
{
    #region Constructors

    public AttackFleetActionDefinition()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Costs each attacking ship must be able to pay, read from the "AttackingShipCost" XML
    /// element. When the element is absent, the attacking-cost check passes.
    /// </summary>
    [XmlElement(Type = typeof(ShipCostProvider), ElementName = "AttackingShipCost")]
    public ShipCostProvider AttackingShipCost { get; protected set; }

    /// <summary>
    /// Defender-side counterpart, read from the "DefendingShipCost" element and tested by
    /// CheckDefendingShipCost.
    /// </summary>
    [XmlElement(Type = typeof(ShipCostProvider), ElementName = "DefendingShipCost")]
    public ShipCostProvider DefendingShipCost { get; protected set; }

    public override bool IsAbleToFindAvailableContexts
    {
        get
        {
            return true;
        }
    }

    public override bool IsContextNeeded
    {
        get
        {
            return true;
        }
    }

    public override bool ActionOverTime
    {
        get
        {
            return true;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Clears the list it is given and refills it, so one list can be reused across calls; an
    /// attacker that fails CheckInitiator leaves the list empty. No failure list is passed to the
    /// checks, so rejected targets leave no failure info.
    /// </summary>
    public void BuildTargetsList(Fleet fleet, ref List<EntityActionContext_Garrison> potentialTargets)
    {
        potentialTargets.Clear();

        if (this.CheckInitiator(fleet) == false)
        {
            return;
        }

        GameNode gameNode = fleet.Position.GetOrbit();
        Game.AssertNotNull(gameNode);

        foreach (Fleet dockedFleet in gameNode.DockedEntities)
        {
            // The attacker is docked at the same node, so it is excluded along with destroyed
            // fleets.
            if (dockedFleet.IsDestroyed || dockedFleet == fleet)
            {
                continue;
            }

            // Layers are compared as bytes, so any layer ranked below Visible for the attacker's
            // empire hides that fleet. GetAvailableContext does not apply this filter.
            if ((byte)dockedFleet.Visibility.GetLayer(fleet.Empire) < (byte)EntityVisibility.Layer.Visible)
            {
                continue;
            }

            EntityActionContext_Garrison context = (EntityActionContext_Garrison)this.BuildEntityActionContext(fleet, dockedFleet);
            if (this.CheckContext(fleet, context) == false)
            {
                continue;
            }

            potentialTargets.Add(context);
        }

        // The order of targets is decided entirely by CompareForBattleTo on the contexts.
        potentialTargets.Sort((left, right) => left.CompareForBattleTo(right));
    }

    /// <summary>
    /// Public wrapper so outside code can run the protected initiator checks.
    /// </summary>
    public bool IsInitiatorValid(Fleet initiator, List<FailureInfo> failureInfos = null)
    {
        return this.CheckInitiator(initiator, failureInfos);
    }

    /// <summary>
    /// Both type mismatches log a warning and return null rather than throwing.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        EntityActionContext_Garrison context_Garrison = context as EntityActionContext_Garrison;
        if (context_Garrison == null)
        {
            Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_Garrison");
            return null;
        }

        // The initiator should be a fleet
        if (initiator is Fleet == false)
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
            return null;
        }

        EntityAction entityAction = new AttackFleetAction(entityActionID, this, (Fleet)initiator, context_Garrison);
        return entityAction;
    }

    /// <summary>
    /// Accepts a Garrison object or its GUID as a ulong. Any other input logs a warning and returns
    /// null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        if (parameters.Length > 0)
        {
            if (parameters[0] is Garrison)
            {
                return new EntityActionContext_Garrison(parameters[0] as Garrison);
            }
            else if (parameters[0] is ulong)
            {
                GameEntityGUID garrisonGUID = (GameEntityGUID)(ulong)parameters[0];
                Garrison garrison;
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                if (gameEntityRepositoryService.TryGetValue(garrisonGUID, out garrison))
                {
                    return new EntityActionContext_Garrison(garrison);
                }
            }
        }

        Game.LogWarning("The given parameters did not allow the function to build the requested context.");
        return null;
    }

    /// <summary>
    /// Passes when there is no cost context or no attacking cost defined; otherwise CheckCosts
    /// decides. The interpreter variables let cost formulas read extra values; CheckContext passes
    /// the target as "Target".
    /// </summary>
    public bool CheckAttackingShipCost(ICostResolutionContext costResolutionContext, KeyValuePair<StaticString, object>[] interpreterVariables)
    {
        if (costResolutionContext != null && this.AttackingShipCost != null)
        {
            return this.CheckCosts(this.AttackingShipCost.Costs, costResolutionContext, null, interpreterVariables);
        }

        return true;
    }

    /// <summary>
    /// Same rule as the attacking check, but cost formulas get no interpreter variables.
    /// </summary>
    public bool CheckDefendingShipCost(ICostResolutionContext costResolutionContext)
    {
        if (costResolutionContext != null && this.DefendingShipCost != null)
        {
            return this.CheckCosts(this.DefendingShipCost.Costs, costResolutionContext, null, null);
        }

        return true;
    }

    /// <summary>
    /// Returns the first docked fleet in DockedEntities order that passes CheckContext, with no
    /// visibility filter or sorting. Failure info builds up from every candidate that is rejected.
    /// </summary>
    public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
    {
        if (this.CheckInitiator(initiator, failureInfos) == false)
        {
            return null;
        }

        Fleet fleet = (Fleet)initiator;
        GameNode gameNode = fleet.Position.GetOrbit();
        Game.AssertNotNull(gameNode);

        foreach (Fleet dockedFleet in gameNode.DockedEntities)
        {
            if (dockedFleet.IsDestroyed)
            {
                continue;
            }

            EntityActionContext_Garrison context = (EntityActionContext_Garrison)this.BuildEntityActionContext(fleet, dockedFleet);
            if (this.CheckContext(initiator, context, failureInfos) == false)
            {
                continue;
            }

            return context;
        }

        // Reached only when no candidate passed. NoAttackableFleet is added, then the whole
        // collected list is reordered with SortDescending.
        FailureInfo.Add(FailureFlags.NoAttackableFleet, failureInfos);
        FailureInfo.SortDescending(failureInfos);
        return null;
    }

    /// <summary>
    /// A docking attacker fails without recording a reason; every other rejection below adds a
    /// failure flag.
    /// </summary>
    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        if (base.CheckInitiator(initiator, failureInfos, flag) == false)
        {
            return false;
        }

        Fleet attackingFleet = (Fleet)initiator;
        if (attackingFleet.IsDocking)
        {
            return false;
        }

        if (attackingFleet.CanTakePartInBattle == false)
        {
            // A positive CannotFightUnlessDetached value selects the more specific flag; both
            // branches reject.
            if (attackingFleet.GetPropertyValue(SimulationProperties.Fleet.CannotFightUnlessDetached) > 0f)
            {
                FailureInfo.Add(FailureFlags.FleetCannotFightUnlessDetached, failureInfos);
            }
            else
            {
                FailureInfo.Add(FailureFlags.FleetCannotFight, failureInfos);
            }

            return false;
        }

        GameNode gameNode = attackingFleet.Position.GetOrbit();
        if (gameNode == null)
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return false;
        }

        // A value of -1 means no empire is planning an encounter at this node. Another empire's
        // index blocks the attack, but the attacker's own index does not; for example, an index of
        // 3 with an attacker from empire 3 passes.
        if (gameNode.EmpirePlanningEncounterIndex != -1 && gameNode.EmpirePlanningEncounterIndex != attackingFleet.Empire.Index)
        {
            FailureInfo.Add(FailureFlags.EncounterInPreparation, failureInfos);
            return false;
        }

        // Blocks only when the influencing system belongs to another empire that holds the
        // ProtectFleetsUnderInfluence ability toward the attacker. This failure is added with
        // priority 2.
        ColonizedStarSystem system = this.GetSystemWhichInfluences(attackingFleet);
        if (system != null && system.Empire != null && system.Empire != attackingFleet.Empire && DepartmentOfForeignAffairs.HasDiplomaticAbility(system.Empire, attackingFleet.Empire, DiplomaticAbilityDefinition.Names.ProtectFleetsUnderInfluence))
        {
            FailureInfo.Add(2, FailureFlags.CannotAttackEmpireBecauseTrespassingTermIsPending, failureInfos);
            return false;
        }

        return true;
    }

    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (base.CheckContext(initiator, context, failureInfos) == false)
        {
            return false;
        }

        Fleet attackingFleet = (Fleet)initiator;
        EntityActionContext_Garrison targetContext = (EntityActionContext_Garrison)context;

        // A garrison that is not a fleet is a hangar, so it is rejected with priority -1.
        Fleet defendingFleet = targetContext.Garrison as Fleet;
        if (defendingFleet == null)
        {
            FailureInfo.Add(-1, FailureFlags.CannotAttackHangar, failureInfos);
            return false;
        }

        if (defendingFleet.IsDocking)
        {
            return false;
        }

        DepartmentOfForeignAffairs departmentOfForeignAffairs = attackingFleet.Empire.GetAgency<DepartmentOfForeignAffairs>();
        // The diplomacy check is skipped when the empire has no foreign-affairs agency. CanAttack
        // records its own failure reasons.
        if (departmentOfForeignAffairs != null && !departmentOfForeignAffairs.CanAttack(attackingFleet, defendingFleet, failureInfos))
        {
            return false;
        }

        if (defendingFleet.CanTakePartInBattle == false)
        {
            if (defendingFleet.GetPropertyValue(SimulationProperties.Fleet.CannotFightUnlessDetached) > 0f)
            {
                FailureInfo.Add(3, FailureFlags.EnemyFleetCannotFightUnlessDetached, failureInfos);
            }
            else
            {
                FailureInfo.Add(3, FailureFlags.EnemyFleetCannotFight, failureInfos);
            }

            return false;
        }

        // A target that is colonizing or moving counts as busy and is added with priority 0.
        if (defendingFleet.IsColonizing || defendingFleet.IsMoving)
        {
            FailureInfo.Add(0, FailureFlags.FleetIsBusy, failureInfos);
            return false;
        }

        GameNode positionParent = defendingFleet.GetGameNode();
        // Both fleets must be at the same node position. A target with no game node also fails
        // here, with priority -2.
        if (positionParent == null || positionParent.NodePosition != attackingFleet.NodePosition)
        {
            FailureInfo.Add(-2, FailureFlags.FleetsNotInSameOrbit, failureInfos);
            return false;
        }

        // For a target attached to a system, any of these blocks the attack with priority 2: a
        // hacking or trace outcome pending at the node, or the defending empire's colony there
        // being invaded, awaiting a ground-battle outcome, or about to be captured.
        if (defendingFleet.IsAttachedToSystem)
        {
            if (defendingFleet.NodePosition.IsValid)
            {
                Game.AssertNotNull(positionParent);
                if (positionParent.HackingOperationsWaitingForOutcome.Count > 0)
                {
                    FailureInfo.Add(2, FailureFlags.HackingOutcomeIsBeingSelectedOnSystem, failureInfos);
                    return false;
                }

                if (positionParent.TraceOperationsWaitingForOutcome.Count > 0)
                {
                    FailureInfo.Add(2, FailureFlags.TraceOutcomeIsBeingSelectedOnSystem, failureInfos);
                    return false;
                }

                IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
                Game.AssertNotNull(colonizedStarSystemRepositoryService);

                ColonizedStarSystem colony;
                if (colonizedStarSystemRepositoryService.TryGetValue(defendingFleet.Empire, defendingFleet.NodePosition, out colony))
                {
                    if (colony.IsBeingInvaded)
                    {
                        FailureInfo.Add(2, FailureFlags.SystemIsBeingInvaded, failureInfos);
                        return false;
                    }

                    if (colony.IsWaitingForGroundBattleOutcome)
                    {
                        FailureInfo.Add(2, FailureFlags.SystemIsBeingInvaded, failureInfos);
                        return false;
                    }

                    // The colony found here is expected to be an ExploitedStarSystem, and the
                    // assert enforces that before IsAboutToBeCaptured is read.
                    ExploitedStarSystem exploited = colony as ExploitedStarSystem;
                    Game.AssertNotNull(exploited);
                    if (exploited.IsAboutToBeCaptured)
                    {
                        FailureInfo.Add(2, FailureFlags.SystemIsBeingInvaded, failureInfos);
                        return false;
                    }
                }
            }
        }

        // Built once and shared by every ship's cost check, exposing the defender's simulation
        // object to cost formulas under the name "Target".
        KeyValuePair<StaticString, object>[] targetVariable = new KeyValuePair<StaticString, object>[] { new KeyValuePair<StaticString, object>(new StaticString("Target"), defendingFleet.SimulationObject) };
        // The hero ship is included. The first ship that cannot afford the cost rejects the whole
        // fleet, and that failure is added with priority 1.
        foreach (Ship ship in attackingFleet.ShipsIncludingHero)
        {
            if (this.CheckAttackingShipCost(ship, targetVariable) == false)
            {
                FailureInfo.Add(1, FailureFlags.CannotAffordOnFleet, this.AttackingShipCost.Costs, attackingFleet, failureInfos);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Prefers the colonized system at the fleet's node that is registered to the fleet's own
    /// empire, but only when its state is Colony or Ghost. Otherwise, or when the fleet has no
    /// valid node position, it falls back to SystemWhichInfluences.
    /// </summary>
    private ColonizedStarSystem GetSystemWhichInfluences(Fleet fleet)
    {
        if (fleet.NodePosition.IsValid)
        {
            IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
            Game.AssertNotNull(service);

            ColonizedStarSystem system;
            if (service.TryGetValue(fleet.Empire, fleet.NodePosition, out system) && (system.State == StarSystemState.Colony || system.State == StarSystemState.Ghost))
            {
                return system;
            }
        }

        return fleet.SystemWhichInfluences;
    }

    #endregion

    #region Nested Types

    /// <summary>
    /// Adapts the XML-loaded cost list to ICostProvider. Only Costs carries loaded data; the other
    /// members return fixed values.
    /// </summary>
    public class ShipCostProvider : ICostProvider
    {
        #region Constructors

        public ShipCostProvider()
        {
        }

        #endregion

        #region Properties

        [XmlIgnore]
        public float BuyoutCostModifier
        {
            get
            {
                // A constant; no buyout modifier is read from XML.
                return float.PositiveInfinity;
            }
        }

        [XmlIgnore]
        public CostReduction[] CostReductions
        {
            get
            {
                return null;
            }
        }

        [XmlIgnore]
        public virtual ICost[] Costs
        {
            get
            {
                return this.XmlSerializableCosts;
            }
        }

        [XmlIgnore]
        public IStock[] CurrentStocks
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Each entry is either a "Cost" element or a "CustomCost" element, deserialized to
        /// ConstructionCost or CustomConstructionCost respectively.
        /// </summary>
        [XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
        [XmlElement(Type = typeof(CustomConstructionCost), ElementName = "CustomCost")]
        public ICost[] XmlSerializableCosts { get; protected set; }

        #endregion
    }

    #endregion
}
