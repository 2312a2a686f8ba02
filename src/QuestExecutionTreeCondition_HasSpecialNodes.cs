/*
 * Quest condition node that counts the special nodes influenced by a given empire's systems,
 * optionally only those with one definition name. It succeeds when the count lies within inclusive
 * bounds. When Nodes is set, the candidates come from a quest variable holding a collection of
 * SpecialNode; otherwise they are every special node of the current galaxy, reached through the
 * game service. Initialize binds the inputs that are present, with only the empire mandatory.
 * Execute fails on the first unreadable input, then filters and counts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;
using UnityEngine;

public class QuestExecutionTreeCondition_HasSpecialNodes : QuestExecutionTreeCondition
{
    /// <summary>
    /// Required; its absence or invalidity makes Initialize return false.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }

    /// <summary>
    /// Optional; Execute defaults it to int.MinValue, so no lower bound applies when it is absent.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
    public QuestInputArgument MinimumAmount { get; set; }

    /// <summary>
    /// Optional; Execute defaults it to int.MaxValue, so no upper bound applies when it is absent.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MaximumAmount")]
    public QuestInputArgument MaximumAmount { get; set; }

    /// <summary>
    /// Optional definition name; empty or absent means every type matches.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_NodeType")]
    [DefaultValue((string)null)]
    public QuestInputArgument SpecialNodeType { get; set; }

    /// <summary>
    /// Optional collection variable of SpecialNode that restricts the candidates; when absent, the
    /// galaxy's full list is used.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Nodes")]
    [DefaultValue((string)null)]
    public QuestInputArgument Nodes { get; set; }

    public QuestExecutionTreeCondition_HasSpecialNodes()
        : base()
    {
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empire);
        this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
        this.MaximumAmount = serializer.SerializeElement<QuestInputArgument>("MaximumAmount", this.MaximumAmount);
        this.SpecialNodeType = serializer.SerializeElement<QuestInputArgument>("SpecialNodeType", this.SpecialNodeType);
        this.Nodes = serializer.SerializeElement<QuestInputArgument>("Nodes", this.Nodes);
    }

    public override bool Initialize(IQuestInitializationContext context)
    {
        // Optional inputs are skipped when null, while the empire is always bound; any invalid
        // input returns false at once.
        if (!base.Initialize(context))
        {
            return false;
        }

        if (this.SpecialNodeType != null)
        {
            this.SpecialNodeType = new QuestInputArgument(this.SpecialNodeType.VarName, context.RetrieveQuestVariableByName(this.SpecialNodeType.VarName));
            if (!this.SpecialNodeType.IsValid)
            {
                return false;
            }
        }

        if (this.MaximumAmount != null)
        {
            this.MaximumAmount = new QuestInputArgument(this.MaximumAmount.VarName, context.RetrieveQuestVariableByName(this.MaximumAmount.VarName));
            if (!this.MaximumAmount.IsValid)
            {
                return false;
            }
        }

        this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        if (!this.Empire.IsValid)
        {
            return false;
        }

        if (this.MinimumAmount != null)
        {
            this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));
            if (!this.MinimumAmount.IsValid)
            {
                return false;
            }
        }

        if (this.Nodes != null)
        {
            this.Nodes = new QuestInputArgument(this.Nodes.VarName, context.RetrieveQuestVariableByName(this.Nodes.VarName));
            if (!this.Nodes.IsValid)
            {
                return false;
            }
        }

        return true;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        Empire empire = null;
        int minimumAmount = int.MinValue;
        int maximumAmount = int.MaxValue;
        string systemType = string.Empty;
        if (!this.Empire.TryGetValue(out empire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        if (this.MinimumAmount != null && !this.MinimumAmount.TryGetValue(out minimumAmount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        if (this.SpecialNodeType != null && !this.SpecialNodeType.TryGetValue(out systemType))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system type !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        if (this.MaximumAmount != null && !this.MaximumAmount.TryGetValue(out maximumAmount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid maximum amount !", context.QuestDefinition.Name, this.GetType().ToString());
            return QuestExecutionState.Failure;
        }

        IEnumerable<SpecialNode> specialNodes = null;
        // Nodes takes priority over the galaxy; a value that is not an enumerable of SpecialNode
        // fails the condition.
        if (this.Nodes != null)
        {
            if (!this.Nodes.TryGetEnumerableValue<SpecialNode>(out specialNodes))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Systems variable !", context.QuestDefinition.Name, this.GetType().ToString());
                return QuestExecutionState.Failure;
            }
        }
        else
        {
            // The galaxy is reached through the service registry: first the game service, then its
            // Game, then the Galaxy.
            IGameService gameService = Services.GetService<IGameService>();
            Game.AssertNotNull(gameService);

            Game game = (gameService.Game as Game);
            Game.AssertNotNull(game);

            Galaxy galaxy = game.Galaxy;
            Game.AssertNotNull(galaxy);

            specialNodes = galaxy.SpecialNodes;
        }

        List<SpecialNode> nodes = new List<SpecialNode>();
        // A node is kept only if some system influences it, that system's empire is the given one,
        // and, when a type is set, its definition name equals that type.
        foreach (SpecialNode specialNode in specialNodes)
        {
            if (specialNode.SystemWhichInfluences == null)
            {
                continue;
            }

            if (specialNode.SystemWhichInfluences.Empire != empire)
            {
                continue;
            }

            // string.Equals on two strings is ordinal and case-sensitive, so the name must match
            // exactly.
            if (!StaticString.IsNullOrEmpty(systemType) && !string.Equals(specialNode.SpecialNodeDefinition.Name.ToString(), systemType))
            {
                continue;
            }

            nodes.Add(specialNode);
        }

        // Example: with minimum 2 and maximum 3, two or three kept nodes succeed; with neither
        // bound set, any count, including 0, succeeds.
        if (nodes.Count >= minimumAmount && nodes.Count <= maximumAmount)
        {
            return QuestExecutionState.Success;
        }

        return QuestExecutionState.Failure;
    }
}
