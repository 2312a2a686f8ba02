/// <summary>
/// The relation a minor empire has with another empire; its relation points are the minor's standing
/// towards that empire.
/// </summary>
public class MinorDiplomaticRelation : DiplomaticRelation
{
	public MinorDiplomaticRelation(Empire ownerEmpire, Empire otherEmpire, DiplomaticRelationState state) : base(ownerEmpire, otherEmpire, state)
	{
	}

	private MinorDiplomaticRelation()
	{
	}
}
