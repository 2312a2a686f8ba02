/*
 * Objective for the king-of-the-hill minigame, where a team gathers points on a node each turn
 * until it reaches 100 and wins the node. ClientEndTurn adds the best hero-led fleet score of the
 * single team holding the node. GetNetScore previews that turn's gain and whether progress is
 * blocked. The per-team totals are saved with the objective, and Load and Release register and
 * unregister the objective with its node.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Serialization;

public class KingOfTheHillMinigameObjective : MinigameObjective, ISerializable
{
    /// <summary>
    /// Points gathered per team name, from 0 up to a cap of 100. It is null after the parameterless
    /// constructor until deserialization fills it.
    /// </summary>
    private Dictionary<StaticString, float> scoreByTeam;

    public KingOfTheHillMinigameObjective(NodePosition nodePosition, MinigameDefinition.Team[] teams) : base(nodePosition, teams)
    {
        this.scoreByTeam = new Dictionary<StaticString, float>(teams.Length);
        for (int index = 0; index < teams.Length; index++)
        {
            this.scoreByTeam.Add(teams[index].Name, 0f);
        }
    }

    public KingOfTheHillMinigameObjective()
    {
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // The dictionary is replaced by what the serializer returns, so saving and loading keep
        // each team's progress.
        this.scoreByTeam = serializer.SerializeElement("ScoreByTeam", this.scoreByTeam);
    }

    public KingOfTheHillMinigameDefinition KingOfTheHillMinigameDefinition
    {
        get { return this.Definition as KingOfTheHillMinigameDefinition; }
    }

    public Dictionary<StaticString, float> ScoreByTeam
    {
        get { return this.scoreByTeam; }
    }

    public override void Load(Minigame minigame)
    {
        base.Load(minigame);
        Game.AssertNotNull(this.GameNode);
        this.GameNode.AddRelatedMinigameObjective(this);
    }

    public override void Release()
    {
        if (this.GameNode != null)
        {
            this.GameNode.RemoveRelatedMinigameObjective(this);
        }
        base.Release();
    }

    public override void ClientEndTurn()
    {
        base.ClientEndTurn();
        Game.AssertNotNull(this.GameNode);
        MinigameTeam team = null;
        Empire teamEmpire = null;
        // Starting at 0 stops negative formula results from lowering the total.
        float highestScore = 0;
        for (int i = 0; i < this.GameNode.DockedEntities.Count; i++)
        {
            Fleet fleet = this.GameNode.DockedEntities[i];
            if (fleet.IsDestroyed)
            {
                continue;
            }
            MinigameTeam minigameTeam = fleet.GetMinigameTeam(Minigame.GUID);
            if (minigameTeam == null)
            {
                continue;
            }
            // Fleets of two different teams docked together contest the node, and no team scores
            // this turn.
            if (team != null && team != minigameTeam)
            {
                team = null;
                break;
            }
            team = minigameTeam;
            teamEmpire = fleet.Empire;
            // A fleet without an assigned hero still claims the node for its team but adds no
            // score.
            if (fleet.AssignedHero == null)
            {
                continue;
            }
            float score = this.KingOfTheHillMinigameDefinition.GetScore(fleet);
            highestScore = Math.Max(highestScore, score);
        }
        // The highest single fleet score is added, not the sum. Example: a total of 85 plus a best
        // fleet score of 20 gives 105, which is clamped to 100 and makes the team the winner,
        // adding 1 to its minigame score.
        if (team != null && highestScore > 0 && StaticString.IsNullOrEmpty(this.Winner))
        {
            Game.Assert(scoreByTeam.ContainsKey(team.Name));
            float value = scoreByTeam[team.Name];
            value += highestScore;
            if (value < 100f)
            {
                scoreByTeam[team.Name] = value;
            }
            else
            {
                scoreByTeam[team.Name] = 100f;
                Winner = team.Name;
                team.Score++;
                IEventService eventService = Services.GetService<IEventService>();
                Game.AssertNotNull(eventService);
                eventService.Notify(new EventMinigameObjectiveSecured(teamEmpire, this));
            }
            // Raised on every turn that changed the total, whether or not the node was won.
            this.GameNode.NotifyRelatedMinigameUpdated();
        }
    }

    public void GetNetScore(StaticString teamName, out float netScore, out bool isFrozen)
    {
        // isFrozen means no progress this turn, because the node is already won or another team's
        // fleet is docked. netScore is the best hero fleet score of teamName, not clamped, and it
        // is still computed when a rival freezes the node.
        isFrozen = false;
        netScore = 0f;
        if (!StaticString.IsNullOrEmpty(this.Winner))
        {
            isFrozen = true;
            return;
        }
        for (int i = 0; i < this.GameNode.DockedEntities.Count; i++)
        {
            Fleet fleet = this.GameNode.DockedEntities[i];
            if (fleet.IsDestroyed)
            {
                continue;
            }
            MinigameTeam minigameTeam = fleet.GetMinigameTeam(Minigame.GUID);
            if (minigameTeam == null)
            {
                continue;
            }
            if (minigameTeam.Name != teamName)
            {
                isFrozen = true;
            }
            else if (fleet.AssignedHero != null)
            {
                float score = this.KingOfTheHillMinigameDefinition.GetScore(fleet);
                netScore = Math.Max(netScore, score);
            }
        }
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append(base.ToString());

        string scores = string.Empty;
        foreach (var pair in this.scoreByTeam)
        {
            if (!string.IsNullOrEmpty(scores))
            {
                scores += "/";
            }
            // Each total is rounded to one decimal and joined with "/" in dictionary order, then
            // appended straight after the base text. For example, totals of 12.34 and 0 give
            // "12.3/0".
            scores += (Math.Round(pair.Value * 10) / 10).ToString();
        }
        builder.Append(scores);

        return builder.ToString();
    }
}
