/// <summary>
/// One clause of a diplomatic contract, between the empire that proposes it and the one that receives it.
/// </summary>
public class DiplomaticTerm
{
	public DiplomaticTerm(Empire empireWhichProposes, Empire empireWhichReceives, DiplomaticTerm.ApplicationMethod application)
	{
		this.EmpireWhichProposes = empireWhichProposes;
		this.EmpireWhichReceives = empireWhichReceives;
		this.Application = application;
		this.PropositionMethod = DiplomaticContract.PropositionMethod.Negotiation;
		this.DiplomaticCosts = new IDiplomaticCost[0];
	}

	public enum ApplicationMethod
	{
		Symmetrical,
		ProviderOnly,
		ReceiverOnly
	}

	public Empire EmpireWhichProposes { get; private set; }

	public Empire EmpireWhichReceives { get; private set; }

	public DiplomaticTerm.ApplicationMethod Application { get; private set; }

	// How a contract holding this term must be put to the other empire.
	public DiplomaticContract.PropositionMethod PropositionMethod { get; set; }

	public IDiplomaticCost[] DiplomaticCosts { get; set; }

	/// <summary>
	/// Only the proposing empire gives something.
	/// </summary>
	public bool IsGift
	{
		get
		{
			return this.Application == DiplomaticTerm.ApplicationMethod.ProviderOnly;
		}
	}

	public virtual DiplomaticTerm Clone()
	{
		return (DiplomaticTerm)this.MemberwiseClone();
	}
}
