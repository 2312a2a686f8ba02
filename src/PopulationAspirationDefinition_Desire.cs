/*
 * Desire variant of the aspiration definition: the constructor fixes the type to Desire and the
 * simulation class to "ClassPopulationEmpire", and the XmlIgnore overrides keep the Type and Class
 * attributes in the data from replacing them. It adds a PoliticsReference element.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;

public class PopulationAspirationDefinition_Desire : PopulationAspirationDefinition
{
    public PopulationAspirationDefinition_Desire()
    {
        this.Type = AspirationType.Desire;
        this.SimulationClass = (StaticString)"ClassPopulationEmpire";
    }

    [XmlElement(ElementName = "PoliticsReference")]
    public XmlNamedReference PoliticsReference { get; private set; }

    [XmlIgnore]
    public override AspirationType Type { get; protected set; }

    [XmlIgnore]
    public override string XmlSerializableSimulationClass
    {
        get
        {
            return (string)this.SimulationClass;
        }
        set
        {
            this.SimulationClass = (StaticString)value;
        }
    }
}
