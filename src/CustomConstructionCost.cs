/*
 * Holds a cost whose amount is an interpreter expression and whose resource name comes from an XML
 * attribute. The expression text is tokenized each time it is set, and GetValue runs the tokens
 * against the caller's context. GetValue logs and returns 0 when the result is not a float or the
 * evaluation throws. The protected constructor and the virtual Clone let derived cost types copy
 * themselves. Binary serialization writes the flags, the resource name and the expression text in
 * a fixed order.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using System.ComponentModel;
using Cyrotor.Unity.Framework;

public class CustomConstructionCost : ICost
{
    public CustomConstructionCost()
    {
        this.Instant = false;
        this.InstantOnCompletion = false;
    }

    protected CustomConstructionCost(StaticString resourceName, string xmlSerializableInterperterValue, bool instant, bool instantOnCompletion)
    {
        this.ResourceName = resourceName;
        // Setting the text through the property tokenizes it, so a clone gets its own token array.
        this.XmlSerializableInterperterValue = xmlSerializableInterperterValue;
        this.Instant = instant;
        this.InstantOnCompletion = instantOnCompletion;
    }

    [XmlAttribute, DefaultValue(false)]
    public bool Instant { get; set; }

    [XmlAttribute, DefaultValue(false)]
    public bool InstantOnCompletion { get; set; }

    [XmlIgnore]
    public StaticString ResourceName { get; protected set; }
    
    [XmlAttribute("ResourceName")]
    public string XmlSerializableResourceName
    {
        get { return this.ResourceName; }
        set { ResourceName = value; }
    }

    [XmlText]
    public string XmlSerializableInterperterValue
    {
        get
        {
            return this.initialValue;
        }
        set
        {
            this.initialValue = value;
            this.interpreterTokens = Interpreter.TokenizeToReversePolishNotation(value);
        }
    }

    public virtual ICost Clone()
    {
        return new CustomConstructionCost(this.ResourceName, this.XmlSerializableInterperterValue, this.Instant, this.InstantOnCompletion);
    }

    public float GetValue(InterpreterContext context)
    {
        if (context == null)
            throw new System.ArgumentNullException("context");

        try
        {
            object value = Interpreter.Execute(this.interpreterTokens, context);
            if (value == null || !(value is float))
            {
                Cyrotor.Diagnostics.LogWarning("The interpreter has returned an invalid value ({1}), initial value was ({0}).", this.initialValue, value ?? "null");
                return 0;
            }

            return (float)value;
        }
        catch (Exception exception)
        {
            Cyrotor.Diagnostics.LogError("An exception was raised when computing CustomConstructionCost value.");
            Cyrotor.Diagnostics.LogException(exception);
            return 0;
        }
    }

    /// <summary>
    /// Fields are read in the same order Serialize writes them.
    /// </summary>
    public void Deserialize(System.IO.BinaryReader reader)
    {
        this.Instant = reader.ReadBoolean();
        this.InstantOnCompletion = reader.ReadBoolean();
        this.XmlSerializableResourceName = reader.ReadString();
        this.XmlSerializableInterperterValue = reader.ReadString();
    }

    /// <summary>
    /// Keep this order in step with Deserialize; both go through the properties, so the name is
    /// converted and the tokens are rebuilt.
    /// </summary>
    public void Serialize(System.IO.BinaryWriter writer)
    {
        writer.Write(this.Instant);
        writer.Write(this.InstantOnCompletion);
        writer.Write(this.XmlSerializableResourceName);
        writer.Write(this.XmlSerializableInterperterValue);
    }

    /// <summary>
    /// initialValue is already empty before any constructor body runs, even though it is declared
    /// last.
    /// </summary>
    private string initialValue = string.Empty;

    private object[] interpreterTokens;
}
