/*
 * Defines the ground-battle action, in which a colonized star system is the initiator and an
 * attacking fleet, given by its GUID, is the context. BuildEntityActionContext turns a Fleet, a
 * GameEntityGUID or a raw ulong into that GUID context, and BuildEntityAction wraps it in a
 * GroundBattleStarSystemAction. CheckInitiator validates the system's state and pending node
 * operations. CheckContext resolves the fleet from the repository and applies guard, prerequisite,
 * ownership, diplomacy, military, manpower and per-turn tests. GetFirstSuitableSystem and
 * FillSuitableSystems run both checks over the colonized systems at a fleet's orbit node, so a
 * fleet can find which systems it may invade.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;


[XmlRoot("GroundBattleStarSystemAction"), XmlType("GroundBattleStarSystemAction")]
public class GroundBattleStarSystemActionDefinition : StarSystemActionDefinition
{

    public GroundBattleStarSystemActionDefinition()
    {
    }

    public override bool IsContextNeeded
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// The system cannot discover contexts by itself; the attacking fleet must be supplied, which
    /// the suitable-system helpers do from the fleet's side.
    /// </summary>
    public override bool IsAbleToFindAvailableContexts
    {
        get
        {
            return false;
        }
    }

    public override bool ActionOverTime
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Exposes the fleet prerequisites loaded from XML; the value is null when the definition has
    /// none, which CheckPrerequisitesOnFleet treats as passing.
    /// </summary>
    public Prerequisite[] PrerequisitesOnFleet
    {
        get
        {
            return this.XmlSerializablePrerequisitesOnFleet;
        }
    }

    /// <summary>
    /// Each prerequisite kind is read from its own element name, so path, interpreter and
    /// technology prerequisites can be mixed in one array.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisiteOnInitiatorFleet")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisiteOnInitiatorFleet")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisiteOnInitiatorFleet")]
    public Prerequisite[] XmlSerializablePrerequisitesOnFleet { get; protected set; }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (!(initiator is ColonizedStarSystem))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a ColonizedStarSystem.");
            return null;
        }

        EntityActionContext_GUID entityActionContext_GUID = context as EntityActionContext_GUID;

        // A missing GUID context returns null without a log, unlike the initiator check above.
        if (entityActionContext_GUID == null)
        {
            return null;
        }

        EntityAction action = new GroundBattleStarSystemAction(entityActionID, this, initiator as ColonizedStarSystem, entityActionContext_GUID);

        return action;
    }

    public bool CheckPrerequisitesOnFleet(Fleet fleet, List<FailureInfo> failureInfos = null)
    {
        // Automated fleets are refused with the Discard flag before any prerequisite is evaluated.
        if (fleet.IsAutomated)
        {
            FailureInfo.Add("Discard", failureInfos);
            return false;
        }

        if (this.PrerequisitesOnFleet == null)
        {
            return true;
        }

        // The fleet's simulation object is both the prerequisite target and registered under the
        // interpreter context name, so interpreter prerequisites evaluate against the fleet.
        PrerequisiteContext prerequisiteContext = new PrerequisiteContext(fleet.SimulationObject);

        prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, fleet.SimulationObject);

        // Stops at the first failing prerequisite and records that prerequisite itself as the
        // failure, so later prerequisites are never evaluated or reported.
        for (int i = 0; i < this.PrerequisitesOnFleet.Length; i++)
        {
            Prerequisite prerequisite = this.PrerequisitesOnFleet[i];

            if (!PrerequisiteHelper.CheckPrerequisite(prerequisiteContext, prerequisite))
            {
                FailureInfo.Add(prerequisite, failureInfos);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The first parameter is tested in order: a Fleet, whose GUID is taken, then a GameEntityGUID,
    /// then a ulong cast to one. No parameters or any other type logs an error and returns null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        if (parameters.Length > 0)
        {
            Fleet fleet = parameters[0] as Fleet;
            if (fleet != null)
            {
                return new EntityActionContext_GUID(fleet.GUID);
            }

            if (parameters[0] is GameEntityGUID)
            {
                return new EntityActionContext_GUID((GameEntityGUID)parameters[0]);
            }

            if (parameters[0] is ulong)
            {
                GameEntityGUID gameEntityID = (GameEntityGUID)((ulong)parameters[0]);
                return new EntityActionContext_GUID(gameEntityID);
            }
        }

        Game.LogError("The given parameters did not allow the function to build the requested context.");

        return null;
    }

    // Returns the first system with no failure
    // or null, with the failures sorted.
    public ColonizedStarSystem GetFirstSuitableSystem(Fleet initiatorFleet, List<FailureInfo> failureInfos = null)
    {
        // A fleet that is not in orbit gets null back without any failure being added.
        GameNode orbit = initiatorFleet.Position.GetOrbit();
        if (orbit == null)
        {
            return null;
        }

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        IEnumerable<ColonizedStarSystem> valuesAtGameNode = colonizedStarSystemRepositoryService.GetValues(orbit.NodePosition);

        if (valuesAtGameNode == null)
        {
            return null;
        }

        // Destroyed or lost systems, and systems the fleet's empire does not at least know, are
        // skipped before the checks run, so hidden systems add no failures. The first system that
        // passes both checks clears the gathered failures and is returned.
        foreach (ColonizedStarSystem colonizedStarSystem in valuesAtGameNode)
        {
            if (colonizedStarSystem.Destroyed || colonizedStarSystem.State == StarSystemState.Lost)
            {
                continue;
            }

            if (colonizedStarSystem.Visibility[initiatorFleet.Empire] < EntityVisibility.Layer.Known)
            {
                continue;
            }

            if (!this.CheckInitiator(colonizedStarSystem, failureInfos, null))
            {
                continue;
            }

            // The context is the fleet's own GUID, the same shape BuildEntityActionContext
            // produces when given a Fleet.
            if (!this.CheckContext(colonizedStarSystem, new EntityActionContext_GUID(initiatorFleet.GUID), failureInfos))
            {
                continue;
            }

            FailureInfo.Clear(failureInfos);

            return colonizedStarSystem;
        }

        // NoSuitableSystemFound is added at -2 and the list is then sorted descending, so it lands
        // after any entries added with -1.
        FailureInfo.Add(-2, FailureFlags.NoSuitableSystemFound, failureInfos);
        FailureInfo.SortDescending(failureInfos);

        return null;
    }

    // Adds every system with no failure to the provided list
    public void FillSuitableSystems(List<ColonizedStarSystem> list, Fleet initiatorFleet, List<FailureInfo> failureInfos = null)
    {
        GameNode orbit = initiatorFleet.Position.GetOrbit();
        if (orbit == null)
        {
            return;
        }

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        IEnumerable<ColonizedStarSystem> valuesAtGameNode = colonizedStarSystemRepositoryService.GetValues(orbit.NodePosition);

        if (valuesAtGameNode == null)
        {
            return;
        }

        // Uses the same filters as GetFirstSuitableSystem, but visibility is tested after the two
        // checks, so systems the empire does not know can still add failures. Each passing system
        // clears failureInfos before it is appended, so the list can end up holding several
        // systems.
        foreach (ColonizedStarSystem colonizedStarSystem in valuesAtGameNode)
        {
            if (colonizedStarSystem.Destroyed || colonizedStarSystem.State == StarSystemState.Lost)
            {
                continue;
            }

            if (!this.CheckInitiator(colonizedStarSystem, failureInfos, null))
            {
                continue;
            }

            if (!this.CheckContext(colonizedStarSystem, new EntityActionContext_GUID(initiatorFleet.GUID), failureInfos))
            {
                continue;
            }

            if (colonizedStarSystem.Visibility[initiatorFleet.Empire] < EntityVisibility.Layer.Known)
            {
                continue;
            }

            FailureInfo.Clear(failureInfos);

            list.Add(colonizedStarSystem);
        }

        // The flag and the sort run whether or not any system was added, so the caller reads
        // success from the list.
        FailureInfo.Add(-2, FailureFlags.NoSuitableSystemFound, failureInfos);
        FailureInfo.SortDescending(failureInfos);
    }
    
    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos, flag))
        {
            return false;
        }

        // A non-system initiator returns false without adding a failure.
        ColonizedStarSystem starSystem = initiator as ColonizedStarSystem;
        if (starSystem == null)
        {
            return false;
        }

        // Only Colony and Ghost systems can be invaded; this failure carries priority -1.
        if (starSystem.State != StarSystemState.Colony && starSystem.State != StarSystemState.Ghost)
        {
            FailureInfo.Add(-1, FailureFlags.StarSystemStateIsntColony, failureInfos);
            return false;
        }

        // Only exploited systems have a mothership garrison to test; other colonized systems skip
        // this step.
        ExploitedStarSystem exploitedStarSystem = starSystem as ExploitedStarSystem;
        if (exploitedStarSystem != null && exploitedStarSystem.Mothership.Garrison.IsInEncounter)
        {
            FailureInfo.Add(FailureFlags.EncounterInProgress, failureInfos);
            return false;
        }

        // Any hacking or trace operation still waiting for its outcome on the node blocks the
        // battle.
        if (starSystem.Node.HackingOperationsWaitingForOutcome.Count > 0)
        {
            FailureInfo.Add(FailureFlags.HackingOutcomeIsBeingSelectedOnSystem, failureInfos);
            return false;
        }
        if (starSystem.Node.TraceOperationsWaitingForOutcome.Count > 0)
        {
            FailureInfo.Add(FailureFlags.TraceOutcomeIsBeingSelectedOnSystem, failureInfos);
            return false;
        }

        return true;
    }

    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
        {
            return false;
        }

        // A wrong initiator or context type, an invalid GUID, a GUID missing from the repository,
        // or an entity that is not a fleet all throw. The game-rule tests that follow instead add
        // a FailureInfo and return false.
        ColonizedStarSystem starSystem = initiator as ColonizedStarSystem;
        if (starSystem == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The initiator is not a ColonizedStarSystem (type = {0})", new object[]
            {
                initiator.GetType()
            });
        }

        EntityActionContext_GUID entityActionContext_GUID = context as EntityActionContext_GUID;
        if (entityActionContext_GUID == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The context is not a EntityActionContext_GUID (type = {0})", new object[]
            {
                context.GetType()
            });
        }

        if (!entityActionContext_GUID.GUID.IsValid)
        {
            throw new Cyrotor.Diagnostics.Exception("The context GUID is invalid.", new object[]
            {
                context.GetType()
            });
        }

        IGameEntity gameEntity;
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        if (!gameEntityRepositoryService.TryGetValue(entityActionContext_GUID.GUID, out gameEntity))
        {
            throw new Cyrotor.Diagnostics.Exception("The guid is not in the repository");
        }

        Fleet fleet = gameEntity as Fleet;
        if (fleet == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The context guid is not a fleet !(type = {0})", new object[]
            {
                gameEntity.GetType()
            });
        }

        GameNode gameNode = starSystem.GetGameNode();

        // A guard blocks the attack only if it belongs to another empire and is not a citadel; -1
        // means the node is unguarded. For example, guard index 3 with an attacking fleet of
        // empire 3 passes.
        if (gameNode.GuardingEmpireIndex != -1 && gameNode.GuardingEmpireIndex != fleet.Empire.Index && !gameNode.IsGuardedByCitadel)
        {
            FailureInfo.Add(FailureFlags.NodeIsBeingGuarded, failureInfos);
            return false;
        }

        if (!this.CheckPrerequisitesOnFleet(fleet, failureInfos))
        {
            return false;
        }

        if (fleet.Empire == starSystem.Empire)
        {
            FailureInfo.Add(FailureFlags.CannotAttackOwnSystem, failureInfos);
            return false;
        }

        if (fleet.IsPrivateering && starSystem.Empire is MinorEmpire)
        {
            FailureInfo.Add(FailureFlags.PrivateersCannotAttackMinorSystem, failureInfos);
            return false;
        }

        // Permission to attack is asked of the fleet's displayed empire rather than its Empire. A
        // refusal adds NoAttackableSystem at priority -1 after whatever CanAttack recorded.
        Empire displayedEmpire = fleet.DisplayedEmpire;
        DepartmentOfForeignAffairs departmentOfForeignAffairs = displayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
        if (departmentOfForeignAffairs != null && !departmentOfForeignAffairs.CanAttack(starSystem, fleet, failureInfos))
        {
            FailureInfo.Add(-1, FailureFlags.NoAttackableSystem, failureInfos);
            return false;
        }

        // Docked fleets decide the outcome. Visible fleets of the attacker's empire add manpower.
        // Visible fleets of the system's owner add offensive plus defensive power for each ship,
        // hero included, except attached motherships. Fleets of any third empire are ignored.
        float friendlyManpower = 0f;
        float opponentMilitaryPower = 0f;

        for (int dockedEntityIndex = 0; dockedEntityIndex < starSystem.Node.DockedEntities.Count; dockedEntityIndex++)
        {
            Fleet dockedFleet = starSystem.Node.DockedEntities[dockedEntityIndex];

            if (dockedFleet.IsInvisible)
            {
                continue;
            }

            if (dockedFleet.Empire == fleet.Empire)
            {
                friendlyManpower += dockedFleet.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
            }
            else if (dockedFleet.Empire == starSystem.Empire)
            {
                foreach (Ship ship in dockedFleet.ShipsIncludingHero)
                {
                    Mothership mothership = ship as Mothership;
                    if (mothership != null && mothership.IsAttached)
                    {
                        continue;
                    }

                    opponentMilitaryPower += ship.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower);
                    opponentMilitaryPower += ship.GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower);
                }
            }
        }

        // Any defending power above float.Epsilon blocks the invasion. For example, one friendly
        // fleet with 0 manpower and no defenders passes this test but fails with
        // NotEnoughManpower.
        if (opponentMilitaryPower > float.Epsilon)
        {
            FailureInfo.Add(FailureFlags.OpponentMilitaryPower, failureInfos);
            return false;
        }

        if (Math.Abs(friendlyManpower) < float.Epsilon)
        {
            FailureInfo.Add(FailureFlags.NotEnoughManpower, failureInfos);
            return false;
        }

        Cyrotor.Unity.Game.IGameService gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
        Game.AssertNotNull(gameService);
        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);

        // Allows one invasion per empire per turn: a recorded turn for this empire's index that is
        // equal to or later than the current turn fails.
        if (starSystem.GetEmpireLastInvasionTurn(fleet.Empire.Index) >= game.Turn)
        {
            FailureInfo.Add(FailureFlags.SystemAlreadyAttackedThisTurn, failureInfos);
            return false;
        }

        // The invasion is also blocked while an earlier ground battle on this system still awaits
        // its outcome.
        if (starSystem.IsWaitingForGroundBattleOutcome)
        {
            FailureInfo.Add(FailureFlags.SystemIsWaitingForGroundBattleOutcome, failureInfos);
            return false;
        }

        return true;
    }
}
