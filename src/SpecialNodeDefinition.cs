/*
 * Describes a special node type loaded from XML: its category, required hacking progress, and
 * references to simulation descriptors, docked-fleet descriptors, encounter entities and encounter
 * global effects. The XML-facing reference arrays are resolved on first access into cached
 * descriptor or entity arrays through ref parameters, and those arrays feed the provider
 * interfaces and SpecialNode. PostDeserialization replaces missing simulation-descriptor and
 * docked-fleet reference lists with empty arrays before those are resolved.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

using System.Xml.Serialization;

/// <summary>
/// Defines a special node.
/// </summary>
public class SpecialNodeDefinition : NodeVisibilityConditionsDefinition, IDescriptorEffectProvider, IEncounterEntityProvider, IEncounterGlobalEffectProvider
{
    /// <summary>
    /// Descriptor type shared by all docked-fleet descriptors; SpecialNode removes docked
    /// descriptors from fleets by this type when they undock.
    /// </summary>
    public static readonly StaticString DockedDescriptorType = "FleetOrbitingSpecialNode";
    public static readonly Tags DockedDescriptorsIgnoreContextTags = new Tags("FleetOrbitingSpecialNode");

    private SimulationDescriptor[] simulationDescriptors;
    private EncounterEntityDefinition[] encounterEntities;
    private SimulationDescriptor[] encounterGlobalEffectDescriptors;
    private SimulationDescriptor[] dockedFleetsSimulationDescriptors;

    public SpecialNodeDefinition()
    {
    }

    [XmlIgnore]
    public virtual SimulationDescriptor[] SimulationDescriptors
    {
        get
        {
            // Resolved from the XML references on first read and cached in the backing field
            // through the ref argument.
            return this.simulationDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.simulationDescriptors);
        }
    }

    [XmlElement(typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; protected set; }

    [XmlIgnore]
    public SimulationDescriptor[] EncounterGlobalEffectDescriptors
    {
        get
        {
            return this.encounterGlobalEffectDescriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableEncounterGlobalEffectDescriptorReferences, ref this.encounterGlobalEffectDescriptors);
        }
    }

    [XmlElement(typeof(SimulationDescriptorReference), ElementName = "EncounterGlobalEffectDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableEncounterGlobalEffectDescriptorReferences { get; protected set; }

    [XmlIgnore]
    public EncounterEntityDefinition[] EncounterEntities
    {
        get
        {
            // The resolver is called on every read with the backing field passed by ref, and the
            // field is then returned.
            XmlNamedReference.GetInstancesFromXmlReferences<EncounterEntityDefinition>(this.XmlSerializableEncounterEntityReferences, ref this.encounterEntities);
            return this.encounterEntities;
        }
    }

    [XmlElement(typeof(XmlNamedReference), ElementName = "EncounterEntityReference")]
    public XmlNamedReference[] XmlSerializableEncounterEntityReferences { get; private set; }

    [XmlIgnore]
    public virtual SimulationDescriptor[] DockedFleetsSimulationDescriptors
    {
        get
        {
            if (this.dockedFleetsSimulationDescriptors == null)
            {
                // Resolved once; each resulting descriptor is asserted to be serializable and of
                // DockedDescriptorType, which SpecialNode needs to strip them by type on undock.
                SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableDockedFleetsSimulationDescriptorReferences, ref dockedFleetsSimulationDescriptors);
                for (int i = 0; i < this.dockedFleetsSimulationDescriptors.Length; i++)
                {
                    SimulationDescriptor simulationDescriptor = this.dockedFleetsSimulationDescriptors[i];
                    Data.Assert(simulationDescriptor.IsSerializable, "{0} should be serializable.", simulationDescriptor.Name);
                    Data.Assert(simulationDescriptor.Type == DockedDescriptorType, "{0} should be of type '{1}'.", simulationDescriptor.Name, DockedDescriptorType);
                }
            }

            return this.dockedFleetsSimulationDescriptors;
        }
    }

    [XmlElement(typeof(SimulationDescriptorReference), ElementName = "DockedFleetsSimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableDockedFleetsSimulationDescriptorReferences { get; protected set; }

    [XmlIgnore]
    public StaticString DefaultClass
    {
        get
        {
            // Every special node definition reports "ClassStarSystem" as its default class.
            return "ClassStarSystem";
        }
    }

    /// <summary>
    /// XML bridge for Category: the attribute is read and written as a string and stored in the
    /// StaticString property.
    /// </summary>
    [XmlAttribute("Category")]
    public string XmlSerializableCategory
    {
        get
        {
            return this.Category;
        }

        private set
        {
            this.Category = value;
        }
    }

    [XmlIgnore]
    public StaticString Category { get; private set; }

    [XmlAttribute]
    public float RequiredHackingProgress { get; private set; }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.SimulationDescriptors;
    }

    public IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
    {
        return this.EncounterEntities;
    }

    public IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
    {
        return this.EncounterGlobalEffectDescriptors;
    }

    public override string ToString()
    {
        // Replace drops every occurrence of "SpecialNode" in the name, not only a leading one.
        return this.Name.ToString().Replace("SpecialNode", string.Empty);
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // Absent XML elements leave the reference arrays null, so empty arrays are put in their
        // place for the simulation and docked-fleet references; the encounter reference arrays are
        // left as they are.
        if (this.XmlSerializableSimulationDescriptorReferences == null)
        {
            this.XmlSerializableSimulationDescriptorReferences = new SimulationDescriptorReference[0];
        }

        if (this.XmlSerializableDockedFleetsSimulationDescriptorReferences == null)
        {
            this.XmlSerializableDockedFleetsSimulationDescriptorReferences = new SimulationDescriptorReference[0];
        }
    }
}
