/*
 * Defines a citadel type as a data-table element whose XML holds three lists of references,
 * resolved lazily into simulation descriptors, module definitions and battle actions. Each
 * resolved array is kept in a cache field and returned on later reads. The default class and the
 * ignored context tags are fixed values shared by every instance.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;
using Cyrotor.Unity.Simulation;

public class CitadelDefinition : DatatableElement, IDescriptorEffectProviderExtended, IBattleActionProvider, IDescriptorEffectProvider
{
    /// <summary>
    /// Matches the descriptor name Citadel adds to every citadel's simulation object.
    /// </summary>
    public static readonly StaticString ReadOnlyDefaultClass = "ClassCitadel";

    /// <summary>
    /// One fixed tag set returned by IgnoreContextTags for every instance.
    /// </summary>
    public static readonly Tags ReadOnlyIgnoreContextTags = new Tags(new object[]
    {
        "ClassColonizedStarSystem"
    });

    private SimulationDescriptor[] cachedDescriptors;

    private BasicModuleDefinition[] cachedModuleDefinitions;

    private BattleActionDefinition[] cachedBattleActions;

    public CitadelDefinition()
    {
    }

    [XmlIgnore]
    public Tags IgnoreContextTags
    {
        get
        {
            return CitadelDefinition.ReadOnlyIgnoreContextTags;
        }
    }

    [XmlIgnore]
    public StaticString DefaultClass
    {
        get
        {
            return CitadelDefinition.ReadOnlyDefaultClass;
        }
    }

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            // Resolution runs on first read; if it produces null, it is attempted again on the
            // next read.
            if (this.cachedDescriptors == null)
            {
                this.cachedDescriptors = SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableDescriptorReferences, ref this.cachedDescriptors);
            }

            return this.cachedDescriptors;
        }
    }

    [XmlIgnore]
    public BasicModuleDefinition[] ModuleDefinitions
    {
        get
        {
            if (this.cachedModuleDefinitions == null)
            {
                // The order of this array sets each module's index, as Citadel passes the position
                // to every BasicModule it creates.
                this.cachedModuleDefinitions = XmlNamedReference.GetInstancesFromXmlReferences<BasicModuleDefinition>(this.XmlSerializableModuleDefinitionReference, ref this.cachedModuleDefinitions);
            }

            return this.cachedModuleDefinitions;
        }
    }

    [XmlIgnore]
    public BattleActionDefinition[] BattleActions
    {
        get
        {
            if (this.cachedBattleActions == null)
            {
                // Battle actions are resolved by name from the XML references the first time they
                // are read.
                this.cachedBattleActions = XmlNamedReference.GetInstancesFromXmlReferences<BattleActionDefinition>(this.XmlSerializableBattleActionReferences, ref this.cachedBattleActions);
            }

            return this.cachedBattleActions;
        }
    }

    /// <summary>
    /// Raw references as read from XML; the XmlIgnore properties above resolve them into instances.
    /// </summary>
    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableDescriptorReferences { get; private set; }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "ModuleDefinitionReference")]
    public XmlNamedReference[] XmlSerializableModuleDefinitionReference { get; private set; }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "BattleActionReference")]
    public XmlNamedReference[] XmlSerializableBattleActionReferences { get; private set; }

    /// <summary>
    /// Returns the cached Descriptors array, resolving it on first call.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.Descriptors;
    }

    /// <summary>
    ///   <para>Returns an enumeration of collected Battle Actions</para>
    /// </summary>
    /// <returns>
    ///   <para>An enumeration of all battle actions in the DescriptorEffectProvider</para>
    /// </returns>
    public IEnumerable<BattleActionDefinition> GetBattleActions()
    {
        // Resolves the battle action references on the first call and returns the cached array
        // afterwards.
        return this.BattleActions;
    }
}
