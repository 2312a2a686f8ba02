using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

/// <summary>
/// The relation points of the empire with the other are at least the value (or below it, inverted).
/// </summary>
public class EmpireDiplomaticRelationPointsPrerequisite : EmpireDiplomaticRelationPrerequisite
{
	[XmlAttribute("Inverted")]
	[DefaultValue(false)]
	public bool Inverted { get; set; }

	public override bool Check(Empire empire, Empire otherEmpire)
	{
		DiplomaticRelation relation = EmpireDiplomaticRelationPrerequisite.GetRelation(empire, otherEmpire);
		float value;
		if (relation == null || !float.TryParse(this.StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			return false;
		}
		return (relation.RelationPoints >= value) != this.Inverted;
	}
}
