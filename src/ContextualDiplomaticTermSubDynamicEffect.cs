/*
 * Abstract base for effects that take an extra parameter picked during an exchange. Subclasses
 * list candidate parameters, check a given one, and describe, title and apply the effect for it.
 * Name and GuiCategory come from XML attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public abstract class ContextualDiplomaticTermSubDynamicEffect : ContextualDiplomaticTermEffect
{
	[XmlIgnore]
    public StaticString Name { get; private set; }

    /// <summary>
    /// XML-facing string proxy that converts to and from the StaticString Name.
    /// </summary>
    [XmlAttribute("Name")]
    public string XmlSerializableName
    {
        get { return this.Name; }
        private set { this.Name = value; }
    }

    [XmlAttribute("GuiCategory")]
    public string GuiCategory { get; set; }

    public abstract bool CheckParameter(Empire empireWithChoice, Empire otherEmpire, object parameter);

    public abstract void FillAvailableParameters(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, List<object> parameters);

    public abstract void FillEffectDescriptions(Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter, List<string> effectDescriptions);

    public abstract void ApplyEffect(Empire firstEmpire, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, object parameter);

    /// <summary>
    /// The default ignores the parameter and defers to the parameterless IsValid with the same
    /// other arguments; override it when validity depends on the parameter.
    /// </summary>
    public virtual bool IsValid(ContextualDiplomaticExchange exchange, Empire empireWithChoice, Empire otherEmpire, IGameEntity context, List<FailureInfo> failureInfos, object parameter)
    {
        return IsValid(exchange, empireWithChoice, otherEmpire, context, failureInfos);
    }

    public abstract string GetLocalizedTitle(Empire empireWithChoice, Empire otherEmpire, object parameter, IGameEntity context);
    


}
