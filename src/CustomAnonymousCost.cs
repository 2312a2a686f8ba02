/*
 * Holds a cost whose amount is an interpreter expression. Its resource name is not read from XML
 * but taken later from a provider through Initialize. The expression text is tokenized when it is
 * set, and GetValue runs the tokens against the caller's context. A bad result or an exception
 * makes GetValue log and return 0, so callers always get a number. Binary serialization writes the
 * flags, the name and the expression text, and reading the text back rebuilds the tokens through
 * the same setter.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

public class CustomAnonymousCost : ICost
{
    private string initialValue = string.Empty;

    private object[] interpreterTokens;

    public CustomAnonymousCost()
    {
        this.ResourceName = Cyrotor.StaticString.Empty;
        this.Instant = false;
        this.InstantOnCompletion = false;
    }

    private CustomAnonymousCost(StaticString resourceName, string xmlSerializableInterperterValue, bool instant, bool instantOnCompletion)
    {
        this.ResourceName = resourceName;
        this.XmlSerializableInterpreterValue = xmlSerializableInterperterValue;
        this.Instant = instant;
        this.InstantOnCompletion = instantOnCompletion;
    }
    
    /// <summary>
    /// Call this before GetValue; until then ResourceName is empty and GetValue logs an error.
    /// </summary>
    public void Initialize(ICostResourceNameProvider provider)
    {
        this.ResourceName = provider.ResourceName;
    }

    [DefaultValue(false), XmlAttribute]
    public bool Instant { get; set; }

    [DefaultValue(false), XmlAttribute]
    public bool InstantOnCompletion { get; set; }

    [XmlIgnore]
    public StaticString ResourceName { get; private set; }

    [XmlText]
    public string XmlSerializableInterpreterValue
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

    public ICost Clone()
    {
        return new CustomAnonymousCost(this.ResourceName, this.XmlSerializableInterpreterValue, this.Instant, this.InstantOnCompletion);
    }

    public float GetValue(InterpreterContext context)
    {
        if (context == null)
            throw new System.ArgumentNullException("context");

        // A missing name is logged, but the expression is still evaluated.
        if (StaticString.IsNullOrEmpty(ResourceName))
        {
            Game.LogError("A custom anonymous cost was evaluated before the resource name was set.");
        }
        try
        {
            object value = Interpreter.Execute(this.interpreterTokens, context);
            // Any result that is not a float, such as a boxed integer or a string, gives 0 with a
            // warning.
            if (value == null || !(value is float))
            {
                Cyrotor.Diagnostics.LogWarning("The interpreter has returned an invalid value ({1}), initial value was ({0}).", this.initialValue, value ?? "null");
                return 0;
            }

            return (float)value;
        }
        catch (Exception ex)
        {
            Cyrotor.Diagnostics.LogException(ex);
            return 0;
        }
    }

    /// <summary>
    /// The order is Instant, InstantOnCompletion, resource name, expression text, the same as
    /// Serialize.
    /// </summary>
    public void Deserialize(System.IO.BinaryReader reader)
    {
        this.Instant = reader.ReadBoolean();
        this.InstantOnCompletion = reader.ReadBoolean();
        this.ResourceName = reader.ReadString();
        // Assigning through the property rather than the field rebuilds the tokens from the text
        // just read.
        this.XmlSerializableInterpreterValue = reader.ReadString();
    }

    public void Serialize(System.IO.BinaryWriter writer)
    {
        writer.Write(this.Instant);
        writer.Write(this.InstantOnCompletion);
        // The cast turns the StaticString into the string written to the stream.
        writer.Write((string)this.ResourceName);
        writer.Write(this.XmlSerializableInterpreterValue);
    }
}
