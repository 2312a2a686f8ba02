/*
 * Holds a fixed cost in one resource, loaded from XML with the amount as element text and the
 * resource name as an attribute, and also written to and read from a binary stream. GetValue
 * ignores the interpreter context and returns the stored amount.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class ConstructionCost : ICost
{
    public ConstructionCost()
    {
        this.Instant = false;
        this.InstantOnCompletion = false;
    }

    public ConstructionCost(StaticString resourceName, float value, bool instant, bool instantOnCompletion)
    {
        this.ResourceName = resourceName;
        this.Value = value;
        this.Instant = instant;
        this.InstantOnCompletion = instantOnCompletion;
    }

    [XmlAttribute, DefaultValue(false)]
    public bool Instant { get; set; }

    [XmlAttribute, DefaultValue(false)]
    public bool InstantOnCompletion { get; set; }
    
    [XmlIgnore]
    public StaticString ResourceName { get; private set; }

    [XmlText]
    public float Value { get; set; }

    /// <summary>
    /// The XML side sees a plain string, converted to and from the StaticString in ResourceName.
    /// </summary>
    [XmlAttribute("ResourceName")]
    public string XmlSerializableResourceName
    {
        get { return this.ResourceName; }
        set { this.ResourceName = value; }
    }

    /// <summary>
    /// Clone builds a new instance from all four values, so changing the copy leaves this one as it
    /// was.
    /// </summary>
    public ICost Clone()
    {
        return new ConstructionCost(this.ResourceName, this.Value, this.Instant, this.InstantOnCompletion);
    }

    public float GetValue(InterpreterContext context)
    {
        return this.Value;
    }
    
    /// <summary>
    /// Fields are read in the same order Serialize writes them: Instant, InstantOnCompletion,
    /// resource name, value.
    /// </summary>
    public void Deserialize(System.IO.BinaryReader reader)
    {
        this.Instant = reader.ReadBoolean();
        this.InstantOnCompletion = reader.ReadBoolean();
        this.XmlSerializableResourceName = reader.ReadString();
        this.Value = reader.ReadSingle();
    }

    /// <summary>
    /// The write order has to match Deserialize exactly, because the binary stream carries no field
    /// names.
    /// </summary>
    public void Serialize(System.IO.BinaryWriter writer)
    {
        writer.Write(this.Instant);
        writer.Write(this.InstantOnCompletion);
        writer.Write(this.XmlSerializableResourceName);
        writer.Write(this.Value);
    }
}
