using System.Xml.Serialization;

/// <summary>
/// A condition on the diplomatic relation an empire has with another; when it fails, its flags tell why.
/// </summary>
public abstract class EmpireDiplomaticRelationPrerequisite
{
	[XmlAttribute("Flags")]
	public string[] Flags { get; set; }

	[XmlText]
	public string StringValue { get; set; }

	public abstract bool Check(Empire empire, Empire otherEmpire);

	protected static DiplomaticRelation GetRelation(Empire empire, Empire otherEmpire)
	{
		if (empire == null || otherEmpire == null)
		{
			return null;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		return (departmentOfForeignAffairs != null) ? departmentOfForeignAffairs.GetDiplomaticRelation(otherEmpire) : null;
	}
}
