/*
 * Data definition for one traitor bonus threshold: a Count, the simulation descriptors it applies
 * and the resources it transfers, all read from XML. Descriptors are resolved from their XML
 * references on first access. Each transferred resource derives its other property names from the
 * empire property name it is given.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class TraitorBonusThresholdDefinition : DatatableElement
{
    public static readonly StaticString DescriptorType = "TraitorBonusThreshold";
    SimulationDescriptor[] descriptors;

    public TraitorBonusThresholdDefinition()
    {
    }

    #region XmlAttributes
    [XmlAttribute]
    public int Count { get; private set; }

    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            // Returns the cached array when it is set. Otherwise the references are resolved, with
            // the field passed by ref so the helper can store the result.
            return this.descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableDescriptorReferences, ref this.descriptors);
        }
    }
    #endregion

    #region XmlElements
    [XmlElement("SimulationDescriptorReference")]
    public SimulationDescriptorReference[] XmlSerializableDescriptorReferences { get; private set; }
    #endregion

    #region XmlElements
    [XmlElement("Resource")]
    public TransferredResource[] TransferredResources { get; private set; }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        if (this.Count < 0)
            Data.LogError("{0} {1}'s Count must be > 0", this.GetType(), this.Name);

        // A missing Resource list becomes an empty array, so callers can loop over it without a
        // null check.
        if (this.TransferredResources == null)
            this.TransferredResources = new TransferredResource[0];
    }

    public class TransferredResource
    {
        public TransferredResource()
        {
        }

        [XmlIgnore]
        public StaticString EmpirePropertyName { get; private set; }

        [XmlIgnore]
        public StaticString ResourceName { get; private set; }

        [XmlAttribute("EmpirePropertyName")]
        public string XmlSerializableEmpirePropertyName
        {
            get { return this.EmpirePropertyName; }
            // Setting the name also derives the other names. For example, "ABCxyz" gives
            // GainsPropertyName "ABCxyzGainedFromTraitors" and ResourceName "xyz". A name shorter
            // than three characters throws in Substring.
            private set
            {
                this.EmpirePropertyName = value;
                this.GainsPropertyName = value + "GainedFromTraitors";
                this.ResourceName = value.Substring(3);
            }
        }

        [XmlIgnore]
        public StaticString GainsPropertyName { get; private set; }

        [XmlIgnore]
        public StaticString RatioPropertyName { get; private set; }

        [XmlAttribute("RatioPropertyName")]
        public string XmlSerializableRatioPropertyName
        {
            get { return this.RatioPropertyName; }
            private set { this.RatioPropertyName = value; }
        }
    }
    #endregion
}
