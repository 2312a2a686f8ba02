/*
 * Acts as a quest decorator that waits for colonized-planet events on the empire. It skips events
 * that miss an optional target planet or planet type, and succeeds once InputCount matching events
 * have been counted. On success it writes the planet, its system node, the colonized star system
 * and the colonized planet record to whichever output variables are configured. Initialize must
 * run before Execute, because it binds each configured argument to the quest variable of the same
 * name. The running count lives in colonizationCount, which is serialized so a reloaded quest
 * resumes mid-count, and Reset sets it back to zero.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Wait until an event giving the characteristics of the colonized planet is raised and saves the characteristics in the variable.
/// </summary>
[SerializationVersion(2)]
public class QuestExecutionTreeDecorator_ColonizedPlanet : QuestExecutionTreeDecorator_EmpireEvent<EventOnColonizedPlanet>
{
    /// <summary>
    /// Counts the events that have passed both filters so far. Execute compares it with InputCount,
    /// SerializeElements stores it under "ColonizationCount", and Reset zeroes it.
    /// </summary>
    private int colonizationCount;

    public QuestExecutionTreeDecorator_ColonizedPlanet()
    {
        // Matches the DefaultValue(1) on InputCount, so a definition that omits Input_Count still
        // succeeds on the first matching event.
        this.InputCount = 1;
    }

    #region QuestElement Implementation

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Planet")]
    [DefaultValue(null)]
    public QuestInputArgument TargetPlanet { get; set; }

    /// <summary>
    /// Required number of matching events. Because the counter is incremented before the
    /// comparison, a value of zero or less behaves like one: the first matching event gives a count
    /// of 1, which is not less than it.
    /// </summary>
    [XmlElement(Type = typeof(int), ElementName = "Input_Count")]
    [DefaultValue(1)]
    public int InputCount { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_PlanetType")]
    [DefaultValue(null)]
    public QuestInputArgument PlanetType { get; set; }

    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_Planet")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputPlanet { get; set; }

    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_System")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputSystem { get; set; }

    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonizedStarSystem")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputColonizedStarSystem { get; set; }

    [XmlElement(Type = typeof(QuestOutputArgument), ElementName = "Output_ColonizedPlanet")]
    [DefaultValue(null)]
    public QuestOutputArgument OutputColonizedPlanet { get; set; }

    /// <summary>
    /// Element keys here differ from the XML element names, for example "PlanetName" for
    /// TargetPlanet. Fields added in later versions are read only when the data's version number
    /// reaches theirs; otherwise they keep their current values.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.TargetPlanet = serializer.SerializeElement<QuestInputArgument>("PlanetName", this.TargetPlanet);
        this.PlanetType = serializer.SerializeElement<QuestInputArgument>("PlanetType", this.PlanetType);
        this.OutputPlanet = serializer.SerializeElement<QuestOutputArgument>("ColonizedPlanet", this.OutputPlanet);
        this.colonizationCount = serializer.SerializeElement<int>("ColonizationCount", this.colonizationCount);
        // Example: data saved at version 1 reads OutputSystem but skips OutputColonizedStarSystem
        // and OutputColonizedPlanet, which need version 2.
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1u)
        {
            this.OutputSystem = serializer.SerializeElement<QuestOutputArgument>("OutputSystem", this.OutputSystem);
        }
        if (versionNumber >= 2u)
        {
            this.OutputColonizedStarSystem = serializer.SerializeElement<QuestOutputArgument>("OutputColonizedStarSystem", this.OutputColonizedStarSystem);
            this.OutputColonizedPlanet = serializer.SerializeElement<QuestOutputArgument>("OutputColonizedPlanet", this.OutputColonizedPlanet);
        }
    }

    /// <inheritdoc/>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context)) //execute QuestExecutionTreeDecorator_EmpireEvent<T>::Initialize
        {
            return false;
        }
        if (this.TargetPlanet != null)
        {
            // Rebuilds the argument from its VarName and the quest variable retrieved by that
            // name. If the rebuilt argument is not valid, Initialize returns false at once and the
            // remaining arguments are left unbound.
            this.TargetPlanet = new QuestInputArgument(this.TargetPlanet.VarName, context.RetrieveQuestVariableByName(this.TargetPlanet.VarName));
            if (!this.TargetPlanet.IsValid)
            {
                return false;
            }
        }

        if (this.PlanetType != null)
        {
            this.PlanetType = new QuestInputArgument(this.PlanetType.VarName, context.RetrieveQuestVariableByName(this.PlanetType.VarName));
            if (!this.PlanetType.IsValid)
            {
                return false;
            }
        }

        if (this.OutputPlanet != null)
        {
            this.OutputPlanet = new QuestOutputArgument(this.OutputPlanet.VarName, context.RetrieveQuestVariableByName(this.OutputPlanet.VarName));
            if (!this.OutputPlanet.IsValid)
            {
                return false;
            }
        }

        if (this.OutputSystem != null)
        {
            this.OutputSystem = new QuestOutputArgument(this.OutputSystem.VarName, context.RetrieveQuestVariableByName(this.OutputSystem.VarName));
            if (!this.OutputSystem.IsValid)
            {
                return false;
            }
        }

        if (this.OutputColonizedStarSystem != null)
        {
            this.OutputColonizedStarSystem = new QuestOutputArgument(this.OutputColonizedStarSystem.VarName, context.RetrieveQuestVariableByName(this.OutputColonizedStarSystem.VarName));
            if (!this.OutputColonizedStarSystem.IsValid)
            {
                return false;
            }
        }

        if (this.OutputColonizedPlanet != null)
        {
            this.OutputColonizedPlanet = new QuestOutputArgument(this.OutputColonizedPlanet.VarName, context.RetrieveQuestVariableByName(this.OutputColonizedPlanet.VarName));
            if (!this.OutputColonizedPlanet.IsValid)
            {
                return false;
            }
        }

        return true;
    }

    /// <inheritdoc/>
    protected override QuestExecutionState Execute(IQuestExecutionContext context, EventOnColonizedPlanet e)
    {
        ColonizedPlanet colonizedPlanet = e.ColonizedPlanet;
        Game.AssertNotNull(colonizedPlanet);

        if (this.TargetPlanet != null)
        {
            Planet targetPlanet = null;
            // A failed read is only logged; the comparison below still runs with whatever value
            // came out.
            if (!this.TargetPlanet.TryGetValue<Planet>(out targetPlanet)) //checks for an invalid argument
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid target planet !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
            }

            // A different planet keeps the node Running for the next event and does not advance
            // the counter.
            if (colonizedPlanet.Planet != targetPlanet) //checks for the planet, continue waiting if the event is not the good one
            {
                return QuestExecutionState.Running;
            }
        }

        if (this.PlanetType != null)
        {
            string targetPlanetType = null;
            if (!this.PlanetType.TryGetValue<string>(out targetPlanetType)) //checks for an invalid argument
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid planet type !", new object[] { context.QuestDefinition.Name, this.GetType().ToString() });
            }
            if (!colonizedPlanet.Planet.Type.Equals(targetPlanetType)) //checks for the planet type, continue waiting if the event is not the good one
            {
                return QuestExecutionState.Running;
            }
        }

        // The counter moves only after both filters pass. Example with InputCount 2: the first
        // matching event gives 1 < 2, so the node stays Running; the second gives 2, so it
        // succeeds.
        this.colonizationCount++;
        if (this.colonizationCount < this.InputCount)
        {
            return QuestExecutionState.Running;
        }

        // Outputs are written only on the success path, and each is written only if it is
        // configured and valid.
        if (this.OutputPlanet != null && this.OutputPlanet.IsValid)
        {
            this.OutputPlanet.OutputVariable.Object = colonizedPlanet.Planet;
        }

        if (this.OutputSystem != null && this.OutputSystem.IsValid)
        {
            // OutputSystem receives the system's Node, while the ColonizedStarSystem object itself
            // goes to OutputColonizedStarSystem.
            this.OutputSystem.OutputVariable.Object = colonizedPlanet.ColonizedStarSystem.Node;
        }

        if (this.OutputColonizedStarSystem != null && this.OutputColonizedStarSystem.IsValid)
        {
            this.OutputColonizedStarSystem.OutputVariable.Object = colonizedPlanet.ColonizedStarSystem;
        }

        if (this.OutputColonizedPlanet != null && this.OutputColonizedPlanet.IsValid)
        {
            this.OutputColonizedPlanet.OutputVariable.Object = colonizedPlanet;
        }

        return QuestExecutionState.Success;
    }

    public override void Reset()
    {
        base.Reset();
        // Clearing the counter means a reset node needs InputCount new matching events before it
        // succeeds again.
        this.colonizationCount = 0;
    }
    #endregion;

}
