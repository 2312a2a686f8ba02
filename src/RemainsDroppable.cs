/*
 * Deserialized droppable item that references a curiosity or anomaly by name and carries its own
 * probability and minimum parameter value.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Xml;

#region RemainsDropable

public class RemainsDroppable : XmlNamedReference
{
    /// <summary>
    /// Sets Probability to 1 here because DefaultValue only marks a value that XML serialization
    /// may omit; it does not assign that value.
    /// </summary>
    public RemainsDroppable()
    {
        this.Probability = 1.0f;
    }

    public enum Type
    {
        Curiosity = 0,
        Anomaly = 1,
    }

    [XmlAttribute]
    [DefaultValue(1.0f)]
    public float Probability { get; private set; }

    [XmlAttribute]
    public Type DroppableType { get; private set; }

    [XmlAttribute]
    [System.ComponentModel.DefaultValueAttribute(0)]
    public int MinimumParameterValue { get; private set; }
}
#endregion
