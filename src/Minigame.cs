/*
 * Base minigame: a set of teams built from the definition plus one objective per node, with the
 * end-of-turn logic that every kind of minigame shares. The constructor allocates the objective
 * array and subclasses fill it; LoadGame and Release then walk the teams first and the objectives
 * second. On the client, ClientEndTurn scores the unwon objectives and reports the minigame
 * finished once a team holds at least half of them or all of them are won. On the server,
 * ServerEndTurn spawns each team's balancing fleets once and keeps them on missions toward the
 * nearest unwon objective.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class Minigame : ISerializable, IGameEntity
{
    public Minigame(GameEntityGUID guid, MinigameDefinition definition, int objectivesCount)
    {
        this.GUID = guid;
        this.MinigameDefinition = definition;
        // One runtime team per definition team, in the same order, so team names match the ones
        // GetTeamDefinition looks up.
        Teams = new MinigameTeam[definition.Teams.Length];
        for (int index = 0; index < this.Teams.Length; index++)
        {
            this.Teams[index] = new MinigameTeam(definition.Teams[index]);
        }
        // The slots start as null; the subclass constructor must create an objective for each one
        // before LoadGame runs.
        Objectives = new MinigameObjective[objectivesCount];
    }

    protected Minigame()
    {
    }

    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // Saved as a database reference and resolved from the MinigameDefinition database on load.
        this.MinigameDefinition = serializer.SerializeElement<DatabaseElementSerializer<MinigameDefinition>>("MinigameDefinition", new DatabaseElementSerializer<MinigameDefinition>(this.MinigameDefinition, Databases.GetDatabase<MinigameDefinition>(false)));
        this.Teams = serializer.SerializeElement<MinigameTeam>("Teams", this.Teams);
        this.Objectives = serializer.SerializeElement<MinigameObjective>("Objectives", this.Objectives, SerializationOption.Parallel);
    }

    public GameEntityGUID GUID { get; private set; }

    public MinigameDefinition MinigameDefinition { get; private set; }

    public StaticString Name
    {
        get
        {
            return this.MinigameDefinition.Name;
        }
    }

    public MinigameTeam[] Teams { get; private set; }

    public MinigameObjective[] Objectives { get; protected set; }

    public bool IsFinished { get; set; }

    public bool AnyTeamHasMoreThanHalfScore
    {
        get
        {
            Game.AssertNotNull(this.Teams);
            for (int index = 0; index < Teams.Length; index++)
            {
                // The test is at least half, not strictly more than half. With 5 objectives the
                // threshold is 2.5, so a score of 3 is needed; with 4 objectives a score of 2 is
                // enough.
                if (Teams[index].Score >= Objectives.Length / 2f)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool AllObjectivesAreSecured
    {
        get
        {
            Game.AssertNotNull(this.Objectives);
            for (int index = 0; index < this.Objectives.Length; index++)
            {
                // One objective without a winner is enough to return false; with no objectives the
                // result is true.
                if (StaticString.IsNullOrEmpty(this.Objectives[index].Winner))
                {
                    return false;
                }
            }
            return true;
        }
    }

    public virtual void LoadGame(Game game)
    {
        for (int index = 0; index < Teams.Length; index++)
        {
            Teams[index].LoadGame(game, this);
        }

        for (int index = 0; index < this.Objectives.Length; index++)
        {
            this.Objectives[index].Load(this);
        }
    }

    public virtual void Release()
    {
        for (int index = 0; index < Teams.Length; index++)
        {
            Teams[index].Release();
        }

        for (int index = 0; index < Objectives.Length; index++)
        {
            Objectives[index].Release();
        }
    }

    public MinigameTeam GetTeam(StaticString teamName)
    {
        for (int index = 0; index < this.Teams.Length; index++)
        {
            // Returns the first team with that name, or null if none matches.
            if (this.Teams[index].Name == teamName)
            {
                return this.Teams[index];
            }
        }
        return null;
    }

    public virtual void BuildTeam(StaticString teamName, int[] empires)
    {
        MinigameTeam team = this.GetTeam(teamName);
        // An unknown team name is ignored silently.
        if (team == null)
        {
            return;
        }
        team.SetEmpires(empires);
    }

    public MinigameTeam GetTeam(Empire empire)
    {
        // Searches every team's empires in turn and returns the first team that contains the
        // empire, or null when the empire is on no team.
        for (int i = 0; i < this.Teams.Length; i++)
        {
            MinigameTeam minigameTeam = this.Teams[i];
            for (int j = 0; j < minigameTeam.Empires.Count; j++)
            {
                Empire teamEmpire = minigameTeam.Empires[j];
                if (teamEmpire == empire)
                {
                    return minigameTeam;
                }
            }
        }
        return null;
    }

    public virtual void ClientEndTurn()
    {
        for (int i = 0; i < Objectives.Length; i++)
        {
            MinigameObjective objective = Objectives[i];
            // Won objectives no longer receive end-of-turn updates.
            if (!StaticString.IsNullOrEmpty(objective.Winner))
            {
                continue;
            }
            objective.ClientEndTurn();
        }
        // Checked after all objectives have updated, so points won this turn count.
        if (this.AnyTeamHasMoreThanHalfScore || this.AllObjectivesAreSecured)
        {
            IMinigamesManagementService service = Services.GetService<IMinigamesManagementService>();
            Game.AssertNotNull(service);
            service.OnMinigameFinished(this);
        }
    }

    public virtual void ClientBeginTurn()
    {    
    }

    public virtual void ServerEndTurn(PlayerController serverPlayerController)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);

        IFleetMissionManagementService fleetMissionService = Services.GetService<IFleetMissionManagementService>();
        Game.AssertNotNull(fleetMissionService);
        
        for (int teamIndex = 0; teamIndex < Teams.Length; teamIndex++)
        {
            MinigameTeam team = Teams[teamIndex];
            // A null list means the team's balancing fleets were never spawned. An empty list
            // means none remain, so the team needs nothing this turn.
            List<GameEntityGUID> balancingFleetGUIDs = team.BalancingFleetGUIDs;
            GameEntityGUID[] teamEnemies = this.GetTeamEnemies(team);
            if (balancingFleetGUIDs == null)
            {
                this.ServerSpawnBalancingFleets(serverPlayerController, teamEnemies, team);
            }
            else
            {
                if (balancingFleetGUIDs.Count == 0)
                {
                    continue;
                }
                // Walks backwards so that RemoveAt does not skip the next entry. Fleets no longer
                // found in the repository are dropped from the list.
                for (int index = balancingFleetGUIDs.Count - 1; index >= 0; index--)
                {
                    Fleet fleet;
                    if (!gameEntityRepositoryService.TryGetValue(balancingFleetGUIDs[index], out fleet))
                    {
                        balancingFleetGUIDs.RemoveAt(index);
                    }
                    else
                    {
                        FleetMission fleetMission = fleetMissionService.GetFleetMission(fleet.GUID);
                        if (fleetMission != null)
                        {
                            // A fleet already heading for an unwon objective keeps its mission;
                            // any other mission is cancelled and replaced.
                            if (this.IsFleetMissionLinkedToActiveObjective(fleetMission))
                            {
                                continue;
                            }
                            OrderCancelFleetMission cancelMissionOrder = new OrderCancelFleetMission(fleetMission.GUID);
                            serverPlayerController.PostOrder(cancelMissionOrder);
                        }
                        MinigameObjective closestObjectiveToPosition = this.GetClosestObjectiveToPosition(fleet.GalaxyPosition);
                        // When every objective is won, the old mission is still cancelled but no
                        // new one is posted.
                        if (closestObjectiveToPosition == null)
                        {
                            continue;
                        }
                        GameEntityGUID[] targetGUIDs = new GameEntityGUID[]
						{
							closestObjectiveToPosition.GameNode.GUID
						};
                        // The mission targets the objective node and treats every empire of the
                        // other teams as an enemy.
                        OrderCreateFleetMission createMissionOrder = new OrderCreateFleetMission(this.MinigameDefinition.FleetMissionName, fleet.GUID, teamEnemies, targetGUIDs);
                        serverPlayerController.PostOrder(createMissionOrder);
                    }
                }
            }
        }
    }

    public override string ToString()
    {
        return string.Format("{0} #{1}", this.Name, this.GUID);
    }

    private void ServerSpawnBalancingFleets(PlayerController serverPlayerController, GameEntityGUID[] enemyEmpires, MinigameTeam team)
    {
        Dictionary<GameEntityGUID, GalaxyPosition> spawnPositionsByFleet = new Dictionary<GameEntityGUID, GalaxyPosition>();
        // The team fills spawnPositionsByFleet with the GUID and position of each fleet it spawns,
        // and it is passed the number of enemy empires.
        team.ServerSpawnBalancingFleets(serverPlayerController, enemyEmpires.Length, this.GetTeamDefinition(team), this.GUID, ref spawnPositionsByFleet);
        foreach (KeyValuePair<GameEntityGUID, GalaxyPosition> spawnedFleet in spawnPositionsByFleet)
        {
            MinigameObjective closestObjectiveToPosition = this.GetClosestObjectiveToPosition(spawnedFleet.Value);
            if (closestObjectiveToPosition == null)
            {
                continue;
            }
            GameEntityGUID[] targetGUIDs = new GameEntityGUID[]
			{
				closestObjectiveToPosition.GameNode.GUID
			};
            OrderCreateFleetMission createMissionOrder = new OrderCreateFleetMission(this.MinigameDefinition.FleetMissionName, spawnedFleet.Key, enemyEmpires, targetGUIDs);
            serverPlayerController.PostOrder(createMissionOrder);
        }
    }

    private GameEntityGUID[] GetTeamEnemies(MinigameTeam team)
    {
        // Collects the GUIDs of every empire on any team other than the given one; teams are
        // compared by reference.
        List<GameEntityGUID> enemyEmpireGUIDs = new List<GameEntityGUID>();
        for (int index = 0; index < this.Teams.Length; index++)
        {
            MinigameTeam minigameTeam = this.Teams[index];
            if (minigameTeam != team)
            {
                for (int j = 0; j < minigameTeam.Empires.Count; j++)
                {
                    enemyEmpireGUIDs.Add(minigameTeam.Empires[j].GUID);
                }
            }
        }
        return enemyEmpireGUIDs.ToArray();
    }

    private bool IsFleetMissionLinkedToActiveObjective(FleetMission fleetMission)
    {
        // Expects the single-target missions created in this class.
        Game.Assert(fleetMission.TargetGUIDs.Length == 1);
        GameEntityGUID gameEntityGUID = fleetMission.TargetGUIDs[0];
        MinigameObjective minigameObjective = null;
        for (int index = 0; index < this.Objectives.Length; index++)
        {
            if (this.Objectives[index].GameNode.GUID == gameEntityGUID)
            {
                minigameObjective = this.Objectives[index];
                break;
            }
        }
        // Returns false when the target is not an objective node, or when that objective already
        // has a winner.
        return minigameObjective != null && StaticString.IsNullOrEmpty(minigameObjective.Winner);
    }

    private MinigameObjective GetClosestObjectiveToPosition(GalaxyPosition galaxyPosition)
    {
        MinigameObjective result = null;
        // Starts at float.MaxValue, so the first unwon objective always replaces it. Ties keep the
        // earlier objective, and null is returned when every objective is won.
        float closestSquareMagnitude = 3.40282347E+38f;
        for (int i = 0; i < this.Objectives.Length; i++)
        {
            MinigameObjective minigameObjective = this.Objectives[i];
            if (!StaticString.IsNullOrEmpty(minigameObjective.Winner))
            {
                continue;
            }
            // Squared distance is enough for comparing and avoids a square root.
            float squareMagnitude = (galaxyPosition - minigameObjective.GameNode.GalaxyPosition).SquareMagnitude;
            if (squareMagnitude < closestSquareMagnitude)
            {
                result = minigameObjective;
                closestSquareMagnitude = squareMagnitude;
            }
        }
        return result;
    }

    private MinigameDefinition.Team GetTeamDefinition(MinigameTeam team)
    {
        Game.AssertNotNull(this.MinigameDefinition);
        Game.AssertNotNull(this.MinigameDefinition.Teams);
        for (int index = 0; index < this.MinigameDefinition.Teams.Length; index++)
        {
            // Definition teams and runtime teams are matched by name; returns null if none
            // matches.
            if (this.MinigameDefinition.Teams[index].Name == team.Name)
            {
                return this.MinigameDefinition.Teams[index];
            }
        }
        return null;
    }
}
