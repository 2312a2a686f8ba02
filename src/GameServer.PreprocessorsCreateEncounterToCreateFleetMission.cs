/*
 * Validates orders on the server and fills in their missing fields before they run, for two
 * orders: an encounter between an attacking garrison and a defending fleet at an orbit node, and a
 * fleet mission. Each preprocessor checks its order step by step and returns false with a logged
 * warning at the first failed check. The encounter path resolves entities from the game entity
 * repository and picks an arena through SelectArena. It then builds one contender setup per side,
 * registers the new ServerEncounter with this class's own encounter repository, and posts a join
 * order to it. The fleet mission path checks only that the fleet, targets and mission definition
 * exist, and generates a mission GUID when none is given.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

#endregion

public partial class GameServer : GameInterface, IServerEncounterRepositoryService
{
    
    #region Methods

    /// <summary>
    /// Returns true only once the encounter is registered and the join order posted. Along the way
    /// it may write EncounterGUID, EncounterArenaDefinitionName, SetupTimeLimit and
    /// ReplayEmpireGUID into the order, and those writes stay even when a later check fails.
    /// </summary>
    private bool CreateEncounterPreprocessor(OrderCreateEncounter order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogWarning("The game entity repository cannot be found");
            return false;
        }

        if (!order.AttackerGUID.IsValid)
        {
            Diagnostics.LogWarning("The attacker GUID is not valid");
            return false;
        }

        if (!order.DefenderGUID.IsValid)
        {
            Diagnostics.LogWarning("The defender GUID is not valid");
            return false;
        }

        if (!order.OrbitGUID.IsValid)
        {
            Diagnostics.LogWarning("The orbit GUID is not valid");
            return false;
        }

        IGameEntity attackerGameEntity = null;
        if (!gameEntityRepositoryService.TryGetValue(order.AttackerGUID, out attackerGameEntity))
        {
            Diagnostics.LogWarning("The attacking game entity with GUID {0} is not registered", new object[]
            {
                order.AttackerGUID
            });

            return false;
        }

        IGameEntity defenderGameEntity = null;
        if (!gameEntityRepositoryService.TryGetValue(order.DefenderGUID, out defenderGameEntity))
        {
            Diagnostics.LogWarning("The defending game entity with GUID {0} is not registered", new object[]
            {
                order.DefenderGUID
            });

            return false;
        }

        IGameEntity orbitGameEntity = null;
        if (!gameEntityRepositoryService.TryGetValue(order.OrbitGUID, out orbitGameEntity))
        {
            Diagnostics.LogWarning("The orbit game entity with GUID {0} is not registered", new object[]
            {
                order.OrbitGUID
            });

            return false;
        }

        if (!(attackerGameEntity is Garrison))
        {
            Diagnostics.LogWarning("The attacking game entity is not a garrison ({0})", new object[]
            {
                attackerGameEntity.GetType()
            });

            return false;
        }

        if (!(defenderGameEntity is Fleet))
        {
            Diagnostics.LogWarning("The defending game entity is not a Fleet ({0})", new object[]
            {
                defenderGameEntity.GetType()
            });
            return false;
        }

        Garrison attackerGarrison = (attackerGameEntity as Garrison);
        // The destroyed check applies to the attacker only when the garrison is a Fleet; any other
        // garrison goes straight on to the empty check.
        if (attackerGarrison is Fleet && ((Fleet)attackerGarrison).IsDestroyed)
        {
            Diagnostics.LogWarning("The attacking garrison is destroyed");
            return false;
        }

        Fleet defenderFleet = (defenderGameEntity as Fleet);
        if (defenderFleet.IsDestroyed)
        {
            Diagnostics.LogWarning("The defending garrison is destroyed");
            return false;
        }

        if (attackerGarrison.IsEmpty)
        {
            Diagnostics.LogWarning("The attacking garrison is empty");
            return false;
        }

        if (defenderFleet.IsEmpty)
        {
            Diagnostics.LogWarning("The defending garrison is empty");
            return false;
        }

        // A caller may supply its own encounter GUID. Either way, the lookup below rejects a GUID
        // that already names a registered encounter.
        if (!order.EncounterGUID.IsValid)
        {
            order.EncounterGUID = gameEntityRepositoryService.GenerateGUID();
        }

        ServerEncounter encounter = null;
        if (this.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogWarning("A server encounter with the GUID {0} is already registered", new object[]
            {
                order.EncounterGUID
            });

            return false;
        }

        GameNode orbit = (orbitGameEntity as GameNode);
        if (orbit == null)
        {
            Diagnostics.LogWarning("The orbit game entity is not a game node ({0})", new object[]
            {
                orbitGameEntity.GetType()
            });

            return false;
        }

        // A null arena means there was no database or no fallback arena, so the encounter cannot
        // be built.
        EncounterArenaDefinition selectedArenaDefinition = this.SelectArena(orbit);
        if (selectedArenaDefinition == null)
        {
            Diagnostics.LogWarning("There is no valid arena for the given orbit.");
            return false;
        }

        order.EncounterArenaDefinitionName = selectedArenaDefinition.Name;

        // The encounter exists from here but is not registered until the end, so the early exit
        // inside the dock branch must dispose it along with both setups.
        encounter = new ServerEncounter(order.EncounterGUID);

        ISessionService sessionService = Services.GetService<ISessionService>();
        if (sessionService != null && sessionService.Session != null)
        {
            // SetupTimeLimit is an absolute game time: with Game.Time at 120 and a duration of 30
            // it becomes 150. Without a session, or with the timer off, the order keeps whatever
            // value it already had.
            bool battleAutoStartTimer = sessionService.Session.GetLobbyData(LobbyData.GameSettings.BattleAutoStartTimer, false);
            if (battleAutoStartTimer)
            {
                order.SetupTimeLimit = global::Game.Time + sessionService.Session.GetLobbyData(LobbyData.GameSettings.BattleAutoStartTimerDuration, 0.0f);
            }
        }

        EncounterContenderSetup attackerContenderSetup = new EncounterContenderSetup(attackerGarrison.Empire.Index, EncounterGroupRole.Attacker);
        EncounterContenderSetup defenderContenderSetup = new EncounterContenderSetup(defenderFleet.Empire.Index, EncounterGroupRole.Defender);
        attackerContenderSetup.MainGarrisonGUID = attackerGarrison.GUID;
        // The defender main garrison starts as Zero and, in the dock branch, becomes the first
        // docked defender fleet that can fight. In the non-dock branch it stays Zero even though
        // the defending fleet is added.
        defenderContenderSetup.MainGarrisonGUID = GameEntityGUID.Zero;
        // At a dock, every docked fleet of either empire joins its side, not just the two named in
        // the order.
        if (orbitGameEntity is IDock<Fleet>)
        {
            IDock<Fleet> dock = (orbitGameEntity as IDock<Fleet>);
            ReadOnlyCollection<Fleet> dockedEntities = dock.DockedEntities;

            int attackers = 0;
            int defenders = 0;

            List<Fleet> validDefenderFleetsToAttack = new List<Fleet>();
            if (orbit != null)
            {
                // The orbit fills the list from the targeted defender fleet, and only fleets in it
                // fight on the defending side.
                orbit.FillDefenderFleets(defenderFleet, validDefenderFleetsToAttack);
            }

            if (validDefenderFleetsToAttack == null || validDefenderFleetsToAttack.Count == 0)
            {
                Diagnostics.LogWarning("There is no valid fleet to attack on the defending side. The encounter can not be instanciated.");
                encounter.Dispose();
                attackerContenderSetup.Dispose();
                defenderContenderSetup.Dispose();
                return false;
            }

            for (int index = 0; index < dockedEntities.Count; index++)
            {
                Fleet dockedFleet = dockedEntities[index];
                // Destroyed and automated fleets are skipped outright. Fleets of any third empire
                // match neither branch below and are also left out.
                if (dockedFleet.IsDestroyed || dockedFleet.IsAutomated)
                {
                    continue;
                }

                if (dockedFleet.Empire == attackerGarrison.Empire)
                {
                    // The main attacker is added with both flags true and sequence 0. Other
                    // attacker fleets get 0, 1, 2 in docked order: for docked [A2, main, A3], A2
                    // gets 0, main 0 and A3 1. If the attacker garrison is not docked, no attacker
                    // fleet is flagged main.
                    bool isMainGarrison = (dockedFleet.GUID == attackerGarrison.GUID);
                    int attackSequence = 0;
                    if (!isMainGarrison)
                    {
                        attackSequence = attackers++;
                    }

                    attackerContenderSetup.AddGarrison(dockedFleet, isMainGarrison, isMainGarrison, attackSequence);
                }
                else if (dockedFleet.Empire == defenderFleet.Empire)
                {
                    // Defender fleets that can fight get both flags true and sequence 0. The rest
                    // are counted separately: for docked [D1 fights, D2 idle, D3 idle], D2 gets 0
                    // and D3 gets 1, and D1 becomes the main garrison.
                    bool canFight = validDefenderFleetsToAttack.Contains(dockedFleet);
                    int attackSequence = 0;
                    if (!canFight)
                    {
                        attackSequence = defenders++;
                    }
                    else if (!defenderContenderSetup.MainGarrisonGUID.IsValid)
                    {
                        defenderContenderSetup.MainGarrisonGUID = dockedFleet.GUID;
                    }

                    defenderContenderSetup.AddGarrison(dockedFleet, canFight, canFight, attackSequence);
                }
            }
        }
        else
        {
            attackerContenderSetup.AddGarrison(attackerGarrison, true, true, 0);
            defenderContenderSetup.AddGarrison(defenderFleet, true, true, 0);
        }

        // Keep the replay empire when the combat happens inside the rollback time bubble of one of the fighting empires.
        if (orbit.RollbackTimeBubble != null)
        {
            // A bubble owned by an empire outside this fight leaves ReplayEmpireGUID unchanged.
            if (orbit.RollbackTimeBubble.Empire == defenderFleet.Empire || orbit.RollbackTimeBubble.Empire == attackerGarrison.Empire)
            {
                order.ReplayEmpireGUID = orbit.RollbackTimeBubble.Empire.GUID;
            }
        }

        // The attacker joins at slot 0 and the defender at slot 1, both as group leaders ready for
        // battle. The contender uses Empire.Index, while the last argument takes the displayed
        // empire's index, which can differ.
        var contenderList = new List<OrderJoinEncounter.EncounterContenderJoinData>(2);
            contenderList.Add(new OrderJoinEncounter.EncounterContenderJoinData(attackerGarrison.Empire.Index, 0, EncounterContenderRole.GroupLeader, EncounterContenderState.ReadyForBattle, attackerContenderSetup, attackerGarrison.DisplayedEmpire.Index));
            contenderList.Add(new OrderJoinEncounter.EncounterContenderJoinData(defenderFleet.Empire.Index, 1, EncounterContenderRole.GroupLeader, EncounterContenderState.ReadyForBattle, defenderContenderSetup, defenderFleet.DisplayedEmpire.Index));
        
        // Registration comes after the duplicate check and before the join order is posted to the
        // encounter.
        this.Register(encounter);

        OrderJoinEncounter orderJoinEncounter = new OrderJoinEncounter(order.EncounterGUID, contenderList);
        encounter.PostOrder(orderJoinEncounter, true);
        return true;
    }

    /// <summary>
    /// Tries three sources in turn: the orbit's own arena definition, then a seeded random pick
    /// among database arenas whose prerequisites pass for the orbit, then the fallback arena named
    /// in the runtime registry. It returns null only when the database is missing or the fallback
    /// name is not in it.
    /// </summary>
    private EncounterArenaDefinition SelectArena(GameNode orbit)
    {
        EncounterArenaDefinition selectedArenaDefinition = null;

        if (orbit.EncounterArenaDefinition != null)
        {
            return orbit.EncounterArenaDefinition;
        }

        var database = Cyrotor.Unity.Framework.Databases.GetDatabase<EncounterArenaDefinition>(false);
        if (database == null)
        {
            Diagnostics.LogError("The database of EncounterArenaDefinition cannot be found.");
            return null;
        }

        EncounterArenaDefinition[] values = database.GetValues();
        List<EncounterArenaDefinition> validArenas = new List<EncounterArenaDefinition>();
        for (int i = 0; i < values.Length; i++)
        {
            // Each arena is tested against the orbit's selection context, so what passes depends
            // on the orbit, not on the fighting fleets.
            if (PrerequisiteHelper.CheckPrerequisites(orbit.EncounterArenaSelectionPrerequisiteContext, values[i]))
            {
                validArenas.Add(values[i]);
            }
        }

        if (validArenas.Count > 0)
        {
            // Pseudo random selection of the encounter arena.
            var pseudoRandom = new System.Random(orbit.NodePosition.NodeIndex);
            // Seeding with the node index makes the pick repeatable: the same node with the same
            // valid list yields the same arena each time. Nodes with different indices can still
            // land on the same arena.
            int index = pseudoRandom.Next(validArenas.Count);
            selectedArenaDefinition = validArenas[index];
            validArenas.Clear();
        }
        else
        {
            // No valid arena has been found, trying to select the fallback arena.
            string arenaToCreate = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>("Gameplay/Encounter/ArenaName");
            // The fallback is used only when no arena passes its prerequisites, and its name is
            // looked up directly without any prerequisite check.
            if (!database.TryGetValue(arenaToCreate, out selectedArenaDefinition))
            {
                Diagnostics.LogError("The database of EncounterArenaDefinition does not contain the arena '{0}'", arenaToCreate);
                return null;
            }
        }

        return selectedArenaDefinition;
    }

    /// <summary>
    /// Only validates, apart from generating a mission GUID when the order has none. It does not
    /// build or start the mission.
    /// </summary>
    private bool CreateFleetMissionPreprocessor(OrderCreateFleetMission order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogWarning("The game entity repository cannot be found");
            return false;
        }

        if (!order.MissionGUID.IsValid)
        {
            order.MissionGUID = gameEntityRepositoryService.GenerateGUID();
            // A generated GUID is checked again, so a repository that cannot issue one stops the
            // order here.
            if (!order.MissionGUID.IsValid)
            {
                Diagnostics.LogWarning("The guid generation failed");
                return false;
            }
        }
        if (!order.FleetGUID.IsValid)
        {
            Diagnostics.LogWarning("The fleet guid is invalid");
            return false;
        }

        IGameEntity entity;
        if (!gameEntityRepositoryService.TryGetValue(order.FleetGUID, out entity))
        {
            Diagnostics.LogWarning("The fleet game entity #{0} is not in the repository", new object[] { order.FleetGUID });
            return false;
        }
        if (!(entity is Fleet))
        {
            Diagnostics.LogWarning("The game entity #{0} is not a fleet", new object[] { order.FleetGUID });
            return false;
        }
        // Null target arrays fail, but empty ones pass, because the loops below simply do not run.
        if (order.TargetEmpiresGUIDs == null)
        {
            Diagnostics.LogWarning("Missing target empires array");
            return false;
        }
        if (order.TargetGUIDs == null)
        {
            Diagnostics.LogWarning("Missing targets array");
            return false;
        }
        if (order.TargetEmpiresGUIDs.Length > 0)
        {
            for (int i = 0; i < order.TargetEmpiresGUIDs.Length; i++)
            {
                // Each target empire and target only has to exist in the repository; its type is
                // not checked. The entity variable is reused for these lookups, so it no longer
                // holds the fleet afterwards.
                if (!gameEntityRepositoryService.TryGetValue(order.TargetEmpiresGUIDs[i], out entity))
                {
                    Diagnostics.LogWarning("The target empire game entity #{0} is not in the repository", new object[] { order.TargetEmpiresGUIDs });
                    return false;
                }
            }
        }
        if (order.TargetGUIDs.Length > 0)
        {
            for (int i = 0; i < order.TargetGUIDs.Length; i++)
            {
                if (!gameEntityRepositoryService.TryGetValue(order.TargetGUIDs[i], out entity))
                {
                    Diagnostics.LogWarning("The target game entity #{0} is not in the repository", new object[] { order.TargetGUIDs });
                    return false;
                }
            }
        }

        IDatabase<FleetMissionDefinition> databaseFleetMission = Databases.GetDatabase<FleetMissionDefinition>(false);
        global::Game.AssertNotNull(databaseFleetMission);
        FleetMissionDefinition fleetMission = null;
        // The mission definition is found by its name, so an unknown or misspelled name rejects
        // the order.
        if (!databaseFleetMission.TryGetValue(order.FleetMissionName, out fleetMission))
        {
            Diagnostics.LogWarning("The fleet mission definition is not in the database", new object[] { order.FleetMissionName });
            return false;
        }
        return true;
    }

    #endregion
}
