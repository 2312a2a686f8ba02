/*
 * Defines a named variable whose value is the sum of its operation items. GetValue evaluates every
 * item against the same context and adds the results, so a Value item giving 4 and a
 * RefinedProperty item giving 1 yield 5. PostDeserialization passes the variable's Name to each
 * item so the item's own checks can report it.
 */
using Cyrotor;
using System;
using System.Xml.Serialization;

public class TechnologyHelperVariableDefinition : DatatableElement
{
    public TechnologyHelperVariableDefinition()
    {
    }

    /// <summary>
    /// The XML element name decides which concrete item subclass is created for each entry.
    /// </summary>
    [XmlElement(ElementName = "Operation", Type = typeof(TechnologyHelperOperation))]
    [XmlElement(ElementName = "Int", Type = typeof(TechnologyHelperOperationInt))]
    [XmlElement(ElementName = "Value", Type = typeof(TechnologyHelperOperationValue))]
    [XmlElement(ElementName = "RefinedProperty", Type = typeof(TechnologyHelperOperationRefinedProperty))]
    public TechnologyHelperOperationItem[] Items { get; private set; }

    public float GetValue(TechnologyHelperOperationContext context)
    {
        float value = 0f;
        // An empty Items array gives 0.
        for (int i = 0; i < this.Items.Length; i++)
        {
            value += this.Items[i].GetValue(context);
        }

        return value;
    }

    public override void PostDeserialization()
    {
		base.PostDeserialization();

        // When no items are present, the error is logged and the per-item setup is skipped.
        if (this.Items == null)
        {
            Data.LogError("{0} {1} has no items", this.GetType(), this.Name);
            return;
        }

        for (int i = 0; i < this.Items.Length; i++)
        {
            this.Items[i].PostDeserialization(this.Name);
        }
    }
}
