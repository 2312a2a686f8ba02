/*
 * One XML-loaded aspiration condition made of prerequisites, where the element name chooses
 * PathPrerequisite or InterpreterPrerequisite; CheckCondition evaluates them through
 * PrerequisiteHelper with this object as the provider.
 */
using System.Text;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

public class PopulationAspirationConditionDefinition : IPrerequisiteProvider
{
    public PopulationAspirationConditionDefinition() { }

    [XmlElement(ElementName = "PathPrerequisite", Type = typeof(PathPrerequisite))]
    [XmlElement(ElementName = "InterpreterPrerequisite", Type = typeof(InterpreterPrerequisite))]
    public Prerequisite[] Prerequisites { get; private set; }

    public virtual bool CheckCondition(PrerequisiteContext context)
    {
        return PrerequisiteHelper.CheckPrerequisites(context, this);
    }

    /// <summary>
    /// Joins the prerequisites with a newline between each pair and none at the end, so three
    /// prerequisites give two newlines.
    /// </summary>
    public override string ToString()
    {
        StringBuilder builder = new StringBuilder();
        int index = 0;
        foreach (var prerequisite in Prerequisites)
        {
            builder.Append(prerequisite.ToString());
            if (index < Prerequisites.Length - 1)
                builder.Append('\n');
            index++;
        }
        return builder.ToString();
    }
}
