using System.ComponentModel;
using System.Xml.Serialization;

/// <summary>
/// Of all the empires the other empire has relations with, this empire has the most relation points
/// (or not, inverted).
/// </summary>
public class EmpireDiplomaticBestRelationPrerequisite : EmpireDiplomaticRelationPrerequisite
{
	[XmlAttribute("Inverted")]
	[DefaultValue(false)]
	public bool Inverted { get; set; }

	public override bool Check(Empire empire, Empire otherEmpire)
	{
		DiplomaticRelation ownRelation = EmpireDiplomaticRelationPrerequisite.GetRelation(otherEmpire, empire);
		if (ownRelation == null)
		{
			return this.Inverted;
		}
		bool isBest = true;
		foreach (DiplomaticRelation relation in otherEmpire.GetAgency<DepartmentOfForeignAffairs>().DiplomaticRelations)
		{
			if (relation != ownRelation && relation.OtherEmpire != empire && relation.RelationPoints > ownRelation.RelationPoints)
			{
				isBest = false;
				break;
			}
		}
		return isBest != this.Inverted;
	}
}
