using System.Collections.Generic;

/// <summary>
/// The relation between two major empires, with the contextual terms available between them now and
/// dirty flags telling which of them to recompute.
/// </summary>
public class MajorDiplomaticRelation : DiplomaticRelation
{
	public MajorDiplomaticRelation(Empire ownerEmpire, Empire otherEmpire, DiplomaticRelationState state) : base(ownerEmpire, otherEmpire, state)
	{
		this.AvailableContextualTerms = new List<MajorDiplomaticRelation.ContextualTermWithContext>();
	}

	private MajorDiplomaticRelation()
	{
		this.AvailableContextualTerms = new List<MajorDiplomaticRelation.ContextualTermWithContext>();
	}

	public int DirtyFlag { get; set; }

	public List<MajorDiplomaticRelation.ContextualTermWithContext> AvailableContextualTerms { get; private set; }

	public List<MajorDiplomaticRelation.ContextualTermWithContext> GetAvailableContextTerm()
	{
		return this.AvailableContextualTerms;
	}

	/// <summary>
	/// A contextual term available on one context entity (zero for none), with its dynamic effect contexts.
	/// </summary>
	public class ContextualTermWithContext
	{
		public ContextualTermWithContext(ContextualDiplomaticTermDefinition term, ulong termContextGuid, List<ContextualDiplomaticTermDynamicEffectContext> dynamicTermContext)
		{
			this.Term = term;
			this.TermContextGuid = termContextGuid;
			this.DynamicTermContext = dynamicTermContext ?? new List<ContextualDiplomaticTermDynamicEffectContext>();
		}

		public ContextualDiplomaticTermDefinition Term { get; private set; }

		public ulong TermContextGuid { get; private set; }

		public List<ContextualDiplomaticTermDynamicEffectContext> DynamicTermContext { get; private set; }
	}
}
