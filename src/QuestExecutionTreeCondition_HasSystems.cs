/*
 * Decides whether one or more empires hold enough star systems and can publish the count it
 * arrived at. Initialize rebinds each configured argument to its quest variable, and it must run
 * before Execute, which reads values through those bound arguments. Execute first gathers
 * candidate systems, either from explicit nodes or from each empire's own holdings. It then drops
 * systems by level, type and state, counts them (as a total, or as the largest group sharing a
 * constellation) and tests that count against an inclusive minimum and maximum.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

/// <summary>
/// Returns Success if an Empire has enough systems
/// </summary>    
public class QuestExecutionTreeCondition_HasSystems : QuestExecutionTreeCondition
{
    /// <summary>
    /// Constellation grouping, outpost skipping and ghost skipping all start off, so by default
    /// every non-lost system that passes the level and type filters counts towards a plain total.
    /// </summary>
    public QuestExecutionTreeCondition_HasSystems()
    {
        this.InSameConstellation = false;
        this.IgnoreOutposts = false;
        this.IgnoreGhosts = false;
    }

    /// <summary>
    /// For each flag, the current value is passed in under its attribute name and whatever the
    /// serializer returns is assigned back.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.InSameConstellation = serializer.SerializeAttribute("InSameConstellation", this.InSameConstellation);
        this.IgnoreOutposts = serializer.SerializeAttribute("IgnoreOutposts", this.IgnoreOutposts);
        this.IgnoreGhosts = serializer.SerializeAttribute("IgnoreGhosts", this.IgnoreGhosts);
        this.OnlyHomeSystemForRootUsers = serializer.SerializeAttribute("OnlyHomeSystemForRootUsers", this.OnlyHomeSystemForRootUsers);
    }

    /// <summary>
    /// The serializer keys are the bare names ("Empire", "MinimumAmount", ...), not the
    /// "Input_"/"Output_" names used by the XmlElement attributes below, and the empire list is
    /// keyed "Empire" in the singular.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empires = serializer.SerializeElement<QuestInputArgument>("Empire", this.Empires);
        this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("MinimumAmount", this.MinimumAmount);
        this.MaximumAmount = serializer.SerializeElement<QuestInputArgument>("MaximumAmount", this.MaximumAmount);
        this.MinimumLevel = serializer.SerializeElement<QuestInputArgument>("MinimumLevel", this.MinimumLevel);
        this.SystemType = serializer.SerializeElement<QuestInputArgument>("SystemType", this.SystemType);
        this.Systems = serializer.SerializeElement<QuestInputArgument>("Systems", this.Systems);
        this.Count = serializer.SerializeElement<QuestOutputArgument>("Count", this.Count);
    }

    [XmlAttribute(typeof(bool), AttributeName = "InSameConstellation"), DefaultValue(false)]
    public bool InSameConstellation { get; set; } 

    [XmlAttribute(typeof(bool), AttributeName = "IgnoreOutposts"), DefaultValue(false)]
    public bool IgnoreOutposts { get; set; }
    
    [XmlAttribute(typeof(bool), AttributeName = "IgnoreGhosts"), DefaultValue(false)]
    public bool IgnoreGhosts { get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_Empires")]
    public QuestInputArgument Empires { get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
    public QuestInputArgument MinimumAmount { get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_MaximumAmount")]
    public QuestInputArgument MaximumAmount { get; set; }

    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_MinimumLevel"), DefaultValue(null)]
    public QuestInputArgument MinimumLevel { get; set; }
    
    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_SystemType"), DefaultValue(null)]
    public QuestInputArgument SystemType { get; set; }
    
    [XmlElement(typeof(QuestInputArgument), ElementName = "Input_Systems"), DefaultValue(null)]
    public QuestInputArgument Systems { get; set; }

    [XmlElement(typeof(QuestOutputArgument), ElementName = "Output_Count"), DefaultValue(null)]
    public QuestOutputArgument Count { get; set; }

    [XmlAttribute(typeof(bool), AttributeName = "OnlyHomeSystemForRootUsers"), DefaultValue(false)]
    public bool OnlyHomeSystemForRootUsers { get; set; }

    /// <summary>
    /// Each argument present in the definition is replaced by a new argument bound to the quest
    /// variable with the same VarName. The first one that fails to bind makes initialization return
    /// false, and the arguments after it stay unbound.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }
        if (SystemType != null)
        {
            SystemType = new QuestInputArgument(SystemType.VarName, context.RetrieveQuestVariableByName(SystemType.VarName));
            if (!SystemType.IsValid)
            {
                return false;
            }
        }
        if (MinimumLevel != null)
        {
            MinimumLevel = new QuestInputArgument(MinimumLevel.VarName, context.RetrieveQuestVariableByName(MinimumLevel.VarName));
            if (!MinimumLevel.IsValid)
            {
                return false;
            }
        }
        if (MaximumAmount != null)
        {
            MaximumAmount = new QuestInputArgument(MaximumAmount.VarName, context.RetrieveQuestVariableByName(MaximumAmount.VarName));
            if (!MaximumAmount.IsValid)
            {
                return false;
            }
        }
        // Empires is bound without a null check, unlike the optional arguments around it, so every
        // node definition has to supply it.
        Empires = new QuestInputArgument(Empires.VarName, context.RetrieveQuestVariableByName(Empires.VarName));
        if (!Empires.IsValid)
        {
            return false;
        }
        if (MinimumAmount != null)
        {
            MinimumAmount = new QuestInputArgument(MinimumAmount.VarName, context.RetrieveQuestVariableByName(MinimumAmount.VarName));
            if (!MinimumAmount.IsValid)
            {
                return false;
            }
        }
        if (Systems != null)
        {
            Systems = new QuestInputArgument(Systems.VarName, context.RetrieveQuestVariableByName(Systems.VarName));
            if (!Systems.IsValid)
            {
                return false;
            }
        }
        if (Count != null)
        {
            Count = new QuestOutputArgument(Count.VarName, context.RetrieveQuestVariableByName(Count.VarName));
            if (!Count.IsValid)
            {
                return false;
            }
        }
        return true;
    }
    
    /// <summary>
    /// Execute reads and checks every input before touching game state, and any unreadable input
    /// logs an error and returns Failure. It then builds the candidate list, filters it and counts
    /// it, writes the optional output, and only then applies the range test.
    /// </summary>
    public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
    {
        IEnumerable<Empire> empires = null;
        // These defaults make each absent bound accept everything: no MinimumAmount means a
        // minimum of Int32.MinValue, no MaximumAmount means a maximum of Int32.MaxValue, and no
        // MinimumLevel means every level passes. An empty systemTypeValue turns the type filter
        // off.
        int minimumAmount = Int32.MinValue;
        int maximumLevel = Int32.MaxValue;
        int minimumLevel = Int32.MinValue;
        string systemTypeValue = String.Empty;

        if (!Empires.TryGetEnumerableValue(out empires))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid empire !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
            return QuestExecutionState.Failure;
        }
        if (MinimumAmount != null && !MinimumAmount.TryGetValue(out minimumAmount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum amount !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
            return QuestExecutionState.Failure;
        }
        if (SystemType != null && !SystemType.TryGetValue(out systemTypeValue))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid system type !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
            return QuestExecutionState.Failure;
        }
        if (MinimumLevel != null && !MinimumLevel.TryGetValue(out minimumLevel))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid minimum level !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
            return QuestExecutionState.Failure;
        }
        // The value of MaximumAmount is read into maximumLevel, and that variable is the upper
        // bound in the final range test.
        if (MaximumAmount != null && !MaximumAmount.TryGetValue(out maximumLevel))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid maximum amount !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
            return QuestExecutionState.Failure;
        }
        IEnumerable<ColonizedStarSystem> systems = null;
        // With explicit nodes, each node is looked up once per empire by its position. A node adds
        // one entry for every empire the service finds a colonized system for there, and nothing
        // for the others.
        if (Systems != null)
        {
            IEnumerable<GameNode> gameNodes;
            if (!Systems.TryGetEnumerableValue(out gameNodes))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Systems variable !", new object[] { context.QuestDefinition.Name, GetType().ToString() });
                return QuestExecutionState.Failure;
            }
            IColonizedStarSystemRepositoryService starSystemService = Services.GetService<IColonizedStarSystemRepositoryService>();
            Game.AssertNotNull(starSystemService);
            List<ColonizedStarSystem> listOfSystem = new List<ColonizedStarSystem>();
            foreach (GameNode node in gameNodes)
            {
                ColonizedStarSystem starSystem;
                foreach (Empire empire in empires)
                {
                    if (starSystemService.TryGetValue(empire, node.NodePosition, out starSystem))
                    {
                        listOfSystem.Add(starSystem);
                    }    
                }      
            }
            systems = listOfSystem;
        }
        else
        {
            List<ColonizedStarSystem> systemsTemp = new List<ColonizedStarSystem>();
            foreach (Empire empire in empires)
            {
                DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
                Game.AssertNotNull(departmentOfTheInterior);
                // For an empire that can use roots, this flag narrows its contribution to its home
                // system alone, and only if that system exists and is not Lost. Empires that
                // cannot use roots still contribute all of their colonized systems.
                if (OnlyHomeSystemForRootUsers && departmentOfTheInterior.CanUseRoots())
                {
                    if (departmentOfTheInterior.HomeSystem != null && departmentOfTheInterior.HomeSystem.State != StarSystemState.Lost)
                        systemsTemp.Add(departmentOfTheInterior.HomeSystem);
                }
                else
                {
                    systemsTemp.AddRange(departmentOfTheInterior.ColonizedStarSystems);
                }
            }
            systems = systemsTemp;
        }
        Game.AssertNotNull(systems);

        // Filter
        List<ColonizedStarSystem> systemFilterlist = new List<ColonizedStarSystem>();
        // The filters run in order: level, then type, then state. Lost systems are dropped
        // whatever the flags say, while outposts and ghosts are dropped only when their Ignore
        // flag is set.
        foreach (ColonizedStarSystem system in systems)
        {
            if (system.Level < minimumLevel)
                continue;

            if (!StaticString.IsNullOrEmpty(systemTypeValue) && ((object)system.Node.Type).Equals(systemTypeValue) == false)
                continue;
            
            // do not add lost systems
            if (system.State == StarSystemState.Lost)
                continue;

            // Do not add outposts if wanted.
            if (system.State == StarSystemState.Outpost && IgnoreOutposts)
                continue;

            // Do not add ghost if wanted.
            if (system.State == StarSystemState.Ghost && IgnoreGhosts)
                continue;

            systemFilterlist.Add(system);
        }
        
        int systemCount = 0;
        // In constellation mode, the count is the size of the largest constellation group, not the
        // total. For example, three systems in constellation A and two in B give 3. An empty list
        // leaves the count at 0.
        if (InSameConstellation)
        {
            Dictionary<GameEntityGUID, int> constellationDict = new Dictionary<GameEntityGUID, int>();
            for(int i=0; i < systemFilterlist.Count;i++)
            {
                GameEntityGUID starSystemGUID = systemFilterlist[i].Node.Constellation.GUID;
                if (!constellationDict.ContainsKey(starSystemGUID)) constellationDict[starSystemGUID] = 1;
                else constellationDict[starSystemGUID]++;
            }
            foreach(int constellationsStarSystemCount in constellationDict.Values)
            {
                if (systemCount < constellationsStarSystemCount)
                    systemCount = constellationsStarSystemCount;
            }
        }
        else
        {
            systemCount = systemFilterlist.Count;
        }

        // The count is written before the range test, so the output variable is updated on Failure
        // as well as on Success.
        if (Count != null)
            Count.OutputVariable.Object = (object)systemCount;

        // Both bounds are inclusive. With a minimum of 2 and a maximum of 4, counts of 2, 3 and 4
        // succeed and 5 fails. With neither bound set, even a count of 0 succeeds.
        if (systemCount >= minimumAmount && systemCount <= maximumLevel)
        {
            return QuestExecutionState.Success;
        }
        return QuestExecutionState.Failure;
    }


}
