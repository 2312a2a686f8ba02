/*
 * Deserialized droplist: a probability, a minimum parameter value that defaults to 0, and the
 * droppable items it can yield.
 */
using System.Xml.Serialization;

public class RemainsDroplist
{
    public RemainsDroplist()
    { }

    [XmlAttribute]
    public float Probability { get; private set; }

    [XmlAttribute]
    [System.ComponentModel.DefaultValueAttribute(0)]
    public int MinimumParameterValue { get; private set; }

    [XmlElement("Droppable")]
    public RemainsDroppable[] Droppables { get; private set; }
}
