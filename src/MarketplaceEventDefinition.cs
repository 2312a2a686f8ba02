/*
 * XML-loaded definition of a marketplace event: its duration range, the earliest turn and pass it
 * belongs to, a target name, prerequisites and the simulation descriptors it applies. Descriptors
 * are resolved from their XML references on first use and cached. PostDeserialization checks the
 * read values and fills defaults, so later code can rely on Prerequisites and Target being
 * non-null.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class MarketplaceEventDefinition : DatatableElement, IDescriptorEffectProvider, IPrerequisiteProvider
{
    public MarketplaceEventDefinition()
    {
    }
    
    [XmlAttribute]
    public int MinimumDuration { get; private set; }

    [XmlAttribute]
    public int MaximumDuration { get; private set; }

    [XmlAttribute]
    [DefaultValue(0)]
    public int MinimumTurn { get; private set; }

    /// <summary>
    /// Defaults to 0 when the attribute is missing; a negative value is logged as an error after
    /// loading.
    /// </summary>
    [XmlAttribute]
    [DefaultValue(0)]
    public int PassIndex { get; private set; }

    [XmlIgnore]
    public StaticString Target { get; private set; }

    /// <summary>
    /// Maps the XML Target string onto the StaticString property in both directions.
    /// </summary>
    [XmlAttribute("Target")]
    public string XmlSerializableTarget
    {
        get { return (string)Target; }
        private set { Target = (StaticString)value; }
    }

    [XmlIgnore]
    public StaticString DefaultClass { get { return ReadOnlyDefaultClass; } }

    /// <summary>
    /// Resolved from the XML references into the cached descriptors field on first read;
    /// MarketplaceEvent iterates this array when applying and removing effects.
    /// </summary>
    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get { return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableSimulationDescriptorReferences, ref descriptors); }
    }

    /// <summary>
    /// Yields the descriptors in array order, one at a time.
    /// </summary>
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        for (int i = 0; i < Descriptors.Length; i++)
        {
            yield return Descriptors[i];
        }
    }

    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(GameSettingPrerequisite), ElementName = "GameSettingPrerequisite")]
    [XmlElement(Type = typeof(DatePrerequisite), ElementName = "DatePrerequisite")]
    public Prerequisite[] Prerequisites { get; private set; }

    [XmlElement("SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

    /// <summary>
    /// Errors are logged but loading goes on, so a bad entry stays in the database.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // Example: Minimum 3 with Maximum 2 fails this check; Minimum 1 with Maximum 0 fails both
        // this one and the next, giving two log lines.
        if (MaximumDuration < MinimumDuration)
        {
            Data.LogError("{0} {1} has an invalid MaximumDuration", new object[] { GetType(), Name });
        }
        if (MaximumDuration <= 0)
        {
            Data.LogError("{0} {1} has an invalid MaximumDuration", new object[] { GetType(), Name });
        }
        if (PassIndex < 0)
        {
            Data.LogError("{0} {1} has an invalid PassIndex", new object[] { GetType(), Name });
        }
        if (XmlSerializableSimulationDescriptorReferences == null)
        {
            Data.LogError("{0} {1} has no SimulationDescriptorReference", new object[] { GetType(), Name });
        }
        // An empty array replaces a missing list so callers can loop without a null check.
        if (Prerequisites == null)
        {
            Prerequisites = new Prerequisite[0];
        }
        // Missing Target becomes StaticString.Empty rather than null.
        if (Target == (StaticString)null)
        {
            Target = StaticString.Empty;
        }
    }

    #region Variables
    /// <summary>
    /// Shared name returned by DefaultClass for every instance.
    /// </summary>
    private static readonly StaticString ReadOnlyDefaultClass = (StaticString)"ClassMarketplace";
    private SimulationDescriptor[] descriptors;
    #endregion
}
