/*
 * Datatable definition of a tradable category read from XML: its simulation descriptors,
 * prerequisites, meta prerequisites and named subcategory references. Descriptors and subcategory
 * definitions are resolved from their references on first read and kept in private caches.
 * TradableCategory builds one subcategory for each entry of SubCategories and adds these
 * descriptors to its simulation object.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

public class TradableCategoryDefinition : DatatableElement, IPrerequisiteProvider, IMetaPrerequisiteProvider
{
    /// <summary>
    /// Caches filled on first read of Descriptors and SubCategories, then reused.
    /// </summary>
    private SimulationDescriptor[] descriptors;
    private TradableSubCategoryDefinition[] subCategories;

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get { return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors); }
    }

    [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
    public SimulationDescriptorReference[] SimulationDescriptorReferences { get; protected set; }

    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    [XmlElement(Type = typeof(GameSettingPrerequisite), ElementName = "GameSettingPrerequisite")]
    [XmlElement(Type = typeof(DatePrerequisite), ElementName = "DatePrerequisite")]
    public Prerequisite[] XmlSerializablePrerequisites { get; protected set; }

    /// <summary>
    /// Returns the XML array directly, so it is null when no prerequisite elements were read;
    /// subclasses may override it.
    /// </summary>
    [XmlIgnore]
    public virtual Prerequisite[] Prerequisites
    {
        get
        {
            return this.XmlSerializablePrerequisites;
        }
    }

    [XmlElement(ElementName = "MetaPrerequisite", Type = typeof(MetaPrerequisite))]
    public MetaPrerequisite[] MetaPrerequisites { get; protected set; }

    [XmlElement("SubCategory")]
    public XmlNamedReference[] SubCategoryReferences { get; private set; }

    /// <summary>
    /// Resolves the named references into subcategory definitions once and reuses the cached array.
    /// </summary>
    [XmlIgnore]
    public TradableSubCategoryDefinition[] SubCategories
    {
        get
        {
            return XmlNamedReference.GetInstancesFromXmlReferences(this.SubCategoryReferences, ref this.subCategories);
        }
    }

    /// <summary>
    /// A missing SubCategory list is only logged; loading continues, so an entry without
    /// subcategories can still reach the database.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();
        if (this.SubCategoryReferences == null)
        {
            Data.LogError("{0} {1} has no SubCategories", new object[] { this.GetType(), this.Name });
        }
    }
}
