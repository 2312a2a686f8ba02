/*
 * Refers to a cost reduction by name, read from the Name attribute and kept as a StaticString.
 */
using System.Xml.Serialization;
using Cyrotor;

public class CostReductionReference
{
    [XmlIgnore]
    public StaticString CostReductionName { get; set; }

    [XmlAttribute("Name")]
    public string XmlSerializableCostReductionName
    {
        get { return this.CostReductionName; }
        set { this.CostReductionName = value; }
    }
}
