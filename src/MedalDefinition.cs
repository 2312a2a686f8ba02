/*
 * Holds a medal definition read from XML and judges whether it is met by running its prerequisites
 * in array order, requiring every one to pass.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

[XmlRoot("Medal")]
[XmlType("Medal")]
public class MedalDefinition : DatatableElement, IPrerequisiteProvider
{
    public MedalDefinition()
    {
    }

    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    public virtual Prerequisite[] Prerequisites
    {
        get;
        private set;
    }

    public bool CheckPrerequisites(PrerequisiteContext context)
    {
        // An absent prerequisite list counts as met.
        if (Prerequisites == null)
        {
            return true;
        }
        for (int i = 0; i < Prerequisites.Length; i++)
        {
            Prerequisite prerequisite = Prerequisites[i];
            // Stops at the first failure, so later checks never run.
            if (!prerequisite.Check(context))
            {
                return false;
            }
        }
        return true;
    }
}
