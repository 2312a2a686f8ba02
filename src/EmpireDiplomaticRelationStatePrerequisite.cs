using System.ComponentModel;
using System.Xml.Serialization;

/// <summary>
/// The relation of the empire with the other is in the named state (or not in it, inverted).
/// </summary>
public class EmpireDiplomaticRelationStatePrerequisite : EmpireDiplomaticRelationPrerequisite
{
	[XmlAttribute("Inverted")]
	[DefaultValue(false)]
	public bool Inverted { get; set; }

	public override bool Check(Empire empire, Empire otherEmpire)
	{
		DiplomaticRelation relation = EmpireDiplomaticRelationPrerequisite.GetRelation(empire, otherEmpire);
		bool inState = relation != null && relation.State != null && relation.State.Name == this.StringValue;
		return inState != this.Inverted;
	}
}
