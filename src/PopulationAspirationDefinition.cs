/*
 * XML-loaded definition of a population aspiration: its activation and fulfillment condition
 * lists, the effect sets for the fulfilled and unfulfilled states, its simulation class and its
 * type. A new definition has type Undefined and is not cancelled by invalid activation conditions.
 * Both condition checks share CheckConditions, which requires every condition in the list to pass.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class PopulationAspirationDefinition : DatatableElement
{
    public PopulationAspirationDefinition()
    {
        this.CancelledByInvalidActivationConditions = false;
        this.Type = AspirationType.Undefined;
    }

    [XmlArray(ElementName = "ActivationConditions")]
    [XmlArrayItem(ElementName = "Condition", Type = typeof(PopulationAspirationConditionDefinition))]
    public PopulationAspirationConditionDefinition[] ActivationConditions { get; protected set; }

    [DefaultValue(false)]
    [XmlAttribute]
    public bool CancelledByInvalidActivationConditions { get; protected set; }

    [XmlArray(ElementName = "FulfillmentConditions")]
    [XmlArrayItem(ElementName = "Condition", Type = typeof(PopulationAspirationConditionDefinition))]
    public PopulationAspirationConditionDefinition[] FulfillmentConditions { get; protected set; }

    [XmlArray(ElementName = "FulfilledEffects")]
    [XmlArrayItem(ElementName = "Effect", Type = typeof(PopulationAspirationEffectDefinition))]
    public PopulationAspirationEffectDefinition[] FulfilledEffects { get; protected set; }

    [XmlIgnore]
    public StaticString SimulationClass { get; protected set; }

    [XmlAttribute("Type")]
    public virtual AspirationType Type { get; protected set; }

    [XmlArray(ElementName = "UnfulfilledEffects")]
    [XmlArrayItem(ElementName = "Effect", Type = typeof(PopulationAspirationEffectDefinition))]
    public PopulationAspirationEffectDefinition[] UnfulfilledEffects { get; protected set; }

    /// <summary>
    /// Bridges the "Class" XML attribute, a plain string, to the StaticString in SimulationClass.
    /// </summary>
    [XmlAttribute("Class")]
    public virtual string XmlSerializableSimulationClass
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

    /// <summary>
    /// Undefined is 0 and the rest follow implicitly as 1, 2 and 3.
    /// </summary>
    public enum AspirationType
    {
        Undefined = 0,
        Will,
        Desire,
        Trait
    }

    public bool CheckActivationConditions(PrerequisiteContext context)
    {
        return this.CheckConditions(context, this.ActivationConditions);
    }

    public bool CheckFulfillmentConditions(PrerequisiteContext context)
    {
        return this.CheckConditions(context, this.FulfillmentConditions);
    }

    /// <summary>
    /// A null or empty list passes. Evaluation stops at the first failure, so for pass, fail, pass
    /// it returns false after the second condition and never checks the third.
    /// </summary>
    protected bool CheckConditions(PrerequisiteContext context, PopulationAspirationConditionDefinition[] conditionsArray)
    {
        if (conditionsArray == null)
        {
            return true;
        }
        bool result = true;
        for (int i = 0; i < conditionsArray.Length; i++)
        {
            result &= conditionsArray[i].CheckCondition(context);
            if (!result)
            {
                return false;
            }
        }
        return result;
    }
}
